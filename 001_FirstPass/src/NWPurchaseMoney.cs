/*
 * Buys coins or gems with the other currency. Send stores the reference entry and its ID string,
 * and OnReply charges the cost, credits gainMoney to the currency chosen by isCoinPurchase and
 * shows a confirmation popup. moneyPurchased marks that a reply was handled, not that it
 * succeeded.
 */
using Ixnonex;
using Ixnonex.NinjaWarrior;
using MongoDB.Bson;
using LitJson;
using NinjaWarriorClassLib;

public class NWPurchaseMoney
{
    /// <summary>
    /// Filled by Send and reused in OnReply's analytics events, so success and failure are tagged
    /// with the same item.
    /// </summary>
    public string sentItemRefID = string.Empty;
    public bool moneyPurchased = false;
    private NWRefMoneyPurchaseData moneyData;

    public NWPurchaseMoney()
    {}

    public void Send(ObjectId accountID, NWRefMoneyPurchaseData moneyRef)
    {
        NetworkLoadingScreen.AddPendingNetworkRequest();

        IxnonexDebug.LogUI("Entering NWPurchaseMoney.Send");
        moneyData = moneyRef;
        ClientConnection conn = new ClientConnection(OnReply);
        conn.Send(ServerConnSettings.NWPurchaseMoney, new NWUseBoostData(accountID, moneyRef._id));
        sentItemRefID = moneyRef._id.ToString();

        Bark.Event("PLAYER", "PURCHASEMONEY", "SEND", sentItemRefID);
    }

    public void OnReply(ClientConnection conn)
    {
        NWGenericReply reply = JsonMapper.ToObject<NWGenericReply>(conn.RawMessage());
		
        if (reply.errorCode == ErrorCode.SUCCESS)
        {
            Bark.Event("PLAYER", "PURCHASEMONEY", "OK", sentItemRefID);
            IxnonexDebug.LogUI("Money purchased!");

            // The cost comes from coins if costCoin is positive, otherwise from gems if costGem is
            // positive; if both are zero, nothing is deducted.
            if (moneyData.costCoin > 0)
            {
                Globals.Player.UpdateCoin(-moneyData.costCoin);
            }
            else if (moneyData.costGem > 0)
            {
                Globals.Player.UpdateGem(-moneyData.costGem);
            }

            // Example: isCoinPurchase false, costCoin 100 and gainMoney 10 takes 100 coins and
            // then adds 10 gems.
            if (moneyData.isCoinPurchase)
            {
                Globals.Player.UpdateCoin(moneyData.gainMoney);

                PopupManager.CreatePopup(Popup.PopupTypes.OkPopup,
                                         "Purchase Coins",
                                         "Coins purchased!");
            }
            else
            {
                Globals.Player.UpdateGem(moneyData.gainMoney);
                PopupManager.CreatePopup(Popup.PopupTypes.OkPopup,
                                         "Purchase Gems",
                                         "Gems purchased!");
            }
        }
        else
        {
            Bark.Event("PLAYER", "PURCHASEMONEY", "FAIL", sentItemRefID);
            IxnonexDebug.LogUI(reply.message);
        }

        moneyPurchased = true;
        NetworkLoadingScreen.RemovePendingNetworkRequest();
    }
}
