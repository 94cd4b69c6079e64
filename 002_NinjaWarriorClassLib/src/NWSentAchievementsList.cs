/*
 * Request with SentBase fields and a list of NWSentAchievements that starts empty.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWSentAchievementsList : SentBase
    {
        public List<NWSentAchievements> achievementList = new List<NWSentAchievements>();

        public NWSentAchievementsList() { }
    }
}
