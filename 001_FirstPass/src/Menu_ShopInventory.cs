/*
 * Runs the shop screen on top of the shared inventory base. Selecting a part, set or boost
 * previews its effect on the stat bars and fills the big button with its price. A click on that
 * button starts a purchase coroutine, which checks funds and then free inventory slots and shows
 * the matching popup. On confirmation it sends the purchase and waits for the server before
 * updating the slot label.
 */
using System;
using System.Collections;
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;
using static Ixnonex.NinjaWarrior.Globals;

public class Menu_ShopInventory : Menu_InventoryBase
{
	/// <summary>
	/// The reference item last selected; the buy button always purchases this one.
	/// </summary>
	private NWRefItemBase lastSelectedShopItem;
	public override void Enter (string opParams)
	{
		base.Enter (opParams);
		// Only the exact string "boost" opens the boost tab, and anything else opens avatar parts;
		// the customize tab is disabled in both cases.
		if(opParams == "boost")
		{
			OnMainFilterSelected(sharedInventoryUI.boostMainTab.gameObject);
		}
		else
		{
			OnMainFilterSelected (sharedInventoryUI.avatarMainTab.gameObject);
		}
		sharedInventoryUI.customizeMainTab.DisableButton(true);
		
		sharedInventoryUI.barGraph.DrawPlayerStats();
		
		Bark.Event("PLAYER", "SHOPAVATARBOOST", "ENTER", DateTime.UtcNow.ToString());
	}
	
	public override void Exit ()
	{
		base.Exit();
		Bark.Event("PLAYER", "SHOPAVATARBOOST", "EXIT", DateTime.UtcNow.ToString());
	}
	
	public override void ReceiveEvent (Menu_Base.MenuEventParam param)
	{
		if(isShowing)
		{
			base.ReceiveEvent (param);
			
			// Only a click on the big button buys; other events go only to the base handler.
			if(param.eventType == Menu_Base.MenuEvents.ButtonClicked && param.sender.gameObject == sharedInventoryUI.bigButton)
			{
				OnBuyButtonPressed(lastSelectedShopItem);
			}
		}
	}
	
	public override void OnAvatarFilterActivated (GameObject pressedFilter)
	{
		base.OnAvatarFilterActivated (pressedFilter);
		
		sharedInventoryUI.menuCycler.CycleStoreAvatarParts(avatarPartFilter);
	}
	
	public override void OnBoostFilterActivated (GameObject pressedFilter)
	{
		base.OnBoostFilterActivated (pressedFilter);
		
		sharedInventoryUI.menuCycler.CycleStoreBoosts(boostFilter);
	}
	
	public override void OnAvatarPartSelected (ItemMenuBox selectedItem)
	{
		base.OnAvatarPartSelected (selectedItem);
		
		lastSelectedShopItem = selectedItem.GetSelectedAvatarRef();
		
		// In the set filter the bars preview the whole set; otherwise they preview the single part
		// at level 1.
		if(avatarPartFilter == NWEquipmentSlot.SlotSet)
		{
			sharedInventoryUI.barGraph.DrawPlayerStatsWithAvatarPart(selectedItem.GetSelectedAvatarRefSet());
		}
		else
		{
			sharedInventoryUI.barGraph.DrawPlayerStatsWithAvatarPart(selectedItem.GetSelectedAvatarRef()._id, 1);
		}
		
		FillInBuyButton(selectedItem.GetSelectedAvatarRef());
	}
	
	public override void OnBoostSelected (ItemMenuBox selectedItem)
	{
		base.OnBoostSelected (selectedItem);
		
		lastSelectedShopItem = selectedItem.GetSelectedBoostRef();
		sharedInventoryUI.barGraph.DrawPlayerStatsWithBoost(selectedItem.GetSelectedBoostRef()._id);
		
		FillInBuyButton(selectedItem.GetSelectedBoostRef());
		
	}
	
	private void FillInBuyButton(NWRefItemBase purchaseableItem)
	{
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, true);
		sharedInventoryUI.bigButtonLblMid.enabled = false;
		
		sharedInventoryUI.bigButtonLblTop.text = Localization.instance.Localize("ID_BUY_FOR");
		// The coin price is shown when it is above zero, otherwise the gem price; N0 groups
		// thousands, so 1500 reads 1,500 in an English culture.
		if(purchaseableItem.costCoin > 0)
		{
			sharedInventoryUI.bigButtonLblBottom.text = ":img_coin:" + purchaseableItem.costCoin.ToString("N0");
		}
		else
		{
			sharedInventoryUI.bigButtonLblBottom.text = ":img_gem:" + purchaseableItem.costGem.ToString("N0");	
		}
	}
	
	private void OnBuyButtonPressed(NWRefItemBase purchaseableItem)
	{
		StartCoroutine(PurchaseItemCo(purchaseableItem));
	}
	
	private IEnumerator PurchaseItemCo(NWRefItemBase purchaseableItem)
	{
		// Funds check: with 100 coins and a cost of 150, 100 - 150 is negative, so the popup
		// offers to open the money shop.
		if((purchaseableItem.costCoin > 0 && Player.Data.countCoins - purchaseableItem.costCoin < 0) || 
			(purchaseableItem.costGem > 0 && Player.Data.countGems - purchaseableItem.costGem < 0))
		{
			PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, Localization.instance.Localize("ID_NOT_ENOUGH_CASH_HEADER"), Localization.instance.Localize("ID_NOT_ENOUGH_CASH_BODY"));
			
			while(!PopupManager.DecisionMade())
			{
				yield return Globals.waitForEndOfFrame;
			}
			
			if(PopupManager.GetDecision())
			{
				//goto money shop
				MenuManager.Instance.ShowMenu(MenusToDisplay.MoneyShop, "money");
			}
		}
		
		//not enough slots for single part
		else if(purchaseableItem.itemType == ItemType.AvatarPart &&
				avatarPartFilter != NWEquipmentSlot.SlotSet &&
				InventoryManager.AvatarParts.GetClaimedItemCount() >= Player.Data.inventorySlots)
		{
			// A single part needs one free slot, so with 20 of 20 slots claimed it is refused.
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, Localization.instance.Localize("ID_NOTICE"), Localization.instance.Localize("ID_INVENTORY_FULL_CANT_PURCHASE"));
		}
		
		//not enough slots for full set
		else if(purchaseableItem.itemType == ItemType.AvatarPart &&
				avatarPartFilter == NWEquipmentSlot.SlotSet &&
				(InventoryManager.AvatarParts.GetClaimedItemCount() + lastSelectAvatarSet.Count > Player.Data.inventorySlots))
		{
			// A set needs room for every part: with 18 of 20 slots claimed, a 3-part set (21) is
			// refused and a 2-part set (20) fits.
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, Localization.instance.Localize("ID_NOTICE"), Localization.instance.Localize("ID_INVENTORY_FULL_CANT_PURCHASE"));
		}
		
		else
		{	
			// The popup is told whether this is a set purchase.
			PopupManager.CreatePurchaseConfirmPopup(purchaseableItem, (purchaseableItem.itemType == ItemType.AvatarPart && avatarPartFilter == NWEquipmentSlot.SlotSet));
			
			while(!PopupManager.DecisionMade())
			{
				yield return Globals.waitForEndOfFrame;
			}
			
			if(PopupManager.GetDecision())
			{
				//give item
				NWAcquireItem acquireItemObj = null;
				
				if(purchaseableItem.itemType == ItemType.AvatarPart && avatarPartFilter == NWEquipmentSlot.SlotSet)
				{
					NWPurchaseSet purchaseSet = new NWPurchaseSet();
					// A set is bought in one request from lastSelectAvatarSet, and the slot label
					// updates only if the server reports success.
					purchaseSet.Send(lastSelectAvatarSet);
					
					while(!purchaseSet.isDone)
					{
						yield return Globals.waitForEndOfFrame;
					}
					
					if(purchaseSet.success)
					{
						SetSlotLabel(InventoryManager.AvatarParts.GetClaimedItemCount(), Player.Data.inventorySlots);
					}
				}
				else
				{
					// Items with a gem cost are bought as PurchaseType.Cash and all others with
					// coins; the coroutine then waits for itemAcquired.
					if(purchaseableItem.costGem > 0)
					{
						//gem purchase
						acquireItemObj = InventoryManager.Inventory.AcquireItem(purchaseableItem._id, PurchaseType.Cash, 1, purchaseableItem.itemType);
					}
					else
					{
						acquireItemObj = InventoryManager.Inventory.AcquireItem(purchaseableItem._id, PurchaseType.Coins, 1, purchaseableItem.itemType);	
					}
					
					while(!acquireItemObj.itemAcquired)
					{
						yield return Globals.waitForEndOfFrame;
					}
					
					if(purchaseableItem.itemType == ItemType.AvatarPart)
					{
						// Only avatar parts use slots, so buying a boost leaves the label alone.
						SetSlotLabel(InventoryManager.AvatarParts.GetClaimedItemCount(), Player.Data.inventorySlots);
					}
				}
			}
		}
	}
}
