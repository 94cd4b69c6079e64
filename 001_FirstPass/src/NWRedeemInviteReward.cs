/*
 * Redeems a friend-invite reward. Send decodes the invite ID and sends it with the player's first
 * mobile ID and account ID, and OnReply adds the returned loot item to the inventory as a reward.
 * Both outcomes show a localized notice popup, and isDone is set last so success can be read once
 * it is true.
 */
using Ixnonex;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using LitJson;

public class NWRedeemInviteReward
{
    private NWFriendInviteData rewardData;
    public bool isDone = false;
    public bool success = false;

    public NWRedeemInviteReward()
    {
    }

    public void Send(string inviteID)
    {
        NetworkLoadingScreen.AddPendingNetworkRequest();
        rewardData = new NWFriendInviteData();
        ClientConnection conn = new ClientConnection(OnReply);
        rewardData.inviteID = Ixnonex.NinjaWarrior.Globals.Decode(inviteID);
        // Reads the first mobile ID, so the player data must hold at least one.
        rewardData.mobileID = Globals.Player.Data.mobileIDs[0];
        rewardData._id = Globals.Player.Data._id;
        conn.Send(ServerConnSettings.NWRedeemInviteRewards, rewardData);

        // The event logs the raw, undecoded invite ID.
        Bark.Event("PLAYER", Globals.Player.Data._id.ToString(), "REDEEM INVITE", inviteID.ToString());
    }

    public void OnReply(ClientConnection conn)
    {
        string jsonResult = conn.RawMessage();
        NWLootContainerReward reply = JsonMapper.ToObject<NWLootContainerReward>(jsonResult);

        if (reply.errorCode == ErrorCode.SUCCESS)
        {
            // Only the loot container's item is granted, with quantity 1; the container's loot
            // type is not checked.
            InventoryManager.Inventory.AcquireItem(
                reply.lootContainer.item._id, 
                PurchaseType.Reward, 
                1, 
                reply.lootContainer.item.itemType
            );

            PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, 
                                        Localization.instance.Localize("ID_NOTICE"),
                                        Localization.instance.Localize("ID_FRIEND_REDEEM_REWARD"));

            success = true;           
        }
        else
        {
            success = false;

            PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, 
                                        Localization.instance.Localize("ID_NOTICE"),
                                        Localization.instance.Localize("ID_FRIEND_REDEEM_REWARD_FAIL"));
        }

        isDone = true;
        NetworkLoadingScreen.RemovePendingNetworkRequest();
    }
}
