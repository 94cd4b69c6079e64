/*
 * Friend summary sent in replies; the two-argument constructor sets the inherited _id and the user
 * name, so level stays zero and status stays NONE.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWFriendData : ReplyBase
    {
        public string userName;
        public int level;
        public NWRelationshipData.RelationStatus status;

        public NWFriendData() { }
        public NWFriendData(ObjectId iid, string iuserName)
        {
            _id = iid;
            userName = iuserName;
        }
    }
}
