/*
 * Saves a run's rewards to the server and applies what comes back. Each loot chest adds an item,
 * coins or gems; then coin pickups and XP are added, and LootManager records the current entry.
 * isDone is set after any reply, and reply stays public so callers can read the chests.
 */
using Ixnonex;
using Ixnonex.NinjaWarrior;
using LitJson;
using NinjaWarriorClassLib;

public class NWSaveMidoriyamaRewards
{
	private NWTutorialProgressData tutorialProgress;
	private NWSaveMidoriyamaRewardsSent savedRewards;
	public NWSaveMidoriyamaRewardsReply reply;
	
	public bool isDone = false;
	public bool success = false;

	public NWSaveMidoriyamaRewards() { }

	public void Send(NWSaveMidoriyamaRewardsSent saveMidoriyamaRewardsSent)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		savedRewards = saveMidoriyamaRewardsSent;
		IxnonexDebug.LogUI("Entering NWSaveMidoriyamaRewards.Send");
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWSAVEMIDORIYAMAREWARDS", savedRewards);
	}

	public void OnReply(ClientConnection conn)
	{
		string jsonResult = conn.RawMessage();
		reply = JsonMapper.ToObject<NWSaveMidoriyamaRewardsReply>(jsonResult);

		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			// Chests are applied in reply order, and any other loot type is skipped.
			foreach (NWLootContainerReward lootChest in reply.lootChests)
			{
				switch (lootChest.lootContainer.type)
				{
				case LootType.Item:
					InventoryManager.Inventory.AcquireItem(lootChest.lootContainer.item._id, 
															PurchaseType.Reward, 
															1, 
															lootChest.lootContainer.item.itemType,
															false,
															lootChest.invItemID);
					break;
				case LootType.Coin:
					Globals.Player.UpdateCoin(lootChest.lootContainer.moneyValue);
					break;
				case LootType.Gem:
					Globals.Player.UpdateGem(lootChest.lootContainer.moneyValue);
					break;
				}
			}

			// Coin pickups are added on top of any coins from the chests.
			Globals.Player.UpdateCoin(reply.coinPickupValue);
			Globals.Player.UpdateXp((uint)reply.xp);

			// Runs only on success, after all rewards have been applied.
			LootManager.Instance.SaveCurrentMidoriyamEntry();

			IxnonexDebug.LogUI("Midoriyama rewards saved!");
			success = true;
		}
		else
		{
			IxnonexDebug.LogUI("Midoriyama rewards failed to save!");
			success = false;
		}

		isDone = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
