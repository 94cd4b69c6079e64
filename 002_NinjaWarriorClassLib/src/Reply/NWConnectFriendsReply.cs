/*
 * Reply whose friendIDs list, unlike most lists here, starts null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib.Reply
{
    public class NWConnectFriendsReply : ReplyBase
    {
        public List<NWFriendData> friendIDs;

        public NWConnectFriendsReply() { }
    }
}
