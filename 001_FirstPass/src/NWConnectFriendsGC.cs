/*
 * Links the player's platform friends by external ID and, on success, adds the matching accounts
 * to the local friend list. Send sets callSent before sending so callers can tell a request is in
 * flight. OnReply appends the server's friend entries, logs each one, then sets Reply and lowers
 * the pending-request count.
 */
using System.Collections.Generic;
using LitJson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

public class NWConnectFriendsGC
{
    public NWConnectFriendsGC()
	{
		Reply = false;
        // Both flags start false, and each one is only set to true later in the code shown.
        callSent = false;
	}
	
	public bool Reply { get; set; }

    public bool callSent;
	
	public void Send(List<string> friendIDs)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering Get Friends from Game Center.Send");

	    NWConnectFriendsParams param = new NWConnectFriendsParams();
	    param.friendIDs = friendIDs;
	    param.accountID = Ixnonex.NinjaWarrior.Globals.Player.Data._id;

		ClientConnection conn = new ClientConnection(OnReply);
        // Set before the send call so that it is already true if the reply arrives quickly.
        callSent = true;
        conn.Send("NWCONNECTFRIENDSGC",param);

	    foreach (string s in friendIDs)
	    {
	        Bark.Event(new string[] { "PLAYER", "CONNECTFRIENDGC", "OUT", s.ToString() });
	    }
    }

	public void OnReply(ClientConnection conn)
	{
		var str = conn.RawMessage();

		var reply = (NWConnectFriendsReply)JsonMapper.ToObject<NWConnectFriendsReply>(str);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			// Entries are appended as returned: AddRange does not check for IDs already in the
			// list.
			Ixnonex.NinjaWarrior.Globals.Player.Data.friendList.AddRange(reply.friendIDs);
            
			foreach(var f in reply.friendIDs)
			{
                IxnonexDebug.LogUI("Friend ID : "+f._id);
			}
		}

		// Reply turns true whether the server accepted the request or not.
		Reply = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}		
}
