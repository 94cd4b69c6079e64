/*
 * Requests the local player's stored achievements. On success it passes the whole parsed reply to
 * AchievementManager.Instance.ReceivedFromServer; a failed reply only logs a warning. After every
 * reply, replyReceived turns true and the loading-screen counter raised in Send is lowered.
 */
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;

public class NWGetPlayerAchievements
{
	public bool replyReceived = false;

	public NWGetPlayerAchievements ()
	{
	}

	public void Send(){
		NetworkLoadingScreen.AddPendingNetworkRequest ();
		IxnonexDebug.LogUI("Entering NWGetPlayerAchievements.Send");

		SentBase readyData = new SentBase();
		// The account id is read from Globals at send time.
		readyData.accountID = Ixnonex.NinjaWarrior.Globals.Player.Data._id;

		ClientConnection newConn = new ClientConnection(new ClientConnection.ReplyDelegate(this.OnReply));
		newConn.Send("NWGETPLAYERACHIEVEMENTS", readyData);
	}
	
	public void OnReply(ClientConnection conn){
		string message = conn.RawMessage();
		NWStoredAchievements reply = JsonMapper.ToObject<NWStoredAchievements>(message);
		if(reply.errorCode == ErrorCode.SUCCESS){
			IxnonexDebug.Log("Sent message succesful!");
			AchievementManager.Instance.ReceivedFromServer (reply);
		}
		else{
			IxnonexDebug.LogWarning ("NWGetPlayerAchievements Sent message unsuccesful...! :(");
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest ();
	}
}
