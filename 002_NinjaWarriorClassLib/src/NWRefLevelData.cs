/*
 * Reference level definition: ID, name, a midoriyama flag and star lock, target times as longs,
 * coin and loot box totals, and a background colour as three floats; the target time list starts
 * empty.
 */
using System.Collections.Generic;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWRefLevelData
    {
        public ObjectId levelID;
        public string name;
        public bool midoriyama;
        public int midoriyamaStarLock;
        public List<long> targetTimes = new List<long>();
        public int totalCoinPickups;
        public int totalLootBoxes;
        public float bgRed;
        public float bgGreen;
        public float bgBlue;

        public NWRefLevelData() { }
    }
}
