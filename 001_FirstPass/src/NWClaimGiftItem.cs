/*
 * Claims a gift item on the server and, on success, marks the caller's item as claimed. Send keeps
 * the original item and sends a reduced copy holding just its ID and type. OnReply updates the
 * original only when the server accepts the claim. It then sets replyReceived and lowers the
 * pending-request count.
 */
using UnityEngine;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

using MongoDB.Bson;
using LitJson;

public class NWClaimGiftItem
{
	public bool replyReceived = false;
	
	/// <summary>
	/// The caller's item object. OnReply changes it directly so that any UI holding the same
	/// reference sees the claim.
	/// </summary>
	private NWInvItemBase item;

	public void Send(NWInvItemBase message)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWSendBoardMessage.Send");

		item = message;

		// Builds a separate payload so only _id, itemType and claimed=false are sent. The caller's
		// item is not changed until the server replies.
		NWInvItemBase claimItemParam = new NWInvItemBase();
		claimItemParam._id = message._id;
		claimItemParam.itemType = message.itemType;
		claimItemParam.claimed = false;

		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWCLAIMGIFTITEM", claimItemParam);
		Bark.Event (new string[]{"PLAYER", "CLAIMGIFT", "OUT", message.itemType.ToString()});
	}
	
	public void OnReply(ClientConnection conn)
	{
		string str = conn.RawMessage();
		
		ReplyBase reply = JsonMapper.ToObject<ReplyBase>(str);

		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			item.claimed = true;
			// The claim time is stamped on the client with its current UTC clock.
			item.claimBy = System.DateTime.UtcNow;
		}
		else
		{
			IxnonexDebug.LogWarning("NWClaimGiftItem Sent message unsuccesful...! :(");
		}

		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
