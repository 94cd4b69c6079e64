/*
 * Request that pairs the account ID held on the base with a dojo ID.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWDojoJoinData : SentBase
    {
        public ObjectId dojoID;

        public NWDojoJoinData() { }
        public NWDojoJoinData(ObjectId iaccountID, ObjectId idojoID)
        {
            accountID = iaccountID;
            dojoID = idojoID;
        }
    }
}
