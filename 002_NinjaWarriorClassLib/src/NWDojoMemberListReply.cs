/*
 * Reply wrapping the dojo member list as player data; the list starts null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWDojoMemberListReply : ReplyBase
    {
        public List<NWPlayerData> memberList;

        public NWDojoMemberListReply() { }
    }
}
