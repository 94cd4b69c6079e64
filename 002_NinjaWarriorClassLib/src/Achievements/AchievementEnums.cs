/*
 * Defines the achievement kinds and the three states an achievement moves through. Both enums
 * number their members implicitly after the first, so declaration order fixes each value.
 */
namespace NinjaWarriorClassLib.Achievements
{
    public enum AchievementType
    {
        Root = 0,
        Jump = 1,
        WallJump,
        Swing,
        WallClimb,
        TuckNRoll,
        Slide,
        Surf,
        RunDistance,
        RunTotal,
        Sprint,
        SlowDown,
        Trampoline,
        Balanace,
        BarSwing,
        Deaths,
        LevelsCompleted,
        LevelTimeCompleted,
        LevelLeaderBoardRank,
        NinjaPointLeaderBoardRank,
        StarsObtained,
        AvatarPartsCollected,
        AvatarSetEquippedAndUsed,
        AvatarPartsUpgraded,
        CraftItem,
        CraftItemsGained,
        BoostUsed,
        BoostCollected,
        CoinsCollected,
        CoinsSpent,
        NinjaPointsGathered,
        FriendsGifted,
        FriendsGained,
        DojoMembersGifted,
        MessagesSent,
        MessagesReceived,
        TutorialComplete,
        CollectPoints,
        MultiPlayerVictories,
        /// <summary>
        /// Total sits last, so its value (39) equals the count of members before it. A member added
        /// after it would not be counted.
        /// </summary>
        Total
    };

    public enum AchievementStatus
    {
        InProgress,
        PendingClaim,
        Completed
    };
}
