/*
 * Request carrying a leaderboard entry, created up front, plus a tutorial step and a mode.
 */
namespace NinjaWarriorClassLib
{
    public class NWAddLeaderboardEntryPracticeData : SentBase
    {
        public NWLeaderboardEntryData leaderboardEntry = new NWLeaderboardEntryData();
        public int tutorialStep;
        public Mode mode;

        public NWAddLeaderboardEntryPracticeData() { }
    }
}
