/*
 * Reply holding ninja point leaderboard entries, whose type comes from the Reply namespace; the
 * list starts empty.
 */
using System.Collections.Generic;
using NinjaWarriorClassLib.Reply;

namespace NinjaWarriorClassLib
{
    public class NWNinjaPointLeaderBoardEntryList : ReplyBase
    {
        public List<NWNinjaPointLeaderBoardEntry> leaderboardList = new List<NWNinjaPointLeaderBoardEntry>();

        public NWNinjaPointLeaderBoardEntryList() { }
    }
}
