/*
 * Buys extra inventory slots. Send keeps the chosen reference entry and posts its ID with the
 * account ID, and OnReply uses that kept entry to charge the player and add the slots on success.
 * slotsPurchased turns true after any reply, so it marks completion rather than a successful
 * purchase.
 */
using Ixnonex;
using Ixnonex.NinjaWarrior;
using MongoDB.Bson;
using LitJson;
using NinjaWarriorClassLib;

public class NWPurchaseInvSlots
{
    public bool slotsPurchased = false;
    private NWRefInvSlotsPurchaseData slotsData;

    public NWPurchaseInvSlots()
    {}

    public void Send(ObjectId accountID, NWRefInvSlotsPurchaseData slotsRef)
    {
        NetworkLoadingScreen.AddPendingNetworkRequest();

        IxnonexDebug.LogUI("Entering NWPurchaseInvSlots.Send");
        slotsData = slotsRef;
        ClientConnection conn = new ClientConnection(OnReply);
        conn.Send(ServerConnSettings.NWPurchaseInvSlots, new NWUseBoostData(accountID, slotsRef._id));

        Bark.Event("PLAYER", "PURCHASEINVSLOTS", slotsRef._id.ToString());
    }

    public void OnReply(ClientConnection conn)
    {
        NWGenericReply reply = JsonMapper.ToObject<NWGenericReply>(conn.RawMessage());
		
        if (reply.errorCode == ErrorCode.SUCCESS)
        {
            Bark.Event("PLAYER", "PURCHASEINVSLOTS", "OK");
            IxnonexDebug.LogUI("Slots purchased!");

            // Only one currency is charged: coins when the coin cost is positive, otherwise gems.
            // For example, costCoin 0 and costGem 5 deducts 5 gems.
            if (slotsData.costCoin > 0)
            {
                Globals.Player.UpdateCoin(-slotsData.costCoin);
            }
            else if (slotsData.costGem > 0)
            {
                Globals.Player.UpdateGem(-slotsData.costGem);
            }

            Globals.Player.Data.inventorySlots += slotsData.gainSlots;
        }
        else
        {
            Bark.Event("PLAYER", "PURCHASEINVSLOTS", "FAIL");
            IxnonexDebug.LogUI(reply.message);
        }

        slotsPurchased = true;
        NetworkLoadingScreen.RemovePendingNetworkRequest();
    }
}
