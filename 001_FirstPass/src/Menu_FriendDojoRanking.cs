/*
 * Shows a friends or dojo-members ranking for one level, chosen by the theme and level indices
 * passed to Enter. Entering or changing the tab calls DrawFriendDojoMenu, which updates the tab
 * visuals, clears the table, bumps a request counter and starts a coroutine. That coroutine
 * fetches entries through LeaderboardManager unless the tab is already cached. It then creates one
 * row per entry with rank, time and name, and wires practice buttons for other players. Pressing
 * practice reads the row's cached entry to set up an opponent and opens the avatar editor. The
 * cache survives a trip to the player profile and is cleared on any other exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using Ixnonex.NinjaWarrior;

/// <summary>
/// Presents a list of friend's and dojo mate's ranking based on their current rank in the game.
/// </summary>
public class Menu_FriendDojoRanking : Menu_Base
{
    /// <summary>
    /// The values also serve as keys of cachedEntries, one cached list per tab.
    /// </summary>
    public enum FriendDojoRankingFilter
    {
        Friends = 0,
        Dojo = 1
    }

    FriendDojoRankingFilter menuFilter;

    /// <summary>
    /// Current level id.
    /// </summary>
    int currentLvl;
    /// <summary>
    /// Current theme index.
    /// </summary>
    int currentTheme;

    GameObject boardParent;

    UIPanel pnlBoard;
    UIDraggablePanel drgPnlBoard;
    UITable boardTbl;

    Vector3 origBoardPos;
    Vector4 origBoardClip;

    UILabel headerLbl;

    GameObject dojoFilterBtn;
    GameObject friendFilterBtn;

    GameObject dojoFilterIcon;
    GameObject friendFilterIcon;

    GameObject loadingIcon;

    /// <summary>
    /// Each DrawFriendDojoMenu call increments this counter; a running coroutine compares its
    /// captured copy against it to learn whether a newer draw has replaced it.
    /// </summary>
    int drawRequestId;

    /// <summary>
    /// Holds a copied entry list per tab, so switching back to a tab already fetched redraws
    /// without a new request.
    /// </summary>
    Dictionary<FriendDojoRankingFilter, List<NWLeaderboardDisplayData>> cachedEntries;
    /// <summary>
    /// Initializes the ranking menu
    /// </summary>
    public override void Initialize()
    {
        currentLvl = 0;
        currentTheme = 0;

        boardParent = transform.FindChild("parent_rankings").gameObject;
        pnlBoard = boardParent.transform.FindChild("pnl_rankings").GetComponent<UIPanel>();
        drgPnlBoard = pnlBoard.GetComponent<UIDraggablePanel>();
        boardTbl = pnlBoard.transform.FindChild("tbl_rankings").GetComponent<UITable>();

        // Saved so ClearTable can return the panel to its original position and clip range.
        origBoardPos = pnlBoard.transform.localPosition;
        origBoardClip = pnlBoard.clipRange;

        //top label
        headerLbl = transform.FindChild("lbl_board_name").GetComponent<UILabel>();

        //tabs
        dojoFilterBtn = transform.FindChild("btn_dojo_member_ranking").gameObject;
        friendFilterBtn = transform.FindChild("btn_friends_ranking").gameObject;

        dojoFilterIcon = transform.FindChild("spr_icon_dojo").gameObject;
        friendFilterIcon = transform.FindChild("spr_friend_icons").gameObject;

        //loadingIcon
        loadingIcon = transform.FindChild("NW_UI_LOADING_ICON").gameObject;

        cachedEntries = new Dictionary<FriendDojoRankingFilter, List<NWLeaderboardDisplayData>>();

        // The menu stays hidden until Enter.
        UIUtils.SetUIWidgetRecursively(gameObject, false);
    }

    /// <summary>
    /// Enters the ranking menu
    /// </summary>
    /// <param name="opParams">op parameters</param>
    public override void Enter(string opParams)
    {
        UIUtils.SetUIWidgetRecursively(gameObject, true);

        // Every Enter starts on the friends tab, whichever tab was shown last time.
        menuFilter = FriendDojoRankingFilter.Friends;
        
        //Get the current leaderboard to display
        string[] split = opParams.Split('|');

        // opParams is expected as "theme|level", so "2|5" sets currentTheme to 2 and currentLvl to
        // 5. With fewer than two parts the previous values stay, and a part that fails to parse
        // becomes 0.
        if (split.Length >= 2)
        {
            int.TryParse(split[0], out currentTheme);
            int.TryParse(split[1], out currentLvl);
        }

        DrawFriendDojoMenu();
    }

    /// <summary>
    /// Updates the ranking menu
    /// </summary>
    public override void Update()
    {
       
    }

    /// <summary>
    /// Exits the ranking menu
    /// </summary>
    public override void Exit()
    {
        // Leaving for the player profile keeps the cache, so coming back shows the same lists
        // without refetching.
        if (MenuManager.Instance.GetCurrentMenuEnum() != MenusToDisplay.PlayerProfile)
        {
            cachedEntries.Clear();
        }

        UIUtils.SetUIWidgetRecursively(gameObject, false);
    }

    /// <summary>
    /// Receives a menu event from another entity
    /// </summary>
    public override void ReceiveEvent(MenuEventParam param)
    {
        if (param.eventType == MenuEvents.ButtonClicked)
        {
            if (param.sender.name == "btn_practice")
            {
                //set mode and level
                Globals.currentLevel = currentLvl;
                Globals.currentThemeIndex = currentTheme;
                Globals.mode = Mode.SinglePractice;

                //attach the opponent for the practice
                Globals.multiplayerOpponent = new NWRandomOpponent();

                // Rows are named by two-digit index ("00", "01", ...), so the button's parent name
                // parses back to the row index. For example, "03" selects the fourth cached entry
                // of the current tab.
                Globals.multiplayerOpponent._id = 
                    cachedEntries[menuFilter][int.Parse(param.sender.parent.name)].leaderboardData.accountID;

                Globals.multiplayerOpponent.oppName = cachedEntries[menuFilter][int.Parse(param.sender.parent.name)].username;
                Globals.multiplayerOpponent.oppStageData = cachedEntries[menuFilter][int.Parse(param.sender.parent.name)].leaderboardData;

                MenuManager.Instance.ShowMenu(MenusToDisplay.BoostAvatarEditor, string.Empty);
            }
        }
        else if (param.eventType == MenuEvents.FilterSet)
        {
            // A FilterSet from any other sender keeps the current tab but still redraws.
            if (param.sender.gameObject == friendFilterBtn)
            {
                menuFilter = FriendDojoRankingFilter.Friends;
            }
            else if (param.sender.gameObject == dojoFilterBtn)
            {
                menuFilter = FriendDojoRankingFilter.Dojo;
            }

            DrawFriendDojoMenu();
        }
    }

    private void UpdateTabs()
    {
        if (menuFilter == FriendDojoRankingFilter.Friends)
        {
            // Each tab has an on and an off background: the selected tab shows on, the other shows
            // off, and only the selected tab's icon is visible.
            UIUtils.SetUIWidgetRecursively(
                friendFilterBtn.transform.FindChild("bg_whitebox_on").gameObject, true);
            UIUtils.SetUIWidgetRecursively(
                friendFilterBtn.transform.FindChild("bg_whitebox_off").gameObject, false);

            UIUtils.SetUIWidgetRecursively(
                dojoFilterBtn.transform.FindChild("bg_whitebox_on").gameObject, false);
            UIUtils.SetUIWidgetRecursively(
                dojoFilterBtn.transform.FindChild("bg_whitebox_off").gameObject, true);

            UIUtils.SetUIWidgetRecursively(friendFilterIcon, true);
            UIUtils.SetUIWidgetRecursively(dojoFilterIcon, false);

            headerLbl.text = "FRIENDS RANKING";
        }
        else
        {
            UIUtils.SetUIWidgetRecursively(
                friendFilterBtn.transform.FindChild("bg_whitebox_on").gameObject, false);
            UIUtils.SetUIWidgetRecursively(
                friendFilterBtn.transform.FindChild("bg_whitebox_off").gameObject, true);

            UIUtils.SetUIWidgetRecursively(
                dojoFilterBtn.transform.FindChild("bg_whitebox_on").gameObject, true);
            UIUtils.SetUIWidgetRecursively(
                dojoFilterBtn.transform.FindChild("bg_whitebox_off").gameObject, false);

            UIUtils.SetUIWidgetRecursively(friendFilterIcon, false);
            UIUtils.SetUIWidgetRecursively(dojoFilterIcon, true);

            headerLbl.text = "DOJO MEMBERS RANKING";
        }
    }

    private void ClearTable()
    {
        UIUtils.DestroyChildren(boardTbl.transform);

        drgPnlBoard.StopDragging();

        // Restoring the saved clip range and position removes any scroll offset left from the
        // previous list, so the new rows start from the original view.
        pnlBoard.clipRange = origBoardClip;
        pnlBoard.transform.localPosition = origBoardPos;
    }

    private void DrawFriendDojoMenu()
    {
        UpdateTabs();

        ClearTable();

        // The increment has to come before StartCoroutine, because the coroutine copies the
        // counter on its first line.
        drawRequestId++;
        StartCoroutine(DrawFriendDojoMenuCo());
    }

    private IEnumerator DrawFriendDojoMenuCo()
    {
        // For a cached tab the coroutine never yields, so the whole table is drawn inside the
        // StartCoroutine call.
        int requestId = drawRequestId;

        // The loading icon is hidden at the start of every draw.
        if (loadingIcon.activeSelf)
        {
            UIUtils.SetUIWidgetRecursively(loadingIcon, false);
        }

        //load the leaderboards

        if (!cachedEntries.ContainsKey(menuFilter))
        {
            NWGetLeaderboardEntries fetchLeaderboards = null;

            if (menuFilter == FriendDojoRankingFilter.Friends)
            {
                // The theme and level indices pick the level ID from Globals; an index outside
                // those lists throws here.
                fetchLeaderboards = LeaderboardManager.Leaderboard.FindRank(RankType.TimesFriendsPersonal,
                Globals.GetCurrentThemeRefs()[currentTheme].levels[currentLvl].levelID, 5);
            }
            else
            {
                fetchLeaderboards = LeaderboardManager.Leaderboard.FindRank(RankType.TimesDojoPersonal,
                Globals.GetCurrentThemeRefs()[currentTheme].levels[currentLvl].levelID, 5);
            }

            // Polls once per end of frame until the fetch reports its entries loaded, with no
            // timeout.
            while (!fetchLeaderboards.entriesLoaded)
            {
                yield return Globals.waitForEndOfFrame;
            }

            // The entries are copied into a new list, so later queries that refill the shared
            // leaderboard list do not change this tab's cache. A draw that was replaced by a newer
            // one stops here without caching or drawing; every filter change starts a new draw, so
            // a draw still current is keyed by menuFilter.
            if (requestId != drawRequestId)
            {
                yield break;
            }

            cachedEntries.Add(menuFilter, new List<NWLeaderboardDisplayData>(
                LeaderboardManager.Leaderboard.leaderboardEntries));
        }

        //Draw the leaderboard entries
        for (int i = 0; i < cachedEntries[menuFilter].Count; i++)
        {
            // Each row is parented to the table and named by its zero-padded index, which
            // ReceiveEvent later parses back.
            GameObject leaderboardEntry = UIUtils.LoadUIPrefab("UI/NW_UI_FRIENDS_DOJO_RANKING_PLAYER",
                boardTbl.transform, Vector3.zero, Vector3.one, i.ToString("D2"));


            //Grab the ranking.
            leaderboardEntry.transform.FindChild("lbl_ranking_num").GetComponent<UILabel>()
                .text = cachedEntries[menuFilter][i].rank.ToString();

            //Grab the time.
            leaderboardEntry.transform.FindChild("lbl_player1_time").GetComponent<UILabel>()
                .text =  Timer.GetStringFromTicks(cachedEntries[menuFilter][i].leaderboardData.courseTime);

            //Grab the name.
            leaderboardEntry.transform.FindChild("lbl_player1_firstname").GetComponent<UILabel>()
                .text = cachedEntries[menuFilter][i].username;

            // The top three rows keep only their matching rank box. For example, i = 1 keeps
            // "bg_darkgrey_box_ranking_rank2" and destroys rank1, rank3 and the "other" box. Rows
            // from i = 3 on destroy all three rank boxes and keep "other".
            if (i<3)
            {
                //big labels

                for (int k=1;k<4;k++ )
                {
                    if (i != k - 1)
                    {
                        Destroy(leaderboardEntry.transform.FindChild("bg_darkgrey_box_ranking_rank" + k.ToString()).gameObject);
                    }
                }

                Destroy(leaderboardEntry.transform.FindChild("bg_darkgrey_box_ranking_other").gameObject);
            }
            else
            {
                //small labels

                for (int k=1;k<4;k++ )
                {
                    Destroy(leaderboardEntry.transform.FindChild("bg_darkgrey_box_ranking_rank" + k.ToString()).gameObject);
                }
            }

            // The player's own row gets no practice button.
            if (cachedEntries[menuFilter][i].leaderboardData.accountID != Globals.Player.Data._id)
            {

                leaderboardEntry.transform.FindChild("btn_practice").GetComponent<EventButton>()
                    .SetEventMessage(cachedEntries[menuFilter][i].leaderboardData.accountID.ToString());

                // At or below the Completed tutorial stage, lbl_practice is hidden; past it,
                // lbl_practice_disabled is hidden instead, so exactly one of the two labels stays
                // visible.
                if (Globals.Player.Data.tutorialProgress <= (int)(TutorialManager.TutorialProgress.Completed))
                {
                    UIUtils.SetUIWidgetRecursively(leaderboardEntry.transform.FindChild("btn_practice/lbl_practice").gameObject, false);
                }
                else
                {
                    UIUtils.SetUIWidgetRecursively(leaderboardEntry.transform.FindChild("btn_practice/lbl_practice_disabled").gameObject, false);
                }
            }
            else
            {
                UIUtils.SetUIWidgetRecursively(leaderboardEntry.transform.FindChild("btn_practice").gameObject, false);
            }
        }

        // Asks UITable to lay out the new rows on its next update.
        boardTbl.repositionNow = true;
    }
}
