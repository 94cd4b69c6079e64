/*
 * Plain data for one achievement: its type, flags, a current count and tier, a last-updated time,
 * string requirements and an ordered tier list, with both collections starting empty rather than
 * null.
 */
using System;
using System.Collections.Generic;

namespace NinjaWarriorClassLib.Achievements
{
    public class Achievement
    {
        public string _id;
        public AchievementType type;
        public bool cumulative;
        public bool decreasingGoalCount;
        public int currentCount;
        public int currentTier;
        public DateTime lastUpdated;
        public Dictionary<string, string> requirements = new Dictionary<string, string>();
        public List<AchievementTier> tiers = new List<AchievementTier>();

        public Achievement() { }
    }
}
