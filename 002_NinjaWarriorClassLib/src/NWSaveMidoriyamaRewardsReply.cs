/*
 * Reply with loot containers, a coin pickup value and XP; lootChests starts empty and both numbers
 * start at zero.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWSaveMidoriyamaRewardsReply : ReplyBase
    {
        public List<NWLootContainerReward> lootChests = new List<NWLootContainerReward>();
        public int coinPickupValue;
        public int xp;

        public NWSaveMidoriyamaRewardsReply() { }
    }
}
