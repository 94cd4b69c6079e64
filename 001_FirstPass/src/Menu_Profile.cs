/*
 * Shows a player profile screen, either for the local player or for another player fetched from
 * the server. Initialize caches child widgets by hierarchy path and hides the menu. Enter picks
 * the Self or Others filter from its parameter string; for another player it shows a loading icon
 * while GetPlayerProfileCo waits for the profile reply and picture, then calls DrawProfile and
 * ShowOpponentAvatar. DrawProfile stores the shown player in NWGlobals.cachedPlayer, which the
 * button handlers in ReceiveEvent and the cleanup in Exit later read to know whose profile is on
 * screen. It also enters the message wall menu in a "friend" or "personal" mode.
 */
using UnityEngine;
using System.Collections;
using Ixnonex.NinjaWarrior;
using NWGlobals = Ixnonex.NinjaWarrior.Globals;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using MongoDB.Bson;

public class Menu_Profile : Menu_Base
{
	/// <summary>
	/// Selects which buttons DrawProfile hides and which sub-menus the buttons in ReceiveEvent may
	/// open.
	/// </summary>
	public enum ProfileMenuFilters
	{
		Self,//from boards
		Others,//from multiplayer
	}

	/// <summary>
	/// Set on every Enter path before anything is drawn, and read by both DrawProfile and
	/// ReceiveEvent.
	/// </summary>
	private ProfileMenuFilters menuFilter;

	private GameObject loadingIcon;

	private GameObject profileContainer;

	private UILabel userName;
	private UILabel userLevel;
	private UILabel userNinjaPoints;
	private UILabel userCoinCount;
	private UILabel userGemCount;
	private UILabel clanName;
	private UILabel shieldHrs;
	private UILabel shieldMins;
    private UIFilledSprite shieldFill;
	private UIFilledSprite expBarFill;
	private UISlicedSprite dojoIconSprite;

	private GameObject viewDojoButton;
	private GameObject photoUploadButton;
	private GameObject dojoProfileButton;
	private GameObject topDojoButton;

	private GameObject sendGiftButton;
	private GameObject challengeButton;
	private UILabel practiceLabel;

	private GameObject addFriendButton;
	private UILabel addFriendLabel;
	private UILabel removeFriendLabel;

    private Menu_MessageWall msgWall;

    private PlayerBarGraph barGraph;

    /// <summary>
    /// Set when Enter's parameter contains "reply". It is consumed once: after another player's
    /// profile is drawn, DrawProfile opens the message wall tab and clears the flag.
    /// </summary>
    private bool isReplying = false;

	#region MIRROR AVATAR POS SETTINGS
	/// <summary>
	/// Corner markers of the avatar window, passed to the avatar stage to place the player or
	/// opponent mirror view inside the profile box.
	/// </summary>
	private Transform avatarPosTL;
	private Transform avatarPosBR;
	#endregion

	private UITexture profilePic;
	/// <summary>
	/// A single 64x64 texture created in Initialize and reused for every fetched profile.
	/// LoadImage, or the FriendManager loader, writes the picture into it.
	/// </summary>
	private Texture2D profilePicTex;

	/// <summary>
	/// Every lookup is a path into this menu's prefab hierarchy. Transform.FindChild returns null
	/// for a missing child, so renaming or moving a child makes the following .gameObject or
	/// GetComponent access throw.
	/// </summary>
	public override void Initialize()
	{
		loadingIcon = transform.FindChild("NW_UI_LOADING_ICON").gameObject;
		
		profileContainer = transform.FindChild("profile_box").gameObject;
		
		userName = transform.FindChild("profile_box/lbl_username").GetComponent<UILabel>();
		
		clanName = transform.FindChild("profile_box/btn_top_dojo/lbl_dojo_name").GetComponent<UILabel>();
		
		userLevel = transform.FindChild("profile_box/lbl_user_lvl").GetComponent<UILabel>();
		
		expBarFill = transform.FindChild("profile_box/bar_exp/spr_expbar_inside").GetComponent<UIFilledSprite>();
		
		userGemCount = transform.FindChild("profile_box/lbl_gold_#").GetComponent<UILabel>();
		
		userCoinCount = transform.FindChild("profile_box/lbl_coin_#").GetComponent<UILabel>();
		
		userNinjaPoints = transform.FindChild("profile_box/lbl_np_#").GetComponent<UILabel>();

        dojoIconSprite = transform.FindChild("profile_box/btn_top_dojo/spr_img_dojo").GetComponent<UISlicedSprite>();

		photoUploadButton = transform.FindChild("profile_box/btn_photo_upload").gameObject; 

		dojoProfileButton = transform.FindChild("profile_box/btn_dojo_profile").gameObject; 

		topDojoButton = transform.FindChild("profile_box/btn_top_dojo").gameObject;

		viewDojoButton = transform.FindChild("profile_box/btn_view_dojo").gameObject; 

		sendGiftButton = transform.FindChild("profile_box/btn_send_gift").gameObject; 

		challengeButton = transform.FindChild("profile_box/btn_challenge_practice").gameObject;

		practiceLabel = challengeButton.transform.FindChild("lbl_practice").GetComponent<UILabel>();
		
		addFriendLabel = transform.FindChild("profile_box/btn_top_friend_unfriend/lbl_friend_this_person").GetComponent<UILabel>();
		
		addFriendButton = transform.FindChild("profile_box/btn_top_friend_unfriend").gameObject;
		
		removeFriendLabel = transform.FindChild("profile_box/btn_top_friend_unfriend/lbl_unfriend_this_person").GetComponent<UILabel>();

		profilePic = transform.FindChild("profile_box/player_profile_picture").GetComponent<UITexture>();

		shieldHrs = transform.FindChild("profile_box/shield_bar/lbl_countShield_hour").GetComponent<UILabel>();

		shieldMins = transform.FindChild("profile_box/shield_bar/lbl_countShield_minute").GetComponent<UILabel>();

        shieldFill = transform.FindChild("profile_box/shield_bar/spr_shieldbar/spr_shieldbar_inside").GetComponent<UIFilledSprite>();

		avatarPosTL = transform.FindChild("profile_box/avatar_window/topLEFT");
		avatarPosBR = transform.FindChild("profile_box/avatar_window/bottomRIGHT");

		barGraph = transform.FindChild("profile_box/NW_UI_STATS_BARS").GetComponent<PlayerBarGraph>();

        // Resolved once here so that DrawProfile can open the reply tab without another lookup.
        msgWall = MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu) as Menu_MessageWall;
        profilePicTex = new Texture2D(64, 64);
        // The menu stays hidden until Enter turns its widgets back on.
        UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	/// <summary>
	/// Accepted parameters: empty means the local player; "back" means the player already held in
	/// cachedPlayer, as when returning from a sub-menu. Any other value must carry the user id as
	/// its second '|'-separated field, and the word "reply" anywhere in it also sets isReplying.
	/// </summary>
	public override void Enter(string opParams)
	{
        isReplying = false;
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		
		if (string.IsNullOrEmpty(opParams))
		{
			menuFilter = ProfileMenuFilters.Self;

			barGraph.DrawPlayerStats();

			MainMenu.avatarStage.ShowStageMirror(true);
			MainMenu.avatarStage.SetStageMirrorPos(avatarPosTL, avatarPosBR);
			
			DrawProfile(NWGlobals.Player.Data, null);
		}
		else
		{
			string userID = string.Empty;
			
			if (opParams == "back")
			{
				userID = NWGlobals.cachedPlayer.playerData._id.ToString();
			}
			else if (!string.IsNullOrEmpty(opParams))
			{
				// For a parameter of the form "prefix|<id>|...", Split gives ["prefix", "<id>",
				// ...], so index 1 is the id.
				userID = opParams.Split('|')[1];
                if (opParams.Contains("reply"))
                {
                    isReplying = true;
                }
			}
			else
			{
				userID = NWGlobals.Player.Data._id.ToString();
			}
			
			// A resolved id equal to the local player's is drawn straight from local data. Any
			// other id is fetched asynchronously, and the menu is drawn only when the reply
			// arrives.
			if (userID != NWGlobals.Player.Data._id.ToString())
			{
				// The profile box stays hidden behind the loading icon until DrawProfile swaps
				// them back.
				UIUtils.SetUIWidgetRecursively(loadingIcon, true);
				UIUtils.SetUIWidgetRecursively(profileContainer, false);

				menuFilter = ProfileMenuFilters.Others;
				
				StartCoroutine(GetPlayerProfileCo(userID));
			}
			else
			{
				menuFilter = ProfileMenuFilters.Self;

                barGraph.DrawPlayerStats();

                MainMenu.avatarStage.ShowStageMirror(true);

				DrawProfile(NWGlobals.Player.Data, null);
			}
		}

        TopBar.instance.ShowBanner(true);
        TopBar.instance.SetBannerText(Localization.instance.Localize("ID_PROFILE_HEADER"));
	}
	
	public override void Update()
	{
		//nothing to update
	}
	
	/// <summary>
	/// Returns the mirror to the stage's default corners, releases the streamed avatar meshes and
	/// exits the message wall menu that DrawProfile entered.
	/// </summary>
	public override void Exit()
	{
		MainMenu.avatarStage.ShowStageMirror(false);

		MainMenu.avatarStage.SetStageMirrorPos(AvatarStageController.tlMirrorPos, AvatarStageController.brMirrorPos);

        // The opponent mirror is shown only for another player's profile, so it is hidden only
        // when the cached player is not the local player.
        if (NWGlobals.cachedPlayer.playerData._id != NWGlobals.Player.Data._id)
        {
            MainMenu.avatarStage.ShowOpponentStageMirror(false);
        }

        UIUtils.SetUIWidgetRecursively(gameObject, false);

		AvatarStreamingLoader.ReleaseMeshes();

        MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).Exit();
    }
	
	/// <summary>
	/// Dispatches on the clicked object's name. Every action targets cachedPlayer, which is the
	/// profile DrawProfile last drew, not necessarily the local player.
	/// </summary>
	public override void ReceiveEvent(MenuEventParam param)
	{
		if (param.eventType == Menu_Base.MenuEvents.ButtonClicked)
		{
			if (param.sender.name == challengeButton.name)
			{
				// Builds a multiplayer opponent from the profile on screen before stage select
				// opens.
				NWGlobals.mode = Mode.Multiplayer;
				NWGlobals.multiplayerOpponent = new NWRandomOpponent();
				NWGlobals.multiplayerOpponent._id = NWGlobals.cachedPlayer.playerData._id;
				NWGlobals.multiplayerOpponent.oppName = NWGlobals.cachedPlayer.playerData.name;
				
				MenuManager.Instance.ShowMenu(MenusToDisplay.StageSelect, string.Empty);
			}
			else if (param.sender.name == "btn_top_friend_unfriend")
			{
				// The label swaps immediately after the FriendManager call, without waiting for
				// any result.
				if (FriendManager.Instance.IsFriend(NWGlobals.cachedPlayer.playerData._id))
				{
					FriendManager.Instance.RemoveFriend(NWGlobals.cachedPlayer.playerData._id);	
					
					UIUtils.SetUIWidgetRecursively(addFriendLabel.gameObject, true);
					UIUtils.SetUIWidgetRecursively(removeFriendLabel.gameObject, false);
				}
				else
				{
					FriendManager.Instance.AddFriend(NWGlobals.cachedPlayer.playerData._id);
					
					UIUtils.SetUIWidgetRecursively(addFriendLabel.gameObject, false);
					UIUtils.SetUIWidgetRecursively(removeFriendLabel.gameObject, true);
				}
			}
			else if (param.sender.name == "btn_top_dojo")
			{
				// The top dojo button passes "other" to the dojo profile menu; the own-dojo button
				// passes an empty string.
				MenuManager.Instance.ShowMenu(MenusToDisplay.DojoProfile, "other");
			}
			else if (param.sender.name == "btn_dojo_profile")
			{
				MenuManager.Instance.ShowMenu(MenusToDisplay.DojoProfile, string.Empty);
			}
			else if (param.sender.name == "btn_inventory")
			{
				//only show inventory for self
				if (menuFilter == ProfileMenuFilters.Self)
				{
					MenuManager.Instance.ShowMenu(MenusToDisplay.Inventory, string.Empty);
				}
			}
			else if (param.sender.name == "btn_friend")
			{
				if (menuFilter == ProfileMenuFilters.Self)
				{
					MenuManager.Instance.ShowMenu(MenusToDisplay.Friends, string.Empty);
				}
			}
			else if (param.sender.name == "btn_achievements")
			{
				if (menuFilter == ProfileMenuFilters.Self)
				{
					MenuManager.Instance.ShowMenu(MenusToDisplay.AchievemenetMenu, string.Empty);
				}
				else
				{
					// For another player, the achievements menu receives that player's id as a
					// string.
					MenuManager.Instance.ShowMenu(MenusToDisplay.AchievemenetMenu, NWGlobals.cachedPlayer.playerData._id.ToString());
				}
			}
			else if (param.sender.name == "btn_collection")
			{
				// Compares ids instead of menuFilter to choose between the local collection and
				// another player's collection.
				if (NWGlobals.cachedPlayer.playerData._id == NWGlobals.Player.Data._id)
				{
					MenuManager.Instance.ShowMenu(MenusToDisplay.ItemCollection, string.Empty);
				}
				else
				{
					MenuManager.Instance.ShowMenu(MenusToDisplay.ItemCollection, NWGlobals.cachedPlayer.playerData._id.ToString());
				}
			}
			else if (param.sender.name == "btn_send_message")
			{
                Menu_MessageWall profileMenu = MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu) as Menu_MessageWall;
                profileMenu.OpenTab();
			}
		}
	}

    /// <summary>
    /// Fills every widget from player. dojoData is null on both Self paths in Enter, so the dojo
    /// section shows only for fetched profiles.
    /// </summary>
    void DrawProfile(NWPlayerData player, NWDojoData dojoData)
    {
		UIUtils.SetUIWidgetRecursively(loadingIcon, false);
		UIUtils.SetUIWidgetRecursively(profileContainer, true);

		if (menuFilter == ProfileMenuFilters.Self)
		{
			//local profile
            UIUtils.SetUIWidgetRecursively(topDojoButton, false);
			UIUtils.SetUIWidgetRecursively(addFriendButton, false);
			UIUtils.SetUIWidgetRecursively(sendGiftButton, false);

		}
		else
		{
			//other player profile
			UIUtils.SetUIWidgetRecursively(photoUploadButton, false);
			UIUtils.SetUIWidgetRecursively(dojoProfileButton, false);
		}
		
		// This assignment is what ReceiveEvent and Exit later read to find the profile on screen.
		NWGlobals.cachedPlayer.playerData = player;
		userName.text = player.name;
		
		userLevel.text = player.countLevel.ToString();

        // Progress inside the current level. The level table index countLevel-1 gives the XP
        // threshold of the current level. For example, with a threshold of 200, countXPToNextLevel
        // 500 and countXP 350, the range is 300 and the remaining XP is 150, so the fill is
        // (300-150)/300 = 0.5.
        float expRange = 0f;
        float experience = 0f;
		// When the id is the local player's, the live local data is used rather than the passed
		// object.
		if (player._id == NWGlobals.Player.Data._id)
		{
            expRange = NWGlobals.Player.Data.countXPToNextLevel - NWGlobals.PlayerLevelRefs.data[NWGlobals.Player.Data.countLevel-1].xp;
            experience = NWGlobals.Player.Data.countXPToNextLevel - NWGlobals.Player.Data.countXP;
		}
		else
		{
            expRange = player.countXPToNextLevel - NWGlobals.PlayerLevelRefs.data[player.countLevel - 1].xp;
            experience = player.countXPToNextLevel - player.countXP;
		}
        expBarFill.fillAmount = (expRange-experience)/expRange;
		userNinjaPoints.text = player.countNinjaPoints.ToString("N0");
		userCoinCount.text = player.countCoins.ToString("N0");
		userGemCount.text = player.countGems.ToString("N0");

        // Ticks left until the shield ends; zero or negative means no shield.
        long shieldEpoch = player.dateShieldOver.Ticks - System.DateTime.UtcNow.Ticks;

        if (shieldEpoch > 0)
        {
            // The labels show the Hours and Minutes parts of the remaining time, so 90 minutes
            // left shows "1" and "30". The fill divides the remaining ticks by shieldDuration,
            // which treats that duration as a tick count.
            shieldHrs.text = System.TimeSpan.FromTicks(shieldEpoch).Hours.ToString();
            shieldMins.text = System.TimeSpan.FromTicks(shieldEpoch).Minutes.ToString();
            shieldFill.fillAmount = (float) shieldEpoch / (float) player.shieldDuration;
        }
        else
        {
            shieldHrs.text = "0";
            shieldMins.text = "0";
            shieldFill.fillAmount = 0;
        }
        // All three conditions are needed: a dojo id is set, the rank is at least INITIATE, and
        // dojo data was supplied. Otherwise the name shows "-" and the dojo buttons are disabled.
        if ((player.dojoID != ObjectId.Empty) && (player.dojoRank >= NWDojoData.DojoRank.INITIATE) && (dojoData != null))
		{
            clanName.text = dojoData.name;
			topDojoButton.collider.enabled = true;
			// The sprite name is taken directly from the dojo's imageURL field.
			dojoIconSprite.spriteName = dojoData.imageURL;
			UIUtils.SetUIWidgetRecursively(viewDojoButton, true);
		}
		else
		{
			clanName.text = "-";
			topDojoButton.collider.enabled = false;
			dojoIconSprite.spriteName = string.Empty;
			UIUtils.SetUIWidgetRecursively(viewDojoButton, false);
		}
		
		// On another player's profile, the friend button label reflects the current friend state,
		// and the practice label is shown in both cases.
		if (menuFilter == ProfileMenuFilters.Others)
		{

			if (!FriendManager.Instance.IsFriend(player._id))
			{
				UIUtils.SetUIWidgetRecursively(removeFriendLabel.gameObject, false);
				UIUtils.SetUIWidgetRecursively(addFriendLabel.gameObject, true);
				UIUtils.SetUIWidgetRecursively(practiceLabel.gameObject, true);
			}
			else
			{
				UIUtils.SetUIWidgetRecursively(removeFriendLabel.gameObject, true);
				UIUtils.SetUIWidgetRecursively(addFriendLabel.gameObject, false);
				UIUtils.SetUIWidgetRecursively(practiceLabel.gameObject, true);
			}
		}
		else
		{
			// The challenge button is hidden on the player's own profile.
			UIUtils.SetUIWidgetRecursively(challengeButton, false);
		}
		
		
		// The message wall is entered in friend mode for another player and in personal mode for
		// oneself.
		if (menuFilter == ProfileMenuFilters.Others)
		{
            MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).Enter("friend");
            if (isReplying)
            {
                isReplying = false;
                msgWall.OpenTab();
            }
		}
		else
		{
            MenuManager.Instance.GetMenu(MenusToDisplay.MessageMenu).Enter("personal");
		}
    }
	
	/// <summary>
	/// Sends the profile request and polls replyReceived once per end of frame until the reply
	/// arrives. It then stores the whole profile in cachedPlayer, loads the picture, and only after
	/// that draws the profile and avatar.
	/// </summary>
	IEnumerator GetPlayerProfileCo(string id)
	{
		NWGetPlayerProfile getProfile = new NWGetPlayerProfile();
		getProfile.Send(new ObjectId(id));
		
		while (!getProfile.replyReceived)
		{
			yield return NWGlobals.waitForEndOfFrame;
		}
		
		NWGlobals.cachedPlayer = getProfile.profileData;
		
		// A picture cached on disk under profilePics/<id> is loaded directly and flagged as
		// loaded. Otherwise the FriendManager coroutine downloads it into profilePicTex.
		if (System.IO.File.Exists(FriendManager.Instance.GetPath() + "/profilePics/" + getProfile.profileData._id))
		{	
			//load profile pic
			byte[] profilePicBytes = LocalStorage.LoadBinary("/profilePics/" + getProfile.profileData._id);
			profilePicTex.LoadImage(profilePicBytes);
			FriendManager.Instance.SetProfilePicLoaded(true);
		}
		else
		{
            StartCoroutine(FriendManager.Instance.LoadProfilePic(DevOrAlive.GetProfilePicURL() + getProfile.profileData._id, profilePicTex, string.Empty));
		}
		
		// Waits on the FriendManager flag, which both branches above are expected to raise.
		while (!FriendManager.Instance.ProfilePicLoaded())
		{
			yield return NWGlobals.waitForEndOfFrame;
		}
		
		// The texture is assigned only if FriendManager reports that a picture exists, so the
		// profile keeps its current picture otherwise.
		if (FriendManager.Instance.ProfilePicExists())
		{
			profilePic.material.mainTexture = profilePicTex;
		}

        //PLAYER AVATAR DRAW CODE
	    DrawProfile(getProfile.profileData.playerData, getProfile.profileData.dojoData);

        ShowOpponentAvatar(getProfile.profileData);
    }

    /// <summary>
    /// Builds one asset name per equipped slot index; empty slots and unresolved parts stay null.
    /// For weapon slots, the equipped id is used directly as the key into avatarPartsRef. For every
    /// other slot, the equipped id names an inventory item, which is matched in the profile's
    /// inventory and resolved through its refID. The female or male asset name is chosen from
    /// isFemale. The names, skin colour and gender then go to the opponent avatar, which the mirror
    /// shows at the same avatar window corners.
    /// </summary>
    void ShowOpponentAvatar(NWPlayerProfileData profileData)
    {
        string[] partNames = new string[profileData.playerData.equippedAvatarItems.Count];

        for (int i = 0; i < profileData.playerData.equippedAvatarItems.Count; i++)
        {
            if (profileData.playerData.equippedAvatarItems[i] != ObjectId.Empty)
            {
                if (i == (int)PlayerAvatarManager.AvatarParts.RightWeapon || i == (int)PlayerAvatarManager.AvatarParts.LeftWeapon)
                {
                    if (profileData.playerData.isFemale)
                    {
                        partNames[i] = InventoryManager.Inventory.avatarPartsRef[profileData.playerData.equippedAvatarItems[i]].assetNameFemale;
                    }
                    else
                    {
                        partNames[i] = InventoryManager.Inventory.avatarPartsRef[profileData.playerData.equippedAvatarItems[i]].assetName;
                    }
                }
                else if (profileData.playerData.equippedAvatarItems[i] != ObjectId.Empty)
                {
                    foreach (NWAvatarPartsData item in profileData.inventoryData.avatarParts)
                    {
                        if (item._id == profileData.playerData.equippedAvatarItems[i])
                        {
                            if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(item.refID))
                            {
                                if (profileData.playerData.isFemale)
                                {
                                    partNames[i] = InventoryManager.Inventory.avatarPartsRef[item.refID].assetNameFemale;
                                }
                                else
                                {
                                    partNames[i] = InventoryManager.Inventory.avatarPartsRef[item.refID].assetName;
                                }
                            }
                        }
                    }
                }
            }
        }
		barGraph.DrawFriendStats(profileData);
        MainMenu.avatarStage.ShowOpponentStageMirror(true);

        MainMenu.avatarStage.SetOppStageMirrorPos(avatarPosTL, avatarPosBR);

		Color skinColor = InventoryManager.AvatarParts.GetAvatarColor(profileData.playerData.skinColor);
        PlayerAvatarManager.Instance.OpponentAvatar.SetGender(profileData.playerData.isFemale);
        MainMenu.avatarHelper.SetRandomOpponentAvatar(partNames, loadingIcon, skinColor);
    }
}
