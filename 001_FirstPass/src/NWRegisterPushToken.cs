/*
 * Registers a device push token for a mobile ID with the server. OnReply does not read the reply
 * and only clears the pending request; the constructor sets OK to false.
 */
using UnityEngine;
using MongoDB.Bson;
using LitJson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using Ixnonex;

public class NWRegisterPushToken
{
	public static bool OK {
		get;
		set;
	}
	
	public NWRegisterPushToken()
	{
		OK = false;
	}
	
	public void Send(string mobileID, string pushToken)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send ("NWREGISTERPUSHTOKEN", new NWPushTokenData (mobileID, pushToken));
		
		Bark.Event("REGISTER", "PUSH", "OUT", mobileID, pushToken);
	}

	public void OnReply(ClientConnection conn)
	{
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
