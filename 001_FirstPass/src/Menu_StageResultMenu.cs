/*
 * Drives the stage results screen shown after a run. Initialize caches the child widgets once and
 * hides them; Enter stops the run timer, picks a single-player or multiplayer layout and starts
 * AddLeaderboardEntryCo, which posts the course time, waits for the reply, fills the time and
 * reward labels through BeatTimeCalc and FillLabelsSP, and may hand items to the reward popup.
 * Update then polls the shared flags rewardReceived and uiShown, redraws the screen through
 * ShowStageResultMenu after a reward or level-up popup closes, and runs TutorialCheck once.
 * ReceiveEvent maps bottom-bar button names to the next main menu and ends each button click with
 * Exit, which clears the cached results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using Ixnonex;
using NinjaWarriorClassLib;
using System.Linq;
using Ixnonex.Shared;

public class Menu_StageResultMenu : Menu_Base {

    #region Local vars

    GameObject                      singlePlayerReward;
    GameObject                      multiPlayerReward;
    GameObject                      specialCompReward;  //Special Competition

    GameObject                      singleStars;
    /// <summary>
    /// Three filled-star sprites: index 0 is under star_1, index 1 under star_2 and index 2 under
    /// star_3. Index i lights when the run time is within targetTimes[i].
    /// </summary>
    GameObject[]                    filledStars;
    GameObject                      multiLoseWin;
    GameObject                      scCurrentRank;      //Special Competition

    GameObject                      newRecordStamp;
    GameObject                      bottomBar;
    GameObject                      btnAnotherOpp;
    GameObject                      btnMPMenu;  // Multiplayer Menu
    GameObject                      btnNext;
    GameObject                      btnSelectStage;
    UILabel                         lblCostAnotherOpp;
    UILabel                         lblReplay;
    UILabel                         lblCostRematch;
    /// <summary>
    /// Local position of the replay label as laid out in the scene, saved so that each layout can
    /// move the label and Multiplayer can put it back.
    /// </summary>
    Vector3                         posLblReplay;
    GameObject                      btnNextOn, btnNextOff;

    UILabel                         bestTime;
    UILabel                         bestTimeFront;
    UILabel                         stageTime;
    UILabel                         expEarnedLbl;
    UILabel                         coinsEarnedLbl;
    UILabel                         youGotLBL;          // Multiplayer
    UILabel                         ninjaPtsEarnedLblSP;
    UILabel                         ninjaPtsEarnedLblMP;
    UILabel                         beatBestTimeByLbl;
    UILabel                         gemPoolLbl;         // Special Competition
    UILabel                         winningsLbl;        // Special Competition
    UILabel                         participantsLbl;    // Special Competition

    Transform                       homeMenuBtn;

    /// <summary>
    /// Set to true only by TutorializeButtons and TutorialCheck. While it is false, Update keeps
    /// calling TutorialCheck on a shown single-player screen.
    /// </summary>
    public  bool                    isDoneLoading   { get; private set; }
    /// <summary>
    /// Turns true at the end of AddLeaderboardEntryCo. Update ignores clicks and re-show requests
    /// until then.
    /// </summary>
    bool                            rewardReceived;

    /// <summary>
    /// False while a reward or level-up popup has hidden this screen. Update sets it back to true
    /// when it calls ShowStageResultMenu.
    /// </summary>
    bool                            uiShown;
    /// <summary>
    /// Guards the LevelChange subscription so that repeated Enter calls add the LevelUp handler
    /// only once. OnDestroy resets it.
    /// </summary>
    private bool                    levelupAdded;
    
    private Dictionary<string, string>
                                    stageResultsDic;
    private Menu_RewardPopup        rewardMenu;
    private Menu_LevelUpPopup       levelUpPopup;
    /// <summary>
    /// Request object for the posted course time. It is assigned only when AddLeaderboardEntryCo
    /// posts a time, and later code reads its reply for rewards, the old best time and the ranking.
    /// </summary>
    private NWAddLeaderboardEntry   addEntryObj = null;

    /// <summary>
    /// True for the "sp" parameter or for Special Competition mode. Nearly every layout branch
    /// below keys off this flag rather than off Globals.mode alone.
    /// </summary>
    private bool                    isSinglePlayer;


    #endregion

    #region Functions


    /// <summary>
    /// Resolves every widget by its path under this menu once. A missing path makes FindChild
    /// return null, so the following .gameObject or GetComponent call throws here instead of later.
    /// </summary>
    public override void Initialize()
    {
        isDoneLoading = false;

        singlePlayerReward  = transform.FindChild("sp_rewards").gameObject;
        multiPlayerReward   = transform.FindChild("mp_rewards").gameObject;
        specialCompReward   = transform.FindChild("sc_rewards").gameObject;     //Special Competition

        singleStars         = transform.FindChild("center_box/sp_stars").gameObject;
        // The star group's anchor is bound to the in-game UI camera so it positions itself against
        // that view.
        singleStars.GetComponent<UIAnchor>().uiCamera = InGameUI.inGameBase.FindChild("UICamera").camera;
        filledStars         = new GameObject[3];
        filledStars[0]      = singleStars.transform.FindChild("star_1/spr_star").gameObject;
        filledStars[1]      = singleStars.transform.FindChild("star_2/spr_star").gameObject;
        filledStars[2]      = singleStars.transform.FindChild("star_3/spr_star").gameObject;
        multiLoseWin        = transform.FindChild("mp_youwin_lose").gameObject;
        scCurrentRank       = transform.FindChild("sc_current_rank").gameObject;     //Special Competition

        newRecordStamp      = transform.FindChild("center_box/spr_stamp_new_record").gameObject;
        bottomBar           = transform.FindChild("btn_bottom").gameObject;

        // these buttons would swap between single player and multiplayer specific functions
        btnAnotherOpp       = bottomBar.transform.FindChild("btn_another_opponent").gameObject;
        btnMPMenu           = bottomBar.transform.FindChild("btn_multiplayer_menu").gameObject;
        btnNext             = bottomBar.transform.FindChild("btn_next").gameObject;
        btnSelectStage      = bottomBar.transform.FindChild("btn_select_stage").gameObject;

        lblCostAnotherOpp   = btnAnotherOpp.transform.FindChild("lbl_cost").GetComponent<UILabel>();
        lblReplay           = bottomBar.transform.FindChild("btn_replay/lbl_replay").GetComponent<UILabel>();
        // Captured before any layout code moves the label. Both Enter and ShowStageResultMenu copy
        // its x and z and either keep or zero the y.
        posLblReplay        = lblReplay.transform.localPosition;
        lblCostRematch      = bottomBar.transform.FindChild("btn_replay/lbl_cost").GetComponent<UILabel>();
        btnNextOn           = btnNext.transform.FindChild("spr_whitebox_off").gameObject;
        btnNextOff          = btnNext.transform.FindChild("spr_whitebox_disabled").gameObject;

        // Cost labels are the icon token followed by the amount, read once here. A cost change
        // after Initialize is not reflected until the next Initialize.
        lblCostAnotherOpp.text  = ":img_coin:" + Globals.GetRandomOpponentCost().ToString();
        lblCostRematch.text     = ":img_gem:" + Globals.MongoGlobals.randomOpponentRematchGemCost.ToString();

        bestTime            = transform.FindChild("center_box/lbl_best_time").GetComponent<UILabel>();
        bestTimeFront       = transform.FindChild("center_box/lbl_your_best_time").GetComponent<UILabel>();
        stageTime           = transform.FindChild("center_box/lbl_countTimepassed").GetComponent<UILabel>();
        expEarnedLbl        = transform.FindChild("sp_rewards/bar_exp/lbl_countExp").GetComponent<UILabel>();
        coinsEarnedLbl      = transform.FindChild("sp_rewards/bar_coins/lbl_countCoin").GetComponent<UILabel>();
        ninjaPtsEarnedLblSP = transform.FindChild("sp_rewards/bar_ninja_points/lbl_countNinjaPoint").GetComponent<UILabel>();
        ninjaPtsEarnedLblMP = multiPlayerReward.transform.FindChild("bar_ninja_points/lbl_countNinjaPoint").GetComponent<UILabel>();
        beatBestTimeByLbl   = transform.FindChild("center_box/lbl_time_compared_from_last_best_time").GetComponent<UILabel>();
        gemPoolLbl          = specialCompReward.transform.FindChild("bar_gem_pool/lbl_countGem").GetComponent<UILabel>();
        winningsLbl         = specialCompReward.transform.FindChild("bar_potential_winning/lbl_countGem").GetComponent<UILabel>();
        participantsLbl     = specialCompReward.transform.FindChild("bar_total_participants/lbl_countTotalParticipants").GetComponent<UILabel>();

        youGotLBL           = multiPlayerReward.transform.FindChild("lbl_you_got").GetComponent<UILabel>();

        // Everything starts hidden. Enter is what shows the screen.
        UIUtils.SetUIWidgetRecursively(gameObject, false);
        levelupAdded = false;
    }

    /// <summary>
    /// Sets up the first layout for this visit. Note that Multiplayer mode entered with "sp" takes
    /// the single-player branch, and its button block then shows the rematch layout.
    /// </summary>
    public override void Enter(string opParams)
    {
        isDoneLoading = false;
        rewardReceived = false;
        uiShown = true;

        // Special Competition counts as single player whatever opParams says.
        if (opParams == "sp" || (Globals.mode == Mode.SpecialCompetition))
        {
            isSinglePlayer = true;
        }
        else
        {
            isSinglePlayer = false;
        }

        // Both popups are looked up on every Enter. Update and the coroutine dereference them
        // without null checks, so they must be registered with MenuManager.
        rewardMenu = MenuManager.Instance.GetMenu(MenusToDisplay.RewardPopup) as Menu_RewardPopup;
        levelUpPopup = MenuManager.Instance.GetMenu(MenusToDisplay.LevelUpPopup) as Menu_LevelUpPopup;

        if (!levelupAdded) 
        {
            Globals.Player.LevelChange += LevelUp;
            levelupAdded = true;
        }

        isShowing = true;
        // The timer is stopped before its value is shown and before the coroutine reads it for the
        // leaderboard entry, so all later time comparisons use the same final value.
        Globals.PlayerTimer.Stop();

        UIUtils.SetUIWidgetRecursively(this.gameObject, true);
        stageTime.text = Globals.PlayerTimer.ToString();

        UIUtils.SetUIWidgetRecursively(TopBar.instance.gameObject, true);
        TopBar.instance.ShowBanner(false);
        TopBar.instance.ShowBackArrow(false);
        TopBar.instance.ShowHomeButton(false);

        // Enter compares against Globals.tutorialCount here, while ShowStageResultMenu uses the
        // literal 4 for the same grey-out.
        if (Globals.Player.Data.tutorialProgress <= Globals.tutorialCount) 
        {
            TopBar.instance.GreyTopBar(true);
        }

        // The stamp starts hidden; BeatTimeCalc turns it on only for a new single-player record.
        UIUtils.SetUIWidgetRecursively(newRecordStamp, false);

        // showing/setting stuff that applies to Multiplayer
        if (!isSinglePlayer)
        {            
            UIUtils.SetUIWidgetRecursively(singlePlayerReward, false);
            UIUtils.SetUIWidgetRecursively(specialCompReward, false);
            UIUtils.SetUIWidgetRecursively(singleStars, false);
            UIUtils.SetUIWidgetRecursively(scCurrentRank, false);
            // The whole bottom bar is hidden in the multiplayer layout, so none of its buttons can
            // be clicked there.
            UIUtils.SetUIWidgetRecursively(bottomBar, false);

            if (Globals.mode == Mode.Friends)
            {
                bestTimeFront.text = Localization.instance.Localize("ID_FRIENDS_BEST_TIME");
            }
            else if (Globals.mode == Mode.Multiplayer)
            {
                bestTimeFront.text = Localization.instance.Localize("ID_OPPONENTS_BEST_TIME");
            }

            // determine which image to draw, you won or lose
            long ticksTimer = TimeSpan.FromSeconds(Globals.PlayerTimer.GetCurrentTimeRaw()).Ticks;

            // Both sides are reduced to whole milliseconds before comparing. Example: a run of
            // 12.345 s gives 12345, and an opponent at 130,000,000 ticks gives 13000. Since 12345
            // <= 13000, the lose label is hidden and the win label stays. A tie also counts as a
            // win.
            if ((ticksTimer / TimeSpan.TicksPerMillisecond) <=
                    (Globals.multiplayerOpponent.oppStageData.courseTime / TimeSpan.TicksPerMillisecond) )
            {
                UIUtils.SetUIWidgetRecursively(multiLoseWin.transform.FindChild("lbl_you_lose").gameObject, false);
            }
            else
            {
                UIUtils.SetUIWidgetRecursively(multiLoseWin.transform.FindChild("lbl_you_win").gameObject, false);
            }
        }
        // Setting stuff that applies to Single Player
        else
        {
            UIUtils.SetUIWidgetRecursively(multiPlayerReward, false);
            UIUtils.SetUIWidgetRecursively(multiLoseWin, false);

            if (Globals.mode == Mode.SpecialCompetition)
            {
                UIUtils.SetUIWidgetRecursively(singlePlayerReward, false);
                UIUtils.SetUIWidgetRecursively(singleStars, false);
                // Special Competition shows the next button only in its disabled look, and its
                // collider is turned off so it cannot be clicked.
                UIUtils.SetUIWidgetRecursively(btnNextOn, false);
                btnNext.GetComponent<Collider>().enabled = false;
            }
            else
            {
                UIUtils.SetUIWidgetRecursively(btnNextOff, false);
                UIUtils.SetUIWidgetRecursively(specialCompReward, false);
                UIUtils.SetUIWidgetRecursively(scCurrentRank, false);

                // Stars are cleared here and lit later by FillLabelsSP once the result is known.
                foreach (GameObject star in filledStars)
                {
                    UIUtils.SetUIWidgetRecursively(star, false);
                }
            }

            // Set up buttons
            if (Globals.mode == Mode.Multiplayer)
            {
                UIUtils.SetUIWidgetRecursively(btnNext, false);
                UIUtils.SetUIWidgetRecursively(btnSelectStage, false);

                lblReplay.text = "REMATCH";
                lblReplay.transform.localPosition = posLblReplay;
            }
            else
            {
                UIUtils.SetUIWidgetRecursively(btnAnotherOpp, false);
                UIUtils.SetUIWidgetRecursively(btnMPMenu, false);
                UIUtils.SetUIWidgetRecursively(lblCostRematch.gameObject, false);

                lblReplay.text = "REPLAY";
                // Without the cost label the text moves to y 0; Multiplayer restores the saved
                // position.
                lblReplay.transform.localPosition = new Vector3(posLblReplay.x, 0, posLblReplay.z);
            }

            // This single-player layout overwrites the caption; the multiplayer branch above uses
            // localized captions instead.
            bestTimeFront.text = "YOUR BEST TIME:";
        }

        // Started before the achievement calls below; the coroutine runs across later frames while
        // Enter returns.
        StartCoroutine(AddLeaderboardEntryCo());
        string SetName = InventoryManager.AvatarParts.GetEquippedSetName();
        // An equipped avatar set is reported as used for this run, with the set name as the only
        // parameter and a count of 1.
        if (!string.IsNullOrEmpty(SetName))
        {
            Dictionary<string, string> dic = new Dictionary<string, string>(1);
            dic.Add("set", SetName);
            AchievementManager.Instance.OnAchievementAction(NinjaWarriorClassLib.Achievements.AchievementType.AvatarSetEquippedAndUsed, dic, 1);
        }
        AchievementManager.Instance.PushToServer();
    }

    /// <summary>
    /// Posts the run time, then fills the labels, waits for the pointer to be released and for any
    /// level-up popup to close, and may open the reward popup. It ends by setting rewardReceived,
    /// which lets Update continue.
    /// </summary>
    private IEnumerator AddLeaderboardEntryCo() {
        //accounting
        if (Globals.mode != Mode.Friends)
        {
            // Skips posting when results are already cached for this visit, so a repeated Enter
            // without Exit does not add a second entry.
            if (stageResultsDic == null)
            {
                NWRefLevelData courseData = Globals.GetCurrentLevel();
                addEntryObj = LeaderboardManager.Leaderboard.AddCourseTime(courseData, 
                                TimeSpan.FromSeconds(Globals.PlayerTimer.GetCurrentTimeRaw()).Ticks);

                // Polls once per frame until the server reply has arrived. There is no timeout, so
                // rewardReceived stays false until timeSet turns true.
                while (!addEntryObj.timeSet)
                {
                        yield return Globals.waitForEndOfFrame;
                }

                // determine if multiplayer you won or lose
                if (!isSinglePlayer)
                {
                    // The multiplayer caption depends on the sum of the base ninja-point reward
                    // (rewards[2]) and both multiplayer bonuses. Example: 5 + 0 + 0 gives "you
                    // got", while 0 + 0 + 0 gives "you lost".
                    if ((addEntryObj.reply.rewards[2] + 
                        addEntryObj.reply.mpNPStatDiffReward + 
                        addEntryObj.reply.mpNPTimeDiffReward) > 0)
                    {
                        youGotLBL.text = Localization.instance.Localize("ID_YOU_GOT");
                    }
                    else
                    {
                        youGotLBL.text = Localization.instance.Localize("ID_YOU_LOST");
                    }

                    ninjaPtsEarnedLblMP.text = addEntryObj.reply.mpNPStatDiffReward.ToString();
                    if (addEntryObj.reply.mpNPTimeDiffReward > 0)
                    {
                        // The time bonus is appended only when positive. Example: stat reward 12
                        // and time bonus 3 give "12 (+3 Time Bonus)".
                        ninjaPtsEarnedLblMP.text += " (+" +
                                                    addEntryObj.reply.mpNPTimeDiffReward.ToString() +
                                                    " Time Bonus)";
                    }
                }

                stageResultsDic = new Dictionary<string, string> ();
                // The reward array is read by position: index 3 is experience, 0 is coins and 2 is
                // ninja points. FillLabelsSP reads these three keys back.
                stageResultsDic.Add("expEarned", addEntryObj.reply.rewards[3].ToString());
                stageResultsDic.Add("coinsEarned", addEntryObj.reply.rewards[0].ToString());
                stageResultsDic.Add("ninjaPtsEarned", addEntryObj.reply.rewards[2].ToString());
            }
        }

        // In SinglePlayer mode, if the stage after this one is not unlocked on the leaderboard,
        // the next button is shown disabled and its collider is turned off.
        if (Globals.mode == Mode.SinglePlayer)
        {
            // Lock next stage display here if the next stage is not unlocked
            Pair<int, int> nextThemeLevel = Globals.GetNextLevel();
            // GetNextLevel returns a theme index in Item1 and a level index within that theme in
            // Item2. Both are used to index the current theme references.
            if (!LeaderboardManager.Leaderboard.StageUnlocked(
                    Globals.GetCurrentThemeRefs()[nextThemeLevel.Item1].levels[nextThemeLevel.Item2].levelID, nextThemeLevel.Item1))
            {
                UIUtils.SetUIWidgetRecursively(btnNextOn, false);
                UIUtils.SetUIWidgetRecursively(btnNextOff, true);
                btnNext.GetComponent<Collider>().enabled = false;
            }
        }

        //Set multiplayer text here
        if (Globals.mode == Mode.Friends)
        {
            ninjaPtsEarnedLblMP.text = "-";
        }

        // Labels are not filled while the primary button or touch is still held. rewardReceived is
        // still false during this wait, so Update cannot treat that held press as a dismissal.
        while (Input.GetMouseButton(0))
        {
                yield return Globals.waitForEndOfFrame;
        }

        // BeatTimeCalc runs before FillLabelsSP and reads addEntryObj for the old best time when a
        // reply exists.
        BeatTimeCalc();
        FillLabelsSP();

        // The reward popup is not opened while a level-up popup raised by LevelUp is still active.
        while (levelUpPopup.levelUpPopupActive)
        {
                yield return Globals.waitForEndOfFrame;
        }

        // determine if I should show reward popup or not
        if (addEntryObj != null)
        {
            if (isSinglePlayer)
            {
                List<string> rewardParams = new List<string>();

                // parse items
                // rewardParams[index].Split('|')[0] is name of reward
                // rewardParams[index].Split('|')[1] is type of item
                foreach (NWRewardItemData itemData in addEntryObj.reply.items)
                {
                    // Each entry is "name|type". For items, the name field is the reference id.
                    rewardParams.Add(itemData.item.itemRefID.ToString() + "|" + itemData.item.itemType.ToString());
                }
                foreach (NWLootContainer currency in addEntryObj.reply.currencyRewards)
                {
                    if (currency.type == LootType.Coin)
                    {
                        // Each entry is "name|type"; currency has no item type, so
                        // ItemType.Reward fills the second field.
                        rewardParams.Add(currency.moneyValue.ToString() + " coins|" + ItemType.Reward.ToString());
                    }
                    else if (currency.type == LootType.Gem)
                    {
                        rewardParams.Add(currency.moneyValue.ToString() + " gems|" + ItemType.Reward.ToString());
                    }
                }

                // With at least one reward, the popup takes over and this screen is hidden with
                // uiShown false. Update redraws it once rewardsToDisplay clears.
                if (rewardParams.Count > 0)
                {
                    rewardMenu.Enter(rewardParams);
                    UIUtils.SetUIWidgetRecursively(gameObject, false);
                    uiShown = false;
                }
            }
        }

        rewardReceived = true;
    }

    /// <summary>
    /// Chooses a reference time in ticks and fills the best-time label, the difference label and
    /// the new-record stamp. -1 marks "no reference time". A single-player run uses the old best
    /// time from the reply (or the stored personal time), and multiplayer uses the opponent's time.
    /// </summary>
    private void BeatTimeCalc()
    {
        long bestCourseTime;

        // first check for updated time, if yes then make it the best time
        // else, update your difference
        if (isSinglePlayer)
        {
            if (addEntryObj != null)
            {
                // The best time from before this run is used, so the run can be compared against
                // it even if the server has already replaced it.
                bestCourseTime = (long)addEntryObj.reply.oldBestCourseTime;
            }
            else
            {
                // this is used for "? based off previous level" time indicator
                bestCourseTime = LeaderboardManager.Leaderboard.GetPersonalLevelTime(Globals.GetCurrentLevel().levelID);
                // long.MaxValue is returned as the personal time when no time is recorded. It is
                // turned into the -1 marker used by the checks below.
                if (bestCourseTime == long.MaxValue)
                {
                    bestCourseTime = -1;
                }
            }
        }
        else
        {
            bestCourseTime = Globals.multiplayerOpponent.oppStageData.courseTime;
        }

        // A strictly faster time, or having no reference at all, takes this branch. Example: a
        // best of 150,000,000 ticks is 15000 ms, so a run of 14.2 s (14200 ms) qualifies, while
        // exactly 15000 ms does not.
        if (((long)(Globals.PlayerTimer.GetCurrentTimeRaw() * 1000) < bestCourseTime / TimeSpan.TicksPerMillisecond) 
            || bestCourseTime == -1)
        {
            if (isSinglePlayer)
            {
                if (bestCourseTime == -1)
                {
                    bestTime.text = "--:--:--";
                }
                else
                {
                    bestTime.text = Timer.GetStringFromTicks(bestCourseTime);
                }

                // Any single-player run in this branch gets the stamp, including a first run with
                // no earlier time.
                UIUtils.SetUIWidgetRecursively(newRecordStamp, true);
            }

            if (bestCourseTime != -1)
            {
                if (!isSinglePlayer)
                {
                    bestTime.text = Timer.GetStringFromTicks(bestCourseTime);
                }

                // The reference minus the run time, both in ticks. Example: 150,000,000 -
                // 142,000,000 = 8,000,000 ticks (0.8 s), shown with a leading minus.
                long timeDifference = bestCourseTime - TimeSpan.FromSeconds(Globals.PlayerTimer.GetCurrentTimeRaw()).Ticks;
                beatBestTimeByLbl.text = "-" + Timer.GetStringFromTicks(timeDifference);
            }
            else
            {
                bestTime.text = "--:--:--";
                // With no reference there is nothing to compare, so the difference label is
                // hidden. ShowStageResultMenu turns it back on before its own call here.
                UIUtils.SetUIWidgetRecursively(beatBestTimeByLbl.gameObject, false);
            }
        }
        else
        {
            // This branch never sees -1, so only a reference of zero or below is shown as dashes.
            if (bestCourseTime > 0)
            {
                bestTime.text = Timer.GetStringFromTicks(bestCourseTime);
            }
            else
            {
                bestTime.text = "--:--:--";
            }

            // A slower or equal run shows no difference text.
            beatBestTimeByLbl.text = string.Empty;
        }
    }

    //Using event so code isn't called on every update frame.
    private void LevelUp(NWPlayerLevelDataList levelDataList)
    {
        uiShown = false;
        if (gameObject != null)
        {
            UIUtils.SetUIWidgetRecursively(gameObject, false);
        }
        levelUpPopup.Enter(levelDataList);        
    }

    /// <summary>
    /// Lights stars for a normal single-player run, then fills either the Special Competition
    /// figures or the single-player reward labels from the cached results, with dashes when there
    /// are none.
    /// </summary>
    private void FillLabelsSP()
    {
        // Set star visibility
        NWRefLevelData courseData = Globals.GetCurrentLevel();

        if (isSinglePlayer && Globals.mode != Mode.SpecialCompetition)
        {
            // fill stars based on time it took to complete
            if ((long)(Globals.PlayerTimer.GetCurrentTimeRaw() * 1000) <= courseData.targetTimes[2] / TimeSpan.TicksPerMillisecond)
            {
                UIUtils.SetUIWidgetRecursively(filledStars[2], true);
            }

            if ((long)(Globals.PlayerTimer.GetCurrentTimeRaw() * 1000) <= courseData.targetTimes[1] / TimeSpan.TicksPerMillisecond)
            {
                UIUtils.SetUIWidgetRecursively(filledStars[1], true);
            }

            if ((long)(Globals.PlayerTimer.GetCurrentTimeRaw() * 1000) <= courseData.targetTimes[0] / TimeSpan.TicksPerMillisecond)
            {
                UIUtils.SetUIWidgetRecursively(filledStars[0], true);
            }
        }

        if (Globals.mode == Mode.SpecialCompetition)
        {
            participantsLbl.text = Globals.SpecialCompData.specialCompParticipants.ToString();
            // The gem pool is buy-in times participants. Example: 10 gems × 25 participants = 250.
            int gemPool          = Globals.SpecialCompRef.specialCompGemBuyIn * Globals.SpecialCompData.specialCompParticipants;
            gemPoolLbl.text      = gemPool.ToString();
            // A ranking that falls in neither the booby list nor any bracket keeps this 0.
            winningsLbl.text     = "0";

            if (Globals.SpecialCompRef.specialCompBracketsBooby.Contains(addEntryObj.reply.courseRanking))
            { 
                 // The cast to double keeps the percentage from being cut to zero by integer
                 // division. Example: 5 / 100.0 × 250 = 12.5, which truncates to 12.
                 winningsLbl.text = ((int)((double)Globals.SpecialCompRef.specialCompRewardPercentBooby / 100 * gemPool)).ToString();
            }
            else
            {
                // Brackets are read as upper rank limits in order, and the first one the ranking
                // fits wins. Example: brackets [1, 3, 10] and ranking 2 pick index 1 and its
                // percentage.
                for (int count = 0; count < Globals.SpecialCompRef.specialCompBrackets.Count; count++)
                {
                    if (addEntryObj.reply.courseRanking <= Globals.SpecialCompRef.specialCompBrackets[count])
                    {
                        winningsLbl.text = ((int)((double)Globals.SpecialCompRef.specialCompRewardPercent[count] / 100 * gemPool)).ToString();
                        break;
                    }
                }
            }
            // This reads addEntryObj.reply, which is assigned only when AddLeaderboardEntryCo has
            // posted a time.
            scCurrentRank.transform.FindChild("lbl_your_current_rank_number").GetComponent<UILabel>().text = addEntryObj.reply.courseRanking.ToString();
        // SP only
        }
        else if (stageResultsDic != null)
        {
            expEarnedLbl.text        = stageResultsDic["expEarned"];
            coinsEarnedLbl.text      = stageResultsDic["coinsEarned"];
            ninjaPtsEarnedLblSP.text = stageResultsDic["ninjaPtsEarned"];
        }
        else {
            expEarnedLbl.text = "-";
            coinsEarnedLbl.text = "-";
            ninjaPtsEarnedLblSP.text = "-";
        }
    }

    /// <summary>
    /// Runs each frame while the screen is showing. It redraws after popups close, handles a click
    /// once everything is settled, and otherwise runs the tutorial check until isDoneLoading is
    /// set.
    /// </summary>
    public override void Update()
    {
        if (isShowing)
        {
            // This re-show path covers screens hidden by the reward popup, by LevelUp, or by a
            // failed rematch payment.
            if (!rewardMenu.rewardsToDisplay && !levelUpPopup.levelUpPopupActive && rewardReceived && !uiShown) {
                uiShown = true;
                ShowStageResultMenu();
            }

            // A held primary button counts as a click only after results are in, no popup is up
            // and the screen is visible. isShowing turns false, so this fires once.
            if (Input.GetMouseButton(0) && !rewardMenu.rewardsToDisplay && 
                !levelUpPopup.levelUpPopupActive && rewardReceived && uiShown)
            {
                isShowing = false;
                if (isSinglePlayer)
                {
                }
                else
                {
                    // For a multiplayer result, the click re-enters whatever menu MenuManager
                    // reports as current, passing "sp".
                    MenuManager.Instance.GetCurrentMenu().Enter("sp");
                }
            }
            else if ((!rewardMenu.rewardsToDisplay) && (!levelUpPopup.levelUpPopupActive) && rewardReceived 
                && uiShown && isSinglePlayer && !isDoneLoading) {

                TutorialCheck();
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole layout after the screen was hidden: stars from scratch, top bar, panels
    /// for the mode, and the bottom buttons. It ends with BeatTimeCalc so the time labels match the
    /// stamp again.
    /// </summary>
    private void ShowStageResultMenu() {
        UIUtils.SetUIWidgetRecursively(gameObject, true);
        // Disable previous stars
        foreach (GameObject star in filledStars)
        {
            UIUtils.SetUIWidgetRecursively(star, false);
        }

        NWRefLevelData courseData = Globals.GetCurrentLevel();
        if ((long)(Globals.PlayerTimer.GetCurrentTimeRaw() * 1000) <= courseData.targetTimes[2] / TimeSpan.TicksPerMillisecond)
        {
            UIUtils.SetUIWidgetRecursively(filledStars[2], true);
        }

        if ((long)(Globals.PlayerTimer.GetCurrentTimeRaw() * 1000) <= courseData.targetTimes[1] / TimeSpan.TicksPerMillisecond)
        {
            UIUtils.SetUIWidgetRecursively(filledStars[1], true);
        }

        if ((long)(Globals.PlayerTimer.GetCurrentTimeRaw() * 1000) <= courseData.targetTimes[0] / TimeSpan.TicksPerMillisecond)
        {
            UIUtils.SetUIWidgetRecursively(filledStars[0], true);
        }

        UIUtils.SetUIWidgetRecursively(TopBar.instance.gameObject, true);
        TopBar.instance.ShowBanner(false);
        TopBar.instance.ShowBackArrow(false);
        TopBar.instance.ShowHomeButton(false);

        if (Globals.Player.Data.tutorialProgress <= 4) {
            TopBar.instance.GreyTopBar(true);
        }

        // The label may have been hidden by BeatTimeCalc for a run with no reference. It is shown
        // again here, and the BeatTimeCalc call at the end decides anew.
        UIUtils.SetUIWidgetRecursively(beatBestTimeByLbl.gameObject, true);
        UIUtils.SetUIWidgetRecursively(newRecordStamp, false);

        // showing/setting stuff that applies to Multiplayer
        if (!isSinglePlayer)
        {            
            UIUtils.SetUIWidgetRecursively(singlePlayerReward, false);
            UIUtils.SetUIWidgetRecursively(singleStars, false);
            UIUtils.SetUIWidgetRecursively(scCurrentRank, false);
            UIUtils.SetUIWidgetRecursively(specialCompReward, false);
            UIUtils.SetUIWidgetRecursively(bottomBar, false);

            // determine which image to draw, you won or lose
            if ((long)(Globals.PlayerTimer.GetCurrentTimeRaw() * 1000) <= 
                    Globals.multiplayerOpponent.oppStageData.courseTime / TimeSpan.TicksPerMillisecond)
            {
                UIUtils.SetUIWidgetRecursively(multiLoseWin.transform.FindChild("lbl_you_lose").gameObject, false);
            }
            else
            {
                UIUtils.SetUIWidgetRecursively(multiLoseWin.transform.FindChild("lbl_you_win").gameObject, false);
            }
        }
        // Setting stuff that applies to Single Player
        else
        {
            UIUtils.SetUIWidgetRecursively(multiPlayerReward, false);
            UIUtils.SetUIWidgetRecursively(multiLoseWin, false);

            if (Globals.mode == Mode.SpecialCompetition)
            {
                UIUtils.SetUIWidgetRecursively(singlePlayerReward, false);
                UIUtils.SetUIWidgetRecursively(singleStars, false);               
            }
            else
            {
                UIUtils.SetUIWidgetRecursively(scCurrentRank, false);
                UIUtils.SetUIWidgetRecursively(specialCompReward, false);
            }

            bestTimeFront.text = "YOUR BEST TIME:";
        }

        // Set up buttons
        if (Globals.mode == Mode.Multiplayer)
        {
            UIUtils.SetUIWidgetRecursively(btnNext, false);
            UIUtils.SetUIWidgetRecursively(btnSelectStage, false);

            lblReplay.text = "REMATCH";
            lblReplay.transform.localPosition = posLblReplay;
        }
        else
        {
            UIUtils.SetUIWidgetRecursively(btnAnotherOpp, false);
            UIUtils.SetUIWidgetRecursively(btnMPMenu, false);
            UIUtils.SetUIWidgetRecursively(lblCostRematch.gameObject, false);

            lblReplay.text = "REPLAY";
            lblReplay.transform.localPosition = new Vector3(posLblReplay.x, 0, posLblReplay.z);

            if (Globals.mode == Mode.SpecialCompetition)
            {
                UIUtils.SetUIWidgetRecursively(btnNextOn, false);
                btnNext.GetComponent<Collider>().enabled = false;
            }
            else
            {
                // Lock next stage display here if timer above target times max
                if (Globals.mode == Mode.SinglePlayer &&
                    !LeaderboardManager.Leaderboard.StageCompleted(LeaderboardManager.Leaderboard.personalLeaderBoard, Globals.GetCurrentLevel().levelID) &&
                    (long)(Globals.PlayerTimer.GetCurrentTimeRaw() * 1000) > courseData.targetTimes[0] / TimeSpan.TicksPerMillisecond)
                {
                    UIUtils.SetUIWidgetRecursively(btnNextOn, false);
                    UIUtils.SetUIWidgetRecursively(btnNextOff, true);
                    btnNext.GetComponent<Collider>().enabled = false;
                }
                else {
                    // Otherwise the disabled overlay is hidden. Nothing here turns btnNextOn back
                    // on or re-enables the collider.
                    UIUtils.SetUIWidgetRecursively(btnNextOff, false);
                }
            }
        }

        BeatTimeCalc();
    }

    /// <summary>
    /// Clears the cached results so the next Enter posts a new leaderboard entry, drops active
    /// boosts, resets the bottom-bar sprite colour and hides the screen.
    /// </summary>
    public override void Exit()
    {
        stageResultsDic = null;   
        InventoryManager.BoostItems.ClearActiveBoosts();  
        TutorializeButtons(false);
        UIUtils.SetUIWidgetRecursively(gameObject, false);
    }

    private void OnDestroy()
    {
        levelupAdded = false;
        // Removes the LevelUp handler so the player's event no longer holds this destroyed menu.
        Globals.Player.LevelChange -= LevelUp;
    }

    public override void ReceiveEvent(Menu_Base.MenuEventParam param)
    {
        // Next is different depend on mode
        if (param.eventType == Menu_Base.MenuEvents.ButtonClicked)
        {
            // Dispatches on the clicked object's name. Every handled case sets
            // MainMenu.menuToReturnTo before switching to MainMenuLoading, so the loader knows
            // which menu to open.
            switch (param.sender.name)
            {
            case "btn_another_opponent":
                Globals.multiplayerOpponent = null;
                MainMenu.menuToReturnTo = MenusToDisplay.RandomOpponent;
                Ixnonex.Shared.StateManager.Instance.Set(Ixnonex.Shared.GameStates.MainMenuLoading);
                break;
            case "btn_home":
                MainMenu.menuToReturnTo = MenusToDisplay.HomeMenu;
                Ixnonex.Shared.StateManager.Instance.Set(Ixnonex.Shared.GameStates.MainMenuLoading);
                if (TutorialManager.Instance.StartingLevel() != null) 
                {
                    TutorialManager.Instance.StartingLevel().goHome = true;
                }
                break;
            case "btn_multiplayer_menu":
                MainMenu.menuToReturnTo = MenusToDisplay.RandomOpponent;
                Globals.multiplayerOpponent = null;
                Ixnonex.Shared.StateManager.Instance.Set(Ixnonex.Shared.GameStates.MainMenuLoading);
                break;
            case "btn_next":
                // set current level to next one
                Ixnonex.Shared.StateManager.Instance.SetToNextLevel();
                MainMenu.menuToReturnTo = MenusToDisplay.BoostAvatarEditor;
                Ixnonex.Shared.StateManager.Instance.Set(Ixnonex.Shared.GameStates.MainMenuLoading);
                break;
            case "btn_replay":
                if (Globals.mode == Mode.Multiplayer)
                {
                    // A multiplayer rematch must first pay gems. RematchCo performs the state
                    // change only when the payment succeeds.
                    StartCoroutine(RematchCo()); 
                }
                else
                {
                    MainMenu.menuToReturnTo = MenusToDisplay.BoostAvatarEditor;
                    Ixnonex.Shared.StateManager.Instance.Set(Ixnonex.Shared.GameStates.MainMenuLoading);
                }
                break;
            case "btn_select_stage":
                if (Globals.mode == Mode.SpecialCompetition)
                {
                    MainMenu.menuToReturnTo = MenusToDisplay.SpecialCompetition;
                }
                else
                {
                    MainMenu.menuToReturnTo = MenusToDisplay.StageSelect;
                }
                Ixnonex.Shared.StateManager.Instance.Set(Ixnonex.Shared.GameStates.MainMenuLoading);
                break;
            }
         
            // Runs after every button click, including names not listed above and a rematch whose
            // payment is still pending.
            Exit();
        }
    }

    /// <summary>
    /// Sends the rematch cost as a negative cash amount for the player and polls once per frame
    /// until the request finishes. Success loads the boost and avatar editor; failure redraws the
    /// results screen.
    /// </summary>
    IEnumerator RematchCo() {
        NWAcquireCurrency payGems = new NWAcquireCurrency();
        payGems.Send(Globals.Player.Data._id, PurchaseType.Cash, -Globals.MongoGlobals.randomOpponentRematchGemCost);
        while (!payGems.isDone) {
            yield return Globals.waitForEndOfFrame;
        }
        if (payGems.success) {
            MainMenu.menuToReturnTo = MenusToDisplay.BoostAvatarEditor;
            Ixnonex.Shared.StateManager.Instance.Set(Ixnonex.Shared.GameStates.MainMenuLoading);
        }
        else {
            // Payment did not go through, so the results screen is brought back.
            uiShown = true;
            ShowStageResultMenu();
        }
    }

    public GameObject GetParentUI() {
        return (this.gameObject);
    }

    /// <summary>
    /// Sets isDoneLoading and walks the direct children of the bottom bar. It turns off the
    /// UIButton on every child that has one, whatever the argument. The argument only picks gray or
    /// white for sprites whose name contains spr_whitebox_off.
    /// </summary>
    public void TutorializeButtons(bool grayOut) {
        foreach (Transform child in transform.FindChild("btn_bottom")) {
            if (child.GetComponent<UIButton>() != null) 
            { 
                child.GetComponent<UIButton>().enabled = false;
            } 
            if (child.name.Contains("spr_whitebox_off")) 
            { 
                if (grayOut)
                {
                    child.GetComponent<UISlicedSprite>().color = Color.gray;
                }
                else
                {
                    child.GetComponent<UISlicedSprite>().color = Color.white;
                }      
            }
        }
        isDoneLoading = true;
    }

    /// <summary>
    /// Only the first matching progress and level pair acts, and isDoneLoading is set either way,
    /// so Update calls this once per showing. Example: progress 4 on level 2 greys the buttons and
    /// sets canEnterTutorial_4, but progress 4 on level 0 only greys them.
    /// </summary>
    public void TutorialCheck() {
        if (Globals.Player.Data.tutorialProgress == 1) {
            TutorializeButtons(true);
        }
        else if (Globals.Player.Data.tutorialProgress == 4 && Globals.currentLevel == 0) {
            TutorializeButtons(true);
        }
        else if (Globals.currentLevel == 2 && Globals.Player.Data.tutorialProgress == 4) {
            TutorializeButtons(true);
            TutorialManager.Instance.canEnterTutorial_4 = true;
        }
        else if(Globals.currentLevel == 4 && Globals.Player.Data.tutorialProgress == 6) {
            TutorialManager.Instance.canEnterTutorial_6 = true;
        }
        else if (Globals.currentLevel == 6 && Globals.Player.Data.tutorialProgress == 7) {
            TutorialManager.Instance.canEnterTutorial_7 = true;
        }
        else if (Globals.currentLevel == 8 && Globals.Player.Data.tutorialProgress == 8) {
            TutorialManager.Instance.canEnterTutorial_8 = true;
        }
        isDoneLoading = true;
    }

    #endregion
}
