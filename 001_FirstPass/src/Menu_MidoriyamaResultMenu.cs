/*
 * Shows the results after a Midoriyama stage. On Enter it sets which bottom buttons are shown and
 * lays out one loot icon per item found. It also merges the found coin and item positions into the
 * level's stored loot record and sends the found rewards off to be saved. A coroutine waits for
 * that save, then reveals each reward chest with the reply's loot and fills in coins and XP. The
 * menu reads session lists held by LootManager. Exit clears those lists and the level record, so
 * each result screen sees only one course's finds. Button clicks choose the main-menu screen to
 * return to and then load the main menu.
 */
using UnityEngine;
using System.Collections;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;
using Ixnonex.Shared;
using System;

public class Menu_MidoriyamaResultMenu : Menu_Base 
{
	/// <summary>
	/// Loot is filled in by Enter; coins and XP are filled in by ShowRewardsCo once the save reply
	/// arrives.
	/// </summary>
	UILabel lblLootBoxes;
	UILabel lblCoins;
	UILabel lblXP;

	UIPanel tablePanel;
	/// <summary>
	/// Panel position and clip range as laid out in the scene, captured once so Reposition can undo
	/// any scrolling.
	/// </summary>
	Vector3 origPnlPos;
	Vector4 origPnlClip;
	UITable uiTable;

	/// <summary>
	/// Each bottom button has off, on and disabled sprites, and Enter hides all but one state of
	/// each.
	/// </summary>
	GameObject homeBtnOff;
	GameObject homeBtnOn;
	GameObject homeBtnDisabled;
	GameObject nextBtnOff;
	GameObject nextBtnOn;
	GameObject nextBtnDisabled;
	GameObject replayBtnOff;
	GameObject replayBtnOn;
	GameObject replayBtnDisabled;
	GameObject selectStageBtnOff;
	GameObject selectStageBtnOn;
	GameObject selectStageBtnDisabeld;

	/// <summary>
	/// Enter turns off the replay button's component on every visit, and the next button's
	/// component on the final level.
	/// </summary>
	EventButton nextBtnEvent;
	EventButton replayBtnEvent;

	public Menu_MidoriyamaResultMenu()
	{
	}
	
	public override void Initialize()
	{
		lblLootBoxes = transform.FindChild("center_box/bar_loot/lbl_countLootBox").GetComponent<UILabel>();
		lblCoins = transform.FindChild("center_box/bar_coins/lbl_countCoin").GetComponent<UILabel>();
		lblXP = transform.FindChild("center_box/bar_exp/lbl_countExp").GetComponent<UILabel>();

		tablePanel = transform.FindChild("center_box/panel_items").GetComponent<UIPanel>();
		origPnlPos = tablePanel.transform.localPosition;
		origPnlClip = tablePanel.clipRange;

		uiTable = transform.FindChild("center_box/panel_items/grid_items").GetComponent<UITable>();

		homeBtnOff = transform.FindChild("btn_bottom/btn_home/spr_whitebox_off").gameObject;
		homeBtnOn = transform.FindChild("btn_bottom/btn_home/spr_whitebox_on").gameObject;
		homeBtnDisabled = transform.FindChild("btn_bottom/btn_home/spr_whitebox_disabled").gameObject;
		nextBtnOff = transform.FindChild("btn_bottom/btn_next/spr_whitebox_off").gameObject;
		nextBtnOn = transform.FindChild("btn_bottom/btn_next/spr_whitebox_on").gameObject;
		nextBtnDisabled = transform.FindChild("btn_bottom/btn_next/spr_whitebox_disabled").gameObject;
		replayBtnOff = transform.FindChild("btn_bottom/btn_replay/spr_whitebox_off").gameObject;
		replayBtnOn = transform.FindChild("btn_bottom/btn_replay/spr_whitebox_on").gameObject;
		replayBtnDisabled = transform.FindChild("btn_bottom/btn_replay/spr_whitebox_disabled").gameObject;
		selectStageBtnOff = transform.FindChild("btn_bottom/btn_select_stage/spr_whitebox_off").gameObject;
		selectStageBtnOn = transform.FindChild("btn_bottom/btn_select_stage/spr_whitebox_on").gameObject;
		selectStageBtnDisabeld = transform.FindChild("btn_bottom/btn_select_stage/spr_whitebox_disabled").gameObject;

		nextBtnEvent = transform.FindChild("btn_bottom/btn_next").GetComponent<EventButton>();
		replayBtnEvent = transform.FindChild("btn_bottom/btn_replay").GetComponent<EventButton>();

		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void Enter(string opParams)
	{
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		// Replay keeps only its disabled sprite and loses its event component, while home and
		// select stage keep only their off sprite.
		UIUtils.SetUIWidgetRecursively(replayBtnOn, false);
		replayBtnEvent.enabled = false;
		UIUtils.SetUIWidgetRecursively(homeBtnOn, false);
		UIUtils.SetUIWidgetRecursively(selectStageBtnOn, false);
		UIUtils.SetUIWidgetRecursively(homeBtnDisabled, false);
		UIUtils.SetUIWidgetRecursively(selectStageBtnDisabeld, false);
		UIUtils.SetUIWidgetRecursively(replayBtnOff, false);
		UIUtils.SetUIWidgetRecursively(replayBtnOn, false);

		//if this is the last level, don't let them go to the next level
		if(Globals.currentThemeIndex == Globals.GetCurrentThemeRefs().Count - 1 && Globals.currentLevel == Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels.Count - 1)
		{
			// Both indices are zero-based, so with 3 themes of 10 levels only theme 2, level 9
			// hides the off sprite and leaves next disabled.
			UIUtils.SetUIWidgetRecursively(nextBtnOff, false);
			UIUtils.SetUIWidgetRecursively(nextBtnOn, false);
			nextBtnEvent.enabled = false;
		}
		else
		{
			UIUtils.SetUIWidgetRecursively(nextBtnOn, false);
			UIUtils.SetUIWidgetRecursively(nextBtnDisabled, false);
		}

		// Reposition runs whenever the table lays out its children, including the layout requested
		// just below.
		uiTable.onReposition += Reposition;

		// The request is built from the session lists before they are merged into the stored
		// record below.
		NWSaveMidoriyamaRewardsSent sentMidoObj = new NWSaveMidoriyamaRewardsSent(Globals.Player.Data._id, LootManager.Instance.itemNamesFound,
			LootManager.Instance.itemPosIDsFound, LootManager.Instance.coinPosIDsFound, Globals.GetCurrentLevel().levelID);

		//get the icons for the loot so you can scroll through them
		for(int i = 0; i < LootManager.Instance.itemNamesFound.Count; i++)
		{
			// One icon is created per item name found, so the icon count equals
			// itemNamesFound.Count.
			GameObject iconInstance = Instantiate(Resources.Load("UI/NW_UI_INGAME_MIDORIYAMA_RESULT_LOOT")) as GameObject;
			iconInstance.transform.parent = uiTable.transform;
		}

		// One column per icon keeps every icon in a single scrolling row; with no items found,
		// columns becomes 0.
		uiTable.columns = LootManager.Instance.itemNamesFound.Count;
		uiTable.repositionNow = true;

		// Update player found
		NWRefLevelData refLevelData = Globals.GetCurrentLevel();
		// Merging without duplicates means a replay that finds the same coin again does not grow
		// the record: stored {1,2} plus found {2,5} gives {1,2,5}.
		foreach(int coinPosID in LootManager.Instance.coinPosIDsFound)
		{
			if (!LootManager.Instance.CurrLevelLootFoundData.coinPosIDsFound.Contains(coinPosID))
			{
				LootManager.Instance.CurrLevelLootFoundData.coinPosIDsFound.Add(coinPosID);
			}
		}

		foreach (int itemPosID in LootManager.Instance.itemPosIDsFound)
		{
			if (!LootManager.Instance.CurrLevelLootFoundData.itemPosIDsFound.Contains(itemPosID))
			{
				LootManager.Instance.CurrLevelLootFoundData.itemPosIDsFound.Add(itemPosID);
			}
		}

		if (refLevelData != null)
		{
			// Shows items found this run over the level's total, so 3 found of 8 boxes reads
			// "3/8".
			lblLootBoxes.text = string.Format("{0}/{1}", uiTable.columns, refLevelData.totalLootBoxes);
		}

		NWSaveMidoriyamaRewards saveMidoObj = new NWSaveMidoriyamaRewards();
		// Send only starts the save, and ShowRewardsCo polls isDone before reading the reply.
		saveMidoObj.Send(sentMidoObj);
		StartCoroutine(ShowRewardsCo(saveMidoObj));

		// Update last played time for midoriyama.
		LootManager.Instance.CurrLevelLootFoundData.timeLastPlayed = DateTime.UtcNow;
	}
	
	void Reposition()
	{
		// Putting back the captured position and clip undoes any scroll. The table is then moved
		// to the panel's left and top edges, so a 400 by 100 panel puts it at (-200, 50).
		tablePanel.transform.localPosition = origPnlPos;
		tablePanel.clipRange = origPnlClip;

		//calculate how big the scroll view is
		Vector2 relativeSize = UIUtils.CalculateRelativeSize(tablePanel.gameObject);

		uiTable.transform.localPosition = new Vector3(-relativeSize.x/2f,relativeSize.y/2, 0);
	}

	void OnDestroy()
	{
		// Unsubscribes so the table no longer calls back into this destroyed menu.
		uiTable.onReposition -= Reposition;
	}

	public override void Update()
	{
	}
	
	public override void Exit()
	{
		InventoryManager.BoostItems.ClearActiveBoosts();

		// Clear data collected between levels
		LootManager.Instance.coinPosIDsFound.Clear();
		LootManager.Instance.itemNamesFound.Clear();
		LootManager.Instance.itemPosIDsFound.Clear();
		// Clearing these on every exit stops the next course from inheriting this run's finds.
		LootManager.Instance.CurrLevelLootFoundData = null;

		// Destroys the loot icons added in Enter so the next Enter starts with an empty table.
		UIUtils.DestroyChildren(uiTable.gameObject);
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void ReceiveEvent(MenuEventParam param)
	{
		if (param.eventType == MenuEvents.ButtonClicked)
		{
			if (param.sender.name == "btn_home")
			{
				MainMenu.menuToReturnTo = MenusToDisplay.HomeMenu;
				StateManager.Instance.Set(GameStates.MainMenuLoading);
			}
			else if (param.sender.name == "btn_next")
			{
				// The level is advanced before loading so the main menu opens on the next level;
				// replay goes to the same screen without advancing.
				StateManager.Instance.SetToNextLevel();
				MainMenu.menuToReturnTo = MenusToDisplay.BoostAvatarEditor;
				StateManager.Instance.Set(GameStates.MainMenuLoading);
			}
			else if (param.sender.name == "btn_select_stage")
			{
				MainMenu.menuToReturnTo = MenusToDisplay.StageSelect;
				StateManager.Instance.Set(GameStates.MainMenuLoading);
			}
			else if (param.sender.name == "btn_replay")
			{
				MainMenu.menuToReturnTo = MenusToDisplay.BoostAvatarEditor;
				StateManager.Instance.Set(GameStates.MainMenuLoading);

			}
			// Exit runs after any button click, including names not matched above.
			Exit();
		}
	}

	IEnumerator ShowRewardsCo(NWSaveMidoriyamaRewards saveMidoData)
	{
		// Polls once per frame until the save request finishes, whether it succeeded or not.
		while (!saveMidoData.isDone)
		{
			yield return Globals.waitForEndOfFrame;
		}

		// Display rewards
		if (saveMidoData.success)
		{
			// Chests are paired with reply entries by index, so the reply needs at least as many
			// lootChests as there are RewardChest components under this menu.
			RewardChest[] rewardChests = this.transform.GetComponentsInChildren<RewardChest>();
			for(int i = 0; i < rewardChests.Length; i++)
			{
				StartCoroutine(rewardChests[i].ShowRewardCo(
								saveMidoData.reply.lootChests[i], 
								rewardChests[i].transform, 
								rewardChests[i].transform.parent.FindChild("reward_item_locator")));

				SetRewardName(rewardChests[i].transform.parent.FindChild("lbl_item_name").GetComponent<UILabel>(),
							  saveMidoData.reply.lootChests[i].lootContainer);
			}
		}

		// Coins and XP are read from the reply whether or not success was set.
		lblCoins.text = saveMidoData.reply.coinPickupValue.ToString();
		lblXP.text = saveMidoData.reply.xp.ToString();

		// Update tutorial progress
		if (Globals.currentLevel == 4 && Globals.Player.Data.tutorialProgress == 6)
		{
			// A tutorial step unlocks only at the matching progress value: level 4 with progress 6
			// enables step 6, and level 8 with progress 7 enables step 7.
			TutorialManager.Instance.canEnterTutorial_6 = true;
		}
		else if (Globals.currentLevel == 8 && Globals.Player.Data.tutorialProgress == 7)
		{
			TutorialManager.Instance.canEnterTutorial_7 = true;
		}
	}

	void SetRewardName(UILabel label, NWLootContainer reward)
	{
		// Items show their localized name, while coins and gems insert moneyValue into a localized
		// format string; any other type leaves the label unchanged.
		switch (reward.type)
		{
		case LootType.Item:
			label.text = Localization.instance.Localize(((NWPurchasableItemBase)reward.item).name);
			break;
		case LootType.Coin:
			label.text = string.Format(Localization.instance.Localize("ID_COINS_REWARD"), reward.moneyValue);
			break;
		case LootType.Gem:
			label.text = string.Format(Localization.instance.Localize("ID_GEMS_REWARD"), reward.moneyValue);
			break;
		}
	}
}
