/*
 * Builds the main menu UI once as a singleton and registers each screen with MenuManager in
 * stages. CreateMainUI runs the private constructor one time. The constructor finds the avatar
 * stage and calls ConstructMainMenu, which loads the base prefab and caches its "Menus" child in
 * menuBase. Every later Construct method loads its prefabs with menuBase as parent, so none of
 * them can run before that. ConstructFinish shows the avatar, picks the first screen from
 * menuToReturnTo and the player's login and tutorial data, starts menu music and sets
 * loadFinished. All state is static, so other screens read avatarStage, uiCamera and the flag
 * directly.
 */
using UnityEngine;
using NinjaWarriorClassLib;

public class MainMenu {

	/// <summary>
	/// Looks up the scene object named AvatarStage before building, so ConstructFinish and every
	/// screen that reads MainMenu.avatarStage depend on that object being in the scene.
	/// </summary>
	private MainMenu ()
	{
		loadFinished = false;
		avatarStage = GameObject.Find("AvatarStage").GetComponent<AvatarStageController>();
		ConstructMainMenu ();
	}//end constructor

	
	/// <summary>
	/// Has one member per build step, in the same order as the Construct methods declared below,
	/// from ConstructMainMenu to ConstructFinish.
	/// </summary>
	public enum MenuConstructState
	{
		Main,
		Home,
		Inventory,
		Multiplayer,
		ChanceLogin,
		Popups,
		Dojo,
		Shop,
		PlayerStats,
		LeaderBoards,
		Misc,
		Finish
	}
	
	/// <summary>
	/// ConstructFinish opens this screen, but a HomeMenu value may be replaced there by the login
	/// bonus screen.
	/// </summary>
	public static   MenusToDisplay menuToReturnTo;
	public static Transform mainMenuBase = null;
	public static  AvatarStageController avatarStage = null;
	public static  Camera uiCamera = null;
	public static  AvatarHelper avatarHelper = null;
	
	/// <summary>
	/// Static, so it outlives a rebuild of the UI; it is instantiated only while this field is
	/// null.
	/// </summary>
	private static  GameObject networkLoadingScreen = null;
	
	private static Transform menuBase = null;
	/// <summary>
	/// False from the start of ConstructMainMenu until the last line of ConstructFinish; IsFinished
	/// reports it.
	/// </summary>
	public static bool loadFinished = false;
	
	public static MainMenu instance = null;
	
	
	/// <summary>
	/// Once instance is set, later calls do nothing, so the UI is built only on the first call.
	/// </summary>
	public static void CreateMainUI () 
    {		
		if (instance == null)
        {
			instance = new MainMenu();
		}
	}//end CreateMainUI
	
	
	private static void ConstructMainMenu ()
	{
		loadFinished = false;
		
		//create the base prefab
		mainMenuBase = UIUtils.LoadUIPrefab("UI/GameUI_BASE",null,Vector3.zero,Vector3.one,"GameUI_BASE").transform;
		//store for persistence
		Ixnonex.NinjaWarrior.Globals.ActiveUIBase = mainMenuBase;
		// Unlike the menus, the network loading screen is created without a parent and is kept
		// across rebuilds.
		if(networkLoadingScreen == null)
        {
			networkLoadingScreen = (GameObject)Object.Instantiate(Resources.Load ("UI/NW_UI_NETWORK_LOADING"));
			
		}//end if
		
		// Every Construct method parents its prefabs to this transform, so it must be found before
		// any of them run.
		menuBase = mainMenuBase.transform.FindChild("Menus").transform;
		//clear all menu history
		MenuManager.Instance.ClearMenuManager();
		
		// Cleared together with the menu history, so the new menus start with no fade flagged.
		Menu_Base.isScreenFading = false;
	}//end ConstructMainMenu
	
	
	public static void ConstructHome ()
	{
		// The camera is found by scene path under the base that ConstructMainMenu loaded with the
		// name GameUI_BASE.
		uiCamera = GameObject.Find("GameUI_BASE/UICamera").camera;
		
		GameObject homeMenuPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_HOME",menuBase,Vector3.zero,Vector3.one,"NW_UI_HOME");
		MenuManager.Instance.AddMenu(MenusToDisplay.HomeMenu,homeMenuPrefab.GetComponent<Menu_Base>());

		GameObject stageSelectPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_MAP",menuBase,Vector3.zero,Vector3.one,"NW_UI_MAP");
		MenuManager.Instance.AddMenu(MenusToDisplay.StageSelect,stageSelectPrefab.GetComponent<Menu_Base>());

        GameObject specialCompSelectPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_MAP_SPECIAL_COMP", menuBase, Vector3.zero, Vector3.one, "NW_UI_MAP_SPECIAL_COMP");
        MenuManager.Instance.AddMenu(MenusToDisplay.SpecialCompetition, specialCompSelectPrefab.GetComponent<Menu_Base>());

		// An existing loading screen is reused instead of loading a second one. It is moved under
		// menuBase, registered again and marked DontDestroyOnLoad on both its component and its
		// GameObject, so it survives scene loads.
		if(Menu_LoadingScreen.Instance == null)
        {
			GameObject loadScreenPrefab = UIUtils.LoadUIPrefab("UI/NW_LOADING_UI",menuBase,Vector3.zero,Vector3.one,"NW_LOADING_UI");
			MenuManager.Instance.AddMenu(MenusToDisplay.LoadScreen,loadScreenPrefab.GetComponent<Menu_Base>());
		}
		else
        {
			Menu_LoadingScreen.Instance.transform.parent = menuBase; 
			MenuManager.Instance.AddMenu(MenusToDisplay.LoadScreen,Menu_LoadingScreen.Instance);
			Object.DontDestroyOnLoad(Menu_LoadingScreen.Instance);
			Object.DontDestroyOnLoad(Menu_LoadingScreen.Instance.gameObject);
		}
				
		// The message wall is parented to the home menu instead of menuBase, offset by -5 on z, so
		// it sits inside the home menu's hierarchy.
		GameObject messageWallPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_MESSAGE_WALL",homeMenuPrefab.transform,new Vector3(0,0,-5),Vector3.one,"NW_UI_MESSAGE_WALL");
		MenuManager.Instance.AddMenu (MenusToDisplay.MessageMenu,messageWallPrefab.GetComponent<Menu_Base>());
		
	}//end ConstructHome

	
	/// <summary>
	/// One inventory prefab serves five menu keys. Each AddMenu registers a different component
	/// taken from the same GameObject, so the prefab must carry all five.
	/// </summary>
	public static void ConstructInventory ()
	{		
		GameObject menuInventoryPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_ITEM_INVENTORY",menuBase,Vector3.zero,Vector3.one,"NW_UI_ITEM_INVENTORY");
		MenuManager.Instance.AddMenu(MenusToDisplay.Inventory,menuInventoryPrefab.GetComponent<Menu_PlayerInventory>());
		MenuManager.Instance.AddMenu(MenusToDisplay.PartsBoostShop,menuInventoryPrefab.GetComponent<Menu_ShopInventory>());
		MenuManager.Instance.AddMenu(MenusToDisplay.BoostAvatarEditor,menuInventoryPrefab.GetComponent<Menu_ChooseBoostInventory>());
		MenuManager.Instance.AddMenu(MenusToDisplay.EvolveMenu,menuInventoryPrefab.GetComponent<Menu_Evolve>());
		MenuManager.Instance.AddMenu(MenusToDisplay.EnhanceMenu,menuInventoryPrefab.GetComponent<Menu_Enhance>());
		
		GameObject menuCraftingPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_CRAFTING",menuBase,Vector3.zero,Vector3.one,"NW_UI_CRAFTING");
		MenuManager.Instance.AddMenu(MenusToDisplay.CraftingMenu,menuCraftingPrefab.GetComponent<Menu_Base>());
		
		GameObject menuTempInventoryPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_TEMP_INBOX",menuBase,Vector3.zero,Vector3.one,"NW_UI_TEMP_INBOX");
		MenuManager.Instance.AddMenu(MenusToDisplay.TempInventory,menuTempInventoryPrefab.GetComponent<Menu_Base>());
		
	}//end ConstructInventory

	
	public static void ConstructMultiplayer ()
	{
		GameObject multiplayerPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_MULTIPLAYER",menuBase,Vector3.zero,Vector3.one,"NW_UI_MULTIPLAYER");
		MenuManager.Instance.AddMenu(MenusToDisplay.MultiplayerSelect,multiplayerPrefab.GetComponent<Menu_Base>());

		GameObject randomOpponentPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_RANDOM_OPPONENT",menuBase,Vector3.zero,Vector3.one,"NW_UI_RANDOM_OPPONENT");
		MenuManager.Instance.AddMenu(MenusToDisplay.RandomOpponent,randomOpponentPrefab.GetComponent<Menu_Base>());

	}//end ConstructMultiplayer

	
	public static void ConstructChanceLogin () 
	{
		GameObject chanceSelectionMenuPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_CHANCE",menuBase,Vector3.zero,Vector3.one,"NW_UI_CHANCE");
		MenuManager.Instance.AddMenu(MenusToDisplay.ChanceSelection,chanceSelectionMenuPrefab.GetComponent<Menu_Base>());

		GameObject chanceMenuPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_CHANCE_DAILY",menuBase,Vector3.zero,Vector3.one,"NW_UI_CHANCE_DAILY");
		MenuManager.Instance.AddMenu(MenusToDisplay.Chance,chanceMenuPrefab.GetComponent<Menu_Base>());
		
		GameObject chanceReminderPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_CHANCE_REMINDER",menuBase,Vector3.zero,Vector3.one,"NW_UI_CHANCE_REMINDER");
		MenuManager.Instance.AddMenu(MenusToDisplay.ChanceReminder,chanceReminderPrefab.GetComponent<Menu_Base>());

		GameObject loginbonusPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_LOGIN_BONUS",menuBase,Vector3.zero,Vector3.one,"NW_UI_LOGIN_BONUS");
		MenuManager.Instance.AddMenu(MenusToDisplay.LoginBonus,loginbonusPrefab.GetComponent<Menu_Base>());

	}//end ConstructChanceLogin


	public static void ConstructPopups ()
	{
		
		GameObject rewardPopupPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_REWARD_POPUP",menuBase,Vector3.zero,Vector3.one,"NW_UI_REWARD_POPUP");
		MenuManager.Instance.AddMenu(MenusToDisplay.RewardPopup,rewardPopupPrefab.GetComponent<Menu_Base>());

		GameObject levelUpPopupPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_LEVEL_UP_POPUP",menuBase,Vector3.zero,Vector3.one,"NW_UI_LEVEL_UP_POPUP");
		MenuManager.Instance.AddMenu(MenusToDisplay.LevelUpPopup,levelUpPopupPrefab.GetComponent<Menu_Base>());
		
	}//end ConstructPopups


	public static void ConstructDojo ()
	{
		GameObject dojoPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_FRIENDS_DOJO_RANKING_2",menuBase,Vector3.zero,Vector3.one,"NW_UI_FRIENDS_DOJO_RANKING_2");
		MenuManager.Instance.AddMenu(MenusToDisplay.FriendDojoLeaderboard,dojoPrefab.GetComponent<Menu_Base>());

		GameObject dojoProfilePrefab = UIUtils.LoadUIPrefab("UI/NW_UI_DOJO_PROFILE",menuBase,Vector3.zero,Vector3.one,"NW_UI_DOJO_PROFILE");
		MenuManager.Instance.AddMenu(MenusToDisplay.DojoProfile,dojoProfilePrefab.GetComponent<Menu_Base>());

        GameObject friendsPrefab = UIUtils.LoadUIPrefab("UI/NW_ANOTHER_FRIEND", menuBase, Vector3.zero, Vector3.one, "NW_UI_FRIENDS");
        MenuManager.Instance.AddMenu(MenusToDisplay.Friends, friendsPrefab.GetComponent<Menu_Base>());
	}//end ConstructDojo


	public static void ConstructShop ()
	{
		
		GameObject shopCatSelectionPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_SHOP",menuBase,Vector3.zero,Vector3.one,"NW_UI_SHOP");
		MenuManager.Instance.AddMenu(MenusToDisplay.ShopCatSelection,shopCatSelectionPrefab.GetComponent<Menu_Base>());
		
		GameObject moneyShopPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_SHOP_SHIELD_SLOTS_GEMS",menuBase,Vector3.zero,Vector3.one,"NW_UI_SHOP_SHIELD_SLOTS_GEMS");
		MenuManager.Instance.AddMenu(MenusToDisplay.MoneyShop,moneyShopPrefab.GetComponent<Menu_Base>());
		
	}//end ConstructShop
	
	
	public static void ConstructPlayerStats ()
	{
		
		GameObject playerProfilePrefab = UIUtils.LoadUIPrefab("UI/NW_UI_PROFILE",menuBase,Vector3.zero,Vector3.one,"NW_UI_PROFILE");
		MenuManager.Instance.AddMenu(MenusToDisplay.PlayerProfile,playerProfilePrefab.GetComponent<Menu_Base>());
		
		GameObject achievementsPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_ACHIEVEMENT",menuBase,Vector3.zero,Vector3.one,"NW_UI_ACHIEVEMENT");
		MenuManager.Instance.AddMenu(MenusToDisplay.AchievemenetMenu,achievementsPrefab.GetComponent<Menu_Base>());

		GameObject rankingResultPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_INGAME_RANKING_RESULT",menuBase,Vector3.zero,Vector3.one,"NW_UI_INGAME_RANKING_RESULT");
		MenuManager.Instance.AddMenu(MenusToDisplay.RankingResults,rankingResultPrefab.GetComponent<Menu_Base>());
		
	}//end ConstructPlayerStats
	
	
	public static void ConstructLeaderboards ()
	{
		
		GameObject leaderBoardSelectMenuPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_LEADERBOARD_2",menuBase,Vector3.zero,Vector3.one,"NW_UI_LEADERBOARDS");
		MenuManager.Instance.AddMenu(MenusToDisplay.LeaderboardSelect,leaderBoardSelectMenuPrefab.GetComponent<Menu_Base>());
		
	}//end ConstructLeaderboards


	public static void ConstructMisc ()
	{
		
		GameObject settingPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_SETTING",menuBase,Vector3.zero,Vector3.one,"NW_UI_SETTING");
		MenuManager.Instance.AddMenu(MenusToDisplay.Setting,settingPrefab.GetComponent<Menu_Base>());

		GameObject recordPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_PLAYER_RECORD",menuBase,Vector3.zero,Vector3.one,"NW_UI_PLAYER_RECORD");
		MenuManager.Instance.AddMenu(MenusToDisplay.Records,recordPrefab.GetComponent<Menu_Base>());
		
		GameObject collectionPrefab = UIUtils.LoadUIPrefab("UI/NW_UI_COLLECTION",menuBase,Vector3.zero,Vector3.one,"NW_UI_PLAYER_COLLECTION");
		MenuManager.Instance.AddMenu(MenusToDisplay.ItemCollection,collectionPrefab.GetComponent<Menu_Base>());
		
        GameObject EventMenuPrefab = UIUtils.LoadUIPrefab("UI/NW_EVENT_MENU", menuBase, Vector3.zero, Vector3.one, "NW_UI_EVENT_MENU");
        MenuManager.Instance.AddMenu(MenusToDisplay.EventMenu, EventMenuPrefab.GetComponent<Menu_Base>());

        // Each call creates a new TIMEASSISTANT object with its own TimeAssistant component;
        // nothing here checks for an earlier one.
        GameObject timeAssistant = new GameObject("TIMEASSISTANT");
        timeAssistant.AddComponent<TimeAssistant>();
    }
	
	
	/// <summary>
	/// Runs last because it needs avatarStage from the constructor and every menu it may show
	/// already registered.
	/// </summary>
	public static void ConstructFinish ()
	{

		avatarStage.SetModel();
		avatarStage.ShowStage(true);
		
		IxnonexDebug.Log("menu : "+menuToReturnTo);
		
		// The login bonus path needs all four conditions: the target is HomeMenu, a player is
		// loaded, the last bonus UTC date is before today, and tutorialProgress is at least 4.
		// Otherwise the requested menu opens with "back". Example: bonus last claimed yesterday,
		// progress 5, returning home → login bonus.
		if(menuToReturnTo == MenusToDisplay.HomeMenu && Ixnonex.NinjaWarrior.Globals.Player != null
			&& Ixnonex.NinjaWarrior.Globals.Player.Data.dateLastLoginBonus.Date < System.DateTime.UtcNow.Date
			&& Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress >= 4)
        {			
			// With no TutorialManager, the bonus is shown for any progress of 4 or more.
			if(TutorialManager.Instance != null)
			{
				// Progress 5, 9, or 10 and above always gets the bonus. Progress 4, 6, 7 and 8 get
				// it only when the matching canEnterTutorial flag is false; for example, progress
				// 6 with canEnterTutorial_6 true opens HomeMenu instead.
				if((Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress == 6 && TutorialManager.Instance.canEnterTutorial_6 == false)
				|| (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress == 7 && TutorialManager.Instance.canEnterTutorial_7 == false)
				|| (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress == 8 && TutorialManager.Instance.canEnterTutorial_8 == false)
				|| (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress == 4 && TutorialManager.Instance.canEnterTutorial_4 == false)
				|| (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress == 9)
				|| (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress == 5)
				|| (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress >= 10)
				)
				{
					MenuManager.Instance.ShowMenu(MenusToDisplay.LoginBonus,string.Empty );
				}
				else
				{
					MenuManager.Instance.ShowMenu(MenusToDisplay.HomeMenu,string.Empty );
				}
			}
			else
			{
				MenuManager.Instance.ShowMenu(MenusToDisplay.LoginBonus,string.Empty );
			}
		}
		else
        {
			// A target other than home gets HomeMenu pushed into the history first, so going back
			// from it leads home.
			if(menuToReturnTo != MenusToDisplay.HomeMenu)
            {
				MenuManager.Instance.AddToMenuHistory(MenusToDisplay.HomeMenu);
			}
			MenuManager.Instance.ShowMenu(menuToReturnTo, "back");
		}
		
		if(!AudioController.IsPlaying("Menu"))
        {
			AudioController.PlayMusic("Menu");
		}

		// Found by scene name only after the first screen is shown, so on the first build
		// avatarHelper stays null until loadFinished is about to turn true.
		avatarHelper = GameObject.Find("Avatar Streaming Loader").GetComponent<AvatarHelper>();

		loadFinished = true;
		
	}//end ConstructFinish

	/// <summary>
	/// These instance methods return static values, so every caller sees the same base and flag.
	/// </summary>
	public Transform GetMainMenu()
    {
		return mainMenuBase;
	}
	
	public bool IsFinished()
    {
		return loadFinished;
	}
	
}//end MainMenu
