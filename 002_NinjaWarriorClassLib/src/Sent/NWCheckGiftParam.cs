/*
 * Request with two DateTimes, one for the last avatar part and one for the last boost item.
 */
using System;

namespace NinjaWarriorClassLib.Sent
{
    public class NWCheckGiftParam : SentBase
    {
        public DateTime lastAvatarPart;
        public DateTime lastBoostItem;

        public NWCheckGiftParam() { }
    }
}
