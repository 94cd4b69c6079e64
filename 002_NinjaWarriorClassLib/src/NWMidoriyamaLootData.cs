/*
 * Per-level record of which coin and item position IDs were found and when the level was last
 * played; both lists start empty.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWMidoriyamaLootData
    {
        public ObjectId levelID;
        public List<int> coinPosIDsFound = new List<int>();
        public List<int> itemPosIDsFound = new List<int>();
        public DateTime timeLastPlayed;

        public NWMidoriyamaLootData() { }
    }
}
