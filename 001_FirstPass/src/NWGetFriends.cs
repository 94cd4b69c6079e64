/*
 * Requests the local player's friends from the server and adds them to the player's friendList.
 */
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;

public class NWGetFriends
{
	public bool replyReceived = false;
	
	public NWGetFriends ()
	{
	}

	public void Send(){
		// Raises the loading-screen counter; OnReply lowers it after every reply, so the two calls
		// pair up around one request.
		NetworkLoadingScreen.AddPendingNetworkRequest ();
		ClientConnection newConn = new ClientConnection(new ClientConnection.ReplyDelegate(this.OnReply));
		NWIdParams param = new NWIdParams();
		param.accountID = Ixnonex.NinjaWarrior.Globals.Player.Data._id;
		newConn.Send("NWGETFRIENDS", param);
	}

	public void OnReply(ClientConnection conn){
		string message = conn.RawMessage();
		NWFriendDataList reply = JsonMapper.ToObject<NWFriendDataList>(message);
		
		if(reply.errorCode == ErrorCode.SUCCESS){
			// Appends to friendList without clearing it first.
			Ixnonex.NinjaWarrior.Globals.Player.Data.friendList.AddRange(reply.friendDataList);
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
