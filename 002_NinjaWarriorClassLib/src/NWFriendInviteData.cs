/*
 * Reply carrying an invite ID and a mobile ID as strings.
 */
namespace NinjaWarriorClassLib
{
    public class NWFriendInviteData : ReplyBase
    {
        public string inviteID;
        public string mobileID;

        public NWFriendInviteData() { }
    }
}
