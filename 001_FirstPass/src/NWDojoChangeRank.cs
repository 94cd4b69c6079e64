/*
 * Changes a dojo member's rank and reflects the result locally. Send remembers the target account,
 * since the reply does not say whose rank changed. OnReply, on a successful change, updates that
 * member's rank in DojoManager. When mastership is handed over, it demotes the local player from
 * master to sensei. It then sets replyReceived and lowers the pending-request count.
 */
using MongoDB.Bson;
using LitJson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;
using Ixnonex.NinjaWarrior;

public class NWDojoChangeRank
{
	/// <summary>
	/// Set in Send and read in OnReply to find the member to update, so one instance should handle
	/// a single request at a time.
	/// </summary>
	private ObjectId playerID;

	public NWDojoChangeRank ()
	{
	}
	
	public bool replyReceived = false;
	
	public void Send(NWDojoChangeRankData message)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWDojoChangeRank.Send");

		playerID = message.accountIDTarget;
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWDOJOCHANGERANK", message);

		Bark.Event (new string[]{"DOJO","CHANGERANK","OUT",message.dojoID.ToString(),message.accountIDTarget.ToString(),message.newRank.ToString()});

	}
	
	public void OnReply(ClientConnection conn)
	{
		string str = conn.RawMessage();
		
		NWDojoRankChangeReply reply = (NWDojoRankChangeReply)JsonMapper.ToObject<NWDojoRankChangeReply>(str);
	
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			// A reply can succeed at the protocol level and still refuse the rank change. Only
			// RankChangeState.SUCCESS updates local data.
			switch (reply.rankResult) 
			{
			case NWDojoRankChangeReply.RankChangeState.SUCCESS:
				IxnonexDebug.Log("Success, update rank!");
				DojoManager.Instance.GetDojoMember(playerID).dojoRank = reply.newRank;
				// Promoting someone to MASTER means the current master, if that is the local
				// player, becomes SENSEI. Promotions to other ranks leave the local player's rank
				// untouched.
				if (reply.newRank == NWDojoData.DojoRank.MASTER) 
				{
					if (Globals.Player.Data.dojoRank == NWDojoData.DojoRank.MASTER) 
					{
						Globals.Player.Data.dojoRank = NWDojoData.DojoRank.SENSEI;
					}
				}
				break;
			default:
				IxnonexDebug.Log("ERROR did not modify rank");
				break;
			}			
		}
		else
		{
			IxnonexDebug.LogWarning("NWDojoChangeRank Sent message unsuccesful...! :(");
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
