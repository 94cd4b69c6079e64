/*
 * Fetches the messages for one wall and passes any new ones to MessageManager under the wall's ID,
 * also counting them toward the messages-received achievement. A local filter skips the server
 * entirely and marks the reply as received at once.
 */
using UnityEngine;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Achievements;
using LitJson;
using MongoDB.Bson;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWReceiveWallMessages
{
	/// <summary>
	/// Kept from Send so OnReply can file the messages under the wall they were requested for.
	/// </summary>
	public ObjectId refID;

	public bool replyReceived = false;
	/// <summary>
	/// True only when a successful reply held at least one message.
	/// </summary>
	public bool newMessagesReceived = false;

	public NWReceiveWallMessages () { }

	public void Send (NWGetWallMessageParams wallParams)
	{
		refID = wallParams.reqWallID;

		if (wallParams.reqFilter == WallFilter.Local)
		{
			// No request is made in this branch, so no pending request is added and OnReply never
			// runs for this call.
			replyReceived = true;
		}
		else
		{
			NetworkLoadingScreen.AddPendingNetworkRequest();
			wallParams.accountID = Globals.Player.Data._id;
			wallParams.sentAt = System.DateTime.UtcNow;
			ClientConnection conn = new ClientConnection (OnReply);
			conn.Send (ServerConnSettings.NWReceiveBoardMessages, wallParams);
		}
	}

	public void OnReply (ClientConnection conn)
	{
		string jsonResult = conn.RawMessage ();
		NWReceivedWallMessageList reply = JsonMapper.ToObject<NWReceivedWallMessageList> (jsonResult);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			if (reply.messageList.Count > 0)
			{
				newMessagesReceived = true;
				MessageManager.Instance.AddNewMessages(refID, reply);
				AchievementManager.Instance.OnAchievementAction(AchievementType.MessagesReceived, reply.messageList.Count);

				IxnonexDebug.LogUI("Wall messages pulled!");
			}
		}
		else
		{
			IxnonexDebug.LogUI("Leaderboard entry failed to add/update!");
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
