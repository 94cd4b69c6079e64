/*
 * On entry, a player at tutorial progress 1 with a TutorialManager present is sent to theme 0
 * level 0; at any other progress the loading screen is hidden. Leaving clears MainMenu.instance.
 */
using Ixnonex.Shared;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;

public class MainMenuStateMain : BaseState
{
	public MainMenuStateMain(int state) : base(state)
	{
		stateID = state;
	}

	public override void OnEnter()
	{
		if(TutorialManager.Instance != null)
		{
			if(Globals.Player.Data.tutorialProgress == 1) // prologue entered; tutorial not completed
			{
				Globals.currentThemeIndex = 0;
				Globals.currentLevel = 0;
				Globals.bootIntoLevel = true;
				SwitchLevel();
			}
		}
		if(Globals.Player.Data.tutorialProgress != 1)
		{
			Menu_LoadingScreen.Instance.ShowHideLoadingScreen(false);
		}
	}

	public override void OnUpdate(float dt)
	{
	}

	public override void OnExit()
	{
		MainMenu.instance = null;
	}
}
