/*
 * Reply wrapping a list of dojo records; the list starts null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWDojoDataList : ReplyBase
    {
        public List<NWDojoData> dojoList;

        public NWDojoDataList() { }
    }
}
