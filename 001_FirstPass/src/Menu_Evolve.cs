/*
 * Runs the evolve screen of the inventory. Enter locks the view to avatar parts. Selecting a part
 * fills the evolve box and shows either an evolve button with its coin cost and duration or a max
 * reached button. Pressing the big button runs EvolveItemCo, which confirms the coin cost and
 * sends the request, or, while a part is evolving, FinishEvolvingCo, which pays gems to skip the
 * wait. The isItemEvolving flag blocks new selections and picks between these paths.
 * ShowTimeRemainingCo counts down against the part's lockTillDate and ends in UnlockMenu, which
 * redraws the part with its next evolve step.
 */
using Ixnonex;
using Ixnonex.NinjaWarrior;
using static Ixnonex.NinjaWarrior.Globals;
using System;
using System.Collections;
using System.Collections.Generic;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using UnityEngine;

/// <summary>
/// # class <c>Menu_Evolve</c>
/// Handles interactions with the evolve menu.
/// </summary>
public class Menu_Evolve : Menu_InventoryBase
{
    /// <summary>
    /// Refreshed from IsAnyItemEvolving on entry and on filter change, set by OnItemEvolved and
    /// cleared only in UnlockMenu; it decides whether the big button starts an evolve or skips one.
    /// </summary>
    private bool isItemEvolving;
    /// <summary>
    /// Seconds left on the countdown; ShowTimeRemainingCo loops while it is above zero, and
    /// UnlockMenu resets it to zero.
    /// </summary>
    float evolveTime;
    /// <summary>
    /// Cached waits reused by every countdown tick, so the loop allocates no new WaitForSeconds
    /// objects.
    /// </summary>
    WaitForSeconds waitForHour = new WaitForSeconds(3600f);
    WaitForSeconds waitForMinute = new WaitForSeconds(60f);
    WaitForSeconds waitForSecond = new WaitForSeconds(1f);

    public override void Enter(string opParams)
    {
        isFinishedDrawing = false;
        base.Enter(opParams);
        isItemEvolving = IsAnyItemEvolving();

        // Forces the avatar filter, then turns off that tab's collider so the player cannot leave
        // the avatar view; the other two main tabs are greyed out through DisableButton.
        OnMainFilterSelected(sharedInventoryUI.avatarMainTab.gameObject);
        sharedInventoryUI.avatarMainTab.collider.enabled = false;
        sharedInventoryUI.boostMainTab.DisableButton(true);
        sharedInventoryUI.customizeMainTab.DisableButton(true);
        (MenuManager.Instance.GetMenu(MenusToDisplay.HomeMenu) as Menu_HomeMenu).ClearEvolvedItem();

        isFinishedDrawing = true;
        Bark.Event(new string[] { "PLAYER", "EVOLVE", "ENTER", DateTime.UtcNow.ToString() });
    }

    public override void ReceiveEvent(MenuEventParam param)
    {
        if (isShowing)
        {
            if (param.eventType == MenuEvents.ButtonClicked)
            {
                // A click on an item box selects it and returns early, so the base handler never
                // sees it; the big button and any other sender fall through to base.ReceiveEvent.
                ItemMenuBox selectedItemBox = param.sender.gameObject.GetComponent<ItemMenuBox>();
                if (selectedItemBox != null)
                {
                    lastSelectedBox = selectedItemBox;
                    OnAvatarPartSelected(selectedItemBox);
                    return;
                }
                // Else if we have pressed the evolve button
                else if (param.sender.gameObject == sharedInventoryUI.bigButton)
                {
                    OnEvolveItemButtonPressed();
                }
            }
            base.ReceiveEvent(param);
        }
    }

    public override void Exit()
    {
        base.Exit();
        // The countdown is started by name, so it has to be stopped by the same string; this keeps
        // it from ticking after the menu closes.
        base.StopCoroutine("ShowTimeRemainingCo");
        Bark.Event(new string[] { "PLAYER", "EVOLVE", "EXIT", DateTime.UtcNow.ToString() });
    }

    public override void OnAvatarMainFilterActivated()
    {
        base.OnAvatarMainFilterActivated();
        UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveArrow, true);
        UIUtils.SetUIWidgetRecursively(sharedInventoryUI.avatarBackdrop, false);
        MainMenu.avatarStage.ShowStageMirror(false);
    }

    public override void OnAvatarFilterActivated(GameObject pressedFilter)
    {
        base.OnAvatarFilterActivated(pressedFilter);

        // The box and bar graph are reset first. If a part is evolving, it is then selected and
        // redrawn; otherwise the graph stays empty and the button background stays hidden.
        sharedInventoryUI.evolveItemBox.SetEmptyBox();
        UIUtils.SetUIWidgetRecursively(sharedInventoryUI.barGraph.gameObject, true);
        isItemEvolving = IsAnyItemEvolving();
        sharedInventoryUI.menuCycler.CycleInventoryAvatarParts(avatarPartFilter);

        if (isItemEvolving)
        {
            NWAvatarPartsData itemCurrentlyBeingEvolved = GetEvolvingItem();
            // Later code reads lockTillDate from lastSelectedItem, both for the gem cost and for
            // the countdown, so the evolving part must be stored here.
            lastSelectedItem = itemCurrentlyBeingEvolved;
            DrawEvolvingPartMenu(itemCurrentlyBeingEvolved);
        }
        else
        {
            sharedInventoryUI.barGraph.DrawEmptyBarGraph();
            UIUtils.SetUIWidgetRecursively(sharedInventoryUI.buttonBackground, false);
        }
    }

    private void DrawEvolvingPartMenu(NWAvatarPartsData evolvingPart)
    {
        sharedInventoryUI.evolveItemBox.Purge();
        sharedInventoryUI.evolveItemBox.FillItemBox(evolvingPart);
        // Reached with isItemEvolving already true, so the button shows the gem skip cost and
        // starts the live countdown.
        ShowBigRedEvolveButton(evolvingPart);
        sharedInventoryUI.barGraph.DrawAvatarPartStats(evolvingPart);
        sharedInventoryUI.menuCycler.OnAvatarPartEvolved(evolvingPart);
    }

    public override void OnAvatarPartSelected(ItemMenuBox selectedItem)
    {

        // Can't select a new item to evolve while one is already evolving
        if (!isItemEvolving)
        {
            sharedInventoryUI.menuCycler.OnItemBoxSelected(selectedItem);
            NWRefAvatarPartData selectedPartRef = selectedItem.GetSelectedAvatarRef();
            if (selectedPartRef != null)
            {
                lastSelectAvatarRef = selectedPartRef;
                lastSelectedItem = selectedItem.GetSelectedAvatarPart();
                sharedInventoryUI.evolveItemBox.SetEmptyBox();
                sharedInventoryUI.evolveItemBox.FillItemBox(lastSelectedItem as NWAvatarPartsData);
                // An empty evolveID marks the last tier. Such a part gets the max reached button
                // and its current stats instead of a preview of its evolved stats.
                if (lastSelectAvatarRef.evolveID != ObjectId.Empty)
                {
                    ShowBigRedEvolveButton(lastSelectedItem as NWAvatarPartsData);
                    sharedInventoryUI.barGraph.DrawAvatarPartEvolvedStats(lastSelectedItem as NWAvatarPartsData);
                }
                else
                {
                    ShowBigRedMaxReachedButton();
                    sharedInventoryUI.barGraph.DrawAvatarPartStats(lastSelectedItem as NWAvatarPartsData);
                }
            }
        }
    }

    private void ShowBigRedEvolveButton(NWAvatarPartsData partToEvolve)
    {
        UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, true);
        sharedInventoryUI.bigButtonLblTop.enabled = true;
        sharedInventoryUI.bigButtonLblMid.enabled = false;
        sharedInventoryUI.bigButtonLblBottom.enabled = true;
        // Not evolving: shows the coin cost and the full duration from the evolve table. Evolving:
        // shows the gem cost to skip and starts a countdown to lockTillDate.
        if (!isItemEvolving)
        {
            sharedInventoryUI.bigButtonLblTop.text = Localization.instance.Localize("ID_EVOLVE_FOR");
            NWRefEvolveData evolveData = GetEvolveData(partToEvolve, lastSelectAvatarRef);
            UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveTimer, true);
            // This only writes a fixed duration label, since no coroutine runs on this path; the
            // value also lands in evolveTime.
            ShowTimeRemaining(evolveData.costTime);
            sharedInventoryUI.bigButtonLblBottom.text = ":img_coin:" + evolveData.costCoins.ToString("N0");
        }
        else
        {
            sharedInventoryUI.bigButtonLblTop.text = Localization.instance.Localize("ID_FINISH_FOR");
            sharedInventoryUI.bigButtonLblBottom.text = ":img_gem:" + GetGemCostToSkip(lastSelectedItem as NWAvatarPartsData).ToString("N0");
            UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveTimer, true);
            // Remaining seconds by the server clock; for example, a lockTillDate 90 minutes ahead
            // gives 5400.
            evolveTime = (float)((lastSelectedItem as NWAvatarPartsData).lockTillDate - ServerTime.Now()).TotalSeconds;
            base.StartCoroutine("ShowTimeRemainingCo");
        }
        UIUtils.SetUIWidgetRecursively(sharedInventoryUI.buttonBackground, true);
    }

    private void ShowBigRedMaxReachedButton()
    {
        UIUtils.SetUIWidgetRecursively(sharedInventoryUI.bigButton, true);
        sharedInventoryUI.bigButtonLblTop.enabled = false;
        sharedInventoryUI.bigButtonLblMid.enabled = true;
        sharedInventoryUI.bigButtonLblBottom.enabled = false;
        sharedInventoryUI.bigButtonLblMid.text = Localization.instance.Localize("ID_MAX_REACHED");
        // The collider stays off until ShowBigRedEvolveButton turns the whole button back on.
        sharedInventoryUI.bigButton.collider.enabled = false;
        UIUtils.SetUIWidgetRecursively(sharedInventoryUI.buttonBackground, true);
    }

    private void OnEvolveItemButtonPressed()
    {
        NWAvatarPartsData selectedAvatarPart = lastSelectedItem as NWAvatarPartsData;
        if (!isItemEvolving)
        {
            base.StartCoroutine(EvolveItemCo(selectedAvatarPart, GetEvolveData(selectedAvatarPart, lastSelectAvatarRef)));
        }
        else
        {
            base.StartCoroutine(FinishEvolvingCo());
        }
    }

    IEnumerator EvolveItemCo(NWAvatarPartsData itemToEvolve, NWRefEvolveData evolveData)
    {
        // Example: with 500 coins and a cost of 800, 500 - 800 is negative, so the shortfall popup
        // shows, and a confirmed choice opens the money shop instead of evolving.
        if (Player.Data.countCoins - evolveData.costCoins < 0)
        {
            PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, Localization.instance.Localize("ID_NOT_ENOUGH_CASH_HEADER"), Localization.instance.Localize("ID_NOT_ENOUGH_CASH_BODY"));
            // Yields once per frame until the popup reports a decision.
            while (!PopupManager.DecisionMade())
            {
                yield return Globals.waitForEndOfFrame;
            }
            if (PopupManager.GetDecision())
            {
                MenuManager.Instance.ShowMenu(MenusToDisplay.MoneyShop, "money");
            }
        }
        else
        {
            string confirmMessage = (string.Format(Localization.instance.Localize("ID_EVOLVE_CONFIRM"), Localization.instance.Localize(lastSelectAvatarRef.name), evolveData.costCoins.ToString("N0")));
            // An equipped part gets an extra notice in the popup and is unequipped before the
            // request is sent.
            if (Player.Data.equippedAvatarItems.Contains(itemToEvolve._id))
            {
                confirmMessage += "\n" + Localization.instance.Localize("ID_EVOLVE_UNEQUIP_NOTICE");
            }
            PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, Localization.instance.Localize("ID_BUY"), confirmMessage);
            while (!PopupManager.DecisionMade())
            {
                yield return Globals.waitForEndOfFrame;
            }
            if (PopupManager.GetDecision())
            {
                if (Player.Data.equippedAvatarItems.Contains(itemToEvolve._id))
                {
                    UnEquipAvatarPart(itemToEvolve);
                }

                NWEvolveParams evolveParams = new NWEvolveParams();
                evolveParams.baseID = itemToEvolve._id;
                evolveParams.accountID = Player.Data._id;
                NWEvolve evolveSendObject = new NWEvolve();
                evolveSendObject.Send(evolveParams, itemToEvolve.refID);
                // Polls the reply each frame; with any error code the menu is left unchanged.
                while (!evolveSendObject.replyReceived)
                {
                    yield return Globals.waitForEndOfFrame;
                }

                if (evolveSendObject.reply.errorCode == ErrorCode.SUCCESS)
                {
                    OnItemEvolved(itemToEvolve);
                }
            }
        }
        yield return Globals.waitForEndOfFrame;
    }

    private void OnItemEvolved(NWAvatarPartsData evolvedItem)
    {
        // The flag is set before redrawing, so DrawEvolvingPartMenu's button shows the skip cost
        // and starts the countdown.
        isItemEvolving = true;
        DrawEvolvingPartMenu(evolvedItem);
    }

    IEnumerator FinishEvolvingCo()
    {
        // Computed once and reused for both the balance check and the confirmation text.
        int gemCost = GetGemCostToSkip(lastSelectedItem as NWAvatarPartsData);
        if (Player.Data.countGems - gemCost < 0)
        {
            PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, Localization.instance.Localize("ID_NOT_ENOUGH_CASH_HEADER"), Localization.instance.Localize("ID_NOT_ENOUGH_CASH_BODY"));
            while (!PopupManager.DecisionMade())
            {
                yield return Globals.waitForEndOfFrame;
            }
            if (PopupManager.GetDecision())
            {
                MenuManager.Instance.ShowMenu(MenusToDisplay.MoneyShop, "money");
            }
        }
        else
        {
            PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, Localization.instance.Localize("ID_EVOLVE"), string.Format(Localization.instance.Localize("ID_EVOLVE_SKIP_CONFIRM"), gemCost.ToString("N0")));
            while (!PopupManager.DecisionMade())
            {
                yield return Globals.waitForEndOfFrame;
            }
            if (PopupManager.GetDecision())
            {
                NWEvolveParams evolveParams = new NWEvolveParams();
                evolveParams.baseID = lastSelectedItem._id;
                evolveParams.accountID = Player.Data._id;
                NWEvolveSkip evolveSkipObj = new NWEvolveSkip();
                evolveSkipObj.Send(evolveParams);
                while (!evolveSkipObj.replyReceived)
                {
                    yield return Globals.waitForEndOfFrame;
                }
                // Only a successful skip unlocks the menu; otherwise the part stays locked.
                if (evolveSkipObj.reply.errorCode == ErrorCode.SUCCESS)
                {
                    UnlockMenu();
                }
            }
        }
        yield return Globals.waitForEndOfFrame;
    }

    private NWRefEvolveData GetEvolveData(NWAvatarPartsData itemToEvolve, NWRefAvatarPartData itemToEvolveRef)
    {
        // Linear scan for the first table entry whose level equals the part's current level and
        // whose rarity matches the reference part.
        foreach (NWRefEvolveData evolveData in InventoryManager.Inventory.evolveRef.Values)
        {
            if (evolveData.level == itemToEvolve.levelOrCount && evolveData.rarity == itemToEvolveRef.rarity)
            {
                return evolveData;
            }
        }

        // With no match, an entry with very large coin and time costs is returned, so no ordinary
        // coin balance passes the check in EvolveItemCo.
        return new NWRefEvolveData { costCoins = 999999999, costTime = 999999999 };
    }

    public override void SetMenuHeader(string header)
    {
        // The header argument is not used; the label always shows the localized evolve title.
        sharedInventoryUI.menuHeader.text = Localization.instance.Localize("ID_EVOLVE");
    }

    private void ShowTimeRemaining(float secondsRemaining)
    {
        evolveTime = secondsRemaining;
        TimeSpan timeSpan = TimeSpan.FromSeconds(secondsRemaining);
        // Shows the two largest units. For example, 93784 seconds shows as 1 day 2 hours, 5400 as
        // 1 hour 30 minutes, and 125 as 2 minutes 5 seconds.
        if (timeSpan.TotalDays >= 1)
        {
            sharedInventoryUI.evolveTimerLbl.text = string.Format(Localization.instance.Localize("ID_DAYS_HOURS"), timeSpan.Days.ToString("N0"), timeSpan.Hours.ToString("N0"));
        }
        else if (timeSpan.TotalHours >= 1)
        {
            sharedInventoryUI.evolveTimerLbl.text = string.Format(Localization.instance.Localize("ID_HOURS_MINS"), timeSpan.Hours.ToString("N0"), timeSpan.Minutes.ToString("N0"));
        }
        else
        {
            sharedInventoryUI.evolveTimerLbl.text = string.Format(Localization.instance.Localize("ID_MINS_SECS"), timeSpan.Minutes.ToString("N0"), timeSpan.Seconds.ToString("N0"));
        }
    }

    IEnumerator ShowTimeRemainingCo()
    {
        // Each pass recomputes the remaining time from lockTillDate, so a long wait cannot drift.
        // The loop also stops once the menu is hidden.
        while (evolveTime > 0 && isShowing)
        {
            evolveTime = (float)((lastSelectedItem as NWAvatarPartsData).lockTillDate - ServerTime.Now()).TotalSeconds; 
            ShowTimeRemaining(evolveTime);
            // Above a day (86400 seconds) the label shows days and hours, so hourly refreshes
            // suffice; above an hour it refreshes each minute, and below an hour each second.
            if (evolveTime > 86400)
            {
                // Subtracting the wait length lets the loop test predict expiry. For example, with
                // 0.6 seconds left, 0.6 - 1 is negative, so the loop ends after this one wait.
                evolveTime -= 3600;
                yield return waitForHour;
            }
            else if (evolveTime > 3600)
            {
                evolveTime -= 60;
                yield return waitForMinute;
            }
            else
            {
                evolveTime -= 1;
                yield return waitForSecond;
            }
        }        
        
        // Reached when time runs out or the menu is hidden; UnlockMenu checks isShowing itself
        // before redrawing.
        UnlockMenu();
    }

    public int GetGemCostToSkip(NWAvatarPartsData partToSkipEvolve)
    {
        // Gems per minute times whole minutes left, truncated by the int cast; for example, 90.7
        // minutes at 2 gems per minute costs 180.
        return MongoGlobals.costGemsPerMinute * (int)((lastSelectedItem as NWAvatarPartsData).lockTillDate - ServerTime.Now()).TotalMinutes;
    }

    private void UnlockMenu()
    {
        // Only a visible menu is redrawn, but the home menu's evolved item is cleared in both
        // cases.
        if (isShowing)
        {
            UIUtils.SetUIWidgetRecursively(sharedInventoryUI.evolveTimer, false);
            isItemEvolving = false;
            evolveTime = 0;
            base.StopCoroutine("ShowTimeRemainingCo");
            // Refreshes the cycler and the evolve box with the finished part before its reference
            // entry is looked up again.
            sharedInventoryUI.menuCycler.OnAvatarPartEvolved(lastSelectedItem as NWAvatarPartsData);
            sharedInventoryUI.evolveItemBox.Purge();
            sharedInventoryUI.evolveItemBox.FillItemBox(lastSelectedItem as NWAvatarPartsData);
            // After an evolve finishes, the evolved part shows its own next step, or max reached.
            lastSelectAvatarRef = InventoryManager.Inventory.avatarPartsRef[(lastSelectedItem as NWAvatarPartsData).refID];
            if (lastSelectAvatarRef.evolveID != ObjectId.Empty)
            {
                ShowBigRedEvolveButton(lastSelectedItem as NWAvatarPartsData);
            }
            else
            {
                ShowBigRedMaxReachedButton();
            }
        }
        (MenuManager.Instance.GetMenu(MenusToDisplay.HomeMenu) as Menu_HomeMenu).ClearEvolvedItem();
    }
}
