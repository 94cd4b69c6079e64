/*
 * Loads the local player's owned avatar parts, boosts and crafting items and appends them to the
 * matching InventoryManager lists. itemsLoaded turns true only on success, so a failed reply
 * leaves it false. This request does not touch the loading-screen counter.
 */
using LitJson;
using NinjaWarriorClassLib;

public class NWGetPlayerInventory
{
	public bool itemsLoaded = false;

	public NWGetPlayerInventory ()
	{
	}

	public void Send(){
		IxnonexDebug.LogUI("Entering NWGetPlayerInventory.Send");
		ClientConnection newConn = new ClientConnection(new ClientConnection.ReplyDelegate(this.OnReply));
		SentBase readyData = new SentBase();
		readyData.accountID = Ixnonex.NinjaWarrior.Globals.Player.Data._id;
		newConn.Send("NWGETPLAYERINVENTORY", readyData);
	}

	public void OnReply(ClientConnection conn){
		NWInvAllItems invItems = JsonMapper.ToObject<NWInvAllItems> (conn.RawMessage ());
		if (invItems.errorCode == ErrorCode.SUCCESS) {
			// Existing list contents are kept; the server items are added after them.
			foreach(NWAvatarPartsData avatarPart in invItems.avatarParts){
				InventoryManager.AvatarParts.playerAvatarParts.Add(avatarPart);
			}

			foreach(NWBoostData boostData in invItems.boosts){
				InventoryManager.BoostItems.playerBoostItems.Add(boostData);
			}

			foreach(NWCraftingItemData craftingData in invItems.craftingItems){
				InventoryManager.CraftingParts.playerCraftingItems.Add(craftingData);
			}

			IxnonexDebug.LogUI("Player items loaded!");
			itemsLoaded = true;
		} else {
			IxnonexDebug.LogUI("Player items failed to load!");
		}
	}
}
