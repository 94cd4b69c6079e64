/*
 * One ignore entry that pairs an ID with a challenge ID; it extends neither the request base nor
 * the reply base.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWIgnoreOpponentData
    {
        public ObjectId _id;
        public ObjectId challengeID;

        public NWIgnoreOpponentData() { }
        public NWIgnoreOpponentData(ObjectId iid, ObjectId ichallengeID)
        {
            _id = iid;
            challengeID = ichallengeID;
        }
    }
}
