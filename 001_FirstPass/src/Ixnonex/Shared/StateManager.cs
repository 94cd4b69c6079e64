/*
 * StateManager runs one game state at a time from a lazily built singleton list. Set only records
 * the wanted state; the next Update exits the old state, enters the new one, calls OnUpdate and
 * adds the frame time, and any exception is logged and redirected to the exception state when one
 * is set. BaseState supplies the hooks each state overrides, plus helpers that keep avatars alive
 * and load scenes.
 */
using System;
using System.Collections.Generic;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;

namespace Ixnonex.Shared
{
	// Handy functions to manage a list of game states and keep track of current state
	public class StateManager
	{
		private const int TeleportingLayer = 10;

		/// <summary>
		/// A negative value means no exception state, so errors in Update are only logged.
		/// </summary>
		protected int exceptionState = -1;

		protected int curState;
		protected int nextState;
		private float timeInUpdate;
		private bool firstTime = true;

		public List<BaseState> stateList = new List<BaseState>();  // List of the states

		public StateManager() { }
		static StateManager instance = null;
		public static StateManager Instance
		{
			get
			{
				// instance is assigned before the Adds, so Instance inside them returns this
				// object; BootLoading, added first, becomes the starting state.
				if(instance == null)
				{
					instance = new StateManager();
					Instance.Add(new BootStateLoading((int)GameStates.BootLoading));
					Instance.Add(new BootStateMain((int)GameStates.BootMain));
					Instance.Add(new BootStateError((int)GameStates.BootError));
					Instance.Add(new MainMenuStateLoading((int)GameStates.MainMenuLoading));
					Instance.Add(new MainMenuStateMain((int)GameStates.MainMenuMain));
					Instance.Add(new MainMenuStateError((int)GameStates.MainMenuError));
					Instance.Add(new ChallengeStateLoading((int)GameStates.ChallengeLoading));
					Instance.Add(new ChallengeStateMain((int)GameStates.ChallengeMain));
					Instance.Add(new ChallengeStatePause((int)GameStates.ChallengePause));
					Instance.Add(new ChallengeStateError((int)GameStates.ChallengeError));
					Instance.Add(new ChallengeStateIntro((int)GameStates.ChallengeIntro));
					Instance.Add(new ChallengeStateOutro((int)GameStates.ChallengeOutro));
				}
				return instance;
			}
		}


		public float TimeInUpdate()
		{
			return timeInUpdate;
		}
		/// <summary>
		/// Only records the target; if called twice before Update, the last value wins.
		/// </summary>
		public void Set(int value)
		{
			nextState = value;
		}
		public void Set(GameStates state)
		{
			Set((int)state);
		}
		public void SetExceptionState(int value)
		{
			exceptionState = value;
		}
		public void SetExceptionState(GameStates state)
		{
			SetExceptionState((int)state);
		}
		/// <summary>
		/// curState changes after OnExit and before OnEnter, so the exiting state sees the
		/// destination in GetNextID and the entering state sees itself in GetCurrentID.
		/// </summary>
		private void ChangeNow()
		{
			BaseState curstate = this.FindState(curState);
			curstate.OnExit();
			curState = nextState;
			BaseState nextstate = this.FindState(curState);
			nextstate.OnEnter();
			timeInUpdate = 0;
		}
		public BaseState GetCurrent()
		{
			return FindState(curState);
		}
		public void Update(float dt)
		{
			try
			{
				// The first Update only enters the starting state, since Add made curState and
				// nextState equal.
				if(firstTime)
				{
					firstTime = false;
					BaseState firstState = this.FindState(curState);
					firstState.OnEnter();
					timeInUpdate = 0;
				}
				// At most one switch per Update; a Set made inside OnEnter is applied on the
				// following frame.
				if(nextState != curState)
				{
					ChangeNow();
				}
				BaseState state = this.FindState(curState);
				state.OnUpdate(dt);

				timeInUpdate+=dt;
			}
			catch(Exception err)
			{
				IxnonexDebug.LogError(err.ToString());
				// If the failing state is itself the exception state, Set leaves the ids equal and
				// that state keeps running each frame.
				if(exceptionState >= 0)
				{
					this.Set(exceptionState);
				}
			}
		}
		public void Draw()
		{
			BaseState state = this.FindState(curState);
			state.OnDraw();
		}
		/// <summary>
		/// Linear search returning the first state with a matching id, or null when none is found.
		/// </summary>
		public BaseState FindState(int findState)
		{
			foreach(BaseState state in stateList)
			{
				if(findState == state.stateID) return state;
			}
			return null;
		}
		public void Add(BaseState value)
		{
			if(stateList.Count == 0)
			{
				// The first added state becomes both current and next, so no switch is pending at
				// start; the back-reference below is set before PostAdd runs.
				curState = nextState = value.stateID;
			}
			this.stateList.Add(value);
			value.myStateManager = this;
			value.PostAdd();
		}
		public int GetCurrentID()
		{
			return curState;
		}
		public int GetNextID()
		{
			return nextState;
		}
		public string GetCurrentsName()
		{
			return FindState(curState).GetType().ToString();
		}
		public GameStates GetCurrentState()
		{
			return (GameStates)curState;
		}

		/// <summary>
		/// Example: theme 2 level 0 becomes theme 1 at its last level; at theme 0 the level stays
		/// 0.
		/// </summary>
		public void SetToPreviousLevel()
		{
			Globals.currentLevel--;
			if(Globals.currentLevel < 0 && Globals.currentThemeIndex > 0)
			{
				// The theme index is decremented first, so the level count is the previous theme's.
				Globals.currentThemeIndex--;
				Globals.currentLevel = Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels.Count-1;
			}
			else if(Globals.currentLevel < 0 && Globals.currentThemeIndex == 0)
			{
				Globals.currentLevel = 0;
				Globals.currentThemeIndex = 0;
			}
		}
		public void SetToNextLevel()
		{
			Globals.currentLevel++;
			// Example: with 3 levels, level 2 moves to the next theme at level 0; past the last
			// theme the index is held at the last one with level 0.
			if(Globals.currentLevel >= Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels.Count)
			{
				Globals.currentLevel = 0;
				Globals.currentThemeIndex++;
				if(Globals.currentThemeIndex == Globals.GetCurrentThemeRefs().Count)
				{
					Globals.currentThemeIndex = Globals.GetCurrentThemeRefs().Count-1;
				}
			}
		}

		/// <summary>
		/// Each avatar is unparented, kept across scene loads and moved to TeleportingLayer before
		/// a scene change.
		/// </summary>
		public void DetachAvatars()
		{
			UnityEngine.GameObject playerAvatar = (UnityEngine.GameObject)PlayerAvatarManager.Instance.PlayerAvatar;
			UnityEngine.GameObject ghostAvatar = (UnityEngine.GameObject)PlayerAvatarManager.Instance.GhostAvatar;

			if(playerAvatar != null)
			{
				playerAvatar.transform.parent = null; // detach from previous parent
				UnityEngine.Object.DontDestroyOnLoad(playerAvatar);
				playerAvatar.transform.localRotation = UnityEngine.Quaternion.identity; // reset parent resets its rotation
				UIUtils.AssignLayerRecursively(playerAvatar.transform, TeleportingLayer);
			}

			if(ghostAvatar != null)
			{
				ghostAvatar.transform.parent = null; // detach from previous parent
				UnityEngine.Object.DontDestroyOnLoad(ghostAvatar);
				ghostAvatar.transform.localRotation = UnityEngine.Quaternion.identity; // reset parent resets its rotation
				UIUtils.AssignLayerRecursively(ghostAvatar.transform, TeleportingLayer);
			}
		}
	}

	/// <summary>
	/// myStateManager stays null until StateManager.Add runs, so Set and SwitchScene need the state
	/// added first.
	/// </summary>
	public class BaseState
	{
		protected const int BootScene = 0;
		protected const int MainMenuScene = 1;

		public int stateID;
		public StateManager myStateManager;

		public BaseState(int thisStateID)
		{
			stateID = thisStateID;
		}

		public virtual void OnEnter()
		{
		}
		public virtual void OnUpdate(float dt)
		{
		}
		public virtual void OnExit()
		{
		}

		public virtual void OnDraw()
		{
		}
		public StateManager GetManager()
		{
			return myStateManager;
		}
		public virtual void PostAdd()
		{
		}
		
		public void Set(GameStates state)
		{
			myStateManager.Set((int)state);
		}
		/// <summary>
		/// Boot and menu scenes load asynchronously by index; any other index unloads the last
		/// played level by name and loads the current one through SceneManager.
		/// </summary>
		protected void SwitchScene(int sceneToLoad) // for direct loading
		{
			myStateManager.DetachAvatars();
			if(UnityEngine.Application.loadedLevel == sceneToLoad)
			{
				if((sceneToLoad == MainMenuScene) || (sceneToLoad == BootScene))
				{
					FlurryBinding.logEvent(Globals.Player.Data._id + "_Restarted_Level_" + sceneToLoad, false);
				}
			}
			if((sceneToLoad == MainMenuScene) || (sceneToLoad == BootScene))
			{
				UnityEngine.Application.LoadLevelAsync(sceneToLoad);
			}
			else
			{
				// Equivalent to: tutorial progress is not 1, or the requested scene is not already
				// loaded.
				if((Globals.Player.Data.tutorialProgress == 1 && sceneToLoad != UnityEngine.Application.loadedLevel) || (Globals.Player.Data.tutorialProgress != 1))
				{
					string previousSceneToUnload = Globals.GetPreviousThemeRefs()[Globals.lastThemeIndex].levels[Globals.lastLevel].name;
					SceneManager.Instance.UnloadLevel(previousSceneToUnload);
					
					string sceneName = Globals.GetCurrentLevel().name;
					IxnonexDebug.Log("Loading: "+sceneName);		
					SceneManager.Instance.LoadLevel(sceneName);

					// Recorded after loading so the next switch unloads this level.
					Globals.lastThemeIndex = Globals.currentThemeIndex;
					Globals.lastLevel = Globals.currentLevel;
					Globals.lastMode = Globals.mode;

					if(Globals.mode == Mode.Multiplayer)
					{
						Partytrack.sendEvent("multiplayer");
					}
				}
			}
		}
		protected void SwitchLevel()
		{
			SwitchLevel(Globals.currentThemeIndex, Globals.currentLevel);
		}
		protected void SwitchLevel(int themeIndex, int level)
		{
			// Example: theme 1 level 3 gives 15; the index only picks the branch and the
			// loaded-level check, while loading uses the current level's name.
			SwitchScene(2 + (10 * themeIndex) + level);
		}
	}
}
