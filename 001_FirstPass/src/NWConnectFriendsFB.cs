/*
 * Links the player's social friends to the game by sending their external IDs along with the
 * player's account ID. Send posts one request with the whole list and raises one Bark event per
 * friend ID. OnReply changes no local data even on success. It always sets Reply and lowers the
 * pending-request count.
 */
using System.Collections.Generic;
using LitJson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

public class NWConnectFriendsFB
{
	public NWConnectFriendsFB()
	{
		// Reply starts false so that callers can poll it until OnReply sets it.
		Reply = false;
	}
	
	public bool Reply { get; set; }
	
	public void Send(List<string> friendIDs)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();


		NWConnectFriendsParams param = new NWConnectFriendsParams();

		param.friendIDs = friendIDs;
		
		param.accountID = Ixnonex.NinjaWarrior.Globals.Player.Data._id;
			
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWCONNECTFRIENDSFB",param);

		// An empty list still sends the request but raises no events.
		foreach(string s in friendIDs)
		{
			Bark.Event (new string[]{"PLAYER","CONNECTFRIENDFB","OUT",s.ToString()});
		}
	}

	public void OnReply(ClientConnection conn)
	{
		string str = conn.RawMessage();

		NWConnectFriendsReply reply = (NWConnectFriendsReply)JsonMapper.ToObject<NWConnectFriendsReply>(str);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{

		}

		// Set on success and failure alike.
		Reply = true;
		IxnonexDebug.Log("CONNECT FACEBOOK FRIENDS DONE");
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}		
}
