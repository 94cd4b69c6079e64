/*
 * Reply holding received wall messages in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWReceivedWallMessageList : ReplyBase
    {
        public List<NWWallMessageReceived> messageList = new List<NWWallMessageReceived>();

        public NWReceivedWallMessageList() { }
    }
}
