/*
 * Fetches an account's collected items and stores them in InventoryManager. A reply for the local
 * player's own account is appended to both the personal and the cached collections, while a reply
 * for any other account replaces the cached collection. No loading-screen request is added or
 * removed.
 */
using System.Collections.Generic;
using LitJson;
using MongoDB.Bson;
using UnityEngine;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using Ixnonex.NinjaWarrior;

public class NWGetCollectedItems
{
	public bool replyReceived = false;
	
    public NWGetCollectedItems()
    {
		
	}
	
	public void Send(ObjectId accountID)
	{
		IxnonexDebug.LogUI("Entering NWGetLootRefs.Send");
		
		ClientConnection conn = new ClientConnection(OnReply);
		SentBase sentObject = new SentBase();
		sentObject.accountID = accountID;
		conn.Send("NWGETCOLLECTEDITEMS", sentObject);
	}
	
	public void OnReply(ClientConnection conn){
		string replyString = conn.RawMessage();

		var messageObject = JsonMapper.ToObject<NWItemCollectionList>(replyString);
		
		if(messageObject.errorCode == ErrorCode.SUCCESS){
			IxnonexDebug.LogUI("Got player's collected root!");
			
			//Update Player Collected Items
			if(messageObject._id == Globals.Player.Data._id)
			{
				InventoryManager.personalCollectedItems._id = messageObject._id;
				// The items are appended to whatever the two lists already hold.
				InventoryManager.personalCollectedItems.collectedItems.AddRange(messageObject.collectedItems);
				InventoryManager.cachedCollectedItems.collectedItems.AddRange(messageObject.collectedItems);
			}
			else
			{
				InventoryManager.cachedCollectedItems = messageObject;
			}
		}else{
			IxnonexDebug.LogUI("Failed to get player's collected root...");
		}
		replyReceived = true;
	}
}
