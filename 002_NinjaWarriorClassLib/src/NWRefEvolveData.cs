/*
 * Evolve table row: a rarity, a level, a coin cost and a float time cost.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWRefEvolveData
    {
        public ObjectId _id;
        public int rarity;
        public int level;
        public int costCoins;
        public float costTime;

        public NWRefEvolveData() { }
    }
}
