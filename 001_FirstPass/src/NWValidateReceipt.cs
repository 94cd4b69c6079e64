/*
 * Sends a receipt string to the server for validation, adding the gem purchase reference and the
 * player's account id to the payload after construction. The reply is parsed as money purchase
 * data, and only its error code is checked. validateReceiptDone shows that a reply arrived and
 * receiptValidated whether it succeeded. The receipt string is included in the OUT, OK and FAIL
 * Bark events.
 */
using UnityEngine;
using MongoDB.Bson;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib;
using LitJson;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWValidateReceipt
{
	public bool validateReceiptDone = false;
	public bool receiptValidated = false;
    public string sendReciept = string.Empty;
	
	public NWValidateReceipt()
	{

	}
	
	public void Send( string reciept, ObjectId gemRefID)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		ClientConnection conn = new ClientConnection( OnReply );
		NinjaWarriorClassLib.NWReceiptData dataToSend = new NinjaWarriorClassLib.NWReceiptData( reciept );
		dataToSend.moneyPurchaseID = gemRefID;
		dataToSend.accountID = Ixnonex.NinjaWarrior.Globals.Player.Data._id;
		conn.Send( "NWVALIDATERECEIPT", dataToSend );
		
		sendReciept = reciept;
		Bark.Event(new string[] { "PLAYER", "RECEIPT", "OUT", sendReciept });
	}
	
	public void OnReply( ClientConnection conn )
    {
        string jsonReply = conn.RawMessage();
		NinjaWarriorClassLib.NWRefMoneyPurchaseData purchaseData = JsonMapper.ToObject<NinjaWarriorClassLib.NWRefMoneyPurchaseData>( jsonReply );

		if( purchaseData.errorCode == NinjaWarriorClassLib.ErrorCode.SUCCESS )
		{
			IxnonexDebug.Log("Validation Success!");
			Bark.Event(new string[] { "PLAYER", "RECEIPT", "OK", sendReciept });
			receiptValidated = true;
		}
		else
        {
			IxnonexDebug.Log("Validation Failure!");
			// Cleared on failure so a reused instance cannot keep an earlier success.
			receiptValidated = false;
			Bark.Event(new string[] { "PLAYER", "RECEIPT", "FAIL", sendReciept });
		}
			
		validateReceiptDone = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
