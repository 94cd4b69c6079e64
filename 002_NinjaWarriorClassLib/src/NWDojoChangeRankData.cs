/*
 * Request that carries two accounts: the one held on the inherited base field, and
 * accountIDTarget, the member whose rank in dojoID newRank refers to.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWDojoChangeRankData : SentBase
    {
        public ObjectId dojoID;
        public ObjectId accountIDTarget;
        public NWDojoData.DojoRank newRank;

        public NWDojoChangeRankData() { }
        public NWDojoChangeRankData(ObjectId iaccountID, ObjectId idojoID, ObjectId iaccountIDTarget, NWDojoData.DojoRank inewRank)
        {
            accountID = iaccountID;
            dojoID = idojoID;
            accountIDTarget = iaccountIDTarget;
            newRank = inewRank;
        }
    }
}
