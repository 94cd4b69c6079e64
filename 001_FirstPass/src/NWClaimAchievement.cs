/*
 * Claims an achievement reward for the current player. Send writes the player's account ID into
 * the caller's params, keeps a reference to that object, and sends it. OnReply passes a successful
 * reply to AchievementManager, which applies the claimed reward. It then releases the pending
 * request in either case.
 */
using UnityEngine;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

using MongoDB.Bson;
using LitJson;

using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWClaimAchievement
{

	/// <summary>
	/// Turns true after any reply and does not show success.
	/// </summary>
	public bool	replyReceived = false;

	/// <summary>
	/// Refers to the same object the caller passed in, not a copy of it.
	/// </summary>
	private NWClaimAchievementParams claimedAchievement;

	public void Send(NWClaimAchievementParams claimAchievementParams)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();

		IxnonexDebug.LogUI("Entering NWClaimAchievement.Send");

		
		claimAchievementParams.accountID = Globals.Player.Data._id;

		// The account ID is set before the reference is stored, so the stored object and the sent
		// payload both carry it.
		claimedAchievement = claimAchievementParams;
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWCLAIMACHIEVEMENT",claimedAchievement);
	}

	public void OnReply(ClientConnection conn)
	{
		string str = conn.RawMessage();
		
		NWClaimedRewardReply reply = (NWClaimedRewardReply)JsonMapper.ToObject<NWClaimedRewardReply>(str);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			IxnonexDebug.Log ("Sent message succesful!");
			AchievementManager.Instance.OnAchievementClaimed (reply);

		}
		else
		{
			IxnonexDebug.LogWarning("NWSavePlayerAchievements Sent message unsuccesful...! :(");
		}

		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	
    }
}
