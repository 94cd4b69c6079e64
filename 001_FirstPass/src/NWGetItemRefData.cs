/*
 * Loads five item reference tables into lookups on InventoryManager.Inventory, each keyed by
 * record _id: avatar parts, boosts, crafting items, enhance data and evolve data. Send reads them
 * from a local cache file when the ref flags allow it and otherwise asks the server. OnReply fills
 * the same lookups from the reply and then writes the cache. itemRefsLoaded turns true once either
 * path fills the lookups and stays false after a failed reply. The cache and server paths run the
 * same five loops, so a change to one must be copied to the other.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;

public class NWGetItemRefData
{
	public bool itemRefsLoaded = false;

	public NWGetItemRefData ()
	{
	}

	public void Send(){
		// One cache file holds all five tables, so a true flag for any one of them, or
		// IgnoreCache, refetches everything from the server; the cache is used only when none is
		// set. Each clause is ContainsKey && value, because && binds tighter than ||.
		if (Ixnonex.NinjaWarrior.Globals.RefHashData.ContainsKey ("nw_ref_avatarparts") && Ixnonex.NinjaWarrior.Globals.RefHashData ["nw_ref_avatarparts"] || Ixnonex.NinjaWarrior.Globals.RefHashData.ContainsKey ("nw_ref_boosts") && Ixnonex.NinjaWarrior.Globals.RefHashData ["nw_ref_boosts"] || Ixnonex.NinjaWarrior.Globals.RefHashData.ContainsKey ("nw_ref_crafting") && Ixnonex.NinjaWarrior.Globals.RefHashData ["nw_ref_crafting"] || Ixnonex.NinjaWarrior.Globals.RefHashData.ContainsKey ("nw_ref_enhance") && Ixnonex.NinjaWarrior.Globals.RefHashData ["nw_ref_enhance"] || Ixnonex.NinjaWarrior.Globals.RefHashData.ContainsKey ("nw_ref_evolve") && Ixnonex.NinjaWarrior.Globals.RefHashData ["nw_ref_evolve"] || Ixnonex.NinjaWarrior.Globals.IgnoreCache) {
			ClientConnection newConn = new ClientConnection (new ClientConnection.ReplyDelegate (this.OnReply));
			SentBase readyData = new SentBase ();
			newConn.Send ("NWGETITEMREFDATA", readyData);
			IxnonexDebug.LogUI("Entering NWGetItemRefData.Send");
		} else {
			IxnonexDebug.LogUI("Entering NWGetItemRefData.Send - Loading from Cache!");
			string cachePath = "";
			if(Application.platform == RuntimePlatform.IPhonePlayer){
				// The iPhone path drops the last 10 characters of persistentDataPath and appends
				// Library/Caches/Refs; other platforms use a Refs folder under persistentDataPath.
				cachePath = Application.persistentDataPath.Remove(Application.persistentDataPath.Length-10 )+ "/Library/Caches" + "/Refs";
			}
			else{
				cachePath = Application.persistentDataPath + "/Refs";
			}
			
			if (File.Exists (cachePath + "/itemRefs.data")) {
				NWRefAllItems refItems = LocalStorage.Load<NWRefAllItems> ("/Refs/itemRefs.data");

				foreach (NWRefAvatarPartData part in refItems.avatarParts) {
					InventoryManager.Inventory.avatarPartsRef.Add (part._id, part);
				}

				foreach (NWRefBoostData boost in refItems.boosts) {
					InventoryManager.Inventory.boostsRef.Add (boost._id, boost);
				}

				foreach (NWRefCraftingData crafting in refItems.craftingItems) {
					InventoryManager.Inventory.craftingItemsRef.Add (crafting._id, crafting);
				}

				foreach (NWRefEnhanceData enhance in refItems.enhance) {
					InventoryManager.Inventory.enhanceRef.Add (enhance._id, enhance);
				}

				foreach (NWRefEvolveData evolve in refItems.evolve) {
					InventoryManager.Inventory.evolveRef.Add (evolve._id, evolve);
				}

				itemRefsLoaded = true;
			} else {
				// The cache was allowed but the file is missing, so this falls back to the server
				// path.
				ClientConnection newConn = new ClientConnection (new ClientConnection.ReplyDelegate (this.OnReply));
				SentBase readyData = new SentBase ();
				newConn.Send ("NWGETITEMREFDATA", readyData);
				IxnonexDebug.LogUI("Entering NWGetItemRefData.Send");
				Debug.LogWarning ("Cache claimed ref was good, but file not found!");
			}
		}
	}

	public void OnReply(ClientConnection conn){
		NWRefAllItems refItems = JsonMapper.ToObject<NWRefAllItems> (conn.RawMessage ());
		if (refItems.errorCode == ErrorCode.SUCCESS) {
			foreach (NWRefAvatarPartData part in refItems.avatarParts) {
				InventoryManager.Inventory.avatarPartsRef.Add (part._id, part);
			}
			
			foreach (NWRefBoostData boost in refItems.boosts) {
				InventoryManager.Inventory.boostsRef.Add (boost._id, boost);
			}
			
			foreach (NWRefCraftingData crafting in refItems.craftingItems) {
				InventoryManager.Inventory.craftingItemsRef.Add (crafting._id, crafting);
			}
			
			foreach (NWRefEnhanceData enhance in refItems.enhance) {
				InventoryManager.Inventory.enhanceRef.Add (enhance._id, enhance);
			}
			
			foreach (NWRefEvolveData evolve in refItems.evolve) {
				InventoryManager.Inventory.evolveRef.Add (evolve._id, evolve);
			}
			
			// Set before the cache write, so the flag is already true even if the save below
			// throws.
			itemRefsLoaded = true;
			IxnonexDebug.LogUI("Item ref data loaded!");
			string cachePath = "";
			if(Application.platform == RuntimePlatform.IPhonePlayer){
				cachePath = Application.persistentDataPath.Remove(Application.persistentDataPath.Length-10 )+ "/Library/Caches" + "/Refs";
			}
			else{
				cachePath = Application.persistentDataPath + "/Refs";
			}

			if (!Directory.Exists(cachePath)){
				Directory.CreateDirectory(cachePath);
			}

			LocalStorage.Save<NWRefAllItems> ("/Refs/itemRefs.data", refItems);
		} else {
			IxnonexDebug.LogUI("Item ref data failed to load!");
		}
	}
}
