/*
 * Progress entry with a string _id, current tier, goal count and AchievementStatus, and no base
 * class.
 */
using NinjaWarriorClassLib.Achievements;

namespace NinjaWarriorClassLib
{
    public class NWSentAchievements
    {
        public string _id;
        public int currentTier;
        public int goalCount;
        public AchievementStatus status;

        public NWSentAchievements() { }
    }
}
