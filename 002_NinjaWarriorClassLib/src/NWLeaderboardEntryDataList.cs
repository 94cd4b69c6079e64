/*
 * Reply wrapping leaderboard entries; the list stays null until it is assigned.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWLeaderboardEntryDataList : ReplyBase
    {
        public List<NWLeaderboardEntryData> leaderboardEntries;

        public NWLeaderboardEntryDataList() { }
    }
}
