/*
 * Stored dojo record with its ID, texts, image URL, member and ninja point counters and creation
 * date, plus the rank enum that player data and the rank-change request reuse; an unset rank reads
 * as NONE.
 */
using System;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWDojoData
    {
        public enum DojoRank
        {
            NONE,
            PENDING,
            INITIATE,
            SENSEI,
            MASTER,
        }

        public ObjectId _id;
        public string name;
        public string message;
        public string imageURL;
        public int countMemebers;
        public int countNinjaPoints;
        public int countLifetimeNinjaPointsGained;
        public DateTime dateCreate;

        public NWDojoData() { }
    }
}
