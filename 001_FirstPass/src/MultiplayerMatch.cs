using UnityEngine;
using Ixnonex.NinjaWarrior;
using Ixnonex.Shared;

/// <summary>
/// Disables most of the UI, and gives instructions on how to do a match vs another human.
/// </summary>
public class MultiplayerMatch
{
	//UI
	private GameObject mainMenuUI;			//Parent for the buttons
	private GameObject multiplayerSelectUI;	//Will hold the UI
	private GameObject challengeUI;			//Parent of challengeButton/View Profile
	private GameObject multiplayerButton;	//The main Window/Button
	private Vector2 multiplayerButtonSize;
	private GameObject randOppButton;		//Start a random opponent button
	private Vector2 randOppButtonSize;
	private GameObject challengeButton;		//Start the challenge
	private Vector2 challengeButtonSize;

	//Grabbed after the match
	private GameObject rankingResultUI;		//The ranking results UI (UISource)
	private GameObject rankingBottomUI;		//Holds rank/home/restart buttons along with tutorial text

	private GameObject chooseBoostUI;
	private PlayerLocomotion playerLocomotion;
	private GameObject btnProfile;			//Used to disable in Opponent Box
	private GameObject btnAnotherOpp;		//Used to disable in Opponent Box
	private GameObject homeButton;			//The home button to be highlighted
	private Vector3 homeButtonSize;
	private GameObject goToGameButton;		//Challenges the CPU player
	private Vector3 goToGameButtonSize;

	//Scripts
	private Menu_MultiplayerSelect multiplayerSelect;
	private Menu_StageResultMenu stageResultMenu;

	private float switchTime;
	private float currSwitchTime;
	private bool isFingerTap;
	private TextAsset ghostData;
	private ReplayManager loadedReplay;

	//For Skipping the tutorial after it's done once
	private Menu_HomeMenu homeMenu;

	//For CPU Vs. Player Matches
	public bool isInMatch;
	public bool rankingUIFilled;
	private Menu_ChooseBoostInventory chooseBoostMenu;

	//New steps, getting too big
	enum Steps
	{
		//Common Steps
		DisableResultMenu = 0,		//Disables the bottom UI
		WaitForClick,				//Waits for a tap to continue
		WaitForHomeSelect,			//Waits until the results menu is left
		WaitForMainMenu,			//Waits for the main menu to finish loading
		DisableMainMenuUI,			//Disables Main Menu UI
		ShowTutorial_1,				//Gives a "click multiplayer" instruction
		SelectMultiplayer,			//Disable Multiplayer UI once done spinning
		DisableMultiplayerUI,		//Disable Multiplayer Select UI
		ShowTutorial_2,				//Gives a "click random player" instruction
		SelectRandomPlayer,			//Waits for the random opponent menu
		DisablePreMatchUI,			//Disable challenge UI
		ShowTutorial_3,				//Gives "tap challenge button" message
		WaitForTap,					//Waits for tap
		//MultiplayerOnly
		SelectChallenge,
		DisableBoostUI,
		SelectGoToGame,
		LoadGame,
		RunMultiplayerMatch,
		//Common Steps
		ReloadUI,					//Wait for UI to come back
		DisableRankingUI,			//Disable bottom UI along with Ranking
		SelectHome,					//Waits for the home menu
		HideUIAfterHomeSelected,	//Wait until results menu is loaded
		FinishTutorial,				//Ends the tutorial
		ShowTutorial_4,				//Waits for a tap after the last message
		WaitForClick2,				//Waits For Click
		DONE
	}
	private Steps step;

	/// <summary>
	/// Picks the entry point. If the tutorial starts on the stage results screen, it first leads
	/// the player home. Otherwise it starts at the main menu with the references already loaded.
	/// </summary>
	public MultiplayerMatch()
	{
		if (MenuManager.Instance.GetCurrentMenuEnum () == MenusToDisplay.StageResults)
		{
			rankingResultUI = MenuManager.Instance.GetMenu (MenusToDisplay.StageResults).GetComponent<Menu_StageResultMenu>().GetParentUI();
			if(rankingResultUI != null)
			{
				// rankingBottomUI is only set when rankingResultUI was found. The
				// DisableResultMenu step walks its children without a null check.
				rankingBottomUI = rankingResultUI.transform.FindChild ("btn_bottom").gameObject;
			}
			step = Steps.DisableResultMenu;
		}
		else
		{
			LoadReferences();
			step = Steps.WaitForMainMenu;
		}

		// Starting at 0.5 rather than 0 means the first icon swap happens after 0.5 s instead of a
		// full 1 s.
		currSwitchTime = 0.5f;
		switchTime = 1f;
		isFingerTap = false;
		isInMatch = false;
		rankingUIFilled = false;
	}

	public bool isDone
	{
		get;
		private set;
	}

	/// <summary>
	/// Runs once per frame from the owner and advances at most one step per call, so each step sees
	/// the menu state as it was on that frame.
	/// </summary>
	public void Update()
	{
		//Code for switching the Tutorial Icons between "click here" and "finger tap"
		if(step == Steps.SelectMultiplayer || step == Steps.SelectRandomPlayer
		   || step == Steps.SelectChallenge || step == Steps.SelectGoToGame  
		   || step == Steps.SelectHome || step == Steps.WaitForHomeSelect)
		{
			// Alternates the pointing hand and the tap icon every switchTime seconds. With the
			// start values of 0.5 and 1, the first swap comes after half a second and later swaps
			// come every full second.
			currSwitchTime += Time.deltaTime;
			if(currSwitchTime > switchTime)
			{
				if(isFingerTap)
				{
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, true);
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
					isFingerTap = false;
					currSwitchTime = 0f;
				}
				else
				{
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, true);
					isFingerTap = true;
					currSwitchTime = 0f;
				}
			}
		}

		//Do main Code
		switch(step)
		{
		case Steps.DisableResultMenu:
			// Waits until the results menu has finished loading. Its bottom buttons are walked
			// next, and they have to exist and be laid out first.
			if(MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.StageResults 
			   && MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_StageResultMenu>().isDoneLoading)
			{
				foreach(Transform child in rankingBottomUI.transform)
				{
					// Every bottom button except the one whose name contains "home" loses its
					// collider and UIButton, so home is the only way forward.
					if(!child.name.Contains("home"))
					{
						// Each non-home child must have a BoxCollider, because GetComponent
						// returns null otherwise and setting enabled would throw.
						child.GetComponent<BoxCollider>().enabled = false;
						if(child.GetComponent<UIButton>() != null)
						{
							child.GetComponent<UIButton>().enabled = false;
						}
						foreach(Transform grandChild in child)
						{
							if(grandChild.name.Contains("spr_whitebox_off"))
							{
								// The greyed "whitebox_off" sprite makes the disabled buttons look
								// inactive. Only the collider actually blocks input.
								grandChild.GetComponent<UISlicedSprite>().color = Color.gray;
							}
						}

						if(child.name.Equals("btn_another_opponent"))
						{
							btnAnotherOpp = child.gameObject;
							UIUtils.SetUIWidgetRecursively(btnAnotherOpp.transform.FindChild("spr_whitebox_off").gameObject, false);
						}
						else if(child.name.Equals("btn_multiplayer_menu"))
						{
							multiplayerButton = child.gameObject;
							UIUtils.SetUIWidgetRecursively(multiplayerButton.transform.FindChild("spr_whitebox_off").gameObject, false);
						}
					}
					else
					{
						homeButton = child.gameObject;
						homeButtonSize = UIUtils.GetWidgetAbsoluteDimensions (child.gameObject);
						// Home stays unclickable until the player taps past the first message, so
						// the text cannot be skipped by pressing home straight away.
						homeButton.GetComponent<Collider>().enabled = false;
					}
				}
				TutorialManager.Instance.ShowTutorialText("ID_TUT_MULTIPLAYER_MATCH_01");
				UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);

				TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
				// Offsets the hand by a third of the button width so it points at the button and
				// does not cover its centre.
				TutorialManager.Instance.tutorialHand.transform.position = homeButton.transform.position + new Vector3(homeButtonSize.x / 3f, 0f, 0f);
				step = Steps.WaitForClick;
			}
			break;
		// Touch only counts on TouchPhase.Began, so a finger held down from an earlier screen does
		// not advance the step. The mouse branch accepts a held button for editor and desktop
		// input.
		case Steps.WaitForClick:
			//Code for waiting for the player to hit the Continue Text
			if(Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				
				if(touch.phase == TouchPhase.Began)
				{
					TutorialManager.Instance.HideTutorialText();
					TutorialManager.Instance.ShowTutorialText(true, false, true);
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
					homeButton.GetComponent<UnityEngine.Collider>().enabled = true;
					step = Steps.WaitForHomeSelect;				
				}
			}
			//Code for waiting for the player to hit the Continue Text
			else if(Input.GetMouseButton(0))
			{
				TutorialManager.Instance.HideTutorialText();
				TutorialManager.Instance.ShowTutorialText(true, false, true);
				UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
				homeButton.GetComponent<UnityEngine.Collider>().enabled = true;
				step = Steps.WaitForHomeSelect;
			}
			break;
		case Steps.WaitForHomeSelect:
			// Any menu other than StageResults counts as having left the results screen. The next
			// step then waits for the home menu specifically.
			if( (MenuManager.Instance.GetCurrentMenuEnum() != MenusToDisplay.StageResults) )
			{
				//Skip showing the Cutins probably
				TutorialManager.Instance.HideTutorialText();
				
				//Steps to "Skip" it.
				step = Steps.WaitForMainMenu;
			}
			break;
		case Steps.WaitForMainMenu:
			// homeMenu is cached on the first frame it appears, and references are loaded once at
			// that point. After that the step only polls isDone, until the home menu reports it
			// has finished its own intro.
			if(homeMenu != null)
			{
				//Keep waiting until main menu is done
				if( homeMenu.isDone )
				{
					step = Steps.DisableMainMenuUI;
				}
			}
			else if(MenuManager.Instance.GetCurrentMenu() != null)
			{
				homeMenu = MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_HomeMenu>();
				if(homeMenu != null)
				{
					LoadReferences();
				}
			}
			break;
		case Steps.DisableMainMenuUI:
			// Every main menu button except multiplayer loses its collider and shows its
			// "disabled" overlay. The multiplayer button gets the opposite treatment, so it always
			// looks active.
			foreach(Transform child in mainMenuUI.transform)
			{
				if(!child.name.Equals("btn_b_multiplayer"))
				{
					child.GetComponent<Collider>().enabled = false;
					foreach( Transform grandChild in child)
					{
						if( grandChild.name.Contains("disabled"))
						{
							grandChild.gameObject.SetActive(true);
							//For the Single Player button
							if(child.name.Contains("single_player"))
							{
								foreach( Transform greatGrandChild in grandChild )
								{
									greatGrandChild.gameObject.SetActive(true);
								}
							}
						}
						else if( grandChild.name.Contains("off"))
						{
							grandChild.gameObject.SetActive(false);
						}
					}
				}
				else
				{
					foreach( Transform grandChild in child)
					{
						if( grandChild.name.Contains("disabled"))
						{
							grandChild.gameObject.SetActive(false);
						}
						else if( grandChild.name.Contains("off"))
						{
							grandChild.gameObject.SetActive(true);
						}
					}
					// multiplayerButton is overwritten here with the main menu button. Any value
					// kept from the results screen is replaced.
					multiplayerButton = child.gameObject;
					multiplayerButtonSize = UIUtils.GetWidgetAbsoluteDimensions(multiplayerButton);
				}
			}
			//Disable drag since some people were able to drag it down
			multiplayerButton.GetComponent<UIDragPanelContents>().enabled = false;
			// Greys the top bar and blocks the message button so the player cannot leave the
			// guided flow through them. FinishTutorial restores both.
			TopBar.instance.GreyTopBar(true);
			TutorialManager.Instance.AllowMessageButton(false);
			//Start the tutorial here
			step = Steps.ShowTutorial_1;
			break;
		case Steps.ShowTutorial_1:
			TutorialManager.Instance.ShowTutorialText("ID_TUT_MULTIPLAYER_MATCH_02", false, false);	//Click Multiplayer
			UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
			TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
			// The hand sits 1/2.5 of the button width to the right. For a 200 unit wide button
			// that is 80 units.
			TutorialManager.Instance.tutorialHand.transform.position = multiplayerButton.transform.position 
				+ new Vector3(multiplayerButtonSize.x / 2.5f, 0f, 0f);
			step = Steps.SelectMultiplayer;
			break;
		case Steps.SelectMultiplayer:
			// Waits for the multiplayer select menu, then for its draw animation to finish, before
			// its buttons are touched.
			if(MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.MultiplayerSelect)
			{
				if(multiplayerSelect == null)
				{
					multiplayerSelect = MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_MultiplayerSelect>();
				}
				//When the ball's done spinning
				if( multiplayerSelect.isDrawDone)
				{
					step = Steps.DisableMultiplayerUI;
					// Resets the icon timer so the next pointing step again swaps after half a
					// second.
					currSwitchTime = 0.5f;
				}
			}
			break;
		case Steps.DisableMultiplayerUI:
			foreach(Transform child in multiplayerSelectUI.transform)
			{
				// Only "choose friend" is blocked, leaving random opponent as the one path. The
				// random opponent button is measured here for the hand position.
				if(child.name.Equals("btn_choose_friend"))
				{
					//Disable Choose Friend
					child.GetComponent<Collider>().enabled = false;
				}
				else if(child.name.Equals("btn_random_opp"))
				{
					randOppButton = child.gameObject;
					randOppButtonSize = UIUtils.GetWidgetAbsoluteDimensions (randOppButton);
				}
			}
			TopBar.instance.GreyTopBar(true);
			step = Steps.ShowTutorial_2;
			break;
		case Steps.ShowTutorial_2:
			TutorialManager.Instance.ShowTutorialText("ID_TUT_MULTIPLAYER_MATCH_03", false, false);
			UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
			TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
			TutorialManager.Instance.tutorialHand.transform.position = randOppButton.transform.position 
				+ new Vector3(randOppButtonSize.x / 2f, 0f, 0f);
			step = Steps.SelectRandomPlayer;
			break;
		//Waits until the multiplayer challenge UI is shown
		case Steps.SelectRandomPlayer:
			// The random opponent menu is detected by its component, not by the menu enum.
			// GetCurrentMenu has to return a non-null menu here.
			if(MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_RandomOpponent>() != null)
			{
				step = Steps.DisablePreMatchUI;
			}
			break;
		case Steps.DisablePreMatchUI:
			// Profile and "another opponent" are blocked so Challenge is the only working button
			// in the opponent box.
			btnAnotherOpp.GetComponent<Collider>().enabled = false;
			btnProfile.GetComponent<Collider>().enabled = false;
			TopBar.instance.GreyTopBar(true);
			step = Steps.ShowTutorial_3;
			break;
		case Steps.ShowTutorial_3:
			// The hand is hidden while the message is read. WaitForTap shows it again on the
			// challenge button.
			TutorialManager.Instance.ShowTutorialText("ID_TUT_MULTIPLAYER_MATCH_04", true, true);	//Final Tutorial before starting Ranking Match
			UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialHand, false);
			step = Steps.WaitForTap;
			break;
		//Waits for the player to click something and then starts the match
		case Steps.WaitForTap:
			if(Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);

				if(touch.phase == TouchPhase.Began)
				{
					step = Steps.SelectChallenge;
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialGirl ,false);
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialHand, true);
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
					TutorialManager.Instance.tutorialHand.transform.position 
						= challengeButton.transform.position + new Vector3(challengeButtonSize.x / 3f, 0f, 0f);
				}
			}
			else if(Input.GetMouseButton(0))
			{
				step = Steps.SelectChallenge;
				UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialGirl ,false);
				UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialHand, true);
				UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
				TutorialManager.Instance.tutorialHand.transform.position 
				= challengeButton.transform.position + new Vector3(challengeButtonSize.x / 3f, 0f, 0f);
			}
			break;
		case Steps.SelectChallenge:
			// Needs both the cached boost menu from LoadReferences and the boost menu to be
			// current before going on.
			if(chooseBoostMenu != null && MenuManager.Instance.GetCurrentMenuEnum () == MenusToDisplay.BoostAvatarEditor)
			{
				step = Steps.DisableBoostUI;
			}
			break;
		case Steps.DisableBoostUI:
			// The tabs are disabled only after the boost menu finishes drawing. Otherwise its own
			// setup could turn them back on.
			if(chooseBoostMenu.IsFinishedDrawing())
			{
				chooseBoostMenu.DisableAllTabs();
				TutorialManager.Instance.tutorialHand.transform.position 
					= goToGameButton.transform.position + new Vector3(goToGameButtonSize.x/3f, 0f, 0f);
				step = Steps.SelectGoToGame;
			}
			break;
		case Steps.SelectGoToGame:
			// Leaving for ChallengeLoading means the player pressed Go To Game.
			if(StateManager.Instance.GetCurrentState() == GameStates.ChallengeLoading)
			{
				TutorialManager.Instance.HideTutorialText();
				step = Steps.LoadGame;
			}
			break;
		case Steps.LoadGame:
			// isInMatch is public and set from outside once the match is running. Until then this
			// step only waits.
			if(isInMatch)
			{
				TutorialManager.Instance.HideTutorialText();

				//Global info for course preview menu
				Globals.ghostReplay = loadedReplay;
				GhostManager.Instance.SetAsActiveGhostData();

				if(playerLocomotion == null)
				{
					//Grab Player Locomotion to check
					playerLocomotion = PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.parent.GetComponent<PlayerLocomotion>();
				}
				step = Steps.RunMultiplayerMatch;
			}
			break;
		case Steps.RunMultiplayerMatch:
			// The match counts as finished the frame the player reaches the finish trigger. The
			// tutorial manager is advanced at that moment.
			if(playerLocomotion != null && playerLocomotion.InFinishTrigger())
			{
				TutorialManager.Instance.ProgressTutorial();
				step = Steps.ReloadUI;
			}
			break;
		case Steps.ReloadUI:
			if(MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.StageResults
			   && MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_StageResultMenu>().isDoneLoading)
			{
				//Increment step, since the menu appears now
				TutorialSteps.IncTutorialProgress();

				// Unlike the constructor, this takes the result menu's own object and not
				// GetParentUI. btn_bottom is then searched under it.
				rankingResultUI = MenuManager.Instance.GetMenu (MenusToDisplay.StageResults).GetComponent<Menu_StageResultMenu>().gameObject;
				if(rankingResultUI != null)
				{
					rankingBottomUI = rankingResultUI.transform.FindChild ("btn_bottom").gameObject;
				}
				TopBar.instance.GreyTopBar(true);
				step = Steps.DisableRankingUI;
			}
			break;
		case Steps.DisableRankingUI:
			// Same greying as DisableResultMenu, but the home collider stays enabled, so home can
			// be pressed right away.
			foreach(Transform child in rankingBottomUI.transform)
			{
				if(!child.name.Contains("home"))
				{
					child.GetComponent<BoxCollider>().enabled = false;
					if(child.GetComponent<UIButton>() != null)
					{
						child.GetComponent<UIButton>().enabled = false;
					}
					foreach(Transform grandChild in child)
					{
						if(grandChild.name.Contains("spr_whitebox_off"))
						{
							grandChild.GetComponent<UISlicedSprite>().color = Color.gray;
						}
					}
				}
				else
				{
					homeButton = child.gameObject;
					homeButtonSize = UIUtils.GetWidgetAbsoluteDimensions (child.gameObject);
				}
			}
			TutorialManager.Instance.ShowTutorialText(true, false, true);
			UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
			TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
			TutorialManager.Instance.tutorialHand.transform.position = homeButton.transform.position + new Vector3(homeButtonSize.x / 3f, 0f, 0f);
			step = Steps.SelectHome;
			break;
		case Steps.WaitForClick2:
			//Code for waiting for the player to hit the Continue Text
			if(Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				
				if(touch.phase == TouchPhase.Began)
				{
					TutorialManager.Instance.HideTutorialText();
					TutorialManager.Instance.ShowTutorialText(true, false, true);
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
					step = Steps.SelectHome;				
				}
			}
			//Code for waiting for the player to hit the Continue Text
			else if(Input.GetMouseButton(0))
			{
				TutorialManager.Instance.HideTutorialText();
				TutorialManager.Instance.ShowTutorialText(true, false, true);
				UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
				homeButton.GetComponent<UnityEngine.Collider>().enabled = true;
				step = Steps.SelectHome;
			}
			break;
		case Steps.SelectHome:
			// Finishes once the home menu is current. The last message is then shown without the
			// hand.
			if(MenuManager.Instance.GetCurrentMenu() != null
			   && MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.HomeMenu)
			{
				//Code for skipping the avatar cut-in
				step = Steps.ShowTutorial_4;
				TutorialManager.Instance.ShowTutorialText("ID_TUT_MULTIPLAYER_MATCH_05", false, true);	//The last tutorial
				UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialHand, false);
			}
			break;
		case Steps.ShowTutorial_4:
			//Code for waiting for the player to hit the Continue Text
			if(Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				
				// The last message waits for a fresh tap before the greying and message block are
				// undone.
				if(touch.phase == TouchPhase.Began)
				{
					step = Steps.FinishTutorial;
				}
			}
			//Code for waiting for the player to hit the Continue Text
			else if(Input.GetMouseButton(0))
			{
				step = Steps.FinishTutorial;
			}
			break;
		case Steps.FinishTutorial:
			TopBar.instance.GreyTopBar(false);
			TutorialManager.Instance.AllowMessageButton(true);
			// Resets the hand scale, since every step shrank it to half size.
			TutorialManager.Instance.tutorialHand.transform.localScale = Vector3.one;
			TutorialManager.Instance.HideTutorialText();
			step = Steps.DONE;
			break;
		case Steps.DONE:
			// isDone stays false until one more Update after FinishTutorial, because DONE is
			// reached on a separate frame.
			isDone = true;
			break;
		}


	}

	//Loads all the references necessary for the ranking match
	public void LoadReferences()
	{
		//Load all UI objects
		mainMenuUI = MenuManager.Instance.GetMenu (MenusToDisplay.HomeMenu).GetComponent<Menu_HomeMenu>().GetMainMenuParent();
		// Every menu is fetched through GetMenu, so all of them must already exist even when not
		// shown. A missing one makes the chained call throw.
		multiplayerSelectUI = MenuManager.Instance.GetMenu (MenusToDisplay.MultiplayerSelect).GetComponent<Menu_MultiplayerSelect>().GetParentUI();
		challengeUI =MenuManager.Instance.GetMenu (MenusToDisplay.RandomOpponent).GetComponent<Menu_RandomOpponent>().GetParentUI();
		chooseBoostMenu = MenuManager.Instance.GetMenu (MenusToDisplay.BoostAvatarEditor).GetComponent<Menu_ChooseBoostInventory>();
		chooseBoostUI = chooseBoostMenu.GetParentUI();

		//Grab Player Locomotion from the avatar root
		playerLocomotion = PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.GetComponent<PlayerLocomotion>();

		//Load Ghost Data
		ghostData = Resources.Load("tutorialGhostData") as TextAsset;

		//Load Game Objects
		btnProfile = challengeUI.transform.Find("opponent_box/left_box/btn_profile").gameObject;
		btnAnotherOpp = challengeUI.transform.Find("opponent_box/right_box/btn_another_opp").gameObject;
		challengeButton = challengeUI.transform.Find("opponent_box/right_box/btn_challenge").gameObject;
		challengeButtonSize = UIUtils.GetWidgetAbsoluteDimensions (challengeButton);
		goToGameButton = chooseBoostMenu.GetGoToGameButton();
		goToGameButtonSize = UIUtils.GetWidgetAbsoluteDimensions(goToGameButton);
		//Load ghostdata

		loadedReplay = new ReplayManager();
		// The replay is parsed once here and reused when the match starts in the LoadGame step.
		loadedReplay.FromBytes(ghostData.bytes);

	}
	
}
