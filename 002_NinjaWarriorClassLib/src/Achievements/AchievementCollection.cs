/*
 * Groups achievements with a shared last-updated time; the list starts empty, not null.
 */
using System;
using System.Collections.Generic;

namespace NinjaWarriorClassLib.Achievements
{
    public class AchievementCollection
    {
        public List<Achievement> achievements = new List<Achievement>();
        public DateTime lastUpdated;

        public AchievementCollection() { }
    }
}
