/*
 * Shows leaderboards under three main filters: single-player and special-competition best course
 * times for each theme and level, and multiplayer ninja-point rankings of players or dojos. Enter
 * reads its parameter string to pick the filter and position. DrawLeaderboardEntries then clears
 * the tables and starts one of two fetch coroutines, which poll LeaderboardManager until the reply
 * arrives, cache the rows, and build a prefab row for each entry. Tab clicks come back through
 * ReceiveEvent as FilterSet events. Swipes and the arrow buttons become PageUp and PageDown
 * events, which move currentThemeLevel and slide the board back in through SlideBoardCo.
 * Initialize must run before Enter, and Exit clears every cache.
 */
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixnonex.NinjaWarrior;

/// <summary>
/// Menu screen driven by MenuManager through the Menu_Base overrides; all UI references are
/// resolved once in Initialize and reused on every Enter.
/// </summary>
public class Menu_Leaderboards : Menu_Base
{
    /// <summary>
    /// Sprite names set on the header icon by DrawLeaderboardEntries for the multiplayer dojo and
    /// player views.
    /// </summary>
    private const string DOJO_ICON = "NW_icon_dojo_white";
    private const string PLAYER_ICON = "NW_icon_player";
    
    /// <summary>
    /// Decides which data source, header, coroutine and arrow rules are used; most methods switch
    /// on it.
    /// </summary>
    private LeaderBoardMainFilter mainFilter = LeaderBoardMainFilter.SinglePlayer;
    /// <summary>
    /// Read only while mainFilter is Multiplayer; it is also the key into
    /// cachedMultiplayerLeaderboard.
    /// </summary>
    private MultiplayerSubFilter mpSubFilter = MultiplayerSubFilter.TopPlayer;
    
    /// <summary>
    /// Manages the three main tabs; OnTabClicked on it only updates the tab visuals, and the filter
    /// change itself is made separately.
    /// </summary>
    private TabButtonManager mainTabManager;
    /// <summary>
    /// Holds the top player and top dojo sort tabs; index 1 is selected for the dojo view in Enter.
    /// </summary>
    private TabButtonManager multiplayerTabManager;
    /// <summary>
    /// Holds the theme tabs that PopulateThemeTabs rebuilds for the single-player and
    /// special-competition filters.
    /// </summary>
    private TabButtonManager singlePlayerTabManager;

    /// <summary>
    /// Compared by GameObject in ReceiveEvent to tell main filter clicks apart from sub-filter
    /// clicks.
    /// </summary>
    private TabButton singlePlayerTab;
    private TabButton multiplayerTab;
    private TabButton specialCompetitionTab;
    
    /// <summary>
    /// Stage arrows; their transforms are also used as the senders of the swipe events, so a swipe
    /// is handled exactly like an arrow press.
    /// </summary>
    private GameObject nextStageArrow;
    private GameObject previousStageArrow;

    /// <summary>
    /// Built once in Initialize: swipeLeft raises PageUp (next stage) and swipeRight raises
    /// PageDown (previous stage).
    /// </summary>
    private Menu_Base.MenuEventParam swipeLeft;
    private Menu_Base.MenuEventParam swipeRight;

    private GameObject leaderboardBackboard;
    private UILabel headerLabel;
    private UISprite headerIcon;
    /// <summary>
    /// Rows at list index 30 and above go into lbTableYourRanking, the rest into lbTableTopRanking;
    /// both are children of lbParentTable.
    /// </summary>
    private UITable lbTableTopRanking;
    private UITable lbTableYourRanking;
    private UITable lbParentTable;
    private UIPanel leaderboardPanel;
    private UIDraggablePanel leaderboardDrgPanel;
    /// <summary>
    /// Scroll position and clip range captured in Initialize, so ResetLeaderboard can undo any
    /// dragging before new rows are drawn.
    /// </summary>
    private Vector3 origPanelPos;
    private Vector4 origPanelClip;
    private UILabel noEntriesLabel;

    private UITable themeTabTable;
    private UIPanel themeTabPanel;
    /// <summary>
    /// Theme tab panel position and clip captured in Initialize and restored by PopulateThemeTabs
    /// before it rebuilds the tabs.
    /// </summary>
    private Vector3 origThemePos;
    private Vector4 origThemeClip;

    /// <summary>
    /// Created in Initialize; enabled between Enter and Exit, and switched off by
    /// DrawLeaderEntriesCo while a fetch is running.
    /// </summary>
    public static TouchInput touchInput;

    /// <summary>
    /// Item1 is the theme index and Item2 the level index within that theme, both zero-based,
    /// indexing the theme reference list for the current filter.
    /// </summary>
    private Pair<int, int> currentThemeLevel = new Pair<int, int>(0, 0);

    /// <summary>
    /// The Cached World Leaderboard format 
    /// cache[Filter][ThemeNumber][LevelNumber] = Data
    /// </summary>
    Dictionary<LeaderBoardMainFilter, Dictionary<int, Dictionary<int, List<NWLeaderboardDisplayData>>>> cachedWorldLeaderBoard = new Dictionary<LeaderBoardMainFilter,Dictionary<int,Dictionary<int,List<NWLeaderboardDisplayData>>>>();

    /// <summary>
    /// The cached multiplayer leaderboard
    /// Depending on the filter type, store cached values
    /// </summary>
    Dictionary<MultiplayerSubFilter, List<NWNinjaPointLeaderBoardEntry>> cachedMultiplayerLeaderboard = new Dictionary<MultiplayerSubFilter, List<NWNinjaPointLeaderBoardEntry>>();

    /// <summary>
    /// Only SinglePlayer and SpecialCompetition get a key in cachedWorldLeaderBoard (added in
    /// Initialize), so that cache may only be indexed with mainFilter while a world filter is
    /// active.
    /// </summary>
    enum LeaderBoardMainFilter { SinglePlayer, Multiplayer, SpecialCompetition }
    enum MultiplayerSubFilter { TopPlayer, TopDojo }

    /// <summary>
    /// Looks up every widget by a fixed child path; FindChild returns null for a renamed or moved
    /// child, and the chained GetComponent call then throws.
    /// </summary>
    public override void Initialize()
    {
        var tabBaseTransform = transform.FindChild("leaderboard_tabs");
        var leaderBoardBase = transform.FindChild("leaderboard_backboard");

        mainTabManager = tabBaseTransform.FindChild("tabs_leaderboard").GetComponent<TabButtonManager>();
        singlePlayerTab = mainTabManager.transform.FindChild("btn_tab_single_player").GetComponent<TabButton>();
        multiplayerTab = mainTabManager.transform.FindChild("btn_tab_multiplayer").GetComponent<TabButton>();
        specialCompetitionTab = mainTabManager.transform.FindChild("btn_tab_special_competition").GetComponent<TabButton>();

        multiplayerTabManager = tabBaseTransform.FindChild("sort_btns_multiplayer").GetComponent<TabButtonManager>();

        singlePlayerTabManager = tabBaseTransform.FindChild("sort_btns_single_player").GetComponent<TabButtonManager>();
        themeTabPanel = singlePlayerTabManager.transform.FindChild("pnl_level_tabs").GetComponent<UIPanel>();
        themeTabTable = themeTabPanel.transform.FindChild("tbl_level_tabs").GetComponent<UITable>();
        origThemePos = themeTabPanel.transform.localPosition;
        origThemeClip = themeTabPanel.clipRange;

        leaderboardBackboard = leaderBoardBase.FindChild("NW_UI_LEADERBOARD_RANKING_BOX_2").gameObject;
        headerLabel = leaderboardBackboard.transform.FindChild("lbl_menu_header").GetComponent<UILabel>();
        headerIcon = leaderboardBackboard.transform.FindChild("tab_header_icons/spr_img_header_icon").GetComponent<UISprite>();
        lbParentTable = leaderboardBackboard.transform.FindChild("parent_ranking_table/pnl_ranking_table/tbl_rankings").GetComponent<UITable>();
        lbTableTopRanking = lbParentTable.transform.FindChild("tbl_rankings_main").GetComponent<UITable>();
        lbTableYourRanking = lbParentTable.transform.FindChild("tbl_rankings_sub").GetComponent<UITable>();
        leaderboardPanel = leaderboardBackboard.transform.FindChild("parent_ranking_table/pnl_ranking_table").GetComponent<UIPanel>();
        leaderboardDrgPanel = leaderboardPanel.GetComponent<UIDraggablePanel>();
        origPanelPos = leaderboardPanel.transform.localPosition;
        origPanelClip = leaderboardPanel.clipRange;

        // Cached world leaderboards ; Init dictionary
        cachedWorldLeaderBoard.Add(LeaderBoardMainFilter.SinglePlayer, new Dictionary<int, Dictionary<int, List<NWLeaderboardDisplayData>>>());
        // No Multiplayer entry is added; multiplayer rows use cachedMultiplayerLeaderboard
        // instead.
        cachedWorldLeaderBoard.Add(LeaderBoardMainFilter.SpecialCompetition, new Dictionary<int, Dictionary<int, List<NWLeaderboardDisplayData>>>());

        noEntriesLabel = leaderboardBackboard.transform.FindChild("lbl_no_entry").GetComponent<UILabel>();

        // Added at runtime and kept in the static field; Update reads its swipe state every frame.
        touchInput = this.gameObject.AddComponent<TouchInput>();

        nextStageArrow = leaderboardBackboard.transform.FindChild("next_stage").gameObject;
        previousStageArrow = leaderboardBackboard.transform.FindChild("previous_stage").gameObject;

        // A left swipe moves forward, so it is paired with the next-stage arrow and PageUp.
        swipeLeft = new Menu_Base.MenuEventParam(nextStageArrow.transform, Menu_Base.MenuEvents.PageUp);
        swipeRight = new Menu_Base.MenuEventParam(previousStageArrow.transform, Menu_Base.MenuEvents.PageDown);

        //All children should be hidden by default
        UIUtils.SetUIWidgetRecursively(this.gameObject, false);
    }

    /// <summary>
    /// opParams is split on '|'. A value containing "multiPlayer" opens the multiplayer view, with
    /// "dojo" as the second part selecting top dojos. Any other value may carry theme and level as
    /// its second and third parts, and containing "specialCompetition" picks that filter. All
    /// matches are case-sensitive.
    /// </summary>
    public override void Enter(string opParams)
    {
        //Make all children visible
        UIUtils.SetUIWidgetRecursively(this.gameObject, true);

        // Contains matches anywhere in the string, so the first part does not have to equal
        // "multiPlayer" exactly.
        if (opParams.Contains("multiPlayer"))
        {
            mainFilter = LeaderBoardMainFilter.Multiplayer;
            mainTabManager.OnTabClicked(multiplayerTab);
            multiplayerTabManager.ShowTabs(true);
            singlePlayerTabManager.ShowTabs(false);

            // For example, "multiPlayer|dojo" splits into two parts and selects TopDojo;
            // "multiPlayer" alone, or any other second part, keeps TopPlayer.
            string[] split = opParams.Split('|');

            if (split.Length > 1)
            {
                if (split[1] == "dojo")
                {
                    mpSubFilter = MultiplayerSubFilter.TopDojo;
                    multiplayerTabManager.SelectIndex(1);
                }
                else
                {
                    mpSubFilter = MultiplayerSubFilter.TopPlayer;
                }
            }
            else
            {
                mpSubFilter = MultiplayerSubFilter.TopPlayer;
            }

            DrawLeaderboardEntries();
        }
        else
        {
            string[] split = opParams.Split('|');
            // For example, "singlePlayer|2|4" sets theme 2 and level 4. If a part is not a number,
            // TryParse writes 0 for it, and with fewer than three parts both are reset to 0.
            if (split.Length >= 3)
            {
                int.TryParse(split[1], out currentThemeLevel.Item1);
                int.TryParse(split[2], out currentThemeLevel.Item2);
            }
            else
            {
                currentThemeLevel.Item1 = 0;
                currentThemeLevel.Item2 = 0;
            }

            if (opParams.Contains("specialCompetition"))
            {
                mainFilter = LeaderBoardMainFilter.SpecialCompetition;
                mainTabManager.OnTabClicked(specialCompetitionTab);
            }
            else
            {
                mainFilter = LeaderBoardMainFilter.SinglePlayer;
                mainTabManager.OnTabClicked(singlePlayerTab);
            }

            // Started by name; PopulateThemeTabs does all its work before its only yield, so the
            // theme tabs exist and the current theme is selected before DrawLeaderboardEntries
            // runs.
            StartCoroutine("PopulateThemeTabs");
            DrawLeaderboardEntries();
        }

        // isShowing gates swipe handling in Update, and Exit clears it again.
        isShowing = true;
        touchInput.enabled = true;

        TopBar.instance.ShowBanner(true);
        TopBar.instance.SetBannerText(Localization.instance.Localize("ID_LEADERBOARD_HEADER"));

        // Passes an event tag list holding the current Globals.mode and the UTC time to
        // Bark.Event; Exit sends the matching "EXIT" list.
        Bark.Event(new string[] { "PLAYER", "LEADERBOARD", "ENTER", Globals.mode.ToString(), System.DateTime.UtcNow.ToString() });
    }

    /// <summary>
    /// Turns swipes into page events for the world filters only, once the touch has travelled at
    /// least 40 in TouchInput.Distance's units; multiplayer has no pages.
    /// </summary>
    public override void Update()
    {
        if (isShowing && mainFilter != LeaderBoardMainFilter.Multiplayer && touchInput.Distance() >= 40)
        {
            if (touchInput.swipeCurrent == TouchInput.Swipes.Left)
            {
                // Cleared before the event is raised, so one swipe produces one page change rather
                // than one per frame.
                touchInput.Clear();
                ReceiveEvent(swipeLeft);
            }
            else if (touchInput.swipeCurrent == TouchInput.Swipes.Right)
            {
                touchInput.Clear();
                ReceiveEvent(swipeRight);
            }
        }
    }

    /// <summary>
    /// Single entry point for tab clicks (FilterSet), stage paging (PageUp/PageDown, from arrows or
    /// swipes) and row buttons (ButtonClicked).
    /// </summary>
    public override void ReceiveEvent(MenuEventParam param)
    {
        if (param.eventType == Menu_Base.MenuEvents.FilterSet)
        {
            // Senders that are not one of the three main tabs are treated as sub-filter tabs,
            // either multiplayer sort tabs or theme tabs.
            if (param.sender.gameObject == singlePlayerTab.gameObject)
            {
                OnMainFilterSet(LeaderBoardMainFilter.SinglePlayer);
            }
            else if (param.sender.gameObject == multiplayerTab.gameObject)
            {
                OnMainFilterSet(LeaderBoardMainFilter.Multiplayer);
            }
            else if (param.sender.gameObject == specialCompetitionTab.gameObject)
            {
                OnMainFilterSet(LeaderBoardMainFilter.SpecialCompetition);
            }
            else
            {
                OnSubFilterSet(param);
            }
        }
        else if (param.eventType == MenuEvents.PageUp)
        {
            List<NWRefThemeData> refList = null;
            if (mainFilter == LeaderBoardMainFilter.SinglePlayer)
            {
                refList = Globals.GetSinglePlayerThemeRefs();
            }
            else
            {
                refList = Globals.GetSpecialCompThemeRefs();
            }

            // The move forward is allowed everywhere except on the last stage of the last theme,
            // the limit ShowArrows uses.
            if (currentThemeLevel.Item1 < refList.Count && (currentThemeLevel.Item1 < refList.Count - 1 || currentThemeLevel.Item2 < refList[currentThemeLevel.Item1].levels.Count - 1))
            {
                // The level is only increased when it is not already the last level of the theme;
                // this bound comes from Globals.GetCurrentThemeRefs.
                if (currentThemeLevel.Item2 < Globals.GetCurrentThemeRefs()[currentThemeLevel.Item1].levels.Count - 1)
                {
                    currentThemeLevel.Item2++;
                }

                // Skips forward past levels flagged midoriyama, but never past the last level of
                // the theme.
                while (currentThemeLevel.Item2 < refList[currentThemeLevel.Item1].levels.Count - 1 && refList[currentThemeLevel.Item1].levels[currentThemeLevel.Item2].midoriyama)
                {
                    currentThemeLevel.Item2++;
                }

                // Landing on the last level while a later theme exists moves to level 0 of the
                // next theme and selects its tab. For example, with 5 levels, stepping from level
                // 3 reaches 4, which is Count-1, so with theme 1 present the result is (1,0).
                if (currentThemeLevel.Item2 == refList[currentThemeLevel.Item1].levels.Count - 1 && refList.Count > currentThemeLevel.Item1 + 1)
                {
                    currentThemeLevel.Item1++;
                    currentThemeLevel.Item2 = 0;
                    singlePlayerTabManager.SelectIndex(currentThemeLevel.Item1);
                }

                ShowArrows();
                // Moves the board two screen widths to the right; SlideBoardCo then eases it back
                // to the centre, and PageDown starts it from the left instead.
                leaderboardBackboard.transform.localPosition = new Vector3(Screen.width * 2, leaderboardBackboard.transform.localPosition.y, leaderboardBackboard.transform.localPosition.z);
                StartCoroutine("SlideBoardCo");
            }
        }
        else if (param.eventType == MenuEvents.PageDown)
        {
            // At (0,0) there is no previous stage, and the event is ignored.
            if (currentThemeLevel.Item1 > 0 || currentThemeLevel.Item2 > 0)
            {
                List<NWRefThemeData> refList = null;
                if (mainFilter == LeaderBoardMainFilter.SinglePlayer)
                {
                    refList = Globals.GetSinglePlayerThemeRefs();
                }
                else
                {
                    refList = Globals.GetSpecialCompThemeRefs();
                }

                // Steps back one level, or from level 0 of a theme to the last level of the theme
                // before it, selecting that theme's tab.
                if (currentThemeLevel.Item2 > 0)
                {
                    currentThemeLevel.Item2--;
                }
                else if (currentThemeLevel.Item1 > 0)
                {
                    currentThemeLevel.Item1--;
                    currentThemeLevel.Item2 = Globals.GetCurrentThemeRefs()[currentThemeLevel.Item1].levels.Count - 1;
                    singlePlayerTabManager.SelectIndex(currentThemeLevel.Item1);
                }

                // Skips backwards past midoriyama levels, stopping at level 0.
                while (currentThemeLevel.Item2 > 0 && Globals.GetCurrentThemeRefs()[currentThemeLevel.Item1].levels[currentThemeLevel.Item2].midoriyama)
                {
                    currentThemeLevel.Item2--;
                }

                ShowArrows();
                leaderboardBackboard.transform.localPosition = new Vector3(Screen.width * -2, leaderboardBackboard.transform.localPosition.y, leaderboardBackboard.transform.localPosition.z);
                StartCoroutine("SlideBoardCo");
            }
        }
        else if (param.eventType == MenuEvents.ButtonClicked)
        {
            // Row buttons are told apart by name. Profile buttons carry the row's _id as set in
            // DrawMPLeaderboardsCo, and practice buttons carry the account id as set in
            // DrawLeaderEntriesCo. ObjectId.Parse throws on a message that is not a valid id.
            if (param.sender.name.Contains("profile"))
            {
                if (mpSubFilter == MultiplayerSubFilter.TopDojo)
                {
                    // In the dojo view the message is the dojo's id; it is written to the cached
                    // player's dojoID and passed to the dojo profile menu.
                    Globals.cachedPlayer.playerData.dojoID = ObjectId.Parse(param.eventMessage);
                    MenuManager.Instance.ShowMenu(MenusToDisplay.DojoProfile, param.eventMessage);
                }
                else
                {
                    // The player profile menu receives the account id with a "friend|" prefix.
                    MenuManager.Instance.ShowMenu(MenusToDisplay.PlayerProfile, "friend|" + param.eventMessage);
                }
            }
            else if (param.sender.name.Contains("practice"))
            {
                // Starts a practice match against the player on that row, using the row data
                // cached for the current stage.
                ChallengePlayer(ObjectId.Parse(param.eventMessage));
            }
        }
    }

    /// <summary>
    /// Clears all caches so the next Enter fetches fresh rankings, destroys the drawn rows, hides
    /// the widgets and stops any fetch still in progress.
    /// </summary>
    public override void Exit()
    {
        isShowing = false;
        touchInput.enabled = false;

        cachedMultiplayerLeaderboard.Clear();
        cachedWorldLeaderBoard[LeaderBoardMainFilter.SinglePlayer].Clear();
        cachedWorldLeaderBoard[LeaderBoardMainFilter.SpecialCompetition].Clear();
        ResetLeaderboard();

        UIUtils.SetUIWidgetRecursively(this.gameObject, false);
        StopAllCoroutines();

        Bark.Event(new string[] { "PLAYER", "LEADERBOARD", "EXIT", Globals.mode.ToString(), System.DateTime.UtcNow.ToString() });
    }

    /// <summary>
    /// Switches the main filter and updates both tab bars. The world filters restart at theme 0,
    /// level 0 and rebuild the theme tabs for their own theme list, while multiplayer always
    /// reopens on top players. Redraws in every case.
    /// </summary>
    private void OnMainFilterSet(LeaderBoardMainFilter selectedFilter)
    {
        mainFilter = selectedFilter;

        switch (mainFilter)
        {
            case LeaderBoardMainFilter.SinglePlayer:
                mainTabManager.OnTabClicked(singlePlayerTab);
                multiplayerTabManager.ShowTabs(false);
                singlePlayerTabManager.ShowTabs(true);

                currentThemeLevel.Item1 = 0;
                currentThemeLevel.Item2 = 0;
                StartCoroutine("PopulateThemeTabs");

                break;
            case LeaderBoardMainFilter.Multiplayer:
                mainTabManager.OnTabClicked(multiplayerTab);
                mpSubFilter = MultiplayerSubFilter.TopPlayer;
                multiplayerTabManager.ShowTabs(true);
                singlePlayerTabManager.ShowTabs(false);
                break;
            case LeaderBoardMainFilter.SpecialCompetition:
                mainTabManager.OnTabClicked(specialCompetitionTab);
                multiplayerTabManager.ShowTabs(false);
                singlePlayerTabManager.ShowTabs(true);

                currentThemeLevel.Item1 = 0;
                currentThemeLevel.Item2 = 0;
                StartCoroutine("PopulateThemeTabs");

                break;
        }

        DrawLeaderboardEntries();
    }

    /// <summary>
    /// For multiplayer, the sort is chosen by whether the tab name contains "dojo". For the world
    /// filters, the theme index is parsed from the tab name, which PopulateThemeTabs sets to the
    /// index, and the level restarts at 0. A non-numeric name parses as 0.
    /// </summary>
    private void OnSubFilterSet(MenuEventParam tabParam)
    {
        TabButton clickedTab = tabParam.sender.gameObject.GetComponent<TabButton>();
        // A sender without a TabButton leaves the filters as they are, but the board is still
        // redrawn.
        if (clickedTab != null)
        {
            switch (mainFilter)
            {
                case LeaderBoardMainFilter.Multiplayer:
                    multiplayerTabManager.OnTabClicked(clickedTab);

                    if (tabParam.sender.name.Contains("dojo"))
                    {
                        mpSubFilter = MultiplayerSubFilter.TopDojo;
                    }
                    else
                    {
                        mpSubFilter = MultiplayerSubFilter.TopPlayer;
                    }
                    break;

                case LeaderBoardMainFilter.SinglePlayer:
                case LeaderBoardMainFilter.SpecialCompetition:
                    singlePlayerTabManager.OnTabClicked(clickedTab);
                    int.TryParse(tabParam.sender.name, out currentThemeLevel.Item1);
                    currentThemeLevel.Item2 = 0;
                    break;
            }
        }

        // Redraws after every sub-filter event, including when the filters did not change.
        DrawLeaderboardEntries();
    }

    /// <summary>
    /// Empties the board, eases it back to the centre, then draws the new stage's rows.
    /// </summary>
    private IEnumerator SlideBoardCo()
    {
        ResetLeaderboard();

        // Each frame closes 15*deltaTime of the remaining gap (about a quarter at 60 fps). From
        // 3840 units this takes roughly 27 frames to get within 2 units, and the board is left
        // there rather than snapped to zero.
        while (Mathf.Abs(Vector3.Distance(leaderboardBackboard.transform.localPosition, Vector3.zero)) > 2)
        {
            leaderboardBackboard.transform.localPosition = Vector3.Lerp(leaderboardBackboard.transform.localPosition, Vector3.zero, 15f * Time.deltaTime);
            yield return Globals.waitForEndOfFrame;
        }

        DrawLeaderboardEntries();
    }

    /// <summary>
    /// Both fetch coroutines are stopped by name, which works because they are also started by
    /// name, so only the latest request fills the tables. Then the board is cleared, the header is
    /// set and the matching coroutine is started.
    /// </summary>
    private void DrawLeaderboardEntries()
    {
        StopCoroutine("DrawLeaderEntriesCo");
        StopCoroutine("DrawMPLeaderboardsCo");
        ResetLeaderboard();
        noEntriesLabel.text = string.Empty;
        switch (mainFilter)
        {
            case LeaderBoardMainFilter.SpecialCompetition:
                string specialCompString = Localization.instance.Localize(Globals.GetSpecialCompThemeRefs()[currentThemeLevel.Item1].name);
                // The header shows a one-based level number: Item2 = 0 produces "Theme - 1".
                SetLeaderboardHeader(specialCompString + " - " + (currentThemeLevel.Item2 + 1), Globals.GetSpecialCompThemeRefs()[currentThemeLevel.Item1].themeIcon);
                StartCoroutine("DrawLeaderEntriesCo");
                break;
            case LeaderBoardMainFilter.SinglePlayer:
                string spThemeName = Localization.instance.Localize(Globals.GetSinglePlayerThemeRefs()[currentThemeLevel.Item1].name);
                SetLeaderboardHeader(spThemeName + " - " + (currentThemeLevel.Item2 + 1), Globals.GetSinglePlayerThemeRefs()[currentThemeLevel.Item1].themeIcon);
                StartCoroutine("DrawLeaderEntriesCo");
                break;
            case LeaderBoardMainFilter.Multiplayer:
                if (mpSubFilter == MultiplayerSubFilter.TopDojo)
                {
                    SetLeaderboardHeader(Localization.instance.Localize("ID_TOP_DOJO"), DOJO_ICON);
                }
                else
                {
                    SetLeaderboardHeader(Localization.instance.Localize("ID_TOP_PLAYER"), PLAYER_ICON);
                }
                StartCoroutine("DrawMPLeaderboardsCo");
                break;
        }

        // Arrow visibility always follows the position just drawn, including hiding both arrows
        // for multiplayer.
        ShowArrows();
    }

    /// <summary>
    /// Loads rows for the current theme and level, from the cache or with up to two server
    /// requests, then builds one row prefab per entry. Touch input is off during the load, so a
    /// swipe cannot start another page while this one is filling.
    /// </summary>
    private IEnumerator DrawLeaderEntriesCo()
    {
        touchInput.enabled = false;

        List<NWLeaderboardDisplayData> entriesToDisplay = new List<NWLeaderboardDisplayData>();

        // A miss at either nesting level triggers a fetch; a hit reuses the stored list.
        if (!cachedWorldLeaderBoard[mainFilter].ContainsKey(currentThemeLevel.Item1) || !cachedWorldLeaderBoard[mainFilter][currentThemeLevel.Item1].ContainsKey(currentThemeLevel.Item2))
        {
            NWGetLeaderboardEntries getEntriesObj = null;
            if (mainFilter == LeaderBoardMainFilter.SinglePlayer)
            {
                // Requests up to 30 top times for the level's levelID; the results are read from
                // the shared LeaderboardManager.Leaderboard.leaderboardEntries once entriesLoaded
                // is set.
                getEntriesObj = LeaderboardManager.Leaderboard.FindRank(RankType.TimesGlobalTop, Globals.GetSinglePlayerThemeRefs()[currentThemeLevel.Item1].levels[currentThemeLevel.Item2].levelID, 30);
            }
            else if (mainFilter == LeaderBoardMainFilter.SpecialCompetition)
            {
                getEntriesObj = LeaderboardManager.Leaderboard.FindRank(RankType.TimesGlobalTop, Globals.GetSpecialCompThemeRefs()[currentThemeLevel.Item1].levels[currentThemeLevel.Item2].levelID, 30);
            }

            // Polls once per frame. There is no timeout, so the coroutine waits until the reply is
            // flagged as loaded.
            while (!getEntriesObj.entriesLoaded)
            {
                yield return Globals.waitForEndOfFrame;
            }

            // Set when the local player's account is already in the top list; only then is the
            // second request skipped.
            bool inTopPercent = false;
            foreach (NWLeaderboardDisplayData entry in LeaderboardManager.Leaderboard.leaderboardEntries)
            {
                if (entry.leaderboardData.accountID == Globals.Player.Data._id)
                {
                    inTopPercent = true;
                }

                entriesToDisplay.Add(entry);
            }

            // The player is not in the top list, so a personal request with count 2 is sent and
            // its rows are appended after the top rows.
            if (!inTopPercent)
            {
                getEntriesObj = null;
                if (mainFilter == LeaderBoardMainFilter.SinglePlayer)
                {
                    getEntriesObj = LeaderboardManager.Leaderboard.FindRank(RankType.TimesGlobalPersonal, Globals.GetSinglePlayerThemeRefs()[currentThemeLevel.Item1].levels[currentThemeLevel.Item2].levelID, 2);
                }
                else if (mainFilter == LeaderBoardMainFilter.SpecialCompetition)
                {
                    getEntriesObj = LeaderboardManager.Leaderboard.FindRank(RankType.TimesGlobalPersonal, Globals.GetSpecialCompThemeRefs()[currentThemeLevel.Item1].levels[currentThemeLevel.Item2].levelID, 2);
                }

                while (!getEntriesObj.entriesLoaded)
                {
                    yield return Globals.waitForEndOfFrame;
                }

                entriesToDisplay.AddRange(LeaderboardManager.Leaderboard.leaderboardEntries);
            }

            // The nested dictionaries are created lazily, the first time a theme or level is
            // fetched.
            if (!cachedWorldLeaderBoard[mainFilter].ContainsKey(currentThemeLevel.Item1))
            {
                cachedWorldLeaderBoard[mainFilter].Add(currentThemeLevel.Item1, new Dictionary<int, List<NWLeaderboardDisplayData>>());
            }

            if (!cachedWorldLeaderBoard[mainFilter][currentThemeLevel.Item1].ContainsKey(currentThemeLevel.Item2))
            {
                cachedWorldLeaderBoard[mainFilter][currentThemeLevel.Item1].Add(currentThemeLevel.Item2, new List<NWLeaderboardDisplayData>());
            }

            cachedWorldLeaderBoard[mainFilter][currentThemeLevel.Item1][currentThemeLevel.Item2].AddRange(entriesToDisplay);
        }
        else
        {
            // Copied into a new list, so later changes to entriesToDisplay do not touch the cache.
            entriesToDisplay.AddRange(cachedWorldLeaderBoard[mainFilter][currentThemeLevel.Item1][currentThemeLevel.Item2]);
        }

        if (entriesToDisplay.Count == 0)
        {
            noEntriesLabel.text = Localization.instance.Localize("ID_NO_BEST_TIME_RECORDED");
        }
        else
        {

            for (int i = 0; i < entriesToDisplay.Count; i++)
            {
                GameObject leaderBoardEntry = null;
                Transform entryParent = null;

                // Index 30 and above holds the personal rows, shown in the separate table. For
                // example, 30 top rows plus 3 personal rows puts indices 30 to 32 under "your
                // ranking". With fewer than 30 top rows, the personal rows land in the top table.
                if (i >= 30)
                {
                    entryParent = lbTableYourRanking.transform;
                }
                else
                {
                    entryParent = lbTableTopRanking.transform;
                }

                // The row object is named after the rank padded to two digits: rank 7 gives "07".
                leaderBoardEntry = UIUtils.LoadUIPrefab("UI/NW_UI_LEADERBOARD_SINGLEPLAYER_PLAYER", entryParent, Vector3.zero, Vector3.one, entriesToDisplay[i].rank.ToString("D2"));
                UISlicedSprite rankingColorTab = leaderBoardEntry.transform.FindChild("bg_grey_box_ranking_tab").GetComponent<UISlicedSprite>();
                // The tab colour depends on list position rather than rank, so the first three
                // rows shown are gold, silver and bronze.
                switch (i)
                {
                    case 0:
                        rankingColorTab.color = Menu_AchievementMenu.TAB_GOLD;
                        break;
                    case 1:
                        rankingColorTab.color = Menu_AchievementMenu.TAB_SILVER;
                        break;
                    case 2:
                        rankingColorTab.color = Menu_AchievementMenu.TAB_BRONZE;
                        break;
                    default:
                        rankingColorTab.color = Menu_AchievementMenu.TAB_OTHER;
                        break;
                }

                // The player's own row loses its practice button; every other row carries its
                // account id, which ReceiveEvent passes to ChallengePlayer.
                if (entriesToDisplay[i].leaderboardData.accountID == Globals.Player.Data._id)
                {
                    UnityEngine.Object.Destroy(leaderBoardEntry.transform.FindChild("btn_practice").gameObject);
                }
                else
                {
                    leaderBoardEntry.transform.FindChild("btn_practice").GetComponent<EventButton>().SetEventMessage(entriesToDisplay[i].leaderboardData.accountID.ToString());
                    UIUtils.SetUIWidgetRecursively(leaderBoardEntry.transform.FindChild("btn_practice/lbl_practice_disabled").gameObject, false);
                }

                leaderBoardEntry.transform.FindChild("lbl_ranking_num").GetComponent<UILabel>().text = entriesToDisplay[i].rank.ToString("D2");
                leaderBoardEntry.transform.FindChild("lbl_player1_firstname").GetComponent<UILabel>().text = entriesToDisplay[i].username;
                leaderBoardEntry.transform.FindChild("lbl_player1_time").GetComponent<UILabel>().text = Timer.GetStringFromTicks(entriesToDisplay[i].leaderboardData.courseTime);

                //We have more than the # of top boxes, we need to hide the appropriate ones
                if (entriesToDisplay[i].rank <= 3)
                {
                    for (int j = 1; j < 4; j++)
                    {
                        if (entriesToDisplay[i].rank != j)
                        {
                            Transform toDestroy = leaderBoardEntry.transform.FindChild("bg_darkgrey_box_ranking_rank" + j);
                            if (toDestroy != null)
                            {
                                GameObject.Destroy(toDestroy.gameObject);
                            }
                        }
                    }

                    Transform toDestroyBox = leaderBoardEntry.transform.FindChild("bg_darkgrey_box_ranking_other");
                    if (toDestroyBox != null)
                    {
                        GameObject.Destroy(toDestroyBox.gameObject);
                    }
                }
                else
                {
                    for (int j = 1; j < 4; j++)
                    {
                        Transform toDestroy = leaderBoardEntry.transform.FindChild("bg_darkgrey_box_ranking_rank" + j);
                        if (toDestroy != null)
                        {
                            GameObject.Destroy(toDestroy.gameObject);
                        }
                    }
                }
            }
        }

        // The child tables are laid out first; the parent is repositioned a frame later so it uses
        // their updated sizes.
        lbTableTopRanking.repositionNow = true;
        lbTableYourRanking.repositionNow = true;
        yield return Globals.waitForEndOfFrame;
        lbParentTable.repositionNow = true;

        touchInput.enabled = true;
    }

    /// <summary>
    /// Same flow as DrawLeaderEntriesCo for ninja-point rankings: the top 30 players or dojos, plus
    /// up to 2 nearby entries when the player's own entry is missing, cached per sub-filter. It
    /// does not touch touchInput.
    /// </summary>
    private IEnumerator DrawMPLeaderboardsCo()
    {
        List<NWNinjaPointLeaderBoardEntry> entriesToDisplay = new List<NWNinjaPointLeaderBoardEntry>();

        if (!cachedMultiplayerLeaderboard.ContainsKey(mpSubFilter))
        {
            if (mpSubFilter == MultiplayerSubFilter.TopDojo)
            {
                // Results are read from LeaderboardManager.Leaderboard.cachedNinjaPointEntries
                // after replyReceived is set, so each request must be read before the next one is
                // sent.
                NWGetNinjaPointLeaderBoardEntries sendObj = LeaderboardManager.Leaderboard.GetNinjaPointRankings(NinjaWarriorClassLib.Sent.NWGetNinjaPointEntryData.NinjaLeaderBoardRequest.GetDojoRanking, 30, Globals.Player.Data._id);
                while (!sendObj.replyReceived)
                {
                    yield return Globals.waitForEndOfFrame;
                }

                entriesToDisplay.AddRange(LeaderboardManager.Leaderboard.cachedNinjaPointEntries);

                // The nearby dojo request is only made for a player who belongs to a dojo; with
                // ObjectId.Empty only the top list is shown.
                if (Globals.Player.Data.dojoID != ObjectId.Empty)
                {
                    bool inTopPercent = false;
                    foreach (NWNinjaPointLeaderBoardEntry entry in entriesToDisplay)
                    {
                        if (entry._id == Globals.Player.Data.dojoID)
                        {
                            inTopPercent = true;
                            break;
                        }
                    }

                    if (!inTopPercent)
                    {
                        sendObj = LeaderboardManager.Leaderboard.GetNinjaPointRankings(NinjaWarriorClassLib.Sent.NWGetNinjaPointEntryData.NinjaLeaderBoardRequest.GetNearbyDojoRanking, 2, Globals.Player.Data._id);
                        while (!sendObj.replyReceived)
                        {
                            yield return Globals.waitForEndOfFrame;
                        }

                        entriesToDisplay.AddRange(LeaderboardManager.Leaderboard.cachedNinjaPointEntries);
                    }
                }
            }
            else if (mpSubFilter == MultiplayerSubFilter.TopPlayer)
            {
                NWGetNinjaPointLeaderBoardEntries sendObj = LeaderboardManager.Leaderboard.GetNinjaPointRankings(NinjaWarriorClassLib.Sent.NWGetNinjaPointEntryData.NinjaLeaderBoardRequest.GetPlayerRanking, 30, Globals.Player.Data._id);
                while (!sendObj.replyReceived)
                {
                    yield return Globals.waitForEndOfFrame;
                }

                entriesToDisplay.AddRange(LeaderboardManager.Leaderboard.cachedNinjaPointEntries);

                bool inTopPercent = false;
                foreach (NWNinjaPointLeaderBoardEntry entry in entriesToDisplay)
                {
                    if (entry._id == Globals.Player.Data._id)
                    {
                        inTopPercent = true;
                        break;
                    }
                }

                if (!inTopPercent)
                {
                    sendObj = LeaderboardManager.Leaderboard.GetNinjaPointRankings(NinjaWarriorClassLib.Sent.NWGetNinjaPointEntryData.NinjaLeaderBoardRequest.GetNearbyPlayerRanking, 2, Globals.Player.Data._id);
                    while (!sendObj.replyReceived)
                    {
                        yield return Globals.waitForEndOfFrame;
                    }

                    entriesToDisplay.AddRange(LeaderboardManager.Leaderboard.cachedNinjaPointEntries);
                }
            }

            // Dictionary.Add throws on a duplicate key; the ContainsKey check before the fetch
            // prevents this, as each new draw stops the one before it.
            cachedMultiplayerLeaderboard.Add(mpSubFilter, new List<NWNinjaPointLeaderBoardEntry>());
            cachedMultiplayerLeaderboard[mpSubFilter].AddRange(entriesToDisplay);
        }
        else
        {
            entriesToDisplay.AddRange(cachedMultiplayerLeaderboard[mpSubFilter]);
        }

        if (entriesToDisplay.Count > 0)
        {
            for (int i = 0; i < entriesToDisplay.Count; i++)
            {
                Transform entryParent = null;
                // Rows at index 30 and above are the nearby entries and go into the lower table.
                if (i < 30)
                {
                    entryParent = lbTableTopRanking.transform;
                }
                else
                {
                    entryParent = lbTableYourRanking.transform;
                }

                GameObject leaderBoardEntry = null;

                if (mpSubFilter == MultiplayerSubFilter.TopDojo)
                {
                    // Multiplayer rows are named by list index rather than by board position.
                    leaderBoardEntry = UIUtils.LoadUIPrefab("UI/NW_UI_LEADERBOARD_MULTIPLAYER_DOJO", entryParent, Vector3.zero, Vector3.one, i.ToString("D2"));

                    // The member count is padded to two digits over a fixed 50, so 7 members shows
                    // "MEMBERS: 07/50".
                    leaderBoardEntry.transform.FindChild("lbl_dojo1_member_number").GetComponent<UILabel>().text = "MEMBERS: " + entriesToDisplay[i].dojoMemberCount.ToString("D2") + "/50";
                    leaderBoardEntry.transform.FindChild("spr_img_dojo").GetComponent<UISprite>().spriteName = entriesToDisplay[i].dojoIcon;
                }
                else
                {
                    leaderBoardEntry = UIUtils.LoadUIPrefab("UI/NW_UI_LEADERBOARD_MULTIPLAYER_WORLD", entryParent, Vector3.zero, Vector3.one, i.ToString("D2"));
                    // Players without a dojo name have the dojo label and icon removed from their
                    // row instead of showing empty widgets.
                    if (!string.IsNullOrEmpty(entriesToDisplay[i].dojoDisplayName))
                    {
                        leaderBoardEntry.transform.FindChild("lbl_player1_dojo_name").GetComponent<UILabel>().text = entriesToDisplay[i].dojoDisplayName;
                        leaderBoardEntry.transform.FindChild("spr_img_dojo").GetComponent<UISprite>().spriteName = entriesToDisplay[i].dojoIcon;
                    }
                    else
                    {
                        GameObject.Destroy(leaderBoardEntry.transform.FindChild("lbl_player1_dojo_name").gameObject);
                        GameObject.Destroy(leaderBoardEntry.transform.FindChild("spr_img_dojo").gameObject);
                    }
                    leaderBoardEntry.transform.FindChild("lbl_player1_level").GetComponent<UILabel>().text = entriesToDisplay[i].playerLevel.ToString();
                }

                leaderBoardEntry.transform.FindChild("lbl_display_name").GetComponent<UILabel>().text = entriesToDisplay[i].displayName;
                leaderBoardEntry.transform.FindChild("lbl_display_np").GetComponent<UILabel>().text = entriesToDisplay[i].ninjaPoints.ToString();
                leaderBoardEntry.transform.FindChild("lbl_ranking_num").GetComponent<UILabel>().text = entriesToDisplay[i].boardPosition.ToString();
                // The profile button carries the entry's _id, a dojo id or an account id depending
                // on the sub-filter, which ReceiveEvent reads back.
                leaderBoardEntry.transform.FindChild("btn_view_profile").GetComponent<EventButton>().SetEventMessage(entriesToDisplay[i]._id.ToString());

                //We have more than the # of top boxes, we need to hide the appropriate ones
                if (i < 3)
                {
                    for (int j = 1; j < 4; j++)
                    {
                        if (i != j - 1)
                        {
                            GameObject.Destroy(leaderBoardEntry.transform.FindChild("bg_darkgrey_box_ranking_rank" + j).gameObject);
                        }
                    }
                    GameObject.Destroy(leaderBoardEntry.transform.FindChild("bg_darkgrey_box_ranking_other").gameObject);
                }
                else
                {
                    for (int j = 1; j < 4; j++)
                    {
                        GameObject.Destroy(leaderBoardEntry.transform.FindChild("bg_darkgrey_box_ranking_rank" + j).gameObject);
                    }
                }
            }
        }

        // Same two-step layout as in DrawLeaderEntriesCo: the child tables first, then the parent
        // table a frame later.
        lbTableTopRanking.repositionNow = true;
        lbTableYourRanking.repositionNow = true;
        yield return Globals.waitForEndOfFrame;
        lbParentTable.repositionNow = true;
    }

    /// <summary>
    /// Sets the header text and the icon sprite.
    /// </summary>
    private void SetLeaderboardHeader(string headerText, string headerIconName)
    {
        SetLeaderboardHeader(headerText);
        headerIcon.spriteName = headerIconName;
    }

    private void SetLeaderboardHeader(string headerText)
    {
        headerLabel.text = headerText;
    }

    /// <summary>
    /// Multiplayer hides both arrows. Otherwise next is hidden only at the last level of the last
    /// theme, and previous only at (0,0); PageUp uses the same forward limit.
    /// </summary>
    private void ShowArrows()
    {
        if (mainFilter == LeaderBoardMainFilter.Multiplayer)
        {
            UIUtils.SetUIWidgetRecursively(nextStageArrow, false);
            UIUtils.SetUIWidgetRecursively(previousStageArrow, false);
        }
        else
        {
            List<NWRefThemeData> refList = null;
            if (mainFilter == LeaderBoardMainFilter.SinglePlayer)
            {
                refList = Globals.GetSinglePlayerThemeRefs();
            }
            else
            {
                refList = Globals.GetSpecialCompThemeRefs();
            }

            UIUtils.SetUIWidgetRecursively(nextStageArrow, !(currentThemeLevel.Item1 == refList.Count - 1 && currentThemeLevel.Item2 == refList[currentThemeLevel.Item1].levels.Count - 1));
            UIUtils.SetUIWidgetRecursively(previousStageArrow, currentThemeLevel.Item1 > 0 || currentThemeLevel.Item2 > 0);
        }
    }

    /// <summary>
    /// Rebuilds the theme tabs for the current world filter: old tabs are destroyed, the panel's
    /// scroll is reset, and one tab is created per theme, named with its index, which
    /// OnSubFilterSet parses back. The manager is initialized only after all tabs are added, and
    /// then the current theme is selected.
    /// </summary>
    private IEnumerator PopulateThemeTabs()
    {
        UIUtils.DestroyChildren(themeTabTable.transform);
        themeTabPanel.transform.localPosition = origThemePos;
        themeTabPanel.clipRange = origThemeClip;
        singlePlayerTabManager.ClearManagedTabs();

        List<NWRefThemeData> themeRefs = null;
        
        if (mainFilter == LeaderBoardMainFilter.SinglePlayer)
        {
            themeRefs = Globals.GetSinglePlayerThemeRefs();
        }
        else if (mainFilter == LeaderBoardMainFilter.SpecialCompetition)
        {
            themeRefs = Globals.GetSpecialCompThemeRefs();
        }

        for (int i = 0; i < themeRefs.Count; i++)
        {
            GameObject themeTab = UIUtils.LoadUIPrefab("UI/NW_UI_THEME_TAB", themeTabTable.transform, Vector3.zero, Vector3.one, i.ToString());
            // Theme names are localized and upper-cased for the tab label.
            themeTab.transform.FindChild("lbl_theme_name").GetComponent<UILabel>().text = Localization.instance.Localize(themeRefs[i].name).ToUpper();
            singlePlayerTabManager.AddTab(themeTab.GetComponent<TabButton>());
        }

        themeTabTable.repositionNow = true;
        singlePlayerTabManager.Initialize();
        multiplayerTabManager.ShowTabs(false);

        singlePlayerTabManager.SelectIndex(currentThemeLevel.Item1);

        yield return Globals.waitForEndOfFrame;
    }

    /// <summary>
    /// The drag panel is disabled while its position and clip are restored and the rows are
    /// destroyed, then enabled again. This leaves the next rows starting from an unscrolled list.
    /// </summary>
    private void ResetLeaderboard()
    {
        leaderboardDrgPanel.enabled = false;
        leaderboardDrgPanel.StopDragging();
        leaderboardPanel.clipRange = origPanelClip;
        leaderboardPanel.transform.localPosition = origPanelPos;
        UIUtils.DestroyChildren(this.lbTableTopRanking.transform);
        UIUtils.DestroyChildren(this.lbTableYourRanking.transform);
        leaderboardDrgPanel.enabled = true;
    }

    /// <summary>
    /// Looks up the account in the cached rows of the current stage and, on a match, sets up a
    /// multiplayer run against that entry's recorded stage data before opening the avatar editor.
    /// With no match nothing happens.
    /// </summary>
    private void ChallengePlayer(ObjectId accountID)
    {
        foreach (NWLeaderboardDisplayData entry in cachedWorldLeaderBoard[mainFilter][currentThemeLevel.Item1][currentThemeLevel.Item2])
        {
            if (entry.leaderboardData.accountID == accountID)
            {
                // The level to play comes from the entry's challengeID, mapped through
                // Globals.GetLevelIndex.
                Globals.currentLevel = Globals.GetLevelIndex(entry.leaderboardData.challengeID);
                Globals.multiplayerOpponent = new NWRandomOpponent();
                Globals.multiplayerOpponent._id = entry.leaderboardData.accountID;
                Globals.multiplayerOpponent.oppName = entry.username;
                Globals.multiplayerOpponent.oppStageData = entry.leaderboardData;
                // The mode switches to Multiplayer before the next menu opens, so that menu sees
                // the opponent set above.
                Globals.mode = Mode.Multiplayer;
                MenuManager.Instance.ShowMenu(MenusToDisplay.BoostAvatarEditor, string.Empty);
                break;
            }
        }
    }
}
