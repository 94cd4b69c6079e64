/*
 * Runs the dojo screen: it shows a dojo's profile and member list, and lets the player search for,
 * create, edit, join or leave a dojo, or promote and demote other members. Initialize caches child
 * widgets once and builds the icon browser. Enter chooses a panel from its parameter and the
 * player's dojo, and ReceiveEvent sends button, text, tab and icon events on to draw methods or
 * coroutines. Each server call is a DojoManager request whose replyReceived flag a coroutine polls
 * once per end of frame. DojoManager.Instance.cachedDojo and cachedDojoMemberList then hold the
 * data that DrawMenu and the edit form read, so a lookup must have filled them before either runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NinjaWarriorClassLib;
using MongoDB.Bson;
using Ixnonex.NinjaWarrior;

/// <summary>
/// A menu driven by the menu manager through Initialize, Enter, ReceiveEvent and Exit; every panel
/// is a child of this object and is switched on and off with UIUtils.SetUIWidgetRecursively rather
/// than created per visit.
/// </summary>
public class Menu_DojoProfile : Menu_Base
{
    /// <summary>
    /// Shown while search and create requests are pending, and hidden again by the draw methods and
    /// once those requests finish.
    /// </summary>
    private GameObject loadingIcon;

    //***Dojo profile UI***
    private GameObject joinedDojoTabs;          // Tab with the title my dojo in NW_UI_TAB_MAIN when you already joined a dojo
    private GameObject noDojoTabs;              // Tab with the title my dojo in NW_UI_TAB_MAIN when you don't have a dojo
    /// <summary>
    /// Root of the profile view holding the info box and the member table; Enter hides it and
    /// DrawDojoProfileMenu shows it again.
    /// </summary>
    private GameObject dojoProfileParent;
    /// <summary>
    /// Root of the form shared by creating and editing a dojo; isEditing decides which request its
    /// submit button sends.
    /// </summary>
    private GameObject editDojoParent;
    private GameObject searchDojoParent;
    /// <summary>
    /// Icon picker opened by a ShowObj event and closed by a HideObj event from one of its entries.
    /// </summary>
    private GameObject browseIconParent;
    /// <summary>
    /// Shown only to the dojo master by DrawMenu, and hidden again on each Enter and each
    /// DrawDojoProfileMenu call.
    /// </summary>
    private GameObject editDojoTab;
    private GameObject createDojoTab;
    private UILabel dojoName;
    private UILabel dojoNinjaPoints;
    private UILabel dojoMember;
    /// <summary>
    /// Despite its child name, this label shows the pending text for a player whose join request is
    /// still waiting, and is empty otherwise.
    /// </summary>
    private UILabel dojoPendingLabel;
    private UILabel dojoDescription;
    /// <summary>
    /// Its atlas also supplies every icon offered in the browser, and its spriteName is set from
    /// the dojo's imageURL field.
    /// </summary>
    private UISprite dojoIcon;
    /// <summary>
    /// ReceiveEvent matches clicks by comparing the sender's name with this object's name, so the
    /// names of these two buttons must stay unique among senders.
    /// </summary>
    private GameObject leaveButton;
    private GameObject joinButton;
    private GameObject dojoInfoBox;
    private UIPanel membersPanel;
    private UIDraggablePanel membersDrgPanel;
    /// <summary>
    /// Position and clip range captured before any scrolling; ResetTablesPosition writes both back
    /// to return the member list to its starting view.
    /// </summary>
    private Vector3 origPos;
    private Vector4 origClipping;
    private UITable tableMembers;
    //***Makign/Editing Dojo***
    private bool isEditing = true;
    private UIInput inDojoNameEdit;
    private UIInput inDojoDescEdit;
    /// <summary>
    /// Its spriteName is the icon sent with create and edit requests; it is filled from the cached
    /// dojo, cleared for a new dojo, or set by picking an icon.
    /// </summary>
    private UISlicedSprite dojoIconEdit;
    //***Searching for Dojo***
    private UIInput inSearchBox;
    private UITable dojoResultTbl;
    private UIPanel dojoResultPnl;
    private UIDraggablePanel dojoResultDrgPnl;
    /// <summary>
    /// Starting position and clip of the search results panel, restored by ResetSearchPanels before
    /// each new search.
    /// </summary>
    private Vector3 origResultPos;
    private Vector4 origResultClip;
    //***Browsing Icon***
    private UITable browseIconTable;
    private UIPanel browseIconPanel;
    private UIDraggablePanel browseIconDragPanel;
    private Vector3 browseIconOrigPos;
    private Vector4 browseIconOrigClip;

    /// <summary>
    /// Every path looked up here must exist under this menu's transform, since each result is used
    /// at once through .gameObject or GetComponent.
    /// </summary>
    public override void Initialize()
    {
        loadingIcon = transform.FindChild("NW_UI_LOADING_ICON").gameObject;
        joinedDojoTabs = transform.FindChild("tabs_dojo").gameObject;
        noDojoTabs = transform.FindChild("tabs_no_dojo").gameObject;
        dojoProfileParent = transform.FindChild("pnl_dojo_profile").gameObject;
        editDojoParent = transform.FindChild("pnl_create_edit_dojo").gameObject;
        searchDojoParent = transform.FindChild("pnl_search_dojo").gameObject;
        browseIconParent = transform.FindChild("pnl_browse").gameObject;

        dojoInfoBox = dojoProfileParent.transform.FindChild("pnl_dojo_info_box").gameObject;
        dojoName = dojoInfoBox.transform.FindChild("lbl_dojo_title").GetComponent<UILabel>();
        dojoNinjaPoints = dojoInfoBox.transform.FindChild("lbl_ninja_point_#").GetComponent<UILabel>();
        dojoMember = dojoInfoBox.transform.FindChild("lbl_members_#").GetComponent<UILabel>();
        dojoPendingLabel = dojoInfoBox.transform.FindChild("lbl_date_created").GetComponent<UILabel>();
        dojoDescription = dojoInfoBox.transform.FindChild("lbl_dojo_description").GetComponent<UILabel>();
        dojoIcon = dojoInfoBox.transform.FindChild("spr_img_dojo").GetComponent<UISprite>();
        leaveButton = dojoInfoBox.transform.FindChild("btn_leave").gameObject;
        joinButton = dojoInfoBox.transform.FindChild("btn_join").gameObject;

        membersPanel = dojoProfileParent.transform.FindChild("pnl_members_parent/pnl_members").GetComponent<UIPanel>();
        membersDrgPanel = membersPanel.GetComponent<UIDraggablePanel>();
        origPos = membersPanel.transform.localPosition;
        origClipping = membersPanel.clipRange;
        tableMembers = membersPanel.transform.FindChild("tbl_dojo_members").GetComponent<UITable>();
        // A sorted NGUI table orders its children by name, which is why DrawMenu names each member
        // row with its two-digit position, so "09" comes before "10".
        tableMembers.sorted = true;
        tableMembers.sortedReverse = false;
        
        editDojoTab = joinedDojoTabs.transform.FindChild("btn_tab_edit_dojo_info").gameObject;
        createDojoTab = noDojoTabs.transform.FindChild("btn_tab_create_dojo").gameObject;
        
        inDojoNameEdit = editDojoParent.transform.FindChild("create_dojo/name_input_box").GetComponent<UIInput>();
        inDojoDescEdit = editDojoParent.transform.FindChild("create_dojo/description_input_box").GetComponent<UIInput>();
        dojoIconEdit = editDojoParent.transform.FindChild("NW_UI_DOJO_SYMBOLS/spr_symbol_temp").GetComponent<UISlicedSprite>();
        
        inSearchBox = searchDojoParent.transform.FindChild("search_dojo/search_box").GetComponent<UIInput>();
        dojoResultPnl = searchDojoParent.transform.FindChild("pnl_dojos_parent/pnl_dojos").GetComponent<UIPanel>();
        dojoResultDrgPnl = dojoResultPnl.GetComponent<UIDraggablePanel>();
        origResultPos = dojoResultPnl.transform.localPosition;
        origResultClip = dojoResultPnl.clipRange;
        dojoResultTbl = dojoResultPnl.transform.FindChild("tbl_dojos_list").GetComponent<UITable>();
        
        browseIconPanel = browseIconParent.transform.FindChild("pnl_browse_icons").GetComponent<UIPanel>();
        browseIconDragPanel = browseIconPanel.GetComponent<UIDraggablePanel>();
        browseIconTable = browseIconPanel.transform.FindChild("tbl_symbol_boxes").GetComponent<UITable>();
        browseIconOrigPos = browseIconPanel.transform.localPosition;
        browseIconOrigClip = browseIconPanel.clipRange;

        // Icons are built before the recursive hide below, so the new entries start hidden with
        // the rest of the menu.
        InitializeBrowseIcons();
        // The whole menu stays hidden until Enter switches it back on.
        UIUtils.SetUIWidgetRecursively(gameObject, false);
    }

    /// <summary>
    /// Creates one symbol entry for each sprite name in the profile icon's atlas, so every sprite
    /// in that atlas becomes a choice, and asks the table to lay them out on its next update.
    /// </summary>
    private void InitializeBrowseIcons()
    {
        //Fill in sprites
        foreach (string atlas in dojoIcon.atlas.GetListOfSprites())
        {
            GameObject temp = UIUtils.LoadUIPrefab("UI/NW_UI_DOJO_SYMBOLS", browseIconTable.transform, Vector3.zero, Vector3.one, atlas);
            temp.transform.FindChild("spr_symbol").GetComponent<UISprite>().spriteName = atlas;
        }
        browseIconTable.repositionNow = true;
    }

    /// <summary>
    /// Three routes: empty parameter, or a cached player who is the local player in the same dojo,
    /// shows the player's own dojo or the search screen; "back" redraws from cached data without a
    /// request; any other value, such as "friend", loads the cached player's dojo.
    /// </summary>
    public override void Enter(string opParams)
    {
        // The menu is switched on as a whole, then every dynamic panel and tab is hidden, so only
        // the panel the route below chooses becomes visible.
        UIUtils.SetUIWidgetRecursively(gameObject, true);
        //Hide dynamic tabs
        UIUtils.SetUIWidgetRecursively(browseIconParent, false);
        UIUtils.SetUIWidgetRecursively(editDojoParent, false);
        UIUtils.SetUIWidgetRecursively(searchDojoParent, false);
        UIUtils.SetUIWidgetRecursively(dojoProfileParent, false);
        UIUtils.SetUIWidgetRecursively(joinedDojoTabs, false);
        UIUtils.SetUIWidgetRecursively(noDojoTabs, false);
        UIUtils.SetUIWidgetRecursively(editDojoTab, false);
        UIUtils.SetUIWidgetRecursively(createDojoTab, false);

        //Determing appropriate dynamic tabs
        if (string.IsNullOrEmpty(opParams) || (Globals.cachedPlayer != null && Globals.cachedPlayer._id == Globals.Player.Data._id && Globals.cachedPlayer.playerData.dojoID == Globals.Player.Data.dojoID))
        {
            // A player with an empty dojo id has no dojo and lands on the search screen; otherwise
            // their dojo is fetched and drawn when the reply arrives.
            if (Globals.Player.Data.dojoID == ObjectId.Empty)
            {
                DrawDojoSearchMenu();
            }
            else 
            {
                StartCoroutine(GetDojoCo(Globals.Player.Data.dojoID));
            }
        }
        else if (opParams != "back") //You get a proper playerID when you enter from player profiles.
        {
            // Reached from a player profile or from viewing another dojo; it reads
            // Globals.cachedPlayer, which the caller sets before entering with such a parameter.
            StartCoroutine(GetDojoCo(Globals.cachedPlayer.playerData.dojoID));
        }
        else if(opParams == "back")
        {
            // Redraws the profile from DojoManager's cached dojo and member list; EditDojoCo
            // returns here after an edit.
            DrawDojoProfileMenu();
        }

        // The banner shows the localized dojo header on every entry, whichever route ran above.
        TopBar.instance.ShowBanner(true);
        TopBar.instance.SetBannerText(Localization.instance.Localize("ID_DOJO_HEADER"));

        //Log Dojo menu enter event
        Bark.Event(new string[] { 
                    "PLAYER",
                    "DOJO", 
                    "ENTER",
                    DateTime.UtcNow.ToString()
        });
    }

    public override void Update()
    {
    }

    /// <summary>
    /// Also closes the message menu, which DrawMenu and JoinLeaveDojoCo may have opened with
    /// "dojo".
    /// </summary>
    public override void Exit()
    {
        UIUtils.SetUIWidgetRecursively(gameObject, false);
        MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).Exit();

        //Log Dojo menu exit event
        Bark.Event(new string[] { 
                    "PLAYER",
                    "DOJO", 
                    "EXIT",
                    DateTime.UtcNow.ToString()
        });
    }

    /// <summary>
    /// Dispatches on event type, then on the sender's object name; for member and dojo buttons the
    /// event message carries an id string that DrawMenu or GetDojoSearchResults attached with
    /// SetEventMessage.
    /// </summary>
    public override void ReceiveEvent(MenuEventParam param)
    {
        if (param.eventType == MenuEvents.ButtonClicked)
        {
            if (param.sender.name == leaveButton.name)
            {
                StartCoroutine(JoinLeaveDojoCo(false));
            }
            else if (param.sender.name == joinButton.name)
            {
                StartCoroutine(JoinLeaveDojoCo(true));
            }
            else if (param.sender.name == "btn_view_profile")              //Opens player profile (requires ObjectId in event message)
            {
                // The player profile receives the member id prefixed with "dojoMember|".
                MenuManager.Instance.ShowMenu(MenusToDisplay.PlayerProfile, "dojoMember|"+param.eventMessage);
            }
            else if (param.sender.name == "btn_promote")                   //Promotes selected member
            {
                // The event message is the member's _id string, which PromoteDemoteMemberCo turns
                // back into an ObjectId.
                StartCoroutine(PromoteDemoteMemberCo(true, param.eventMessage ));
            }
            else if (param.sender.name == "btn_demote")                    //Demotes selected member
            {
                StartCoroutine(PromoteDemoteMemberCo(false, param.eventMessage));
            }
            else if (param.sender.name == "btn_view_dojo_profile")         //Opens another dojo profile (requires ObjectId in event message)
            {
                // When a player is cached, the id is written into that player's dojo id, and
                // Enter("friend") then loads it through the "other player" path (for the player
                // themselves too, as the dojo id no longer matches their own). This changes what
                // Globals.cachedPlayer reports as that player's dojo. Otherwise the dojo is loaded directly.
                ObjectId viewDojoID = new ObjectId(param.eventMessage);
                if (Globals.cachedPlayer != null)
                {
                    Globals.cachedPlayer.playerData.dojoID = viewDojoID;
                    Enter("friend");
                }
                else
                {
                    StartCoroutine(GetDojoCo(viewDojoID));
                }
            }
        }
        else if (param.eventType == MenuEvents.TextSubmitted)
        {
            // Create and edit share one submit button, so the last tab drawn through
            // DrawDojoEditCreateMenu decides which request is sent.
            if (param.sender.name == "btn_create_edit")      //Submits edit or create button depending on Tab
            {
                if (isEditing)
                {
                    StartCoroutine(EditDojoCo());
                }
                else
                {
                    StartCoroutine(CreateDojoCo());
                }
            }
            else if (param.sender.name == "btn_search_button" )   //Sends search request
            {
                // The search coroutine reads the query from inSearchBox itself, not from the
                // event.
                StartCoroutine(GetDojoSearchResults());
            }
        }
        else if (param.eventType == MenuEvents.FilterSet)
        {
            // Marks the clicked tab as active by turning on its grey "on" sprite and off its "off"
            // sprite, so every tab sender needs both children.
            UIUtils.SetUIWidgetRecursively(param.sender.transform.FindChild("spr_tab_grey_on").gameObject, true);
            UIUtils.SetUIWidgetRecursively(param.sender.transform.FindChild("spr_tab_grey_off").gameObject, false);
            if (param.sender.name == "btn_tab_edit_dojo_info")               //Edit current dojo info
            {
                DrawDojoEditCreateMenu(true);
            }
            else if (param.sender.name == "btn_tab_create_dojo")             //Create a new dojo
            {
                DrawDojoEditCreateMenu(false);
            }
            else if (param.sender.name == "btn_tab_my_dojo")
            {
                DrawDojoProfileMenu();
            }
            else if (param.sender.name == "btn_tab_search_dojo")
            {
                DrawDojoSearchMenu();
            }
        }
        else if (param.eventType == MenuEvents.ShowObj)
        {
            // Opens the icon picker over the create and edit form.
            UIUtils.SetUIWidgetRecursively(browseIconParent, true); //Show browse icons
        }
        else if (param.eventType == MenuEvents.HideObj)
        {
            // The sender is the picked entry; its symbol sprite name becomes the icon sent with
            // the next create or edit request.
            dojoIconEdit.spriteName = param.sender.FindChild("spr_symbol").GetComponent<UISprite>().spriteName;     //Set chosen icon
            UIUtils.SetUIWidgetRecursively(browseIconParent, false);   //Hide browse icons
        }
    }

    /// <summary>
    /// Dragging is stopped first so panel momentum cannot move the list after the position is
    /// restored. The rows are destroyed, and both position and clip range are reset, because
    /// scrolling changes both.
    /// </summary>
    private void ResetTablesPosition()
    {
        membersDrgPanel.StopDragging();
        UIUtils.DestroyChildren(tableMembers.gameObject);
        membersPanel.transform.localPosition = origPos;
        membersPanel.clipRange = origClipping;
    }

    /// <summary>
    /// Shows the joined-dojo tabs and profile panel with My Dojo marked active, clears old rows,
    /// then fills them in DrawMenu. The edit tab is hidden here, and DrawMenu shows it again for a
    /// master.
    /// </summary>
    private void DrawDojoProfileMenu()
    {
        UIUtils.SetUIWidgetRecursively(noDojoTabs, false);
        UIUtils.SetUIWidgetRecursively(joinedDojoTabs, true);
        UIUtils.SetUIWidgetRecursively(searchDojoParent, false);
        UIUtils.SetUIWidgetRecursively(dojoProfileParent, true);
        UIUtils.SetUIWidgetRecursively(editDojoParent, false);
        UIUtils.SetUIWidgetRecursively(editDojoTab, false);
        UIUtils.SetUIWidgetRecursively(loadingIcon, false);
        UIUtils.SetUIWidgetRecursively(joinedDojoTabs.transform.FindChild("btn_tab_my_dojo/spr_tab_grey_on").gameObject, true);
        UIUtils.SetUIWidgetRecursively(joinedDojoTabs.transform.FindChild("btn_tab_my_dojo/spr_tab_grey_off").gameObject, false);
        ResetTablesPosition();
        StartCoroutine(DrawMenu());
    }

    /// <summary>
    /// Sends a find request for the id and waits for the reply. A valid cached dojo then triggers a
    /// member list request and a full redraw; otherwise the info box is hidden and the message menu
    /// closed.
    /// </summary>
    private IEnumerator GetDojoCo(ObjectId dojoID)
    {
        NWDojoFind findDojoObj = DojoManager.Instance.FindDojo( dojoID );
        while (!findDojoObj.replyReceived)
        {
            yield return Globals.waitForEndOfFrame;
        }
        // Stored even when null or empty, so the cached player's dojo data, when a player is
        // cached, always matches the last lookup.
        if (Globals.cachedPlayer != null)
        {
            Globals.cachedPlayer.dojoData = DojoManager.Instance.cachedDojo;
        }
        // A null result or an empty id counts as not found.
        if (DojoManager.Instance.cachedDojo != null && DojoManager.Instance.cachedDojo._id != ObjectId.Empty)
        {
            
            NWDojoMemberList getMemberList = DojoManager.Instance.MemberList(DojoManager.Instance.cachedDojo._id);
            UIUtils.DestroyChildren(tableMembers.gameObject);
            ResetTablesPosition();
            // The redraw waits for the member list, because DrawMenu reads cachedDojoMemberList
            // for buttons and rows.
            while (!getMemberList.replyReceived)
            {
                yield return Globals.waitForEndOfFrame;
            }
            DrawDojoProfileMenu();
        }
        else
        {
            UIUtils.SetUIWidgetRecursively(dojoInfoBox.gameObject, false);
            MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).Exit();
        }
    }

    /// <summary>
    /// A coroutine so it can wait one frame before laying out the table. Unity destroys objects at
    /// the end of the frame, so the rows and row parts removed here are gone before Reposition
    /// runs.
    /// </summary>
    private IEnumerator DrawMenu()
    {
        //Dojo profile box:
        dojoName.text = DojoManager.Instance.cachedDojo.name;
        dojoNinjaPoints.text = DojoManager.Instance.cachedDojo.countLifetimeNinjaPointsGained.ToString();
        // Members are shown against a fixed cap of 50, the same limit that hides the join button
        // further down.
        dojoMember.text = DojoManager.Instance.cachedDojo.countMemebers.ToString() + "/50";
        dojoDescription.text = DojoManager.Instance.cachedDojo.message;
        dojoIcon.spriteName = DojoManager.Instance.cachedDojo.imageURL;

        // True only when the viewed dojo is the local player's own dojo.
        var isMember = (Globals.Player.Data.dojoID == DojoManager.Instance.cachedDojo._id);

        //Sets correct rank and join/leave button
        if (isMember)       //Setting buttons
        {
            // Rank checks compare enum values, relying on the order pending < initiate < sensei <
            // master. Promoting is rank + 1, and demoting an initiate sets none.
            if (Globals.Player.Data.dojoRank >= NWDojoData.DojoRank.PENDING)
            {
                // Opens the message menu with "dojo" for a member at pending rank or above.
                MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).Enter("dojo");
            }
            //Player is pending
            if (Globals.Player.Data.dojoRank == NWDojoData.DojoRank.PENDING)
            {
                dojoPendingLabel.text = Localization.instance.Localize("ID_PENDING");
            }
            else
            {
                dojoPendingLabel.text = string.Empty;
            }
            //Sets buttons depending on whether you can leave
            if (Globals.Player.Data.dojoRank != NWDojoData.DojoRank.MASTER || DojoManager.Instance.cachedDojoMemberList.Count == 1)
            {
                UIUtils.SetUIWidgetRecursively(leaveButton, true);
                UIUtils.SetUIWidgetRecursively(joinButton, false);
            }
            else
            {
                UIUtils.SetUIWidgetRecursively(leaveButton, false);
                UIUtils.SetUIWidgetRecursively(joinButton, false);
            }
        }
        else if (Globals.Player.Data.dojoID == ObjectId.Empty)     //not part of the dojo
        {
            UIUtils.SetUIWidgetRecursively(leaveButton, false);
            dojoPendingLabel.text = string.Empty;
            // Join is offered only while the dojo has fewer than 50 members: 49 shows the button,
            // 50 hides it.
            UIUtils.SetUIWidgetRecursively(joinButton, (DojoManager.Instance.cachedDojo.countMemebers < 50));
        }
        else                                                            //Part of another dojo, no join button
        {
            UIUtils.SetUIWidgetRecursively(leaveButton, false);
            UIUtils.SetUIWidgetRecursively(joinButton, false);
            dojoPendingLabel.text = string.Empty;
        }

        //Edit dojo tab active
        if (isMember && Globals.Player.Data.dojoRank == NWDojoData.DojoRank.MASTER)
        {
            UIUtils.SetUIWidgetRecursively(editDojoTab, true);
            UIUtils.SetUIWidgetRecursively(joinedDojoTabs.transform.FindChild("btn_tab_edit_dojo_info/spr_tab_grey_on").gameObject, false);
        }
        else
        {
            // For everyone else the My Dojo tab button is hidden in this view.
            UIUtils.SetUIWidgetRecursively(joinedDojoTabs.transform.FindChild("btn_tab_my_dojo").gameObject, false);
        }


        //Profile View:
        for (var ii = 0; ii < DojoManager.Instance.cachedDojoMemberList.Count; ii++)
        {
            // Confirmed members are always listed. Pending requests are listed only to members of
            // this dojo whose own rank is sensei or higher.
            if (DojoManager.Instance.cachedDojoMemberList[ii].dojoRank > NWDojoData.DojoRank.PENDING
                || (DojoManager.Instance.cachedDojoMemberList[ii].dojoRank == NWDojoData.DojoRank.PENDING
                && isMember && Globals.Player.Data.dojoRank >= NWDojoData.DojoRank.SENSEI))
            {
                // Each row is named by its position as two digits, such as 7 becoming "07", so the
                // sorted table orders rows by position.
                GameObject clone = UIUtils.LoadUIPrefab("UI/NW_UI_DOJO_MEMBER_LIST", tableMembers.transform, Vector3.zero, Vector3.one,
                    DojoManager.Instance.cachedDojoMemberList[ii].dojoPosition.ToString("D2")).gameObject;
                clone.transform.FindChild("lbl_username").GetComponent<UILabel>().text = DojoManager.Instance.cachedDojoMemberList[ii].name;
                // Positions count from 0, so position 0 is shown as rank 1.
                clone.transform.FindChild("lbl_ranking#").GetComponent<UILabel>().text = (DojoManager.Instance.cachedDojoMemberList[ii].dojoPosition + 1).ToString();
                //Disables Profile Button Tab if current member is you
                if (DojoManager.Instance.cachedDojoMemberList[ii]._id == Globals.Player.Data._id)
                {
                    // The player's own row has no view-profile button.
                    Destroy(clone.transform.FindChild("btn_view_profile").gameObject);
                }

                //Set rank color
                if (DojoManager.Instance.cachedDojoMemberList[ii].dojoPosition < 3)
                {
                    // Positions 0 to 2 keep only their matching highlight box. Example: position 1
                    // keeps spr_greybox_rank2 and loses rank1, rank3 and the plain box.
                    for (int jj = 0; jj < 3; jj++)
                    {
                        if (DojoManager.Instance.cachedDojoMemberList[ii].dojoPosition != jj)
                        {
                            Destroy(clone.transform.FindChild("spr_greybox_rank" + (jj + 1).ToString()).gameObject);
                        }
                    }
                    Destroy(clone.transform.FindChild("spr_greybox_other").gameObject);
                }
                else
                {
                    // Positions 3 and above lose all three top-rank boxes and keep
                    // spr_greybox_other.
                    for (int jj = 0; jj < 3; jj++)
                    {
                        Destroy(clone.transform.FindChild("spr_greybox_rank" + (jj + 1).ToString()).gameObject);
                    }
                }
                //Set Dojo title.
                UILabel dojoTitle = clone.transform.FindChild("lbl_dojo_title").GetComponent<UILabel>();
                // Ranks without a case here, such as NONE, keep the prefab's default title text.
                switch (DojoManager.Instance.cachedDojoMemberList[ii].dojoRank)
                {
                    case NWDojoData.DojoRank.INITIATE:
                        dojoTitle.text = "Initiate";
                        break;
                    case NWDojoData.DojoRank.SENSEI:
                        dojoTitle.text = "Ninja";
                        break;
                    case NWDojoData.DojoRank.MASTER:
                        dojoTitle.text = "Master";
                        break;
                    case NWDojoData.DojoRank.PENDING:
                        dojoTitle.text = "Join Request";
                        break;
                }
                //Checks if player is a higher ranked member of the same dojo
                if (!isMember || Globals.Player.Data.dojoRank <= DojoManager.Instance.cachedDojoMemberList[ii].dojoRank ||
                    Globals.Player.Data.dojoID != DojoManager.Instance.cachedDojoMemberList[ii].dojoID)
                {
                    Destroy(clone.transform.FindChild("btn_promote").gameObject);
                    Destroy(clone.transform.FindChild("btn_demote").gameObject);
                }
                else if (DojoManager.Instance.cachedDojoMemberList[ii].dojoRank == NWDojoData.DojoRank.INITIATE)
                {
                    // Demoting an initiate removes them from the dojo, which PromoteDemoteMemberCo
                    // does by setting rank NONE, so the label says kick.
                    clone.transform.FindChild("btn_demote/lbl_demote").GetComponent<UILabel>().text = Localization.instance.Localize("ID_KICK");
                }
                else if (DojoManager.Instance.cachedDojoMemberList[ii].dojoRank == NWDojoData.DojoRank.PENDING)
                {
                    // For a join request, promote accepts it and demote denies it.
                    clone.transform.FindChild("btn_demote/lbl_demote").GetComponent<UILabel>().text = Localization.instance.Localize("ID_DENY");
                    clone.transform.FindChild("btn_promote/lbl_promote").GetComponent<UILabel>().text = Localization.instance.Localize("ID_ACCEPT");
                }
                //Set ninja points
                clone.transform.FindChild("lbl_ninja_point_#").GetComponent<UILabel>().text = DojoManager.Instance.cachedDojoMemberList[ii].countDojoPoints.ToString();
                // Every button left in the row sends this member's id, which ReceiveEvent uses for
                // viewing, promoting and demoting.
                EventButton[] buttons = clone.GetComponentsInChildren<EventButton>();

                for (int jj = 0; jj < buttons.Length; jj++)
                {
                    EventButton temp = buttons[jj];
                    temp.SetEventMessage(DojoManager.Instance.cachedDojoMemberList[ii]._id.ToString()); //Sets button player ID to access player
                }
            }
        }
        yield return Globals.waitForEndOfFrame;
        tableMembers.Reposition();
    }

    /// <summary>
    /// Picks a prompt, waits for the player's choice, then sends a join or leave request, waits for
    /// the reply, and reloads the view. Nothing is sent when the player declines.
    /// </summary>
    private IEnumerator JoinLeaveDojoCo( bool joining )
    {
        string messagePrompt;                   //Prepare confirmation message
        if (joining)
        {
            messagePrompt = string.Format(Localization.instance.Localize("ID_DOJO_JOIN_PROMPT"), DojoManager.Instance.cachedDojo.name);
        }
        else if( DojoManager.Instance.cachedDojoMemberList.Count > 1 )
        {
            messagePrompt = string.Format(Localization.instance.Localize("ID_DOJO_LEAVE_PROMPT"), DojoManager.Instance.cachedDojo.name);
        }
        else
        {
            messagePrompt = string.Format(Localization.instance.Localize("ID_DOJO_LEAVE_DELETE_PROMPT"), DojoManager.Instance.cachedDojo.name);
        }
        PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, "Join?", messagePrompt);    //Display the message
        // The popup reports through PopupManager, so its decision is polled each frame before it
        // is read.
        while (!PopupManager.DecisionMade())        //Wait for player decision.
        {
            yield return Globals.waitForEndOfFrame;
        }
        //Join or leave if yes is selected.
        if (PopupManager.GetDecision())
        {
            if (joining)
            {
                NWDojoJoin joinDojoObj;
                joinDojoObj = DojoManager.Instance.JoinDojo(DojoManager.Instance.cachedDojo._id);            //Send join dojo request
                while (!joinDojoObj.replyReceived)                                                           //Wait for reply
                {
                    yield return Globals.waitForEndOfFrame;
                }
                // Buttons are swapped at once and then redrawn by the reload below.
                UIUtils.SetUIWidgetRecursively(leaveButton, true);      //Set visibility to new buttons.
                UIUtils.SetUIWidgetRecursively(joinButton, false);
                MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).Enter("dojo");
                // Waiting on the nested coroutine keeps this coroutine running until the reloaded
                // dojo has been drawn.
                yield return StartCoroutine(GetDojoCo(DojoManager.Instance.cachedDojo._id));
            }
            else
            {
                NWDojoLeave sendObj;
                sendObj = DojoManager.Instance.LeaveDojo();         //Send leave dojo request
                while (!sendObj.replyReceived)                      //Wait for reply
                {
                    yield return Globals.waitForEndOfFrame;
                }
                UIUtils.SetUIWidgetRecursively(leaveButton, false); //Set visibility to new buttons.
                UIUtils.SetUIWidgetRecursively(joinButton, true);
                MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).Exit();
                // If the cached player has no dojo or no dojo is cached, the menu re-enters its
                // own-dojo route. Otherwise the cached player's dojo is reloaded.
                if (Globals.cachedPlayer.playerData.dojoID == ObjectId.Empty || DojoManager.Instance.cachedDojo == null)
                {
                    Enter(string.Empty);
                }
                else
                {
                    yield return StartCoroutine(GetDojoCo(Globals.cachedPlayer.playerData.dojoID));
                }
            }
        }
    }

    /// <summary>
    /// Finds the member by id in DojoManager's data. An unknown id does nothing; otherwise the
    /// player confirms and a new rank is sent, and the dojo is reloaded when the reply arrives.
    /// </summary>
    private IEnumerator PromoteDemoteMemberCo(bool promoting, string userID)
    {
        NWPlayerData selectedPlayer = DojoManager.Instance.GetDojoMember(new ObjectId(userID));
        if (selectedPlayer != null)
        {
            string messagePrompt;
            if (promoting)
            {
                // Prompts depend on the member's current rank: sensei to master, accepting a
                // request, or a plain promotion.
                if (selectedPlayer.dojoRank == NWDojoData.DojoRank.SENSEI)
                {
                    messagePrompt = Localization.instance.Localize("ID_DOJO_PROMOTE_MASTER_PROMPT");
                }
                else if (selectedPlayer.dojoRank == NWDojoData.DojoRank.PENDING)
                {
                    messagePrompt = Localization.instance.Localize("ID_DOJO_REQUEST_CONFIRM_PROMPT");
                }
                else
                {
                    messagePrompt = Localization.instance.Localize("ID_DOJO_PROMOTE_PROMPT");
                }
            }
            else
            {
                // Demotion prompts cover kicking an initiate, denying a request, or a plain
                // demotion.
                if (selectedPlayer.dojoRank == NWDojoData.DojoRank.INITIATE)
                {
                    messagePrompt = Localization.instance.Localize("ID_DOJO_DEMOTE_KICK_PROMPT");
                }
                else if (selectedPlayer.dojoRank == NWDojoData.DojoRank.PENDING)
                {
                    messagePrompt = Localization.instance.Localize("ID_DOJO_REQUEST_DENY_PROMPT");
                }
                else
                {
                    messagePrompt = Localization.instance.Localize("ID_DOJO_DEMOTE_PROMPT");
                }
            }
            PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, "Promote member?", messagePrompt);
            while (!PopupManager.DecisionMade())        //Wait for player decision.
            {
                yield return Globals.waitForEndOfFrame;
            }
            if (PopupManager.GetDecision())
            {
                NWDojoData.DojoRank newRank;
                if (promoting)
                {
                    // Promotion moves one step up the enum. Example: pending becomes initiate,
                    // which is accepting a request, and sensei becomes master.
                    newRank = selectedPlayer.dojoRank + 1;
                }
                else
                {
                    // An initiate drops to NONE, which leaves the dojo; higher ranks step down
                    // one, so a master becomes a sensei.
                    if (selectedPlayer.dojoRank == NWDojoData.DojoRank.INITIATE)
                    {
                        newRank = NWDojoData.DojoRank.NONE;
                    }
                    else
                    {
                        newRank = selectedPlayer.dojoRank - 1;
                    }
                }
                NWDojoChangeRank changeRankObj = DojoManager.Instance.ChangeRank(selectedPlayer._id, newRank);
                while (!changeRankObj.replyReceived)                                                           //Wait for reply
                {
                    yield return Globals.waitForEndOfFrame;
                }
                //Reload Dojo menu
                StartCoroutine(GetDojoCo(DojoManager.Instance.cachedDojo._id));
            }
        }
    }

    //Search Dojo Menu:
    private void DrawDojoSearchMenu()
    {
        // Shows the no-dojo tabs and the search panel with the search tab active, then clears the
        // query and any earlier results.
        UIUtils.SetUIWidgetRecursively(noDojoTabs, true);
        UIUtils.SetUIWidgetRecursively(joinedDojoTabs, false);
        UIUtils.SetUIWidgetRecursively(editDojoParent, false);
        UIUtils.SetUIWidgetRecursively(searchDojoParent, true);
        UIUtils.SetUIWidgetRecursively(dojoProfileParent, false);
        UIUtils.SetUIWidgetRecursively(loadingIcon, false);

        UIUtils.SetUIWidgetRecursively(noDojoTabs.transform.FindChild("btn_tab_search_dojo/spr_tab_grey_on").gameObject, true);
        UIUtils.SetUIWidgetRecursively(noDojoTabs.transform.FindChild("btn_tab_search_dojo/spr_tab_grey_off").gameObject, false);
        UIUtils.SetUIWidgetRecursively(noDojoTabs.transform.FindChild("btn_tab_create_dojo/spr_tab_grey_on").gameObject, false);
        UIUtils.SetUIWidgetRecursively(noDojoTabs.transform.FindChild("btn_tab_create_dojo/spr_tab_grey_off").gameObject, true);

        inSearchBox.text = string.Empty;
        ResetSearchPanels();
    }

    /// <summary>
    /// Works like ResetTablesPosition, but for the search results list.
    /// </summary>
    private void ResetSearchPanels()
    {
        dojoResultDrgPnl.StopDragging();
        dojoResultPnl.transform.localPosition = origResultPos;
        dojoResultPnl.clipRange = origResultClip;
        UIUtils.DestroyChildren(dojoResultTbl.gameObject);
    }

    /// <summary>
    /// Queries shorter than 3 characters only show a notice; "ab" sends nothing. Longer queries
    /// send a search and list one entry per returned dojo.
    /// </summary>
    private IEnumerator GetDojoSearchResults()
    {
        if (inSearchBox.text.Length < 3)
        {
            PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Notice!", Localization.instance.Localize("ID_DOJO_NAME_SHORT"));
        }
        else
        {
            UIUtils.SetUIWidgetRecursively(loadingIcon, true);
            // The request is sent before old results are cleared, and the loading icon stays until
            // the new list is built.
            NWDojoSearch searchObj = DojoManager.Instance.SearchForDojo(inSearchBox.text);
            ResetSearchPanels();
            while (!searchObj.replyReceived)  //Waits for server reply
            {
                yield return Globals.waitForEndOfFrame;
            }
            // Draws Dojo list
            foreach (NWDojoData dojo in searchObj.dojoDataList.dojoList)
            {
                GameObject dojoEntry = UIUtils.LoadUIPrefab("UI/NW_UI_DOJO_LIST", dojoResultTbl.transform, Vector3.zero, Vector3.one, dojo.name);
                dojoEntry.transform.FindChild("lbl_dojo_name").GetComponent<UILabel>().text = dojo.name;
                // Member counts are padded to two digits, so 7 is shown as "07/50".
                dojoEntry.transform.FindChild("lbl_members_number").GetComponent<UILabel>().text = dojo.countMemebers.ToString("D2") + "/50";
                // The search list shows countNinjaPoints, while the profile box shows
                // countLifetimeNinjaPointsGained.
                dojoEntry.transform.FindChild("lbl_ninja_point_number").GetComponent<UILabel>().text = dojo.countNinjaPoints.ToString();
                dojoEntry.transform.FindChild("spr_img_symbol").GetComponent<UISprite>().spriteName = dojo.imageURL;
                // The entry's button carries the dojo id that the view-dojo-profile handler in
                // ReceiveEvent parses.
                dojoEntry.GetComponentInChildren<EventButton>().SetEventMessage(dojo._id.ToString());
            }
            dojoResultTbl.Reposition();
            UIUtils.SetUIWidgetRecursively(loadingIcon, false);
        }
        yield return Globals.waitForEndOfFrame;
    }

    /// <summary>
    /// Editing fills the form from the cached dojo and highlights the edit side; creating clears
    /// the form and highlights the create side. The submit label changes to match, and only the
    /// form panel stays visible.
    /// </summary>
    private void DrawDojoEditCreateMenu(bool editing)
    {
        isEditing = editing;
        if (editing)
        {
            inDojoNameEdit.text = DojoManager.Instance.cachedDojo.name;
            inDojoDescEdit.text = DojoManager.Instance.cachedDojo.message;
            dojoIconEdit.spriteName = DojoManager.Instance.cachedDojo.imageURL;
            UIUtils.SetUIWidgetRecursively(joinedDojoTabs.transform.FindChild("btn_tab_my_dojo/spr_tab_grey_on").gameObject, false);
            UIUtils.SetUIWidgetRecursively(joinedDojoTabs.transform.FindChild("btn_tab_my_dojo/spr_tab_grey_off").gameObject, true);
            editDojoParent.transform.FindChild("create_dojo/btn_create_edit/lbl_create_edit").GetComponent<UILabel>().text = Localization.instance.Localize("ID_EDIT");
        }
        else
        {
            inDojoNameEdit.text = string.Empty;
            inDojoDescEdit.text = string.Empty;
            dojoIconEdit.spriteName = string.Empty;
            UIUtils.SetUIWidgetRecursively(noDojoTabs.transform.FindChild("btn_tab_search_dojo/spr_tab_grey_on").gameObject, false);
            UIUtils.SetUIWidgetRecursively(noDojoTabs.transform.FindChild("btn_tab_search_dojo/spr_tab_grey_off").gameObject, true);
            editDojoParent.transform.FindChild("create_dojo/btn_create_edit/lbl_create_edit").GetComponent<UILabel>().text = Localization.instance.Localize("ID_CREATE");
        }
        UIUtils.SetUIWidgetRecursively(editDojoParent, true);
        UIUtils.SetUIWidgetRecursively(searchDojoParent, false);
        UIUtils.SetUIWidgetRecursively(dojoProfileParent, false);   
    }

    /// <summary>
    /// Names shorter than 3 characters only show a notice. Otherwise the filtered name, description
    /// and chosen icon are sent, and the menu re-enters on its own-dojo route.
    /// </summary>
    private IEnumerator CreateDojoCo()
    {
        //Don't enter if the name is too short.
        if (inDojoNameEdit.text.Length < 3)
        {
            PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Notice!", Localization.instance.Localize("ID_DOJO_NAME_SHORT") );
        }
        else
        {
            // Filtered text is written back into the inputs, so the form shows what was actually
            // sent.
            inDojoNameEdit.text = SwearWordFilter.Instance.FilterString(inDojoNameEdit.text);
            inDojoDescEdit.text = SwearWordFilter.Instance.FilterString(inDojoDescEdit.text);
            NWDojoCreate sendObj = DojoManager.Instance.CreateDojo(inDojoNameEdit.text, inDojoDescEdit.text, dojoIconEdit.spriteName);
            UIUtils.SetUIWidgetRecursively(loadingIcon, true);
            while (!sendObj.replyReceived)
            {
                yield return Globals.waitForEndOfFrame;
            }
            // Enter with an empty parameter then shows the new dojo, or search again if the player
            // still has no dojo id.
            UIUtils.SetUIWidgetRecursively(loadingIcon, false);
            //Reload
            Enter(string.Empty);
        }
        yield return Globals.waitForEndOfFrame;
    }

    /// <summary>
    /// Checks the name length and filters the text like CreateDojoCo, sends an edit, reports
    /// success or failure in a popup, then returns to the profile once the popup is closed.
    /// </summary>
    private IEnumerator EditDojoCo()
    {
        //Don't enter if the name is too short.
        if (inDojoNameEdit.text.Length < 3)
        {
            PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Notice!", Localization.instance.Localize("ID_DOJO_NAME_SHORT"));
        }
        else
        {
            inDojoNameEdit.text = SwearWordFilter.Instance.FilterString(inDojoNameEdit.text);
            inDojoDescEdit.text = SwearWordFilter.Instance.FilterString(inDojoDescEdit.text);
            //Keeps the current name's spelling if only the case differs
            if (isEditing && inDojoNameEdit.text.ToLower() == DojoManager.Instance.cachedDojo.name.ToLower())
            {
                inDojoNameEdit.text = DojoManager.Instance.cachedDojo.name;
            }
            
            NWDojoEdit sendObj = DojoManager.Instance.EditDojo(inDojoNameEdit.text, inDojoDescEdit.text, dojoIconEdit.spriteName);
            while (!sendObj.replyReceived)
            {
                yield return Globals.waitForEndOfFrame;
            }
            // Any error code other than SUCCESS shows the failure notice.
            if(sendObj.reply.errorCode == ErrorCode.SUCCESS)
            {
                PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Notice", Localization.instance.Localize("ID_DOJO_EDITED_SUCCESS"));
            }else
            {
                PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Notice", Localization.instance.Localize("ID_DOJO_EDITED_FAIL"));
            }
            
            // The profile is redrawn only after the notice is dismissed; "back" draws from cached
            // data without fetching the dojo again.
            while (!PopupManager.DecisionMade())        //Wait for player decision.
            {
                yield return Globals.waitForEndOfFrame;
            }
            PopupManager.GetDecision();
            //Reload
            Enter("back");
        }
        yield return Globals.waitForEndOfFrame;
    }
}
