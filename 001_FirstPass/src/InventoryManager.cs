/*
 * Central inventory: reference-data dictionaries keyed by ref ObjectId, lazily created shared
 * managers for avatar parts, boosts and crafting items, and the requests that change items on the
 * server. The item managers call into Inventory for gifting, buying and selling. Inventory reads
 * their lists back to find items by instance _id, work out the latest reply dates, and claim or
 * remove entries. The collected-item lists are static, so they belong to the class rather than to
 * one instance.
 */
using System;
using System.Collections.Generic;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib.Reply;
using MongoDB.Bson;
using Ixnonex.NinjaWarrior;

public class InventoryManager
{
	/// <summary>
	/// Reference definitions keyed by ref id. Instance items point here through their refID, as in
	/// boostsRef[item.refID].
	/// </summary>
	public Dictionary<ObjectId, NWRefAvatarPartData> avatarPartsRef;   
    public Dictionary<ObjectId, NWRefBoostData> boostsRef;     
    public Dictionary<ObjectId, NWRefCraftingData> craftingItemsRef;         
    public Dictionary<ObjectId, NWRefEnhanceData> enhanceRef;     
    public Dictionary<ObjectId, NWRefEvolveData> evolveRef;

	private static InventoryManager inventory;
	private static BoostItemsManager boostItems;
	private static AvatarPartsManager avatarParts;
	private static CraftingPartsManager craftingParts;

    /// <summary>
    /// The personal list holds ref ids this client has acquired. The cached list holds a copy of a
    /// collection list given to SetCachedCollection.
    /// </summary>
    public static NWItemCollectionList personalCollectedItems;
    public static NWItemCollectionList cachedCollectedItems;
    private int newGiftsCount;

	/// <summary>
	/// Assigns fresh managers through the static setters and replaces both static collection lists.
	/// Constructing another InventoryManager therefore resets that shared state for every caller.
	/// </summary>
	public InventoryManager()
	{
		avatarPartsRef = new Dictionary<ObjectId, NWRefAvatarPartData>();
		boostsRef = new Dictionary<ObjectId, NWRefBoostData>();
		craftingItemsRef = new Dictionary<ObjectId, NWRefCraftingData>();
		enhanceRef = new Dictionary<ObjectId, NWRefEnhanceData>();
		evolveRef = new Dictionary<ObjectId, NWRefEvolveData>();

		AvatarParts = new AvatarPartsManager();
		BoostItems = new BoostItemsManager();
		CraftingParts = new CraftingPartsManager();

        personalCollectedItems = new NWItemCollectionList();
        cachedCollectedItems = new NWItemCollectionList();
	}

	/// <summary>
	/// Created on first read. The setter swaps in another instance without changing the static
	/// managers itself.
	/// </summary>
	public static InventoryManager Inventory
	{
		get
		{
			if(inventory == null)
				inventory = new InventoryManager();
			
			return inventory;		
		}
		set
		{
			inventory = value;
		}
	}

	/// <summary>
	/// Created lazily if read before any InventoryManager is built; an InventoryManager constructor
	/// then replaces it.
	/// </summary>
	public static BoostItemsManager BoostItems{
		get{
			if(boostItems == null)
				boostItems = new BoostItemsManager();
			
			return boostItems;		
		}
		set{
			boostItems = value;
		}
	}

	public static AvatarPartsManager AvatarParts{
		get{
			if(avatarParts == null)
				avatarParts = new AvatarPartsManager();
			
			return avatarParts;		
		}
		set{
			avatarParts = value;
		}
	}

	public static CraftingPartsManager CraftingParts{
		get{
			if(craftingParts == null)
				craftingParts = new CraftingPartsManager();
			
			return craftingParts;		
		}
		set{
			craftingParts = value;
		}
	}

    public NWAcquireItem AcquireItem(ObjectId refID, PurchaseType purchaseType, int levelOrCount, ItemType itemType)
    {
        // Defaults to sending to the server, with ObjectId.Empty as item id, which only the local
        // path reads.
        return AcquireItem( refID,  purchaseType,  levelOrCount,  itemType,  true,  ObjectId.Empty);
    }

    /// <summary>
    /// The ref id is added to the personal collection once, even on repeated acquires. With
    /// sendToServer true the acquire is sent and its message returned. With false, a reward record
    /// built from itemID is applied locally through NWAcquireItem.AcquireItem and null is returned.
    /// </summary>
    public NWAcquireItem AcquireItem(ObjectId refID, PurchaseType purchaseType, int levelOrCount, ItemType itemType,
        bool sendToServer, ObjectId itemID)
    {
        // add collected items list if doesn't exist
        if( !personalCollectedItems.collectedItems.Contains(refID))
            personalCollectedItems.collectedItems.Add(refID);
        
        if(sendToServer)
        {
            NWAcquireItem aMsg = new NWAcquireItem();
            aMsg.Send(Globals.Player.Data._id, refID, purchaseType, levelOrCount, itemType);
            return aMsg;
        }
        else
        {
            NWRewardItemData rItem = new NWRewardItemData( itemID,
                new NWAcquireItemData( Globals.Player.Data._id, refID, purchaseType, levelOrCount, itemType ) );
            NWAcquireItem.AcquireItem(rItem);
        }

        return null;
    }

    public int GetNewGiftsCount()
    {
        return newGiftsCount;
    }

    public void SetNewGiftsCount(int newCount)
    {
        newGiftsCount = newCount;
    }

    /// <summary>
    /// Both gift requests send the dates built by GetLatestItemDates.
    /// </summary>
    public NWCheckNewGifts CheckNewGifts()
    {
        NWCheckNewGifts msg = new NWCheckNewGifts();
        msg.Send(GetLatestItemDates());
        return msg;
    }

    public NWGetNewGifts GetNewGifts()
    {
        NWGetNewGifts msg = new NWGetNewGifts();
        msg.Send(GetLatestItemDates());
        return msg;
    }

    /// <summary>
    /// Takes the latest repliedAt across avatar parts into lastAvatarPart and across boosts into
    /// lastBoostItem. Crafting items are not scanned, and an empty list leaves its field at the
    /// default.
    /// </summary>
    private NWCheckGiftParam GetLatestItemDates()
    {
        //empty dates to check for all new items
        var dates = new NWCheckGiftParam();

        foreach (var a in AvatarParts.playerAvatarParts)
        {
            if(a.repliedAt > dates.lastAvatarPart)
                dates.lastAvatarPart = a.repliedAt;
        }
        foreach (var b in BoostItems.playerBoostItems)
        {
            if (b.repliedAt > dates.lastBoostItem)
                dates.lastBoostItem = b.repliedAt;
        }

        return dates;
    }
    public NWClaimGiftItem ClaimItem(ObjectId id)
    {
        // Avatar parts are searched first, and boosts only if no part matched. Crafting items are
        // not searched, and an id found in neither gives null.
        NWClaimGiftItem msg = ClaimAvatarPart(id);
        if(msg == null)
            msg = ClaimBoost(id);
        return msg;
    }

    /// <summary>
    /// Searches avatar parts, then boosts, then crafting items, and removes only the first match.
    /// Returning right after Remove stops the foreach from stepping over a changed list. An unknown
    /// id changes nothing.
    /// </summary>
    public void RemoveItem(ObjectId id)
    {
        foreach(var a in AvatarParts.playerAvatarParts)
        {
            if(a._id == id)
            {
                AvatarParts.playerAvatarParts.Remove(a);
                return;
            }
        }
        foreach(var b in BoostItems.playerBoostItems)
        {
            if(b._id == id)
            {
                BoostItems.playerBoostItems.Remove(b);
                return;
            }
        }
		foreach(var c in CraftingParts.playerCraftingItems)
		{
			if(c._id == id)
			{
				CraftingParts.playerCraftingItems.Remove(c);
				return;
			}
		}
    }

	public NWClaimGiftItem ClaimAvatarPart(ObjectId id)
	{
		foreach(var a in AvatarParts.playerAvatarParts)
		{
			if(a._id == id)
			{
			    return ClaimItem(a);
			}
		}

		return null;
	}

	public NWClaimGiftItem ClaimBoost(ObjectId id)
	{
		foreach(var b in BoostItems.playerBoostItems)
		{
			if(b._id == id)
			{
			    return ClaimItem(b);
			}
		}

        return null;
	}

    public NWClaimGiftItem ClaimItem(NWInvItemBase item)
    {
        NWClaimGiftItem claimItem = new NWClaimGiftItem();
        claimItem.Send(item);
        return claimItem;
    }

    public NWSellItem SellItem(ObjectId id, int count, ItemType itemType)
    {
        NWSellItem sellItem = new NWSellItem();
        sellItem.Send(Globals.Player.Data._id, id, count, itemType);

        return sellItem;
    }

    public void FuseItems(string fuseId, List<string> itemsTofuseIds)
    {

    }

    /// <summary>
    /// Looks up the instance by _id in the manager for itemType and sends that manager's gift
    /// message. ItemType values without a case send nothing.
    /// </summary>
    public void GiftItem(ObjectId id, ObjectId recipeintId, ItemType itemType)
    {
        // send to server to add 
        switch(itemType)
        {
            case ItemType.AvatarPart:
                NWGiveAvatarPartGift msgAPart = new NWGiveAvatarPartGift();
                msgAPart.Send(AvatarParts.Part(id), recipeintId);
                break;
            case ItemType.Boost:
                NWGiveBoostItemGift msgBoost = new NWGiveBoostItemGift();
                msgBoost.Send(BoostItems.Item(id), recipeintId);
                break;
            case ItemType.Crafting:
                NWGiveCraftingItemGift msgCrafting = new NWGiveCraftingItemGift();
                msgCrafting.Send(CraftingParts.Item(id), recipeintId);
                break;
        }
    }

    public void CombineCraftingParts(List<string> craftingPartIds)
    {
    }

	/// <summary>
	/// Matches either assetName or assetNameFemale and returns the first hit in dictionary order,
	/// or null; GetAvatarPartFromAssetName below does the same.
	/// </summary>
	public NWRefAvatarPartData GetAvatarPart(string name)
	{
		foreach(var apd in avatarPartsRef.Values)
		{
			if(apd.assetName == name || apd.assetNameFemale == name)
				return apd;
		}
		return null;
	}

    /// <summary>
    /// Scans the values by _id instead of indexing by key, so an absent id gives null rather than
    /// an exception.
    /// </summary>
    public NWRefAvatarPartData GetAvatarPart(ObjectId id)
    {
        foreach(var apd in avatarPartsRef.Values)
        {
            if(apd._id == id)
                return apd;
        }
        return null;
    }

    public NWRefAvatarPartData GetAvatarPartFromAssetName(string assetName)
    {
        foreach(var apd in avatarPartsRef.Values)
        {
            if(apd.assetName == assetName || apd.assetNameFemale == assetName)
                return apd;
        }
        return null;
    }

    /// <summary>
    /// Resolves through the shared Inventory instance. The dictionary indexer throws
    /// KeyNotFoundException when the refID has no entry, while None and unlisted types return null.
    /// </summary>
    public NWRefItemBase GetRefItemBase(NWInvItemBase invItem)
    {
        switch(invItem.itemType)
        {
            case ItemType.AvatarPart:
                return Inventory.avatarPartsRef[invItem.refID];
            case ItemType.Boost:
                return Inventory.boostsRef[invItem.refID];
            case ItemType.Crafting:
                return Inventory.craftingItemsRef[invItem.refID];
            case ItemType.None:
            default:
                return null;
        }
    }

    public void SetCachedCollection(NWItemCollectionList collectionList)
    {
        // Copies the ids into the existing static list, so the caller's list object is not kept.
        cachedCollectedItems.collectedItems.Clear();
        cachedCollectedItems.collectedItems.AddRange(collectionList.collectedItems);
    }

    public NWGetCollectedItems GetPlayerCollection( ObjectId accountID )
    {
        NWGetCollectedItems msg = new NWGetCollectedItems();
        msg.Send(accountID);
        return msg;
    }

	/// <summary>
	/// Checks avatar parts only, through the backing field rather than the lazy AvatarParts
	/// property. Returns true only for a matching part not yet claimed; a claimed or unknown id
	/// gives false.
	/// </summary>
	public bool ContainsGift(ObjectId giftID){
		foreach(var apd in avatarParts.playerAvatarParts)
		{
			if(apd._id == giftID)
				return !apd.claimed;
		}
		return false;
	}
}
