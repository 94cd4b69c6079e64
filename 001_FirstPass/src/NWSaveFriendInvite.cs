/*
 * Asks the server to create a friend invite for the player and keeps the returned invite data.
 * isDone starts true, so a caller sees it as idle until Send clears it.
 */
using UnityEngine;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using LitJson;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWSaveFriendInvite
{
	public NWFriendInviteData inviteData;
	public bool success = false;
	public bool isDone = true;

	public NWSaveFriendInvite() { }
	
	public void Send()
	{
		isDone = false;
		NetworkLoadingScreen.AddPendingNetworkRequest();
		inviteData = new NWFriendInviteData();
		ClientConnection conn = new ClientConnection(OnReply);
		inviteData._id = Globals.Player.Data._id;
		conn.Send(ServerConnSettings.NWSaveFriendInvite, inviteData);
	}

	public void OnReply(ClientConnection conn)
	{
		string jsonResult = conn.RawMessage();
		// The sent invite object is replaced by the parsed reply, so inviteData holds the server's
		// values afterwards.
		inviteData = JsonMapper.ToObject<NWFriendInviteData>(jsonResult);

		if(inviteData.errorCode == ErrorCode.SUCCESS){
			success = true;
		}else{
			success = false;
		}

		isDone = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
