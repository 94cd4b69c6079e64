/*
 * Keeps the player's boost item instances and the 3D models for boost refs, and turns boost
 * actions into inventory or server calls. Instances are found by their instance _id. Stacking and
 * stats are keyed by refID, which indexes InventoryManager.Inventory.boostsRef. Using boosts
 * changes the shared Globals.Player activeBoosts totals locally and then sends one message for the
 * whole batch; ClearActiveBoosts sets those totals back to zero.
 */
using System.Collections.Generic;
using UnityEngine;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using Ixnonex.NinjaWarrior;

public class BoostItemsManager
{
    public List<NWBoostData> playerBoostItems;
    /// <summary>
    /// On the shared InventoryManager.BoostItems instance this is filled per boost ref _id by
    /// LoadBoostModels and read by InstantiateBoostObj.
    /// </summary>
    public Dictionary<ObjectId, GameObject> boostModels;

    public BoostItemsManager()
    {
        playerBoostItems = new List<NWBoostData>();
        boostModels = new Dictionary<ObjectId, GameObject>();
    }

    public NWBoostData Item(ObjectId id)
    {
        NWBoostData item = null;
        item = playerBoostItems.Find(o => o._id == id);

        return item;
    }

    /// <summary>
    /// Stacks by refID. If a boost with refID X holding 2 is present and one with count 3 is added,
    /// the existing entry becomes 5 and the added object itself is not stored.
    /// </summary>
    public void Add(NWBoostData item)
    {
        var mItem = playerBoostItems.Find(o => o.refID == item.refID);

        if(mItem == null)
            playerBoostItems.Add(item);
        else
            mItem.levelOrCount += item.levelOrCount;
    }

    public NWBoostData GetBoost(ObjectId boostInstID)
    {
        foreach(var b in playerBoostItems)
        {
            if(b._id == boostInstID)
                return b;
        }

        // no boost item found
        return null;
    }

    public void GiveBoostItemGift(ObjectId id, ObjectId recipientId)
    {
        InventoryManager.Inventory.GiftItem(id, recipientId, ItemType.Boost);
    }

    public void BuyBoostItem(ObjectId refId, PurchaseType purchaseType, int count)
    {
        InventoryManager.Inventory.AcquireItem(refId, purchaseType, count, ItemType.Boost);
    }

    public void SellBoostItem(ObjectId id, int count)
    {
        InventoryManager.Inventory.SellItem(id, count, ItemType.Boost);
    }

    public void UseBoostItems(List<ObjectId> itemIDs)
    {
        NWUseBoostDataList useBoostDataList = new NWUseBoostDataList();
        foreach(var id in itemIDs)
        {
            NWBoostData item = Item(id);

            useBoostDataList.data.Add(new NWUseBoostData(Globals.Player.Data._id, item.refID));

            // add boost to active boosts
            List<BoostType> boostTypes = new List<BoostType>(Globals.Player.activeBoosts.Keys);
            // Keys are copied into a list first, because assigning through the indexer while
            // enumerating Keys can invalidate the enumeration. Each type adds the ref's
            // statBoostValue at index (int)type; for example, a total of 2 plus a value of 5 gives
            // 7.
            foreach(var type in boostTypes)
            {
                Globals.Player.activeBoosts[type] += InventoryManager.Inventory.boostsRef[item.refID].statBoostValue[(int)type];
            }
            // Records the refID once per use, so using two of the same boost adds it twice. The
            // stack below then drops by one, or the entry is removed when its count was 1.
            Globals.Player.activeBoostsRef.Add(item.refID);

            // reduce count or remove boost
            if(item.levelOrCount > 1)
                --item.levelOrCount;
            else
                playerBoostItems.Remove(item);
        }

        // send use boost message
        NWUseBoost useBoost = new NWUseBoost();
        // One message carries every use and is sent after all local changes. An empty id list
        // still sends an empty batch.
        useBoost.Send(useBoostDataList);
    }

    public void ClearActiveBoosts()
    {
        List<BoostType> boostTypes = new List<BoostType>(Globals.Player.activeBoosts.Keys);
        foreach(var type in boostTypes)
        {
            Globals.Player.activeBoosts[type] = 0;
        }
        Globals.Player.activeBoostsRef.Clear();
    }

	public GameObject InstantiateBoostObj(ObjectId refID)
	{
		GameObject boost = (GameObject)GameObject.Instantiate(InventoryManager.BoostItems.boostModels[refID]);
		var wrapper = new GameObject("boost");
		boost.transform.parent = wrapper.transform;
		// The clone is tilted 30 degrees about X inside an untilted wrapper. The caller can then
		// move or spin the returned wrapper and the tilt stays.
		boost.transform.eulerAngles = new Vector3(30, 0, 0);
		return wrapper;
	}
}
