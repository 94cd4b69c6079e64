/*
 * Request naming an opponent and a challenge; unlike most requests here, its constructor leaves
 * the inherited account ID unset.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWGetRetaliateOppSent : SentBase
    {
        public ObjectId oppID;
        public ObjectId challengeID;

        public NWGetRetaliateOppSent() { }
        public NWGetRetaliateOppSent(ObjectId ioppID, ObjectId ichallengeID)
        {
            oppID = ioppID;
            challengeID = ichallengeID;
        }
    }
}
