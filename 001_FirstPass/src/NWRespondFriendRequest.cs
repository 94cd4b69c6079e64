/*
 * Answers a friend request with a chosen relationship status, then on success writes that status
 * into the matching local friend entry. Send keeps the friend ID and status for OnReply. Accepting
 * a request also adds one to the friends-gained achievement.
 */
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib.Achievements;
using LitJson;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWRespondFriendRequest
{
	public bool replyReceived = false;
	
	private ObjectId friendResponded;
	private NWRelationshipData.RelationStatus friendStatus;
	
	public NWRespondFriendRequest()
	{
		
	}
	
	public void Send(ObjectId friendID, NWRelationshipData.RelationStatus response)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		
		ClientConnection conn = new ClientConnection(OnReply);
		friendStatus = response;
		friendResponded = friendID;
		
		NWRelationshipData relationShipData = new NWRelationshipData(Globals.Player.Data._id, friendID, response);
		conn.Send(ServerConnSettings.NWRespondFriendRequest, relationShipData);

		// Only blocking and accepting are logged; other statuses are sent without an event.
		if (response == NWRelationshipData.RelationStatus.BLOCKED)
		{
			Bark.Event("PLAYER", "FRIEND", "BLOCK", friendID.ToString());
		}
		else if (response == NWRelationshipData.RelationStatus.FRIENDS)
		{
			Bark.Event("PLAYER", "FRIEND", "ACCEPTED", friendID.ToString());
		}
	}

	public void OnReply(ClientConnection conn)
	{
		string jsonResult = conn.RawMessage();
		// The reply is read as friend data, but only its error code is used.
		NWFriendData reply = JsonMapper.ToObject<NWFriendData>(jsonResult);

		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			foreach (NWFriendData friendData in Globals.Player.Data.friendList)
			{
				if(friendData._id == friendResponded)
				{
					// The status is updated in place, and only the first friend with that ID
					// changes; if none matches, nothing local changes.
					friendData.status = friendStatus;

					if(friendStatus == NWRelationshipData.RelationStatus.FRIENDS)
					{
						AchievementManager.Instance.OnAchievementAction(AchievementType.FriendsGained, 1);
					}

					break;
				}
			}
		}
		else
		{
			IxnonexDebug.LogUI("Friend request was unsuccessful... :(");
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
