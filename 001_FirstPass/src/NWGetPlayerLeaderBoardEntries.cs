/*
 * Fetches the local player's own leaderboard entries and stores them in
 * LeaderboardManager.Leaderboard.personalLeaderBoard, keyed by challenge id string, then saves the
 * board through SaveCachedLeaderboard. NWGetLeaderboardEntries reads this board to decide whether
 * a challenge's entries are worth fetching.
 */
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;

public class NWGetPlayerLeaderBoardEntries
{
	public bool replyReceived;

	public NWGetPlayerLeaderBoardEntries ()
	{
		replyReceived = false;
	}

	public void Send(){
		NetworkLoadingScreen.AddPendingNetworkRequest ();
		SentBase readyData = new SentBase();
		readyData.accountID = Ixnonex.NinjaWarrior.Globals.Player.Data._id;
		ClientConnection newConn = new ClientConnection(new ClientConnection.ReplyDelegate(this.OnReply));
		newConn.Send("NWGETPLAYERLEADERBOARDENTRIES", readyData);
	}
	
	public void OnReply(ClientConnection conn){
		string message = conn.RawMessage ();
		NWLeaderboardDisplayDataList refItems = JsonMapper.ToObject<NWLeaderboardDisplayDataList> (conn.RawMessage ());
		if (refItems.errorCode == ErrorCode.SUCCESS) {
			// An empty reply clears the personal board and the loop adds nothing. Otherwise each
			// entry is inserted or overwritten by challenge id, so challenges missing from the
			// reply keep their earlier entries.
			if( refItems.displayList.Count == 0){
				LeaderboardManager.Leaderboard.personalLeaderBoard.Clear();
				foreach(NWLeaderboardDisplayData entry in refItems.displayList){
					LeaderboardManager.Leaderboard.personalLeaderBoard.Add(entry.leaderboardData.challengeID.ToString(),entry);
				}
			}else{
				foreach(NWLeaderboardDisplayData entry in refItems.displayList){
					if(LeaderboardManager.Leaderboard.personalLeaderBoard.ContainsKey(entry.leaderboardData.challengeID.ToString())){
						LeaderboardManager.Leaderboard.personalLeaderBoard[entry.leaderboardData.challengeID.ToString()] = entry;
					}else{
						LeaderboardManager.Leaderboard.personalLeaderBoard.Add(entry.leaderboardData.challengeID.ToString(),entry);
					}
				}
			}
			// Runs only after a successful reply; on failure no save happens.
			LeaderboardManager.Leaderboard.SaveCachedLeaderboard();
		} else {
			IxnonexDebug.LogUI("player rank failed");
		}
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest ();
	}
}
