/*
 * Claims the login bonus by sending the whole player data, then grants the returned reward
 * locally: an item goes into the inventory, or coins or gems are added by moneyValue. The parsed
 * reply stays public for callers. This request does not add or remove a pending network request.
 */
using LitJson;
using NinjaWarriorClassLib;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWRewardLoginBonus  {
	
	public bool isDone = false;
	public bool success = false;
	public NWLootContainerReward reply;
	
	public NWRewardLoginBonus(){
	}
	
	public void Send(){
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send (ServerConnSettings.NWAwardLoginItem, Globals.Player.Data);
	}

	public void OnReply(ClientConnection conn){
		string jsonResult = conn.RawMessage();
		reply = JsonMapper.ToObject<NWLootContainerReward>(jsonResult);

		if(reply.errorCode == ErrorCode.SUCCESS){
			// The last-bonus time is recorded locally as now on any successful reply, before the
			// reward type is checked.
			Globals.Player.Data.dateLastLoginBonus = System.DateTime.UtcNow;

			// Loot types other than these three grant nothing but still count as success.
			switch(reply.lootContainer.type)
			{
				case LootType.Item:
					InventoryManager.Inventory.AcquireItem(reply.lootContainer.item._id, 
															PurchaseType.Reward, 
															1,
															reply.lootContainer.item.itemType,
															false,
															reply.invItemID);
					Bark.Event("PLAYER", "LOGINBONUS", reply.invItemID.ToString ());
					break;
				case LootType.Coin:
					Globals.Player.UpdateCoin(reply.lootContainer.moneyValue);
					Bark.Event("PLAYER", "LOGINBONUS", reply.lootContainer.moneyValue.ToString () + " coins");
					break;
				case LootType.Gem:
					Globals.Player.UpdateGem(reply.lootContainer.moneyValue);
					Bark.Event("PLAYER", "LOGINBONUS", reply.lootContainer.moneyValue.ToString () + " gems");
					break;
			}

			IxnonexDebug.LogUI("Login bonus acquired!");
			success = true;
		}
		else
		{
			success = false;
		}

		isDone = true;
	}
}
