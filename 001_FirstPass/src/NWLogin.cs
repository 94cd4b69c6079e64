/*
 * Logs the player in with a mobile ID and a device name. On success it builds the global player
 * from the reply, restores the music and sound settings from PlayerPrefs and starts a friend-list
 * request. OK is static, so each new NWLogin resets it to false for every reader, and callers
 * watch it after Send.
 */
using UnityEngine;
using MongoDB.Bson;
using LitJson;
using Ixnonex;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class NWLogin
{
	public static bool OK {
		get;
		set;
	}
	
	public NWLogin ()
	{
		OK = false;
	}
	
	public void Send (string mobileID)
	{
		ClientConnection conn = new ClientConnection(OnReply);

		FlurryBinding.logEvent ("Player_Login_Start", true);

		// Falls back to the device model when Unity reports the device name as "<unknown>".
		if (SystemInfo.deviceName == "<unknown>")
		{
			conn.Send (ServerConnSettings.NWLogin, new NWLoginData (mobileID, SystemInfo.deviceModel));
		}
		else
		{
			conn.Send (ServerConnSettings.NWLogin, new NWLoginData (mobileID, SystemInfo.deviceName));
		}
		
		Bark.Event ("PLAYER", "LOGIN", "OUT", mobileID);
	}

	public void OnReply (ClientConnection conn)
	{
		NWPlayerData data = LitJson.JsonMapper.ToObject<NWPlayerData> (conn.RawMessage());

        if (data.errorCode == ErrorCode.SUCCESS)
        {
			if (data.mobileIDs.Count == 0)
			{
			}
			else
			{
				// When the reply carries several mobile IDs, only the first is kept.
				PlayerPrefs.SetString("MobileID", data.mobileIDs[0]);
			}
			
			Globals.Player = new NWPlayer ();
			Globals.Player.Data = data;

			// Both settings count as on (1) when no value has been saved yet.
			if (PlayerPrefs.GetInt("music", 1) == 1) {
				Globals.gameMusic = true;
			}
			else
			{
				Globals.gameMusic = false;
			}
			AudioController.EnableMusic(Globals.gameMusic);
			
			if (PlayerPrefs.GetInt("soundEffect", 1) == 1) {
				Globals.soundEffect = true;
			}
			else
			{
				Globals.soundEffect = false;
			}

			FlurryBinding.endTimedEvent("Player_Login_Start");
			// These event names embed the player ID and a tick count, so each login logs a
			// distinct name.
			FlurryBinding.logEvent (Globals.Player.Data._id + "_Player_Login_Success_Local_Time_" + System.DateTime.Now.Ticks.ToString (), false);
			FlurryBinding.logEvent (Globals.Player.Data._id + "_Player_Login_Success_UTC_Time_" + System.DateTime.UtcNow.Ticks.ToString (), false);

			OK = true;
			Bark.Event ("PLAYER", "LOGIN", "OK");
			
			// Friends are requested only after a successful login.
			NWGetFriends getFriendsList = new NWGetFriends();
			getFriendsList.Send();
        }
		else
		{
			IxnonexDebug.LogUI ("Login fail!");
			if (data != null)
			{
				FlurryBinding.endTimedEvent("Player_Login_Start");
			}
			OK = false;
		}
	}
}
