/*
 * Sends Google purchase data with its signature, the gem purchase reference and the player's
 * account id to the server for validation. Only the error code of the reply, read as money
 * purchase data, decides the result. validateReceiptDone marks that a reply arrived and
 * receiptValidated whether it was accepted. The purchase data string, not the signature, is the
 * value logged in each Bark event.
 */
using UnityEngine;
using MongoDB.Bson;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib;
using LitJson;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWValidateGoogleReceipt
{
	/// <summary>
	/// Set only in OnReply and never cleared, so one instance reports completion for a single round
	/// trip.
	/// </summary>
	public bool validateReceiptDone = false;
	public bool receiptValidated = false;
    public string sendReceipt = string.Empty;
	
	public NWValidateGoogleReceipt()
	{

	}
	
	public void Send( string purchaseData, string signature, ObjectId gemRefID)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		ClientConnection conn = new ClientConnection( OnReply );
		NWGoogleReceiptData dataToSend = new NWGoogleReceiptData( purchaseData, signature, gemRefID, Ixnonex.NinjaWarrior.Globals.Player.Data._id );
		conn.Send( "NWVALIDATEGOOGLERECEIPT", dataToSend );
		
		sendReceipt = purchaseData;
        Bark.Event(new string[] { "PLAYER", "RECEIPT", "OUT", sendReceipt });
	}
	
	public void OnReply( ClientConnection conn )
	{
        string jsonReply = conn.RawMessage();
		NinjaWarriorClassLib.NWRefMoneyPurchaseData purchaseData = JsonMapper.ToObject<NinjaWarriorClassLib.NWRefMoneyPurchaseData>( jsonReply );

		if( purchaseData.errorCode == NinjaWarriorClassLib.ErrorCode.SUCCESS )
		{
			IxnonexDebug.Log("Google Receipt Validation Success!");
            Bark.Event(new string[] { "PLAYER", "RECEIPT", "OK", sendReceipt });
			receiptValidated = true;
		}
		else
        {
			IxnonexDebug.Log("Google Receipt Validation Failure!");
			receiptValidated = false;
            Bark.Event(new string[] { "PLAYER", "RECEIPT", "FAIL", sendReceipt });
		}
			
		validateReceiptDone = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
