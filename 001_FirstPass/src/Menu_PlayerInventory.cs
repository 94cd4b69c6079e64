/*
 * Runs the player's own inventory screen on top of the shared inventory base. It has a normal
 * mode, where a selected avatar part can be sold, equipped or unequipped, and a gifting mode,
 * where the part can be sent to the cached player. Selection handlers record lastSelectedItem and
 * set up the buttons and stat bars. ReceiveEvent then routes button presses to coroutines that
 * wait on popups and server replies before refreshing the list. Skin colour and gender are
 * previewed on the avatar and are written to Player.Data only when the big button confirms them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NinjaWarriorClassLib;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using static Ixnonex.NinjaWarrior.Globals;
using NinjaWarriorClassLib.Achievements;
using NinjaWarriorClassLib.Sent;

public class Menu_PlayerInventory : Menu_InventoryBase
{
	public enum PlayerInventoryFilter
	{
		Inventory,
		Gifting
	}
	
	/// <summary>
	/// Chosen on each Enter; decides whether selecting a part shows the sell/equip buttons or the
	/// gift button.
	/// </summary>
	public PlayerInventoryFilter playerInvFilter;
	
	/// <summary>
	/// Skin colour currently previewed on the avatar; null means no preview is pending, and
	/// RefreshCycler and RevertAvatarMenu both clear it.
	/// </summary>
	private NWRefAvatarColor lastSelectedSkinColor;

	/// <summary>
	/// Set while a gift coroutine runs so another press of the gift button cannot start a second
	/// one; cleared when the popup is declined, after the server replies, and on Exit.
	/// </summary>
	private bool giftLock;
	
	public override void Enter (string opParams)
	{
		// Stays false until the tabs and player stats below have been drawn.
		isFinishedDrawing = false;
		
		base.Enter (opParams);

		// Case-insensitive substring test, so both "gift" and "Gifting" select gifting mode;
		// gifting disables the boost and customize tabs, leaving only avatar parts to gift.
		if (opParams.ToLower().Contains("gift"))
		{
			playerInvFilter = PlayerInventoryFilter.Gifting;
			sharedInventoryUI.boostMainTab.DisableButton(true);
			sharedInventoryUI.customizeMainTab.DisableButton(true);
		}
		else
		{
			playerInvFilter = PlayerInventoryFilter.Inventory;
		}
		
		// Both modes open on the avatar tab.
		OnMainFilterSelected(sharedInventoryUI.avatarMainTab.gameObject);
		
		sharedInventoryUI.barGraph.DrawPlayerStats();
		
		isFinishedDrawing = true;
		
		Bark.Event("PLAYER", "INVENTORY", "ENTER", DateTime.UtcNow.ToString());
	}
	
	public override void ReceiveEvent (Menu_Base.MenuEventParam param)
	{
		// Input is ignored while the menu is hidden, and any event type from these buttons is
		// acted on, not only clicks.
		if(isShowing)
		{
			base.ReceiveEvent(param);
			if(param.sender.gameObject == sharedInventoryUI.smallButtonW)
			{
				OnSellButtonPressed(lastSelectedItem);
			}
			else if(param.sender.gameObject == sharedInventoryUI.smallButtonR)
			{
				// The red button toggles: it unequips when the part's id is in the equipped list
				// and equips it otherwise.
				if(Player.Data.equippedAvatarItems.Contains(lastSelectedItem._id))
				{
					UnEquipAvatarPart(lastSelectedItem as NWAvatarPartsData);
				}
				else
				{
					EquipAvatarPart(lastSelectedItem as NWAvatarPartsData);
				}
			}
			else if(param.sender.gameObject == sharedInventoryUI.bigButton)
			{
				OnBigButtonPressed();
			}
		}
	}

	public override void Exit ()
	{
		base.Exit();
		giftLock = false;
		Bark.Event("PLAYER", "INVENTORY", "EXIT", DateTime.UtcNow.ToString());
	}
	
	public override void OnAvatarMainFilterActivated ()
	{
		base.OnAvatarMainFilterActivated ();
	}
	
	public override void OnAvatarFilterActivated (GameObject pressedFilter)
	{
		base.OnAvatarFilterActivated (pressedFilter);
		
		// Clears the selection so the buttons cannot act on a part from the previous filter's
		// list.
		lastSelectedItem = null;
		sharedInventoryUI.menuCycler.CycleInventoryAvatarParts(avatarPartFilter);
	}
	
	public override void OnBoostFilterActivated (GameObject pressedFilter)
	{
		base.OnBoostFilterActivated (pressedFilter);
		
		sharedInventoryUI.menuCycler.CycleInventoryBoosts(boostFilter);
	}
	
	public override void OnAvatarPartSelected (ItemMenuBox selectedItem)
	{
		// Reselecting the part that is already selected does nothing, so stats and buttons are not
		// redrawn.
		if(lastSelectedItem != selectedItem.GetSelectedAvatarPart())
		{
			base.OnAvatarPartSelected (selectedItem);
			
			lastSelectedItem = selectedItem.GetSelectedAvatarPart();
			
			//for tutorial progress
			if(Player.Data.tutorialProgress <= 3)
				TutorialManager.Instance.SettingAvatar().itemSelected = true;
			
			// For an equipped part the bars preview the stats without it; for an unequipped one
			// they preview the stats with it at its own level.
			if(selectedItem.IsItemEquipped())
			{
				sharedInventoryUI.barGraph.DrawPlayerStatsWithoutAvatarPart(selectedItem.GetSelectedAvatarPart());
			}
			else
			{
				sharedInventoryUI.barGraph.DrawPlayerStatsWithAvatarPart(selectedItem.GetSelectedAvatarRef()._id, selectedItem.GetSelectedAvatarPart().levelOrCount);
			}
			
			if(playerInvFilter == PlayerInventoryFilter.Inventory)
			{
				ShowSellEquipComboButtons(selectedItem.IsItemEquipped());
			}
			else
			{
				ShowGiftButton();
			}
		}
	}
	
	public override void OnBoostSelected (ItemMenuBox selectedItem)
	{
		base.OnBoostSelected (selectedItem);
		
		lastSelectedItem = selectedItem.GetSelectedBoost();
		
		sharedInventoryUI.barGraph.DrawPlayerStatsWithBoost(selectedItem.GetSelectedBoostRef()._id);
		ShowSellEquipComboButtons(false);
		// Boosts cannot be sold or equipped from here: after the combo is shown, both small
		// buttons lose their colliders and switch to their disabled sprites.
		sharedInventoryUI.smallButtonR.collider.enabled = false;
		sharedInventoryUI.smallButtonR.transform.FindChild("spr_red").GetComponent<UISlicedSprite>().enabled = false;
		sharedInventoryUI.smallButtonR.transform.FindChild("spr_red_disabled").GetComponent<UISlicedSprite>().enabled = true;
		sharedInventoryUI.smallButtonR.transform.FindChild("spr_red_unequip").GetComponent<UISlicedSprite>().enabled = false;
		sharedInventoryUI.smallButtonW.collider.enabled = false;
		sharedInventoryUI.smallButtonW.transform.FindChild("spr_white").GetComponent<UISlicedSprite>().enabled = false;
		sharedInventoryUI.smallButtonW.transform.FindChild("spr_white_disabled").GetComponent<UISlicedSprite>().enabled = true;
	}
	
	private void ShowSellEquipComboButtons(bool isEquipped)
	{
		// Both small buttons are switched on first; below, the tutorial can grey out sell, and the
		// red button's label and sprite follow isEquipped.
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonW, true);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonR, true);

		//tuto check
		if(Player.Data.tutorialProgress <= 4)
		{
			// While tutorial progress is 4 or lower, the sell button shows greyed with its active
			// sprite hidden and its collider off; later the disabled sprite is hidden instead.
			UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonW.transform.FindChild("spr_white").gameObject,false);
			sharedInventoryUI.smallButtonW.GetComponent<Collider>().enabled = false;
		}
		else
			UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonW.transform.FindChild("spr_white_disabled").gameObject, false);

		sharedInventoryUI.smallButtonWLabel.text = Localization.instance.Localize("ID_SELL");
		
		// Exactly one red sprite is left enabled: the unequip one for an equipped part, the normal
		// red one otherwise.
		if(isEquipped)
		{
			sharedInventoryUI.smallButtonRLabel.text = Localization.instance.Localize("ID_UNEQUIP");
			sharedInventoryUI.smallButtonR.transform.FindChild("spr_red").GetComponent<UISlicedSprite>().enabled = false;
			sharedInventoryUI.smallButtonR.transform.FindChild("spr_red_unequip").GetComponent<UISlicedSprite>().enabled = true;
			sharedInventoryUI.smallButtonR.transform.FindChild("spr_red_disabled").GetComponent<UISlicedSprite>().enabled = false;
		}
		else
		{
			sharedInventoryUI.smallButtonRLabel.text = Localization.instance.Localize("ID_EQUIP");
			sharedInventoryUI.smallButtonR.transform.FindChild("spr_red").GetComponent<UISlicedSprite>().enabled = true;
			sharedInventoryUI.smallButtonR.transform.FindChild("spr_red_unequip").GetComponent<UISlicedSprite>().enabled = false;
			sharedInventoryUI.smallButtonR.transform.FindChild("spr_red_disabled").GetComponent<UISlicedSprite>().enabled = false;
		}
		
		//tutorial clamp
		if(Player.Data.tutorialProgress == 3)
		{
			sharedInventoryUI.smallButtonW.GetComponent<Collider>().enabled = false;
		}
	}
	
	public override void OnAvatarSkinColorSelected (ItemMenuBox selectedItem)
	{
		NWRefAvatarColor newSkinColorRef = selectedItem.GetSelectedColor();
		
		// The avatar is recoloured only when the picked colour differs from the one already
		// previewed; the choice is saved to Player.Data only when the big button is pressed.
		if(lastSelectedSkinColor == null || lastSelectedSkinColor._id != newSkinColorRef._id)
		{
			PlayerAvatarManager.Instance.PlayerAvatar.ResetSkinColor();
			PlayerAvatarManager.Instance.PlayerAvatar.SetSkinColorOnly(InventoryManager.AvatarParts.GetAvatarColor(newSkinColorRef._id));
			
			MainMenu.avatarHelper.ForeUpdateTextures(PlayerAvatarManager.Instance.PlayerAvatar);
			lastSelectedSkinColor = newSkinColorRef;
		}

		ShowBigEquipButton();
	}
	
	#region Overridden Functions
	public override void EquipAvatarPart (NWAvatarPartsData partToEquip)
	{	
		base.EquipAvatarPart (partToEquip);
		// Once the part is equipped, the red button flips to its unequip state.
		ShowSellEquipComboButtons(true);
	}
	
	public override void UnEquipAvatarPart (NWAvatarPartsData partToUnequip)
	{
		base.UnEquipAvatarPart (partToUnequip);

		// In gifting mode the big gift button is hidden instead, because the sell/equip buttons
		// are not used there.
		if(playerInvFilter == PlayerInventoryFilter.Inventory)
		{
			ShowSellEquipComboButtons(false);
		}
		else
		{
			UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, false);
		}
	}
	
	public override void RevertAvatarMenu()
	{
		//revert skin
		if(lastSelectedSkinColor != null)
		{
			// Undoes the skin colour preview and clears it so that no preview stays pending.
			RevertPlayerAvatarSkin();
			lastSelectedSkinColor = null;
		}
		
		//revert gender
		if(Ixnonex.NinjaWarrior.Globals.Player.Data.isFemale != PlayerAvatarManager.Instance.PlayerAvatar.GetGender())
		{
			// If the previewed gender differs from the saved one, the avatar is switched back to
			// the saved gender.
			MainMenu.avatarHelper.StopPlayerGender();
			MainMenu.avatarHelper.SetPlayerGender(Player.Data.isFemale);	
		}
		
		RevertPlayerAvatar();
		lastSelectAvatarRef = null;
	}	
	#endregion
	
	private void OnSellButtonPressed(NWInvItemBase itemToSell)
	{
		StartCoroutine(SellItemCo(itemToSell));
	}
	
    /// <summary>
    /// Equipped items cannot be sold and get a warning popup instead. Otherwise the reference data
    /// is looked up by refID in the table for the item's type, and if none is found nothing
    /// happens.
    /// </summary>
    private IEnumerator SellItemCo(NWInvItemBase itemToSell)
	{
		//Error Msg: can't sell an equipped item
		if(!Player.Data.equippedAvatarItems.Contains(itemToSell._id))
		{
			NWRefItemBase refItem = null;
			if(itemToSell.itemType == ItemType.AvatarPart)
			{
				if(InventoryManager.Inventory.avatarPartsRef.ContainsKey(itemToSell.refID))
				{
					refItem = InventoryManager.Inventory.avatarPartsRef[itemToSell.refID];
				}
			}
			
			else if(itemToSell.itemType == ItemType.Boost)
			{
				if(InventoryManager.Inventory.boostsRef.ContainsKey(itemToSell.refID))
				{
					refItem = InventoryManager.Inventory.boostsRef[itemToSell.refID];
				}
			}
			
			if(refItem != null)
			{
				//get sell price, send to popup
				string sellConfirmMsg = Localization.instance.Localize("ID_SELL_CONFIRM");
				if(itemToSell.itemType == ItemType.AvatarPart)
				{
					// Part prices are indexed by level, so a part with levelOrCount 2 shows
					// sellAmount[1]; boosts have a single price.
					sellConfirmMsg = string.Format(sellConfirmMsg, Localization.instance.Localize(refItem.name), (refItem as NWRefAvatarPartData).sellAmount[itemToSell.levelOrCount - 1]);
				}
				else if(itemToSell.itemType == ItemType.Boost)
				{ 
					sellConfirmMsg = string.Format(sellConfirmMsg, Localization.instance.Localize(refItem.name), (refItem as NWRefBoostData).sellAmount);
				}
				
				PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, Localization.instance.Localize("ID_SELL"), sellConfirmMsg);
				
				// Polls once per frame until the confirmation popup is answered.
				while(!PopupManager.DecisionMade())
				{
					yield return Globals.waitForEndOfFrame;
				}
				
				if(PopupManager.GetDecision())
				{
					// Sells one unit, then waits for itemSold before the list is rebuilt from the
					// updated inventory.
					NWSellItem sellItemObj = InventoryManager.Inventory.SellItem(itemToSell._id, 1, itemToSell.itemType);
					
					while(!sellItemObj.itemSold)
					{
						yield return Globals.waitForEndOfFrame;
					}
					
					RefreshCycler();
					if(itemToSell.itemType == ItemType.AvatarPart)
					{
						// Selling a part also resets the avatar preview and updates the slot count
						// label.
						RevertPlayerAvatar();
						SetSlotLabel(InventoryManager.AvatarParts.GetClaimedItemCount(), Player.Data.inventorySlots);
					}
				}
			}
		}
		else
		{
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, Localization.instance.Localize("ID_SELL"), Localization.instance.Localize("ID_SELL_EQUIPPED_WARNING"));
		}
	}
	
	private void OnBigButtonPressed()
	{
		// Gifting and the customize action are checked separately, so one press can run either or
		// both.
		if (playerInvFilter == PlayerInventoryFilter.Gifting)
		{
			SendPlayerGift(lastSelectedItem as NWAvatarPartsData);
		}
		
		if (inventoryFilter == InventoryFilter.Customize)
		{
			OnCustomizePartEquipped();
		}
	}
	
	private void OnCustomizePartEquipped()
	{
		// Hair is treated like Face, equipping the last selected vanity part.
		if(customizeFilter == CustomizeFilter.Face || customizeFilter == CustomizeFilter.Hair)
		{
			EquipVanityAvatarPart(lastSelectAvatarRef);
		}
		
		else if(customizeFilter == CustomizeFilter.Gender)
		{
			OnAvatarGenderEquipped();
		}
		
		else if(customizeFilter == CustomizeFilter.Skin)
		{
			OnAvatarSkinColorEquipped();
		}	
	}
	
	private void OnAvatarSkinColorEquipped()
	{
		// Needs a colour to have been picked since the last refresh or revert, because both of
		// these clear lastSelectedSkinColor. Confirming the colour that is already saved sends
		// nothing.
		if(lastSelectedSkinColor._id != Player.Data.skinColor)
		{
			Player.Data.skinColor = lastSelectedSkinColor._id;

			sharedInventoryUI.menuCycler.CycleSkinColors();
			
			//send to server
			StartCoroutine(SetSkinAndGenderCo());
		}
	}
	
	private void OnAvatarGenderEquipped()
	{
		//dirty gender from menu vs playerdata
		if(Player.Data.isFemale != PlayerAvatarManager.Instance.PlayerAvatar.GetGender())
		{
			// The avatar's gender is the previewed one; copying it into Player.Data makes it the
			// saved choice before the server is told.
			Player.Data.isFemale = PlayerAvatarManager.Instance.PlayerAvatar.GetGender();

			sharedInventoryUI.menuCycler.CycleGenders();

			//send to server
			StartCoroutine(SetSkinAndGenderCo());
		}
	}

    private IEnumerator SetSkinAndGenderCo()
	{
		// Started only after Player.Data has changed; the coroutine just waits for the reply and
		// does nothing with it.
		NWSetGenderAndSkin setSkinAndGenderColorObj = new NWSetGenderAndSkin();
		setSkinAndGenderColorObj.Send();

		while(!setSkinAndGenderColorObj.replyReceived)
		{
			yield return Globals.waitForEndOfFrame;
		}
	}
	
	public override void RefreshCycler()
	{
		base.RefreshCycler();
		// Selections are cleared because the rebuilt list may no longer hold them; only the
		// avatar-part and boost lists are re-cycled here.
		lastSelectedItem = null;
		lastSelectedSkinColor = null;
		
		if(inventoryFilter == InventoryFilter.AvatarParts)
		{
			sharedInventoryUI.menuCycler.CycleInventoryAvatarParts(avatarPartFilter);
		}
		
		else if(inventoryFilter == InventoryFilter.Boosts)
		{
			sharedInventoryUI.menuCycler.CycleInventoryBoosts(boostFilter);
		}
		
		// The slot label shows the claimed part count against Player.Data.inventorySlots.
		SetSlotLabel(InventoryManager.AvatarParts.GetClaimedItemCount(), Player.Data.inventorySlots);
	}
	
	private void ShowGiftButton()
	{
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, true);
		// Only the middle label carries the gift caption.
		sharedInventoryUI.bigButtonLblTop.enabled = false;
		sharedInventoryUI.bigButtonLblMid.enabled = true;
		sharedInventoryUI.bigButtonLblBottom.enabled = false;
		sharedInventoryUI.bigButtonLblMid.text = ":img_gift: " + Localization.instance.Localize("ID_GIFT");
	}
	
	private void SendPlayerGift(NWAvatarPartsData giftToSend)
	{
		if (!giftLock)
		{
			giftLock = true;
			StartCoroutine(SendPlayerGiftCo(giftToSend));
		}
	}
	
	private IEnumerator SendPlayerGiftCo(NWAvatarPartsData giftToSend)
	{
		// The gift goes to Globals.cachedPlayer; the part's reference name and that player's name
		// fill in the confirmation text.
		NWRefAvatarPartData partRef = InventoryManager.Inventory.avatarPartsRef[giftToSend.refID];
		
		string giftConfirmMessage = string.Format(Localization.instance.Localize("ID_GIFT_CONFIRM"), Localization.instance.Localize(partRef.name), Globals.cachedPlayer.playerData.name);
		
		// Gifting an equipped part adds a notice to the message, and on acceptance the part is
		// unequipped and the avatar preview reset before sending.
		if(Player.Data.equippedAvatarItems.Contains(giftToSend._id))
		{
			giftConfirmMessage += "\n" + Localization.instance.Localize("ID_EVOLVE_UNEQUIP_NOTICE");
		}
		
		PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, Localization.instance.Localize("ID_GIFT"), giftConfirmMessage);
		
		while(!PopupManager.DecisionMade())
		{
			yield return Globals.waitForEndOfFrame;
		}
		
		if(PopupManager.GetDecision())
		{
			if(Player.Data.equippedAvatarItems.Contains(giftToSend._id))
			{
				UnEquipAvatarPart(giftToSend);
				RevertPlayerAvatar();
			}
			
			//Achievement Homie Goodie - Send Gift to Opposite Dojo Request
			if( Player.Data.dojoRank >= NWDojoData.DojoRank.INITIATE && Player.Data.dojoID == Globals.cachedPlayer.playerData.dojoID && 
				Globals.cachedPlayer.playerData.dojoRank >= NWDojoData.DojoRank.INITIATE )
				AchievementManager.Instance.OnAchievementAction(AchievementType.DojoMembersGifted,1);
			
			//Achievement Gift to Friend - Send Gift to Friend
			if(FriendManager.Instance.IsFriend(Globals.cachedPlayer.playerData._id))
				AchievementManager.Instance.OnAchievementAction(AchievementType.FriendsGifted,1);
			
			// The dojo achievement counts only when both players are at least INITIATE and share a
			// dojoID, and the friend achievement only when the recipient is a friend. The gift
			// itself travels as a wall message carrying the part's id.
			NWSendWallMessage sendObj = MessageManager.Instance.SendWallMessage(Globals.cachedPlayer.playerData._id, giftToSend._id, "ID_SEND_GIFT");
			
			while(!sendObj.replyReceived)
			{
				yield return Globals.waitForEndOfFrame;
			}
			
			// Unlocked only after the reply, so gift presses are ignored while the message is
			// pending; the list is then refreshed.
			giftLock = false;
			RefreshCycler();
		}
		else
		{
			giftLock = false;
		}
	}
}
