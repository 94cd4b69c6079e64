/*
 * A level number with its XP value, a list of reward integers and a reward item; the reward list
 * starts empty.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWPlayerLevelData
    {
        public int level;
        public int xp;
        public List<int> rewards = new List<int>();
        public NWRefItemBase rewardItem;

        public NWPlayerLevelData() { }
    }
}
