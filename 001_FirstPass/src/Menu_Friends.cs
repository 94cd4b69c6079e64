/*
 * Runs a friends screen with tabs for current friends, pending requests, name search and email
 * invites, splitting its work between menu events and coroutines. Initialize caches panel
 * references and their starting positions, Enter picks the opening tab and calls DrawFriendsMenu,
 * and ReceiveEvent handles button, tab and text-submit events. Every path shares the
 * friendsDrawDone flag as a gate: ReceiveEvent clears it on entry and ignores events while it is
 * false, and each draw, search or invite routine sets it back to true when it finishes. A friend
 * row is built from a prefab whose name starts with the friend's id, and event handling later
 * splits or matches that name to find the friend.
 */
using System.Collections;
using UnityEngine;

public class Menu_Friends : Menu_Base
{
	/// <summary>
	/// Chooses which content DrawFriendsMenu shows; SugguestedFriends has no branch there, so
	/// picking it redraws nothing.
	/// </summary>
	public enum FriendMenuFilters
	{
		YourFriends,
		SugguestedFriends,
		FriendRequests,
		SearchFriends,
		InviteFriends
	}
	
	/// <summary>
	/// menuFilter picks the visible panel, and friendFilter picks which relation status gets a row
	/// in DrawFriends; the two are set in pairs, such as YourFriends with FRIENDS and
	/// FriendRequests with PENDING.
	/// </summary>
	FriendMenuFilters menuFilter;
	NinjaWarriorClassLib.NWRelationshipData.RelationStatus friendFilter;
	
	UIPanel friendsPanel;
	UIDraggablePanel friendsDrgPanel;
	UIGrid friendPanelGrid;
	GameObject searchPanel;
	
	/// <summary>
	/// Captured once in Initialize so ResetPanelPositions can put the scrolled list back before
	/// each redraw.
	/// </summary>
	UnityEngine.Vector3 origPnlPos;
	UnityEngine.Vector4 origPnlClip;
	
	UILabel noFriendsLabel;
	UILabel addFriendInputLabel;
	
	UIPanel searchFriendsPanel;
	UIDraggablePanel searchFriendsDrgPanel;
	UIGrid friendSearchPanelGrid;
	
	UnityEngine.Vector3 origSearchPnlPos;
	UnityEngine.Vector4 origSearchPnlClip;
	
	GameObject leftButtons;
	
	/// <summary>
	/// True while SearchFriends runs, so a second submit during a search is ignored.
	/// </summary>
	bool searchLock;
	
	NinjaWarriorClassLib.NWFriendDataList friendSearchList;
	
	GameObject pnlInviteFriends;
	
	bool picLoaded;
	
	TabButtonManager friendTabManager;
	
	/// <summary>
	/// Finds each child by a fixed hierarchy path, so a renamed child makes FindChild return null
	/// and the following GetComponent call throw. At the end the whole menu is hidden until Enter
	/// shows it.
	/// </summary>
	public override void Initialize()
	{
		friendsPanel = transform.FindChild("white_box/pnl_friends_panels_parent/pnl_friends_panels").GetComponent<UIPanel>();
		friendsDrgPanel = friendsPanel.GetComponent<UIDraggablePanel>();
		origPnlPos = friendsPanel.transform.localPosition;
		origPnlClip = friendsPanel.clipRange;
		noFriendsLabel = transform.FindChild("white_box/lbl_no_friends").GetComponent<UILabel>();
		addFriendInputLabel = transform.FindChild("white_box/search_box/search_box/lbl_search_label").GetComponent<UILabel>();
		friendPanelGrid = friendsPanel.transform.FindChild("grd_friends_grid").GetComponent<UIGrid>();
		searchPanel = transform.FindChild("white_box/search_box").gameObject;
		searchFriendsPanel = searchPanel.transform.FindChild("pnl_search_friends_panels_parent/pnl_search_friends_panels").GetComponent<UIPanel>();
		searchFriendsDrgPanel = searchPanel.GetComponent<UIDraggablePanel>();
		friendSearchPanelGrid = searchFriendsPanel.transform.FindChild("grd_search_friends_grid").GetComponent<UIGrid>();
		origSearchPnlPos = searchFriendsPanel.transform.localPosition;
		origSearchPnlClip = searchFriendsPanel.clipRange;
		pnlInviteFriends = transform.FindChild("white_box/invite_friends").gameObject;
		leftButtons = transform.FindChild("btn_tabs").gameObject;
		friendTabManager = leftButtons.GetComponent<TabButtonManager>();
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	/// <summary>
	/// Recreated on each Enter; its isDone value decides whether the invite tab starts a new
	/// request.
	/// </summary>
	NWSaveFriendInvite saveInvite;
	
	/// <summary>
	/// opParams must not be null, because Equals is called on it. "skipProfile" opens the screen as
	/// a friend picker for a practice match: a tap on a friend then leads to stage select instead
	/// of the friend's profile.
	/// </summary>
	public override void Enter(string opParams)
	{
		picLoaded = false;
		saveInvite = new NWSaveFriendInvite();
		friendsDrawDone = false;
		
		Ixnonex.NinjaWarrior.Globals.canReceiveMobileMessage = true;
		
		if(opParams.Equals("skipProfile"))
		{
			Ixnonex.NinjaWarrior.Globals.skipProfile = true;
			Ixnonex.NinjaWarrior.Globals.mode = NinjaWarriorClassLib.Mode.Multiplayer;
		
			// Records an ENTER event with a UTC timestamp, tagged differently in picker mode so
			// the two uses can be told apart.
			Bark.Event(new string[]{"PLAYER", "SINGLEPRACTICEFRIENDSELECT", "ENTER", System.DateTime.UtcNow.ToString()});
		}else
		{
			Bark.Event(new string[]{"PLAYER", "FRIENDMENU", "ENTER", System.DateTime.UtcNow.ToString()});
		}
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		
		// Pending requests take precedence: if any are pending and the screen is not in picker
		// mode, it opens on tab index 1 with the PENDING filter, otherwise on the friends list.
		if(FriendManager.Instance.GetPendingFriendRequestsCount() > 0 && !Ixnonex.NinjaWarrior.Globals.skipProfile)
		{
			menuFilter = FriendMenuFilters.FriendRequests;
			friendFilter = NinjaWarriorClassLib.NWRelationshipData.RelationStatus.PENDING;
			friendTabManager.SelectIndex(1);
		}else
		{
			menuFilter = FriendMenuFilters.YourFriends;
			friendFilter = NinjaWarriorClassLib.NWRelationshipData.RelationStatus.FRIENDS;
			friendTabManager.Initialize();
		}
		
		TopBar.instance.ShowBanner(true);
		TopBar.instance.SetBannerText(Localization.instance.Localize("ID_FRIENDS_HEADER"));
		
		// Clears the lock so a search can be submitted on this visit.
		searchLock = false;
		
		DrawFriendsMenu ();
	}
	
	public override void Update()
	{
	}
	
	/// <summary>
	/// Picks the EXIT tag from the global skipProfile flag that Enter set, then hides the menu.
	/// </summary>
	public override void Exit()
	{
		if(Ixnonex.NinjaWarrior.Globals.skipProfile)
		{
			Bark.Event(new string[]{"PLAYER", "SINGLEPRACTICEFRIENDSELECT", "EXIT", System.DateTime.UtcNow.ToString()});
		}else
		{
			Bark.Event(new string[]{"PLAYER", "FRIENDMENU", "EXIT", System.DateTime.UtcNow.ToString()});
		}
			
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	/// <summary>
	/// The gate described above; while false, ReceiveEvent drops every event instead of queueing
	/// it.
	/// </summary>
	bool friendsDrawDone = false;
	
	/// <summary>
	/// Each branch below must either set friendsDrawDone back to true itself or start a routine
	/// that does, or the screen stops responding to input.
	/// </summary>
	public override void ReceiveEvent(MenuEventParam param)
	{
		IxnonexDebug.Log("Filter : " + friendFilter.ToString());
		
		if(friendsDrawDone)
		{
			friendsDrawDone = false;
			if(param.eventType == MenuEvents.ButtonClicked)
			{
				if(menuFilter == FriendMenuFilters.FriendRequests)
				{
					// eventMessage holds the friend's ObjectId string that DrawFriends attached to
					// both buttons; the cancel button denies the request (NONE) and any other row
					// button accepts it (FRIENDS).
					if(param.sender.name == "btn_cancel_friend_request")
					{
						FriendManager.Instance.RespondToRequest(MongoDB.Bson.ObjectId.Parse(param.eventMessage), NinjaWarriorClassLib.NWRelationshipData.RelationStatus.NONE);
						// Row names look like "<id>_NW_UI_FRIENDS_BOX", so a name containing the
						// id marks the row to remove; Unity defers Destroy to the end of the
						// frame, so the loop over children is not disturbed.
						foreach(Transform t in friendPanelGrid.transform)
						{
							if(t.name.Contains(param.eventMessage))
							{
								GameObject.Destroy(t.gameObject);
		                	}
						}
		                
						PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "FRIEND", "FRIEND REQUEST DENIED");
						friendsDrawDone = true;
					}else
					{
						FriendManager.Instance.RespondToRequest(MongoDB.Bson.ObjectId.Parse(param.eventMessage), NinjaWarriorClassLib.NWRelationshipData.RelationStatus.FRIENDS);
						foreach(Transform t in friendPanelGrid.transform)
						{
							if(t.name.Contains(param.eventMessage))
							{
								GameObject.Destroy(t.gameObject);
		                	}
						}
		                
						PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "FRIEND", "FRIEND REQUEST ACCEPTED");
						friendsDrawDone = true;
					}
				}else if(friendFilter == NinjaWarriorClassLib.NWRelationshipData.RelationStatus.FRIENDS)
				{
					// Takes the id prefix of the row name, such as "abc123" from
					// "abc123_NW_UI_FRIENDS_BOX", and sends it to the profile menu as
					// "friend|abc123".
					string idToLoad = param.sender.name.Split('_')[0];
					if(!Ixnonex.NinjaWarrior.Globals.skipProfile)
					{

						if(param.sender.name.Contains("NW_UI_SEARCH_FRIENDS_BOX"))
						{
							MenuManager.Instance.ShowMenu(MenusToDisplay.PlayerProfile, "friend|" + idToLoad);
						}else
						{
							MenuManager.Instance.ShowMenu(MenusToDisplay.PlayerProfile, "friend|" + idToLoad);
						}
						
					}else
					{
						// In picker mode the friend's id comes from eventMessage and is used to
						// load the profile and set them up as the match opponent.
						string[] stringChars = param.sender.name.Split('_');
						idToLoad = stringChars[0];
						StartCoroutine(GetPlayerProfileCo(param.eventMessage));
					}
				}
			}else if(param.eventType == MenuEvents.FilterSet)
			{
				// Updates the tab visuals before the filter changes.
				friendTabManager.OnTabClicked(param.sender.GetComponent<TabButton>());
				switch(param.sender.name)
				{
				case "btn_your_friend":
					friendsDrawDone = false;
					menuFilter = FriendMenuFilters.YourFriends;
					friendFilter = NinjaWarriorClassLib.NWRelationshipData.RelationStatus.FRIENDS;
					break;
				// Only the menu filter changes here; friendFilter keeps its last value.
				case "btn_suggested_friend":
					menuFilter = FriendMenuFilters.SugguestedFriends;
					friendsDrawDone = true;
					break;
				case "btn_friends_request":
					menuFilter = FriendMenuFilters.FriendRequests;
					friendFilter = NinjaWarriorClassLib.NWRelationshipData.RelationStatus.PENDING;
					break;
				case "btn_search_for_friend":
					menuFilter = FriendMenuFilters.SearchFriends;
					friendFilter = NinjaWarriorClassLib.NWRelationshipData.RelationStatus.FRIENDS;
					break;
				// A new invite code is only requested once the previous request has finished;
				// GetInviteID reopens the gate when it is done.
				case "btn_invite_friends":
					menuFilter = FriendMenuFilters.InviteFriends;
					if(saveInvite.isDone)
					{
						StartCoroutine(GetInviteID());
					}
					break;
				}
				
				// Every tab except invites redraws now; DrawFriendsMenu or its coroutine sets
				// friendsDrawDone back to true.
				if(menuFilter != FriendMenuFilters.InviteFriends)
				{
					DrawFriendsMenu();
				}
			}else if(param.eventType == MenuEvents.TextSubmitted)
			{
				if(param.sender.name == "btn_search_button" && !searchLock)
				{ 
					// Strips '|' characters from both ends before the length check: "bob|" gives
					// "bob", length 3, so a search starts; "ab" shows the too-short popup; an
					// empty entry just reopens the gate.
					string userName = addFriendInputLabel.text.Trim(new char[]{'|'});
					// Reopens the gate at once unless a search starts, in which case SearchFriends
					// reopens it when it ends.
					friendsDrawDone = userName.Length < 3;
					if(userName.Length >= 3)
					{
						StartCoroutine(SearchFriends());
					}else if(userName.Length != 0)
					{
				       	PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Search Too Short", "Search Must be at Least 3 letters");
					}
				}
			}
		}
	}
		
	/// <summary>
	/// Shows and hides panels for the current menuFilter. On the friends and requests tabs an empty
	/// friend list shows the no-friends label without starting DrawFriends; filters with no branch
	/// change nothing and leave the gate closed.
	/// </summary>
	void DrawFriendsMenu()
	{
		if(menuFilter == FriendMenuFilters.SearchFriends)
		{
			UIUtils.SetUIWidgetRecursively(searchPanel.gameObject, true);
			UIUtils.SetUIWidgetRecursively(friendsPanel.transform.parent.gameObject, false);
			UIUtils.SetUIWidgetRecursively(pnlInviteFriends.gameObject, false);
			UIUtils.SetUIWidgetRecursively(noFriendsLabel.gameObject, false);
			friendsDrawDone = true;
		}else if(menuFilter == FriendMenuFilters.YourFriends || menuFilter == FriendMenuFilters.FriendRequests)
		{
			UIUtils.SetUIWidgetRecursively(searchPanel.gameObject, false);
			UIUtils.SetUIWidgetRecursively(pnlInviteFriends.gameObject, false);
			if(Ixnonex.NinjaWarrior.Globals.Player.Data.friendList.Count == 0)
			{
				UIUtils.SetUIWidgetRecursively(noFriendsLabel.gameObject, true);
				UIUtils.SetUIWidgetRecursively(friendsPanel.gameObject, false);
				friendsDrawDone = true;
			}else
			{
				UIUtils.SetUIWidgetRecursively(noFriendsLabel.gameObject, false);
				StartCoroutine(DrawFriends());
			}
		}else if(menuFilter == FriendMenuFilters.InviteFriends)
		{
			UIUtils.SetUIWidgetRecursively(searchPanel.gameObject, false);
			UIUtils.SetUIWidgetRecursively(pnlInviteFriends.gameObject, true);
			friendsDrawDone = true;
		}
	}
	
	/// <summary>
	/// Restores the position and clip range captured in Initialize so a redrawn list starts from
	/// its original scroll offset.
	/// </summary>
	void ResetPanelPositions()
	{
		friendsDrgPanel.ResetPosition();
		
		friendsPanel.clipRange = origPnlClip;
		friendsPanel.transform.localPosition = origPnlPos;
	}
	
	/// <summary>
	/// For each friend whose status matches the tab, it gets the profile picture from the local
	/// cache file if one exists, otherwise starts a download, waits until FriendManager reports it
	/// loaded, then builds a row. Because it yields once per friend, the gate stays closed until
	/// every row is built and laid out.
	/// </summary>
	IEnumerator DrawFriends()
	{
		UIUtils.SetUIWidgetRecursively(friendsPanel.gameObject, false);
		
		// Clears the shared picture flags before any picture is requested.
		FriendManager.Instance.SetProfilePicLoaded(false);
		FriendManager.Instance.SetProfilePicExists(false);
		
		ResetPanelPositions();
		UIUtils.DestroyChildren(friendPanelGrid.transform);
		int friendCount = 0;
		
		if(Ixnonex.NinjaWarrior.Globals.Player.Data.friendList.Count > 0)
		{
			foreach(NinjaWarriorClassLib.NWFriendData friend in Ixnonex.NinjaWarrior.Globals.Player.Data.friendList)
			{
				if((friend.status == NinjaWarriorClassLib.NWRelationshipData.RelationStatus.PENDING && menuFilter == FriendMenuFilters.FriendRequests) ||
					(friend.status == NinjaWarriorClassLib.NWRelationshipData.RelationStatus.FRIENDS && menuFilter == FriendMenuFilters.YourFriends))
				{
					friendCount++;
					picLoaded = false;
					Texture2D test2 = Resources.Load("test") as Texture2D;
					Texture2D friendPic = new Texture2D(64, 64);
					byte[] byteArray = null;
					// Cached pictures live at GetPath()/profilePics/<id>; the folder is created on
					// first use so the download can be written there.
					if(System.IO.File.Exists(FriendManager.Instance.GetPath() + "/profilePics/" + friend._id))
					{
						byte[] test = LocalStorage.LoadBinary("/profilePics/" + friend._id);
						friendPic.LoadImage(test);
						FriendManager.Instance.SetProfilePicLoaded(true);
						FriendManager.Instance.SetProfilePicExists(true);
					}else
					{
						if(!System.IO.Directory.Exists(FriendManager.Instance.GetPath() + "/profilePics"))
						{
							System.IO.Directory.CreateDirectory(FriendManager.Instance.GetPath() + "/profilePics");
						}
						StartCoroutine(FriendManager.Instance.LoadProfilePic(DevOrAlive.GetProfilePicURL() + friend._id, friendPic, "profilePics/" + friend._id.ToString(), true));
					}
					
					// Waits one frame at a time for the flag, which the cache branch has already
					// set or the download coroutine sets when it finishes.
					while(!FriendManager.Instance.ProfilePicLoaded())
					{
						yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
					}
					
					// Rows are built only when the status also equals friendFilter, so a
					// menuFilter and friendFilter that do not match leave the tab empty.
					if(friend.status == friendFilter)
					{
						// The "<id>_" prefix in this name is what ReceiveEvent splits or matches
						// to find the friend.
						GameObject friendsPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_FRIENDS_BOX", friendPanelGrid.transform, Vector3.zero, Vector3.one, friend._id + "_NW_UI_FRIENDS_BOX");
						UITexture profilePicRend = friendsPrefab.transform.FindChild("btn_link_to_profile/Texture").gameObject.GetComponent<UITexture>();
				        if(FriendManager.Instance.ProfilePicExists())
				        {
				       		profilePicRend.mainTexture = friendPic;
						}
		
						EventButton evntBtn = friendsPrefab.GetComponent<EventButton>();
						evntBtn.menuToCall = this;
						evntBtn.SetEventMessage(friend._id.ToString());
						
						friendsPrefab.transform.FindChild("btn_link_to_profile/lbl_friends_name").GetComponent<UILabel>().text = friend.userName;
						friendsPrefab.transform.FindChild("btn_link_to_profile/lbl_level_#").GetComponent<UILabel>().text = friend.level.ToString();
						
						GameObject xButton = friendsPrefab.transform.FindChild("btn_cancel_friend_request").gameObject;
						
						// Friend rows lose their cancel button; request rows keep it, carrying the
						// friend's id so ReceiveEvent can deny the request.
						if(friendFilter == NinjaWarriorClassLib.NWRelationshipData.RelationStatus.FRIENDS)
						{
							GameObject.Destroy(xButton);
						}else
						{
							EventButton evntBtnRemove = xButton.GetComponent<EventButton>();
							evntBtnRemove.menuToCall = this;
							evntBtnRemove.SetEventMessage(friend._id.ToString());
						}
						
						// Moves the row 50 units along z while the grid lays it out; the loop
						// after the grid's reposition moves it back by -50.
						friendsPrefab.transform.Translate(new UnityEngine.Vector3(0, 0, 50));
					}
				}
			}
		}
		
		// friendCount counts only rows matching the tab, so a list holding nothing but friends
		// shows the no-friends label on the requests tab.
		if(friendCount == 0)
		{
			UIUtils.SetUIWidgetRecursively(noFriendsLabel.gameObject, true);
			UIUtils.SetUIWidgetRecursively(friendsPanel.gameObject, false);
		}
		
		// repositionNow makes the grid lay out its children on its next update, so the coroutine
		// waits a frame before moving the rows back.
		friendPanelGrid.repositionNow = true;
		yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
		
		UIUtils.SetUIWidgetRecursively(friendsPanel.gameObject, true);
		foreach(Transform t in friendPanelGrid.transform)
		{
			t.Translate(new UnityEngine.Vector3(0,0,-50));
        }
        friendsDrawDone = true;
	}
	
	/// <summary>
	/// Sends a name search, waits for the reply, then builds one row per result in the search grid,
	/// waiting for each profile picture in turn. It always clears searchLock and reopens the gate
	/// when it ends, even when nothing is found.
	/// </summary>
	IEnumerator SearchFriends()
	{
		UnityEngine.Vector3 hideVector = new Vector3(0, 0, 50);
		searchLock = true;
		UIUtils.DestroyChildren(friendSearchPanelGrid.gameObject);
		
		string searchUserName = addFriendInputLabel.text.Trim(new char[]{'|'});
		NWFindFriend findFriendObj = FriendManager.Instance.SearchFriend(searchUserName);
		
		// Waits frame by frame until the request object marks its reply as received.
		while(!findFriendObj.replyReceived)
		{
			yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
		}
		
		friendSearchList = findFriendObj.friendDataList;
		
		// A null result list and an empty one both show the no-friends label.
		if(friendSearchList != null)
		{
			if(friendSearchList.friendDataList.Count > 0)
			{
				UIUtils.SetUIWidgetRecursively(noFriendsLabel.gameObject, false);
				foreach(NinjaWarriorClassLib.NWFriendData searchFriend in friendSearchList.friendDataList)
				{
						// The _NW_UI_SEARCH_FRIENDS_BOX suffix is what ReceiveEvent checks for
						// when a search row is clicked.
						GameObject friendsPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_FRIENDS_BOX", 
							friendSearchPanelGrid.transform, Vector3.zero, Vector3.one, searchFriend._id + "_NW_UI_SEARCH_FRIENDS_BOX");
						
						friendsPrefab.transform.Translate(hideVector);
						
						EventButton evntBtn = friendsPrefab.GetComponent<EventButton>();
						evntBtn.menuToCall = this;
						evntBtn.SetEventMessage(searchFriend._id.ToString());

						Texture2D profilePicTex = new Texture2D(64, 64);
						//Start a co routine to load the profile pic into texture2D
						StartCoroutine(FriendManager.Instance.LoadProfilePic(DevOrAlive.GetProfilePicURL() + searchFriend._id, profilePicTex, string.Empty, false));
			
						// Waits on the same shared FriendManager flag that DrawFriends uses.
						while(!FriendManager.Instance.ProfilePicLoaded())
						{
							yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
						}
									
						friendsPrefab.transform.FindChild("btn_link_to_profile/lbl_friends_name").GetComponent<UILabel>().text = searchFriend.userName;
						friendsPrefab.transform.FindChild("btn_link_to_profile/lbl_level_#").GetComponent<UILabel>().text = searchFriend.level.ToString();
						if(FriendManager.Instance.ProfilePicExists())
						{
							friendsPrefab.transform.FindChild("btn_link_to_profile/Texture").GetComponent<UITexture>().material.mainTexture = profilePicTex;
						}
						
						// Search results never show the cancel-request button.
						GameObject.Destroy(friendsPrefab.transform.FindChild("btn_cancel_friend_request").gameObject);
				}
						
				friendSearchPanelGrid.repositionNow = true;
				yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
				
				foreach(Transform t in friendSearchPanelGrid.transform)
				{
					t.Translate(hideVector * -1f);
				}
			}else
			{
				UIUtils.SetUIWidgetRecursively(noFriendsLabel.gameObject, true);
			}
		}else
		{
			UIUtils.SetUIWidgetRecursively(noFriendsLabel.gameObject, true);
		}
		// Removes a pending network request from the loading screen once the search is done.
		NetworkLoadingScreen.RemovePendingNetworkRequest();
		searchLock = false;
		friendsDrawDone = true;
	}
	
	/// <summary>
	/// Fetches the chosen friend's profile and caches it globally. It creates a random opponent
	/// avatar in the friend's skin colour when none exists, fills in the multiplayer opponent's id,
	/// name and level, then opens stage select in skipProfile mode.
	/// </summary>
	IEnumerator GetPlayerProfileCo(string id)
	{
		NWGetPlayerProfile getProfile = new NWGetPlayerProfile();
				
		getProfile.Send(new MongoDB.Bson.ObjectId(id));
		
		while(!getProfile.replyReceived)
		{
			yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
		}
		Ixnonex.NinjaWarrior.Globals.cachedPlayer = getProfile.profileData;
		
		if(PlayerAvatarManager.Instance.OpponentAvatar == null)
		{
			PlayerAvatarManager.Instance.OpponentAvatar = AvatarSystemManager.Instance.CreateRandomAvatar(false, false, InventoryManager.AvatarParts.GetAvatarColor(getProfile.profileData.playerData.skinColor));
		}
		
		Ixnonex.NinjaWarrior.Globals.mode = NinjaWarriorClassLib.Mode.Multiplayer;
		
		Ixnonex.NinjaWarrior.Globals.multiplayerOpponent = new NinjaWarriorClassLib.Reply.NWRandomOpponent();
		Ixnonex.NinjaWarrior.Globals.multiplayerOpponent._id = Ixnonex.NinjaWarrior.Globals.cachedPlayer.playerData._id;
		Ixnonex.NinjaWarrior.Globals.multiplayerOpponent.oppName = Ixnonex.NinjaWarrior.Globals.cachedPlayer.playerData.name;
		// countLevel is cast to int for the opponent's level.
		Ixnonex.NinjaWarrior.Globals.multiplayerOpponent.oppLevel = (int)Ixnonex.NinjaWarrior.Globals.cachedPlayer.playerData.countLevel;
	
		MenuManager.Instance.ShowMenu(MenusToDisplay.StageSelect, "skipProfile");
	}
	
	/// <summary>
	/// Sends the invite request, waits for isDone, then encodes the returned invite ID. It reopens
	/// the gate before checking success, so a failed request still unlocks the menu; on success it
	/// opens the Android email composer with the code and the player's name in the body.
	/// </summary>
	IEnumerator GetInviteID()
	{	
		saveInvite.Send();
		
		while(!saveInvite.isDone)
		{
			yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
		}
		
		string inviteId = Ixnonex.NinjaWarrior.Globals.Encode(saveInvite.inviteData.inviteID);
		
		IxnonexDebug.Log("Invite ID: " + inviteId);
		
		friendsDrawDone = true;
		
		if(saveInvite.success)
		{
			IxnonexDebug.Log("OPEN EMAIL");
			string toaddress = string.Empty;
			string subject = "Come Play Ninja Warrior!";
			string body = "I've been playing Ninja Warrior, come check it out!" + System.Environment.NewLine +
				System.Environment.NewLine +
				"You can download the app from the link. There's a gift waiting for you if you use my invite code when you start up the game!" + System.Environment.NewLine +
				"1. Go to this URL." + System.Environment.NewLine +
				"http://invite.game.example" + System.Environment.NewLine +
				"2. Go to the Settings menu" + System.Environment.NewLine +
				"3. Enter this code when prompted in game." + System.Environment.NewLine +
				inviteId + System.Environment.NewLine +
				System.Environment.NewLine +
				System.Environment.NewLine +
				Ixnonex.NinjaWarrior.Globals.Player.Data.name;
			
			// The email is sent as plain text with an empty recipient, so the player fills in the
			// address.
			bool useHtml = false;
			EtceteraAndroid.showEmailComposer(toaddress, subject, body, useHtml );
		}
	}
}
