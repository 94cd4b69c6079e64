/*
 * Reply holding Achievement objects, not NWSentAchievements, in a list that starts empty.
 */
using System.Collections.Generic;
using NinjaWarriorClassLib.Achievements;

namespace NinjaWarriorClassLib.Reply
{
    public class NWUpdatedAchievements : ReplyBase
    {
        public List<Achievement> updatedAchievements = new List<Achievement>();

        public NWUpdatedAchievements() { }
    }
}
