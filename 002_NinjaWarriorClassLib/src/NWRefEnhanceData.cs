/*
 * Enhance table row: a rarity and a level, with a coin cost, an XP cost and an XP reward.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWRefEnhanceData
    {
        public ObjectId _id;
        public int rarity;
        public int level;
        public int costCoins;
        public int costXP;
        public int rewardXP;

        public NWRefEnhanceData() { }
    }
}
