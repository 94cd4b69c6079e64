/*
 * Runs an inventory screen where the player picks one avatar part to enhance, then up to ten other
 * parts as materials, previews the XP they would add, and sends an enhance request after a
 * confirmation popup. The first part clicked becomes the target in lastSelectedItem, and later
 * clicks toggle parts in or out of selectedMaterials. That list is handed to the menu cycler in
 * Initialize and Enter. Each selection change re-sums coin cost and XP through
 * FillExperienceBarWithMaterial, which reads rows by rarity and level through GetEnhanceData.
 * maxReached blocks material picking and the enhance button once the target has no next level.
 */
using System;
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;
using System.Collections;
using System.Collections.Generic;

public class Menu_Enhance : Menu_InventoryBase
{
  /// <summary>
  /// Caps selectedMaterials: once it holds this many parts, clicks on further unselected parts add
  /// nothing; the sub-header shows the count against this cap.
  /// </summary>
  private const int MAX_ENHANCE_MATERIAL_COUNT = 10;
  /// <summary>
  /// Set by ShowMaxLevelReachedButton and cleared only when a new target with a next level is
  /// chosen; while true, ReceiveEvent ignores big-button clicks and material toggling is skipped.
  /// </summary>
  bool maxReached = false;
  /// <summary>
  /// Materials in click order; the menu cycler holds this same instance, so it is always cleared in
  /// place and never replaced.
  /// </summary>
  private LinkedList<NWAvatarPartsData> selectedMaterials = new LinkedList<NWAvatarPartsData>();

	public Menu_Enhance()
	{
	}
	
	public override void Initialize()
	{
		base.Initialize();
    sharedInventoryUI.menuCycler.SetEnhanceList(this.selectedMaterials);
	}
	
	public override void Enter(string opParams)
	{
    // Kept false while the screen is rebuilt and set true only after the tabs are configured.
    isFinishedDrawing = false;

    base.Enter(opParams);

    //Clear Enhancement materials
    this.selectedMaterials.Clear();
    sharedInventoryUI.menuCycler.SetEnhanceList(this.selectedMaterials);
    OnMainFilterSelected(sharedInventoryUI.avatarMainTab.gameObject);
    // Only the avatar filter stays usable: its tab collider is turned off so it cannot be
    // re-pressed, and the boost and customize tabs are disabled.
    sharedInventoryUI.avatarMainTab.collider.enabled = false;

    sharedInventoryUI.boostMainTab.DisableButton(true);
    sharedInventoryUI.customizeMainTab.DisableButton(true);

    isFinishedDrawing = true;

    Bark.Event(new string[]{"PLAYER", "ENHANCE", "ENTER", DateTime.UtcNow.ToString()});
	}

	public override void ReceiveEvent(MenuEventParam param)
	{
    if (this.isShowing)
    {
      if (param.eventType == MenuEvents.ButtonClicked)
      {
        // A click on an item box returns early and never reaches the base handler; other clicks,
        // including the big button, fall through to base.ReceiveEvent.
        ItemMenuBox pressedBox = param.sender.GetComponent<ItemMenuBox>();
        
        if (pressedBox != null)
        {
          OnAvatarPartSelected(pressedBox);
          return;
        }
        else if (param.sender.gameObject == sharedInventoryUI.bigButton && !maxReached)
        {
          OnEnhanceItemButtonPressed();
        }
      }

      base.ReceiveEvent(param);
    }
	}

	public override void Exit()
	{
    base.Exit();

    lastSelectedItem = null;
    lastSelectAvatarRef = null;
    this.selectedMaterials.Clear();

    Bark.Event(new string[]{"PLAYER", "ENHANCE", "EXIT", DateTime.UtcNow.ToString()});
	}
	
#region SearchMenu
  public override void OnAvatarMainFilterActivated()
  {
    base.OnAvatarMainFilterActivated();
    MainMenu.avatarStage.ShowStageMirror(false);

    ClearFillBar();
  }

  public override void OnAvatarFilterActivated(GameObject pressedFilter)
  {
    base.OnAvatarFilterActivated(pressedFilter);
    sharedInventoryUI.menuCycler.CycleInventoryAvatarParts(this.avatarPartFilter);

    // After the list is re-cycled for the new filter, either the screen resets or the existing
    // target and its XP preview are redrawn.
    if (lastSelectedItem == null)
    {
      SetEmptyMenu();
    }
    else
    {
      sharedInventoryUI.evolveItemBox.Purge();
      sharedInventoryUI.evolveItemBox.FillItemBox(lastSelectedItem as NWAvatarPartsData);
      sharedInventoryUI.menuCycler.OnEnhancePartSelected(lastSelectedItem as NWAvatarPartsData);

      FillExperienceBarWithMaterial();
    }
  }

  public override void OnAvatarPartSelected(ItemMenuBox selectedItem)
  {
    // Three outcomes: with no target this part becomes the target; clicking the target again
    // clears everything; any other part toggles as a material unless maxReached is set.
    NWAvatarPartsData avatarPartData = selectedItem.GetSelectedAvatarPart();

    if (lastSelectedItem == null)
    {
      lastSelectedBox = selectedItem;
      lastSelectedItem = avatarPartData;
      lastSelectAvatarRef = selectedItem.GetSelectedAvatarRef();

      sharedInventoryUI.menuCycler.OnItemBoxSelected(selectedItem);

      sharedInventoryUI.evolveItemBox.Purge();
      sharedInventoryUI.evolveItemBox.FillItemBox(avatarPartData);

      FillExperienceBarWithMaterial();

      // The row one level above the target decides whether it can still grow; for a level 5 target
      // this is its rarity's level 6 row, and a missing row or a costXP of 0 means max level.
      NWRefEnhanceData nextLevelData = GetEnhanceData(lastSelectAvatarRef.rarity, lastSelectedItem.levelOrCount + 1);
      if (nextLevelData == null || nextLevelData.costXP == 0)
      {
        ShowMaxLevelReachedButton();
      }
      else
      {
        maxReached = false;
        sharedInventoryUI.barGraph.DrawAvatarPartEnhancedStats(avatarPartData, avatarPartData.levelOrCount, avatarPartData.levelOrCount + 1);
      }
    }
    else if (lastSelectedItem == avatarPartData)
    {
      SetEmptyMenu();
      sharedInventoryUI.menuCycler.HideAllSelectionSquares();
    }
    else if (maxReached == false)
    {
      if (this.selectedMaterials.Contains(avatarPartData))
      {
        this.selectedMaterials.Remove(avatarPartData);
        selectedItem.ShowMaterialSelectionFrame(false);
      }
      else if (selectedMaterials.Count < MAX_ENHANCE_MATERIAL_COUNT)
      {
        this.selectedMaterials.AddLast(avatarPartData);
        selectedItem.ShowMaterialSelectionFrame(true);
      }

      FillExperienceBarWithMaterial();
    }

    // The argument is ignored by the override below, which reads selectedMaterials itself.
    SetMenuSubHeader(this.selectedMaterials.Count.ToString());
  }

  #region Menu Header/SubHeader

  public override void SetMenuHeader(string header)
  {
    // Ignores the argument and always shows the localized enhance title.
    sharedInventoryUI.menuHeader.text = Localization.instance.Localize("ID_ENHANCE");
  }

  public override void SetMenuSubHeader(string subheader)
  {
    if (selectedMaterials.Count == 0 && lastSelectedItem == null)
    {
      sharedInventoryUI.menuSubHeader.text = Localization.instance.Localize("ID_SELECT_ENHANCE");
    }
    else
    {
      // With three materials chosen, "3" and "10" are placed into the localized format.
      sharedInventoryUI.menuSubHeader.text = string.Format(Localization.instance.Localize("ID_MATERIALS_SELECTED"), this.selectedMaterials.Count.ToString(), MAX_ENHANCE_MATERIAL_COUNT.ToString());
    }
  }

  #endregion

  private void SetEmptyMenu()
  {
    // Drops the target and all materials; maxReached and lastSelectAvatarRef are left as they are.
    lastSelectedItem = null;
    this.selectedMaterials.Clear();

    sharedInventoryUI.evolveItemBox.SetEmptyBox();
    sharedInventoryUI.evolveItemBox.SetEmptyBox();
    sharedInventoryUI.barGraph.DrawEmptyBarGraph();
    sharedInventoryUI.menuCycler.HideAllSelectionSquares();

    UIUtils.SetUIWidgetRecursively(sharedInventoryUI.enhanceXPBar, true);
    ClearFillBar();

    UIUtils.SetUIWidgetRecursively(sharedInventoryUI.slotLabelParent, false);

    UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, false);
  }

  private void FillExperienceBarWithMaterial()
  {
    //Calculate XP
    int creditsRequired = 0;
    int experienceGained = 0;

    NWAvatarPartsData itemToEnhance = lastSelectedItem as NWAvatarPartsData;

    foreach (NWAvatarPartsData materialAvatarPart in this.selectedMaterials)
    {
      // A material whose refID is missing from avatarPartsRef adds neither coins nor XP.
      if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(materialAvatarPart.refID))
      {
        var materialAvatarPartRef = InventoryManager.Inventory.avatarPartsRef[materialAvatarPart.refID];
        // Each material's own rarity and current level pick its row; two materials rewarding 100
        // and 250 XP at 50 and 80 coins give 350 XP for 130 coins.
        NWRefEnhanceData enhanceData = GetEnhanceData(materialAvatarPartRef.rarity, materialAvatarPart.levelOrCount);

        creditsRequired += enhanceData.costCoins;
        experienceGained += enhanceData.rewardXP;
      }
    }

    FillExperienceBar(itemToEnhance, experienceGained);

    //If any material is selected, show the big enhance button
    if (this.selectedMaterials.Count > 0)
    {
      UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, true);
      sharedInventoryUI.bigButtonLblMid.enabled = false;
      sharedInventoryUI.bigButtonLblTop.text = Localization.instance.Localize("ID_ENHANCE_FOR");
      // N0 adds group separators, so 1500 coins shows as 1,500 in cultures that use commas, after
      // the coin image tag.
      sharedInventoryUI.bigButtonLblBottom.text = string.Concat(":img_coin:", creditsRequired.ToString("N0"));
    }
    else
    {
      UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, false);
    }
  }

  private void FillExperienceBar(NWAvatarPartsData itemToEnhance, int expereincedGained)
  {
    // costXP is used as the XP threshold of a level: progress is xp minus the current threshold
    // over the gap to the next. With thresholds 1000 and 1500, item xp 1200 and 400 gained, the
    // current bar is 200/500 = 0.4, the updated bar 600/500 = 1.2, and the label reads "600/500".
    NWRefEnhanceData currentEnhanceData = GetEnhanceData(InventoryManager.Inventory.avatarPartsRef[itemToEnhance.refID].rarity, itemToEnhance.levelOrCount);
    NWRefEnhanceData nextLevelEnhanceData = GetEnhanceData(InventoryManager.Inventory.avatarPartsRef[itemToEnhance.refID].rarity, itemToEnhance.levelOrCount + 1);

    //If looking at a max rank item, the bar should just be full
    if (nextLevelEnhanceData == null || nextLevelEnhanceData.costXP == 0)
    {
      // At max level the current bar is full, the gain bar is empty, and the label repeats the
      // current threshold on both sides.
      sharedInventoryUI.currentXPBar.fillAmount = 1;
      sharedInventoryUI.updatedXPBar.fillAmount = 0;
      sharedInventoryUI.gainedXPLabel.text = string.Concat(currentEnhanceData.costXP.ToString("N0"), "/", currentEnhanceData.costXP.ToString("N0"));
    }
    else
    {
      int totalExpRequiredForNextLevel = nextLevelEnhanceData.costXP - currentEnhanceData.costXP;
      int itemRemainingXP = itemToEnhance.xp - currentEnhanceData.costXP;

      sharedInventoryUI.currentXPBar.fillAmount = (float)itemRemainingXP / (float)totalExpRequiredForNextLevel;
      sharedInventoryUI.updatedXPBar.fillAmount = (float)(itemRemainingXP + expereincedGained) / (float)totalExpRequiredForNextLevel;
      sharedInventoryUI.gainedXPLabel.text = string.Concat((itemRemainingXP + expereincedGained).ToString("N0"), "/", totalExpRequiredForNextLevel.ToString("N0"));
    }
  }

  private void ClearFillBar()
  {
    sharedInventoryUI.currentXPBar.fillAmount = 0.0f;
    sharedInventoryUI.updatedXPBar.fillAmount = 0.0f;
    sharedInventoryUI.gainedXPLabel.text = string.Empty;
  }

  private void ShowMaxLevelReachedButton()
  {
    // lastSelectedItem is cleared at the end so the next click picks a new target, while the bar
    // graph keeps the maxed part's stats.
    this.maxReached = true;
    UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, true);
    sharedInventoryUI.bigButtonLblTop.enabled = false;
    sharedInventoryUI.bigButtonLblMid.enabled = true;
    sharedInventoryUI.bigButtonLblBottom.enabled = false;

    sharedInventoryUI.barGraph.DrawAvatarPartStats(lastSelectedItem as NWAvatarPartsData);
    sharedInventoryUI.bigButtonLblMid.text = Localization.instance.Localize("ID_MAX_REACHED");
    lastSelectedItem = null;
  }
#endregion

/// <summary>
/// Left empty, so this screen keeps no avatar changes to undo.
/// </summary>
public override void RevertAvatarMenu()
{
}

private void OnEnhanceItemButtonPressed()
{
  // Run as a coroutine so the popup decision and the reply can be awaited across frames.
  StartCoroutine(EnhanceItemCo());
}

private IEnumerator EnhanceItemCo()
{
  PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, Localization.instance.Localize("ID_ENHANCE"), Localization.instance.Localize("ID_ENHANCE_CONFIRM"));
  // Checked once per end of frame; a declined popup ends the coroutine with nothing changed.
  while (!PopupManager.DecisionMade())
  {
    yield return Globals.waitForEndOfFrame;
  }

  if (PopupManager.GetDecision())
  {
    NWEnhanceParams enhanceParams = new NWEnhanceParams();
    enhanceParams.accountID = Globals.Player.Data._id;
    enhanceParams.baseID = lastSelectedItem._id;

    foreach (var materialUsed in this.selectedMaterials)
    {
      // Equipped materials are unequipped before their ids go into the request.
      if (Globals.Player.Data.equippedAvatarItems.Contains(materialUsed._id))
      {
        UnEquipAvatarPart(materialUsed);
      }

      enhanceParams.materialList.Add(materialUsed._id);
    }

    NWEnhance enhanceSendObj = new NWEnhance();
    enhanceSendObj.Send(enhanceParams);

    // Polled once per frame with no timeout, so the coroutine waits for as long as no reply
    // arrives.
    while (!enhanceSendObj.replyReceived)
    {
      yield return Globals.waitForEndOfFrame;
    }
      
    //Update Evole List's Level By hand to feel more responsive
    lastSelectedItem = enhanceSendObj.reply.updatedItem;

    sharedInventoryUI.evolveItemBox.Purge();
    sharedInventoryUI.evolveItemBox.FillItemBox(enhanceSendObj.reply.updatedItem);

    // The materials are cleared and the bar is redrawn with zero gain before the max-level check
    // below.
    this.selectedMaterials.Clear();
    FillExperienceBar(enhanceSendObj.reply.updatedItem, 0);

    //Show Max Reached Button
    NWRefEnhanceData nextLevelData = GetEnhanceData(InventoryManager.Inventory.avatarPartsRef[enhanceSendObj.reply.updatedItem.refID].rarity, enhanceSendObj.reply.updatedItem.levelOrCount + 1);
    if (nextLevelData == null || nextLevelData.costXP == 0)
    {
      ShowMaxLevelReachedButton();
    }
    else
    {
      UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, false);
    }

    // The list is rebuilt so the new level shows, then the updated part is marked as selected
    // again.
    sharedInventoryUI.menuCycler.CycleInventoryAvatarParts(this.avatarPartFilter);
    sharedInventoryUI.menuCycler.OnEnhancePartSelected(enhanceSendObj.reply.updatedItem);
  }
}

private NWRefEnhanceData GetEnhanceData(int rarity, int level)
{
  // Linear scan over every enhanceRef row, returning the first one that matches both rarity and
  // level; null when none match, which the max-level checks treat as no next level.
  foreach (NWRefEnhanceData enhanceData in InventoryManager.Inventory.enhanceRef.Values)
  {
    if (enhanceData.rarity == rarity && enhanceData.level == level)
    {
      return enhanceData;
    }
  }

  return null;
}

}
