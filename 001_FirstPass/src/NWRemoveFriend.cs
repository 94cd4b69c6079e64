/*
 * Ends a friendship by sending a relationship with status NONE, and on success removes the
 * matching friend from the player's local list. replyReceived is set after any reply.
 */
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using LitJson;
using System.Collections.Generic;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWRemoveFriend
{
	private NWFriendData friendToRemove;
	
	public bool replyReceived = false;

	public NWRemoveFriend (){ }
	
	public void Send(ObjectId friendID, string username)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		// Kept so OnReply can find the friend by ID once the server answers.
		friendToRemove = new NWFriendData(friendID, username);
		ClientConnection conn = new ClientConnection(OnReply);
		NWRelationshipData relationShipData = new NWRelationshipData(Globals.Player.Data._id, friendID, NWRelationshipData.RelationStatus.NONE);
		conn.Send(ServerConnSettings.NWRemoveFriend, relationShipData);

		Bark.Event("PLAYER", "REMOVEFRIEND", "OUT", friendID.ToString(), username);
	}

	public void OnReply(ClientConnection conn)
	{
		string jsonResult = conn.RawMessage();
		NWGenericReply reply = JsonMapper.ToObject<NWGenericReply>(jsonResult);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			foreach (NWFriendData friendData in Globals.Player.Data.friendList)
			{
				if (friendData._id == friendToRemove._id)
				{
					Globals.Player.Data.friendList.Remove(friendData);
					// The break right after Remove is needed, because changing a list while
					// foreach walks it throws on the next step; only the first match is removed.
					break;
				}
			}
		}
		else
		{
			IxnonexDebug.LogUI(reply.message);
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
