/*
 * Sends a ping using one shared static parameter object. The static IsComplete goes from false to
 * true when any reply arrives, and the reply's contents are never read.
 */
using UnityEngine;
using LitJson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib.Reply;

public class NWPing
{
	private static NinjaWarriorClassLib.NWPingParams pingParams = new NinjaWarriorClassLib.NWPingParams ();
	
	public static bool IsComplete { get; set; }

	public NWPing ()
	{ }

	public void Send ()
	{
		IsComplete = false;
		ClientConnection conn = new ClientConnection (OnReply);
		conn.Send (NinjaWarriorClassLib.ServerConnSettings.NWPing, pingParams);
	}

	public void OnReply (ClientConnection conn)
	{
		IsComplete = true;
	}
}
