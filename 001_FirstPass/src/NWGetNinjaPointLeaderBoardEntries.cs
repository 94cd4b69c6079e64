/*
 * Sends a ninja point leaderboard request built by the caller. On success it replaces
 * LeaderboardManager.Leaderboard.cachedNinjaPointEntries with the returned list; a failed reply
 * leaves the previous list in place.
 */
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

public class NWGetNinjaPointLeaderBoardEntries
{
	public bool replyReceived = false;

	public NWGetNinjaPointLeaderBoardEntries ()
	{
	}

	public void Send(NWGetNinjaPointEntryData getRequest){
		NetworkLoadingScreen.AddPendingNetworkRequest ();
		IxnonexDebug.LogUI("Entering NWGetNinjaPointLeaderboardEntries.Send");

		ClientConnection newConn = new ClientConnection(new ClientConnection.ReplyDelegate(this.OnReply));
		newConn.Send("NWGETNINJAPOINTLEADERBOARD" , getRequest);
	}
	
	public void OnReply(ClientConnection conn){
		NWNinjaPointLeaderBoardEntryList reply = JsonMapper.ToObject<NWNinjaPointLeaderBoardEntryList>(conn.RawMessage());
		if(reply.errorCode == ErrorCode.SUCCESS){
			LeaderboardManager.Leaderboard.cachedNinjaPointEntries = reply.leaderboardList;
			IxnonexDebug.LogUI("Leaderboards loaded!");
		}
		else{
			IxnonexDebug.LogUI("Leaderboards failed to load!");
		}
		// replyReceived and the loading-screen counter are updated after every reply, matching the
		// AddPendingNetworkRequest in Send.
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest ();
	}
}
