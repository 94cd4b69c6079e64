/*
 * Drives the pre-run inventory screen where the player picks up to three boosts and equips avatar
 * parts before starting a level. Enter resets the selection and sets up the stage label, ghost
 * avatar and best time, then opens the boost tab. Button clicks arrive through ReceiveEvent and go
 * to equip toggling, boost removal or GoToGame. selectedBoosts and boostBottles are kept in step
 * by index, so bottle slot i holds the spinning bottle shown in circle i for selectedBoosts[i]. In
 * multiplayer, adding or removing a boost and equipping or unequipping a part reruns
 * CalculateNinjaPoints to refresh the labels for points won and lost. GoToGame either starts
 * loading at once or, when the screen was entered with retaliation parameters, runs a coroutine
 * that confirms shield loss and waits for the server first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Achievements;
using NinjaWarriorClassLib.Reply;
using Ixnonex;
using Ixnonex.NinjaWarrior;
using Ixnonex.Shared;
using MongoDB.Bson;

/// <summary>
/// Works on the shared widgets held in sharedInventoryUI and the filter state inherited from
/// Menu_InventoryBase; the selection lists and enterParameters are the only state it keeps for each
/// visit.
/// </summary>
public class Menu_ChooseBoostInventory : Menu_InventoryBase {
	// Scale of the boost bottle levitating above the circle
	private static readonly Vector3 BOOST_CIRCLE_BOTTLE_SIZE = new Vector3(13f, 13f, 13f);
	// Offset from the boost circle
	private static readonly Vector3 BOOST_CIRCLE_BOTTLE_POSITION = new Vector3(0f, 0f, -15f);
	
	// Assign the boost bottle to the boostCircles
	private GameObject[] boostBottles = new GameObject[3];
	// Boosts selected for the next challenge
	private List<NWBoostData> selectedBoosts = new List<NWBoostData>();
	// Parameters that will be passed to the next menu
	private string enterParameters = string.Empty;
	
	/// <summary>
	/// opParams is stored for GoToGame. A value that is neither empty nor "back" marks the visit as
	/// a retaliation, and it is then split on '|' into "battle", a board id and a message id.
	/// </summary>
	public override void Enter(string opParams) {
		// Held false until setup completes at the end of the method, so the flag reports whether
		// this screen has finished drawing.
		isFinishedDrawing = false;
		// clear selected boosts from previous challenge
		selectedBoosts.Clear();
		
		base.Enter(opParams);
		
		// Initialize the necessary UI
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.stageInfoParent, true);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.inventoryHeader, false);
		FillStageInfo(Globals.currentThemeIndex, Globals.currentLevel); // set the level name of text
		
		if (Globals.mode == Mode.Multiplayer) {
			// ninja points stuffs for multi
			CalculateNinjaPoints();
		}
		
		// Disable the customize tab and open the boost tab
		sharedInventoryUI.customizeMainTab.DisableButton(true);
		OnMainFilterSelected(sharedInventoryUI.boostMainTab.gameObject);
		
		// Draw the stats as if no avatar part was selected
		sharedInventoryUI.barGraph.DrawPlayerStats();
		
		// The mode switch must come before SetGhost, which picks the ghost's source from
		// Globals.mode; a visit flagged fromMultiplayer is therefore built from the opponent's
		// stage data as a Battle.
		if (opParams.Contains("fromMultiplayer")) {
			Globals.mode = Mode.Battle;
		}
		
		SetGhost();
		
		if(Globals.mode != Mode.Multiplayer) {
			// The stored personal time is divided as an integer by 10000 and then by 1000 as a
			// float; for example 123456789 becomes 12345 and then 12.345.
			Globals.stageBestTime = LeaderboardManager.Leaderboard.GetPersonalLevelTime(Globals.GetCurrentLevel().levelID) / 10000L / 1000f;
		}
		
		enterParameters = opParams;
		
		isFinishedDrawing = true;
		// Analytics event carrying the mode and a UTC timestamp; Exit sends the matching EXIT
		// event.
		Bark.Event(new string[] { "PLAYER", "CHOOSEBOOST", "ENTER" , Globals.mode.ToString(), System.DateTime.UtcNow.ToString() });
	}
	
	/// <summary>
	/// Events are ignored while the menu is hidden; the base class handles each event first, then
	/// this screen checks which shared button sent it.
	/// </summary>
	public override void ReceiveEvent(MenuEventParam param) {
		if (isShowing) {
			base.ReceiveEvent(param);
			
			if (param.eventType == MenuEvents.ButtonClicked) {
				// The small left button only means go to game on the avatar tab, where
				// ShowGoToEquipButtons has replaced the big button with the pair.
				if (param.sender.gameObject == sharedInventoryUI.bigButton || // Only go to game button is big
					(inventoryFilter == InventoryFilter.AvatarParts && param.sender.gameObject == sharedInventoryUI.smallButtonL)) 
				{
					GoToGame();
				}
				
				else if (param.sender.gameObject == sharedInventoryUI.smallButtonR) {
					// The right button toggles: it unequips lastSelectedItem when its id is
					// already in the player's equipped list and equips it otherwise; the cast
					// yields null if the last selection is not an avatar part.
					if (Globals.Player.Data.equippedAvatarItems.Contains(lastSelectedItem._id)) {
						UnEquipAvatarPart(lastSelectedItem as NWAvatarPartsData);
					} else {
						EquipAvatarPart(lastSelectedItem as NWAvatarPartsData);
					}
				}
				
				// Remove current selection
				else if (param.sender.name.Contains("btn_boost_") && selectedBoosts.Count > 0) {
					int selectedIndex = 0;
					// Boost circle buttons are named btn_boost_N, and the third
					// underscore-separated piece is the circle index, so btn_boost_2 removes slot
					// 2; a non-numeric piece leaves the index at 0.
					int.TryParse(param.sender.name.Split('_')[2], out selectedIndex);
					RemoveBoostSelection(selectedIndex);
				}
			}
		}
	}
	
	public override void Exit() {
		base.Exit();
		// Clearing here as well as in Enter means no boost choice or bottle object outlives the
		// screen.
		selectedBoosts.Clear();
		DestroyAllBottles();
		
		Bark.Event(new string[] { "PLAYER", "CHOOSEBOOST", "EXIT", Globals.mode.ToString(), System.DateTime.UtcNow.ToString() });
	}
	
	/// <summary>
	/// Builds the ghost runner's look from one of three sources chosen by mode: the already
	/// configured opponent avatar in multiplayer, the opponent's stage data in battle, or the
	/// player's own personal leaderboard entry for this level in single player and special
	/// competition. When no source applies, the defaults below are used: gender true, white skin
	/// and seven unset slots.
	/// </summary>
	private void SetGhost()
	{		
		// Load gender 
		bool gender = true;
		
		Color skinColor = Color.white;
		
		// Load avatar parts
		string[] avatarAssetNames = new string[7];
		
		if(Globals.mode == Mode.Multiplayer) {
			// Use the opponent avatar as it is already configured
			gender = PlayerAvatarManager.Instance.OpponentAvatar.GetGender();
			skinColor = PlayerAvatarManager.Instance.OpponentAvatar.GetSkinColor();
			avatarAssetNames = PlayerAvatarManager.Instance.OpponentAvatar.GetSlotPieces();
		}
		else if(Globals.mode == Mode.Battle) {
			// Each equipped part's position in the list is used as its avatar slot; a part whose
			// ref id is unknown gets an empty name instead.
			for(int x = 0; x < Globals.multiplayerOpponent.oppStageData.equippedParts.Count; x++) {
				if(InventoryManager.Inventory.avatarPartsRef.ContainsKey(Globals.multiplayerOpponent.oppStageData.equippedParts[x].partRefId)) {
					NWRefAvatarPartData part = InventoryManager.Inventory.avatarPartsRef[Globals.multiplayerOpponent.oppStageData.equippedParts[x].partRefId];
					
					if(Globals.multiplayerOpponent.oppStageData.isFemale)
						avatarAssetNames[x] = part.assetNameFemale;
					else
						avatarAssetNames[x] = part.assetName;
				}
				else {
					avatarAssetNames[x] = string.Empty;
				}
			}
			
			gender = Globals.multiplayerOpponent.oppStageData.isFemale;
			skinColor = InventoryManager.AvatarParts.GetAvatarColor(Globals.multiplayerOpponent.oppStageData.avatarSkinColor);
		}
		else if(Globals.mode == Mode.SinglePlayer || Globals.mode == Mode.SpecialCompetition) {
			// The personal leaderboard is keyed by the level id as a string, found from the
			// current theme and level indexes.
			string levelKey = Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels[Globals.currentLevel].levelID.ToString();
			if(LeaderboardManager.Leaderboard.personalLeaderBoard.ContainsKey(levelKey)) {
				NWLeaderboardDisplayData ghost = LeaderboardManager.Leaderboard.personalLeaderBoard[levelKey];
				
				for(int x = 0; x < ghost.leaderboardData.equippedParts.Count; x++) {
					// Unlike the battle branch, a slot whose part ref is unknown keeps its initial
					// value here.
					if(InventoryManager.Inventory.avatarPartsRef.ContainsKey(ghost.leaderboardData.equippedParts[x].partRefId)) {
						if(ghost.leaderboardData.isFemale)
							avatarAssetNames[x] = InventoryManager.Inventory.avatarPartsRef[ghost.leaderboardData.equippedParts[x].partRefId].assetNameFemale;
						else
							avatarAssetNames[x] = InventoryManager.Inventory.avatarPartsRef[ghost.leaderboardData.equippedParts[x].partRefId].assetName;
					}
				}
				
				gender = ghost.leaderboardData.isFemale;
				skinColor = InventoryManager.AvatarParts.GetAvatarColor(ghost.leaderboardData.avatarSkinColor);
			}
		}		
		
		// Set the avatar ghost to the same configuration with the player
		PlayerAvatarManager.Instance.GhostAvatar.SetGender(gender);
		PlayerAvatarManager.Instance.GhostAvatar.ResetSkinColor();
		PlayerAvatarManager.Instance.GhostAvatar.SetSkinColorOnly(skinColor);
		PlayerAvatarManager.Instance.GhostAvatar.SetConfiguration(avatarAssetNames);
	}
	
	/// <summary>
	/// Switching to the avatar tab drops every chosen boost and its bottles, so a run started from
	/// there carries no boosts chosen before the switch.
	/// </summary>
	public override void OnAvatarMainFilterActivated() {
		base.OnAvatarMainFilterActivated();
		// Clear all boost selection
		selectedBoosts.Clear();
		
		// and Destroy all ui bottle to avoid confusion
		DestroyAllBottles();
		ShowBigGoToGameButton();
	}
	
	/// <summary>
	/// Returning to the boost tab also starts from an empty selection, with every circle reset to a
	/// socket.
	/// </summary>
	public override void OnBoostMainFilterActivated() {
		base.OnBoostMainFilterActivated();
		// Clear all boost selection
		selectedBoosts.Clear();
		// Initialize boost circle sprites and bottles
		ShowBoostCircles();
		ShowBigGoToGameButton();
	}
	
	public override void OnAvatarFilterActivated(GameObject pressedFilter) {
		base.OnAvatarFilterActivated(pressedFilter);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.inventoryHeader, false);
		ShowBigGoToGameButton();
		
		// Set selected item to the equip panel
		sharedInventoryUI.menuCycler.CycleInventoryAvatarParts(avatarPartFilter);
	}
	
	/// <summary>
	/// After the cycler is rebuilt for the new filter, the shown count of each selected boost is
	/// reduced again by how many times it sits in the circles, and the bar graph is redrawn with
	/// the selection.
	/// </summary>
	public override void OnBoostFilterActivated(GameObject pressedFilter) {
		base.OnBoostFilterActivated(pressedFilter);
		ShowBigGoToGameButton();
		sharedInventoryUI.menuCycler.CycleInventoryBoosts(boostFilter);
		
		// Re-update the boost count if a boost was already selected
		if (selectedBoosts.Count > 0) {
			ShowBarGraphStats();
			foreach(NWBoostData boostSelected in selectedBoosts) {
				sharedInventoryUI.menuCycler.UpdateBoostCount(boostSelected, boostSelected.levelOrCount - GetSelectedBoostCount(boostSelected));
			}
		}
	}
	
	/// <summary>
	/// Records the part for the right-hand equip button and previews stats: an equipped part is
	/// shown as if removed, an unequipped one as if added at its current level.
	/// </summary>
	public override void OnAvatarPartSelected(ItemMenuBox selectedItem) {
		base.OnAvatarPartSelected(selectedItem);
		lastSelectedItem = selectedItem.GetSelectedAvatarPart();
		
		// Check if the selected avatar is already on the player data
		if (selectedItem.IsItemEquipped() == true) {
			// Draw bar graph w/o the selected avatar part
			sharedInventoryUI.barGraph.DrawPlayerStatsWithoutAvatarPart(selectedItem.GetSelectedAvatarPart());
		} else {
			sharedInventoryUI.barGraph.DrawPlayerStatsWithAvatarPart(selectedItem.GetSelectedAvatarRef()._id, 
				selectedItem.GetSelectedAvatarPart().levelOrCount);
		}
		
		ShowGoToEquipButtons(selectedItem.IsItemEquipped());
	}
	
	public override void OnBoostSelected(ItemMenuBox selectedItem) {
		base.OnBoostSelected(selectedItem);
		NWBoostData selectedBoost = selectedItem.GetSelectedBoost();
		
		// Dis-allow multiple boost items of the same type in one run
		bool hasSameBoostType = false;
		// Boosts are matched by refID, so two owned items of the same boost type count as the
		// same.
		foreach(NWBoostData proposedBoost in selectedBoosts) {
			if (proposedBoost.refID == selectedBoost.refID) {
				hasSameBoostType = true;
				break;
			}
		}
		
		// Limit 3 boost selected before run and selected count of this boost doesn't exceed its count amount
		if (selectedBoosts.Count < 3 && GetSelectedBoostCount(selectedBoost) < selectedBoost.levelOrCount  && !hasSameBoostType) {
			// A boost is added only when fewer than three are chosen, the chosen copies of this
			// item stay below its levelOrCount, and no boost with the same ref is chosen;
			// otherwise the click does nothing.
			AddBoostToSelection(selectedBoost);
		}
	}
	
	/// <summary>
	/// Hides both small buttons and shows the big one with only its middle label, which reads go to
	/// game.
	/// </summary>
	private void ShowBigGoToGameButton() {
		// Show the big go to game button
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonL, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonR,false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, true);
		
		sharedInventoryUI.bigButtonLblTop.enabled = false;
		sharedInventoryUI.bigButtonLblBottom.enabled = false;
		sharedInventoryUI.bigButtonLblMid.text = Localization.instance.Localize("ID_GO_TO_GAME");
	}
	
	/// <summary>
	/// Exactly one of the three red sprite variants on the right button is enabled: the unequip one
	/// when the part is equipped, the plain one otherwise, while the disabled one stays off in both
	/// cases.
	/// </summary>
	private void ShowGoToEquipButtons(bool isEquipped) {
		// Show the small go to game and equip buttons
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, false);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonL, true);
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.smallButtonR, true);
		
		sharedInventoryUI.smallButtonLLabel.text = Localization.instance.Localize("ID_GO_TO_GAME");
		if (isEquipped) {
			sharedInventoryUI.smallButtonRLabel.text = Localization.instance.Localize("ID_UNEQUIP");
			
			sharedInventoryUI.smallButtonR.transform.FindChild("spr_red").GetComponent<UISlicedSprite>().enabled = false;
			sharedInventoryUI.smallButtonR.transform.FindChild("spr_red_unequip").GetComponent<UISlicedSprite>().enabled = true;
			sharedInventoryUI.smallButtonR.transform.FindChild("spr_red_disabled").GetComponent<UISlicedSprite>().enabled = false;
		} else {
			sharedInventoryUI.smallButtonRLabel.text = Localization.instance.Localize("ID_EQUIP");
			
			sharedInventoryUI.smallButtonR.transform.FindChild("spr_red").GetComponent<UISlicedSprite>().enabled = true;
			sharedInventoryUI.smallButtonR.transform.FindChild("spr_red_unequip").GetComponent<UISlicedSprite>().enabled = false;
			sharedInventoryUI.smallButtonR.transform.FindChild("spr_red_disabled").GetComponent<UISlicedSprite>().enabled = false;
		}
	}
	
	#region Avatar Part Operations
    
	/// <summary>
	/// The right button is flipped to its unequip state right after the base call so the label
	/// matches the new equipment.
	/// </summary>
	public override void EquipAvatarPart(NWAvatarPartsData partToEquip) {
		base.EquipAvatarPart(partToEquip);
		
		ShowGoToEquipButtons(true);
		
		// ninja points stuffs for multi
		if (Globals.mode == Mode.Multiplayer) {
			CalculateNinjaPoints();
		}
	}
	
	/// <summary>
	/// Mirrors EquipAvatarPart, switching the right button back to its equip state.
	/// </summary>
	public override void UnEquipAvatarPart(NWAvatarPartsData partToUnequip) {
		base.UnEquipAvatarPart(partToUnequip);
		
		ShowGoToEquipButtons(false);
		
		// ninja points stuffs for multiplayer
		if (Globals.mode == Mode.Multiplayer) {
			CalculateNinjaPoints();
		}
	}
	
	/// <summary>
	/// lastSelectedItem is cleared because the rebuilt cycler has no selection, and the big button
	/// is restored because the equip pair needs a selected part.
	/// </summary>
	public override void RefreshCycler() {
		base.RefreshCycler();
		lastSelectedItem = null;
		
		if (inventoryFilter == InventoryFilter.AvatarParts) {
			sharedInventoryUI.menuCycler.CycleInventoryAvatarParts(avatarPartFilter);
		}
		else if (inventoryFilter == InventoryFilter.Boosts) {
			sharedInventoryUI.menuCycler.CycleInventoryBoosts(boostFilter);
		}
		
		// Just to be sure
		ShowBigGoToGameButton();
	}
	#endregion Avatar Part Operations
	
	
	#region Boost Operations
	/// <summary>
	/// The list add comes first so that Count-1 is the new slot index for the bottle and the
	/// remaining count shown already includes this choice; for example, an item with levelOrCount 3
	/// chosen once shows 2.
	/// </summary>
	private void AddBoostToSelection(NWBoostData selectedBoost) {
		// Add the boost to the list
		selectedBoosts.Add(selectedBoost);
		// Add their corresponding bottles
		AddBoostBottle(selectedBoost, selectedBoosts.Count-1);
		sharedInventoryUI.menuCycler.UpdateBoostCount(selectedBoost, selectedBoost.levelOrCount - GetSelectedBoostCount(selectedBoost));
		ShowBarGraphStats();
	}
	
	/// <summary>
	/// Spawns the boost model as a child of circle index, places it at the fixed offset and scale,
	/// moves it and its children to the UI3D layer, and sets it spinning.
	/// </summary>
	private void AddBoostBottle(NWBoostData selectedBoost, int index) {
		// Instantiate the bottle in circle
		boostBottles[index] = InventoryManager.BoostItems.InstantiateBoostObj(selectedBoost.refID);
		
		// Re-parent and set transforms
		boostBottles[index].transform.parent = sharedInventoryUI.chooseBoostCircles[index].transform;
		boostBottles[index].transform.localPosition = BOOST_CIRCLE_BOTTLE_POSITION;
		boostBottles[index].transform.localScale = BOOST_CIRCLE_BOTTLE_SIZE;
		
		boostBottles[index].transform.AssignLayerRecursively(LayerMask.NameToLayer("UI3D"));
		
		boostBottles[index].AddComponent<Spin>();
		
		// Update ui medal type by rarity
		NWRefBoostData refBoost = InventoryManager.Inventory.boostsRef[selectedBoost.refID];
		
		// Rarity picks the circle medal: 0 or 1 gives bronze, 2 or 3 silver, and 4 or above gold.
		if (refBoost.rarity < 2) {
			sharedInventoryUI.chooseBoostCircleSprites[index].spriteName = "NW_img_medal_bronze";
		} else if (refBoost.rarity < 4) {
			sharedInventoryUI.chooseBoostCircleSprites[index].spriteName = "NW_img_medal_silver";
		} else {
			sharedInventoryUI.chooseBoostCircleSprites[index].spriteName = "NW_img_medal_gold";
		}
		
		// ninja points stuffs for multiplayer
		if (Globals.mode == Mode.Multiplayer) {
			CalculateNinjaPoints();
		}
	}
	
	/// <summary>
	/// Removes the boost in circle index and closes the gap. With boosts A, B and C, removing 0
	/// destroys A's bottle, moves B's bottle and medal to circle 0 and C's to circle 1, clears slot
	/// 2, and then resets circle 2 to an empty socket.
	/// </summary>
	private void RemoveBoostSelection(int index) {
		// An empty circle has no bottle, so a click on it is ignored.
		if (boostBottles[index] == null) {
			return;
		}
			
		Destroy(boostBottles[index]);
		
		// Re-arrange later bottles one position left
		for(int x = index+1; x < selectedBoosts.Count; x++) {
			boostBottles[x].transform.parent = sharedInventoryUI.chooseBoostCircles[x-1].transform;
			boostBottles[x].transform.localPosition = BOOST_CIRCLE_BOTTLE_POSITION;
			sharedInventoryUI.chooseBoostCircleSprites[x-1].spriteName = sharedInventoryUI.chooseBoostCircleSprites[x].spriteName;
			
			// This is a very nodded-like operation, I can't see other way to do this, unless we 
			// keep track of what index is the boost bottles are at
			boostBottles[x-1] = boostBottles[x];
		}
		// The last occupied slot is cleared, because its bottle has either been destroyed or
		// copied one place left; removing the list entry below keeps selectedBoosts aligned with
		// the shifted array.
		boostBottles[selectedBoosts.Count - 1] = null;
		
		// Remove info from the boost properties
		NWBoostData removedBoost = selectedBoosts[index];
		selectedBoosts.RemoveAt(index);
			
		// Restores the cycler's shown count for the removed item now that it no longer sits in a
		// circle.
		sharedInventoryUI.menuCycler.UpdateBoostCount(removedBoost, removedBoost.levelOrCount - GetSelectedBoostCount(removedBoost));
		
        // Every circle from the new count up to the third shows an empty socket.
        for(int x = selectedBoosts.Count; x < 3; x++) {
            sharedInventoryUI.chooseBoostCircleSprites[x].spriteName = "NW_img_medal_socket";
        }
		
		// Update bar graph accordingly
		if (selectedBoosts.Count > 0) {
			ShowBarGraphStats();
		} else {
			// Draw the stats as same as when no avatar part was selected
			sharedInventoryUI.barGraph.DrawPlayerStats();
		}
		
		// ninja points stuffs for multiplayer
		if (Globals.mode == Mode.Multiplayer) {
			CalculateNinjaPoints();
		}
	}
	
	/// <summary>
	/// Makes every circle visible with an empty socket and removes any bottles left from an earlier
	/// selection.
	/// </summary>
	private void ShowBoostCircles() {
		for(int x = 0; x < sharedInventoryUI.chooseBoostCircles.Length; x++) {
			UIUtils.SetUIWidgetRecursively(sharedInventoryUI.chooseBoostCircles[x], true);
			sharedInventoryUI.chooseBoostCircleSprites[x].spriteName = "NW_img_medal_socket";
			
			// Destroy current boost bottle
			Destroy(boostBottles[x]);
		}
		
		DestroyAllBottles();
	}
	
	/// <summary>
	/// Get actual count of this boost from selected boost in circles. The number indicates how many boost that's got be used this challenge.
	/// </summary>
	private int GetSelectedBoostCount(NWBoostData boost) {
		// Compares with ==, so it counts entries that are this same item rather than the same ref;
		// given the same-ref rule in OnBoostSelected, the result is 0 or 1 for any selection built
		// there.
		int count = 0;
		
		foreach (NWBoostData boostCircle in selectedBoosts) {
			if (boostCircle == boost) {
				count++;
			}
		}
		return count;
	}
	#endregion Boost Operations
	
	
	#region Helper Methods
	/// <summary>
	/// Destroy all bottles
	/// </summary>
	private void DestroyAllBottles() {
		for(int x = 0; x < boostBottles.Length; x++) {
			Destroy(boostBottles[x]);
		}
	}
	
    private void ShowBarGraphStats()
    {
        // The bar graph takes one ref id for each chosen boost, in selection order.
        List<ObjectId> boostsList = new List<ObjectId>(selectedBoosts.Count);
        foreach (NWBoostData boost in selectedBoosts)
        {
            boostsList.Add(boost.refID);
        }
        sharedInventoryUI.barGraph.DrawPlayerStatsWithBoost(boostsList);
    }
    #endregion Helper Methods
    
	/// <summary>
	/// Gathers the chosen boosts, then either starts the level at once or hands off to the
	/// retaliation coroutine. The analytics string holds the boost ref ids followed by the equipped
	/// avatar ids, separated by commas; with boosts A then B and one part P it reads B,A,P once the
	/// trailing comma is dropped.
	/// </summary>
	private void GoToGame() {
		List<ObjectId> boostId = new List<ObjectId>();
        string bark = string.Empty;
		
		if (selectedBoosts.Count > 0) {
			// The achievement counts how many boosts this run uses and is reported only when at
			// least one is used.
			AchievementManager.Instance.OnAchievementAction(AchievementType.BoostUsed, selectedBoosts.Count);	
		}
		
		// Boosts are read from the end, so the analytics string lists them in reverse selection
		// order. The list is kept until the level starts.
		for (int i = selectedBoosts.Count - 1; i >= 0; i--)
        {
            FlurryBinding.logEvent(Globals.Player.Data._id.ToString() + "_Started_Course_with_Boost_" + selectedBoosts[i].refID, false);
            bark = bark + selectedBoosts[i].refID.ToString() + ",";
            // The list of boosts to consume carries each item's own _id, while the analytics use
            // the refID of its type.
            boostId.Add(selectedBoosts[i]._id);
        }
        foreach (ObjectId avatarId in Globals.Player.Data.equippedAvatarItems)
        {
            bark = bark + avatarId.ToString() + ",";
        }
        if (bark.Length > 0 && bark[bark.Length - 1] == ',')
        {
            bark = bark.Remove(bark.Length - 1);
        }
		
		// Check tutorial progress ; whether the GoToGame button is clicked during the tutorial
		UpdateTutorialProgress();
		
		// A stored parameter that is neither empty nor back means the run is a retaliation, which
		// must be accepted by the server before any boost is consumed.
		if (!string.IsNullOrEmpty(enterParameters) && !enterParameters.Equals("back")) {
			StartCoroutine(RetaliateResponseCo(bark, boostId));
		} else {
			Bark.Event(new string[] { "PLAYER", "STARTLEVEL", Globals.mode.ToString(), 
                Globals.GetCurrentLevel().levelID.ToString(), "NOTRETALIATION", bark });
            // Boosts are consumed only on this path and after a successful retaliation; boostId
            // was copied from selectedBoosts earlier, so Exit clearing that list afterwards does
            // not affect it.
            InventoryManager.BoostItems.UseBoostItems(boostId);
            if (inventoryFilter == InventoryFilter.AvatarParts)
            {
                sharedInventoryUI.menuCycler.ResetCycler();
            }
            Exit();
            Globals.canReceiveMobileMessage = false;
            Ixnonex.Shared.StateManager.Instance.Set(GameStates.ChallengeLoading);
		}
    }
	
    /// <summary>
    /// Runs over several frames. With an active shield the player must confirm in a popup, and
    /// declining ends the coroutine with the menu still open. Otherwise the wall message named by
    /// the parameters is marked retaliated and saved, a retaliation request is sent, and only when
    /// it succeeds are boosts consumed and the level loaded.
    /// </summary>
    private IEnumerator RetaliateResponseCo(string bark, List<ObjectId> boostId)
    {
        bool progress = true;
        // A shield end date still in the future means the shield is up.
        if (Globals.Player.Data.dateShieldOver > System.DateTime.UtcNow)
        {
            progress = false;

            PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, "Shield Loss", "WARNING! You currently have a shield up. If you challenge an opponent you will lose your shield. Continue anyway?");
			
            // Polls once per frame until the popup reports a choice.
            while (!PopupManager.DecisionMade())
            {
                yield return Globals.waitForEndOfFrame;
            }
			
            if (PopupManager.GetDecision())
            {
                progress = true;
            }
        }
        if (progress)
        {
			string[] retalParams = enterParameters.Split('|');
	        if (retalParams[0] == "battle")
	        {
				// retalParams[1] serves as both the board key and the first request id, and
				// retalParams[2] is the message id; only the first matching message is flagged.
				foreach (NWWallMessageReceived message in MessageManager.Instance.boardMessages[retalParams[1]].messageList) {
					if (message.message._id == ObjectId.Parse(retalParams[2])) {
						message.message.hasRetaliated = true;
						break;
					}
				}
				MessageManager.Instance.SaveWallMessages();
				NWRetaliate retRequest = new NWRetaliate();
				retRequest.Send(ObjectId.Parse(retalParams[1]), ObjectId.Parse(retalParams[2]));
				while (!retRequest.isDone) {
					yield return Globals.waitForEndOfFrame;
				}
				if (retRequest.success) {
					// Clearing the parameters means any later GoToGame on this screen takes the
					// direct path.
					enterParameters = string.Empty;
					InventoryManager.BoostItems.UseBoostItems(boostId);
					
				    Bark.Event(new string[] { "PLAYER", "STARTLEVEL", Globals.mode.ToString(), 
						Globals.GetCurrentLevel().levelID.ToString(), "RETALIATION", bark });
	                if (inventoryFilter == InventoryFilter.AvatarParts)
	                {
	                    sharedInventoryUI.menuCycler.ResetCycler();
	                }
	                Exit();
	                Globals.canReceiveMobileMessage = false;
	                Ixnonex.Shared.StateManager.Instance.Set(GameStates.ChallengeLoading);
				} else {
					// On failure nothing is consumed, enterParameters is kept and the screen stays
					// open, so the button can be pressed again.
					IxnonexDebug.LogError("Retaliation error!");
				}
	        }
	        else
	        {
		        IxnonexDebug.LogError("We should never get here");
	        }
		}
	}
	
	private void UpdateTutorialProgress() {
		// Applies only while the player's tutorial progress is 0 and the level-one tutorial object
		// exists: it marks the level as chosen, sends progress 0 to the server and then advances
		// the local counter.
		if (TutorialManager.Instance.SelectLevelOne() != null && Globals.Player.Data.tutorialProgress == 0) {
            TutorialManager.Instance.SelectLevelOne().levelSelected = true;
			
            NWSaveTutorialProgress sendTutorial = new NWSaveTutorialProgress();
            sendTutorial.Send(0);
			
            TutorialSteps.IncTutorialProgress();
		}
	}
	
	/// <summary>
	/// Returns the big button, which is the go-to-game control whenever ShowBigGoToGameButton has
	/// run last.
	/// </summary>
	public GameObject GetGoToGameButton() {
		return sharedInventoryUI.bigButton;
	}
	
	/// <summary>
	/// Used at TutorialChooseBoosts. Disables tabs in inventory menu to ensure that the tut. player CANNOT use these tabs.
	/// </summary>
	public void TutorialTabDisable() {
		sharedInventoryUI.avatarMainTab.DisableButton(true);
        sharedInventoryUI.boostMainTab.DisableButton(true);
        sharedInventoryUI.customizeMainTab.DisableButton(true);
		
		// Disable all the collider tabs as well
        foreach (Collider menuSelect in sharedInventoryUI.mainMenuTabs.GetComponentsInChildren<Collider>()) {
            // Colliders are turned off as well, so taps on the tab objects are not received.
            menuSelect.enabled = false;
        }
	}
	
    private void FillStageInfo(int theme, int level)
    {
        // level is zero-based and shown plus one, so level index 0 reads as the theme name
        // followed by 1.
        sharedInventoryUI.levelSelectedLabel.text = Localization.instance.Localize(Globals.GetCurrentThemeRefs()[theme].name) + " " + (level + 1);
    }
	
	/// <summary>
	/// Makes the points panel visible; CalculateNinjaPoints is its only caller.
	/// </summary>
	private void FillNinjaPointsGainedLost(int pointsGained, int pointsLost) {
		UIUtils.SetUIWidgetRecursively(sharedInventoryUI.ninjaPointParent, true);
		sharedInventoryUI.winNinjaPointLabel.text = pointsGained.ToString();
		sharedInventoryUI.loseNinjaPointLabel.text = pointsLost.ToString();
	}
	
    /// <summary>
    /// Adds up the stats of player and opponent and maps their difference onto the threshold table
    /// from MongoGlobals to get points won and lost. The player total covers active boosts, chosen
    /// boosts and the five stats of each equipped part at its level; the opponent total covers its
    /// equipped boosts and parts, skipping unknown refs.
    /// </summary>
    private void CalculateNinjaPoints() {
        double playerStats = 0;
		
        foreach (ObjectId j in Globals.Player.activeBoostsRef) {
            foreach (double val in InventoryManager.Inventory.boostsRef[j].statBoostValue) {
                playerStats += val;
            }
        }
		
		
        foreach (NWBoostData boost in selectedBoosts) {
			foreach (double val in InventoryManager.Inventory.boostsRef[boost.refID].statBoostValue)
            {
                playerStats += val;
            }
        }
		
        foreach (ObjectId j in Globals.Player.Data.equippedAvatarItems)
        {
			NWAvatarPartsData avatarData = InventoryManager.AvatarParts.Part(j);
			if (avatarData != null) {
				NWRefAvatarPartData refAvatarData = InventoryManager.Inventory.avatarPartsRef[avatarData.refID];
				
				// Stat arrays are indexed by level minus one, so a level 1 part reads index 0.
				playerStats += refAvatarData.dexterity[avatarData.levelOrCount - 1];
				playerStats += refAvatarData.endurance[avatarData.levelOrCount - 1];
				playerStats += refAvatarData.jump[avatarData.levelOrCount - 1];
				playerStats += refAvatarData.speed[avatarData.levelOrCount - 1];
				playerStats += refAvatarData.strength[avatarData.levelOrCount - 1];
			}
        }
        double opponentStats = 0;
        foreach (ObjectId j in Globals.multiplayerOpponent.oppStageData.equippedBoosts)
        {
            if (InventoryManager.Inventory.boostsRef.ContainsKey(j))
            {
                foreach (double val in InventoryManager.Inventory.boostsRef[j].statBoostValue)
                {
                    opponentStats += val;
                }
            }
        }
        foreach (NWEquippedAvatarPart avatar in Globals.multiplayerOpponent.oppStageData.equippedParts)
        {
            if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(avatar.partRefId))
            {
				NWRefAvatarPartData part = InventoryManager.Inventory.avatarPartsRef[avatar.partRefId];
				
                opponentStats += part.dexterity[avatar.partLevel - 1];
                opponentStats += part.endurance[avatar.partLevel - 1];
                opponentStats += part.jump[avatar.partLevel - 1];
                opponentStats += part.speed[avatar.partLevel - 1];
                opponentStats += part.strength[avatar.partLevel - 1];
            }
        }
		
        // Scaling by 100 puts the difference in the table's units; a player total of 1.25 against
        // 1.0 gives 25.
        double statDiff = (playerStats - opponentStats) * 100;
        int pointGained = 0;
        int pointLost = 0;
		
		// Takes the reward of the first threshold at or above the difference, falling back to the
		// last reward when the difference exceeds every threshold. With thresholds -50, 0 and 50
		// and rewards 5, 10 and 20, a difference of 25 gives 20 and 80 also gives 20; an empty
		// table leaves 0.
		for(int x = 0; x < Globals.MongoGlobals.mpNPStatDiff.Count; x++) {
			if (statDiff <= Globals.MongoGlobals.mpNPStatDiff[x]) {
				pointGained = (int)Globals.MongoGlobals.mpNPStatDiffReward[x];
				break;
			}
			else if (x == Globals.MongoGlobals.mpNPStatDiff.Count-1) {
				pointGained = (int)Globals.MongoGlobals.mpNPStatDiffReward[Globals.MongoGlobals.mpNPStatDiffReward.Count-1];
			}
		}
        // Points lost use the same table with the difference reversed, so the example above gives
        // -25 and a reward of 10.
        statDiff = (opponentStats - playerStats) * 100;
        for(int x = 0; x < Globals.MongoGlobals.mpNPStatDiff.Count; x++) {
			if (statDiff <= Globals.MongoGlobals.mpNPStatDiff[x]) {
				pointLost = (int)Globals.MongoGlobals.mpNPStatDiffReward[x];
				break;
			}
			else if (x == Globals.MongoGlobals.mpNPStatDiff.Count-1) {
				pointLost = (int)Globals.MongoGlobals.mpNPStatDiffReward[Globals.MongoGlobals.mpNPStatDiffReward.Count-1];
			}
		}
		
        FillNinjaPointsGainedLost(pointGained, pointLost);
    }
}
