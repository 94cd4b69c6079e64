/*
 * Reply wrapping a list of NWRewardItemData that starts empty rather than null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWRewardItemDataList : ReplyBase
    {
        public List<NWRewardItemData> data = new List<NWRewardItemData>();

        public NWRewardItemDataList() { }
    }
}
