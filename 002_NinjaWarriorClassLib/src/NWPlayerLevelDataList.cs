/*
 * Reply holding level rows in a list that starts empty, not null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWPlayerLevelDataList : ReplyBase
    {
        public List<NWPlayerLevelData> data = new List<NWPlayerLevelData>();

        public NWPlayerLevelDataList() { }
    }
}
