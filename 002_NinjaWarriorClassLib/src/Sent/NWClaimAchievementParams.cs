/*
 * Request naming an achievement by its string ID.
 */
namespace NinjaWarriorClassLib.Sent
{
    public class NWClaimAchievementParams : SentBase
    {
        public string achievementID;

        public NWClaimAchievementParams() { }
    }
}
