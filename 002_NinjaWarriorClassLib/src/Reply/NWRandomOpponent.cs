/*
 * Reply describing an opponent: name, level, level rank, ninja points, dojo name, icon and rank, a
 * shield flag and their NWLeaderboardEntryData.
 */
namespace NinjaWarriorClassLib.Reply
{
    public class NWRandomOpponent : ReplyBase
    {
        public string oppName;
        public int oppLevel;
        public int oppLevelRank;
        public int oppNinjaPoints;
        public string oppDojoName;
        public string oppDojoIcon;
        public NWDojoData.DojoRank dojoRank;
        public bool isShielded;
        public NWLeaderboardEntryData oppStageData;

        public NWRandomOpponent() { }
    }
}
