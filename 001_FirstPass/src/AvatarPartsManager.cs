/*
 * Keeps the player's owned avatar parts and colour tables in memory and answers lookups against
 * them. Buying, selling, fusing and gifting are passed straight to the inventory manager, and
 * these methods do not change the local list themselves. Equipped state is read from the player's
 * equipped item list, and GetEquippedSetName ties the two together by resolving each equipped
 * instance to its reference data.
 */
using UnityEngine;
using System.Collections.Generic;

using MongoDB.Bson;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;

//Part manager backend


public class AvatarPartsManager
{
	/// <summary>
	/// Owned part instances; lookups here scan it in order, so with duplicate ids the first match
	/// wins.
	/// </summary>
	public List<NWAvatarPartsData> playerAvatarParts;
	public Dictionary<ObjectId, Color> avatarColors;
	public Dictionary<ObjectId, NWRefAvatarColor> avatarColorRef;

	public AvatarPartsManager()
	{
		playerAvatarParts = new List<NWAvatarPartsData>();
		
		avatarColors = new Dictionary<ObjectId, Color>();
		avatarColorRef = new Dictionary<ObjectId, NWRefAvatarColor>();
	}
	
	//===============================================
	//GET DATA
	public NWAvatarPartsData Part(ObjectId id)
	{
		NWAvatarPartsData data = null;
		// List.Find returns null when no part has this id, the same result GetInvPart gives.
		data = playerAvatarParts.Find (o =>o._id == id);
		return data;
	}
	
	public void Add(NWAvatarPartsData data)
	{
		playerAvatarParts.Add(data);
	}
	
	public void BuyAvatarPart(ObjectId refId, PurchaseType purchaseType, int level)
	{
		InventoryManager.Inventory.AcquireItem(refId, purchaseType, level, ItemType.AvatarPart);
	}
	
	public void SellAvatarPart(ObjectId id)
	{
		InventoryManager.Inventory.SellItem(id, 1, ItemType.AvatarPart);
	}
	
	public void FuseAvatarParts(string fuseItemId, List<string> itemsTofuseIds)
	{
		InventoryManager.Inventory.FuseItems(fuseItemId, itemsTofuseIds);
	}
	
	public void GiveAvatarParts(ObjectId id, ObjectId recipientId)
	{
		InventoryManager.Inventory.GiftItem(id, recipientId, ItemType.AvatarPart);
	}
	
	public NWAvatarPartsData GetInvPart(ObjectId instID)
	{
		foreach (NWAvatarPartsData t  in playerAvatarParts)
		{
			if (t._id == instID)
				return t;
		}
		return null;
		   
	}

	/// <summary>
	/// Matches on the reference id rather than the instance id, so with several copies of one part
	/// only the first is returned.
	/// </summary>
	public NWAvatarPartsData GetInvPartFromRef(ObjectId refID)
	{
		foreach (NWAvatarPartsData t  in playerAvatarParts)
		{
			if (t.refID == refID)
				return t;
		}
		return null;

	}

	public int GetClaimedItemCount()
	{
		int retVal = 0;
		foreach (NWAvatarPartsData t  in playerAvatarParts)
		{
			if (t.claimed)
				retVal++;;
		}
		return retVal;
	}

	/// <summary>
	/// Unknown colour ids fall back to the ObjectId.Empty entry; if that entry is absent too, the
	/// indexer throws KeyNotFoundException.
	/// </summary>
	public Color GetAvatarColor(ObjectId colorID)
	{
		if (avatarColors.ContainsKey(colorID))
			return avatarColors[colorID];
		else
			return avatarColors[ObjectId.Empty];
	}

	public bool IsAvatarPartEquipped(NWAvatarPartsData avatarPart)
	{
		return IsAvatarPartEquipped(avatarPart._id);
	}

	public bool IsAvatarPartEquipped(ObjectId partID)
	{
		return Globals.Player.Data.equippedAvatarItems.Contains(partID);
	}

	/// <summary>
	/// Checks the five slots 0, 1, 4, 5 and 6, skipping 2 and 3. Any empty slot gives an empty
	/// string. Otherwise each part is resolved to its reference set name and adjacent names are
	/// compared. For example, A, A, A, A, A returns "A", while A, A, B, A, A returns empty.
	/// </summary>
	public string GetEquippedSetName()
	{
		List<string> setName = new List<string>(5);
		for(int i = 0; i < 7; i++)
		{
			if(i == 2 || i == 3 ) continue;
			
			if(Globals.Player.Data.equippedAvatarItems[i] == ObjectId.Empty) return string.Empty;
			
			// Throws if an equipped id is missing from playerAvatarParts or if its refID is
			// missing from the reference table.
			setName.Add(InventoryManager.Inventory.avatarPartsRef[GetInvPart(Globals.Player.Data.equippedAvatarItems[i]).refID].setName);
		}
		
		for(int i = 0; i < setName.Count; i++)
		{
			if(i > 0 && setName[i] != setName[i-1]) return string.Empty; //parts come from different sets
		}
		
		return setName[0];
	}
}
