/*
 * Checks the player's wall for new messages and reports the count to the message manager. Send
 * stamps the player's account ID onto the caller's params. OnReply, after a successful reply,
 * records the count and whether the battle log should open. The flag is then set and the
 * pending-request count lowered.
 */
using UnityEngine;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

using MongoDB.Bson;
using LitJson;

using Ixnonex.NinjaWarrior;

public class NWCheckNewWallMessages
{

	public bool replyReceived = false;
	/// <summary>
	/// Read by callers after replyReceived turns true.
	/// </summary>
	public bool showBattleLog = false;
	
	public void Send(NWGetWallMessageParams wallParams)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		
		wallParams.accountID = Globals.Player.Data._id;
		
		IxnonexDebug.LogUI("Entering NWCheckNewBoardMessages.Send");
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWCHECKNEWWALLMESSAGES", wallParams);

	}
	
	public void OnReply(ClientConnection conn)
	{
		string str = conn.RawMessage();
		
		NWCheckWallReply reply = (NWCheckWallReply)JsonMapper.ToObject<NWCheckWallReply>(str);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			IxnonexDebug.LogUI("NWCheckNewBoardMessages success!");

			// A reply with no new messages leaves showBattleLog at its previous value, so it is
			// updated only when there is something to show.
			if (reply.messageCount > 0)
			{
				showBattleLog = reply.showBattleLog;
			}
			
			MessageManager.Instance.SetNewMessagesAmount(reply.messageCount);
		}
		else
		{
			// The message count is not reset on failure, so the manager keeps its last known
			// amount.
			IxnonexDebug.LogUI("NWCheckNewBoardMessages failed...");
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
