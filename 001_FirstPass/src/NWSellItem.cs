/*
 * Sells one inventory item on the server and, once the server accepts, mirrors the sale in the
 * local inventory and the coin total. Send records the request in itemData and itemIDString, which
 * OnReply reads back, so OnReply must follow a Send on the same instance. On success the item type
 * picks which inventory list to update and how soldFor is computed. soldFor and itemSold are then
 * left public for the caller to read. The pending network request counted in Send is released at
 * the end of OnReply on both success and failure.
 */
using UnityEngine;
using System.Collections.Generic;
using MongoDB.Bson;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWSellItem
{
    private NinjaWarriorClassLib.NWSellItemData itemData = null;
    // Used to determine string passed to Bark
    private string itemIDString = string.Empty;
	/// <summary>
	/// Coins credited for the last successful sale; the failure branch leaves it unchanged.
	/// </summary>
	public int soldFor;
	/// <summary>
	/// Set after any reply, success or failure, so it signals that the round trip finished rather
	/// than that the item sold.
	/// </summary>
	public bool itemSold;

    public NWSellItem()
	{
	}

	public void Send( ObjectId accountID, ObjectId itemID, int count, NinjaWarriorClassLib.ItemType itemType)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
        IxnonexDebug.LogUI("Entering NWSellItem.Send");
		ClientConnection conn = new ClientConnection( OnReply );
        itemData = new NinjaWarriorClassLib.NWSellItemData( accountID, itemID, count, itemType);
		conn.Send( "NWSELLITEM", itemData );
		
        //Bark
        itemIDString = itemID.ToString();
        Bark.Event(new string[] { "PLAYER", "SELLITEM", "OUT", itemIDString, count.ToString(), itemType.ToString() });
	}
	
	public void OnReply( ClientConnection conn )
    {
        NinjaWarriorClassLib.NWGenericReply reply = LitJson.JsonMapper.ToObject<NinjaWarriorClassLib.NWGenericReply>( conn.RawMessage() );

		// If sold successfully, remove the item from the inventory
        if (reply.errorCode == NinjaWarriorClassLib.ErrorCode.SUCCESS)
        {
            switch (itemData.itemType)
            {
                case (NinjaWarriorClassLib.ItemType.AvatarPart):
                    NinjaWarriorClassLib.NWAvatarPartsData avatarPart = InventoryManager.AvatarParts.playerAvatarParts.Find(o => o._id == itemData.itemID);
				    NinjaWarriorClassLib.NWRefAvatarPartData avatarPartRef = InventoryManager.Inventory.avatarPartsRef[InventoryManager.AvatarParts.Part( itemData.itemID ).refID];
					// Avatar parts sell as a single unit priced by level from the reference table,
					// so a level 1 part reads sellAmount[0] and a level 3 part reads
					// sellAmount[2].
					soldFor = avatarPartRef.sellAmount[ avatarPart.levelOrCount - 1 ];
				    InventoryManager.AvatarParts.playerAvatarParts.Remove(avatarPart);
                    break;

                case (NinjaWarriorClassLib.ItemType.Boost):
                    NinjaWarriorClassLib.NWBoostData boost = InventoryManager.BoostItems.playerBoostItems.Find(o => o._id == itemData.itemID);
				    NinjaWarriorClassLib.NWRefBoostData boostRef = InventoryManager.Inventory.boostsRef[InventoryManager.BoostItems.Item( itemData.itemID ).refID];
					// Stackable items are priced per unit times the requested count, so a
					// sellAmount of 5 with a count of 3 gives 15 coins.
					soldFor = boostRef.sellAmount * itemData.count;
					
					// A count at or above the stack size removes the whole stack; otherwise the
					// stack shrinks by the count, so 10 held with 3 sold leaves 7.
					if ( ( boost.levelOrCount - itemData.count ) <= 0 )
					{
						// Remove the entire count of items
						InventoryManager.BoostItems.playerBoostItems.Remove( boost );
						// But make sure the player gets the correct amount
						if ( boost.levelOrCount - itemData.count < 0 )
                        {
							itemData.count = boost.levelOrCount;
						}
                    }
                    else
                    {
						// The player didn't sell all the items, so just update the count
						boost.levelOrCount -= itemData.count;
                    }
                    break;

                case (NinjaWarriorClassLib.ItemType.Crafting):
                    NinjaWarriorClassLib.NWCraftingItemData craftingItem = InventoryManager.CraftingParts.playerCraftingItems.Find(o => o._id == itemData.itemID);
				    NinjaWarriorClassLib.NWRefCraftingData craftingItemRef = InventoryManager.Inventory.craftingItemsRef[InventoryManager.CraftingParts.Item( itemData.itemID ).refID];
					soldFor = craftingItemRef.sellAmount * itemData.count;
					
					if ( ( craftingItem.levelOrCount - itemData.count ) <= 0 )
					{
						// Remove the entire count of items
						InventoryManager.CraftingParts.playerCraftingItems.Remove( craftingItem );
						// But make sure the player gets the correct amount
						if ( craftingItem.levelOrCount - itemData.count < 0 )
                        {
							itemData.count = craftingItem.levelOrCount;
						}
                    }
                    else
                    {
						// The player didn't sell all the items, so just update the count
						craftingItem.levelOrCount -= itemData.count;
                    }
                    break;
            }
			
			
			// Credits the sale price to the player's coins after the local inventory has been
			// updated.
			Globals.Player.UpdateCoin( soldFor );
			
			// Bark
			Bark.Event(new string[] { "PLAYER", "SELLITEM", "OUT", itemIDString, soldFor.ToString() });
			
            IxnonexDebug.LogUI("Item acquired!");
		}
        else
        {
            IxnonexDebug.LogUI(reply.message);

			// Bark
			Bark.Event(new string[] { "PLAYER", "SELLITEM", "FAIL", itemIDString });
        }
		
		itemSold = true;
		
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
