/*
 * Sends a dojo join request and applies the reply to the local player. Send counts a pending
 * request on the loading screen and passes OnReply to a new ClientConnection. OnReply parses the
 * JSON reply, and the player's dojo ID and INITIATE rank are set only when both errorCode and
 * joinResult are SUCCESS.
 */
using LitJson;
using MongoDB.Bson;
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class NWDojoJoin
{
	public bool replyReceived = false;
	
    public NWDojoJoin()
    {
		
	}
	
	public void Send(NWDojoJoinData message)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWDojoJoin.Send");
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWDOJOJOIN", message);
	}
	
	public void OnReply(ClientConnection conn){
		string replyString = conn.RawMessage();
		
		var messageObject = JsonMapper.ToObject<NWDojoJoinReply>(replyString);
		if(messageObject.errorCode == ErrorCode.SUCCESS){
			NWDojoJoinReply.JoinState joinResult = messageObject.joinResult;
			switch(joinResult)
			{
			case NWDojoJoinReply.JoinState.SUCCESS:
				{
					IxnonexDebug.Log("Success, welcome to the Dojo Initiate!");
					
					//update personal player data
					Globals.Player.Data.dojoID = messageObject._id;
					Globals.Player.Data.dojoRank = NWDojoData.DojoRank.INITIATE;
					Partytrack.sendEvent("dojo_interaction");
					break;
				}
			default:
			    IxnonexDebug.Log("ERROR Can't join Dojo, its full!");
				break;
			}
			
		}else{
			IxnonexDebug.LogWarning("NWDojoJoin Sent message unsuccesful...! :(");
		}
		// Set on every reply outcome so a polling caller is released; the pending count added in
		// Send is removed right after.
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
