/*
 * Describes one achievement tier: a name and description, a goal amount, and experience, coin and
 * gem values plus reward avatar, boost and crafting IDs.
 */
namespace NinjaWarriorClassLib.Achievements
{
    public class AchievementTier
    {
        public string name;
        public string description;
        public int goalAmount;
        public int experience;
        public int coins;
        public int gems;
        public string rewardAvatarID;
        public string rewardBoostID;
        public string rewardCraftingID;

        public AchievementTier() { }
    }
}
