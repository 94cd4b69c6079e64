/*
 * Sends a store receipt, the gem purchase reference and the player's account id to the server for
 * validation, with the Amazon user id added to the payload. The reply is read as money purchase
 * data, and only its error code is checked. Callers poll validateReceiptDone for completion and
 * receiptValidated for the result; OnReply sets both. The receipt text is repeated in every Bark
 * event.
 */
using UnityEngine;
using MongoDB.Bson;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib;
using LitJson;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWValidateAmazonReceipt
{
	/// <summary>
	/// Not reset by Send, so a reused instance keeps the earlier true value until the next reply
	/// arrives.
	/// </summary>
	public bool validateReceiptDone = false;
	public bool receiptValidated = false;
    public string sendReceipt = string.Empty;
	
	public NWValidateAmazonReceipt()
	{

	}
	
	public void Send( string receiptData, ObjectId gemRefID)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		ClientConnection conn = new ClientConnection( OnReply );
		NWAmazonReceiptData dataToSend = new NWAmazonReceiptData( receiptData, gemRefID, Ixnonex.NinjaWarrior.Globals.Player.Data._id );
		dataToSend.amazonUserId = Globals.AmazonUserID;
		conn.Send( "NWVALIDATEAMAZONRECEIPT", dataToSend );
		
		sendReceipt = receiptData;
        Bark.Event(new string[] { "PLAYER", "RECEIPT", "OUT", sendReceipt });
	}
	
	public void OnReply( ClientConnection conn )
	{
        string jsonReply = conn.RawMessage();
		NinjaWarriorClassLib.NWRefMoneyPurchaseData purchaseData = JsonMapper.ToObject<NinjaWarriorClassLib.NWRefMoneyPurchaseData>( jsonReply );

		if( purchaseData.errorCode == NinjaWarriorClassLib.ErrorCode.SUCCESS )
		{
			IxnonexDebug.Log("Amazon Receipt Validation Success!");
            Bark.Event(new string[] { "PLAYER", "RECEIPT", "OK", sendReceipt });
			receiptValidated = true;
		}
		else
        {
			IxnonexDebug.Log("Amazon Receipt Validation Failure!");
			receiptValidated = false;
            Bark.Event(new string[] { "PLAYER", "RECEIPT", "FAIL", sendReceipt });
		}
			
		validateReceiptDone = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
