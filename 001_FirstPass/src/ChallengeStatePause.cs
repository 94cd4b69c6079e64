/*
 * Pause state: on entry it stops audio, any existing timers and player locomotion and shows the
 * pause menu; on exit it resumes them only when the next state is ChallengeMain, otherwise it
 * clears the in-game UI instance.
 */
using Ixnonex.Shared;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;

public class ChallengeStatePause : BaseState
{
	public ChallengeStatePause(int state)
		: base(state)
	{
		stateID = state;
	}

	public override void OnEnter()
	{
		AudioController.PauseAll();
		Globals.PlayerTimer.Pause();
		if(Globals.OpponentTimer != null)
		{
			Globals.OpponentTimer.Pause();
		}
		if(Globals.CourseTimer != null)
		{
			Globals.CourseTimer.Pause();
		}
		PlayerLocomotion.Pause(true);
		MenuManager.Instance.ShowMenu(MenusToDisplay.PauseScreen, string.Empty);

	}

	public override void OnUpdate(float dt)
	{
	}

	public override void OnExit()
	{
		PlayerLocomotion.Pause(false);
		// ChangeNow calls OnExit before updating curState, so nextState already holds the
		// destination here.
		if(myStateManager.GetNextID() == (int)GameStates.ChallengeMain)
		{
			//Tutorial
			if(!TutorialManager.Instance.tutorialPause)
			{
				Globals.PlayerTimer.Resume();
				if(Globals.OpponentTimer != null)
				{
					Globals.OpponentTimer.Resume();
				}
				if(Globals.CourseTimer != null)
				{
					Globals.CourseTimer.Resume();
				}
			}

			AudioController.UnpauseAll();
		}
		else
		{
			InGameUI.instance = null;
		}
	}
}
