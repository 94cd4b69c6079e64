/*
 * Runs the in-level pause menu. It shows or hides its widget tree, sets up its navigation buttons
 * for the current tutorial progress and game mode, and turns button clicks into game-state
 * changes. Initialize caches the child objects that Enter and the stage-select handler rely on, so
 * it must run first. In multiplayer, stage select and home go through ConfirmForfeitCo, which
 * estimates the points lost, asks for confirmation and sends the forfeit. stateSwitchLock lets
 * only one leave or restart action start.
 */
using UnityEngine;
using System;
using System.Collections;
using Ixnonex.NinjaWarrior;
using Ixnonex.Shared;
using MongoDB.Bson;
using NinjaWarriorClassLib;



public class Menu_PauseMenu : Menu_Base
{
    private GameObject homeButton;
    private GameObject restartButton;
    private GameObject stageSelectButton;
    /// <summary>
    /// The enabled and disabled white-box children of the stage-select button are cached so Enter
    /// can swap them to show its state.
    /// </summary>
    private GameObject stageSelectBtnOn;
    private GameObject stageSelectBtnOff;

    /// <summary>
    /// Set before any stage-select, home or restart action, so later clicks on those buttons are
    /// ignored. It is cleared only when a forfeit is cancelled.
    /// </summary>
    bool stateSwitchLock = false;

    public Menu_PauseMenu() {}

    /// <summary>
    /// If a child path is renamed, FindChild returns null and reading .gameObject fails here. The
    /// whole menu is then hidden until Enter.
    /// </summary>
    public override void Initialize()
    {
        homeButton = transform.FindChild("pause_menu/btn_go_back_to_home").gameObject;
        restartButton = transform.FindChild("pause_menu/btn_restart").gameObject;
        stageSelectButton = transform.FindChild("pause_menu/btn_stage_select").gameObject;
        stageSelectBtnOn = stageSelectButton.transform.FindChild("spr_whitebox").gameObject;
        stageSelectBtnOff = stageSelectButton.transform.FindChild("spr_whitebox_disabled").gameObject;

        UIUtils.SetUIWidgetRecursively(this.gameObject, false);
    }

    public override void Enter(string opParams)
    {
        UIUtils.SetUIWidgetRecursively(this.gameObject, true);

        // Locked while tutorialProgress is 3 or less, or exactly 4 on level 3. For example,
        // progress 4 on level 2 is unlocked, and progress 4 on level 3 is locked.
        bool tutorialLocked = Globals.Player.Data.tutorialProgress <= 3 ||
            Globals.Player.Data.tutorialProgress == 4 && Globals.currentLevel == 3;
        // When locked, all three buttons lose their normal white box and their EventButton, so
        // clicks on them never reach ReceiveEvent.
        if (tutorialLocked)
        {
            UIUtils.SetUIWidgetRecursively(restartButton.transform.FindChild("spr_whitebox").gameObject, false);
            UIUtils.SetUIWidgetRecursively(stageSelectButton.transform.FindChild("spr_whitebox").gameObject, false);
            UIUtils.SetUIWidgetRecursively(homeButton.transform.FindChild("spr_whitebox").gameObject, false);
            homeButton.GetComponent<EventButton>().enabled = false;
            stageSelectButton.GetComponent<EventButton>().enabled = false;
            restartButton.GetComponent<EventButton>().enabled = false;
        }
        else
        {
            // When unlocked, only the disabled art is hidden. The stage-select EventButton is set
            // later in the mode branch, because multiplayer overrides it.
            UIUtils.SetUIWidgetRecursively(restartButton.transform.FindChild("spr_whitebox_disabled").gameObject, false);
            UIUtils.SetUIWidgetRecursively(stageSelectButton.transform.FindChild("spr_whitebox_disabled").gameObject, false);
            UIUtils.SetUIWidgetRecursively(homeButton.transform.FindChild("spr_whitebox_disabled").gameObject, false);
            homeButton.GetComponent<EventButton>().enabled = true;
            restartButton.GetComponent<EventButton>().enabled = true;
        }

        // Making sure that we don't show the disabled version of the resume button
        UIUtils.SetUIWidgetRecursively(transform.FindChild("pause_menu/btn_resume/lbl_resume_disabled").gameObject, false);
        UIUtils.SetUIWidgetRecursively(transform.FindChild("pause_menu/btn_resume/spr_whitebox_disabled").gameObject, false);

        // InGameUI.topBar also need to be disabled while this menu is up
        UIUtils.SetUIWidgetRecursively(InGameUI.topBar.gameObject, false);
        // In multiplayer, home becomes a forfeit button, restart is made unclickable and drawn
        // disabled, and stage select shows its disabled art regardless of tutorial state.
        if (Globals.mode == Mode.Multiplayer)
        {
            transform.FindChild("pause_menu/btn_go_back_to_home/lbl_go_back_to_home").GetComponent<UILabel>().text = "FORFEIT";
            UIButton restart = transform.FindChild("pause_menu/btn_restart").GetComponent<UIButton>();
            restart.collider.enabled = false;
            restart.UpdateColor(false, true);

            UIUtils.SetUIWidgetRecursively(stageSelectBtnOn, false);
            UIUtils.SetUIWidgetRecursively(stageSelectBtnOff, true);
            stageSelectButton.GetComponent<EventButton>().enabled = false;
        }
        else
        {
            // Single player restores the label, collider and color, since a multiplayer Enter may
            // have changed them on this same object.
            transform.FindChild("pause_menu/btn_go_back_to_home/lbl_go_back_to_home").GetComponent<UILabel>().text = "GO BACK TO HOME";
            UIButton restart = transform.FindChild("pause_menu/btn_restart").GetComponent<UIButton>();
            restart.collider.enabled = true;
            restart.UpdateColor(true, true);
            // For example, when tutorialLocked is true, the normal box is hidden and the disabled
            // box is shown.
            UIUtils.SetUIWidgetRecursively(stageSelectBtnOn, !tutorialLocked);
            UIUtils.SetUIWidgetRecursively(stageSelectBtnOff, tutorialLocked);
            // Re-enabled here, unless the tutorial locks it, because an earlier online visit turns
            // it off, and the menu object is reused.
            stageSelectButton.GetComponent<EventButton>().enabled = !tutorialLocked;
        }
    }

    public override void Update()
    {
    }

    public override void Exit()
    {
        // Hides this menu and the in-game top bar.
        UIUtils.SetUIWidgetRecursively(this.gameObject, false);

        UIUtils.SetUIWidgetRecursively(InGameUI.topBar.gameObject, false);
    }

    /// <summary>
    /// Dispatches on the clicking GameObject's name. Resume ignores stateSwitchLock and the
    /// tutorial check.
    /// </summary>
    public override void ReceiveEvent(MenuEventParam param)
    {
        if (param.eventType == MenuEvents.ButtonClicked)
        {
            if (param.sender.name == "btn_resume")
            {
                StateManager.Instance.Set(GameStates.ChallengeMain);
                MenuManager.Instance.ShowMenu(MenusToDisplay.InGameUI, string.Empty);
            }
            else if (param.sender.name == "btn_stage_select" && !stateSwitchLock &&
                     Globals.Player.Data.tutorialProgress != 1)
            {
                // Reached only when no switch has started and tutorialProgress is not 1. Raising
                // the lock first means repeated taps during loading, or while the forfeit popup is
                // open, are ignored.
                stateSwitchLock = true;
                if (Globals.mode == Mode.Multiplayer) {
                    StartCoroutine(ConfirmForfeitCo());
                }
                else
                {

                    // The analytics event name combines the player id with the loaded scene index.
                    FlurryBinding.logEvent(Globals.Player.Data._id + "_Stage_Select_from_Level_" + Application.loadedLevel.ToString(), false);

                    // Tells MainMenu which screen to open after loading: special competition
                    // returns there, and every other mode goes to stage select.
                    if (Globals.mode == Mode.SpecialCompetition)
                        MainMenu.menuToReturnTo = MenusToDisplay.SpecialCompetition;
                    else
                        MainMenu.menuToReturnTo = MenusToDisplay.StageSelect;          

                    // Discards this level's Midoriyama loot progress before leaving, then clears
                    // boosts, and only then changes state.
                    RemoveMidoriyamaEntry();

                    // Clear active boosts
                    InventoryManager.BoostItems.ClearActiveBoosts();

                    StateManager.Instance.Set(GameStates.MainMenuLoading);
                }
            }
            else if (param.sender.name == "btn_go_back_to_home" && !stateSwitchLock &&
                     Globals.Player.Data.tutorialProgress != 1)
            {
                stateSwitchLock = true;
                if (Globals.mode == Mode.Multiplayer) {
                    StartCoroutine(ConfirmForfeitCo());
                } 
                else
                {
                    FlurryBinding.logEvent(Globals.Player.Data._id + "_Quit_Level_" + Application.loadedLevel.ToString(), false);

                    RemoveMidoriyamaEntry();

                    // Clear active boosts
                    InventoryManager.BoostItems.ClearActiveBoosts();

                    // Home exits always return to the home menu, whatever the mode.
                    MainMenu.menuToReturnTo = MenusToDisplay.HomeMenu;
                    StateManager.Instance.Set(GameStates.MainMenuLoading);
                }
            }
            else if (param.sender.name == "btn_restart" && !stateSwitchLock)
            {
                // Restart has no tutorial check. Unlike stage select and home, it logs no event
                // and keeps active boosts before reloading the challenge. In multiplayer its
                // collider is off, so this branch comes only from single-player modes.
                stateSwitchLock = true;
                RemoveMidoriyamaEntry();

                StateManager.Instance.Set(GameStates.ChallengeLoading);
            }
        }
    }

    /// <summary>
    /// Acts only when the current theme's current level is flagged as Midoriyama. It empties the
    /// found coin and item sets, clears the level's loot data and removes the stored entry.
    /// </summary>
    private void RemoveMidoriyamaEntry()
    {
        if (Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex]. levels[Globals.currentLevel].midoriyama)
        {
            // Reset LootManager.currLevelLootFoundData to null
            LootManager.Instance.coinPosIDsFound.Clear();
            LootManager.Instance.itemNamesFound.Clear();
            LootManager.Instance.itemPosIDsFound.Clear();
            LootManager.Instance.CurrLevelLootFoundData = null;
            
            // Remove Midoriyama entry
            LootManager.Instance.RemoveCurrentMidoriyameEntry();
        }
    }

    /// <summary>
    /// Totals the stats of the player and the opponent, turns the difference into the point loss
    /// shown in the confirmation popup, then waits frame by frame for the player's choice.
    /// </summary>
    IEnumerator ConfirmForfeitCo()
    {
        double playerStatTotal = 0;
        double opponentStatTotal = 0;

        // Player boost IDs index boostsRef directly, so every active boost must exist in the
        // reference data. Opponent IDs, by contrast, are checked below.
        foreach (ObjectId boostRefID in Globals.Player.activeBoostsRef)
        {
            foreach (double stat in InventoryManager.Inventory.boostsRef[boostRefID].statBoostValue)
            {
                playerStatTotal += stat;
            }
        }

        foreach (ObjectId avatarID in Globals.Player.Data.equippedAvatarItems)
        {
            NWAvatarPartsData part = InventoryManager.AvatarParts.Part(avatarID);
            if (part != null)
            {
                NWRefAvatarPartData partRef = InventoryManager.Inventory.avatarPartsRef[part.refID];
                // Stat arrays are indexed by level minus one. A level-1 part reads index 0, and a
                // level of 0 would be out of range.
                playerStatTotal += partRef.dexterity[part.levelOrCount - 1];
                playerStatTotal += partRef.endurance[part.levelOrCount - 1];
                playerStatTotal += partRef.jump[part.levelOrCount - 1];
                playerStatTotal += partRef.speed[part.levelOrCount - 1];
                playerStatTotal += partRef.strength[part.levelOrCount - 1];
            }
        }

        // Opponent boosts and parts missing from the local reference data add nothing to the
        // total.
        foreach (ObjectId boostRefID in Globals.multiplayerOpponent.oppStageData.equippedBoosts)
        {
            if (InventoryManager.Inventory.boostsRef.ContainsKey(boostRefID))
            {
                foreach (double stat in InventoryManager.Inventory.boostsRef[boostRefID].statBoostValue)
                {
                    opponentStatTotal += stat;
                }
            }
        }

        foreach (NWEquippedAvatarPart part in Globals.multiplayerOpponent.oppStageData.equippedParts)
        {
            if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(part.partRefId))
            {
                NWRefAvatarPartData partRef = InventoryManager.Inventory.avatarPartsRef[part.partRefId];
                opponentStatTotal += partRef.dexterity[part.partLevel - 1];
                opponentStatTotal += partRef.endurance[part.partLevel - 1];
                opponentStatTotal += partRef.jump[part.partLevel - 1];
                opponentStatTotal += partRef.speed[part.partLevel - 1];
                opponentStatTotal += partRef.strength[part.partLevel - 1];
            }
        }

        string loseNP = string.Empty;
        // The difference is scaled by 100. For example, opponent 12.5 and player 11.0 give 150.
        // The loop takes the reward at the first threshold at or above that value. With thresholds
        // -100, 0, 100 and 200, 150 picks the fourth reward, while 250 passes every threshold and
        // takes the last reward. The reward list must be at least as long as the threshold list.
        double statDiff = (opponentStatTotal - playerStatTotal) * 100.0;
        for (int i = 0; i < Globals.MongoGlobals.mpNPStatDiff.Count; ++i)
        {
            if (statDiff <= Globals.MongoGlobals.mpNPStatDiff[i])
            {
                loseNP = Globals.MongoGlobals.mpNPStatDiffReward[i].ToString();
                break;
            }

            if (i == Globals.MongoGlobals.mpNPStatDiff.Count - 1)
            {
                loseNP = Globals.MongoGlobals.mpNPStatDiffReward[Globals.MongoGlobals.mpNPStatDiffReward.Count - 1].ToString();
            }
        }

        // The localized confirm text receives loseNP as its format argument.
        PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, Localization.instance.Localize("ID_FORFEIT"), string.Format(Localization.instance.Localize("ID_FORFEIT_CONFIRM"), loseNP));
        while (!PopupManager.DecisionMade())
            yield return Globals.waitForEndOfFrame;

        if (PopupManager.GetDecision())
        {
            // The forfeit is sent, then the coroutine waits until the network loading screen is no
            // longer pending before leaving the level.
            NWForfeit forfeit = new NWForfeit();
            forfeit.Send();
            while (NetworkLoadingScreen.isPending())
                yield return Globals.waitForEndOfFrame;

            FlurryBinding.logEvent(Globals.Player.Data._id + "_Quit_Level_" + Application.loadedLevel.ToString(), false);

            // Clear active boosts
            InventoryManager.BoostItems.ClearActiveBoosts();

            // The opponent timer is dropped so nothing from this match carries into the main menu.
            Globals.OpponentTimer = null;
            MainMenu.menuToReturnTo = MenusToDisplay.HomeMenu;
            StateManager.Instance.Set(GameStates.MainMenuLoading);
        } else {
            // On cancel, the lock is released so the pause buttons respond again.
            stateSwitchLock = false;
        }
    }
}
