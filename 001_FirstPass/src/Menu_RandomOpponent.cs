/*
 * Shows one random multiplayer opponent beside the player's avatar and lets the player challenge
 * them, pay for another, or open their profile. Initialize caches every widget and points the
 * shared opponent mirror camera at this menu's placement markers. Enter then draws
 * Globals.multiplayerOpponent if one is set, or an empty find-opponent state otherwise; during the
 * early tutorial it substitutes a scripted opponent. Fetching another opponent runs
 * GetRandomOpponent, which blanks the UI, waits for the server reply and the profile picture, then
 * calls DrawMenu. DrawMenu fills the labels, the 3D avatar, the boost medals, the challenge stage
 * and the ninja-point rewards from the opponent data and the inventory reference tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using MongoDB.Bson;

using Ixnonex;
using Ixnonex.NinjaWarrior;

public class Menu_RandomOpponent : Menu_Base 
{
	UILabel				oppLevelLbl;			// The opponent's level
	UILabel				opponentNameLbl;		// The name of the opponent
	UILabel				oppRanking;				// The opponent's level ranking
	UILabel				oppDojoName;			// The opponent's dojo
	UISprite			oppDojoIcon;			// The opponent's dojo icon
	UILabel				oppNinjaPoints;			// The opponents ninja points
	
	UILabel				challengeLevel;			// The level to challenge
	UILabel				oppTimeRange;			// The time range for the opponent
	UILabel				winNinjaPoints;
	UILabel				loseNinjaPoints;
	
	
	UILabel				findOpponentLbl;		// Find another opponent text label
	GameObject			findOpponentButtonEnabled;
	GameObject			findOpponentButtonDisabled;
	EventButton			findOpponentEvntBtn;
	
	GameObject			challengeButton;		// THe button to begin the challenge
	UISlicedSprite		challengeButtonEnabled;	// The enabled sprite container
	UISlicedSprite		challengeButtonDisabled;// The disabled sprite container
	PlayerBarGraph		barGraph;				// The statistics bar graph
	
	Transform			rightBox;				// The right box container
	Transform			playerTL;				// Player mirror camera position top left
	Transform			playerBR;				// Player mirror camera position bottom right
	Transform			oppTL;					// Opponent mirror camera position top left
	Transform			oppBR;					// Opponent mirror camera position bottom right
	
	
	/// <summary>
	/// Three medal slots in the left box, filled in Initialize from boost_1 to boost_3. Their
	/// common parent is also the container that RemoveBottles clears.
	/// </summary>
	GameObject[]		boostMedals = new GameObject[3];
	GameObject			loadingIcon;
	
	UITexture			profilePic;				// The profile pic of the opponent
	Texture2D			tempProfilePic;			// Temporary location for the profile pic

	/// <summary>
	/// A single request object is reused for every fetch, and its isDone flag gates all button
	/// handling in ReceiveEvent.
	/// </summary>
	NWGetRandomOpponent getRandOpp = new NWGetRandomOpponent();
	
	/// <summary>
	/// Holds the parameters from the last Enter. A value containing "battle" hides the
	/// find-another-opponent button and keeps SetLoadingPartsDone from touching it; the value is
	/// also passed on to the boost editor when challenging.
	/// </summary>
	string	enterParams = string.Empty;

	public Menu_RandomOpponent () {}

	public override void Initialize()
	{
		// Set up ui containers locations
		Transform leftBox = transform.FindChild("opponent_box/left_box");
		opponentNameLbl = leftBox.FindChild("btn_profile/lbl_opp_name").GetComponent<UILabel>();
		oppLevelLbl = leftBox.FindChild("btn_profile/lbl_opp_lvl").GetComponent<UILabel>();
		profilePic = leftBox.FindChild("btn_profile/player_profile_picture").GetComponent<UITexture>();
		oppNinjaPoints = leftBox.FindChild("lbl_ninjapoint_#").GetComponent<UILabel>();
		oppRanking = leftBox.FindChild("lbl_rank_#").GetComponent<UILabel>();
		oppDojoName = leftBox.FindChild("lbl_dojo_name").GetComponent<UILabel>();
		oppDojoIcon = leftBox.FindChild("spr_icon_dojo").GetComponent<UISprite>();
		
		rightBox = transform.FindChild("opponent_box/right_box");
		challengeLevel = rightBox.FindChild("lbl_stage_num").GetComponent<UILabel>();
		oppTimeRange = rightBox.FindChild("lbl_time_range_#").GetComponent<UILabel>();
		winNinjaPoints = rightBox.FindChild("lbl_np_win_#").GetComponent<UILabel>();
		loseNinjaPoints = rightBox.FindChild("lbl_np_lose_#").GetComponent<UILabel>();
		
		// Get the boost medals
		for (int i=1; i<4; i++)
		{
			boostMedals[i-1] = transform.FindChild("opponent_box/left_box/NW_UI_INGAME_BOOST/boost_"+i).gameObject;		
		}
		
		// Store the opponent and player mirror camera locations
		playerTL = transform.FindChild("opponent_box/avatar_player_placement/topLeft");
		playerBR = transform.FindChild("opponent_box/avatar_player_placement/bottomRight");
		oppTL = transform.FindChild("opponent_box/right_box/avatar_opponent_placement/topLeft");
		oppBR = transform.FindChild("opponent_box/right_box/avatar_opponent_placement/bottomRight");
		
		// These statics are shared through AvatarStageController, and Enter reads tlOppMirrorPos
		// and brOppMirrorPos back from it, so Initialize must run before Enter.
		AvatarStageController.oppMirrorCam = MainMenu.avatarStage.transform.FindChild("MirrorOpponentCamera").GetComponent<UIViewport>();
	
		AvatarStageController.oppMirrorCam.topLeft = AvatarStageController.tlOppMirrorPos = oppTL;
		AvatarStageController.oppMirrorCam.bottomRight = AvatarStageController.brOppMirrorPos = oppBR;
		AvatarStageController.oppMirrorCam.sourceCamera = MainMenu.mainMenuBase.FindChild("UICamera").camera;
		
		barGraph = transform.FindChild("opponent_box/left_box/NW_UI_STATS_BARS").GetComponent<PlayerBarGraph>();
		
		loadingIcon = transform.FindChild("opponent_box/right_box/NW_UI_LOADING_ICON").gameObject;
		
		findOpponentLbl = rightBox.FindChild("btn_another_opp/lbl_150").GetComponent<UILabel>();
		findOpponentButtonEnabled = rightBox.FindChild("btn_another_opp/spr_whitebox").gameObject;
		findOpponentButtonDisabled = rightBox.FindChild("btn_another_opp/spr_whitebox_disabled").gameObject;
		findOpponentEvntBtn = rightBox.FindChild("btn_another_opp").GetComponent<EventButton>();
		
		challengeButton = rightBox.FindChild("btn_challenge").gameObject;		
		challengeButtonEnabled = challengeButton.transform.FindChild("spr_whitebox").GetComponent<UISlicedSprite>();
		challengeButtonDisabled = challengeButton.transform.FindChild("spr_whitebox_disabled").GetComponent<UISlicedSprite>();
		
		// Hide the parent by default
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}

	public override void Enter(string opParams)
	{
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		
		findOpponentEvntBtn.enabled = true;
		
		enterParams = opParams;
		MainMenu.avatarStage.ShowStageMirror(true);
		
		// Set positions for the player and opponent mirrors
		MainMenu.avatarStage.SetStageMirrorPos(playerTL, playerBR);
		MainMenu.avatarStage.SetOppStageMirrorPos(AvatarStageController.tlOppMirrorPos, AvatarStageController.brOppMirrorPos);
		
		// Use a scripted tutorial opponent if tutorial progress less than or equal to 4
		// and the opponent is empty
		if (Globals.Player.Data.tutorialProgress <= 4 && Globals.multiplayerOpponent == null)
		{	
			// Initialize opponent data
			NWLeaderboardEntryData oppStageData = new NWLeaderboardEntryData();
			// The scripted opponent uses the system message id as both its account id and opponent
			// id, and theme index 0, which is the theme DrawMenu then looks up for its stage.
			oppStageData.courseTime = 1800000000;
			oppStageData.accountID = Globals.MongoGlobals.systemMsgID;
			oppStageData.themeIndex = 0;

			NWRandomOpponent opp = new NWRandomOpponent();
			opp.oppLevel = 1;
			opp.oppName = "Slow Guy";
			opp.oppNinjaPoints = 150;
			opp.oppStageData = oppStageData;
			opp._id = Globals.MongoGlobals.systemMsgID;
			
			// Don't show another opponent button, hide it
			UIUtils.SetUIWidgetRecursively(rightBox.FindChild("btn_another_opp/spr_whitebox").gameObject, false);
			
			// Set the current opponent
			Globals.multiplayerOpponent = opp;
		}
		// Hide the disabled find another opponent sprite if tut progress >= 5
		else if (Globals.Player.Data.tutorialProgress >= 5)
		{
			UIUtils.SetUIWidgetRecursively(rightBox.FindChild("btn_another_opp/spr_whitebox_disabled").gameObject, false);
		}
		
		// An opponent carried over from an earlier visit is redrawn without a new request.
		// Otherwise only the empty find-opponent state is shown, and nothing is fetched until the
		// player asks for an opponent.
		if (Globals.multiplayerOpponent != null)		
			DrawMenu();
		else
			ShowEnterMenu();
		
		TopBar.instance.ShowBanner(true);
		TopBar.instance.SetBannerText(Localization.instance.Localize("ID_RANDOM_OPPONENT"));
		
		// Hide the find opponent button if enterparams contains battle, this is for the ingame
		// menu when challenging someone
		if (enterParams.ToLower().Contains("battle"))
			UIUtils.SetUIWidgetRecursively(findOpponentEvntBtn.gameObject, false);
		
		Bark.Event(new string[] {"PLAYER", "RANDOMOPPONENT", "ENTER", DateTime.UtcNow.ToString()});
	}

	public override void Update()
	{
		
	}
	
	public override void Exit()
	{
		// Clearing the parameters lets the next Enter decide battle mode afresh. Bottles and
		// streamed meshes are released before the stage and opponent mirror are hidden.
		enterParams = string.Empty;
		RemoveBottles();
		AvatarStreamingLoader.ReleaseMeshes();
		Bark.Event(new string[] {"PLAYER", "RANDOMOPPONENT", "EXIT", DateTime.UtcNow.ToString()});
		
		MainMenu.avatarStage.ShowStage(false);
		MainMenu.avatarStage.ShowOpponentStageMirror(false);
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}

	public override void ReceiveEvent (Menu_Base.MenuEventParam param)
	{
		if (param.eventType == MenuEvents.ButtonClicked)
		{
			// Every click is ignored unless the request object reports isDone.
			if (getRandOpp.isDone){
				if (param.sender.name == "btn_challenge")
				{
					Globals.mode = Mode.Multiplayer;
					MenuManager.Instance.ShowMenu(MenusToDisplay.BoostAvatarEditor, enterParams);
					// Starting a challenge empties the list of skipped opponents that the reroll
					// branch below builds up.
					Globals.ignoreOpponentList.ignoreOpponentDataList.Clear();
				}
				else if (param.sender.name == "btn_another_opp" && Globals.Player.Data.tutorialProgress >= 5)
				{
					if (Globals.Player.Data.countCoins >= Globals.GetRandomOpponentCost())
					{
						// Paying to reroll drops any battle marker from the parameters.
						enterParams = string.Empty;
						
						if (Globals.multiplayerOpponent != null)
						{
							// found stays true only when the current opponent's id is not yet in
							// the ignore list. Each skipped opponent is therefore added once, with
							// its id and challenge id, however many rerolls follow.
							bool found = true;
							foreach(NWIgnoreOpponentData entry in Globals.ignoreOpponentList.ignoreOpponentDataList)
							{
								if(entry._id == Globals.multiplayerOpponent._id)
								{
									found = false;
								}
							}
							
							if(found)
							{
								Globals.ignoreOpponentList.ignoreOpponentDataList.Add(new NWIgnoreOpponentData(Globals.multiplayerOpponent._id, Globals.multiplayerOpponent.oppStageData.challengeID));
							}
						}
						
						
						// Here a shield whose end time equals now still counts as active. In that
						// case the fetch starts only after the player agrees in the popup to drop
						// the shield.
						if (Globals.Player.Data.dateShieldOver >= DateTime.UtcNow)
						{
							StartCoroutine(ConfirmShieldLossCo());	
						}
						else
						{
							// The current opponent's streamed meshes are released before the new
							// fetch replaces the avatar.
							AvatarStreamingLoader.ReleaseMeshes();
							StartCoroutine(GetRandomOpponent());
							Bark.Event(new string[] {"PLAYER", "RANDOMOPPONENT", "GOTANOTHEROPPONENT", DateTime.UtcNow.ToString()});
						}
					}
					else
					{
						StartCoroutine(NotEnoughCoins());
					}
				}
				else if (param.sender.name == "btn_profile")
				{
					// The profile menu receives "randomopponent|" followed by the opponent's
					// account id.
					MenuManager.Instance.ShowMenu(MenusToDisplay.PlayerProfile, "randomopponent|" + 
						Globals.multiplayerOpponent.oppStageData.accountID.ToString());
				}
			}
		}
	}
	
	/// <summary>
	/// Shows the enter menu if coming into this menu
	/// for the first time
	/// </summary>
	void ShowEnterMenu()
	{
		// ShowLoading blanks every label first, and the name label is then replaced with the
		// find-opponent header.
		ShowLoading();
		
		opponentNameLbl.text = Localization.instance.Localize("ID_FIND_OPPONENT_HEADER");
		oppTimeRange.text = "-";
		
		// Turn off the challenge button
        challengeButtonEnabled.enabled = false;
        challengeButtonDisabled.enabled = true;
        // Disabling the collider as well as swapping the sprites stops the challenge button from
        // receiving clicks while no opponent exists.
        challengeButton.collider.enabled = false;
		
		// Set the find opponent label text
		findOpponentLbl.text = string.Format(Localization.instance.Localize("ID_FIND_OPPONENT"),
			Globals.GetRandomOpponentCost().ToString());
		
		// Displays the stats on the bar graph
		barGraph.DrawPlayerStats();
	}
	
	/// <summary>
	/// Draws the menu inputting the data
	/// from the random opponent
	/// </summary>
	void DrawMenu()
	{
		// At tutorial step 4, the loading state is applied first so the medals, bottles and bar
		// graph start empty before the opponent data is drawn over them.
		if (Globals.Player.Data.tutorialProgress == 4)
			ShowLoading();
		
		// Turn back on the challenge button
        challengeButtonEnabled.enabled = true;
        challengeButtonDisabled.enabled = false;
		challengeButton.collider.enabled = true;
		
		// Set the find opponent label text
		findOpponentLbl.text = string.Format(Localization.instance.Localize("ID_FIND_ANOTHER_OPPONENT"),
			Globals.GetRandomOpponentCost().ToString());
		
		opponentNameLbl.text = Globals.multiplayerOpponent.oppName;
		oppLevelLbl.text = "LVL. " + Globals.multiplayerOpponent.oppLevel.ToString();
		oppNinjaPoints.text = Globals.multiplayerOpponent.oppNinjaPoints.ToString();
		oppRanking.text = Globals.multiplayerOpponent.oppLevelRank.ToString();
		
		// An opponent with a dojo whose rank is PENDING or NONE keeps whatever dojo label and icon
		// were already shown.
		if (!string.IsNullOrEmpty(Globals.multiplayerOpponent.oppDojoName))
		{
			if (Globals.multiplayerOpponent.dojoRank != NWDojoData.DojoRank.PENDING && 
				Globals.multiplayerOpponent.dojoRank != NWDojoData.DojoRank.NONE)
			{
				oppDojoName.text = Globals.multiplayerOpponent.oppDojoName;
				oppDojoIcon.spriteName = Globals.multiplayerOpponent.oppDojoIcon;
			}
		}
		else
		{
			oppDojoName.text = "-";
			oppDojoIcon.spriteName = string.Empty;
		}
		
		DrawOpponentStats();
		
		// Levels
		int currentLevel = 0;
		// Searches the theme whose position matches themeIndex for the opponent's challenge id.
		// The last matching levelID wins, and an unmatched challenge falls back to index 0, which
		// the label shows as STAGE - 1.
		foreach(NWRefThemeData theme in Globals.GetCurrentThemeRefs())
		{
			if(theme.position == Globals.multiplayerOpponent.oppStageData.themeIndex)
			{
				for(int i = 0; i < theme.levels.Count; i ++)
				{
					if(theme.levels[i].levelID == Globals.multiplayerOpponent.oppStageData.challengeID)
					{
						currentLevel = i;
					}
				}
			}
		}
		
		Globals.currentLevel = currentLevel;	
		Globals.currentThemeIndex = Globals.multiplayerOpponent.oppStageData.themeIndex;	
		// The theme name comes from indexing the theme list with themeIndex. The stage number is
		// 1-based, so for example index 2 shows STAGE - 3.
		challengeLevel.text = 
			Globals.GetCurrentThemeRefs()[Globals.multiplayerOpponent.oppStageData.themeIndex].name.ToUpper() +
			"\n" +
			"STAGE - " + (currentLevel + 1).ToString();
		
		// get the player bonus
		double playerBonus = 0;
		// The player bonus sums every stat boost value of each active boost, plus the five stats
		// of each equipped part at its level. Part level n reads element n-1, so a level 1 part
		// uses element 0.
		foreach(ObjectId powerId in Globals.Player.activeBoostsRef)
		{
			foreach(double boostVal in InventoryManager.Inventory.boostsRef[powerId].statBoostValue)
			{
				playerBonus += boostVal;
			}
		}
		foreach(ObjectId partId in Globals.Player.Data.equippedAvatarItems)
		{
			NWAvatarPartsData avatarPart = InventoryManager.AvatarParts.Part(partId);
			if (avatarPart != null)
			{
				NWRefAvatarPartData refPart = InventoryManager.Inventory.avatarPartsRef[avatarPart.refID];
				playerBonus += refPart.dexterity[avatarPart.levelOrCount - 1];
				playerBonus += refPart.endurance[avatarPart.levelOrCount - 1];
				playerBonus += refPart.jump[avatarPart.levelOrCount - 1];
				playerBonus += refPart.speed[avatarPart.levelOrCount - 1];
				playerBonus += refPart.strength[avatarPart.levelOrCount - 1];
			}
		}
		
		// Get the opponent bonus
		double opponentBonus = 0;
		// Opponent parts and boosts whose ref is unknown on this client are skipped.
		foreach(ObjectId powerId in Globals.multiplayerOpponent.oppStageData.equippedBoosts)
		{
			if(InventoryManager.Inventory.boostsRef.ContainsKey(powerId))
			{
				foreach(double boostVal in InventoryManager.Inventory.boostsRef[powerId].statBoostValue)
				{
					opponentBonus += boostVal;
				}
			}
		}
		foreach(NWEquippedAvatarPart equippedPart in Globals.multiplayerOpponent.oppStageData.equippedParts)
		{
			if(InventoryManager.Inventory.avatarPartsRef.ContainsKey(equippedPart.partRefId))
			{
				NWRefAvatarPartData refPart = InventoryManager.Inventory.avatarPartsRef[equippedPart.partRefId];
			
				opponentBonus += refPart.dexterity[equippedPart.partLevel - 1];
				opponentBonus += refPart.endurance[equippedPart.partLevel - 1];
				opponentBonus += refPart.jump[equippedPart.partLevel - 1];
				opponentBonus += refPart.speed[equippedPart.partLevel - 1];
				opponentBonus += refPart.strength[equippedPart.partLevel - 1];
			}
		}

		// Bonuses are scaled by 100 before the comparison; for example, a player bonus of 0.3
		// against an opponent bonus of 0.1 gives about 20 here and about -20 on the loss side. The
		// first threshold in mpNPStatDiff at or above the difference picks the reward at the same
		// index, and if none qualifies the last reward is used. An empty threshold list leaves the
		// label unchanged.
		double statDifference = (playerBonus - opponentBonus) * 100;
		for(int i = 0; i < Globals.MongoGlobals.mpNPStatDiff.Count; i ++)
		{
			if(statDifference <= Globals.MongoGlobals.mpNPStatDiff[i])
			{
				winNinjaPoints.text = Globals.MongoGlobals.mpNPStatDiffReward[i].ToString();
				break;
			}
			else if (i == Globals.MongoGlobals.mpNPStatDiff.Count - 1)
			{
				winNinjaPoints.text = 
					Globals.MongoGlobals.mpNPStatDiffReward[Globals.MongoGlobals.mpNPStatDiffReward.Count - 1].ToString();
			}
		}

		// The same lookup with the sides swapped gives the points shown for a loss.
		statDifference = (opponentBonus - playerBonus) * 100;
		for(int i = 0; i < Globals.MongoGlobals.mpNPStatDiff.Count; i ++)
		{
			if(statDifference <= Globals.MongoGlobals.mpNPStatDiff[i])
			{
				loseNinjaPoints.text = Globals.MongoGlobals.mpNPStatDiffReward[i].ToString();
				break;
			}
			else if (i == Globals.MongoGlobals.mpNPStatDiff.Count - 1)
			{
				loseNinjaPoints.text = 
					Globals.MongoGlobals.mpNPStatDiffReward[Globals.MongoGlobals.mpNPStatDiffReward.Count - 1].ToString();
			}
		}
		
		// Get time range of the opponent
		long tempTime = (Globals.multiplayerOpponent.oppStageData.courseTime) / 50000000 * 50000000;
		oppTimeRange.text = Timer.GetStringFromTicks(tempTime) + " - " + 
			Timer.GetStringFromTicks(tempTime + 50000000);
	}
	
	/// <summary>
	/// Visualize that the equipped parts, boosts, avatar color, and gender
	/// are being poppulated on to the 3d model
	/// </summary>
	void ShowLoading()
	{
		// Resets every opponent-specific widget, so a previous opponent's data is not left on
		// screen while the next one loads.
		opponentNameLbl.text = "LOADING...";
		oppDojoName.text = "-";
		oppLevelLbl.text = "-";
		oppRanking.text = "-";
		oppNinjaPoints.text = "-";
		challengeLevel.text = "-";
		winNinjaPoints.text = "-";
		loseNinjaPoints.text = "-";
		barGraph.DrawEmptyBarGraph();
		
		// All three medals go back to empty sockets with their boost images hidden.
		for (int i=0; i<3; i++)
		{
			boostMedals[i].transform.FindChild("spr_medal").GetComponent<UISprite>().spriteName = "NW_img_medal_socket";
			UIUtils.SetUIWidgetRecursively(
				boostMedals[i].transform.FindChild("spr_img_boost").gameObject, false);
		}
		
		RemoveBottles();
		
		// The loading icon is hidden here, and DrawOpponentStats later hands it to
		// SetRandomOpponentAvatar.
		if (loadingIcon.activeSelf) UIUtils.SetUIWidgetRecursively(loadingIcon, false);
		MainMenu.avatarStage.ShowOpponentStageMirror(false);
	}
	
	/// <summary>
	/// Connect and wait for server reply for an opponent,
	/// then wait until the opponents profile pic is loaded,
	/// when that is done, call DrawMenu to populate
	/// all of the items to user.
	/// </summary>
	IEnumerator GetRandomOpponent()
	{
		// Show loading 
		ShowLoading();
		
		// Send the request
		getRandOpp.Send();
		
		// Set the loading parts to not done
		SetLoadingPartsDone(false);
		
		// Wait for the server reply
		while (!getRandOpp.replyReceived)
			yield return Globals.waitForEndOfFrame;
		
		// Set the global opponent as the reply received
		Globals.multiplayerOpponent = getRandOpp.opponent;
		
		// Get the opponents profile pic
		tempProfilePic = new Texture2D(64, 64);
		// The picture is requested by appending the opponent id to the profile picture URL, and it
		// is loaded into a fresh 64x64 texture.
		StartCoroutine(FriendManager.Instance.LoadProfilePic(DevOrAlive.GetProfilePicURL() + 
				getRandOpp.opponent._id, tempProfilePic, string.Empty, false));
		
		// DrawMenu waits on the picture as well as the reply, so the menu stays in its loading
		// state until FriendManager reports the load finished. The texture is applied only if a
		// picture exists.
		while (!FriendManager.Instance.ProfilePicLoaded())
			yield return Globals.waitForEndOfFrame;
		
		// Set the profile pic
		if (tempProfilePic != null && FriendManager.Instance.ProfilePicExists())
			profilePic.material.mainTexture = tempProfilePic;
		
		// Draw the menu
		DrawMenu();
	}

    void DrawOpponentStats()
    {
        // Holds one asset name per equipped part, in equipped order, with room for seven. A part
        // whose ref is unknown keeps an empty name so later parts stay in their own slots. The
        // female asset name is used when the opponent is female.
        string[] avatarAssetNames = new string[7];
		for(int i = 0; i < Globals.multiplayerOpponent.oppStageData.equippedParts.Count; i ++)
		{
			if(InventoryManager.Inventory.avatarPartsRef.ContainsKey(Globals.multiplayerOpponent.oppStageData.equippedParts[i].partRefId))
			{
				NWRefAvatarPartData part = InventoryManager.Inventory.avatarPartsRef[Globals.multiplayerOpponent.oppStageData.equippedParts[i].partRefId];
				if(Globals.multiplayerOpponent.oppStageData.isFemale)
				{
					avatarAssetNames[i] = part.assetNameFemale;
				}
				else
				{
					avatarAssetNames[i] = part.assetName;
				}
			}
			else
			{
				avatarAssetNames[i] = string.Empty;
			}
		}

        // Any running slot-piece coroutine is stopped before the gender and the new parts are
        // applied.
        MainMenu.avatarHelper.StopSetSlotPieceCo();
        PlayerAvatarManager.Instance.OpponentAvatar.SetGender(Globals.multiplayerOpponent.oppStageData.isFemale);
		MainMenu.avatarHelper.SetRandomOpponentAvatar(avatarAssetNames, loadingIcon, 
			InventoryManager.AvatarParts.GetAvatarColor(Globals.multiplayerOpponent.oppStageData.avatarSkinColor));

		// Boost i fills medal i. Rarity is tested from highest to lowest, so a legendary boost
		// gets gold, an epic one silver and a common one bronze, and a spinning bottle model is
		// added on top. A boost with an unknown ref leaves its medal as it was.
		for(int i = 0; i < Globals.multiplayerOpponent.oppStageData.equippedBoosts.Count; i ++)
		{
			if(InventoryManager.Inventory.boostsRef.ContainsKey(Globals.multiplayerOpponent.oppStageData.equippedBoosts[i]))
			{
				NWRefBoostData boostItem = InventoryManager.Inventory.boostsRef[Globals.multiplayerOpponent.oppStageData.equippedBoosts[i]];
				
				if(boostItem.rarity >= (int)RarityType.Legendary)
				{
					boostMedals[i].transform.FindChild("spr_medal").GetComponent<UISprite>().spriteName = "NW_img_medal_gold";
				}
				else if(boostItem.rarity >= (int)RarityType.Epic)
				{
					boostMedals[i].transform.FindChild("spr_medal").GetComponent<UISprite>().spriteName = "NW_img_medal_silver";
				}
				else if(boostItem.rarity >= (int)RarityType.Common)
				{
					boostMedals[i].transform.FindChild("spr_medal").GetComponent<UISprite>().spriteName = "NW_img_medal_bronze";
				}
				
				AddBottle(boostMedals[i].transform, boostItem._id, new Vector3(7,7,7));
			}
		}
		
		// Medals beyond the equipped boost count go back to empty sockets; for example, with one
		// boost equipped, medals 1 and 2 are reset.
		for(int i = Globals.multiplayerOpponent.oppStageData.equippedBoosts.Count; i < 3; i ++)
		{
			boostMedals[i].transform.FindChild("spr_medal").GetComponent<UISprite>().spriteName = "NW_img_medal_socket";
			UIUtils.SetUIWidgetRecursively(
				boostMedals[i].transform.FindChild("spr_img_boost").gameObject, false);
		}
			
			
		barGraph.DrawOpponentStats(Globals.multiplayerOpponent.oppStageData);
		MainMenu.avatarStage.ShowOpponentStageMirror(true);
    }

	public GameObject GetParentUI()
	{
		return gameObject;	
	}
	
	IEnumerator NotEnoughCoins()
	{
		string messagePrompt = "You don't have enough coins, go to the store to buy some?";
		PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, "Go To Store?", messagePrompt);
		
		while (!PopupManager.DecisionMade())
			yield return Globals.waitForEndOfFrame;
		
		if (PopupManager.GetDecision())
		{
			MenuManager.Instance.ShowMenu(MenusToDisplay.MoneyShop, "money");	
		}
	}
	
	/// <summary>
	/// Places the boost model 15 units in front of the medal on the UI3D layer, scaled by the given
	/// factor, and keeps it spinning.
	/// </summary>
	void AddBottle(Transform parent, ObjectId refID, Vector3 scale)
	{
		GameObject newBoost = InventoryManager.BoostItems.InstantiateBoostObj(refID);

		newBoost.transform.parent = parent;
		newBoost.transform.localPosition = new Vector3(0,0, -15);
		newBoost.transform.localScale = scale;
		UIUtils.AssignLayerRecursively(newBoost.transform, LayerMask.NameToLayer("UI3D"));

		newBoost.AddComponent<Spin>();
	}
	
	void RemoveBottles()
	{
		// Destroys every object carrying a Renderer under the medals' parent, which removes all
		// bottles added by AddBottle. It runs in ShowLoading and in Exit, before any new bottles
		// are added.
		Renderer[] rens = boostMedals[0].transform.parent.GetComponentsInChildren<Renderer>();
		foreach(Renderer ren in rens)
		{
			Destroy(ren.gameObject);
		}
	}

	IEnumerator ConfirmShieldLossCo()
	{
		PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, "Shield Loss", 
			"WARNING! You currently have a shield up. If you challenge an opponent " +
			"you will lose your shield. Continue anyway?");
				
		while (!PopupManager.DecisionMade())
			yield return Globals.waitForEndOfFrame;
		
		// Accepting ends the shield now and zeroes its duration, then fetches a new opponent the
		// same way the direct reroll path does.
		if (PopupManager.GetDecision())
		{
			Globals.Player.Data.dateShieldOver = DateTime.UtcNow;
			Globals.Player.Data.shieldDuration = 0;
			TopBar.newShieldPurchased = true;
			AvatarStreamingLoader.ReleaseMeshes();
			StartCoroutine(GetRandomOpponent());
			Bark.Event(new string[] {"PLAYER", "RANDOMOPPONENT", "GOTANOTHEROPPONENT", DateTime.UtcNow.ToString()});
		}
	}
	
	/// <summary>
	/// Swaps the find-another-opponent button between its enabled and disabled sprites and turns
	/// its click handling on or off. Nothing changes while the menu is inactive, in battle mode, or
	/// before tutorial step 5. Within this menu it is only called with false, when a fetch starts.
	/// </summary>
	public void SetLoadingPartsDone(bool isDone) 
	{ 
		if (gameObject.activeSelf && !enterParams.ToLower().Contains("battle")
			&& Globals.Player.Data.tutorialProgress >= 5)
		{
			UIUtils.SetUIWidgetRecursively(findOpponentButtonEnabled, isDone);
			UIUtils.SetUIWidgetRecursively(findOpponentButtonDisabled, !isDone);
			findOpponentEvntBtn.enabled = isDone;
		}
	}
}
