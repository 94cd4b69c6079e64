/*
 * Builds the main menu over many frames, one step per Update: show the loading screen, load the
 * menu scene, wait for it, construct one menu section per frame across twelve sections, then
 * request MainMenuMain. OnEnter resets both step counters and routes exceptions to MainMenuError.
 */
using Ixnonex.Shared;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;

public class MainMenuStateLoading : BaseState
{
	private State state;
	private MainMenu.MenuConstructState menuConstructState;

	public MainMenuStateLoading(int state)
		: base(state)
	{
		stateID = state;
	}

	public override void OnEnter()
	{
		state = State.ShowLoading;
		menuConstructState = MainMenu.MenuConstructState.Main;
		myStateManager.SetExceptionState(GameStates.MainMenuError);
	}

	public override void OnUpdate(float dt)
	{
		switch(state)
		{
		case State.ShowLoading:
			// When booting, the loading screen is not shown here.
			if(!Globals.bootStart)
			{
				Menu_LoadingScreen.Instance.ShowHideLoadingScreen(true);
			}
			state = State.SwitchScenes;
			break;
		case State.SwitchScenes:
			// If the loading screen exists and nothing is pending but it is inactive, this step
			// repeats next frame.
			if(Menu_LoadingScreen.Instance != null && !NetworkLoadingScreen.isPending())
			{
				if(Menu_LoadingScreen.Instance.gameObject.activeSelf)
				{
					if(Globals.bootStart)
					{
						if(Globals.standardLoadFlow)
							SwitchScene(MainMenuScene); // load from Boot if going straight from Launch Image to Mainmenu
					}
					state = State.AsynchEntry;
				}
			}
			else if(Globals.bootStart)
 			{
				if(Globals.standardLoadFlow)
					SwitchScene(MainMenuScene); // load from Boot if going straight from Launch Image to Mainmenu
				state = State.AsynchEntry;
			}
			break;
		case State.AsynchEntry:
			// Waits here until scene 1 has finished loading, unless a non-standard flow outside
			// the boot scene sends play straight to challenge loading.
			if((Application.loadedLevel == MainMenuScene) && !Application.isLoadingLevel)
			{
				state = State.CreateMainUI;
			}
			else if(Application.loadedLevelName != "NinjaWarrior_Boot" && !Globals.standardLoadFlow)
			{
				Set(GameStates.ChallengeLoading);
				Globals.canReceiveMobileMessage = false;
			}
			break;
		case State.CreateMainUI:
			// One section per Update, in the fixed order Main through Finish.
			switch(menuConstructState)
			{
			case MainMenu.MenuConstructState.Main:
				MainMenu.CreateMainUI();
				menuConstructState = MainMenu.MenuConstructState.Home;
				break;
			case MainMenu.MenuConstructState.Home:
				MainMenu.ConstructHome();
				menuConstructState = MainMenu.MenuConstructState.Inventory;
				break;
			case MainMenu.MenuConstructState.Inventory:
				MainMenu.ConstructInventory();
				menuConstructState = MainMenu.MenuConstructState.Multiplayer;
				break;
			case MainMenu.MenuConstructState.Multiplayer:
				MainMenu.ConstructMultiplayer();
				menuConstructState = MainMenu.MenuConstructState.ChanceLogin;
				break;
			case MainMenu.MenuConstructState.ChanceLogin:
				MainMenu.ConstructChanceLogin();
				menuConstructState = MainMenu.MenuConstructState.Popups;
				break;
			case MainMenu.MenuConstructState.Popups:
				MainMenu.ConstructPopups();
				menuConstructState = MainMenu.MenuConstructState.Dojo;
				break;
			case MainMenu.MenuConstructState.Dojo:
				MainMenu.ConstructDojo();
				menuConstructState = MainMenu.MenuConstructState.Shop;
				break;
			case MainMenu.MenuConstructState.Shop:
				MainMenu.ConstructShop();
				menuConstructState = MainMenu.MenuConstructState.PlayerStats;
				break;
			case MainMenu.MenuConstructState.PlayerStats:
				MainMenu.ConstructPlayerStats();
				menuConstructState = MainMenu.MenuConstructState.LeaderBoards;
				break;
			case MainMenu.MenuConstructState.LeaderBoards:
				MainMenu.ConstructLeaderboards();
				menuConstructState = MainMenu.MenuConstructState.Misc;
				break;
			case MainMenu.MenuConstructState.Misc:
				MainMenu.ConstructMisc();
				menuConstructState = MainMenu.MenuConstructState.Finish;
				break;
			case MainMenu.MenuConstructState.Finish:
				// Finish also restores both avatars' skin colours before moving to Done.
				MainMenu.ConstructFinish();
				PlayerAvatarManager.Instance.PlayerAvatar.RestoreSkinColor();
				PlayerAvatarManager.Instance.GhostAvatar.RestoreSkinColor();
				state = State.Done;
				break;
			}
			break;
		case State.Done:
			// Set only records the target, so the next Update switches away from this state.
			Set(GameStates.MainMenuMain);
			break;
		}
	}

	public override void OnExit()
	{
	}

	public override void OnDraw()
	{
	}

	/// <summary>
	/// Steps run in declared order, though SwitchScenes and AsynchEntry can repeat across frames.
	/// </summary>
	private enum State
	{
		ShowLoading,
		SwitchScenes,
		AsynchEntry,
		CreateMainUI,
		Done,
	}
}
