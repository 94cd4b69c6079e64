using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

/// <summary>
/// The money shop: Enter("money", "slots" or "shield") lists those purchasables of the reference
/// data, one row each with its name and price; a tapped row buys it. A money pack with no in-game
/// price is bought in the store (GoogleIAB), and its receipt is validated by the server.
/// </summary>
public class Menu_MoneyShop : Menu_Base {
	
	private List<NWPurchasableItemBase> items = new List<NWPurchasableItemBase>();
	
	private UILabel lblSlots;
	
	private bool buying = false;
	
	public override void Initialize () {
		lblSlots = transform.FindChild("lbl_slot_num").GetComponent<UILabel>();
		
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void Enter (string opParams) {
		items.Clear();
		if(opParams == "slots")
			items.AddRange(Globals.PurchasableItemRefs.invSlots);
		else if(opParams == "shield")
			items.AddRange(Globals.PurchasableItemRefs.shields);
		else
			items.AddRange(Globals.PurchasableItemRefs.money);
		
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		
		// The prefab holds as many rows as the longest list; the rest are hidden.
		Transform row;
		for(int i = 0; (row = transform.FindChild("rows/row_" + i)) != null; i++){
			UIUtils.SetUIWidgetRecursively(row.gameObject, i < items.Count);
			if(i >= items.Count)
				continue;
			
			NWPurchasableItemBase item = items[i];
			row.FindChild("lbl_name").GetComponent<UILabel>().text = item.name;
			row.FindChild("lbl_price").GetComponent<UILabel>().text = item.costCoin > 0 ? ":img_coin:" + item.costCoin.ToString("N0") :
				item.costGem > 0 ? ":img_gem:" + item.costGem.ToString("N0") : Localization.instance.Localize("ID_STORE_PURCHASE");
		}
		ShowSlots();
		
		TopBar.instance.ShowBanner(true);
		TopBar.instance.SetBannerText(Localization.instance.Localize("ID_SHOP_HEADER"));
	}
	
	public override void Exit ()
	{
		buying = false;
		
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void ReceiveEvent(MenuEventParam param)
	{
		// Hidden rows have their colliders off, so a tapped row is one of the list.
		if(param.eventType == MenuEvents.ButtonClicked && param.sender.name.StartsWith("row_") && !buying)
			StartCoroutine(BuyCo(items[int.Parse(param.sender.name.Substring(4))]));
	}
	
	private void ShowSlots ()
	{
		lblSlots.text = InventoryManager.AvatarParts.GetClaimedItemCount() + "/" + Globals.Player.Data.inventorySlots;
	}
	
	/// <summary>
	/// Buys through the item's request class and waits for its reply; the server decides, and a
	/// refused purchase leaves the player's data as it was.
	/// </summary>
	private IEnumerator BuyCo (NWPurchasableItemBase item)
	{
		buying = true;
		NWPlayerData data = Globals.Player.Data;
		bool bought;
		
		if(item is NWRefInvSlotsPurchaseData){
			int slots = data.inventorySlots;
			NWPurchaseInvSlots purchase = new NWPurchaseInvSlots();
			purchase.Send(data._id, (NWRefInvSlotsPurchaseData)item);
			while(!purchase.slotsPurchased)
				yield return Globals.waitForEndOfFrame;
			bought = data.inventorySlots != slots;
			ShowSlots();
		}else if(item is NWRefShieldData){
			System.DateTime shieldOver = data.dateShieldOver;
			NWActivateShield activate = new NWActivateShield();
			activate.Send(data._id, (NWRefShieldData)item);
			while(!activate.shieldActivated)
				yield return Globals.waitForEndOfFrame;
			bought = data.dateShieldOver != shieldOver;
			TopBar.newShieldPurchased |= bought;
		}else if(item.costCoin > 0 || item.costGem > 0){
			int coins = data.countCoins, gems = data.countGems;
			NWPurchaseMoney purchase = new NWPurchaseMoney();
			purchase.Send(data._id, (NWRefMoneyPurchaseData)item);
			while(!purchase.moneyPurchased)
				yield return Globals.waitForEndOfFrame;
			bought = data.countCoins != coins || data.countGems != gems;
		}else{
			// A store pack: the store's answer comes through GoogleIABManager's events.
			GooglePurchase paid = null;
			string failure = null;
			System.Action<GooglePurchase> onPaid = p => paid = p;
			System.Action<string> onFailed = e => failure = e;
			GoogleIABManager.purchaseSucceededEvent += onPaid;
			GoogleIABManager.purchaseFailedEvent += onFailed;
			GoogleIAB.purchaseProduct(item.assetName);
			while(paid == null && failure == null)
				yield return Globals.waitForEndOfFrame;
			GoogleIABManager.purchaseSucceededEvent -= onPaid;
			GoogleIABManager.purchaseFailedEvent -= onFailed;
			
			bought = false;
			if(paid != null){
				NWValidateGoogleReceipt validate = new NWValidateGoogleReceipt();
				validate.Send(paid.originalJson, paid.signature, item._id);
				while(!validate.validateReceiptDone)
					yield return Globals.waitForEndOfFrame;
				bought = validate.receiptValidated;
				NWRefMoneyPurchaseData pack = (NWRefMoneyPurchaseData)item;
				if(bought && pack.isCoinPurchase)
					Globals.Player.UpdateCoin(pack.gainMoney);
				else if(bought)
					Globals.Player.UpdateGem(pack.gainMoney);
			}
		}
		
		if(!bought)
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, Localization.instance.Localize("ID_NOTICE"), Localization.instance.Localize("ID_PURCHASE_FAILED"));
		
		buying = false;
	}
}
