/*
 * Reply bundling all reference item tables: avatar parts, boosts and crafting items, plus the
 * enhance and evolve cost rows. Each list starts empty rather than null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWRefAllItems : ReplyBase
    {
        public List<NWRefAvatarPartData> avatarParts = new List<NWRefAvatarPartData>();
        public List<NWRefBoostData> boosts = new List<NWRefBoostData>();
        public List<NWRefCraftingData> craftingItems = new List<NWRefCraftingData>();
        public List<NWRefEnhanceData> enhance = new List<NWRefEnhanceData>();
        public List<NWRefEvolveData> evolve = new List<NWRefEvolveData>();

        public NWRefAllItems() { }
    }
}
