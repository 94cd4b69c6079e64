/*
 * Message carrying a boost as a gift; recipientId starts as ObjectId.Empty until it is set.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWBoosterItemGiftWrapper : SentBase
    {
        public NWBoostData boosterGift;
		public ObjectId recipientId = ObjectId.Empty;

        public NWBoosterItemGiftWrapper() : base() { }
    }
}
