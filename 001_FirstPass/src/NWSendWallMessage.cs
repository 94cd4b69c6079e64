/*
 * Posts a wall message to the server, logs the attempt and outcome as Bark events, and on success
 * removes an attached gift from the inventory. Send keeps the message object, its gift id and a
 * comma-free copy of its text, which OnReply reuses for its events, so a Send must come first.
 * replyReceived is set after either outcome, and the pending loading-screen request is released at
 * the end.
 */
using UnityEngine;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib;
using LitJson;
using MongoDB.Bson;

public class NWSendWallMessage
{
	public bool replyReceived = false;
	
	private NWWallMessage outMessage = null;
    /// <summary>
    /// ObjectId.Empty means the message carries no gift, which skips the inventory removal in
    /// OnReply.
    /// </summary>
    private ObjectId giftID = ObjectId.Empty;
    private string replacedMessageTxt = string.Empty;

	public NWSendWallMessage()
	{
	}
	
	public void Send( NWWallMessage message )
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
        IxnonexDebug.LogUI("Entering NWSendBoardMessage.Send");
		
        giftID = message.giftID;
		ClientConnection conn = new ClientConnection( OnReply );
		conn.Send( "NWSENDWALLMESSAGE", message );
		
		outMessage = message;
        replacedMessageTxt = outMessage.message.Replace(",", "+"); // Change the commas to + to not cause format problems with the CSV files.
		// The OUT event carries the client's send time, while the OK and FAIL events carry the
		// server's repliedAt.
		Bark.Event( new string[] { "PLAYER", "SENDWALL", "OUT", outMessage.senderID.ToString(),
            outMessage.receiverID.ToString(),
            replacedMessageTxt,
            outMessage.giftID.ToString(),
            outMessage.dateSent.Ticks.ToString() } );
	}
	
	public void OnReply( ClientConnection conn )
    {
        string jsonReply = conn.RawMessage();
		NinjaWarriorClassLib.ReplyBase reply = JsonMapper.ToObject<NinjaWarriorClassLib.ReplyBase>( jsonReply );

		if( reply.errorCode == ErrorCode.SUCCESS )
        {
            Bark.Event( new string[] { "PLAYER", "SENDWALL", "OK", outMessage.senderID.ToString(), outMessage.receiverID.ToString(),
                                        replacedMessageTxt, outMessage.giftID.ToString(), reply.repliedAt.Ticks.ToString() } );
            
            // The local copy (MessageManager.SendWallMessage) takes the server's time and is saved, so the next read asks
            // only for what came after it.
            outMessage.dateSent = reply.repliedAt;
            MessageManager.Instance.SaveWallMessages();

            // Remove the gift
            if (giftID != ObjectId.Empty)
            {
                InventoryManager.Inventory.RemoveItem(giftID);
            }
            
		}
		else
        {
            Bark.Event( new string[] { "PLAYER", "SENDWALL", "FAIL", outMessage.senderID.ToString(), outMessage.receiverID.ToString(),
                                        replacedMessageTxt, outMessage.giftID.ToString(), reply.repliedAt.Ticks.ToString() } );
			
			IxnonexDebug.LogWarning( "NWSendWallMessage Sent message unsuccesful...! :(" );
		}
		
		// Set on failure too, so callers waiting on it must not read it as success.
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
