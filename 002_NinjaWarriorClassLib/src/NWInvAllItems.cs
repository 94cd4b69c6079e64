/*
 * Reply grouping inventory by kind into avatar parts, boosts and crafting items; each list starts
 * empty rather than null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWInvAllItems : ReplyBase
    {
        public List<NWAvatarPartsData> avatarParts = new List<NWAvatarPartsData>();
        public List<NWBoostData> boosts = new List<NWBoostData>();
        public List<NWCraftingItemData> craftingItems = new List<NWCraftingItemData>();

        public NWInvAllItems() { }
    }
}
