/*
 * Shows the multiplayer ranking menu, which switches between a personal world ranking and a dojo
 * ranking. Enter and the tab clicks set the filter, then DrawMPLeaderboardMenu resets the tabs,
 * header and tables and starts a coroutine. The coroutine fetches rankings from the leaderboard
 * manager, or reuses the per-filter cache, and builds one row prefab per entry. Clicking a row's
 * profile button comes back through ReceiveEvent with the entry id and opens the matching profile
 * menu. Exit clears the cache, so the next visit fetches again.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using NinjaWarriorClassLib.Reply;
using UnityEngine;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class Menu_MultiplayerLeaderBoard : Menu_Base
{
    /// <summary>
    /// Chosen ranking. Every draw step reads it, and the cache is keyed by it.
    /// </summary>
    private MultiPlayerLBFilter menuFilter;
    
    private GameObject boardParent;
    private UIPanel boardPnl;
    private UIDraggablePanel boardDrgPnl;
    
    private UITable boardTblParent;
    private UITable boardTblMain;
    private UITable boardTblSub;
    
    /// <summary>
    /// Panel position and clip range captured in Initialize, so ResetTables can undo any scrolling
    /// before a redraw.
    /// </summary>
    private Vector3 origPos;
    private Vector4 origClipping;
    
    private GameObject dojoTab;
    private GameObject worldTab;
    private UILabel menuHeaderLbl;
    
    private GameObject loadingIcon;

    
    /// <summary>
    /// Entry lists already fetched this visit, keyed by filter, so switching tabs back does not
    /// query again. Cleared in Exit.
    /// </summary>
    private Dictionary<MultiPlayerLBFilter,List<NWNinjaPointLeaderBoardEntry>> cachedEntries; 

    public enum MultiPlayerLBFilter
    {
        Personal,
        Dojo,
    }

    public Menu_MultiplayerLeaderBoard()
    { }

    /// <summary>
    /// Must run before Enter. It looks up every child by its hierarchy name and caches the results,
    /// then hides the menu's widgets until Enter shows them.
    /// </summary>
    public override void Initialize()
    {
        menuFilter = MultiPlayerLBFilter.Personal;

        boardParent       = transform.FindChild("parent_ranking_table").gameObject;
        boardPnl      = boardParent.transform.FindChild("pnl_ranking_table").GetComponent<UIPanel>();
        boardDrgPnl   = boardPnl.GetComponent<UIDraggablePanel>();
        
        boardTblParent = boardPnl.transform.FindChild("tbl_rankings").GetComponent<UITable>();
        boardTblMain   = boardTblParent.transform.FindChild("tbl_rankings_main").GetComponent<UITable>();
        boardTblSub    = boardTblParent.transform.FindChild("tbl_rankings_sub").GetComponent<UITable>();
        
        // Read before any dragging can happen, so these hold the resting scroll state.
        origPos = boardPnl.transform.localPosition;
        origClipping = boardPnl.clipRange;

        dojoTab    = transform.FindChild("btn_dojo").gameObject;
        worldTab   = transform.FindChild("btn_world").gameObject;
        menuHeaderLbl = transform.FindChild("lbl_menu_header").GetComponent<UILabel>();

        loadingIcon = transform.FindChild("NW_UI_LOADING_ICON").gameObject;

        cachedEntries = new Dictionary<MultiPlayerLBFilter, List<NWNinjaPointLeaderBoardEntry>>();
        
        UIUtils.SetUIWidgetRecursively(gameObject, false);
    }

    /// <summary>
    /// Any parameter string containing "dojo" opens the dojo ranking. Every other string, including
    /// an empty one, opens the world ranking.
    /// </summary>
    public override void Enter(string opParams)
    {
        UIUtils.SetUIWidgetRecursively(gameObject, true);

        if (opParams.Contains("dojo"))
        {
            menuFilter = MultiPlayerLBFilter.Dojo;
        }
        else
        {
            menuFilter = MultiPlayerLBFilter.Personal;
        }

        DrawMPLeaderboardMenu();

        // Records the entry with the current game mode and UTC time. Exit records the matching
        // exit.
        Bark.Event("PLAYER", "LEADERBOARD", "ENTER", Globals.mode.ToString(), DateTime.UtcNow.ToString());
    }

    public override void Update()
    { }

    public override void Exit()
    {
        cachedEntries.Clear();

        Bark.Event("PLAYER", "LEADERBOARD", "EXIT", Globals.mode.ToString(), DateTime.UtcNow.ToString());
        UIUtils.SetUIWidgetRecursively(gameObject, false);
    }

    /// <summary>
    /// Row buttons carry the entry's id as their message (see the SetEventMessage call in the
    /// coroutine), so the message is an ObjectId string.
    /// </summary>
    public override void ReceiveEvent(MenuEventParam param)
    {
        if (param.eventType == MenuEvents.ButtonClicked)
        {
            // In dojo mode the id is parsed and stored as the cached player's dojo id before the
            // dojo profile opens. That assumes the message is a valid ObjectId string.
            if (menuFilter == MultiPlayerLBFilter.Dojo)
            {
                Globals.cachedPlayer.playerData.dojoID = ObjectId.Parse(param.eventMessage);
                MenuManager.Instance.ShowMenu(MenusToDisplay.DojoProfile, param.eventMessage);
            }
            else
            {
                // The world ranking hands the player id to the profile menu with a "friend|"
                // prefix.
                MenuManager.Instance.ShowMenu(MenusToDisplay.PlayerProfile, "friend|" + param.eventMessage);
            }

            return;
        }

        if (param.eventType == MenuEvents.FilterSet)
        {
            if (param.sender.gameObject == dojoTab)
            {
                menuFilter = MultiPlayerLBFilter.Dojo;

                // Stops a draw that may still be waiting on a reply. Otherwise it could keep
                // adding rows from the old filter into the tables that were just cleared. Stopping
                // by name works because the coroutine is started by name.
                StopCoroutine("DrawMPLeaderboardMenuCo");
                DrawMPLeaderboardMenu();
            }
            else if (param.sender.gameObject == worldTab)
            {
                menuFilter = MultiPlayerLBFilter.Personal;
                
                StopCoroutine("DrawMPLeaderboardMenuCo");
                DrawMPLeaderboardMenu();
            }
        }
    }

    /// <summary>
    /// Shows the "on" sprite on the active tab and the "off" sprite on the other.
    /// </summary>
    private void UpdateTabs()
    {
        if (menuFilter == MultiPlayerLBFilter.Dojo)
        {
            UIUtils.SetUIWidgetRecursively(dojoTab.transform.FindChild("spr_btn_white_on").gameObject, true);
            UIUtils.SetUIWidgetRecursively(dojoTab.transform.FindChild("spr_btn_white_off").gameObject, false);
            
            UIUtils.SetUIWidgetRecursively(worldTab.transform.FindChild("spr_btn_white_on").gameObject, false);
            UIUtils.SetUIWidgetRecursively(worldTab.transform.FindChild("spr_btn_white_off").gameObject, true);
        }
        else
        {
            UIUtils.SetUIWidgetRecursively(dojoTab.transform.FindChild("spr_btn_white_on").gameObject, false);
            UIUtils.SetUIWidgetRecursively(dojoTab.transform.FindChild("spr_btn_white_off").gameObject, true);
            
            UIUtils.SetUIWidgetRecursively(worldTab.transform.FindChild("spr_btn_white_on").gameObject, true);
            UIUtils.SetUIWidgetRecursively(worldTab.transform.FindChild("spr_btn_white_off").gameObject, false);
        }
    }

    private void UpdateHeader()
    {
        if (menuFilter == MultiPlayerLBFilter.Dojo)
        {
            menuHeaderLbl.text = "DOJO RANKING";
        }
        else
        {
            menuHeaderLbl.text = "WORLD RANKING";
        }
    }

    /// <summary>
    /// Stops any drag, restores the saved scroll, and removes all rows, so each draw starts from an
    /// empty, unscrolled board.
    /// </summary>
    private void ResetTables()
    {
        boardDrgPnl.StopDragging();
        
        boardPnl.transform.localPosition = origPos;
        boardPnl.clipRange               = origClipping;

        UIUtils.DestroyChildren(boardTblMain.transform);
        UIUtils.DestroyChildren(boardTblSub.transform);
    }
    
    /// <summary>
    /// Order matters: the tables must be cleared before the coroutine adds rows.
    /// </summary>
    private void DrawMPLeaderboardMenu()
    {
        UpdateTabs();
        UpdateHeader();
        ResetTables();

        StartCoroutine("DrawMPLeaderboardMenuCo");
    }

    private System.Collections.IEnumerator DrawMPLeaderboardMenuCo()
    {
        var entriesToDisplay = new List<NWNinjaPointLeaderBoardEntry>();

        if (loadingIcon.activeSelf)
        {
            UIUtils.SetUIWidgetRecursively(loadingIcon, false);
        }

        // On a cache miss the coroutine fetches data for the current filter. On a hit it only
        // copies the cached list.
        if (!cachedEntries.ContainsKey(menuFilter))
        {
            if (menuFilter == MultiPlayerLBFilter.Dojo)
            {
                // Requests the top 30 dojos. The reply is read from the leaderboard's shared
                // cachedNinjaPointEntries once replyReceived turns true. The loop polls once per
                // frame with no timeout.
                var sendObj = LeaderboardManager.Leaderboard.GetNinjaPointRankings(NinjaWarriorClassLib.Sent.NWGetNinjaPointEntryData.NinjaLeaderBoardRequest.GetDojoRanking, 30, Globals.Player.Data._id);

                while (!sendObj.replyReceived)
                {
                    yield return Globals.waitForEndOfFrame;
                }

                entriesToDisplay.AddRange(LeaderboardManager.Leaderboard.cachedNinjaPointEntries);

                // With no dojo set, only the top list is shown.
                if (Globals.Player.Data.dojoID != ObjectId.Empty)
                {
                    var inTopPercent = false;

                    foreach (var entry in entriesToDisplay)
                    {
                        if (entry._id == Globals.Player.Data.dojoID)
                        {
                            inTopPercent = true;
                            break;
                        }
                    }

                    // If the player's dojo is not in the top list, a second request for 2 nearby
                    // dojos is appended after the top entries. With 30 top entries those rows land
                    // at indexes 30 and up.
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
            else if (menuFilter == MultiPlayerLBFilter.Personal)
            {
                var sendObj = LeaderboardManager.Leaderboard.GetNinjaPointRankings(NinjaWarriorClassLib.Sent.NWGetNinjaPointEntryData.NinjaLeaderBoardRequest.GetPlayerRanking, 30, Globals.Player.Data._id);

                while (!sendObj.replyReceived)
                {
                    yield return Globals.waitForEndOfFrame;
                }

                entriesToDisplay.AddRange(LeaderboardManager.Leaderboard.cachedNinjaPointEntries);

                // Same two-step fetch as the dojo branch, but it matches the player's own id and
                // has no empty-id check.
                var inTopPercent = false;

                foreach (var entry in entriesToDisplay)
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

            // The cache gets its own list, filled from the entries just fetched.
            cachedEntries.Add(menuFilter, new List<NWNinjaPointLeaderBoardEntry>());
            cachedEntries[menuFilter].AddRange(entriesToDisplay);
        }
        else
        {
            entriesToDisplay.AddRange(cachedEntries[menuFilter]);
        }

        if (entriesToDisplay.Count > 0)
        {
            for (int i = 0; i < entriesToDisplay.Count; i++)
            {
                Transform entryParent = null;

                // The first 30 rows go in the main table and any appended nearby rows go in the
                // sub table. With 32 entries, indexes 30 and 31 fall into the sub table.
                if (i < 30)
                {
                    entryParent = boardTblMain.transform;
                }
                else
                {
                    entryParent = boardTblSub.transform;
                }

                GameObject leaderBoardEntry = null;

                if (menuFilter == MultiPlayerLBFilter.Dojo)
                {
                    // Each row is named by its index in two digits: index 5 becomes "05".
                    leaderBoardEntry = UIUtils.LoadUIPrefab("UI/NW_UI_LEADERBOARD_MULTIPLAYER_DOJO", entryParent,
                        Vector3.zero, Vector3.one, i.ToString("D2"));

                    // The member count is padded to two digits against a fixed 50: a count of 7
                    // shows "MEMBERS: 07/50".
                    leaderBoardEntry.transform.FindChild("lbl_dojo1_member_number").GetComponent<UILabel>().text =
                        "MEMBERS: " + entriesToDisplay[i].dojoMemberCount.ToString("D2") + "/50";
                }
                else
                {
                    leaderBoardEntry = UIUtils.LoadUIPrefab("UI/NW_UI_LEADERBOARD_MULTIPLAYER_WORLD", entryParent,
                        Vector3.zero, Vector3.one, i.ToString("D2"));

                    // Players with no dojo name lose both the dojo label and the dojo icon instead
                    // of showing an empty label.
                    if (!string.IsNullOrEmpty(entriesToDisplay[i].dojoDisplayName))
                    {
                        leaderBoardEntry.transform.FindChild("lbl_player1_dojo_name").GetComponent<UILabel>().text = 
                            entriesToDisplay[i].dojoDisplayName;
                    }
                    else
                    {
                        Destroy(leaderBoardEntry.transform.FindChild("lbl_player1_dojo_name").gameObject);
                        Destroy(leaderBoardEntry.transform.FindChild("spr_img_dojo").gameObject);
                    }
                    
                    leaderBoardEntry.transform.FindChild("lbl_player1_level").GetComponent<UILabel>().text = entriesToDisplay[i].playerLevel.ToString();
                }

                leaderBoardEntry.transform.FindChild("lbl_display_name").GetComponent<UILabel>().text = entriesToDisplay[i].displayName;
                leaderBoardEntry.transform.FindChild("lbl_display_np").GetComponent<UILabel>().text = entriesToDisplay[i].ninjaPoints.ToString();
                // The shown rank is the server's boardPosition, not the row index, so nearby rows
                // show their real rank.
                leaderBoardEntry.transform.FindChild("lbl_ranking_num").GetComponent<UILabel>().text = entriesToDisplay[i].boardPosition.ToString();

                leaderBoardEntry.transform.FindChild("btn_view_profile").GetComponent<EventButton>().SetEventMessage(
                    entriesToDisplay[i]._id.ToString()
                    );

                // The medal background is chosen by row index, not by boardPosition. Rows 0 to 2
                // keep only box rank(i+1) and lose the plain box. For example, i=1 destroys rank1
                // and rank3 and keeps rank2. Every later row loses all three rank boxes and keeps
                // the plain one.
                if (i < 3)
                {
                    for (int j = 1; j < 4; j++)
                    {
                        if (i != j - 1)
                        {
                            Destroy(leaderBoardEntry.transform.FindChild("bg_darkgrey_box_ranking_rank" + j).gameObject);
                        }
                    }

                    Destroy(leaderBoardEntry.transform.FindChild("bg_darkgrey_box_ranking_other").gameObject);
                }
                else
                {
                    for (int j = 1; j < 4; j++)
                    {
                        Destroy(leaderBoardEntry.transform.FindChild("bg_darkgrey_box_ranking_rank" + j).gameObject);
                    }
                }
            }
        }

        // Waits a frame so the objects destroyed above are actually gone before the tables measure
        // their children.
        yield return Globals.waitForEndOfFrame;

        boardTblMain.Reposition();
        boardTblSub.Reposition();

        // The parent table is repositioned a frame after the two child tables, so it stacks them
        // using their updated sizes.
        yield return Globals.waitForEndOfFrame;

        boardTblParent.Reposition();
    }
}
