/*
 * Looks up a dojo and makes it the cached dojo, then brings the player's own dojo membership in
 * line with the server. OnReply stores the found dojo both on this instance and in DojoManager. It
 * then updates the player's dojo ID and rank depending on whether the found dojo is the player's
 * own. If no dojo is found, dojoData is cleared. In every case it sets replyReceived and lowers
 * the pending-request count.
 */
using MongoDB.Bson;
using LitJson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;
using Ixnonex.NinjaWarrior;

public class NWDojoFind
{
	
	public bool replyReceived = false;

	/// <summary>
	/// Holds the last found dojo. It is reset to null when a successful search finds nothing, but
	/// it is left unchanged on a failed request.
	/// </summary>
	public NWDojoData dojoData = null;

	public NWDojoFind ()
	{
	}
	
	public void Send(NWDojoFindData message)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWSendDojoFind.Send");
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWDOJOFIND", message);
	}
	
	public void OnReply(ClientConnection conn)
	{
		string str = conn.RawMessage();
		
		NWDojoFindReply reply = (NWDojoFindReply)JsonMapper.ToObject<NWDojoFindReply>(str);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{	
			if(reply.dojoData != null)
			{
				dojoData = reply.dojoData;
			
				// The cached dojo is replaced by any dojo found, whether or not the player belongs
				// to it.
				DojoManager.Instance.cachedDojo = reply.dojoData;

				IxnonexDebug.Log("Success, Found Dojo ["+reply.dojoData.name+"]");
				IxnonexDebug.Log ("#Memebers ["+reply.dojoData.countMemebers+"]");
				IxnonexDebug.Log ("Created ["+reply.dojoData.dateCreate+"]");

				//editing my dojorank
				if (Globals.Player.Data.dojoID == reply.dojoData._id)
				{
					// When the found dojo is the player's own, the server's rank is taken as it
					// stands. A rank of NONE means the player has been removed, so the dojo ID is
					// cleared as well.
					Globals.Player.Data.dojoRank = reply.dojoRank;
					if (reply.dojoRank == NWDojoData.DojoRank.NONE)
					{
						//dojoMember was deleted
						Globals.Player.Data.dojoID = ObjectId.Empty;
					}
				}
				else if (Globals.Player.Data.dojoID != ObjectId.Empty && reply.dojoRank >= NWDojoData.DojoRank.INITIATE)
				{
					Globals.Player.Data.dojoID = reply.dojoData._id;
					Globals.Player.Data.dojoRank = reply.dojoRank;
				}
			}
			else
			{
				dojoData = null;
				IxnonexDebug.Log("No Dojo found...");
			}
		}
		else
		{
			IxnonexDebug.LogWarning("NWDojoFind Sent message unsuccesful...! :(");
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
	
}
