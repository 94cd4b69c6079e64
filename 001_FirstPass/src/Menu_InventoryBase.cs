/*
 * Drives the shared inventory screen: three main tabs (avatar parts, boosts, customize), each with
 * its own sub-filter tabs, over an item cycler and a live avatar preview. Button and filter events
 * arrive through ReceiveEvent and are routed by the current inventoryFilter and customizeFilter
 * values, so the main-tab handler must set inventoryFilter before it calls OnSubFilterSelected.
 * Picking a part only previews it on the player avatar; equipping sends an NWSetAvatarPart request
 * and writes the saved equipment list, and RevertPlayerAvatar rebuilds the avatar from that list.
 * The widgets live in one static SharedInventoryUI, and the static isActive and
 * reenableStageMirror flags gate the stage mirror and input while avatar pieces load.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NinjaWarriorClassLib;
using MongoDB.Bson;
using Ixnonex.NinjaWarrior;

public class Menu_InventoryBase : Menu_Base
{
	/// <summary>
	/// Returned by IsFinishedDrawing.
	/// </summary>
	protected bool		isFinishedDrawing;
	public enum InventoryFilter
	{
		AvatarParts,
		Boosts,
		Customize,
		Total
	}
	/// <summary>
	/// Which main tab is current; ReceiveEvent and OnSubFilterSelected branch on it.
	/// </summary>
	protected InventoryFilter	inventoryFilter;
	protected NWEquipmentSlot	avatarPartFilter;
	/// <summary>
	/// BoostType.Total is used here to mean that all boost types are shown.
	/// </summary>
	protected BoostType			boostFilter;
		
	public enum CustomizeFilter
	{
		Hair,
		Skin,
		Face,
		Gender,
		Total		
	}
	protected CustomizeFilter	customizeFilter;
	
	/// <summary>
	/// Part currently previewed on the avatar outside set mode; it is set to null after a revert,
	/// and its slot decides whether a later pick needs a full revert.
	/// </summary>
	protected NWRefAvatarPartData					lastSelectAvatarRef;
	/// <summary>
	/// Set currently previewed; compared by reference in OnAvatarPartSelected, so a different list
	/// with the same parts counts as a new selection.
	/// </summary>
	protected List<NWRefAvatarPartData>            lastSelectAvatarSet;
	/// <summary>
	/// True while EnableStageMirror(false) is in effect; ReceiveEvent ignores every event until
	/// EnableStageMirror(true) clears it.
	/// </summary>
	public static bool								reenableStageMirror = false;
	
	
	/// <summary>
	/// Static, so every menu deriving from this class works on the same widget set.
	/// </summary>
	protected static SharedInventoryUI sharedInventoryUI = null;
	
	protected NWInvItemBase lastSelectedItem;
	/// <summary>
	/// Set on every button click, before the component check, so it becomes null if the clicked
	/// object has no ItemMenuBox.
	/// </summary>
	protected ItemMenuBox	lastSelectedBox;
	
	
	/// <summary>
	/// Builds the shared UI the first time, and again when avatarBackdrop is null; with Unity's
	/// overloaded == that includes a destroyed backdrop. The menu then starts hidden.
	/// </summary>
	public override void Initialize()
	{
		if(sharedInventoryUI == null || sharedInventoryUI.avatarBackdrop == null)
		{
			sharedInventoryUI = new SharedInventoryUI(this.gameObject);
		}
		
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	/// <summary>
	/// Re-enables the three main tabs and hides the ninja point, stage info and loading widgets.
	/// isActive is set here so that EnableStageMirror may drive the mirror.
	/// </summary>
	public override void Enter(string opParams)
	{
		isShowing = true;
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		
		sharedInventoryUI.avatarMainTab.DisableButton(false);
        sharedInventoryUI.boostMainTab.DisableButton(false);
        sharedInventoryUI.customizeMainTab.DisableButton(false);
		
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.ninjaPointParent, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.stageInfoParent, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.loadingIcon, false);
		
		isActive = true;
		TopBar.instance.ShowBanner(false);
	}
	
	/// <summary>
	/// The cycler is only updated while the menu is showing.
	/// </summary>
	public override void Update()
	{
		if(isShowing)
		{
			sharedInventoryUI.menuCycler.UpdateCycler();
		}
	}
	
	/// <summary>
	/// Clears the static isActive first so that a later EnableStageMirror call no longer touches
	/// the mirror. RevertAvatarMenu runs before the menu hides, so an unequipped preview does not
	/// stay on the avatar.
	/// </summary>
	public override void Exit()
	{
		isActive = false;
		isShowing = false;
		MainMenu.avatarStage.ShowStageMirror(false);
		sharedInventoryUI.menuCycler.ResetCycler();
		sharedInventoryUI.evolveItemBox.Purge();
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveItemBox.gameObject, false);
		RevertAvatarMenu();
		UIUtils.SetUIWidgetRecursively(this.gameObject, false);
	}
	
	/// <summary>
	/// Events are dropped while an avatar piece is loading (reenableStageMirror true). A FilterSet
	/// event whose message contains "main" is a main tab; any other FilterSet is a sub-filter.
	/// </summary>
	public override void ReceiveEvent(Menu_Base.MenuEventParam param)
	{
		if(reenableStageMirror)
			return;
		
		if(param.eventType == Menu_Base.MenuEvents.FilterSet)
		{
			if(param.eventMessage.Contains("main"))
			{
				OnMainFilterSelected(param.sender.gameObject);
			}
			else
			{
				OnSubFilterSelected(param.sender.gameObject);
			}
		}
		else if(param.eventType == Menu_Base.MenuEvents.ButtonClicked)
		{
			ItemMenuBox box = lastSelectedBox = param.sender.gameObject.GetComponent<ItemMenuBox>();
			if(box == null)
				return;
			
			// The cycler is told about the box before the category handler runs, for every
			// category.
			sharedInventoryUI.menuCycler.OnItemBoxSelected(box);
			
			if(inventoryFilter == InventoryFilter.AvatarParts)
			{
				OnAvatarPartSelected(box);
			}
			else if(inventoryFilter == InventoryFilter.Boosts)
			{
				OnBoostSelected(box);
			}
			else if(inventoryFilter == InventoryFilter.Customize && customizeFilter == CustomizeFilter.Skin)
			{
				OnAvatarSkinColorSelected(box);
			}
			else if(inventoryFilter == InventoryFilter.Customize && customizeFilter == CustomizeFilter.Gender)
			{
				OnAvatarGenderSelected(box);
			}
			else if(inventoryFilter == InventoryFilter.Customize && 
				(customizeFilter == CustomizeFilter.Hair || customizeFilter == CustomizeFilter.Face))
			{
				OnAvatarCustomPartSelected(box);
			}
		}
	}
	
	public void EnableDisableMainCategory(int index, bool enable)
	{
		
	}
	
	/// <summary>
	/// Compares the pressed object with the three main tab objects; an object that is none of them
	/// changes nothing. The On...MainFilterActivated call comes first, then exactly one tab is
	/// marked active.
	/// </summary>
	public virtual void OnMainFilterSelected(GameObject pressedFilter)
	{
		if(pressedFilter == sharedInventoryUI.avatarMainTab.gameObject)
		{
			OnAvatarMainFilterActivated();
			
			sharedInventoryUI.avatarMainTab.MakeActive(true);
			sharedInventoryUI.boostMainTab.MakeActive(false);
			sharedInventoryUI.customizeMainTab.MakeActive(false);
		}
		else if(pressedFilter == sharedInventoryUI.boostMainTab.gameObject)
		{
			OnBoostMainFilterActivated();
			
			sharedInventoryUI.avatarMainTab.MakeActive(false);
			sharedInventoryUI.boostMainTab.MakeActive(true);
			sharedInventoryUI.customizeMainTab.MakeActive(false);
		}
		else if(pressedFilter == sharedInventoryUI.customizeMainTab.gameObject)
		{
			OnCustomizeMainFilterActivated();
			
			sharedInventoryUI.avatarMainTab.MakeActive(false);
			sharedInventoryUI.boostMainTab.MakeActive(false);
			sharedInventoryUI.customizeMainTab.MakeActive(true);
		}
	}
	
	/// <summary>
	/// inventoryFilter must be set first, because the OnSubFilterSelected call at the end branches
	/// on it. The slot label shows claimed part count against inventory slots, for example 12 of 40
	/// reads 12/40.
	/// </summary>
	public virtual void OnAvatarMainFilterActivated()
	{
		inventoryFilter = InventoryFilter.AvatarParts;
		SetMenuHeader(Localization.instance.Localize("ID_AVATAR_PARTS"));
		SetSlotLabel(InventoryManager.AvatarParts.GetClaimedItemCount(), Ixnonex.NinjaWarrior.Globals.Player.Data.inventorySlots);
		
		ShowVanityCam();
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.avatarBackdrop, true);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.slotLabel.transform.parent.gameObject, true);
				
		// Hide menu buttons
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveTimer, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveArrow, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonL, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonR, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonW, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.enhanceXPBar, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveItemBox.gameObject, false);
		// The choose-boost circles are hidden in every main category handler.
		foreach(GameObject circle in sharedInventoryUI.chooseBoostCircles)
			UIUtils.SetUIWidgetRecursively(circle, false);
		
		// Opens the category on its first avatar filter.
		OnSubFilterSelected(sharedInventoryUI.avatarFilters[0]);
	}
	
	/// <summary>
	/// The vanity mirror is hidden for boosts, as are the avatar backdrop and the slot label.
	/// </summary>
	public virtual void OnBoostMainFilterActivated()
	{
		inventoryFilter = InventoryFilter.Boosts;
		SetMenuHeader(Localization.instance.Localize("ID_BOOSTS"));
		MainMenu.avatarStage.ShowStageMirror(false);
		
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveTimer, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveArrow, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonL, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonR, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonW, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.enhanceXPBar, false);
		
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.avatarBackdrop, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.slotLabel.transform.parent.gameObject, false);
		
		foreach(GameObject circle in sharedInventoryUI.chooseBoostCircles)
			UIUtils.SetUIWidgetRecursively(circle, false);
		
		OnSubFilterSelected(sharedInventoryUI.boostFilters[0]);
	}
	
	/// <summary>
	/// Shows the vanity mirror and backdrop like the avatar tab, but hides the slot label.
	/// </summary>
	public virtual void OnCustomizeMainFilterActivated()
	{
		inventoryFilter = InventoryFilter.Customize;
		SetMenuHeader(Localization.instance.Localize("ID_CUSTOMIZE"));
		
		ShowVanityCam();
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.avatarBackdrop, true);
		
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveTimer, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveArrow, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonL, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonR, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonW, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.enhanceXPBar, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveItemBox.gameObject, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.slotLabel.transform.parent.gameObject, false);
		foreach(GameObject circle in sharedInventoryUI.chooseBoostCircles)
			UIUtils.SetUIWidgetRecursively(circle, false);
		
		OnSubFilterSelected(sharedInventoryUI.customizeFilters[0]);
	}
	
	/// <summary>
	/// Clears buttons and the evolve box and redraws the stat graph, then shows only the current
	/// category's filter buttons. They are enabled recursively before On...FilterActivated runs,
	/// because that recursive enable also turns on each spr_tab_on child, and the activation method
	/// then switches off spr_tab_on on the unselected tabs.
	/// </summary>
	public void OnSubFilterSelected(GameObject pressedFilter)
	{
		HideButtons();
		sharedInventoryUI.evolveItemBox.Purge();
		sharedInventoryUI.barGraph.DrawPlayerStats();
		if(inventoryFilter == InventoryFilter.AvatarParts)
		{
			foreach(GameObject filterButtons in sharedInventoryUI.avatarFilters)
			{
				// Buttons whose name contains "set" are shown only when the current menu is
				// PartsBoostShop.
				if(MenuManager.Instance.GetCurrentMenuEnum() != MenusToDisplay.PartsBoostShop && filterButtons.name.Contains("set"))
					UIUtils.SetUIWidgetRecursively(filterButtons, false);
				else
					UIUtils.SetUIWidgetRecursively(filterButtons, true);
			}
			OnAvatarFilterActivated(pressedFilter);
			
			foreach(GameObject filterButtons in sharedInventoryUI.boostFilters)
				UIUtils.SetUIWidgetRecursively(filterButtons, false);
			foreach(GameObject filterButtons in sharedInventoryUI.customizeFilters)
				UIUtils.SetUIWidgetRecursively(filterButtons, false);
		}
		else if(inventoryFilter == InventoryFilter.Boosts)
		{
			foreach(GameObject filterButtons in sharedInventoryUI.boostFilters)
				UIUtils.SetUIWidgetRecursively(filterButtons, true);
			OnBoostFilterActivated(pressedFilter);
			
			foreach(GameObject filterButtons in sharedInventoryUI.avatarFilters)
				UIUtils.SetUIWidgetRecursively(filterButtons, false);
			foreach(GameObject filterButtons in sharedInventoryUI.customizeFilters)
				UIUtils.SetUIWidgetRecursively(filterButtons, false);
		}
		else if(inventoryFilter == InventoryFilter.Customize)
		{
			foreach(GameObject filterButtons in sharedInventoryUI.customizeFilters)
				UIUtils.SetUIWidgetRecursively(filterButtons, true);
			OnCustomizeFilterActivated(pressedFilter);
			
			foreach(GameObject filterButtons in sharedInventoryUI.avatarFilters)
				UIUtils.SetUIWidgetRecursively(filterButtons, false);
			foreach(GameObject filterButtons in sharedInventoryUI.boostFilters)
				UIUtils.SetUIWidgetRecursively(filterButtons, false);
		}
	}
	
	/// <summary>
	/// The filter key is the third underscore-separated part of the button name, so a name like
	/// a_b_hat gives name[2] = hat; a name with fewer than two underscores throws an index
	/// exception.
	/// </summary>
	public virtual void OnAvatarFilterActivated(GameObject pressedFilter)
	{
		string[] name = pressedFilter.name.Split('_');
		switch(name[2])
		{
			case "hat":
				avatarPartFilter = NWEquipmentSlot.SlotHat;
				SetMenuSubHeader(Localization.instance.Localize("ID_HAT"));
				break;
			
			case "shirt":
				avatarPartFilter = NWEquipmentSlot.SlotTorso;
				SetMenuSubHeader(Localization.instance.Localize("ID_SHIRT"));
				break;
			
			case "pants":
				avatarPartFilter = NWEquipmentSlot.SlotLegs;
				SetMenuSubHeader(Localization.instance.Localize("ID_PANTS"));
				break;
			
			case "shoes":
				avatarPartFilter = NWEquipmentSlot.SlotShoes;
				SetMenuSubHeader(Localization.instance.Localize("ID_SHOES"));
				break;
			
			case "accessories":
				avatarPartFilter = NWEquipmentSlot.SlotAccessory;
				SetMenuSubHeader(Localization.instance.Localize("ID_ACCESSORIES"));
				break;
			
			case "set":
				avatarPartFilter = NWEquipmentSlot.SlotSet;
				SetMenuSubHeader(Localization.instance.Localize("ID_SET"));
				break;
			
			case "all":
			// "all" and any unknown key fall back to SlotNone, which is used as show all.
			default:
				avatarPartFilter = NWEquipmentSlot.SlotNone;
				SetMenuSubHeader(Localization.instance.Localize("ID_SHOW_ALL"));
				break;
		}
				
		// Set buttons are hidden again outside PartsBoostShop, matching OnSubFilterSelected. On
		// the pressed button both tab sprites are enabled; on the others only spr_tab_off is.
		foreach(GameObject filterButton in sharedInventoryUI.avatarFilters)
		{
			if(MenuManager.Instance.GetCurrentMenuEnum() != MenusToDisplay.PartsBoostShop && filterButton.name.Contains("set"))
				UIUtils.SetUIWidgetRecursively(filterButton, false);
			else if(pressedFilter == filterButton)
			{
				UIUtils.SetUIWidgetRecursively(filterButton.transform.FindChild("spr_tab_on").gameObject, true);
				UIUtils.SetUIWidgetRecursively(filterButton.transform.FindChild("spr_tab_off").gameObject, true);
			}
			else
			{
				UIUtils.SetUIWidgetRecursively(filterButton.transform.FindChild("spr_tab_on").gameObject, false);
				UIUtils.SetUIWidgetRecursively(filterButton.transform.FindChild("spr_tab_off").gameObject, true);
			}
		}	
		// Changing the filter drops any preview and restores the equipped avatar.
		RevertAvatarMenu();
	}
	
	/// <summary>
	/// Same name parsing as the avatar filters; an unknown key falls back to BoostType.Total (show
	/// all).
	/// </summary>
	public virtual void OnBoostFilterActivated(GameObject pressedFilter)
	{
		string[] name = pressedFilter.name.Split('_');
		switch(name[2])
		{
			case "jmp":
				boostFilter = BoostType.Jump;
				SetMenuSubHeader(Localization.instance.Localize("ID_JUMP"));
				break;
			
			case "end":
				boostFilter = BoostType.Endurance;
				SetMenuSubHeader(Localization.instance.Localize("ID_ENDURANCE"));
				break;
			
			case "str":
				boostFilter = BoostType.Strength;
				SetMenuSubHeader(Localization.instance.Localize("ID_STRENGTH"));
				break;
			
			case "dex":
				boostFilter = BoostType.Dexterity;
				SetMenuSubHeader(Localization.instance.Localize("ID_DEXTERITY"));
				break;
			
			case "spd":
				boostFilter = BoostType.Speed;
				SetMenuSubHeader(Localization.instance.Localize("ID_SPEED"));
				break;
				
			case "all":
			default:
				boostFilter = BoostType.Total;
				SetMenuSubHeader(Localization.instance.Localize("ID_SHOW_ALL"));
				break;
		}
		
		foreach(GameObject filterButton in sharedInventoryUI.boostFilters)
		{
			if(pressedFilter == filterButton)
			{
				UIUtils.SetUIWidgetRecursively(filterButton.transform.FindChild("spr_tab_on").gameObject, true);
				UIUtils.SetUIWidgetRecursively(filterButton.transform.FindChild("spr_tab_off").gameObject, true);
			}
			else
			{
				UIUtils.SetUIWidgetRecursively(filterButton.transform.FindChild("spr_tab_on").gameObject, false);
				UIUtils.SetUIWidgetRecursively(filterButton.transform.FindChild("spr_tab_off").gameObject, true);
			}
		}	
		
		// The evolve box is reset to empty and the big button hidden, since no boost is selected
		// after a filter change.
		sharedInventoryUI.evolveItemBox.SetEmptyBox();
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, false);
	}
	
	/// <summary>
	/// Each key both sets customizeFilter and refills the cycler: skin colours, genders, or store
	/// parts for the head or hair slot. An unknown key is treated as hair.
	/// </summary>
	public virtual void OnCustomizeFilterActivated(GameObject pressedFilter)
	{
		string[] name = pressedFilter.name.Split('_');
		switch(name[2])
		{
			case "skin":
				customizeFilter = CustomizeFilter.Skin;
				SetMenuSubHeader(Localization.instance.Localize("ID_SKIN"));
				sharedInventoryUI.menuCycler.CycleSkinColors();
				break;
			
			case "face":
				customizeFilter = CustomizeFilter.Face;
				SetMenuSubHeader(Localization.instance.Localize("ID_FACE"));
				sharedInventoryUI.menuCycler.CycleStoreAvatarParts(NWEquipmentSlot.SlotHead);
				break;
				
			case "gender":
				customizeFilter = CustomizeFilter.Gender;
				SetMenuSubHeader(Localization.instance.Localize("ID_GENDER"));
				sharedInventoryUI.menuCycler.CycleGenders();
				break;
			
			case "hair":
			default:
				customizeFilter = CustomizeFilter.Hair;
				SetMenuSubHeader(Localization.instance.Localize("ID_HAIR"));
				sharedInventoryUI.menuCycler.CycleStoreAvatarParts(NWEquipmentSlot.SlotHair);
				break;
		}
		
		foreach(GameObject filterButton in sharedInventoryUI.customizeFilters)
		{
			if(pressedFilter == filterButton)
			{
				UIUtils.SetUIWidgetRecursively(filterButton.transform.FindChild("spr_tab_on").gameObject, true);
				UIUtils.SetUIWidgetRecursively(filterButton.transform.FindChild("spr_tab_off").gameObject, true);
			}
			else
			{
				UIUtils.SetUIWidgetRecursively(filterButton.transform.FindChild("spr_tab_on").gameObject, false);
				UIUtils.SetUIWidgetRecursively(filterButton.transform.FindChild("spr_tab_off").gameObject, true);
			}
		}
		RevertAvatarMenu();
	}
	
	/// <summary>
	/// Shows the avatar mirror at size 4.75, placed between the top-left and bottom-right backdrop
	/// markers.
	/// </summary>
	public void ShowVanityCam()
	{
		MainMenu.avatarStage.ShowStageMirror(true);
		MainMenu.avatarStage.SetStageMirrorSize(4.75f);
		MainMenu.avatarStage.SetStageMirrorPos(sharedInventoryUI.topLeftBackdrop, sharedInventoryUI.bottomRightBackdrop);
	}
	
	/// <summary>
	/// Does nothing if the clicked item matches the current preview: the set list by reference in
	/// set mode, the single part reference otherwise. A previous set, or any click in set mode,
	/// first restores the equipped avatar and forgets the old set.
	/// </summary>
	public virtual void OnAvatarPartSelected(ItemMenuBox selectedItem)
	{
		if( (avatarPartFilter == NWEquipmentSlot.SlotSet && lastSelectAvatarSet != selectedItem.GetSelectedAvatarRefSet()) || 
			(avatarPartFilter != NWEquipmentSlot.SlotSet && lastSelectAvatarRef != selectedItem.GetSelectedAvatarRef()))
		{
			if(lastSelectAvatarSet != null || avatarPartFilter == NWEquipmentSlot.SlotSet)
			{
				RevertPlayerAvatar();
				lastSelectAvatarSet = null;
			}
			if(avatarPartFilter == NWEquipmentSlot.SlotSet)
			{
				List<NWRefAvatarPartData> currentSetSelection = selectedItem.GetSelectedAvatarRefSet();
				for(int i=0; i<currentSetSelection.Count; ++i)
				{
					if(currentSetSelection[i] != null)
					{
						bool refreshBone = false;
						// The bone refresh is requested only on the last entry, and the mirror is
						// hidden there while pieces load; if the last entry is null, neither
						// happens.
						if(i == currentSetSelection.Count-1)
						{
							refreshBone = true;
							EnableStageMirror(false);
						}
						// The asset name depends on the player's saved gender.
						if(Ixnonex.NinjaWarrior.Globals.Player.Data.isFemale)
						{
							PlayerAvatarManager.Instance.PlayerAvatar.SetSlotPiece(currentSetSelection[i].slot, currentSetSelection[i].assetNameFemale, refreshBone);
						}
						else
						{
							PlayerAvatarManager.Instance.PlayerAvatar.SetSlotPiece(currentSetSelection[i].slot, currentSetSelection[i].assetName, refreshBone);
						}
					}
				}
				lastSelectAvatarSet = currentSetSelection;
			}
			else
			{
				NWRefAvatarPartData currentSelection = selectedItem.GetSelectedAvatarRef();
				if(currentSelection != null)
				{
					// A different _id means a new part. The old preview's skin colour is reset,
					// and if the new part is in another slot, the avatar is rebuilt so the old
					// slot shows its equipped piece again; within one slot the new piece simply
					// replaces the old one.
					if(lastSelectAvatarRef == null || lastSelectAvatarRef._id != currentSelection._id)
					{
						if(lastSelectAvatarRef != null)
						{
							AvatarPieceData lastSelectedPieceData = PlayerAvatarManager.Instance.PlayerAvatar.GetSlotPieceData(lastSelectAvatarRef.slot);
							PlayerAvatarManager.Instance.PlayerAvatar.ResetSkinColorOnPart(lastSelectedPieceData);
							if(lastSelectAvatarRef.slot != currentSelection.slot)
							{
								RevertPlayerAvatar();
							}
						}
						
						// The mirror is hidden, and input is blocked through reenableStageMirror,
						// until loading re-enables it.
						EnableStageMirror(false);
						if(Ixnonex.NinjaWarrior.Globals.Player.Data.isFemale)
						{
							PlayerAvatarManager.Instance.PlayerAvatar.SetSlotPiece(selectedItem.GetSelectedAvatarRef().slot, selectedItem.GetSelectedAvatarRef().assetNameFemale);
						}
						else
						{
							PlayerAvatarManager.Instance.PlayerAvatar.SetSlotPiece(selectedItem.GetSelectedAvatarRef().slot, selectedItem.GetSelectedAvatarRef().assetName);
						}
						
						lastSelectAvatarRef = currentSelection;
					}
				}
			}
		}
	}
	
	public virtual void OnAvatarSkinColorSelected(ItemMenuBox selectedItem)
	{
	}
	
	/// <summary>
	/// The gender is only changed, with the mirror hidden, when the pick differs from the avatar's
	/// current gender; the equip button is shown either way.
	/// </summary>
	public void OnAvatarGenderSelected(ItemMenuBox selectedItem)
	{
		if(PlayerAvatarManager.Instance.PlayerAvatar.GetGender() != selectedItem.IsFemale())
		{
			EnableStageMirror(false);
			MainMenu.avatarHelper.SetPlayerGender(selectedItem.IsFemale());
		}
		ShowBigEquipButton();
	}
	
	public void OnAvatarCustomPartSelected(ItemMenuBox selectedItem)
	{
		NWRefAvatarPartData currentSelection = selectedItem.GetSelectedAvatarRef();
		
		// Moving to another slot, such as from hair to face, first restores the equipped avatar so
		// the old slot's preview goes away.
		if(lastSelectAvatarRef != null && lastSelectAvatarRef.slot != currentSelection.slot)
		{
			RevertPlayerAvatar();
		}
		if(Ixnonex.NinjaWarrior.Globals.Player.Data.isFemale)
		{
			PlayerAvatarManager.Instance.PlayerAvatar.SetSlotPiece(selectedItem.GetSelectedAvatarRef().slot, selectedItem.GetSelectedAvatarRef().assetNameFemale);
		}
		else
		{
			PlayerAvatarManager.Instance.PlayerAvatar.SetSlotPiece(selectedItem.GetSelectedAvatarRef().slot, selectedItem.GetSelectedAvatarRef().assetName);
		}
		
		lastSelectAvatarRef = currentSelection;
			
		ShowBigEquipButton();
	}
	
	/// <summary>
	/// Works only for parts whose refID is in avatarPartsRef; anything else is ignored. The order
	/// is: reset skin colour on the slot's current piece, notify the cycler, then send the request
	/// built with the id equipped before the change.
	/// </summary>
	public virtual void EquipAvatarPart(NWAvatarPartsData partToEquip)
	{
		if(InventoryManager.Inventory.avatarPartsRef.ContainsKey(partToEquip.refID))
		{
			NWRefAvatarPartData currentAvatarPartRef = InventoryManager.Inventory.avatarPartsRef[partToEquip.refID];
			
			// reset skin color on equipped item
			AvatarPieceData prevPartOnAvatar = PlayerAvatarManager.Instance.PlayerAvatar.GetSlotPieceData(currentAvatarPartRef.slot);
			PlayerAvatarManager.Instance.PlayerAvatar.ResetSkinColorOnPart(prevPartOnAvatar);
	
			sharedInventoryUI.menuCycler.OnAvatarPartEquipped(Ixnonex.NinjaWarrior.Globals.Player.Data.equippedAvatarItems[(int)lastSelectAvatarRef.slot], partToEquip);		
				
			NWSetAvatarPart setAvatarPart = new NWSetAvatarPart(currentAvatarPartRef.slot, Ixnonex.NinjaWarrior.Globals.Player.Data.equippedAvatarItems[(int)currentAvatarPartRef.slot]);
			// OnUnauthorizedEquip receives a slot and an original part id and writes that id back
			// into the equipment list.
			setAvatarPart.OnUnauthorizedRequest += new NWSetAvatarPart.UnauthorizedRequest(OnUnauthorizedEquip);
			setAvatarPart.Send(Ixnonex.NinjaWarrior.Globals.Player.Data.sessionID, partToEquip._id, currentAvatarPartRef.slot);
			// The local equipment list is updated right after the send, not when a response
			// arrives, so the rebuild below already shows the new part.
			Ixnonex.NinjaWarrior.Globals.Player.Data.equippedAvatarItems[(int)currentAvatarPartRef.slot] = partToEquip._id;
			
			RevertPlayerAvatar();
			
			sharedInventoryUI.barGraph.DrawPlayerStats();
		}
	}
	
	/// <summary>
	/// Sends the request and updates the slot at once, then sets only that slot from equipment
	/// instead of rebuilding the whole avatar; no unauthorized handler is registered here.
	/// </summary>
	public virtual void EquipVanityAvatarPart(NWRefAvatarPartData partToEquip)
	{
		NWSetAvatarPart setAvatarPart = new NWSetAvatarPart(partToEquip.slot, Ixnonex.NinjaWarrior.Globals.Player.Data.equippedAvatarItems[(int)partToEquip.slot]);
		setAvatarPart.Send(Ixnonex.NinjaWarrior.Globals.Player.Data.sessionID, partToEquip._id, partToEquip.slot);
		Ixnonex.NinjaWarrior.Globals.Player.Data.equippedAvatarItems[(int)partToEquip.slot] = partToEquip._id;
		PlayerAvatarManager.Instance.PlayerAvatar.SetSlotPieceFromEquip(partToEquip.slot);
		
		sharedInventoryUI.menuCycler.OnVanityPartEquipped(partToEquip);	
	}
					
	/// <summary>
	/// Restores the given part id for the slot and rebuilds the avatar from the restored list.
	/// </summary>
	public virtual void OnUnauthorizedEquip(NWEquipmentSlot slot, ObjectId originalEquippedPart)
	{
		Ixnonex.NinjaWarrior.Globals.Player.Data.equippedAvatarItems[(int)slot] = originalEquippedPart;
		RevertPlayerAvatar();
	}

	/// <summary>
	/// Mirrors EquipAvatarPart, but sends ObjectId.Empty and stores it, which leaves the slot with
	/// no equipped part.
	/// </summary>
	public virtual void UnEquipAvatarPart(NWAvatarPartsData partToUnequip)
	{
		if(InventoryManager.Inventory.avatarPartsRef.ContainsKey(partToUnequip.refID))
		{
			NWRefAvatarPartData currentAvatarPartRef = InventoryManager.Inventory.avatarPartsRef[partToUnequip.refID];
			
			// reset skin color on equipped item
			AvatarPieceData prevPartOnAvatar = PlayerAvatarManager.Instance.PlayerAvatar.GetSlotPieceData(currentAvatarPartRef.slot);
			PlayerAvatarManager.Instance.PlayerAvatar.ResetSkinColorOnPart(prevPartOnAvatar);
	
			sharedInventoryUI.menuCycler.OnAvatarPartUnequipped(partToUnequip);
						
			NWSetAvatarPart setAvatarPart = new NWSetAvatarPart(currentAvatarPartRef.slot, Ixnonex.NinjaWarrior.Globals.Player.Data.equippedAvatarItems[(int)currentAvatarPartRef.slot]);
			setAvatarPart.OnUnauthorizedRequest += new NWSetAvatarPart.UnauthorizedRequest(OnUnauthorizedEquip);
			setAvatarPart.Send(Ixnonex.NinjaWarrior.Globals.Player.Data.sessionID, ObjectId.Empty, currentAvatarPartRef.slot);
			Ixnonex.NinjaWarrior.Globals.Player.Data.equippedAvatarItems[(int)currentAvatarPartRef.slot] = ObjectId.Empty;
	
			RevertPlayerAvatar();
			
			sharedInventoryUI.barGraph.DrawPlayerStats();
		}
	}

	/// <summary>
	/// Reverts only when a preview exists. Only lastSelectAvatarRef is cleared here;
	/// lastSelectAvatarSet is cleared in OnAvatarPartSelected.
	/// </summary>
	public virtual void RevertAvatarMenu()
	{
		if(lastSelectAvatarRef != null || lastSelectAvatarSet != null)
		{
			RevertPlayerAvatar();
			lastSelectAvatarRef = null;
		}
	}
	
	/// <summary>
	/// Resets skin colour on the previewed part while lastSelectAvatarRef still names it.
	/// StopSetSlotPieceCo and StopSetConfigCo are called before both the player and ghost avatars
	/// are set from equippedAvatarItems.
	/// </summary>
	public virtual void RevertPlayerAvatar()
	{
		if(lastSelectAvatarRef != null)
		{
			AvatarPieceData lastSelectedPieceData = PlayerAvatarManager.Instance.PlayerAvatar.GetSlotPieceData(lastSelectAvatarRef.slot);
			PlayerAvatarManager.Instance.PlayerAvatar.ResetSkinColorOnPart(lastSelectedPieceData);
		}
		MainMenu.avatarHelper.StopSetSlotPieceCo();
		MainMenu.avatarHelper.StopSetConfigCo();
		PlayerAvatarManager.Instance.PlayerAvatar.SetConfigFromEquip(Ixnonex.NinjaWarrior.Globals.Player.Data.equippedAvatarItems);
		PlayerAvatarManager.Instance.GhostAvatar.SetConfigFromEquip(Ixnonex.NinjaWarrior.Globals.Player.Data.equippedAvatarItems);
	}
	
	/// <summary>
	/// Resets the skin colour, forces a texture update, then applies the player's saved skinColor.
	/// </summary>
	public void RevertPlayerAvatarSkin()
	{
		PlayerAvatarManager.Instance.PlayerAvatar.ResetSkinColor();
		MainMenu.avatarHelper.ForeUpdateTextures(PlayerAvatarManager.Instance.PlayerAvatar);
		PlayerAvatarManager.Instance.PlayerAvatar.SetSkinColorOnly(InventoryManager.AvatarParts.GetAvatarColor(Ixnonex.NinjaWarrior.Globals.Player.Data.skinColor));
	}
	
	/// <summary>
	/// Shows the evolve box and refills it with the selected boost, purging the previous contents
	/// first.
	/// </summary>
	public virtual void OnBoostSelected(ItemMenuBox selectedItem)
	{
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveItemBox.gameObject, true);
		
		sharedInventoryUI.evolveItemBox.Purge();
		sharedInventoryUI.evolveItemBox.FillItemBox(selectedItem.GetSelectedBoostRef());
	}
	
	/// <summary>
	/// Forgets the selected box and previewed part, hides the buttons, restores the equipped avatar
	/// and redraws the stats.
	/// </summary>
	public virtual void RefreshCycler()
	{
		lastSelectedBox = null;
		lastSelectAvatarRef = null;
		
		HideButtons();
		RevertPlayerAvatar();
		sharedInventoryUI.barGraph.DrawPlayerStats();
	}
	
	public virtual void SetMenuHeader(string header)
	{
		sharedInventoryUI.menuHeader.text = header;
	}
	
	public virtual void SetMenuSubHeader(string subheader)
	{
		sharedInventoryUI.menuSubHeader.text = subheader;
	}
	
	public virtual void SetSlotLabel(int current, int max)
	{
		sharedInventoryUI.slotLabel.text = current.ToString() + "/" + max.ToString();
	}
	
	public void HideButtons()
	{
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonL, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonR, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonW, false);
	}
	
	/// <summary>
	/// Shows only the big button, with the top and bottom labels off and the middle label set to
	/// the localized equip text.
	/// </summary>
	public void ShowBigEquipButton()
	{
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, true);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonL, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonR, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonW, false);
		sharedInventoryUI.bigButtonLblTop.enabled = false;
	 	sharedInventoryUI.bigButtonLblBottom.enabled = false;
		sharedInventoryUI.bigButtonLblMid.text = Localization.instance.Localize("ID_EQUIP");
	}
	
	/// <summary>
	/// True if any player avatar part has a lockTillDate later than the current server time.
	/// </summary>
	public static bool IsAnyItemEvolving()
	{
		foreach (NWAvatarPartsData item in InventoryManager.AvatarParts.playerAvatarParts)
		{	
			if(item.lockTillDate > Ixnonex.NinjaWarrior.Globals.ServerTime.Now())
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns the first part still locked by server time, or null if there is none.
	/// </summary>
	public static NWAvatarPartsData GetEvolvingItem()
	{
		foreach (NWAvatarPartsData item in InventoryManager.AvatarParts.playerAvatarParts)
		{
			if(item.lockTillDate > Ixnonex.NinjaWarrior.Globals.ServerTime.Now())
			{
				return item;
			}
		}
		return null;
	}
	
	public virtual GameObject GetParentUI()
	{
		return this.gameObject;
	}
	
	public bool IsFinishedDrawing()
	{
		return isFinishedDrawing;
	}
	
	/// <summary>
	/// Disables the three main tabs and every collider under mainMenuTabs. Avatar and boost filter
	/// labels (first child UILabel) turn grey and their colliders go off; customize filters only
	/// lose their colliders.
	/// </summary>
	public void DisableAllTabs()
	{
		sharedInventoryUI.avatarMainTab.DisableButton(true);
		sharedInventoryUI.boostMainTab.DisableButton(true);
		sharedInventoryUI.customizeMainTab.DisableButton(true);
		
		Collider[] colls = sharedInventoryUI.mainMenuTabs.GetComponentsInChildren<Collider>();
		foreach (Collider col in colls)
		{
			col.enabled = false;
		}
		
		// Avatar Filter tabs
		foreach(GameObject filterButton in sharedInventoryUI.avatarFilters)
		{
			filterButton.transform.GetChild(0).GetComponent<UILabel>().color = Color.grey;
			filterButton.collider.enabled = false;
		}
		
		// Boost Filter tabs
		foreach(GameObject filterButton in sharedInventoryUI.boostFilters)
		{
			filterButton.transform.GetChild(0).GetComponent<UILabel>().color = Color.grey;
			filterButton.collider.enabled = false;
		}
		
		// Customize Filter tabs
		foreach(GameObject filterButton in sharedInventoryUI.customizeFilters)
		{
			filterButton.collider.enabled = false;
		}
	}
	
	/// <summary>
	/// Avatar filters are greyed and made unclickable, while boost filters get white labels and
	/// working colliders.
	/// </summary>
	public void UnGreyBoostTabs()
	{
		foreach(GameObject filterButton in sharedInventoryUI.avatarFilters)
		{
			filterButton.transform.GetChild(0).GetComponent<UILabel>().color = Color.grey;
			filterButton.collider.enabled = false;
		}
		
		foreach(GameObject filterButton in sharedInventoryUI.boostFilters)
		{
			filterButton.transform.GetChild(0).GetComponent<UILabel>().color = Color.white;
			filterButton.collider.enabled = true;
		}
	}
	
	/// <summary>
	/// Disabling sets reenableStageMirror, which blocks ReceiveEvent, and shows the loading icon;
	/// enabling clears both. The mirror itself is only switched while a menu is active.
	/// </summary>
	public static void EnableStageMirror(bool enable)
	{
		reenableStageMirror = !enable;
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.loadingIcon, !enable);
		if(isActive)
		{
			MainMenu.avatarStage.ShowStageMirror(enable);
		}
	}
		
	/// <summary>
	/// Shared by all instances; set true in Enter and false in Exit.
	/// </summary>
	private static bool isActive = false;
	
	private static Dictionary<string, int> jp = new Dictionary<string, int>();
	private static Dictionary<string, int> jq = new Dictionary<string, int>();
	private static Dictionary<string, int> jr = new Dictionary<string, int>();
}
