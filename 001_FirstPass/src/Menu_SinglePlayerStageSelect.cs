/*
 * Builds and runs the stage-selection screen for one theme at a time. For the current theme it
 * rebuilds a table of stage buttons from prefabs and marks each one playable or locked, based on
 * the game mode and on leaderboard or loot data. Initialize caches the widgets and prefabs and
 * hides the screen. Enter chooses which leaderboard acts as the cache and then refreshes the theme
 * and the arrows. Paging changes Globals.currentThemeIndex and starts a coroutine that slides the
 * rebuilt table in from off-screen; isLerping blocks further paging until the slide settles.
 * Clicking a stage stores the chosen level, dresses the ghost avatar from a leaderboard entry and
 * opens the next menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Ixnonex;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using MongoDB.Bson;
using System.Linq;

public class Menu_SinglePlayerStageSelect : Menu_Base {

	/// <summary>
	/// Static, so every instance shares it; each call to Initialize adds a new TouchInput component
	/// and replaces the reference.
	/// </summary>
	public static TouchInput touchInput; 

	UIPanel selectPnl;
	UIDraggablePanel selectDrgPnl;

	UITable selectTbl;

	Transform pnlParent;

	/// <summary>
	/// Captured in Initialize before any slide happens; ResetPanels and Exit restore these values
	/// so the table ends up exactly where it started.
	/// </summary>
	Vector3 origPosition;
	Vector4 origClipping;

	GameObject nextArrow,
			   backArrow;

	UILabel themeName,
	        themeStars;

    GameObject sprStar;

    /// <summary>
    /// Set by UpdateThemeSelect in every mode except practice. FillLevelSlot reads it for the
    /// locked midoriyama label, so it has to be filled in before the slots are built.
    /// </summary>
    int countThemeStars;

	/// <summary>
	/// themeCompleted decides whether forward paging and the next arrow are allowed. isLerping is
	/// true from the start of a page change until DragCoRoutine finishes or Exit clears it.
	/// </summary>
	bool themeCompleted,
         isLerping;
	
	/// <summary>
	/// A left swipe is mapped to PageUp, which moves to the next theme, and a right swipe to
	/// PageDown, which moves to the previous one.
	/// </summary>
	MenuEventParam swipeLeft,
				   swipeRight;

    /// <summary>
    /// Cleared on Enter and set only after RepositionCo has laid out the new buttons, so callers
    /// can poll IsDone to know when the table is ready.
    /// </summary>
    bool isDone;

    GameObject selectionSquare;

    GameObject stageBtnResource,
                stageBtnResourceMido;

    /// <summary>
    /// Static so it survives leaving this menu. Enter restores it when called with "back", which
    /// lets a return trip resume the mode that was active before.
    /// </summary>
    private static Mode lastMode;

    /// <summary>
    /// Used as a per-second fraction scaled by Time.deltaTime. At 60 fps, 15 × 0.0167 ≈ 0.25, so
    /// each frame covers about a quarter of the remaining distance.
    /// </summary>
    float lerpSpeed = 15.0f;

	#region Menu_Base Impelementation

    /// <summary>
    /// Must run before Enter, because Enter, Update and every other handler use the references
    /// cached here.
    /// </summary>
    public override void Initialize()
	{
		IxnonexDebug.Log ("Entering initialization state");

		touchInput = gameObject.AddComponent<TouchInput>();

        // The panel, the draggable panel and the table all hang off this child path; a renamed
        // prefab node would make the lookups below return null.
        pnlParent = transform.FindChild("tbl_stage_selection/tbl_parent");

        selectPnl = pnlParent.GetComponent<UIPanel>();
        selectDrgPnl = selectPnl.transform.GetComponent<UIDraggablePanel>();

        selectTbl = selectPnl.transform.FindChild("tbl_moveable_table").GetComponent<UITable>();

		// Read before any slide moves the panel, so these are the resting values.
		origPosition = selectPnl.transform.localPosition;
		origClipping = selectPnl.clipRange;

		nextArrow = transform.FindChild("arrow_next_theme").gameObject;
		backArrow = transform.FindChild("arrow_previous_theme").gameObject;

        themeName = transform.FindChild("theme_title/lbl_forest").GetComponent<UILabel>();
        themeStars = transform.FindChild("theme_title/lbl_countStar").GetComponent<UILabel>();

        sprStar = transform.FindChild("theme_title/spr_star").gameObject;

        selectionSquare = transform.FindChild("spr_box_highlighted").gameObject;

		swipeLeft = new MenuEventParam(transform, MenuEvents.PageUp);
		swipeRight = new MenuEventParam(transform, MenuEvents.PageDown);

        // The prefabs are loaded once here; UpdateThemeSelect instantiates one of them per level
        // each time the theme changes.
        stageBtnResource = (GameObject)Resources.Load("UI/NW_UI_STAGE_SELECT_STAGE");
        stageBtnResourceMido = (GameObject)Resources.Load("UI/NW_UI_STAGE_SELECT_MIDORIYAMA");

        // The screen stays hidden until Enter turns its widgets back on.
        UIUtils.SetUIWidgetRecursively(gameObject, false);
	}

	public GameObject GetParentUI()
	{
		return gameObject;
	}

    public bool IsDone() {
        return isDone;    
    }

	public override void Enter(string opParams)
	{
		isShowing = true;

        isDone = false;

        UIUtils.SetUIWidgetRecursively(gameObject, true);
				
		// Swipes are only read while the menu is showing; Exit turns this off again.
		touchInput.enabled = true;
        // using cache data means I want to show a multiplayer race leaderboard
        if (Globals.mode == Mode.Multiplayer && Globals.cachedPlayer.playerData._id != ObjectId.Empty)
        {
            // The following line is a dirty hack, but we need to be certain of what the current leaderboard is in order to be sure to get the right ids for the stages
            LeaderboardManager.Leaderboard.SetCacheList(Globals.cachedPlayer.leaderboardTimesList);
        }
        else
        {
            // Coming back from a later menu restores the mode that was remembered, and the current
            // mode is then stored for the next return. The multiplayer branch above leaves
            // lastMode unchanged.
            if (opParams == "back")
            {
                Globals.mode = lastMode;
            }
            lastMode = Globals.mode;

            // sets the personal leaderboard to be cached
            LeaderboardManager.Leaderboard.SetPersonalAsCache();
        }

        TopBar.instance.ShowBanner(false);

        // UpdateThemeSelect sets themeCompleted, so it must run before CheckArrows, which reads
        // it.
        UpdateThemeSelect();

        DetachSelectionSquare();

        CheckArrows();

        // Logs an analytics event that carries the mode and the current UTC time; Exit sends the
        // matching EXIT event.
        Bark.Event(new string[] { "PLAYER", "STAGESELECT", "ENTER", Globals.mode.ToString(), DateTime.UtcNow.ToString() });
    }

    public override void Update()
    {
        // A swipe counts only once it has travelled at least 40 units, and never while a slide is
        // in progress.
        if (isShowing && !isLerping && touchInput.Distance() >= 40.0f)
        {
            if (touchInput.swipeCurrent == TouchInput.Swipes.Left)
            {
                // Clearing the input before dispatching stops the same swipe from firing again on
                // the next frame.
                touchInput.Clear();
                this.ReceiveEvent(swipeLeft);
            }
            else if (touchInput.swipeCurrent == TouchInput.Swipes.Right)
            {
                touchInput.Clear();
                this.ReceiveEvent(swipeRight);
            }
        }
    }

	public override void Exit()
	{
        // Order matters here. The panels are reset, dragging is re-enabled and isLerping is
        // cleared by hand, because stopping the coroutines means DragCoRoutine never reaches its
        // own cleanup.
        isShowing = false;

        touchInput.enabled = false;

		ResetPanels();

		selectDrgPnl.enabled = true;

		isLerping = false;

		StopAllCoroutines();

        // pnlParent and selectPnl share the same transform, so this puts back the position that a
        // stopped slide may have left behind.
        pnlParent.transform.localPosition = origPosition;

        Bark.Event(new string[] { "PLAYER", "STAGESELECT", "EXIT", Globals.mode.ToString(), DateTime.UtcNow.ToString() });

		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void ReceiveEvent(MenuEventParam param)
	{
		switch(param.eventType){
		case MenuEvents.PageUp:
			// Moving forward needs three things: no slide in progress, a next theme to go to, and
			// the current theme completed.
			if(!isLerping && Globals.currentThemeIndex < Globals.GetCurrentThemeRefs().Count - 1
                && themeCompleted){

				StopAllCoroutines();

				isLerping = true;

				// The coroutine starts before the index changes. Its first yield waits for the end
				// of the frame, so UpdateThemeSelect below rebuilds the table for the new theme in
				// this same frame. Passing true makes the new page enter from the right.
				StartCoroutine(DragCoRoutine(true));

                Globals.currentThemeIndex++;

                UpdateThemeSelect();

                CheckArrows();
			}
			break;
		case MenuEvents.PageDown:
			// Going back needs only that the index is above zero; completion is not checked in
			// this direction.
			if(!isLerping && Globals.currentThemeIndex != 0){
				
				StopAllCoroutines();
								
				isLerping = true;

				StartCoroutine(DragCoRoutine(false));

                Globals.currentThemeIndex--;

                UpdateThemeSelect();

                CheckArrows();
			}
			break;
		case MenuEvents.ButtonClicked:

            // For leaderboard buttons, eventMessage holds the stage's position in the theme, set
            // in FillLevelSlot. With theme 2 and stage 5 the parameter becomes "singlePlayer|2|5".
            if (param.sender.name.Contains("btn_leaderboard"))
            {
                AudioController.Play(Globals.menuClickSound);

                MenuManager.Instance.ShowMenu(MenusToDisplay.LeaderboardSelect, "singlePlayer|" + Globals.currentThemeIndex.ToString() + "|" + param.eventMessage);
            }
            else if (param.sender.name.Contains("btn_friends_dojo_ranking"))
            {
                AudioController.Play(Globals.menuClickSound);
                // Same idea without the prefix; for theme 2 and stage 5 it sends "2|5".
                MenuManager.Instance.ShowMenu(MenusToDisplay.FriendDojoLeaderboard, Globals.currentThemeIndex + "|" + param.eventMessage);
            }
            else
            {
                // Any other button is a stage button, and FillLevelSlot put that level's ObjectId
                // string in its eventMessage.
                Globals.currentLevel = Globals.GetLevelIndex(ObjectId.Parse(param.eventMessage));

                if (Globals.mode == Mode.Multiplayer)
                {
                    // set the opponents id for the leaderboard entry here
                    ObjectId id = ObjectId.Parse(param.sender.GetComponent<EventButton>().eventMessage);
                    if (Globals.mode == Mode.Multiplayer)
                    {
                        // Scans every entry of the cached player's board. Each entry whose
                        // challengeID matches becomes the opponent data and dresses the ghost, so
                        // if several match, the last one wins.
                        foreach (NWLeaderboardEntryData levelLeaderboardEntry in Globals.cachedPlayer.leaderboardTimesList.leaderboardEntries)
                        {
                            if (levelLeaderboardEntry.challengeID.Equals(id))
                            {
                                Globals.multiplayerOpponent.oppStageData = levelLeaderboardEntry;
                                GivePlayerEquip(levelLeaderboardEntry);
                            }
                        }
                    }
                    AudioController.Play(Globals.menuClickSound);
                    MenuManager.Instance.ShowMenu(MenusToDisplay.BoostAvatarEditor, string.Empty);
                }
                else if (Globals.GetCurrentLevel().midoriyama)
                {
                    // The constructor reads midoriyamaLockOutTime as a tick count. With one hour,
                    // which is 36,000,000,000 ticks, and a last play 20 minutes ago, about 40
                    // minutes remain and the popup is shown.
                    DateTime timeAtLockout = LootManager.Instance.CurrLevelLootFoundData.timeLastPlayed 
                                           + new TimeSpan(Globals.MongoGlobals.midoriyamaLockOutTime);

                    if (timeAtLockout > DateTime.UtcNow)
                    {
                        // The remaining wait is passed to the timer formatter in ticks, the same
                        // unit used for course times.
                        long ticksDifference = timeAtLockout.Ticks - DateTime.UtcNow.Ticks;

                        string timeTillLockout = Timer.GetStringFromTicks(ticksDifference);

                        PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Midoriyama Locked",
                            "You must wait "+ timeTillLockout + " before you can run this level again!");
                    }
                    else
                    {
                        MenuManager.Instance.ShowMenu(MenusToDisplay.BoostAvatarEditor, string.Empty);
                    }
                }
                else
                {
                    // load personal best times
                    if (Globals.mode == Mode.SinglePlayer || Globals.mode == Mode.SinglePractice)
                    {
                        ObjectId id = ObjectId.Parse(param.sender.GetComponent<EventButton>().eventMessage);
                        
                        // Looks through the personal board for the clicked level. A match dresses
                        // the ghost and stores the best time.
                        foreach (NWLeaderboardDisplayData levelLeaderboardEntry in LeaderboardManager.Leaderboard.personalLeaderBoard.Values)
                        {
                            if (levelLeaderboardEntry.leaderboardData.challengeID.Equals(id))
                            {
                                GivePlayerEquip(levelLeaderboardEntry.leaderboardData);
                                // courseTime is in ticks. Dividing by 10000 gives whole
                                // milliseconds, and dividing by 1000 gives seconds: 653,000,000
                                // ticks becomes 65,300 ms, which becomes 65.3 s.
                                Globals.stageBestTime = levelLeaderboardEntry.leaderboardData.courseTime / 10000L / 1000.0f;
                            }
                        }
                    }
                    AudioController.Play(Globals.menuClickSound);
                    MenuManager.Instance.ShowMenu(MenusToDisplay.BoostAvatarEditor, string.Empty);
                }
            }
			break;
		}
	}

    private void GivePlayerEquip(NWLeaderboardEntryData entry)
    {
        // Only five entries are added. Index 0 holds endurance, 1 strength, 2 dexterity, 3 jump
        // and 4 speed, and each one starts from a base of 1.0.
        System.Collections.Generic.List<float> partBoost = new System.Collections.Generic.List<float>(7);
        System.Collections.Generic.List<float> partBoostPercent = new System.Collections.Generic.List<float>(7);

        for (int i = 0; i < 5; i++)
        {
            partBoost.Add(1.0f);
            partBoostPercent.Add(0.0f);
        }

        // One asset name per equipped part, in the same order as equippedParts, so the entry may
        // hold at most seven parts.
        string[] partAssetNames = new string[7];

        // partLevel runs from 1, so level n reads index n - 1 of each stat array of the part reference.
        for (int i = 0; i < entry.equippedParts.Count; i++)
        {
            // A part with no reference data leaves an empty asset name in its slot, and its stats
            // are skipped.
            if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(entry.equippedParts[i].partRefId) )
            {
                NWRefAvatarPartData partRef = InventoryManager.Inventory.avatarPartsRef[entry.equippedParts[i].partRefId];
                partBoost[3] += (float)partRef.jump[entry.equippedParts[i].partLevel - 1];
                partBoost[4] += (float)partRef.speed[entry.equippedParts[i].partLevel - 1];
                partBoost[1] += (float)partRef.strength[entry.equippedParts[i].partLevel - 1];
                partBoost[2] += (float)partRef.dexterity[entry.equippedParts[i].partLevel - 1];
                partBoost[0] += (float)partRef.endurance[entry.equippedParts[i].partLevel - 1];
                if (entry.isFemale)
                {
                    partAssetNames[i] = partRef.assetNameFemale;
                }
                else
                {
                    partAssetNames[i] = partRef.assetName;
                }
            }
            else
            {
                partAssetNames[i] = string.Empty;
            }
        }

        // Gender is set before the skin color and the parts, so the configuration is applied to
        // the right body.
        PlayerAvatarManager.Instance.GhostAvatar.SetGender(entry.isFemale);
        PlayerAvatarManager.Instance.GhostAvatar.ResetSkinColor();
        PlayerAvatarManager.Instance.GhostAvatar.SetSkinColorOnly(InventoryManager.AvatarParts.GetAvatarColor(entry.avatarSkinColor));
        PlayerAvatarManager.Instance.GhostAvatar.SetConfiguration(partAssetNames);

        // Moves the ghost's root and all its children onto layer 16.
        UIUtils.AssignLayerRecursively(PlayerAvatarManager.Instance.GhostAvatar.Root.transform, 16);
    }

    /// <summary>
    /// Checks the arrows.
    /// </summary>
    private void CheckArrows()
    {
        // First theme: the next arrow appears only when this theme is completed and another theme
        // exists; the back arrow is always hidden. With a single theme, index 0 is also the last
        // index, and this branch handles it.
        if (Globals.currentThemeIndex == 0)
        {
            if (themeCompleted && Globals.GetCurrentThemeRefs().Count > 1)
            {
                UIUtils.SetUIWidgetRecursively(nextArrow, true);
            }
            else
            {
                UIUtils.SetUIWidgetRecursively(nextArrow, false);
            }
            
            UIUtils.SetUIWidgetRecursively(backArrow, false);
        }
        else if (Globals.currentThemeIndex == Globals.GetCurrentThemeRefs().Count - 1)
        {
            UIUtils.SetUIWidgetRecursively(nextArrow, false);

            if (Globals.GetCurrentThemeRefs().Count > 1)
            {
                UIUtils.SetUIWidgetRecursively(backArrow, true);
            }
            else
            {
                UIUtils.SetUIWidgetRecursively(backArrow, false);
            }
        }
        else
        {
            // Middle theme: the back arrow is always shown. With 3 themes at index 1, Count 3 is
            // at least 1 + 2, so the next arrow shows once the theme is completed.
            if (themeCompleted)
            {
                if (Globals.GetCurrentThemeRefs().Count >= Globals.currentThemeIndex + 2)
                {
                    UIUtils.SetUIWidgetRecursively(nextArrow, true);
                }
                else
                {
                    UIUtils.SetUIWidgetRecursively(nextArrow, false);
                }
            }
            else
            {
                UIUtils.SetUIWidgetRecursively(nextArrow, false);
            }

            UIUtils.SetUIWidgetRecursively(backArrow, true);
        }
    }

    /// <summary>
    /// Updates the theme select.
    /// </summary>
    private void UpdateThemeSelect()
    {
		// Assumes currentThemeIndex is a valid index into the current theme list.
		themeName.text = Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].name.ToUpper();

        // Practice hides the star counter and treats every theme as completed, so all themes can
        // be paged through freely.
        if(Globals.mode == Mode.SinglePractice)
        {
            UIUtils.SetUIWidgetRecursively(themeStars.gameObject, false);
            UIUtils.SetUIWidgetRecursively(sprStar, false);
            themeCompleted = true;
        }
        else
        {
            countThemeStars = LeaderboardManager.Leaderboard.GetThemeStars(Globals.currentThemeIndex);
            // The count is zero-padded to two digits against a fixed 24, so 7 stars shows as
            // "07/24".
            themeStars.text = countThemeStars.ToString("00") + "/24";

            if (Globals.mode == Mode.SinglePlayer)
            {
                // A theme counts as completed when its last level is completed on the personal
                // board.
                themeCompleted = LeaderboardManager.Leaderboard.StageCompleted(Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels[Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels.Count - 1].levelID);
            }
            else if (Globals.mode == Mode.Multiplayer)
            {
                // the only cache I want to reference is the last level in the unlock set of the list
                bool cachedCompleted = LeaderboardManager.Leaderboard.StageCompleted(LeaderboardManager.Leaderboard.cachedLeaderBoard, Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels[Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels.Count - 1].levelID);
                bool personalCompleted = LeaderboardManager.Leaderboard.StageCompleted(LeaderboardManager.Leaderboard.personalLeaderBoard, Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels[Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels.Count - 1].levelID);
                // In a multiplayer race, the last level has to be completed on both the cached
                // opponent board and the personal board. In any other mode, themeCompleted keeps
                // the value it already had.
                if (cachedCompleted && personalCompleted)
                {
                    themeCompleted = true;
                }
                else
                {
                    themeCompleted = false;
                }
            }
        }

        // The old buttons are removed before new ones are created, so the table only ever holds
        // the current theme's levels.
        UIUtils.DestroyChildren(selectTbl.gameObject);

        // Midoriyama levels get their own running count. For nine normal levels followed by one
        // midoriyama, the labels read STAGE - 1 to STAGE - 9 and then MIDORIYAMA - 1.
        int midoriNum = 1;

		for(int i = 0; i < Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels.Count; i ++){

            Transform stageBtn;

            if (!Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels[i].midoriyama)
            {
                stageBtn = ((GameObject)Instantiate(stageBtnResource)).transform;
            }
            else
            {
                stageBtn = ((GameObject)Instantiate(stageBtnResourceMido)).transform;
            }

			stageBtn.parent = selectTbl.transform;

			// Zero padding makes alphabetical order of the names match level order, for example
			// _03 before _10.
			stageBtn.name = "NW_UI_STAGE_SELECT_STAGE_" + i.ToString("00");

            UILabel stageName = stageBtn.FindChild("btn_stage/lbl_stage_num").GetComponent<UILabel>();

            if (!Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels[i].midoriyama)
            {
                // Normal stages are numbered by their overall position, so a stage that comes
                // after a midoriyama level still counts that level.
                stageName.text = "STAGE - " + (i + 1).ToString();
            }
            else
            {
                stageName.text = "MIDORIYAMA - " + midoriNum.ToString();
                midoriNum += 1;
            }

            FillLevelSlot(i, stageBtn.gameObject);
		}

        // RepositionCo waits until the end of the frame before laying out the table and setting
        // isDone.
        StartCoroutine(RepositionCo());
	}

    /// <summary>
    /// Repositions the co.
    /// </summary>
    /// <returns>The co.</returns>
    private IEnumerator RepositionCo()
    {
        yield return Globals.waitForEndOfFrame;

        selectTbl.Reposition();

        isDone = true;
    }
    	
	/// <summary>
	/// Resets the panels.
	/// </summary>
	private void ResetPanels()
	{
		// Stops any drag in progress, then snaps the clipping and position back to the values
		// captured in Initialize.
		selectDrgPnl.StopDragging();

		selectPnl.clipRange = origClipping;

		selectPnl.transform.localPosition = origPosition;
	}

    /// <summary>
    /// Drags the co routine.
    /// </summary>
    /// <returns>The co routine.</returns>
    /// <param name="fromRight">If set to <c>true</c> from right.</param>
    private IEnumerator DragCoRoutine(bool fromRight)
	{
		// Dragging is disabled for the whole slide so a touch cannot fight the animation; it is
		// re-enabled at the end.
		selectDrgPnl.StopDragging();

		selectDrgPnl.enabled = false;

        yield return Globals.waitForEndOfFrame;

		if(fromRight){
			// Moves the panel two screen widths to the side. On a screen 1280 pixels wide the
			// panel starts at 2560 and then eases back toward zero.
			selectPnl.transform.localPosition = new Vector3(Screen.width * 2, 0.0f, 0.0f);
		}
		else
		{
			selectPnl.transform.localPosition = new Vector3(-Screen.width * 2, 0.0f, 0.0f);
		}

        yield return Globals.waitForEndOfFrame;

        yield return Globals.waitForEndOfFrame;

		// Each frame moves the position and the clipping a fraction of the way toward their
		// targets. The loop ends once the panel is within 2 units of zero.
		while(Mathf.Abs(Vector3.Distance(pnlParent.transform.localPosition, Vector3.zero)) > 2.0f){
			selectPnl.clipRange = Vector4.Lerp(selectPnl.clipRange, origClipping, lerpSpeed * Time.deltaTime);
			selectPnl.transform.localPosition = Vector3.Lerp(selectPnl.transform.localPosition, Vector3.zero, lerpSpeed * Time.deltaTime);

			yield return Globals.waitForEndOfFrame;
		}

		// The lerp never lands exactly on its target, so the panel is snapped to its original
		// values here.
		ResetPanels();
		
		// Paging and dragging are allowed again only after the panel has settled.
		isLerping = false;
		
		selectDrgPnl.enabled = true;
	}

    /// <summary>
    /// Detachs the selection square.
    /// </summary>
    private void DetachSelectionSquare()
    {
        // Moves the highlight box directly under this menu's transform and hides it.
        selectionSquare.transform.parent = transform;
        UIUtils.SetUIWidgetRecursively(selectionSquare, false);
    }

    /// <summary>
    /// Fills the level slot.
    /// </summary>
    /// <param name="stageNum">Stage number.</param>
    /// <param name="slot">Slot.</param>
    private void FillLevelSlot(int stageNum, GameObject slot)
    {
        Transform stageBtn = slot.transform.FindChild("btn_stage");

        UIUtils.SetUIWidgetRecursively(stageBtn.gameObject, true);

        NWRefLevelData refData = Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels[stageNum];
        ObjectId levelId = refData.levelID;

        var eventBtn = stageBtn.GetComponent<EventButton>();
        // ReceiveEvent parses this string back into the level id when the button is clicked.
        eventBtn.SetEventMessage(levelId.ToString());

        // A stage is playable when it is unlocked in single player or the special competition, completed on both the cached
        // and personal boards and not midoriyama in a multiplayer race, or always in practice.
        if ((LeaderboardManager.Leaderboard.StageUnlocked(levelId, Globals.currentThemeIndex) && (Globals.mode == Mode.SinglePlayer || Globals.mode == Mode.SpecialCompetition))
            || (Globals.mode == Mode.Multiplayer
            && LeaderboardManager.Leaderboard.StageCompleted(LeaderboardManager.Leaderboard.cachedLeaderBoard, levelId)
            && LeaderboardManager.Leaderboard.StageCompleted(LeaderboardManager.Leaderboard.personalLeaderBoard, levelId)
            && !LeaderboardManager.Leaderboard.GetLevel(levelId).midoriyama)
            || Globals.mode == Mode.SinglePractice)
        {
            // Clicks are enabled and the lock overlay is hidden for a playable stage.
            eventBtn.enabled = true;

            UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("locked").gameObject, false);

            if (!refData.midoriyama)
            {
                int stars = 0;

                UILabel countBestScore = stageBtn.FindChild("lbl_countBestScore").GetComponent<UILabel>();
                UILabel countWorldRanking = stageBtn.FindChild("lbl_countGlobalRanking").GetComponent<UILabel>();

                GameObject leaderboardButton = stageBtn.FindChild("btn_leaderboard").gameObject;
                if (leaderboardButton != null)
                {
                    // The ranking buttons carry the stage's position in the theme, not the level
                    // id; ReceiveEvent appends it to the menu parameters.
                    leaderboardButton.GetComponent<EventButton>().eventMessage = stageNum.ToString();
                    UIUtils.SetUIWidgetRecursively(leaderboardButton.transform.FindChild("lbl_top_players_disabled").gameObject, false);
                }

                GameObject friendsDojoLeaderBoardButton = stageBtn.FindChild("btn_friends_dojo_ranking").gameObject;
                if (friendsDojoLeaderBoardButton != null)
                {
                    friendsDojoLeaderBoardButton.GetComponent<EventButton>().eventMessage = stageNum.ToString();
                    UIUtils.SetUIWidgetRecursively(friendsDojoLeaderBoardButton.transform.FindChild("lbl_friends_dojo_member_disabled").gameObject, false);
                }

                // The time and rank both come from the cached board's entry for this level, looked
                // up by its id string.
                if (LeaderboardManager.Leaderboard.StageCompleted(levelId))
                {
                    stars = LeaderboardManager.Leaderboard.GetLevelStars(levelId, Globals.currentThemeIndex);

                    NWLeaderboardEntryData personalBest = LeaderboardManager.Leaderboard.cachedLeaderBoard[levelId.ToString()].leaderboardData;

                    // courseTime is formatted from ticks; an unfinished stage shows a placeholder
                    // time and a blank rank.
                    countBestScore.text = Timer.GetStringFromTicks(personalBest.courseTime);
                    countWorldRanking.text = LeaderboardManager.Leaderboard.cachedLeaderBoard[levelId.ToString()].rank.ToString();
                }
                else
                {
                    countBestScore.text = "--:--:--";
                    countWorldRanking.text = string.Empty;
                }

                if (Globals.mode == Mode.SinglePractice)
                {
                    UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("spr_img_star_holder").gameObject, false);
                    UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("star_1").gameObject, false);
                    UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("star_2").gameObject, false);
                    UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("star_3").gameObject, false);
                }
                else
                {
                    // Stars 1 to stars are filled and the rest are shown empty. With 2 stars,
                    // star_1 and star_2 are filled and star_3 is empty; with 0 stars, all three
                    // are empty.
                    for (int i = 1; i < stars + 1; i++)
                    {
                        UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("star_" + i.ToString() + "/spr_star").gameObject, true);
                        UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("star_" + i.ToString() + "/spr_star_empty").gameObject, false);
                    }

                    for (int i = stars + 1; i < 4; i++)
                    {
                        UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("star_" + i.ToString() + "/spr_star").gameObject, false);
                        UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("star_" + i.ToString() + "/spr_star_empty").gameObject, true);
                    }
                }

            }
            else
            {
                // get current lootfoundata
                UILabel countCollectedChest = stageBtn.FindChild("lbl_countCollectedChest").GetComponent<UILabel>();
                UILabel countCollectedCoin = stageBtn.FindChild("lbl_countCollectedCoin").GetComponent<UILabel>();

                // If the loot data has no entry for this level, the new empty object stays in
                // place and its found counts are used.
                NWMidoriyamaLootData mATE = new NWMidoriyamaLootData();

                foreach (var levelData in LootManager.Instance.LootFound.data)
                {
                    if (levelData.levelID == refData.levelID)
                    {
                        mATE = levelData;
                        break;
                    }
                }

                // Each label shows found over total, for example "3/10" for three coins out of
                // ten.
                countCollectedCoin.text = mATE.coinPosIDsFound.Count.ToString() + "/" + refData.totalCoinPickups.ToString();
                countCollectedChest.text = mATE.itemPosIDsFound.Count.ToString() + "/" + refData.totalLootBoxes.ToString();
            }
        }
        else
        {
            // A locked stage cannot be clicked and shows the lock overlay.
            eventBtn.enabled = false;

            UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("locked").gameObject, true);
            if (refData.midoriyama)
            {
                // For a locked midoriyama level, the coin and chest counters are hidden.
                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("spr_icon_coin").gameObject, false);
                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("lbl_coin").gameObject, false);
                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("lbl_countCollectedCoin").gameObject, false);

                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("spr_icon_chest").gameObject, false);
                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("lbl_lootbox").gameObject, false);
                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("lbl_countCollectedChest").gameObject, false);

                var lockedText = stageBtn.FindChild("locked/lbl_star_count").GetComponent<UILabel>();

                // Only the slot at position 9 shows the theme's star count against the level's
                // required stars, for example "15/20". Every other locked midoriyama slot shows a
                // blank label and hides the star icon.
                if (stageNum == 9)
                {
                    lockedText.text = countThemeStars.ToString("00") + "/" + refData.midoriyamaStarLock.ToString("00");
                }
                else
                {
                    lockedText.text = string.Empty;
                    UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("locked/spr_img_star").gameObject, false);
                }

            }
            else
            {
                // For a locked normal stage, the filled stars are hidden, along with the score,
                // ranking and button labels.
                for(int i = 1; i < 4; i ++){
                    UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("star_" + i.ToString() + "/spr_star").gameObject, false);
                }

                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("lbl_best_score").gameObject, false);
                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("lbl_countBestScore").gameObject, false);
                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("lbl_your_ranking").gameObject, false);
                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("lbl_countGlobalRanking").gameObject, false);
                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("spr_icon_world").gameObject, false);
                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("btn_leaderboard/lbl_top_players").gameObject, false);
                UIUtils.SetUIWidgetRecursively(stageBtn.FindChild("btn_friends_dojo_ranking/lbl_friends_dojo_member").gameObject, false);
            }
        }
    }

	#endregion

}
