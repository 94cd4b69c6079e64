/*
 * String constants, each the upper-case form of its field name. As const fields they are compiled
 * into every assembly that uses them, so changing a value means rebuilding those assemblies too.
 */
namespace NinjaWarriorClassLib
{
    public static class ServerConnSettings
    {
        public const string NWLogin = "NWLOGIN";
        public const string NWPing = "NWPING";
        public const string NWPurchaseInvSlots = "NWPURCHASEINVSLOTS";
        public const string NWPurchaseMoney = "NWPURCHASEMONEY";
        public const string NWPurchaseSet = "NWPURCHASESET";
        public const string NWReceiveBoardMessages = "NWRECEIVEBOARDMESSAGES";
        public const string NWRedeemInviteRewards = "NWREDEEMINVITEREWARDS";
        public const string NWRemoveFriend = "NWREMOVEFRIEND";
        public const string NWRespondFriendRequest = "NWRESPONDFRIENDREQUEST";
        public const string NWRetaliate = "NWRETALIATE";
        public const string NWAwardLoginItem = "NWAWARDLOGINITEM";
        public const string NWSaveFriendInvite = "NWSAVEFRIENDINVITE";
    }
}
