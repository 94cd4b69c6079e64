/*
 * Enhances an owned avatar part by consuming material parts, then applies the server's result to
 * the local inventory. Send keeps the parameters in enhanceData because OnReply needs baseID and
 * materialList once the reply arrives. On success, OnReply removes each material, charges
 * costCoins, records an upgrade achievement when the level changed, and swaps the old base part
 * for reply.updatedItem.
 */
using System;
using System.Collections.Generic;
using LitJson;
using MongoDB.Bson;
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class NWEnhance
{
	private NWEnhanceParams enhanceData;
	public NWEnhanceReply reply;
	public bool replyReceived = false;
	
    public NWEnhance()
    {
		
	}
	
	public void Send(NWEnhanceParams message)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWEnhance.Send");
		
		enhanceData = message;
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWENHANCE", message);
		Bark.Event(new string[]{"ENAHNCE", "OUT", message.baseID.ToString()});
	}
	
	public void OnReply(ClientConnection conn){
		replyReceived = true;
		
		string replyString = conn.RawMessage();
		
		reply = JsonMapper.ToObject<NWEnhanceReply>(replyString);
		if(reply.errorCode == ErrorCode.SUCCESS){
			IxnonexDebug.Log("Sent message succesful...! :)");
			
			// remove all materials from inventory we sent
			foreach(ObjectId refID in enhanceData.materialList)
			{
				InventoryManager.AvatarParts.playerAvatarParts.Remove(InventoryManager.AvatarParts.GetInvPart(refID));
			}
			
			// performing enhancement cost coins!
			Globals.Player.UpdateCoin(-reply.costCoins);
			// Read before the replacement below so its levelOrCount can be compared; for example,
			// an old 3 against an updated 4 counts one upgrade.
			NWAvatarPartsData oldPartData = InventoryManager.AvatarParts.GetInvPart(enhanceData.baseID);
			if(oldPartData.levelOrCount != reply.updatedItem.levelOrCount)
			{
				AchievementManager.Instance.OnAchievementAction(NinjaWarriorClassLib.Achievements.AchievementType.AvatarPartsUpgraded, 1);
			}
			
			// Setting the lock time 60 seconds in the past leaves the updated part unlocked as
			// soon as it is added.
			reply.updatedItem.lockTillDate = DateTime.UtcNow.AddSeconds(-60);
			
			// update equipped items with new part data
			InventoryManager.AvatarParts.playerAvatarParts.Remove(oldPartData);
			InventoryManager.AvatarParts.playerAvatarParts.Add(reply.updatedItem);
		}else{
			IxnonexDebug.LogWarning("NWEnhance, Sent message unsuccesful...! :(");
			
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "ERROR", "Fail!");
		}
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
