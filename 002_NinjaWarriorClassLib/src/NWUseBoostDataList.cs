/*
 * Request batching NWUseBoostData entries in a list that starts empty.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWUseBoostDataList : SentBase
    {
        public List<NWUseBoostData> data = new List<NWUseBoostData>();

        public NWUseBoostDataList() { }
    }
}
