/*
 * Runs the player's forward running along the z axis as one state among the PlayerLocomotion
 * states, with its own Jog, Run, SlowingDown and Turn sub-states. The constructor loads and
 * registers the clips and picks a normal or fast clip set. Enter resets the per-run fields and
 * chooses jog or run from the incoming velocity. Update then runs every frame: it steps the
 * sub-state machine, sets the move direction, detects falls and ramps, and maps swipes to turns,
 * jumps, surf or slide. Collided and the swipe handlers ask PlayerLocomotion for other states,
 * DoMove resolves those requests, and Exit reports the distance run to the achievements.
 */
using UnityEngine;
using NinjaWarriorClassLib.Achievements;
using Ixnonex.NinjaWarrior;

public class LocomotionRun : LocomotionBase
{
    /// <summary>
    /// clipRun and clipJog are the active pair; SetupRunAnims points them at either the Normal or
    /// the Fast clips.
    /// </summary>
    private AnimationClip clipRun;
    private AnimationClip clipJog;
    private AnimationClip clipRunNormal;
    private AnimationClip clipJogNormal;
    private AnimationClip clipRunFast;
    private AnimationClip clipJogFast;
    private AnimationClip clipTurn;
    private AnimationClip clipSlowDown;
    private AnimationClip clipRunUp;
    private AnimationClip clipJogUp;
    /// <summary>
    /// Cached animation states of the active clips, so Update can scale their playback speed each
    /// frame.
    /// </summary>
    private AnimationState clipRunState;
    private AnimationState clipJogState;

    /// <summary>
    /// Seconds used to brake from currentSpeed to zero when stopping.
    /// </summary>
    private float slowDownTime = 0.5f;

    /// <summary>
    /// Seconds used to brake before a turn: at currentSpeed 20, runSpeed falls by 20 / 0.25 = 80
    /// per second, so it reaches zero in about 0.25 s.
    /// </summary>
    private float turnAroundTime = 0.25f;

    private float speedMaxRun;
    private float speedMaxJog;
    private float runSpeed;
    private float currentSpeed;
    /// <summary>
    /// Divisor from runSpeed to animation playback speed: at runSpeed 15 and scale 15, the clips
    /// play at 1.0.
    /// </summary>
    private float speedScale = 15.0f;

    /// <summary>
    /// Counts seconds spent in Jog; once it reaches timeToMaxSpeed, which SetupRunAnims sets to the
    /// jog clip's length, the state switches to Run.
    /// </summary>
    private float runTime;
    private float timeToMaxSpeed = 0.5f;
    private float exitSpeed;
    /// <summary>
    /// Target speed while the run-up-ramp clip plays, set in Enter to 75% of speedMaxRun.
    /// </summary>
    private float speedUpRamp;

    /// <summary>
    /// Local position at Enter; Exit measures the distance run from it.
    /// </summary>
    private Vector3 runningStartPoint;

    private Vector3 initialVelocity = Vector3.zero;

    /// <summary>
    /// True means moving toward negative z.
    /// </summary>
    private bool runLeft = false;
    /// <summary>
    /// Set through KeepSpeed before entering, so that Enter keeps the incoming speed; Exit clears
    /// it.
    /// </summary>
    private bool startRun = false;
    /// <summary>
    /// Chooses between the stop branch and the turn branch of SlowingDown.
    /// </summary>
    private bool isStopping = false;

    private Vector3 movDir = Vector3.zero;

    private AnimationEvent turnAroundEvent;

    /// <summary>
    /// Fetched lazily in Enter and used at the start of Update, so Update needs Enter to have run
    /// once.
    /// </summary>
    LocomotionVault vaultState;

    enum States 
    {
        Jog,
        Run,
        SlowingDown,
        Turn
    }

    private States state;

    /// <summary>
    /// Set when a turn finishes on a ramp and Surf is requested from there; it blocks the
    /// down-swipe surf until the next Enter.
    /// </summary>
    private bool forceSurf;

    /// <summary>
    /// onRamp is the surf-trigger test for this frame; onRampLastFrame keeps last frame's value so
    /// the entry edge can be detected.
    /// </summary>
    private bool onRamp;
    private bool onRampLastFrame;

    /// <summary>
    /// Baseline height: dropping more than 0.1 below it off a ramp requests Fall.
    /// </summary>
    private float initY;

    // ctor
    public LocomotionRun(PlayerLocomotion playerLocomotion, TouchInput touchInput, float jogSpeed, float runSpeed) : base(playerLocomotion, touchInput)
    {
        clipRunNormal = (AnimationClip)Resources.Load("Animations/Old/NW_run_001", typeof(AnimationClip));
        clipJogNormal = (AnimationClip)Resources.Load("Animations/Old/NW_jog_001", typeof(AnimationClip));
        clipRunFast = (AnimationClip)Resources.Load("Animations/Old/NW_run_boost_001", typeof(AnimationClip));
        clipJogFast = (AnimationClip)Resources.Load("Animations/Old/NW_jog_boost_001", typeof(AnimationClip));
        clipTurn = (AnimationClip)Resources.Load("Animations/Old/NW_turn_around_001", typeof(AnimationClip));
        clipSlowDown = (AnimationClip)Resources.Load("Animations/Old/NW_slow_down_001", typeof(AnimationClip));
        clipJogUp = (AnimationClip)Resources.Load("Animations/Old/NW_upramp_jog_001", typeof(AnimationClip));
        clipRunUp = (AnimationClip)Resources.Load("Animations/Old/NW_upramp_run_001", typeof(AnimationClip));

        // SetupRunAnims at the end indexes AnimationComponent by clip name, so it runs after these
        // registrations.
        playerLocomotion.AddAnimationClip(clipRunNormal);
        playerLocomotion.AddAnimationClip(clipJogNormal);
        playerLocomotion.AddAnimationClip(clipRunFast);
        playerLocomotion.AddAnimationClip(clipJogFast);
        playerLocomotion.AddAnimationClip(clipTurn);
        playerLocomotion.AddAnimationClip(clipSlowDown);
        playerLocomotion.AddAnimationClip(clipRunUp);
        playerLocomotion.AddAnimationClip(clipJogUp);

        this.speedMaxJog = jogSpeed * 1.0f;
        this.speedMaxRun = runSpeed * 1.0f;

        SetupRunAnims();
    }

    // Actions to take when exiting one state and entering this one
    public override LocomotionBase DoMove(LocomotionStates newMove)
    {
        // A planned stop reaches Idle from SlowingDown; any other Idle request, such as a wall hit
        // from Collided, marks the idle state as a wall hit.
        if (newMove == LocomotionStates.Idle)
        {
            if (state != States.SlowingDown)
            {
                LocomotionIdle idleState = (LocomotionIdle)playerLocomotion.GetLocomotionState(LocomotionStates.Idle);
                idleState.SetWallHit(true);
            }

            return playerLocomotion.GetLocomotionState(LocomotionStates.Idle);
        }
        if (newMove == LocomotionStates.Jump)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Jump);
        }
        if (newMove == LocomotionStates.Fall)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Fall);
        }
        if (newMove == LocomotionStates.BalanceLog)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.BalanceLog);
        }
        if (newMove == LocomotionStates.Ragdoll)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Ragdoll);
        }
        if (newMove == LocomotionStates.Cutscene)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Cutscene);
        }
        if (newMove == LocomotionStates.WallClimb)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.WallClimb);
        }
        if (newMove == LocomotionStates.Vault)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Vault);
        }
        if (newMove == LocomotionStates.Slide)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Slide);
        }
        if (newMove == LocomotionStates.Surf)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Surf);
        }
        if (newMove == LocomotionStates.Trampoline)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Trampoline);
        }
        if (newMove == LocomotionStates.RopeSwing)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.RopeSwing);
        }
        if (newMove == LocomotionStates.RopeClimb)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.RopeClimb);
        }

        // Requests not listed above give null.
        return null;
    }

    public override bool Enter()
    {
        // The event is added to the turn clip only once per instance. At time 0 it fires as the
        // turn clip starts, and DontRequireReceiver means a missing handler raises no error.
        if (turnAroundEvent == null)
        {
            turnAroundEvent = new AnimationEvent();
            turnAroundEvent.functionName = "TurnAroundEvent";
            turnAroundEvent.messageOptions = SendMessageOptions.DontRequireReceiver;
            turnAroundEvent.time = 0;
            playerLocomotion.AnimationComponent[clipTurn.name].clip.AddEvent(turnAroundEvent);
        }

        if (vaultState == null)
        {
            vaultState = (LocomotionVault)playerLocomotion.GetLocomotionState(LocomotionStates.Vault);
        }

        runLeft = false;
        currentSpeed = 0.0f;
        isStopping = false;
        runTime = 0.0f;
        onRampLastFrame = false;
        onRamp = false;
        forceSurf = false;

        // Captured before the reset below, because it decides between the jog and run starts.
        initialVelocity = playerLocomotion.GetVelocity();

        runSpeed = speedMaxJog;

        state = States.Jog;

        // Direction comes from facing: positive forward.z runs right, negative runs left, and zero
        // keeps runLeft false.
        if (playerLocomotion.transform.forward.z > 0f)
        {
            runLeft = false;
        }
        else if (playerLocomotion.transform.forward.z < 0f)
        {
            runLeft = true;
        }

        initY = playerLocomotion.transform.position.y;

        movDir = Vector3.zero;

        // On a kept-speed entry the incoming |z| speed is kept, and setting runTime to
        // timeToMaxSpeed skips the jog ramp.
        if (startRun)
        {
            playerLocomotion.CrossFadeAnimationClip(clipRun, 0.25f);
            runSpeed = Mathf.Abs(initialVelocity.z);
            runTime = timeToMaxSpeed;
            state = States.Run;
        }
        else
        {
            runSpeed = speedMaxJog;

            // Incoming speed within 0.1 of run speed goes straight to Run: with speedMaxRun 20 and
            // z velocity -19.95, |19.95 - 20| = 0.05.
            if (Mathf.Abs(Mathf.Abs(initialVelocity.z) - speedMaxRun) < 0.1f)
            {
                playerLocomotion.CrossFadeAnimationClip(clipRun, 0.25f);

                runSpeed = speedMaxRun;
                state = States.Run;
                runTime = timeToMaxSpeed;
            }
            else if (Mathf.Abs(Mathf.Abs(initialVelocity.z) - speedMaxJog) < 0.1f)
            {
                playerLocomotion.CrossFadeAnimationClip(clipJog, 0.25f);
                state = States.Jog;
                runSpeed = speedMaxJog;
            }
            else
            {
                // Any other incoming speed starts jogging with a shorter 0.1 s blend.
                playerLocomotion.CrossFadeAnimationClip(clipJog, 0.1f);
                state = States.Jog;
                runSpeed = speedMaxJog;
            }

        }

        speedUpRamp = speedMaxRun * 0.75f;

        ControllerColliderHit hit = playerLocomotion.GetControllerHit();

        // Start of the distance that Exit reports.
        runningStartPoint = playerLocomotion.transform.localPosition;

        // Returns false in every case.
        return false;
    }

    // Update all continuous checks and actions to implement movement we want
    public override void Update()
    {
        vaultState.CheckVaulting();

        // Both clips are scaled together, so a blend between them stays in step with runSpeed.
        clipJogState.speed = runSpeed / speedScale;
        clipRunState.speed = runSpeed / speedScale;

        Vector3 floorNormal = playerLocomotion.GetGroundNormal();

        onRampLastFrame = onRamp;
        onRamp = playerLocomotion.InSurfTrigger();

        // On the frame the player enters a ramp, the up-ramp clip for the current sub-state is
        // blended in. While the player stays off the ramp, a run-up clip that is still playing is
        // blended back to clipRun.
        if (!onRampLastFrame)
        {
            if (onRamp)
            {
                if (state == States.Run && !playerLocomotion.IsAnimationPlaying(clipRunUp))
                {
                    playerLocomotion.CrossFadeAnimationClip(clipRunUp, 0.1f);
                }
                else if (state == States.Jog && !playerLocomotion.IsAnimationPlaying(clipJogUp))
                {
                    playerLocomotion.CrossFadeAnimationClip(clipJogUp, 0.1f);
                }
            }
            else if (playerLocomotion.IsAnimationPlaying(clipRunUp) && !playerLocomotion.IsAnimationPlaying(clipRun))
            {
                playerLocomotion.CrossFadeAnimationClip(clipRun, 0.1f);
            }
        }

        switch (state)
        {
            // Jog at jog speed for 'timeToMaxSpeed', then switch to running
            case States.Jog:
                // runTime keeps counting in Jog, and it is not reset when the state switches to
                // Run.
                runSpeed = speedMaxJog;

                if (runTime < timeToMaxSpeed)
                {
                    runSpeed = speedMaxJog;
                    runTime += Time.deltaTime;
                }
                else
                {
                    playerLocomotion.CrossFadeAnimationClip(clipRun, 0.5f);
                    state = States.Run;
                }

                break;

            // Holds the max run speed, easing down towards it when faster, and towards the ramp speed
            // while running up a ramp
            case States.Run:
                if (!playerLocomotion.IsAnimationPlaying(clipRunUp))
                {
                    // Below max the speed snaps up to max. Above max it decays at rate 3 per
                    // second: at runSpeed 30, max 20 and dt 0.02, it becomes 30 - 10 * 3 * 0.02 =
                    // 29.4.
                    if (runSpeed <= speedMaxRun)
                    {
                        runSpeed = speedMaxRun;
                    }
                    else
                    {
                        runSpeed -= ((runSpeed - speedMaxRun) * 3.0f) * Time.deltaTime;
                    }
                }
                else
                {
                    // While the run-up clip plays, speed eases toward speedUpRamp at rate 5 per
                    // second, from above or below.
                    runSpeed -= ((runSpeed - speedUpRamp) * (5.0f * Time.deltaTime));
                }

                break;

            // The character is slowing down either to turn around or to stop completely
            // Once speed nearly reaches 0f, the state is:
            //      turn  - enter turn state
            //      stop  - enter idle state
            case States.SlowingDown:
                
                if (!isStopping)
                {
                    // Linear braking sized from the speed captured when the swipe began, not from
                    // the current speed.
                    runSpeed -= Time.deltaTime * (currentSpeed / turnAroundTime);
                }
                else
                {
                    runSpeed -= Time.deltaTime * (currentSpeed / slowDownTime);
                }

                // The swipe has already flipped runLeft, so the sign here is inverted and the
                // player keeps moving the old way while braking. With isStopping the sign is
                // flipped back to follow runLeft.
                if (!runLeft)
                {
                    movDir = new Vector3(0, -Globals.gravity * 0.5f, -runSpeed);
                }
                else
                {
                    movDir = new Vector3(0, -Globals.gravity * 0.5f, runSpeed);
                }

                if (isStopping)
                {
                    movDir.z *= -1.0f;
                }

                // Below 0.05 the player either enters Turn or, when stopping, requests Idle.
                if (runSpeed < 0.05f)
                {
                    if (!isStopping)
                    {
                        state = States.Turn;
                    }
                    else
                    {
                        isStopping = false;
                        playerLocomotion.RequestState(LocomotionStates.Idle);
                    }
                }

                break;

            // The character has stopped and is turning to run into the right direction.  Once run out of animation,
            // the state is Jog.
            case States.Turn:
                // Turn waits for the turn clip to finish. Then it rotates 180° about y and resets
                // runTime, so the jog ramp starts over in the new direction.
                if (!playerLocomotion.IsAnimationPlaying(clipTurn))
                {
                    runSpeed = speedMaxJog;
                    runTime = 0;
                    playerLocomotion.transform.Rotate(new Vector3(0, 180, 0));
                    playerLocomotion.PlayAnimationClip(clipJog);

                    // A turn that ends on a ramp requests Surf with extra arguments and sets
                    // forceSurf.
                    if (onRamp)
                    {
                        playerLocomotion.RequestState(LocomotionStates.Surf, false, 10);
                        forceSurf = true;
                    }

                    state = States.Jog;
                }
                break;
        }

        // Set movement direction based on the Jogging/Running speed
        if (state != States.SlowingDown)
        {
            if (!runLeft)
            {
                movDir = new Vector3(0, -Globals.gravity * 0.5f, runSpeed);
            }
            else
            {
                movDir = new Vector3(0, -Globals.gravity * 0.5f, -runSpeed);
            }
        }

        playerLocomotion.SetMoveDir(movDir);

        // Off a ramp, dropping more than 0.1 below initY requests Fall. The added 0.2 × gravity
        // changes the y part from -0.5 × gravity to -0.3 × gravity.
        if (!onRamp)
        {
            if (initY > playerLocomotion.transform.position.y + 0.1f)
            {
                playerLocomotion.RequestState(LocomotionStates.Fall);

                movDir += new Vector3(0, Globals.gravity - (Globals.gravity * 0.8f), 0);
                playerLocomotion.SetMoveDir(movDir);
            }
        }
        else
        {
            // On a ramp the baseline follows the player's height, so climbing or descending a ramp
            // never triggers Fall.
            initY = playerLocomotion.transform.position.y;
        }

        switch (touchInput.swipeCurrent)
        {
            // right
            case TouchInput.Swipes.Right:
                // A right swipe acts only while running left, and only once the local y angle is
                // within 0.5 of 180°, so a turn in progress can't be restarted. If |z velocity| >
                // 0.1 the player first brakes through SlowingDown; otherwise it turns at once.
                // Inside a surf trigger it goes straight to Turn without flipping runLeft.
                if (runLeft)
                {
                    if (!playerLocomotion.InSurfTrigger())
                    {
                        if (Vector3.Distance(playerLocomotion.transform.localEulerAngles, new Vector3(0f, 180f, 0f)) < 0.5f)
                        {
                            runLeft = false;

                            if (playerLocomotion.GetVelocity().z > 0.1f || playerLocomotion.GetVelocity().z < -0.1f)
                            {
                                state = States.SlowingDown;
                                currentSpeed = runSpeed;

                                playerLocomotion.PlayAnimationClip(clipTurn);
                            }
                            else
                            {
                                state = States.Turn;
                            }                            
                        }
                    }
                    else
                    {
                        state = States.Turn;
                    }

                    // Clearing the swipe makes it act on one frame only. Swipes in the direction
                    // already being run are left alone.
                    touchInput.Clear();
                }

                break;

            // left
            case TouchInput.Swipes.Left:
                // Mirror of the right swipe: this one needs a y angle near 0°.
                if (!runLeft)
                {
                    if (!playerLocomotion.InSurfTrigger())
                    {
                        if (Vector3.Distance(playerLocomotion.transform.localEulerAngles, Vector3.zero) < 0.5f)
                        {
                            runLeft = true;
                            
                            if (playerLocomotion.GetVelocity().z > 0.1f || playerLocomotion.GetVelocity().z < -0.1f)
                            {
                                state = States.SlowingDown;
                                currentSpeed = runSpeed;

                                playerLocomotion.PlayAnimationClip(clipTurn);
                            }
                            else
                            {
                                state = States.Turn;
                            }                            
                        }
                    }
                    else
                    {
                        state = States.Turn;
                    }

                    touchInput.Clear();
                }
                break;

            // up
            case TouchInput.Swipes.Up:
                // Jump only starts on the ground and from Jog or Run, never while braking or
                // turning.
                if (playerLocomotion.OnGround())
                {
                    if (state == States.Jog || state == States.Run)
                    {
                        IxnonexDebug.Log("Jump!!!");
                        playerLocomotion.RequestState(LocomotionStates.Jump);
                    }
                }

                break;

            // down
            case TouchInput.Swipes.Down:
                if (state == States.Jog || state == States.Run)
                {
                    // Inside a surf trigger the player is turned half a turn (Mathf.PI radians)
                    // about world up before Surf is requested, unless a post-turn surf already
                    // forced it. Outside the trigger, a down swipe slides.
                    if (playerLocomotion.InSurfTrigger() && !forceSurf)
                    {
                        IxnonexDebug.Log("Surf!!!");
                        playerLocomotion.transform.RotateAround(Vector3.up, Mathf.PI);
                        playerLocomotion.RequestState(LocomotionStates.Surf);
                        playerLocomotion.StoreCollider(playerLocomotion.GetSurfCollider());
                    }
                    else if (!playerLocomotion.InSurfTrigger())
                    {
                        IxnonexDebug.Log("Slide!!!");
                        playerLocomotion.RequestState(LocomotionStates.Slide);
                    }
                }
                break;
        }
    }

    // Actions to take when continuing to the next state
    public override bool Exit()
    {
        // Read by the next state through GetExitSpeed.
        exitSpeed = Mathf.Abs(playerLocomotion.GetVelocity().z);

        // Net z displacement since Enter, truncated: 12.7 counts as 12. A run that turned back
        // counts only its net distance.
        int amount = (int)Mathf.Abs(playerLocomotion.transform.localPosition.z - runningStartPoint.z);
        AchievementManager.Instance.OnAchievementAction(AchievementType.RunDistance, amount);
        AchievementManager.Instance.OnAchievementAction(AchievementType.RunTotal, amount);
        
        // KeepSpeed affects only the next entry.
        startRun = false;

        return false;
    }

    public override void Collided(ControllerColliderHit hit)
    {
        if (hit.collider.gameObject.tag == "GameplayBalanceLog")
        {
            GameDataBalanceLog log = hit.gameObject.GetComponent<GameDataBalanceLog>();

            // Logs already past half completion are ignored. Hitting a log from at or below its y
            // position marks the BalanceLog entry as from the side.
            if (log.GetLogCompletion() < 0.5f)
            {
                if(playerLocomotion.transform.position.y <= hit.collider.gameObject.transform.position.y)
                {
                    LocomotionBalanceLog state = (LocomotionBalanceLog)playerLocomotion.GetLocomotionState(LocomotionStates.BalanceLog);
                    state.SetFromSide(true);
                }

                IxnonexDebug.Log("Hit GameplayBalanceLog! " + hit.collider.gameObject.name);
                playerLocomotion.RequestState(LocomotionStates.BalanceLog);
                playerLocomotion.StoreControllerHit(hit);
            }
        }
        else if (hit.collider.gameObject.tag == "GameplayTrampoline")
        {
            IxnonexDebug.Log("Hit TRAMPOLINE! " + hit.collider.gameObject.name);
            playerLocomotion.RequestState(LocomotionStates.Trampoline, true);
            playerLocomotion.StoreControllerHit(hit);
        }
        else if (hit.collider.gameObject.tag == "GameplayRopeSwing")
        {
            IxnonexDebug.Log("Hit Rope! " + hit.collider.gameObject.name);
            playerLocomotion.RequestState(LocomotionStates.RopeSwing);
            playerLocomotion.StoreControllerHit(hit);
        }
        else if (hit.collider.gameObject.tag == "GameplayRopeClimb")
        {
            IxnonexDebug.Log("Hit ROPECLIMB! " + hit.collider.gameObject.name);
            playerLocomotion.RequestState(LocomotionStates.RopeClimb);
            playerLocomotion.StoreControllerHit(hit);
        }
        else if (hit.normal.z == 1.0f || hit.normal.z == -1.0f)
        {
            if (state != States.Turn)
            {
                IxnonexDebug.Log("Hit Wall! " + hit.collider.gameObject.name);
                playerLocomotion.RequestState(LocomotionStates.Idle);
                playerLocomotion.StoreControllerHit(hit);
            }
        }
    }

    public float GetSpeedJog()
    {
        return speedMaxJog;
    }

    public void SetSpeedJog(float newSpeed)
    {
        speedMaxJog = newSpeed;
    }

    public float GetSpeedRun()
    {
        return speedMaxRun;
    }

    /// <summary>
    /// Run speed decides the clip set, so the animations are rebuilt; SetSpeedJog doesn't rebuild
    /// them.
    /// </summary>
    public void SetSpeedRun(float newSpeed)
    {
        speedMaxRun = newSpeed;
        SetupRunAnims();
    }

    public float GetExitSpeed()
    {
        return exitSpeed;
    }

    /// <summary>
    /// Must be called before Enter to take effect.
    /// </summary>
    public void KeepSpeed(bool keepSpd)
    {
        startRun = keepSpd;
    }

    private void SetupRunAnims()
    {
        clipRun = clipRunNormal;
        clipJog = clipJogNormal;
        speedScale = 15.0f;

        // Above 24 the fast clips are used with scale 23: with speedMaxRun 25, a runSpeed of 23
        // plays at 1.0.
        if (speedMaxRun > 24.0f)
        {
            clipRun = clipRunFast;
            clipJog = clipJogFast;
            speedScale = 23.0f;
        }

        // The jog-to-run switch waits one full jog clip.
        timeToMaxSpeed = clipJog.length;

        clipJogState = playerLocomotion.AnimationComponent[clipJog.name];
        clipRunState = playerLocomotion.AnimationComponent[clipRun.name];
    }

    /// <summary>
    /// Returns whichever run clip SetupRunAnims last chose.
    /// </summary>
    public AnimationClip ClipRun()
    {
        return clipRun;
    }

    public AnimationClip ClipJog()
    {
        return clipJog;
    }
}
