/*
 * Request with a list of friend ID strings that starts null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib.Sent
{
    public class NWConnectFriendsParams : SentBase
    {
        public List<string> friendIDs;

        public NWConnectFriendsParams() { }
    }
}
