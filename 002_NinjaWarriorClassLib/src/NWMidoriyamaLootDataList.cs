/*
 * Reply holding per-level loot records in a list that starts empty, not null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWMidoriyamaLootDataList : ReplyBase
    {
        public List<NWMidoriyamaLootData> data = new List<NWMidoriyamaLootData>();

        public NWMidoriyamaLootDataList() { }
    }
}
