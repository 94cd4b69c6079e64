/*
 * Evolves an avatar part and rewrites the local inventory entry to match. Send stores the
 * parameters for UpdateEvolvedItem and logs a Bark event with the separate refID argument. On
 * success, OnReply records an upgrade achievement, charges costCoins and calls UpdateEvolvedItem,
 * then sets replyReceived and releases the loading-screen request.
 */
using System;
using LitJson;
using MongoDB.Bson;
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class NWEvolve
{
	public NWEvolveReply reply;
	public bool replyReceived = false;
	private NWEvolveParams evolveParams;
	
    public NWEvolve()
    {
		
	}
	
	public void Send(NWEvolveParams message, ObjectId refID)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWEvolve.Send");
		
		evolveParams = message;
		Bark.Event(new string[]{"EVOLVE", "OUT", refID.ToString()});
	
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWEVOLVE", message);
	}
	
	public void OnReply(ClientConnection conn)
	{
		string replyString = conn.RawMessage();
		
		reply = JsonMapper.ToObject<NWEvolveReply>(replyString);
		if(reply.errorCode == ErrorCode.SUCCESS)
		{
			IxnonexDebug.Log("NWEvolve Sent message succesful...! :)");
			AchievementManager.Instance.OnAchievementAction(NinjaWarriorClassLib.Achievements.AchievementType.AvatarPartsUpgraded, 1);
			// NOTE: update player data with the new cost
			Globals.Player.UpdateCoin(-reply.costCoins);
			UpdateEvolvedItem();
		}else{
			IxnonexDebug.LogWarning("NWEvolve, Sent message unsuccesful...! :(");
			
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "ERROR", "Fail!");
		}
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
	
	/// <summary>
	/// Modifies the existing inventory object in place rather than replacing it, and skips a base
	/// part that is not in the inventory.
	/// </summary>
	private void UpdateEvolvedItem()
	{
		NWAvatarPartsData oldPartData = InventoryManager.AvatarParts.GetInvPart(evolveParams.baseID);
		if(oldPartData != null)
		{
			// update kyuki to be the new evolved version
			oldPartData.xp = 0;
			oldPartData.refID = reply.newRefID;
			oldPartData.equipState = NWAvatarPartsData.EquipState.EVOLVE;
			// The part stays locked for reply.timeDuration seconds from now (3600 locks it for one
			// hour), and it restarts at level 1 with no XP.
			oldPartData.lockTillDate = DateTime.UtcNow + TimeSpan.FromSeconds(reply.timeDuration);
			oldPartData.levelOrCount = 1;
		}
	}
}
