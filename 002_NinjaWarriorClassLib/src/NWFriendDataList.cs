/*
 * Reply wrapping friend summaries in a list that starts empty, not null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWFriendDataList : ReplyBase
    {
        public List<NWFriendData> friendDataList = new List<NWFriendData>();

        public NWFriendDataList() { }
    }
}
