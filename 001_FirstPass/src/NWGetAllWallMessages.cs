/*
 * Requests all wall messages for the given parameters and stores them in MessageManager, keyed by
 * the reply's _id. OnReply keeps the parsed reply in wallMessages for callers, then sets
 * replyReceived and removes the loading-screen request on both outcomes.
 */
using LitJson;
using MongoDB.Bson;
using UnityEngine;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib.Reply;

public class NWGetAllWallMessages
{
	public bool replyReceived = false;
	public NWReceivedWallMessageList wallMessages;
	
    public NWGetAllWallMessages()
    {
		
	}
	
	public void Send(NWGetWallMessageParams wallParams)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWGetAllWallMessages.Send");
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWGETALLWALLMESSAGES", wallParams);
	}
	
	public void OnReply(ClientConnection conn){
		string replyString = conn.RawMessage();
		wallMessages = JsonMapper.ToObject<NWReceivedWallMessageList>(replyString);
		if(wallMessages.errorCode == ErrorCode.SUCCESS){
			IxnonexDebug.LogUI("Leaderboard entry added/updated!");
			// The key comes from the reply rather than from the sent parameters.
			MessageManager.Instance.SetWallMessages(wallMessages._id, wallMessages);
		}else{
			IxnonexDebug.LogUI("Leaderboard entry failed to add/update!");
		}
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
