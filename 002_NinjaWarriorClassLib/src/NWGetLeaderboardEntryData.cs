/*
 * Request for leaderboard entries of one challenge, with a count and a rank type; the constructor
 * sets all four values, including the inherited account ID.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWGetLeaderboardEntryData : SentBase
    {
        public ObjectId challengeID;
        public int count;
        public RankType rank;

        public NWGetLeaderboardEntryData() { }
        public NWGetLeaderboardEntryData(ObjectId iaccountID, ObjectId ichallengeID, int icount, RankType irank)
        {
            accountID = iaccountID;
            challengeID = ichallengeID;
            count = icount;
            rank = irank;
        }
    }
}
