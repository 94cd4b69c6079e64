/*
 * Reply bundling a full profile: the player data, which is created up front, plus dojo, inventory,
 * leaderboard times and stored achievements, which stay null until assigned.
 */
using NinjaWarriorClassLib.Reply;

namespace NinjaWarriorClassLib
{
    public class NWPlayerProfileData : ReplyBase
    {
        public NWPlayerData playerData = new NWPlayerData();
        public NWDojoData dojoData;
        public NWInvAllItems inventoryData;
        public NWLeaderboardEntryDataList leaderboardTimesList;
        public NWStoredAchievements storedAchievments;

        public NWPlayerProfileData() { }
    }
}
