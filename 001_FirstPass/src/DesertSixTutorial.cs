/*
 * Drives the balance-log lesson as a state machine that TutorialManager builds and calls each
 * frame. The constructor gathers the player's locomotion, character controller, touch input and
 * balance-log state. It also attaches a looping position tween to the shared tutorial hand. Update
 * waits in NormalPlay until the player enters a tutorial trigger, then pauses play and animates a
 * swipe hint. A right swipe resumes play, and progress is saved once the game reaches the
 * challenge outro. When the save reports done, the arrow is restored and isDone is set for
 * TutorialManager to read.
 */
using UnityEngine;
using Ixnonex;
using NinjaWarriorClassLib.Achievements;

using Globals = Ixnonex.NinjaWarrior.Globals;
using Ixnonex.NinjaWarrior;


public class DesertSixTutorial
{
	/// <summary>
	/// The declaration order matters: NormalPlay casts areaCount to a step, so areaCount 0 selects
	/// BalanceText and 2 selects DONE.
	/// </summary>
	private enum Steps
	{
		BalanceText,
		BalanceSwipe,
		DONE,
		NormalPlay,
		Unpause,
		GetOutOfTrigger
	}
	Steps step;
	LocomotionBalanceLog balanceLog;
	PlayerLocomotion playerLocomotion;
	CharacterController playerController;
	public TweenPosition tweenHand { get; private set; } 
	UnityEngine.Camera playerCamera;
	UnityEngine.Camera UICamera;
	TouchInput touchInput;
	
	/// <summary>
	/// Starts at 0 and grows by 2 after the swipe; any value of 2 or more keeps GetOutOfTrigger
	/// from returning to NormalPlay.
	/// </summary>
	public int areaCount = 0;
	public bool isDone = false;
	
	private Vector3 arrowDimensions;
	private Vector3 fingerDimensions;
	
	private bool tutorialPause = false;

	public DesertSixTutorial()
	{
		playerLocomotion = ((PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.parent).GetComponent<PlayerLocomotion>());
		playerController = playerLocomotion.GetCharacterController();
		playerCamera = GameObject.Find("Camera").camera;
		UICamera = GameObject.Find("UICamera").camera;
        
        if(playerLocomotion != null)
        {
            touchInput = playerLocomotion.gameObject.GetComponent<TouchInput>();
        }
        
		balanceLog = ((LocomotionBalanceLog)playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.BalanceLog));

        // Adds a new TweenPosition component to the shared hand each time this class is
        // constructed; it stays disabled until the hint is shown.
        tweenHand = TutorialManager.Instance.tutorialHand.AddComponent<TweenPosition>();
		tweenHand.enabled = false;
		tweenHand.style = UITweener.Style.Loop;
		tweenHand.duration = 1f;
		tweenHand.delay = 1.5f;

		step = Steps.NormalPlay;
	}
	
	public void Update()
	{
		// Without touch input no step advances, though the hide and re-show checks after the
		// switch still run.
		if (touchInput != null)
		{
			switch (step) 
			{
				case Steps.BalanceText:
				if(balanceLog.canEnterTutorial)
				{
					tutorialPause = true;
					TutorialManager.Instance.Pause(true);
					TutorialManager.Instance.ShowTutorialText("ID_TUT_LOG_BALANCE_01", false, false, false);
	                TutorialManager.Instance.PositionArrow(playerLocomotion.transform.position + new Vector3(playerController.bounds.max.x,playerController.height * 1.5f, 0.0f), UICamera, playerCamera);
	                TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63.0f , 343.0f , 1.0f);
					fingerDimensions = UIUtils.GetWidgetAbsoluteDimensions(TutorialManager.Instance.tutorialHand)/2f;
	                arrowDimensions = new Vector3(UIUtils.GetWidgetAbsoluteDimensions(TutorialManager.Instance.tutorialArrow).x/2f, UIUtils.GetWidgetAbsoluteDimensions(TutorialManager.Instance.tutorialArrow).y/2f, 5);
	                UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);
	                TutorialManager.Instance.tutorialHand.transform.position = TutorialManager.Instance.tutorialArrow.transform.position - arrowDimensions + new Vector3(fingerDimensions.x,0f, 0.0f);
	                // With arrow half-size (ax, ay, 5) and finger half-width fx, the tween runs
	                // from the arrow position plus (fx - ax, -ay, -5) to plus (ax + fx, -ay, -5).
	                // This slides the hand 2·ax to the right along the arrow's bottom edge.
	                tweenHand.from = TutorialManager.Instance.tutorialArrow.transform.position - arrowDimensions + new Vector3(fingerDimensions.x, 0f, 0.0f);
	                tweenHand.to = TutorialManager.Instance.tutorialArrow.transform.position + (arrowDimensions - new Vector3(-fingerDimensions.x, (arrowDimensions.y*2), 10f));
					tweenHand.enabled = true;
					// Drops any earlier swipe so BalanceSwipe reacts only to one made after the
					// hint appears.
					touchInput.Clear();
					step = Steps.BalanceSwipe;
				}
					break;
				
				case Steps.BalanceSwipe:
					if(touchInput.swipeCurrent == TouchInput.Swipes.Right)
					{
						tutorialPause = false;
						tweenHand.enabled = false;
						TutorialManager.Instance.HideTutorialText();
						step = Steps.Unpause;
					}
					break;
				
				// Resuming happens on the frame after the swipe, since Pause(false) is only called
				// in this step.
				case Steps.Unpause:
					TutorialManager.Instance.Pause(false);
					areaCount+=2;
					step = Steps.GetOutOfTrigger;
					break;
				
				case Steps.GetOutOfTrigger:
					// After the lesson areaCount is 2, so leaving the trigger changes nothing
					// until the game state reaches ChallengeOutro.
					if(!playerLocomotion.InTutorialTrigger())
					{
						if(areaCount < 2)
						{
							step = Steps.NormalPlay;
						}
						else if(Ixnonex.Shared.StateManager.Instance.GetCurrentState() == Ixnonex.Shared.GameStates.ChallengeOutro)
						{
							TutorialManager.Instance.ProgressTutorial();
							step = Steps.DONE;
						}
					}
					break;
				
				
				case Steps.NormalPlay:
					if(playerLocomotion.InTutorialTrigger())
					{
						step = (Steps)areaCount;
					}
					break;
				
				case Steps.DONE:

	                // Waits on the save sent by ProgressTutorial; until it reports done, this step
	                // repeats every frame.
	                if (TutorialManager.Instance.saveTutorial.isDone)
	                {
	                    TutorialManager.Instance.HideTutorialText();
	                    TutorialSteps.IncTutorialProgress();
	                    tweenHand.enabled = false;
	                    TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63.0f, 86.0f, 1.0f);
	                    TutorialManager.Instance.tutorialArrow.transform.rotation = new Quaternion(0f, 0f, 0f, 1f);
	                    isDone = true;
	                }
					break;
			}
		}
		
		// Hides the hint when play is paused by something other than this lesson, or when in
		// NormalPlay. The early return skips the re-show check for this frame.
		if((playerLocomotion.isPause() && !tutorialPause) || step == Steps.NormalPlay)
		{
			if(tweenHand.enabled)
			{
				tweenHand.enabled = false;
				TutorialManager.Instance.HideTutorialText();
				return;
			}
		}
		// Re-shows the hand, girl and arrow with the current text if the hint was hidden while the
		// step is BalanceText or BalanceSwipe, and only before the first swipe (areaCount 0).
		if(step != Steps.NormalPlay && step != Steps.Unpause && step != Steps.GetOutOfTrigger && step != Steps.DONE
			&& !tweenHand.enabled && areaCount == 0 && balanceLog.canEnterTutorial)
		{
			tweenHand.enabled = true;
			TutorialManager.Instance.ShowTutorialText(false, false, false);
			UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);
		}
	}
}
