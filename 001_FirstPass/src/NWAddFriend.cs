/*
 * Sends a pending friend request from the current player to another account. When the server
 * reports success, OnReply credits one FriendsGained achievement action. In every case it then
 * sets replyReceived and lowers the pending-request count that Send raised.
 */
using UnityEngine;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

using MongoDB.Bson;
using LitJson;

using Ixnonex.NinjaWarrior;

public class NWAddFriend
{
	
	/// <summary>
	/// Becomes true after any reply, so callers polling it cannot tell success from failure by this
	/// flag.
	/// </summary>
	public bool	replyReceived = false;
	

	public void Send(ObjectId friendID)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		ClientConnection conn = new ClientConnection(OnReply);
		
		// The sender is always the signed-in player, and the relationship starts in the PENDING
		// state.
		NWRelationshipData data = new NWRelationshipData(Globals.Player.Data._id,friendID,NWRelationshipData.RelationStatus.PENDING);
		
		conn.Send("NWADDFRIEND", data);
		Bark.Event(new string[]{"PLAYER","ADDFRIEND","OUT",friendID.ToString()});
	}
	
	public void OnReply(ClientConnection conn)
	{
		string str = conn.RawMessage();
		
		NWFriendData reply = (NWFriendData)JsonMapper.ToObject<NWFriendData>(str);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			AchievementManager.Instance.OnAchievementAction(NinjaWarriorClassLib.Achievements.AchievementType.FriendsGained,1);
			IxnonexDebug.LogUI("Friend request was successful");
		}
		else
		{
			IxnonexDebug.LogUI("Friend request was unsuccessful... :(");
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
