/*
 * Pairs a leaderboard entry with a display rank and a username.
 */
namespace NinjaWarriorClassLib
{
    public class NWLeaderboardDisplayData
    {
        public int rank;
        public string username;
        public NWLeaderboardEntryData leaderboardData;

        public NWLeaderboardDisplayData() { }
    }
}
