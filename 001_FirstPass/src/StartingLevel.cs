/*
 * Runs the starting-level tutorial as a state machine whose Update is meant to run once per frame,
 * since it accumulates Time.deltaTime. Each lesson is a Text step and the Swipe step that follows
 * it. The Text step pauses play, shows text by ID, aims the shared arrow and starts a hand tween;
 * the Swipe step waits for the matching swipe from TouchInput. Between lessons the machine sits in
 * NormalPlay. On entering a tutorial trigger it jumps to the step whose enum value equals
 * areaCount, which grows by two for each finished lesson. Hitting the finish trigger switches to a
 * results-screen lesson that guides the player to the home button and ends by setting isDone.
 */
using UnityEngine;
using static Ixnonex.NinjaWarrior.Globals;

public class StartingLevel
{
	/// <summary>
	/// Finds the locomotion and character controller on the parent of the avatar root, and finds
	/// both cameras by object name, so the avatar, TutorialManager and those named objects must
	/// exist before construction. The hand tween is added here but left disabled; each Text step
	/// rewrites its endpoints and turns it on.
	/// </summary>
	public StartingLevel()
    {
        playerLocomotion = PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.parent.GetComponent<PlayerLocomotion>();
        playerController = PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.parent.GetComponent<CharacterController>();
        playerCamera = GameObject.Find("Camera").camera;

        UICamera = GameObject.Find("UICamera").camera;

        if (playerLocomotion != null)
        {
            touchInput = playerLocomotion.gameObject.GetComponent<TouchInput>();
        }

        tweenHand = TutorialManager.Instance.tutorialHand.AddComponent<TweenPosition>();
        tweenHand.enabled = false;
        tweenHand.style = UITweener.Style.Loop;
        tweenHand.duration = 1.00f;
        tweenHand.delay = 1.50f;

        idleState = playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Idle) as LocomotionIdle;

        // Starting at RunText with areaCount 0 keeps the two in step: after each lesson areaCount
        // holds the enum value of the next Text step.
        step = Steps.RunText;
        areaCount = 0;
        isDone = false;
        tutorialPause = false;
        allowRun = false;
        allowJump = false;
        allowSlide = false;
        allowRoll = false;
        allowVault = false;
        allowWallClimb = false;
        enteredSlideTut = false;
        optionalTutorial = false;
        goHome = false;
        // currSwitchTime starts at half of switchTime, so in SelectHome the first point/tap swap
        // comes after about 0.5 s and later swaps come every 1 s.
        currSwitchTime = 0.50f;
        switchTime = 1.00f;
        isFingerTap = false;
        wallClimb = (LocomotionWallClimb)playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.WallClimb);
    }

    /// <summary>
    /// One hand animation is shared by every lesson. The tail of Update switches it off or on to
    /// match the pause state, so tweenHand.enabled also marks whether instructions are on screen.
    /// </summary>
    public TweenPosition tweenHand
    {
        get;
        private set;
    }

    /// <summary>
    /// The allow flags are gates that the Text steps open. After construction this class only ever
    /// sets them to true, so a move once taught stays allowed; allowJump alone has a public setter.
    /// </summary>
    public bool allowRun
    {
        get;
        private set;
    }

    public bool allowJump
    {
        get;
        set;
    }

    public bool allowSlide
    {
        get;
        private set;
    }

    public bool allowRoll
    {
        get;
        private set;
    }

    public bool allowVault
    {
        get;
        private set;
    }

    public bool allowWallClimb
    {
        get;
        private set;
    }

    /// <summary>
    /// Declaration order matters because NormalPlay casts areaCount to Steps. RunText through
    /// ClimbSwipe must keep the values 0 to 13, with each Text step on an even value and its Swipe
    /// step right after it; DisableResultUI is 14, the value areaCount reaches after the last
    /// lesson. Reordering or inserting a member shifts every lesson reached this way.
    /// </summary>
    private enum Steps
    {
        RunText,
        RunSwipe,
        JumpText,
        JumpSwipe,
        VaultText,
        VaultSwipe,
        DownSwipeText,
        DownSwipe,

        ClimbOverText,
        ClimbOverSwipe,
        TuckRollText,
        TuckRollSwipe,

        ClimbText,
        ClimbSwipe,
        DisableResultUI,

        WaitForClick,
        SelectHome,
        DONE,

        NormalPlay,
        Unpause,
        GetOutOfTrigger
    }

    /// <summary>
    /// Pauses or restarts both timers and the static locomotion pause together; when resuming, the
    /// timers restart in the reverse of their pausing order.
    /// </summary>
    void Pause(bool doPause)
    {
        if (doPause)
        {
            PlayerTimer.Pause();
            CourseTimer.Pause();

        }
        else
        {
            CourseTimer.Resume();
            PlayerTimer.Resume();
        }

        PlayerLocomotion.Pause(doPause);
    }

    /// <summary>
    /// The player camera turns the world point into viewport coordinates, whose z is the depth in
    /// front of that camera. The UI camera turns these back into a world point at that depth, and z
    /// is then zeroed so the arrow sits on the UI plane.
    /// </summary>
    void PositionArrow(Vector3 targetPos)
    {
        Vector3 arrowPos = playerCamera.WorldToViewportPoint(targetPos);
        arrowPos = UICamera.ViewportToWorldPoint(arrowPos);
        arrowPos.z = 0;
        TutorialManager.Instance.tutorialArrow.transform.position = arrowPos;
    }


    PlayerLocomotion playerLocomotion;
    TouchInput touchInput;

    int areaCount;
    public bool isDone;

    Camera playerCamera;
    Camera UICamera;
    CharacterController playerController;
    /// <summary>
    /// Half sizes of the arrow and hand widgets, measured once in RunText and reused by every later
    /// step to place the hand, so RunText must run first. arrowDimensions.z is 5 so that the tween
    /// end point, which subtracts 10, lands at the same depth as the start point.
    /// </summary>
    Vector3 arrowDimensions;
    Vector3 fingerDimensions;

    /// <summary>
    /// True while a lesson is holding play paused on purpose; the tail of Update compares it with
    /// the locomotion pause to tell a lesson pause from any other.
    /// </summary>
    bool tutorialPause;

    GameObject homeButton;
    Vector3 homeButtonSize;

    AnimationState animRun;
    AnimationState animFall;
    LocomotionIdle idleState;

    bool enteredSlideTut;
    /// <summary>
    /// Set once the climb-over lesson has run, which tells TuckRollText that the arrow was turned
    /// up and has to be turned back.
    /// </summary>
    bool optionalTutorial;
    Menu_StageResultMenu stageResultMenu;

    LocomotionWallClimb wallClimb;

    float currSwitchTime;
    float switchTime;
    bool isFingerTap;
    bool doOnce;

    public bool goHome;

    /// <summary>
    /// canEnterWallClimb and canEnterWallHit are set outside this class. ClimbText and
    /// ClimbOverText each wait, with the hand kept hidden, until their flag is true.
    /// </summary>
    public bool canEnterWallClimb;
    
    public bool canEnterWallHit;

    Steps step;
    
    /// <summary>
    /// Each frame runs four parts in order: the point/tap swap, the lesson switch, a pass that
    /// matches the hand and text to the pause state, and the finish-trigger check. The switch is
    /// skipped when no TouchInput was found, but the later parts still run.
    /// </summary>
    public void Update()
	{
        // handles tap and point switching
        if (step == Steps.SelectHome)
        {
            // Time only builds up in SelectHome; because isFingerTap starts false, the first swap
            // shows the tap sprite.
            currSwitchTime += Time.deltaTime;

            if (currSwitchTime > switchTime)
            {
                //alternate every switchTime seconds
                if (isFingerTap)
                {
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, true);
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                    isFingerTap = false;
                    currSwitchTime = 0;
                }
                else
                {
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, true);
                    isFingerTap = true;
                    currSwitchTime = 0;
                }
            }
        }

        // tutorial steps
        if (touchInput != null)
		{
			switch (step)
			{
                case Steps.RunText:
                    {
                        // RunText lasts a single frame: it shows the text, places the arrow,
                        // measures the widgets, starts the hand and moves on. Play is not paused
                        // for this first lesson.
                        TutorialManager.Instance.ShowTutorialText("ID_TUT_START_LEVEL_01", false, false, false);

                        // setting tutorial arrow right (Run)
                        Vector3 currPos = playerLocomotion.transform.position;
                        Vector3 extents = playerController.bounds.max;

                        // The arrow target adds bounds.max.x and 1.5 controller heights to the
                        // player position; later lessons use 20 times bounds.max.x and 2.5 to 5
                        // heights.
                        PositionArrow(currPos + new Vector3(extents.x, (playerController.height * 1.5f), 0));
                        TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63, 343, 1);

                        fingerDimensions = (Vector3)UIUtils.GetWidgetAbsoluteDimensions(TutorialManager.Instance.tutorialHand) / 2; //cut in half to make putting the finger in the middle of its "box"
                        arrowDimensions = new Vector3(UIUtils.GetWidgetAbsoluteDimensions(TutorialManager.Instance.tutorialArrow).x / 2, UIUtils.GetWidgetAbsoluteDimensions(TutorialManager.Instance.tutorialArrow).y / 2, 5);
                        UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);

                        // Traced with the end point below: from = arrow + (fx − ax, −ay, −5) and
                        // to = arrow + (ax + fx, −ay, −5). The hand therefore sweeps right by the
                        // full arrow width 2·ax along the arrow's lower edge.
                        TutorialManager.Instance.tutorialHand.transform.position = TutorialManager.Instance.tutorialArrow.transform.position - arrowDimensions + new Vector3(fingerDimensions.x, 0, 0);
                        tweenHand.from  = TutorialManager.Instance.tutorialArrow.transform.position - arrowDimensions + new Vector3(fingerDimensions.x, 0, 0);
                        tweenHand.to = TutorialManager.Instance.tutorialArrow.transform.position + (arrowDimensions - new Vector3(-fingerDimensions.x, arrowDimensions.y * 2, 10));
                        tweenHand.enabled = true;

                        allowRun = true;
                        step = Steps.RunSwipe;
                        break;
                    }
				case Steps.RunSwipe:
					{
                        // RunSwipe goes straight to NormalPlay instead of Unpause because nothing
                        // was paused. It adds 2 itself, so areaCount becomes 2, the value of
                        // JumpText.
                        if (touchInput.swipeCurrent == TouchInput.Swipes.Right)
                        {
                            tweenHand.enabled = false;
                            TutorialManager.Instance.HideTutorialText();
                            step = Steps.NormalPlay;
                            areaCount += 2;
                        }
                        break;
					}
				case Steps.JumpText:
					{
                        // From here on, Text steps pause through TutorialManager and set
                        // tutorialPause so that the pass at the end of Update keeps the hand
                        // visible.
                        TutorialManager.Instance.Pause(true);
                        tutorialPause = true;
                        TutorialManager.Instance.ShowTutorialText("ID_TUT_START_LEVEL_02", false, false, false);

                        // setting tutorial arrow (Jump)
                        Vector3 currPos = playerLocomotion.transform.position;
                        Vector3 extents = playerController.bounds.max;

                        PositionArrow(currPos + new Vector3(extents.x * 20, (playerController.height * 3), 0));

                        // Arrow rotation builds up across lessons: jump +90, vault −90 (back to
                        // 0), slide −90 (270), climb-over +180 (90), tuck roll +180 only after
                        // climb-over (270 again). ClimbText turns the arrow 180 whenever z is not
                        // 90, and DONE resets it.
                        TutorialManager.Instance.tutorialArrow.transform.Rotate(new Vector3(0, 0, 90));
                        TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63, 257, 1);
                        TutorialManager.Instance.tutorialHand.transform.position = TutorialManager.Instance.tutorialArrow.transform.position - new Vector3(-arrowDimensions.x/2, arrowDimensions.y * 2, 0) - new Vector3(0, fingerDimensions.y, 0);

                        UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);

                        // The hand sweeps upward, from arrow + (ax/2, −2ay − fy, 0) to arrow +
                        // (ax/2, 2ay + fy/2, 0).
                        tweenHand.from = TutorialManager.Instance.tutorialArrow.transform.position - new Vector3(0, fingerDimensions.y, 0) - new Vector3(-arrowDimensions.x / 2, arrowDimensions.y * 2, 0);          
                        tweenHand.to = TutorialManager.Instance.tutorialArrow.transform.position + new Vector3(0, (fingerDimensions.y/2), 0) + (new Vector3(arrowDimensions.x / 2, arrowDimensions.y * 2, 0));                      
                        tweenHand.enabled = true;

                        // The run clip stays frozen while the lesson waits, so the first child
                        // must carry an Animation with this clip; the vault and slide lessons
                        // reuse this reference and depend on JumpText having run.
                        animRun = playerLocomotion.transform.GetChild(0).animation["NW_run_001"];
                        animRun.enabled = false;

                        step = Steps.JumpSwipe;
                        allowJump = true;
                        // Clearing the touch state keeps a swipe made before the lesson from
                        // completing JumpSwipe on the next frame.
                        touchInput.Clear();
                        break;
					}
				case Steps.JumpSwipe:
					{
                        if (touchInput.swipeCurrent == TouchInput.Swipes.Up)
                        {
                            animRun.enabled = true;

                            tweenHand.enabled = false;
                            TutorialManager.Instance.HideTutorialText();
                            // Every lesson after the first ends through Unpause, which resumes
                            // play and advances areaCount, so the swipe step itself leaves the
                            // counter alone.
                            step = Steps.Unpause;
                            tutorialPause = false;
                        }
                        break;
                    }
                case Steps.VaultText:
                    {
                        TutorialManager.Instance.Pause(true);
                        tutorialPause = true;
                        TutorialManager.Instance.ShowTutorialText("ID_TUT_START_LEVEL_03", false, false, false);

                        UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);

                        // setting tutorial arrow right (Vault)
                        Vector3 currPos = playerLocomotion.transform.position;
                        Vector3 extents = playerController.bounds.max;

                        PositionArrow(currPos + new Vector3(extents.x * 20, (playerController.height * 2.5f), 0));

                        TutorialManager.Instance.tutorialArrow.transform.Rotate(new Vector3(0, 0, -90));
                        TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63, 343, 1);
                        TutorialManager.Instance.tutorialHand.transform.position = TutorialManager.Instance.tutorialArrow.transform.position - arrowDimensions + new Vector3(fingerDimensions.x, 0, 0);

                        tweenHand.from = TutorialManager.Instance.tutorialArrow.transform.position - arrowDimensions + new Vector3(fingerDimensions.x, 0, 0);
                        tweenHand.to = TutorialManager.Instance.tutorialArrow.transform.position + (arrowDimensions - new Vector3(-fingerDimensions.x, arrowDimensions.y * 2, 10));
                        tweenHand.enabled = true;

                        animRun.enabled = false;
                        
                        step = Steps.VaultSwipe;
                        touchInput.Clear();

                        allowVault = true;
                        break;
                    }
                case Steps.VaultSwipe:
                    {
                        if (touchInput.swipeCurrent == TouchInput.Swipes.Right)
                        {
                            animRun.enabled = true;

                            tweenHand.enabled = false;
                            TutorialManager.Instance.HideTutorialText();
                            tutorialPause = false;
                            step = Steps.Unpause;
                        }
                        break;
                    }
                case Steps.DownSwipeText:
                    {
                        TutorialManager.Instance.Pause(true);
                        tutorialPause = true;
                        TutorialManager.Instance.ShowTutorialText("ID_TUT_START_LEVEL_04", false, false, false);

                        UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);

                        // setting tutorial arrow (Slide)
                        Vector3 currPos = playerLocomotion.transform.position;
                        Vector3 extents = playerController.bounds.max;

                        PositionArrow(currPos + new Vector3(extents.x * 20, (playerController.height * 3), 0));

                        TutorialManager.Instance.tutorialArrow.transform.Rotate(new Vector3(0, 0, -90));
                        TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63, 257, 1);
                        TutorialManager.Instance.tutorialHand.transform.position = TutorialManager.Instance.tutorialArrow.transform.position + new Vector3(arrowDimensions.x / 2, arrowDimensions.y * 2, 0) + new Vector3(0, fingerDimensions.y/2, 0);

                        // This is the jump sweep in reverse: from arrow + (ax/2, 2ay + fy/2, 0)
                        // down to arrow + (ax/2, −2ay − fy, 0).
                        tweenHand.from = TutorialManager.Instance.tutorialArrow.transform.position + new Vector3(arrowDimensions.x/2, arrowDimensions.y * 2, 0) + new Vector3(0, (fingerDimensions.y / 2), 0);
                        tweenHand.to = TutorialManager.Instance.tutorialArrow.transform.position - new Vector3(-arrowDimensions.x / 2, arrowDimensions.y * 2, 0) - new Vector3(0, fingerDimensions.y, 0);

                        animRun.enabled = false;
                        tweenHand.enabled = true;
                        step = Steps.DownSwipe;
                        allowRoll = true;
                        touchInput.Clear();
                        break;
                    }
                case Steps.DownSwipe:
                    {
                        if (touchInput.swipeCurrent == TouchInput.Swipes.Down)
                        {
                            enteredSlideTut = true;
                            allowJump = true;

                            tutorialPause = false;
                            animRun.enabled = true;

                            tweenHand.enabled = false;
                            TutorialManager.Instance.HideTutorialText();
                            step = Steps.Unpause;
                        }
                        break;
                    }
                case Steps.ClimbOverText:
                    {
                        // NormalPlay enters this step when areaCount is 8 and the idle state
                        // reports a wall hit. The step does nothing until canEnterWallHit is true;
                        // then it pauses and teaches the up swipe, without opening an allow flag
                        // or freezing a clip.
                        if (canEnterWallHit)
                        {
                            optionalTutorial = true;
                            TutorialManager.Instance.Pause(true);
                            tutorialPause = true;
                            TutorialManager.Instance.ShowTutorialText("ID_TUT_START_LEVEL_07", false, false, false);
                            TutorialManager.Instance.tutorialArrow.transform.Rotate(new Vector3(0, 0, 180));
                            TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63, 257, 1);
                            TutorialManager.Instance.tutorialHand.transform.position = TutorialManager.Instance.tutorialArrow.transform.position - new Vector3(-arrowDimensions.x / 2, arrowDimensions.y * 2, 0) - new Vector3(0, fingerDimensions.y, 0);

                            UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);

                            tweenHand.from = TutorialManager.Instance.tutorialArrow.transform.position - new Vector3(0, fingerDimensions.y, 0) - new Vector3(-arrowDimensions.x / 2, arrowDimensions.y * 2, 0);
                            tweenHand.to = TutorialManager.Instance.tutorialArrow.transform.position + new Vector3(0, (fingerDimensions.y / 2), 0) + (new Vector3(arrowDimensions.x / 2, arrowDimensions.y * 2, 0));
                            tweenHand.enabled = true;
                            step = Steps.ClimbOverSwipe;
                            touchInput.Clear();
                        }
                        break;
                    }
                case Steps.ClimbOverSwipe:
                    {
                        if (touchInput.swipeCurrent == TouchInput.Swipes.Up)
                        {
                            tweenHand.enabled = false;
                            TutorialManager.Instance.HideTutorialText();
                            step = Steps.Unpause;
                            tutorialPause = false;
                            enteredSlideTut = false;
                        }
                        break;
                    }
                case Steps.TuckRollText:
                    {
                        // Clearing first means a down swipe made before the pause cannot finish
                        // this lesson on the next frame.
                        touchInput.Clear();

                        TutorialManager.Instance.Pause(true);
                        tutorialPause = true;
                        enteredSlideTut = false;
                        TutorialManager.Instance.ShowTutorialText("ID_TUT_START_LEVEL_05", false, false, false);

                        UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);

                        // setting tutorial arrow (Tuck roll)
                        Vector3 currPos = playerLocomotion.transform.position;
                        Vector3 extents = playerController.bounds.max;
                        // If climb-over turned the arrow up, this 180-degree turn points it back
                        // down before placement. No new child scale is set, so the arrow keeps the
                        // last scale applied.
                        if (optionalTutorial)
                        {
                            TutorialManager.Instance.tutorialArrow.transform.Rotate(new Vector3(0, 0, 180));
                        }
                        PositionArrow(currPos + new Vector3(extents.x * 20, (playerController.height * 5), 0));

                        TutorialManager.Instance.tutorialHand.transform.position = TutorialManager.Instance.tutorialArrow.transform.position + new Vector3(arrowDimensions.x / 2, arrowDimensions.y * 2, 0) + new Vector3(0, fingerDimensions.y / 2, 0);
                        tweenHand.from = TutorialManager.Instance.tutorialArrow.transform.position + new Vector3(arrowDimensions.x / 2, arrowDimensions.y * 2, 0) + new Vector3(0, (fingerDimensions.y / 2), 0);
                        tweenHand.to = TutorialManager.Instance.tutorialArrow.transform.position - new Vector3(-arrowDimensions.x / 2, arrowDimensions.y * 2, 0) - new Vector3(0, fingerDimensions.y, 0);
                        // The fall clip is frozen instead of the run clip, so the first child
                        // needs an animation named NW_fall_extended_001.
                        animFall = playerLocomotion.transform.GetChild(0).animation["NW_fall_extended_001"];
                        animFall.enabled = false;

                        tweenHand.enabled = true;
                        step = Steps.TuckRollSwipe;
                        allowRoll = true;
                        break;
                    }
                case Steps.TuckRollSwipe:
                    {
                        if (touchInput.swipeCurrent == TouchInput.Swipes.Down)
                        {
                            animFall.enabled = true;
                            tutorialPause = false;

                            tweenHand.enabled = false;
                            TutorialManager.Instance.HideTutorialText();
                            step = Steps.Unpause;
                        }
                        break;
                    }
                case Steps.ClimbText:
                    {
                        Vector3 arrowRot = TutorialManager.Instance.tutorialArrow.transform.eulerAngles;
                        // eulerAngles gives z in the range 0 to 360, so an arrow left pointing
                        // down by the tuck roll reads 270 and is turned to 90, while an arrow
                        // already at 90 is left as it is. This check runs on every frame while the
                        // step waits.
                        if (Mathf.Abs(arrowRot.z - 90) > 0.1f)
                        {
                            TutorialManager.Instance.tutorialArrow.transform.Rotate(new Vector3(0, 0, 180));
                        }
                        if (canEnterWallClimb)
                        {                            
                            TutorialManager.Instance.Pause(true);
                            tutorialPause = true;
                            TutorialManager.Instance.ShowTutorialText("ID_TUT_START_LEVEL_06", false, false, false);

                            TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63, 257, 1);
                            TutorialManager.Instance.tutorialHand.transform.position = TutorialManager.Instance.tutorialArrow.transform.position - new Vector3(-arrowDimensions.x / 2, arrowDimensions.y * 2, 0) - new Vector3(0, fingerDimensions.y, 0);

                            UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);

                            tweenHand.from = TutorialManager.Instance.tutorialArrow.transform.position - new Vector3(-arrowDimensions.x / 2, arrowDimensions.y * 2, 0) - new Vector3(0, fingerDimensions.y, 0);
                            tweenHand.to = TutorialManager.Instance.tutorialArrow.transform.position + new Vector3(arrowDimensions.x / 2, arrowDimensions.y * 2, 0) + (new Vector3(0, fingerDimensions.y / 2, 0));
                            tweenHand.enabled = true;
                            step = Steps.ClimbSwipe;
                            allowWallClimb = true;
                        }
                        break;
                    }
                case Steps.ClimbSwipe:
                    {
                        if (touchInput.swipeCurrent == TouchInput.Swipes.Up)
                        {
                            tweenHand.enabled = false;
                            tutorialPause = false;
                            TutorialManager.Instance.HideTutorialText();
                            step = Steps.Unpause;
                        }
                        break;
                    }
                case Steps.Unpause:
                    {
                        // Resumes play and adds 2, so areaCount names the next Text step: 2→4
                        // vault, 4→6 slide, 6→8 climb-over, 8→10 tuck roll, 10→12 climb, 12→14
                        // results.
                        TutorialManager.Instance.Pause(false);
                        areaCount += 2;
                        step = Steps.GetOutOfTrigger;
                        break;
                    }

                case Steps.GetOutOfTrigger:
                    {
                        // Waiting to leave the trigger stops NormalPlay from starting the next
                        // lesson inside the trigger just finished, since areaCount already points
                        // at that lesson.
                        if (!playerLocomotion.InTutorialTrigger())
                        {
                            step = Steps.NormalPlay;
                        }
                        break;
                    }
                case Steps.NormalPlay:
                    {
                        // At areaCount 8, a wall hit on the idle state picks the climb-over
                        // lesson. Without one, entering a trigger at 8 skips ahead: areaCount 8,
                        // wallHit false, in trigger → areaCount 10 → TuckRollText.
                        if (idleState.wallHit && areaCount == 8)
                        {
                            step = Steps.ClimbOverText;
                        }

                        if (playerLocomotion.InTutorialTrigger())
                        {
                            if (areaCount == 8 && !idleState.wallHit)
                            {
                                areaCount += 2;
                            }
							// areaCount only ever grows by 2 from 0, so this cast always lands on
							// a Text step or, at 14, on DisableResultUI.
							step = (Steps)areaCount;
						}

                        break;
                    }
                case Steps.DisableResultUI:
                    {
                        // Polls until the results menu is current. The first such frame only
                        // caches its Menu_StageResultMenu; the buttons are changed on a later
                        // frame, once the menu reports isDoneLoading.
                        if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.StageResults)
                        {
                            if (stageResultMenu != null)
                            {
                                if (stageResultMenu.isDoneLoading)
                                {
                                    // Each bottom button whose name lacks "home" has its collider
                                    // disabled and its white-box sprite grayed. The home button is
                                    // kept untouched, along with its absolute size, to place the
                                    // hand.
                                    foreach (Transform child in stageResultMenu.transform.FindChild("btn_bottom"))
                                    {
                                        if (!child.name.Contains("home"))
                                        {
                                            child.GetComponent<BoxCollider>().enabled = false;
                                            foreach (Transform subChild in child)
                                            {
                                                if (subChild.name.Contains("spr_whitebox_off"))
                                                {
                                                    subChild.GetComponent<UISlicedSprite>().color = Color.gray;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            homeButton = child.gameObject;
                                            homeButtonSize = (Vector3)UIUtils.GetWidgetAbsoluteDimensions(child.gameObject);
                                        }
                                    }
                                    TutorialManager.Instance.ShowTutorialText(true, false, true);

                                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                                    tweenHand.enabled = false;
                                    // The hand is halved in size and parked a third of the button
                                    // width to the right of the home button's position, with the
                                    // tween off; the SelectHome swap then alternates the point and
                                    // tap sprites.
                                    TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3(0.50f, 0.50f, 1);
                                    TutorialManager.Instance.tutorialHand.transform.position = homeButton.transform.position + new Vector3(homeButtonSize.x / 3, 0, 0);
                                    TutorialSteps.IncTutorialProgress();

                                    step = Steps.SelectHome;
                                }
                            }
                            else
                            {
                                stageResultMenu = MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_StageResultMenu>();
                            }
                        }
                        break;
                    }
                case Steps.WaitForClick:
                    {
                        // A touch counts only in the frame it begins; with no touches, the mouse
                        // is checked instead and counts while held. Either way the home button's
                        // collider is switched back on.
                        if (Input.touchCount > 0)
                        {
                            if (Input.GetTouch(0).phase == TouchPhase.Began)
                            {
                                TutorialManager.Instance.HideTutorialText();
                                TutorialManager.Instance.ShowTutorialText(true, false, true);
                                UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                                tweenHand.enabled = false;
                                homeButton.GetComponent<Collider>().enabled = true;
                                step = Steps.SelectHome;
                            }
                        }
                        else
                        {
                            if(Input.GetMouseButton(0))
                            {
                                TutorialManager.Instance.HideTutorialText();
                                TutorialManager.Instance.ShowTutorialText(true, false, true);
                                UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                                tweenHand.enabled = false;
                                homeButton.GetComponent<Collider>().enabled = true;
                                step = Steps.SelectHome;
                            }
                        }
                        break;
                    }
                case Steps.SelectHome:
                    {
                        if (goHome)
                        {
                            TutorialManager.Instance.HideTutorialText();
                            step = Steps.DONE;
                        }
                        break;
                    }
                case Steps.DONE:
                    {
                        // DONE repeats every frame once reached; each pass hides the text and
                        // resets the hand and the arrow's child scale and rotation, so repeating
                        // it leaves the same state.
                        TutorialManager.Instance.HideTutorialText();
                        tweenHand.enabled = false;
                        TutorialManager.Instance.tutorialArrow.transform.GetChild(0).localScale = new Vector3(63, 86, 1);
                        TutorialManager.Instance.tutorialArrow.transform.rotation = new Quaternion(0, 0, 0, 1);

                        isDone = true;
                        break;
                    }
			}
		}

        // Hides the instructions while the hand is running if play is paused by something other
        // than a lesson, or if the step is NormalPlay.
        if (((playerLocomotion.isPause() && !tutorialPause)
                                        || (step == Steps.NormalPlay))
            && tweenHand.enabled)
        {
            // if paused but the tutorial shouldn't be showing, hide it
            tweenHand.enabled = false;
            TutorialManager.Instance.HideTutorialText();
        }
        else if (step != Steps.NormalPlay
                 && step != Steps.Unpause
                 && step != Steps.GetOutOfTrigger
				 && step != Steps.DisableResultUI
                 && step != Steps.SelectHome
                 && step != Steps.WaitForClick
                 && step != Steps.DONE
                 && !tweenHand.enabled)
		{
            // if unpaused but should be paused, then fix it
            if ((canEnterWallHit && areaCount == 8)
                || (canEnterWallClimb && areaCount == 12)
                || areaCount == 10
                || areaCount < 8)
            {
                // Restores the hand and text in a lesson step whose hand is off, but only where
                // the lesson would show it: climb-over (8) needs canEnterWallHit, climb (12) needs
                // canEnterWallClimb, and tuck roll (10) or anything below 8 always qualifies. For
                // example, ClimbText waiting at 12 with canEnterWallClimb false stays hidden.
                tweenHand.enabled = true;
                TutorialManager.Instance.ShowTutorialText(false, false, false);
                UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);
            }
        }
        
        // skip to home tutorial
        if (playerLocomotion.InFinishTrigger() && !doOnce)
        {
            // doOnce makes this fire only on the first frame in the finish trigger. From any step
            // it jumps to the results lesson, skipping any lessons not yet shown.
            doOnce = true;
            tweenHand.enabled = false;
            step = Steps.DisableResultUI;
        }
	}
}	
