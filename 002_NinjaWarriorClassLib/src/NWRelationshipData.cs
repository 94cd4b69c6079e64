/*
 * Request describing a relationship between the base account and friendID, with a status from the
 * enum declared here; NWFriendData reuses that enum, and an unset status reads as NONE.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWRelationshipData : SentBase
    {
        public enum RelationStatus
        {
            NONE,
            PENDING,
            FRIENDS,
            BLOCKED
        }

        public ObjectId friendID;
        public RelationStatus status;

        public NWRelationshipData() { }
        public NWRelationshipData(ObjectId iaccountID, ObjectId ifriendID, RelationStatus istatus)
        {
            accountID = iaccountID;
            friendID = ifriendID;
            status = istatus;
        }
    }
}
