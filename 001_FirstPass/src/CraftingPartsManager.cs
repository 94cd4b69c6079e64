/*
 * Holds the player's crafting item instances, found by instance _id and stacked by refID. Combine
 * and gift requests are forwarded to InventoryManager.Inventory with ItemType.Crafting.
 */
using System.Collections.Generic;

using MongoDB.Bson;
using UnityEngine;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;

public class CraftingPartsManager
{
    public List<NWCraftingItemData> playerCraftingItems;

    public CraftingPartsManager()
    {
        playerCraftingItems = new List<NWCraftingItemData>();
    }

    public NWCraftingItemData Item(ObjectId id)
    {
        NWCraftingItemData item = null;
        item = playerCraftingItems.Find(o => o._id == id);

        return item;
    }

    /// <summary>
    /// Same stacking as boosts: an item whose refID is already held only adds its levelOrCount to
    /// that entry, and the new object is not kept.
    /// </summary>
    public void Add(NWCraftingItemData item)
    {
        var mItem = playerCraftingItems.Find(o => o.refID == item.refID);

        if(mItem == null)
            playerCraftingItems.Add(item);
        else
            mItem.levelOrCount += item.levelOrCount;
    }

    public void CombineCraftingParts(List<string> craftingPartIds)
    {
        InventoryManager.Inventory.CombineCraftingParts(craftingPartIds);
    }

    public void GiveCraftingItemGift(ObjectId id, ObjectId recipientId)
    {
        // send to server to add 
        InventoryManager.Inventory.GiftItem(id, recipientId, ItemType.Crafting);
    }
}
