/*
 * Request naming one item reference ObjectId; the full constructor sets it and accountID, but not
 * sentAt.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWUseBoostData : SentBase
    {
        public ObjectId itemRefID;

        public NWUseBoostData() { }
        public NWUseBoostData(ObjectId iaccountID, ObjectId iitemRefID)
        {
            accountID = iaccountID;
            itemRefID = iitemRefID;
        }
    }
}
