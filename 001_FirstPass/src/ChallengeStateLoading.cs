/*
 * Brings a challenge level up before the intro, as a state machine that OnUpdate advances. It
 * shows the loading screen, starts the level switch once no network load is pending, and waits
 * until the new scene has finished loading. On Midoriyama levels it then keeps one random spawn
 * point. It waits for the player avatar to be spawned and parented, builds the in-game UI, trims
 * Midoriyama loot boxes and moves to ChallengeIntro. OnExit arms tutorial hooks for certain
 * tutorial steps.
 */
using UnityEngine;
using Ixnonex.Shared;
using Ixnonex.NinjaWarrior;
using System;
using System.Collections.Generic;

public class ChallengeStateLoading : BaseState
{
	private enum State
	{
		ShowLoading,
		SwitchScenes,
		AsynchEntry,
        MidoriyamaChoosePlayerSpawn,
		Loading,
		Loaded,
        MidoriyamaLootCheck
	}
	
	private State state;

    PlayerLocomotion playerLocomotion;
	
	public ChallengeStateLoading(int state) : base(state)
	{
		stateID = state;
	}
	
	public override void OnEnter()
	{
        // On boot, the first update shows the loading screen; otherwise this goes straight to the
        // scene switch.
        if(Globals.bootStart)
            state = State.ShowLoading;
        else
            state = State.SwitchScenes;

        // The loading UI is built here when booting straight into a level or when not booting at
        // all. Clearing bootIntoLevel stops a later boot entry from building it again.
        if (Globals.bootIntoLevel || !Globals.bootStart)
        {
            GameObject prefab = (GameObject)Resources.Load("UI/NW_LOADING_UI");

            Menu_LoadingScreen.Instance = ((GameObject)GameObject.Instantiate(prefab)).GetComponent<Menu_LoadingScreen>();
            MenuManager.Instance.AddMenu(MenusToDisplay.LoadScreen, prefab.GetComponent<Menu_Base>());

            Menu_LoadingScreen.Instance.ShowHideLoadingScreen(true);

            Globals.bootIntoLevel = false;
        }

		myStateManager.SetExceptionState(GameStates.ChallengeError);

		IxnonexDebug.Log("Now entering Challenge State Loading");
	}

	public override void OnUpdate(float dt)
	{
		switch( state )
		{
			case State.ShowLoading:
				
				Menu_LoadingScreen.Instance.ShowHideLoadingScreen(true);
				state = State.SwitchScenes;
				
				break;
			case State.SwitchScenes:
                if (Menu_LoadingScreen.Instance != null)
                {
					// When a loading screen exists, the switch waits until it is active and no
					// network load is pending; without one, only the network check applies.
					// SwitchLevel runs only under the standard load flow, but the step advances
					// either way.
					if( Menu_LoadingScreen.Instance.gameObject.activeSelf && !NetworkLoadingScreen.isPending() )
                    {
                        if (Globals.standardLoadFlow)
                        {
                            SwitchLevel();
                        }
						state = State.AsynchEntry;
					}
				}
                else if( !NetworkLoadingScreen.isPending() )
                {
                    if (Globals.standardLoadFlow)
                    {
                        SwitchLevel();
                    }

					state = State.AsynchEntry;
				}


				break;
			
			case State.AsynchEntry:
				// Waits until the scene at index 1 is no longer the loaded one and no level load
				// is in progress.
				if( Application.loadedLevel != 1 && !Application.isLoadingLevel ){
					if(Globals.GetCurrentLevel().midoriyama){
						state = State.MidoriyamaChoosePlayerSpawn;
					}else{	
						PlayerSpawner.start = true;
						state = State.Loading;
					}
				}
				break;
			case State.MidoriyamaChoosePlayerSpawn:
				GameObject spawns = GameObject.Find("Spawn");
				// can be null if LevelCopySource
				if(spawns != null){
					// Keeps one random child of Spawn and destroys the rest; rand.Next(n) yields 0
					// to n-1, so with four children and spawnIndex 2, children 0, 1 and 3 go.
					System.Random rand = new System.Random();
					int spawnIndex = (int)rand.Next(spawns.transform.childCount);
					List<GameObject> spawnsToDelete = new List<GameObject>();
					for(int i = 0 ; i < spawns.transform.childCount ; i++){
						if(i != spawnIndex)
							spawnsToDelete.Add(spawns.transform.GetChild(i).gameObject);
					}
					while(spawnsToDelete.Count > 0){
						GameObject go = spawnsToDelete[0];
						spawnsToDelete.Remove(go);
						GameObject.Destroy(go);
					}
				}
				PlayerSpawner.start = true;
				state = State.Loading;
				break;
			case State.Loading :
				// Waits until the avatar exists and has a parent, because that parent carries
				// PlayerLocomotion.
				if( PlayerAvatarManager.Instance.PlayerAvatar != null
                    && PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.parent != null )
                {
					PlayerAvatarManager.Instance.PlayerAvatar.RestoreSkinColor();
					PlayerAvatarManager.Instance.GhostAvatar.RestoreSkinColor();
                    InGameUI.CreateInGameUI();
                    playerLocomotion = PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.parent.GetComponent<PlayerLocomotion>();
                    // Midoriyama levels skip the animation check and go to the loot step; other
                    // levels stay in Loading until animsDoneLoading is set.
                    if(Globals.GetCurrentLevel().midoriyama){
						state = State.MidoriyamaLootCheck;
					}else if ( playerLocomotion != null )
                    {
                        if (playerLocomotion.animsDoneLoading)
                        {
                            state = State.Loaded;
                            myStateManager.Set(GameStates.ChallengeIntro);
                        }
                    }
                    else
                    {
                        playerLocomotion = PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.parent.GetComponent<PlayerLocomotion>();
                    }
				}
				break;
			case State.MidoriyamaLootCheck:
				GameObject lootGO = GameObject.Find("Loot");
				//coins
				Transform coins = lootGO.transform.FindChild("Coins");
				// Coins are only checked, and logged as hex IDs when already found; none are
				// removed.
				for(int i=0 ; i < coins.childCount ; i++){
					if(LootManager.Instance.CurrLevelLootFoundData.coinPosIDsFound.Contains(LootManager.Instance.GenerateLootID(coins.GetChild(i).position))) {
						IxnonexDebug.Log("Coin " + LootManager.Instance.GenerateLootID(coins.GetChild(i).position).ToString("X") + " found!");
					}
				}
				//item boxes

				Transform boxes = lootGO.transform.FindChild("Boxes");
				List<GameObject> boxesItemsToDelete = new List<GameObject>();
				for(int i=0 ; i < boxes.childCount ; i++){
					if(LootManager.Instance.CurrLevelLootFoundData.itemPosIDsFound.Contains(LootManager.Instance.GenerateLootID(boxes.GetChild(i).position))) {
						IxnonexDebug.Log("Loot box " + LootManager.Instance.GenerateLootID(boxes.GetChild(i).position).ToString("X") + " found!");
					}
					boxesItemsToDelete.Add(boxes.GetChild(i).gameObject);
				}
				System.Random rand2 = new System.Random();
				// Destroys boxes at random until totalLootBoxes remain; with 6 boxes and 4
				// allowed, two go. Destroy is deferred, so childCount stays fixed during the loop,
				// and removing each pick from the list stops a box from being picked twice. If
				// totalLootBoxes is at least the box count, nothing is destroyed.
				for(int i=0; i < boxes.childCount - Globals.GetCurrentLevel().totalLootBoxes ; i++){
					GameObject lootbox = boxesItemsToDelete[rand2.Next(boxesItemsToDelete.Count)];
					boxesItemsToDelete.Remove(lootbox);
					GameObject.Destroy(lootbox);
				}
				state = State.Loaded;
				myStateManager.Set(GameStates.ChallengeIntro);
				break;
		}
	}
	
	public override void OnExit()
	{
		// Tutorial step 4 marks a multiplayer match as in progress; step 5 on level 3 of theme 0
		// sets up the ForestFour references.
		if(Globals.Player.Data != null){
			if(Globals.Player.Data.tutorialProgress == 4 && TutorialManager.Instance.MultiplayerMatch() != null){
				TutorialManager.Instance.MultiplayerMatch().isInMatch = true;
			}else if(Globals.Player.Data.tutorialProgress == 5 && Globals.currentLevel == 3 && Globals.currentThemeIndex == 0 && TutorialManager.Instance.ForestFour() != null){
				TutorialManager.Instance.ForestFour().SetupReferences();
			}
		}
	}
}
