/*
 * Sends the player's current skin color and gender from Globals.Player.Data to the server under
 * the player's account id. The reply is only logged, and local data is not changed either way.
 * replyReceived becomes true after any reply, and the pending loading-screen request opened in
 * Send is released in OnReply.
 */
using UnityEngine;
using MongoDB.Bson;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib;
using LitJson;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWSetGenderAndSkin
{
    public bool replyReceived = false;

    public NWSetGenderAndSkin()
	{
	}
	
	public void Send()
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
        IxnonexDebug.LogUI("Entering NWSetGenderAndSkin.Send");
		ClientConnection conn = new ClientConnection( OnReply );
        NWSendSkinGenderParams sendParams = new NWSendSkinGenderParams( Globals.Player.Data.skinColor, Globals.Player.Data.isFemale );
        sendParams.accountID = Globals.Player.Data._id;
		conn.Send( "NWSETGENDERANDSKIN", sendParams );
	}
	
	public void OnReply( ClientConnection conn )
    {
        string jsonReply = conn.RawMessage();
		ReplyBase reply = JsonMapper.ToObject<ReplyBase>( jsonReply );

		if( reply.errorCode == ErrorCode.SUCCESS )
		{
			IxnonexDebug.LogUI( "Skin and Gender set" );
		}
		else
        {
			IxnonexDebug.LogUI( "Setting skin and gender failed!" );
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
