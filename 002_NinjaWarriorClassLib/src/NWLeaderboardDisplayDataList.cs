/*
 * Reply wrapping leaderboard display rows in a list that stays null until it is assigned.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWLeaderboardDisplayDataList : ReplyBase
    {
        public List<NWLeaderboardDisplayData> displayList;

        public NWLeaderboardDisplayDataList() { }
    }
}
