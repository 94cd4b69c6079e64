/*
 * Fetches leaderboard entries for one challenge and replaces
 * LeaderboardManager.Leaderboard.leaderboardEntries with them. When the player has no personal
 * entry for that challenge, the request is skipped and the list is just emptied.
 */
using UnityEngine;
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;

public class NWGetLeaderboardEntries
{
	public bool entriesLoaded = false;

	public NWGetLeaderboardEntries ()
	{
	}

	public void Send(ObjectId accountID, ObjectId challengeID, int count, RankType rank){
		IxnonexDebug.LogUI("Entering NWGetLeaderboardEntries.Send");
		// personalLeaderBoard is keyed by the challenge id's string form, so the ObjectId is
		// converted before the lookup.
		if (!LeaderboardManager.Leaderboard.personalLeaderBoard.ContainsKey (challengeID.ToString ())) {
			// Dont refresh anything, there is no point...
			LeaderboardManager.Leaderboard.leaderboardEntries.Clear ();
			// Returns before AddPendingNetworkRequest, so the loading-screen counter is raised
			// only when a request is actually sent.
			entriesLoaded = true;
			return;			
		}
		NetworkLoadingScreen.AddPendingNetworkRequest ();
		NWGetLeaderboardEntryData param = new NWGetLeaderboardEntryData (accountID, challengeID, count, rank);
		param.accountID = Ixnonex.NinjaWarrior.Globals.Player.Data._id;
		param.challengeID = challengeID;
		param.count = count;
		param.rank = rank;
		ClientConnection newConn = new ClientConnection(new ClientConnection.ReplyDelegate(this.OnReply));
		newConn.Send("NWGETLEADERBOARDENTRIES" , param);
	}

	public void OnReply(ClientConnection conn){
		NWLeaderboardDisplayDataList reply = JsonMapper.ToObject<NWLeaderboardDisplayDataList>(conn.RawMessage());
		if(reply.errorCode == ErrorCode.SUCCESS){
			// Cleared first so the list holds only this reply's entries; on failure the old
			// entries remain and entriesLoaded stays false.
			LeaderboardManager.Leaderboard.leaderboardEntries.Clear ();
			foreach (NWLeaderboardDisplayData displayData in reply.displayList) {
				LeaderboardManager.Leaderboard.leaderboardEntries.Add (displayData);
			}
			IxnonexDebug.LogUI("Leaderboards loaded!");
			entriesLoaded = true;
		}
		else{
			IxnonexDebug.LogUI("Leaderboards failed to load!");
		}
		NetworkLoadingScreen.RemovePendingNetworkRequest ();
	}
}
