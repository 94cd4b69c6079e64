/*
 * Reply adding one DateTime, serverTime, to ReplyBase's fields.
 */
using System;

namespace NinjaWarriorClassLib
{
    public class NWServerTime : ReplyBase
    {
        public DateTime serverTime;

        public NWServerTime() { }
    }
}
