/*
 * Reply listing collection hashes. The default list starts empty, while the list constructor
 * stores the caller's list by reference, and that list may be null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWRefHashDataList : ReplyBase
    {
        public List<NWRefHashData> hashValues = new List<NWRefHashData>();

        public NWRefHashDataList() { }
        public NWRefHashDataList(List<NWRefHashData> ihashValues)
        {
            hashValues = ihashValues;
        }
    }
}
