/*
 * Runs a three-area tutorial (rope swing, bar swing, rope slide) as a state machine that Update
 * advances by one check per call. When the player enters a tutorial trigger, NormalPlay casts
 * areaCount to a Text step. That step pauses through TutorialManager, shows text, places the arrow
 * and starts the hand tween, then waits for the matching swipe. Unpause adds 2 to areaCount and
 * waits for the player to leave the trigger. After the third area it waits for the ChallengeOutro
 * state and the saved tutorial flag, then resets the arrow and sets isDone.
 */
using UnityEngine;
using Ixnonex.Shared;

public class ForestFourTutorial
{
	/// <summary>
	/// Text steps sit at ordinals 0, 2 and 4, each followed by its Swipe step, so NormalPlay can
	/// cast areaCount straight to the next Text step; reordering or inserting members changes that
	/// mapping.
	/// </summary>
	private enum Steps
	{
		RopeSwingText,
		RopeSwingSwipe,
		BarSwingText,
		BarSwingSwipe,
		RopeSlideText,
		RopeSlideSwipe,
		DONE,
		NormalPlay,
		Unpause,
		GetOutOfTrigger
	}

	private ForestFourTutorial.Steps step;
	private PlayerLocomotion playerLocomotion;
	private CharacterController playerController;
	private Camera playerCamera;
	private Camera UICamera;
	private TouchInput touchInput;
	private LocomotionRopeSwing ropeSwing;
	/// <summary>
	/// Goes up by two per finished area: 0, 2, 4, then 6 once all three are done.
	/// </summary>
	public int areaCount;
	public bool isDone;
	/// <summary>
	/// Half the arrow widget's width and height, with a fixed z of 5; set only in RopeSwingText.
	/// </summary>
	private Vector3 arrowDimensions;
	private Vector3 fingerDimensions;
	/// <summary>
	/// True while the pause comes from this tutorial, so the check after the switch in Update does
	/// not treat it as a player pause.
	/// </summary>
	private bool tutorialPause;

	public TweenPosition tweenHand { get; private set; }

	public ForestFourTutorial()
	{
		this.playerLocomotion = PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.parent.GetComponent<PlayerLocomotion>();

		this.playerController = this.playerLocomotion.GetCharacterController();

		this.playerCamera = GameObject.Find("Camera").camera;

		this.UICamera = GameObject.Find("UICamera").camera;

		if (this.playerLocomotion != null)
		{
			this.touchInput = this.playerLocomotion.gameObject.GetComponent<TouchInput>();
		}

		this.ropeSwing = (LocomotionRopeSwing)this.playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.RopeSwing);

		// The tween loops, taking 1 s per sweep after a 1.5 s delay, and stays disabled until a
		// Text step sets its end points.
		this.tweenHand = TutorialManager.Instance.tutorialHand.AddComponent<TweenPosition>();
		this.tweenHand.enabled = false;
		this.tweenHand.style = UITweener.Style.Loop;
		this.tweenHand.duration = 1.0f;
		this.tweenHand.delay = 1.5f;

		this.step = Steps.NormalPlay;
	}

	public void Update()
	{
		// Without TouchInput no step advances, but the hide and re-show checks after the switch
		// still run.
		if (this.touchInput != null)
		{
			switch (this.step)
			{
				case Steps.RopeSwingText:

					// Only the rope swing area waits for the rope-swing state to allow the
					// tutorial before pausing.
					if (this.ropeSwing.canEnterTutorial)
					{
						TutorialManager.Instance.Pause(true);
						tutorialPause = true;

						TutorialManager.Instance.ShowTutorialText("ID_TUT_ROPE_SWING_01");

						TutorialManager.Instance.PositionArrow(this.playerLocomotion.transform.position + new Vector3(this.playerController.bounds.max.x,
							this.playerController.height * 1.5f, 0.0f), this.playerCamera, this.UICamera);

						TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63.0f, 343.0f, 1.0f);

						// Only this step measures the hand and arrow; BarSwingText and
						// RopeSlideText reuse these values, so the rope swing area has to come
						// first.
						this.fingerDimensions = (Vector3)(UIUtils.GetWidgetAbsoluteDimensions(TutorialManager.Instance.tutorialHand)/2);

						this.arrowDimensions = new Vector3(UIUtils.GetWidgetAbsoluteDimensions(TutorialManager.Instance.tutorialArrow).x / 2,
							UIUtils.GetWidgetAbsoluteDimensions(TutorialManager.Instance.tutorialArrow).y / 2, 5.0f);

						UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);

						TutorialManager.Instance.tutorialHand.transform.position = TutorialManager.Instance.tutorialArrow.transform.position - arrowDimensions
							+ new Vector3(fingerDimensions.x, 0.0f, 0.0f);

						// With a as the arrow position and ad, f as the half-sizes, from is (ax -
						// adx + fx, ay - ady, az - 5) and to is (ax + adx + fx, ay - ady, az - 5),
						// so the hand slides right along the arrow's lower edge.
						this.tweenHand.from = TutorialManager.Instance.tutorialArrow.transform.position - arrowDimensions + new Vector3(fingerDimensions.x, 0.0f, 0.0f);
						this.tweenHand.to = TutorialManager.Instance.tutorialArrow.transform.position + (arrowDimensions - new Vector3(-fingerDimensions.x, arrowDimensions.y * 2.0f, 10f));
						this.tweenHand.enabled = true;

						// Drops any swipe already recorded, so an earlier gesture cannot finish
						// the swipe step at once.
						this.touchInput.Clear();

						this.step = Steps.RopeSwingSwipe;
					}
					break;

				case Steps.RopeSwingSwipe:

					if (this.touchInput.swipeCurrent == TouchInput.Swipes.Right)
					{
						this.tweenHand.enabled = false;

						this.tutorialPause = false;

						TutorialManager.Instance.HideTutorialText();
						this.step = Steps.Unpause;
					}
					break;

				case Steps.BarSwingText:

					TutorialManager.Instance.Pause(true);
					this.tutorialPause = true;

					TutorialManager.Instance.ShowTutorialText("ID_TUT_BAR_SWING_01");

					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);

					// Places the arrow further right and higher than in the rope swing area, using
					// 20 times bounds.max.x and 2.5 times the controller height.
					TutorialManager.Instance.PositionArrow(this.playerLocomotion.transform.position + new Vector3(this.playerController.bounds.max.x * 20, this.playerController.height * 2.5f, 0.0f), 
						this.playerCamera, this.UICamera);

					TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63.0f, 343.0f, 1.0f);

					TutorialManager.Instance.tutorialHand.transform.position = TutorialManager.Instance.tutorialArrow.transform.position - arrowDimensions 
						+ new Vector3(fingerDimensions.x, 0.0f, 0.0f);

					this.tweenHand.from = TutorialManager.Instance.tutorialArrow.transform.position - arrowDimensions + new Vector3(fingerDimensions.x, 0.0f, 0.0f);
					this.tweenHand.to = TutorialManager.Instance.tutorialArrow.transform.position + (arrowDimensions - new Vector3(-fingerDimensions.x, arrowDimensions.y * 2.0f, 10f));
					this.tweenHand.enabled = true;

					this.step = Steps.BarSwingSwipe;

					this.touchInput.Clear();

					break;

				case Steps.BarSwingSwipe:

					if (this.touchInput.swipeCurrent == TouchInput.Swipes.Right)
					{
						this.tweenHand.enabled = false;
						TutorialManager.Instance.HideTutorialText();
						this.tutorialPause = false;
						this.step = Steps.Unpause;
					}
					break;

				case Steps.RopeSlideText:

					TutorialManager.Instance.Pause(true);
					this.tutorialPause = true;

					TutorialManager.Instance.ShowTutorialText("ID_TUT_ROPE_SLIDE_01");

					TutorialManager.Instance.PositionArrow(this.playerLocomotion.transform.position + new Vector3(this.playerController.bounds.max.x * 20,
						this.playerController.height * 3.0f, 0.0f), this.playerCamera, this.UICamera);

					// Rotate is relative, so the arrow stays turned 90 degrees about z until DONE
					// sets its rotation back to identity.
					TutorialManager.Instance.tutorialArrow.transform.Rotate(new Vector3(0.0f, 0.0f, 90.0f));

					TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63.0f, 257.0f, 1.0f);

					TutorialManager.Instance.tutorialHand.transform.position = TutorialManager.Instance.tutorialArrow.transform.position - new Vector3
					(-arrowDimensions.x / 2,
					arrowDimensions.y * 2.0f, 0.0f) - new Vector3(0.0f, fingerDimensions.y, 0.0f);

					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);

					// From is (ax + adx/2, ay - 2ady - fy, az) and to is (ax + adx/2, ay + 2ady +
					// fy/2, az), so the hand moves straight up to match the up swipe below.
					this.tweenHand.from = TutorialManager.Instance.tutorialArrow.transform.position - new Vector3(0.0f, fingerDimensions.y, 0.0f) - 
						new Vector3(-arrowDimensions.x / 2, arrowDimensions.y * 2.0f, 0.0f);

					this.tweenHand.to = TutorialManager.Instance.tutorialArrow.transform.position + new Vector3(0.0f, fingerDimensions.y / 2, 0.0f) + new Vector3(arrowDimensions.x / 2, arrowDimensions.y * 2.0f, 0.0f);
					
					this.tweenHand.enabled = true;

					this.step = Steps.RopeSlideSwipe;

					this.touchInput.Clear();

					break;

				case Steps.RopeSlideSwipe:

					if (this.touchInput.swipeCurrent == TouchInput.Swipes.Up)
					{
						this.tweenHand.enabled = false;

						TutorialManager.Instance.HideTutorialText();

						this.step = Steps.Unpause;

						this.tutorialPause = false;
					}
					break;

				// Lasts one frame: it lifts the pause and moves areaCount to the next Text step's
				// ordinal.
				case Steps.Unpause:

					TutorialManager.Instance.Pause(false);

					this.areaCount = this.areaCount + 2;

					this.step = Steps.GetOutOfTrigger;

					break;

				case Steps.GetOutOfTrigger:

					// Waiting for the player to leave the trigger keeps NormalPlay from starting
					// the next area inside the trigger just used.
					if (this.playerLocomotion.InTutorialTrigger() == false)
					{
						// At 2 or 4 another area remains; at 6 the step stays here until the game
						// state is ChallengeOutro.
						if (this.areaCount < 6)
						{
							this.step = Steps.NormalPlay;
						}
						else if (StateManager.Instance.GetCurrentState() == GameStates.ChallengeOutro)
						{
							TutorialManager.Instance.ProgressTutorial();
							this.step = Steps.DONE;
						}
					}
					break;
				case Steps.NormalPlay:
					if (this.playerLocomotion.InTutorialTrigger() == true)
					{
						// An areaCount of 0, 2 or 4 picks RopeSwingText, BarSwingText or
						// RopeSlideText.
						this.step = (Steps)this.areaCount;
					}
					break;

				case Steps.DONE:

					if (TutorialManager.Instance.saveTutorial.isDone)
					{
						TutorialManager.Instance.HideTutorialText();
						TutorialSteps.IncTutorialProgress();
						this.tweenHand.enabled = false;

						// Sets the arrow child's scale to (63, 86, 1) and clears the rotation
						// added in RopeSlideText.
						TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63.0f, 86.0f, 1.0f);
						TutorialManager.Instance.tutorialArrow.transform.rotation = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);

						this.isDone = true;
					}
					break;
			}
		}

		// Hides the hand and text when something other than this tutorial pauses the game, or
		// while no area is active; the return skips the re-show check for this frame.
		if ((this.playerLocomotion.isPause() && !this.tutorialPause) || this.step == Steps.NormalPlay)
		{
			if (this.tweenHand.enabled)
			{
				this.tweenHand.enabled = false;

				TutorialManager.Instance.HideTutorialText();
				return;
			}
		}


		// Turns the hand and text back on after such a hide, but only in the rope swing area
		// (areaCount 0) while the rope swing still allows the tutorial.
		if (this.step != Steps.NormalPlay && this.step != Steps.Unpause && this.step != Steps.GetOutOfTrigger && this.step != Steps.DONE)
		{
			if (!this.tweenHand.enabled && this.areaCount == 0 && this.ropeSwing.canEnterTutorial)
			{
				this.tweenHand.enabled = true;
				TutorialManager.Instance.ShowTutorialText();
				UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);
			}
		}
	}

	/// <summary>
	/// Repeats the constructor's setup and also resets areaCount to 0, so the tutorial starts over
	/// at the rope swing area; each call adds another TweenPosition to the hand and points
	/// tweenHand at it.
	/// </summary>
	public void SetupReferences()
	{
		this.playerLocomotion = PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.parent.GetComponent<PlayerLocomotion>();

		this.playerController = this.playerLocomotion.GetCharacterController();

		this.playerCamera = GameObject.Find("Camera").camera;

		this.UICamera = GameObject.Find("UICamera").camera;

		if (this.playerLocomotion != null)
		{
			this.touchInput = this.playerLocomotion.gameObject.GetComponent<TouchInput>();
		}

		this.ropeSwing = (LocomotionRopeSwing)this.playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.RopeSwing);

		this.tweenHand = TutorialManager.Instance.tutorialHand.AddComponent<TweenPosition>();
		this.tweenHand.enabled = false;
		this.tweenHand.style = UITweener.Style.Loop;
		this.tweenHand.duration = 1.0f;
		this.tweenHand.delay = 1.5f;

		this.step = Steps.NormalPlay;

		this.areaCount = 0;
	}
}
