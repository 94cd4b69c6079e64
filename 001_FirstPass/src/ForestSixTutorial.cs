/*
 * Runs a single trampoline tutorial as a state machine that Update advances by one check per call.
 * When the player enters a tutorial trigger, NormalPlay casts areaCount (0) to TrampolineText.
 * That step pauses through TutorialManager, shows text, places the arrow and starts the hand
 * tween. A right swipe hides them, and Unpause lifts the pause and adds 2. Once the player leaves
 * the trigger, the tutorial moves to DONE, resets the arrow and sets isDone.
 */
using UnityEngine;

public class ForestSixTutorial
{
	/// <summary>
	/// TrampolineText must stay at ordinal 0, because NormalPlay casts areaCount, which starts at
	/// 0, to a step.
	/// </summary>
	private enum Steps
	{
		TrampolineText,
		TrampolineSwipe,
		DONE,
		NormalPlay,
		Unpause,
		GetOutOfTrigger
	}

	private ForestSixTutorial.Steps step;
	private PlayerLocomotion playerLocomotion;
	private CharacterController playerController;
	private Camera playerCamera;
	private Camera UICamera;
	private TouchInput touchInput;
	/// <summary>
	/// Set to 0 before the trampoline area and 2 after it.
	/// </summary>
	private int areaCount;
	public bool isDone;
	private Vector3 arrowDimensions;
	private Vector3 fingerDimensions;
	private bool tutorialPause;
	
	public TweenPosition tweenHand { get; private set; }

	public ForestSixTutorial()
	{
		this.playerLocomotion = PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.parent.GetComponent<PlayerLocomotion>();

		this.playerController = this.playerLocomotion.GetCharacterController();

		this.playerCamera = GameObject.Find("Camera").camera;

		this.UICamera = GameObject.Find("UICamera").camera;

		if (this.playerLocomotion != null)
		{
			this.touchInput = this.playerLocomotion.gameObject.GetComponent<TouchInput>();
		}

		// The tween loops, taking 1 s per sweep after a 1.5 s delay, and stays disabled until
		// TrampolineText sets its end points.
		this.tweenHand = TutorialManager.Instance.tutorialHand.AddComponent<TweenPosition>();
		this.tweenHand.enabled = false;
		this.tweenHand.style = UITweener.Style.Loop;
		this.tweenHand.duration = 1.0f;
		this.tweenHand.delay = 1.5f;

		this.step = Steps.NormalPlay;
	}

	public void Update()
	{
		if (this.touchInput != null)
		{
			switch (this.step)
			{
				case Steps.TrampolineText:

					// This pause sets tutorialPause, so the check after the switch does not hide
					// the hand for this pause.
					TutorialManager.Instance.Pause(true);
					this.tutorialPause = true;

					TutorialManager.Instance.ShowTutorialText("ID_TUT_START_LEVEL_01");

					TutorialManager.Instance.PositionArrow(this.playerLocomotion.transform.position + new Vector3(this.playerController.bounds.max.x, 
						this.playerController.height * 1.5f, 0.0f), this.UICamera, this.playerCamera);

					TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63.0f, 343.0f, 1.0f);

					this.fingerDimensions = (Vector3)(UIUtils.GetWidgetAbsoluteDimensions(TutorialManager.Instance.tutorialHand) / 2);
					
					this.arrowDimensions = new Vector3(UIUtils.GetWidgetAbsoluteDimensions(TutorialManager.Instance.tutorialArrow).x / 2,
						UIUtils.GetWidgetAbsoluteDimensions(TutorialManager.Instance.tutorialArrow).y / 2, 5.0f);


					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);

					TutorialManager.Instance.tutorialHand.transform.position = TutorialManager.Instance.tutorialArrow.transform.position - arrowDimensions
						+ new Vector3(fingerDimensions.x, 0.0f, 0.0f);

					this.tweenHand.from = TutorialManager.Instance.tutorialArrow.transform.position - arrowDimensions + new Vector3(fingerDimensions.x, 0.0f, 0.0f);
					// From and to share y = ay - ady and z = az - 5, while x runs from ax - adx +
					// fx to ax + adx + fx, so the hand sweeps right across the arrow's width.
					this.tweenHand.to = TutorialManager.Instance.tutorialArrow.transform.position + (arrowDimensions - new Vector3(-fingerDimensions.x, arrowDimensions.y * 2.0f, 10f));
					this.tweenHand.enabled = true;

					this.step = Steps.TrampolineSwipe;

					break;

				case Steps.TrampolineSwipe:

					if (this.touchInput.swipeCurrent == TouchInput.Swipes.Right)
					{
						this.tweenHand.enabled = false;
						TutorialManager.Instance.HideTutorialText();
						this.step = Steps.Unpause;
					}

					break;

				case Steps.Unpause:

					TutorialManager.Instance.Pause(false);
					// Cleared here, not in the swipe step, so the pause stays marked as the
					// tutorial's until the game is unpaused.
					this.tutorialPause = false;

					this.areaCount = this.areaCount + 2;

					this.step = Steps.GetOutOfTrigger;

					break;

				case Steps.GetOutOfTrigger:

					if (this.playerLocomotion.InTutorialTrigger() == false)
					{
						// After the one area areaCount is 2, which fails this test, so leaving the
						// trigger always leads to DONE.
						if (this.areaCount < 2)
						{
							this.step = Steps.NormalPlay;
						}
						else
						{
							this.step = Steps.DONE;
						}
					}

					break;

				case Steps.NormalPlay:

					if (this.playerLocomotion.InTutorialTrigger() == true)
					{
						this.step = (Steps)this.areaCount;
					}

					break;

				case Steps.DONE:
					
					// Sets the arrow child's scale to (63, 86, 1) and its rotation to identity,
					// then marks isDone.
					TutorialManager.Instance.HideTutorialText();
					this.tweenHand.enabled = false;

					TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63.0f, 86.0f, 1.0f);
					TutorialManager.Instance.tutorialArrow.transform.rotation = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);

					this.isDone = true;
					
					break;
			}
		}

		// Hides the hand and text when something other than this tutorial pauses the game, or
		// while waiting for the trigger; the return skips the re-show check for this frame.
		if ((this.playerLocomotion.isPause() && !this.tutorialPause) || this.step == Steps.NormalPlay)
		{
			if (this.tweenHand.enabled)
			{
				this.tweenHand.enabled = false;

				TutorialManager.Instance.HideTutorialText();
				return;
			}
		}

		// In TrampolineText or TrampolineSwipe, turns the hand and text back on after such a hide,
		// with no area or rope-swing condition.
		if (this.step != Steps.NormalPlay && this.step != Steps.Unpause && this.step != Steps.GetOutOfTrigger && this.step != Steps.DONE)
		{
			if (!this.tweenHand.enabled)
			{
				this.tweenHand.enabled = true;
				TutorialManager.Instance.ShowTutorialText();
				UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);
			}
		}
	}
}
