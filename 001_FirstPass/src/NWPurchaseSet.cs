/*
 * Buys a set of avatar parts in one request and, on success, hands each returned item to
 * NWAcquireItem so it is added locally. isDone is set after any reply, and success tells the
 * outcome.
 */
using UnityEngine;
using NinjaWarriorClassLib;
using LitJson;
using Ixnonex;
using Ixnonex.NinjaWarrior;
using System.Collections.Generic;
using MongoDB.Bson;

public class NWPurchaseSet
{	
	public bool isDone = false;
	public bool success = false;

	public NWPurchaseSet() { }

	public void Send(List<NWRefAvatarPartData> parts)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();

		IxnonexDebug.LogUI("Entering NWPurchaseSet.Send");
		
		ClientConnection conn = new ClientConnection(OnReply);

		NWAcquireItemDataList itemList = new NWAcquireItemDataList(Globals.Player.Data._id);

		// Each part gets its own entry, marked as a reward with quantity 1; only the first entry's
		// purchase type is changed below.
		foreach (NWRefAvatarPartData part in parts)
		{
			itemList.data.Add(new NWAcquireItemData(Globals.Player.Data._id,
			                                        part._id,
			                                        PurchaseType.Reward,
			                                        1,
			                                        ItemType.AvatarPart));
		}

		// The first part's coin cost decides how the whole set is paid: a positive cost means
		// coins, anything else means cash. parts must hold at least one element.
		if (parts[0].costCoin > 0)
		{
			itemList.data[0].purchase = PurchaseType.Coins;
		}
		else
		{
			itemList.data[0].purchase = PurchaseType.Cash;
		}

		conn.Send(ServerConnSettings.NWPurchaseSet, itemList);
		
		Bark.Event("PLAYER", "PURCHASESET", "OUT", parts[0].setName);
	}

	public void OnReply(ClientConnection conn)
	{
		string jsonResult = conn.RawMessage();
		NWRewardItemDataList reply = JsonMapper.ToObject<NWRewardItemDataList>(jsonResult);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			foreach (NWRewardItemData itemData in reply.data)
			{
				NWAcquireItem.AcquireItem(itemData.item, itemData.itemID);
			}

			IxnonexDebug.LogUI("Set purchased!");
			success = true;
		}
		else
		{
			IxnonexDebug.LogUI("Failed to purchase set!");
			success = false;
		}

		isDone = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
