/*
 * Shows an achievements list for either the local player or a friend, with one prefab box per
 * achievement and a completed/total counter. Enter chooses whose progress is loaded into
 * AchievementManager's cache, then DrawAchievements resets the scroll panel and starts a coroutine
 * that builds the table. For the local player only, that coroutine first reports current stats and
 * waits for the server save. Each box shows its tier badge and tint, localized text, progress bar
 * or claim button, and rewards. A claim click waits for the server reply, re-syncs, and refills
 * only the clicked box.
 */
#region Using Statements

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Achievements;
using NinjaWarriorClassLib.Sent;

#pragma warning disable 168
#pragma warning disable 219
#pragma warning disable 618

#endregion
//------------------------------------------------------------------------
public class Menu_AchievementMenu : Menu_Base
{
    #region Variables

    private UITable achievementTbl;
    private UIPanel achievemenTblPnl;
    private UIDraggablePanel achievementDrgPnl;
    /// <summary>
    /// Scroll position and clip window captured once in Initialize; ResetPanelPositions restores
    /// both before every draw, so the list starts from its initial view each time.
    /// </summary>
    private Vector3 origPos;
    private Vector4 origClipping;
    private bool isFriend;
    /// <summary>
    /// Both counters are zeroed in Enter and raised while boxes are filled;
    /// DrawAchievementStatusCount shows them.
    /// </summary>
    private int countAchievements;
    private int countCompletedAchievements;
    private UILabel achievementCompleteLbl;

    /// <summary>
    /// Tab tints chosen by tier in FillAchievementBox: bronze for tier 0, silver for 1, gold for 2
    /// and above.
    /// </summary>
    public static readonly Color TAB_BRONZE = new Color(0.9f, 0.45f, 0.15f);
    public static readonly Color TAB_SILVER = Color.white;
    public static readonly Color TAB_GOLD = new Color(1, 0.84f, 0);
    public static readonly Color TAB_OTHER = new Color(0.41f, 0.41f, 0.41f);
    #endregion

    #region Menu Functions
    public override void Initialize()
    {
        this.achievemenTblPnl = this.transform.FindChild("pnl_achievement_drag").GetComponent<UIPanel>();
        this.achievementDrgPnl = this.achievemenTblPnl.GetComponent<UIDraggablePanel>();
        this.achievementTbl = this.achievemenTblPnl.transform.FindChild("tbl_achievements_table").GetComponent<UITable>();
        this.origPos = this.achievemenTblPnl.transform.localPosition;
        this.origClipping = this.achievemenTblPnl.clipRange;

        this.achievementCompleteLbl = this.achievemenTblPnl.transform.FindChild("top_number/lbl_completed_#").GetComponent<UILabel>();

        // The menu stays hidden after setup; Enter shows it and Exit hides it again.
        UIUtils.SetUIWidgetRecursively(gameObject, false);
        
    }

    public override void Enter(string opParams)
    {
        UIUtils.SetUIWidgetRecursively(gameObject, true);
        this.countAchievements = 0;
        this.countCompletedAchievements = 0;
        if (opParams != string.Empty && opParams != Globals.Player.Data._id.ToString()) //Means that friend is Passed
        {
            // For a friend, the manager's cache is filled from the friend's stored achievements,
            // so every box reads that friend's progress.
            AchievementManager.Instance.SetCachedProgress(Globals.cachedPlayer.storedAchievments.storedAchievements);
            this.isFriend = true;
        }
        else
        {
            AchievementManager.Instance.SetCachedProgress();
            // The player's own progress and personal leaderboard become the cache, and
            // CheckPersistentAchievements later reads theme stars and times from that leaderboard.
            LeaderboardManager.Leaderboard.SetPersonalAsCache();
            this.isFriend = false;
        }
        DrawAchievements();

        TopBar.instance.ShowBanner(true);
        TopBar.instance.SetBannerText(Localization.instance.Localize("ID_ACHIEVEMENTS_HEADER"));
        Bark.Event(new string[]{"PLAYER","ACHIEVEMENTS","ENTER",DateTime.UtcNow.ToString()});
    }

    public override void Update()
    {
        
    }

    public override void Exit()
    {
        // Boxes are destroyed on exit so the next Enter rebuilds the table from scratch.
        UIUtils.DestroyChildren(achievementTbl.transform);
        Bark.Event(new string[] { "PLAYER", "ACHIEVEMENTS", "EXIT", DateTime.UtcNow.ToString() });
        UIUtils.SetUIWidgetRecursively(gameObject, false);
    }
    
    //HANDLE INCOMING MESSAGES FROM OTHER OBJECTS WHOICH IMPLEMENT RECIEVEEVENT
    public override void ReceiveEvent(MenuEventParam param)
    {
        if (param.eventType == Menu_Base.MenuEvents.ButtonClicked)
        {
            // Goes two transform levels above the sender to reach the box object, which is
            // refilled after the claim.
            ClaimAchievement(param.eventMessage, param.sender.parent.parent.gameObject);
        }
    }
    #endregion

    private void DrawAchievements()
    {
        ResetPanelPositions();
        this.StartCoroutine(DrawAchievementsCo());
    }

    private void ResetPanelPositions()
    {
        this.achievementDrgPnl.ResetPosition();
        this.achievemenTblPnl.transform.localPosition = origPos;
        this.achievemenTblPnl.clipRange = origClipping;
    }

    private IEnumerator DrawAchievementsCo()
    {
        if (!isFriend)
        {
            // Before drawing, the player's current stats are reported and saved, so achievements
            // they newly satisfy show their updated status.
            yield return this.StartCoroutine(CheckPersistentAchievements());
        }

        UIUtils.DestroyChildren(achievementTbl.transform);

        // Walks AchievementType values 0 to 38 in order; types missing from the collection are
        // skipped, and each type may add several boxes.
        for (int i = 0; i < 39; i++)
        {
            AchievementType currType = (AchievementType)i;
            if (AchievementManager.Instance.achievementsCollection.ContainsKey(currType))
            {
                foreach (Achievement ach in AchievementManager.Instance.achievementsCollection[currType])
                {
                    this.countAchievements++;
                    GameObject achievementBox = UIUtils.LoadUIPrefab("UI/NW_UI_ACHIEVEMENT_BOX", this.achievementTbl.transform, Vector3.zero, Vector3.one, ach._id);
                    FillAchievementBox(achievementBox, ach);                    
                }
            }            
        }
        // Waits until the end of the frame, after every box has been created, before the table
        // lays them out and the counter is written.
        yield return Globals.waitForEndOfFrame;
        this.achievementTbl.Reposition();
        DrawAchievementStatusCount();
    }

    private void FillAchievementBox(GameObject achievementBox, Achievement ach)
    {
        NWSentAchievements achData = AchievementManager.Instance.GetAchievementProgress(ach._id);
        if (achData.status == AchievementStatus.Completed)
        {
            this.countCompletedAchievements++;
        }
        
        //Set parameter to id to be used when MenuEvent is called.
        EventButton eventBtn = achievementBox.transform.FindChild("achievement_box/btn_claim").GetComponent<EventButton>();
        eventBtn.SetEventMessage(ach._id);
        

        // A progress bar is shown unless the player's own achievement is waiting to be claimed. A
        // friend's boxes always get the bar and never a claim button. In the pending-claim case
        // the bar is hidden and the claim button is left as loaded.
        if (achData.status != AchievementStatus.PendingClaim || isFriend)
        {
            UIUtils.SetUIWidgetRecursively(eventBtn.gameObject, false);
            GameObject progLbl = achievementBox.transform.FindChild("achievement_box/lbl_progress_number").gameObject;
            GameObject progFill = achievementBox.transform.FindChild("achievement_box/bar_progress/spr_box_inside").gameObject;
            UIUtils.SetUIWidgetRecursively(progFill, true);
            UIUtils.SetUIWidgetRecursively(progLbl, true);
            UIUtils.SetUIWidgetRecursively(achievementBox.transform.FindChild("achievement_box/bar_progress").gameObject, true);
            // The label shows the raw count against the current tier's goal, e.g. "15/25".
            progLbl.GetComponent<UILabel>().text = achData.goalCount.ToString() + "/" + ach.tiers[achData.currentTier].goalAmount.ToString();
            if (!ach.decreasingGoalCount)
            {
                if (achData.currentTier > 0)
                {
                    // Progress is measured inside the current tier. With tier goals 10, 25, 50,
                    // tier 1 and count 15, fill = (15 - 10) / (25 - 10) ≈ 0.33.
                    progFill.GetComponent<UIFilledSprite>().fillAmount = ((float)(achData.goalCount - ach.tiers[achData.currentTier - 1].goalAmount) / (float)(ach.tiers[achData.currentTier].goalAmount - ach.tiers[achData.currentTier - 1].goalAmount));
                }else{
                    // For tier 0 the range starts at zero, e.g. count 4 toward goal 10 gives fill
                    // 0.4.
                    progFill.GetComponent<UIFilledSprite>().fillAmount = (float)(achData.goalCount) / (float)ach.tiers[achData.currentTier].goalAmount;
                }
            }
            else
            {
                // Achievements whose count goes down get no bar or number; the elements just
                // enabled above are hidden again.
                UIUtils.SetUIWidgetRecursively(achievementBox.transform.FindChild("achievement_box/bar_progress").gameObject, false);
                UIUtils.SetUIWidgetRecursively(achievementBox.transform.FindChild("achievement_box/lbl_progress_number").gameObject, false);
                UIUtils.SetUIWidgetRecursively(achievementBox.transform.FindChild("achievement_box/bar_progress/spr_box_inside").gameObject, false);
            }

        }
        else
        {
            UIUtils.SetUIWidgetRecursively(achievementBox.transform.FindChild("achievement_box/bar_progress").gameObject, false);
            UIUtils.SetUIWidgetRecursively(achievementBox.transform.FindChild("achievement_box/lbl_progress_number").gameObject, false);
            UIUtils.SetUIWidgetRecursively(achievementBox.transform.FindChild("achievement_box/bar_progress/spr_box_inside").gameObject, false);
        }

        UIUtils.SetUIWidgetRecursively(achievementBox.transform.FindChild("achievement_box/spr_badge_bronze").gameObject, achData.currentTier == 0);
        UIUtils.SetUIWidgetRecursively(achievementBox.transform.FindChild("achievement_box/spr_badge_silver").gameObject, achData.currentTier == 1);
        // Exactly one badge is visible: bronze for tier 0, silver for 1, gold for any tier of 2 or
        // above.
        UIUtils.SetUIWidgetRecursively(achievementBox.transform.FindChild("achievement_box/spr_badge_gold").gameObject, achData.currentTier >= 2);

        UISlicedSprite tabSpr = achievementBox.transform.FindChild("achievement_box/spr_img_tab").GetComponent<UISlicedSprite>();
        if (achData.currentTier == 0)
        {
            tabSpr.color = TAB_BRONZE;
        }
        else if(achData.currentTier == 1)
        {
            tabSpr.color = TAB_SILVER;
        }
        else if(achData.currentTier >= 2)
        {
            tabSpr.color = TAB_GOLD;
        }

        // Name, description and rewards are all read from the current tier's entry, so tierless or
        // out-of-range data would fail here.
        achievementBox.transform.FindChild("achievement_box/lbl_achievement_name").GetComponent<UILabel>().text = Localization.instance.Localize(ach.tiers[achData.currentTier].name);

        achievementBox.transform.FindChild("achievement_box/lbl_achievement_description").GetComponent<UILabel>().text = Localization.instance.Localize(ach.tiers[achData.currentTier].description);

        Transform achieveRewardTfm = achievementBox.transform.FindChild("achievement_box/rewards");
        // Unfinished achievements list the current tier's EXP, gem and coin rewards. Avatar and
        // boost rows appear only when that tier has a non-empty reward id.
        if (achData.status != AchievementStatus.Completed)//Any one which is not done.
        {
            UIUtils.SetUIWidgetRecursively(achievementBox.transform.FindChild("achievement_box/lbl_completed").gameObject, false);
            achieveRewardTfm.FindChild("reward_exp/lbl_exp_#").GetComponent<UILabel>().text = "EXP: " + ach.tiers[achData.currentTier].experience.ToString();
            UIUtils.SetUIWidgetRecursively(achieveRewardTfm.FindChild("reward_gem").gameObject,true);
            UIUtils.SetUIWidgetRecursively(achieveRewardTfm.FindChild("reward_coin").gameObject,true);
            achieveRewardTfm.FindChild("reward_gem/lbl_gem_#").GetComponent<UILabel>().text = ":img_gem:" + ach.tiers[achData.currentTier].gems.ToString();
            achieveRewardTfm.FindChild("reward_coin/lbl_coin_#").GetComponent<UILabel>().text = ":img_coin:" + ach.tiers[achData.currentTier].coins.ToString();
            
            GameObject avatarPartObj = achieveRewardTfm.FindChild("reward_avatar_part").gameObject;
            GameObject boostPartObj = achieveRewardTfm.FindChild("reward_boost").gameObject;
            UIUtils.SetUIWidgetRecursively(avatarPartObj, !String.IsNullOrEmpty(ach.tiers[achData.currentTier].rewardAvatarID));
            UIUtils.SetUIWidgetRecursively(boostPartObj, !String.IsNullOrEmpty(ach.tiers[achData.currentTier].rewardBoostID));
        }
        else
        {
            // Completed achievements hide the whole rewards block and show the completed label
            // instead.
            UIUtils.SetUIWidgetRecursively(achieveRewardTfm.gameObject, false);
            UIUtils.SetUIWidgetRecursively(achievementBox.transform.FindChild("achievement_box/lbl_completed").gameObject, true);            
        }

    }

    private void DrawAchievementStatusCount()
    {
        // Writes the localized prefix and the counts, e.g. 5 completed of 20 drawn gives "<prefix>
        // 5/20".
        this.achievementCompleteLbl.text = Localization.instance.Localize("ID_COMPLETED_ACH") + " " + this.countCompletedAchievements.ToString() + "/" + this.countAchievements.ToString();
    }

    private void ClaimAchievement(string id, GameObject parentBox)
    {
        if (!isFriend) //Can't claim achiefvements not belonging to player.
        {
            this.StartCoroutine(ClaimAchievementCo(id, parentBox));
        }
    }

    private IEnumerator ClaimAchievementCo(string id, GameObject parentBox)
    {        
        // Sends the claim and then polls its reply flag once per frame until the server answers.
        NWClaimAchievement claimObj = AchievementManager.Instance.ClaimAchievement(id);
        while (!claimObj.replyReceived)
        {
            yield return Globals.waitForEndOfFrame;
        }
        // isFriend is checked again because it is a field that a later Enter can change while the
        // reply is awaited.
        if (!isFriend)
        {
            yield return this.StartCoroutine(CheckPersistentAchievements());
        }
        // Only the clicked box is refilled from the fresh cache, not the whole table, and the
        // counter is then redrawn.
        FillAchievementBox(parentBox, AchievementManager.Instance.GetAchievementRef(id));
        DrawAchievementStatusCount();
    }

    private IEnumerator CheckPersistentAchievements()
    {
        // Reports the tutorial progress, then each current theme's stars and level time. The
        // theme's name goes under the "theme" key so the manager can match per-theme goals.
        AchievementManager.Instance.OnAchievementAction(AchievementType.TutorialComplete, Globals.Player.Data.tutorialProgress);
        for (int i = 0; i < Globals.GetCurrentThemeRefs().Count; i++)
        {
            Dictionary<string, string> themeParams = new Dictionary<string, string>(1);
            themeParams.Add("theme", Globals.GetCurrentThemeRefs()[i].name);

            AchievementManager.Instance.OnAchievementAction(AchievementType.StarsObtained, themeParams, LeaderboardManager.Leaderboard.GetThemeStars(i));
            AchievementManager.Instance.OnAchievementAction(AchievementType.LevelTimeCompleted, themeParams, LeaderboardManager.Leaderboard.GetThemeTimeInSeconds(i));
        }
        // LevelsCompleted is fed the sum of personal leaderboard entries and found loot entries,
        // e.g. 12 + 3 = 15.
        AchievementManager.Instance.OnAchievementAction(AchievementType.LevelsCompleted, LeaderboardManager.Leaderboard.personalLeaderBoard.Count + LootManager.Instance.LootFound.data.Count);        
        NWSavePlayerAchievements saveAchObj = AchievementManager.Instance.PushToServer();
        // Waits frame by frame for the save reply, then reloads the cache so the boxes reflect the
        // saved progress.
        while (!saveAchObj.replyReceived)
        {
            yield return Globals.waitForEndOfFrame;
        }
        AchievementManager.Instance.SetCachedProgress();
    }
    
}
