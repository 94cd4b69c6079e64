/*
 * Reply naming a string achievement ID, plus avatar part, boost and crafting ObjectIds and XP,
 * coin and gem counts.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib.Reply
{
    public class NWClaimedRewardReply : ReplyBase
    {
        public string achievementID;
        public ObjectId claimedAvatarPart;
        public ObjectId claimedBoost;
        public ObjectId claimedCrafting;
        public int claimedXP;
        public int claimedCoins;
        public int claimedGems;

        public NWClaimedRewardReply() { }
    }
}
