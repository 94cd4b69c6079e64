/*
 * Requests player data for a given account id and parses the reply as NWPlayerData, using it only
 * to log success or failure. Unlike most requests here, the id comes from the caller and not from
 * the local player. After every reply, replyReceived turns true and the loading-screen counter
 * raised in Send is lowered.
 */
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;

public class NWGetPlayerData
{
	public bool replyReceived = false;
	public NWGetPlayerData playerData;
	public NWGetPlayerData ()
	{
	}

	public void Send (ObjectId playerID)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest ();	
		IxnonexDebug.LogUI("Entering NWGetPlayerData.Send");
		SentBase readyData = new SentBase();
		readyData.accountID = playerID;


		ClientConnection newConn = new ClientConnection (new ClientConnection.ReplyDelegate (this.OnReply));
		newConn.Send ("NWGETPLAYERDATA", readyData);
	}
	
	public void OnReply (ClientConnection conn)
	{
		string message = conn.RawMessage ();
		NWPlayerData reply = JsonMapper.ToObject<NWPlayerData> (message);
		if (reply.errorCode == ErrorCode.SUCCESS) {
			IxnonexDebug.Log ("Sent message succesful!");
		} else {
			IxnonexDebug.LogWarning ("NWGetPlayerData Sent message unsuccesful...! :(");
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest ();	
	}
}
