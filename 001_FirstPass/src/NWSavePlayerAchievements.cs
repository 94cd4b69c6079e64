/*
 * Pushes the updated achievements list to the server and, on success, clears AchievementManager's
 * queue of achievements to push. On failure the queue is left as it is, so those achievements stay
 * queued. replyReceived marks that a reply arrived.
 */
using UnityEngine;
using LitJson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using Ixnonex;

public class NWSavePlayerAchievements
{
	public bool replyReceived = false;

	public NWSavePlayerAchievements ()
	{ }
	
	public void Send(NWSentAchievementsList updatedAchievements)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWSavePlayerAchievements.Send");
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWSAVEPLAYERACHIEVEMENTS", updatedAchievements);
	}

	public void OnReply(ClientConnection conn)
	{
		string jsonResult = conn.RawMessage();
		// Only the base reply is parsed, since just the error code is checked.
		ReplyBase reply = JsonMapper.ToObject<ReplyBase>(jsonResult);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			IxnonexDebug.Log("Sent message succesful!");
			AchievementManager.Instance.ClearAchievementsToPush();
		}
		else
		{
			IxnonexDebug.LogWarning("NWSavePlayerAchievements Sent message unsuccesful...! :(");
		}

		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
