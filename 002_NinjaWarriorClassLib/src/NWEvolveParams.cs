/*
 * Request carrying only the ID of the base item it acts on.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWEvolveParams : SentBase
    {
        public ObjectId baseID;

        public NWEvolveParams() { }
    }
}
