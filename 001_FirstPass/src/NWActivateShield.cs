/*
 * Activates a shield for an account and, once the server confirms it, charges the shield's price
 * and sets its end time. Send stores the shield reference, raises the pending-request count, and
 * posts the NWACTIVATESHIELD command. The connection then calls OnReply, which parses the reply,
 * updates the player, sets shieldActivated and lowers the pending-request count.
 */
using UnityEngine;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

using MongoDB.Bson;
using LitJson;

using Ixnonex.NinjaWarrior;

public class NWActivateShield
{
	
	/// <summary>
	/// Set in OnReply whether or not the server accepted the request, so callers can poll it to see
	/// that a reply came back.
	/// </summary>
	public bool shieldActivated = false;
	
	/// <summary>
	/// Remembered by Send so OnReply knows which cost and duration to apply.
	/// </summary>
	private NWRefShieldData shield = null;
	
	public void Send(ObjectId accountID, NWRefShieldData shieldRef)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWActivateShield.Send");
		
		shield = shieldRef;
		
		ClientConnection conn = new ClientConnection(OnReply);
		NWUseBoostData data;
		data = new NWUseBoostData(accountID, shieldRef._id);
		conn.Send("NWACTIVATESHIELD", data);
		Bark.Event(new string[]{"PLAYER","ACTIVATESHIELD","OUT", shieldRef._id.ToString()});
	}
	
	public void OnReply(ClientConnection conn)
	{
		NWGenericReply reply = (NWGenericReply)JsonMapper.ToObject<NWGenericReply>(conn.RawMessage());
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			IxnonexDebug.LogUI("Shield activated!");
			Bark.Event(new string[]{"PLAYER","ACTIVATESHIELD","OK"});
			
			// Coin cost takes precedence: a shield with costCoin 50 and costGem 5 deducts only 50
			// coins, and one with both zero deducts nothing.
			if (shield.costCoin > 0)
			{
				Globals.Player.UpdateCoin(-shield.costCoin);
			}
			else if (shield.costGem > 0)
			{
				Globals.Player.UpdateGem(-shield.costGem);
			}	
			
			Globals.Player.Data.shieldDuration = shield.duration;
			// A TimeSpan built from one number treats it as ticks of 100 ns, so a duration of
			// 36,000,000,000 gives one hour.
			Globals.Player.Data.dateShieldOver = System.DateTime.UtcNow + new System.TimeSpan(shield.duration);
		}
		else
		{
			IxnonexDebug.LogUI(reply.message);
			Bark.Event(new string[]{"PLAYER","ACTIVATESHIELD","FAIL"});
		}
		
		shieldActivated = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
