/*
 * Requests one gacha reward for the local player and applies it to local state. A free pull
 * records its time and a paid pull charges its cost; the reward itself is added as an item, coins
 * or gems. Send must run first because it stores the pull type that OnReply reads. isDone marks
 * that a reply arrived, success shows whether it succeeded, and reply keeps the parsed result for
 * callers.
 */
using System;
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;

public class NWGetGachaReward
{
	public bool isDone = false;
	public bool success = false; 
	public NWGetGachaRewardReply reply;
	
	PurchaseType gachaType;
	
	public NWGetGachaReward(){
	}
	
	public void Send(PurchaseType gachaType){
		IxnonexDebug.LogUI("Entering NWGetGachaReward.Send");
		this.gachaType = gachaType;
		ClientConnection newConn = new ClientConnection(new ClientConnection.ReplyDelegate(this.OnReply));
		newConn.Send("NWGETGACHAREWARD", new NWGetGachaRewardSent(Ixnonex.NinjaWarrior.Globals.Player.Data._id, gachaType));
	}

	public void OnReply(ClientConnection conn){
		string message = conn.RawMessage();
		reply = JsonMapper.ToObject<NWGetGachaRewardReply>(message);
		
		if(reply.errorCode == ErrorCode.SUCCESS){
			IxnonexDebug.LogUI("Got Gacha reward");
			switch(gachaType){
			case PurchaseType.GachaFree:
				// A free pull only records its time and charges nothing.
				Ixnonex.NinjaWarrior.Globals.Player.Data.dateLastGacha = DateTime.UtcNow;
				break;
			case PurchaseType.GachaDaily:
			case PurchaseType.GachaEvent:
			case PurchaseType.GachaPremium:
				// Costs arrive as positive amounts and are negated, so a costCoin of 300 becomes
				// UpdateCoin(-300).
				Ixnonex.NinjaWarrior.Globals.Player.UpdateCoin(-1 * reply.costCoin);
				Ixnonex.NinjaWarrior.Globals.Player.UpdateGem(-1 * reply.costGem);
				break;
			}
			
			// Loot types other than Item, Coin and Gem change nothing.
			switch(reply.reward.lootContainer.type){
			case LootType.Item:
				InventoryManager.Inventory.AcquireItem(reply.reward.lootContainer.item._id, gachaType, 1, reply.reward.lootContainer.item.itemType, false, reply.reward.invItemID);
				break;
			case LootType.Coin:
				Ixnonex.NinjaWarrior.Globals.Player.UpdateCoin(reply.reward.lootContainer.moneyValue);
				break;
			case LootType.Gem:
				Ixnonex.NinjaWarrior.Globals.Player.UpdateGem(reply.reward.lootContainer.moneyValue);
				break;
			}
			
			success = true;
		}
		else{
			IxnonexDebug.LogUI("Failed to get Gacha reward");
			success = false;
		}
		
		isDone = true;
	}
}
