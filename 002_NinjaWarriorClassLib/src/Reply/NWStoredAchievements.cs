/*
 * Reply holding a list of NWSentAchievements that starts empty.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib.Reply
{
    public class NWStoredAchievements : ReplyBase
    {
        public List<NWSentAchievements> storedAchievements = new List<NWSentAchievements>();

        public NWStoredAchievements() { }
    }
}
