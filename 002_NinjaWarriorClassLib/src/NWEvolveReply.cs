/*
 * Reply carrying a coin cost, a new reference ID and a duration stored as a double.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWEvolveReply : ReplyBase
    {
        public int costCoins;
        public ObjectId newRefID;
        public double timeDuration;

        public NWEvolveReply() { }
    }
}
