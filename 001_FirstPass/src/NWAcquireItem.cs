/*
 * Sends an item purchase to the server and mirrors it in the local inventory. Send queues the
 * NWACQUIREITEM request and logs a Bark event. On success, OnReply passes the request data and the
 * item id returned by the server to AcquireItem. AcquireItem adds the item to the matching
 * InventoryManager collection, deducts its gem or coin cost from the player, and reports
 * avatar-part and boost achievements.
 */
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;
using MongoDB.Bson;

public class NWAcquireItem
{
	NWAcquireItemData acquireItemData;
	public bool itemAcquired;

	public NWAcquireItem()
	{
	
	}
	
	public void Send( ObjectId accountID, ObjectId itemRefID, PurchaseType purchaseType, int levelOrCount, ItemType itemType )
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();

		IxnonexDebug.LogUI( "Entering NWAcquireItem.Send" );
		
		ClientConnection cc = new ClientConnection( OnReply );
		
		acquireItemData = new NWAcquireItemData( accountID, itemRefID, purchaseType, levelOrCount, itemType );
		
		cc.Send( "NWACQUIREITEM", acquireItemData );
		
		Bark.Event( new string[]{"PLAYER", "AQUIREITEM", "OUT", itemRefID.ToString(), purchaseType.ToString(), levelOrCount.ToString(), itemType.ToString()} );
	}

	public void OnReply( ClientConnection conn )
	{
		string rawMessage = conn.RawMessage();
		
		NWGenericReply reply = LitJson.JsonMapper.ToObject<NWGenericReply>( rawMessage );

		if( reply.errorCode == ErrorCode.SUCCESS )
		{
			// The server's reply._id becomes the local item's _id, so the local and server records
			// share one id.
			AcquireItem( acquireItemData, reply._id );
				
			IxnonexDebug.LogUI( "Item acquired!" );
		}
		else
		{
			IxnonexDebug.LogUI( reply.message );
		}
		
		// Set whether or not the server accepted the purchase, so it only marks that a reply
		// arrived.
		itemAcquired = true;
		
		NetworkLoadingScreen.RemovePendingNetworkRequest();		
	}
	
	public static void AcquireItem( NWAcquireItemData itemData, ObjectId itemID )
	{
		AcquireItem( new NWRewardItemData( itemID, itemData ) );
	}
	
	/// <summary>
	/// Each branch looks the item up by itemRefID in the matching ref dictionary, which must
	/// contain it. Purchase types other than Cash and Coins, such as Reward, deduct nothing.
	/// </summary>
	public static void AcquireItem( NWRewardItemData itemData )
	{
		switch( itemData.item.itemType )
		{
			case ItemType.AvatarPart:
				NWRefAvatarPartData refPart = InventoryManager.Inventory.avatarPartsRef[itemData.item.itemRefID];
				
				// When the inventory is full the part is not added, but the cost below is still
				// deducted.
				if( InventoryManager.AvatarParts.GetClaimedItemCount() < Globals.Player.Data.inventorySlots )
				{
					NWAvatarPartsData acquiredPart = new NWAvatarPartsData();
					acquiredPart._id = itemData.itemID;
					acquiredPart.refID = itemData.item.itemRefID;
					acquiredPart.accountID = itemData.item.accountID;
					acquiredPart.itemType = ItemType.AvatarPart;
					acquiredPart.levelOrCount = itemData.item.levelOrCount;
					acquiredPart.xp = 0;
					
					InventoryManager.AvatarParts.Add( acquiredPart );
				}
				
				switch( itemData.item.purchase )
				{
					case PurchaseType.Cash:
						Globals.Player.UpdateGem( -refPart.costGem );
					break;
					
					case PurchaseType.Coins:
						Globals.Player.UpdateCoin( -refPart.costCoin );
					break;
				}				
			break;
			
			case ItemType.Boost:
				NWRefBoostData boostRef = InventoryManager.Inventory.boostsRef[itemData.item.itemRefID];
				
				// A ref with a positive value at index 5 or 6 credits coins or ninja points by
				// that amount instead of adding an item. Index 5 is checked first.
				if( boostRef.statBoostValue[5] > 0 ) // This is a Treasure Chest Refill.
				{
					Globals.Player.UpdateCoin( (int)boostRef.statBoostValue[5] );
				}
				else if( boostRef.statBoostValue[6] > 0 ) // This is a Treasure Chest Refill.
				{
					Globals.Player.UpdateNinjaPoints( (int)boostRef.statBoostValue[6] );
				}
				else
				{
					NWBoostData boostItem = new NWBoostData();
					boostItem._id = itemData.itemID;
					boostItem.refID = itemData.item.itemRefID;
					boostItem.accountID = itemData.item.accountID;
					boostItem.itemType = ItemType.Boost;
					boostItem.levelOrCount = itemData.item.levelOrCount;
					InventoryManager.BoostItems.Add( boostItem );			
				}
				
				switch( itemData.item.purchase )
				{
					case PurchaseType.Cash:
						Globals.Player.UpdateGem( -boostRef.costGem );
					break;
					
					case PurchaseType.Coins:
						Globals.Player.UpdateCoin( -boostRef.costCoin );
					break;
				}
			break;
			
			// Crafting items are added with no cost deducted, whatever the purchase type.
			case ItemType.Crafting:
				NWRefCraftingData refCrafting = InventoryManager.Inventory.craftingItemsRef[itemData.item.itemRefID];
					
				NWCraftingItemData craftingPart = new NWCraftingItemData();
				craftingPart._id = itemData.itemID;
				craftingPart.refID = itemData.item.itemRefID;
				craftingPart.accountID = itemData.item.accountID;
				craftingPart.itemType = ItemType.Crafting;
				craftingPart.levelOrCount = itemData.item.levelOrCount;
					
				InventoryManager.CraftingParts.Add( craftingPart );
			break;			
		}
		
		// Counts one per call, even when a full inventory kept the avatar part out.
		if( itemData.item.itemType == ItemType.AvatarPart )
		{
			AchievementManager.Instance.OnAchievementAction( NinjaWarriorClassLib.Achievements.AchievementType.AvatarPartsCollected,  1  );
		}
		else if( itemData.item.itemType == ItemType.Boost )
		{
			AchievementManager.Instance.OnAchievementAction( NinjaWarriorClassLib.Achievements.AchievementType.BoostCollected,  1  );
		}
	}
}
