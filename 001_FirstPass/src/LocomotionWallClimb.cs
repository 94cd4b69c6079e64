/*
 * Runs a player character's wall climb. Enter snaps the character toward the nearest step of the
 * wall trigger's box collider and plays an entry clip. Update then runs a small state machine in
 * which swipes move it up or down one step, jump it off the wall, or drop it into a fall. Each
 * phase is timed by its animation clip: movement is applied every frame while a clip plays, and
 * the next phase is chosen when the clip ends. Enter must run before Update and OnDrawGizmos,
 * because it sets the wall, collider, step count, speeds and entry offset they read. The climb
 * ends by requesting Run, Fall or a rope state from the owning controller, and Exit then clears
 * input and the camera offset.
 */
using UnityEngine;
using NinjaWarriorClassLib.Achievements;

public class LocomotionWallClimb : LocomotionBase
{
    /// <summary>
    /// Phases of the climb. Release has no case in Update and the swipe checks only run in Idle, so
    /// once Release is set this class moves nothing until the controller switches state.
    /// </summary>
    private enum States {
        In,
        Idle,
        Climb,
        ClimbDown,
        Out,
        JumpOut,
        Jump,
        Release
    }

    private AnimationClip clipWallClimb;
    private AnimationClip clipWallClimbOut;
    private AnimationClip clipWallClimbIn;
    private AnimationClip clipFallClimbIn;
    private AnimationClip clipWallClimbIdle;
    private AnimationClip clipWallClimbDown;
    private AnimationClip clipWallClimbJump;
    private AnimationClip clipWallClimbJumpOut;
    private AnimationClip clipWallKneeIn;
    private AnimationClip clipWallKneeOut;
    /// <summary>
    /// Entry and exit clips chosen by Enter, so that the In and Out phases wait on whichever clip
    /// is actually playing.
    /// </summary>
    private AnimationClip clipWallInUse;
    private AnimationClip clipWallOutUse;

    private float climbDistance = 2.0f;
    private float climbSpeed;

    private GameObject wallObject;
    private float wallClimbDistance;
    /// <summary>
    /// Wall data multiplier times the player's strength factor. It sets the playback speed of the
    /// climb clips and scales the climb speeds, so the motion keeps pace with the faster or slower
    /// clip.
    /// </summary>
    private float wallClimbMult = 1.0f;

    /// <summary>
    /// Offset from the character to the entry target, spread over inTranslationTime. At 0.1 s the
    /// speed is 1 / 0.1 = 10 per second, so the whole offset is covered in about 0.1 s.
    /// </summary>
    private Vector3 inTranslation;
    private float inTranslationTime;
    private float inTranslationSpeed;

    private float ledgeOffsetZ;

    /// <summary>
    /// Same scheme as the entry offset, spread over the length of the climb-out clip.
    /// </summary>
    private Vector3 outTranslation;
    private float outTranslationTime;
    private float outTranslationSpeed;

    private bool autoLedgeGrab;
    private BoxCollider wallCollider;

    /// <summary>
    /// Vertical jump speed. It starts at 0.75 of jumpSpeedMax and gravity lowers it every frame.
    /// jumpSpeedMax is also used unchanged as the horizontal speed.
    /// </summary>
    private float jumpSpeedCurrent;
    private float jumpSpeedMax;

    /// <summary>
    /// Steps are counted downward from the collider's transform y, one wallStepsHeight apart.
    /// stepCount is the current step index (smaller is higher) and maxSteps is the lowest step.
    /// </summary>
    private float wallStepsHeight;
    private int stepCount;
    private bool isFromRight;
    private bool isFromFall;

    private float climbDownSpeed;
    private int maxSteps;

    private States state;

    /// <summary>
    /// Entry target, used only for drawing gizmos.
    /// </summary>
    private Vector3 testHeightPoint = Vector3.zero;
    private bool clearCollider = true;

    /// <summary>
    /// Loads each clip from Resources and registers it with the controller, so later calls can play
    /// or cross-fade it and index the animation component by its name.
    /// </summary>
    public LocomotionWallClimb(PlayerLocomotion playerLocomotion, TouchInput touchInput):
        base(playerLocomotion, touchInput)
    {
        clipWallClimbOut = (AnimationClip)Resources.Load("Animations/Old/NW_climb_out_001", typeof(AnimationClip));
        clipWallClimb = (AnimationClip)Resources.Load("Animations/Old/NW_climb_loop_001", typeof(AnimationClip));
        clipWallClimbIn = (AnimationClip)Resources.Load("Animations/Old/NW_climb_in_001", typeof(AnimationClip));
        clipFallClimbIn = (AnimationClip)Resources.Load("Animations/Old/NW_fall_climb_in_001", typeof(AnimationClip));
        clipWallClimbIdle = (AnimationClip)Resources.Load("Animations/Old/NW_climb_idle_001", typeof(AnimationClip));
        clipWallClimbDown = (AnimationClip)Resources.Load("Animations/Old/NW_climb_down_001", typeof(AnimationClip));
        clipWallClimbJumpOut = (AnimationClip)Resources.Load("Animations/Old/NW_climb_jump_out_001", typeof(AnimationClip));
        clipWallClimbJump = (AnimationClip)Resources.Load("Animations/Old/NW_climb_jump_fall_001", typeof(AnimationClip));
        clipWallKneeIn = (AnimationClip)Resources.Load("Animations/Old/NW_ledge_fail_in_001", typeof(AnimationClip));
        clipWallKneeOut = (AnimationClip)Resources.Load("Animations/Old/NW_ledge_fail_out_001", typeof(AnimationClip));
        playerLocomotion.AddAnimationClip(clipWallClimbOut);
        playerLocomotion.AddAnimationClip(clipWallClimb);
        playerLocomotion.AddAnimationClip(clipWallClimbIn);
        playerLocomotion.AddAnimationClip(clipWallClimbIdle);
        playerLocomotion.AddAnimationClip(clipFallClimbIn);
        playerLocomotion.AddAnimationClip(clipWallClimbDown);
        playerLocomotion.AddAnimationClip(clipWallClimbJumpOut);
        playerLocomotion.AddAnimationClip(clipWallClimbJump);
        playerLocomotion.AddAnimationClip(clipWallKneeIn);
        playerLocomotion.AddAnimationClip(clipWallKneeOut);
    }

    /// <summary>
    /// Lists the transitions allowed out of a wall climb. Each one is answered with the
    /// controller's state object for that move, and any other request gets null.
    /// </summary>
    public override LocomotionBase DoMove(LocomotionStates newMove) {
        if (newMove == LocomotionStates.Fall) { return playerLocomotion.GetLocomotionState(LocomotionStates.Fall); }
        if (newMove == LocomotionStates.LedgeGrab) { return playerLocomotion.GetLocomotionState(LocomotionStates.LedgeGrab); }
        if (newMove == LocomotionStates.WallJump) { return playerLocomotion.GetLocomotionState(LocomotionStates.WallJump); }
        if (newMove == LocomotionStates.Run) { return playerLocomotion.GetLocomotionState(LocomotionStates.Run); }
        if (newMove == LocomotionStates.RopeSwing) { return playerLocomotion.GetLocomotionState(LocomotionStates.RopeSwing); }
        if (newMove == LocomotionStates.RopeSlide) { return playerLocomotion.GetLocomotionState(LocomotionStates.RopeSlide); }
        if (newMove == LocomotionStates.WallClimb) { return playerLocomotion.GetLocomotionState(LocomotionStates.WallClimb); }
        return null;
    }

    /// <summary>
    /// Resets the per-climb fields, works out the step and entry target nearest the character,
    /// chooses the entry clip, and sets the climb speeds. Returns false.
    /// </summary>
    public override bool Enter() {
        playerLocomotion.SetWallClimbExit (true);

        stepCount = 0;
        state = States.In;
        isFromRight = false;
        jumpSpeedCurrent = 0;
        jumpSpeedMax = 0;
        clearCollider = true;

        clipWallOutUse = clipWallClimbOut;

        wallObject = playerLocomotion.wallClimbTrigger.gameObject;
        playerLocomotion.cameraOffsetZ = 2;
        // A wall whose forward points toward negative z sets isFromRight and flips the camera
        // offset to the other side.
        if (wallObject.transform.forward.z < 0) {
            isFromRight = true;
            playerLocomotion.cameraOffsetZ = -2;
        }
        wallCollider = wallObject.GetComponent<BoxCollider>();

        GameDataWallClimb gd = null;

        if (wallObject != null) {
            gd = wallObject.GetComponent<GameDataWallClimb>();
            wallClimbMult = gd.climbSpeedMult;
            autoLedgeGrab = gd.autoLedgeGrab;
            wallStepsHeight = gd.stepHeight;
            jumpSpeedMax = gd.wallJumpSpeed;
        }

        wallClimbMult *= playerLocomotion.strengthFactor;

        // Speeds up or slows down the climb clips so that one clip still covers exactly one step.
        playerLocomotion.AnimationComponent[clipWallClimb.name].speed = wallClimbMult;
        playerLocomotion.AnimationComponent[clipWallClimbDown.name].speed = wallClimbMult;

        Vector3 startPosition = playerLocomotion.transform.localPosition;

        wallStepsHeight = 2.0f;
        wallClimbDistance = wallStepsHeight;

        // The cast binds before the division, so a collider 9.5 high gives (int)9.5 / 2 = 4 steps.
        // The loop checks steps 4 down to 1 and keeps the one whose height is nearest the player.
        // For example, with the top at 10 and the player at 5.2, steps sit at 8, 6, 4 and 2, and
        // step 2 wins at 0.8 away. Step 0 is never tested here, and the strict comparison keeps
        // the lower step when two are equally near.
        int stepsCountCO = (int)wallCollider.bounds.size.y / 2;
        float closestStep = 1000;
        for (int i = stepsCountCO; i > 0; i--) {
            float cornerStepH = wallCollider.transform.position.y - i * wallStepsHeight;
            float cornerDistance = cornerStepH - playerLocomotion.transform.position.y;

            if (Mathf.Abs(cornerDistance) < Mathf.Abs(closestStep)) {
                closestStep = cornerDistance;
                stepCount = i;
            }
        }

        maxSteps = stepsCountCO;

        startPosition.y = wallCollider.transform.position.y - stepCount * wallStepsHeight;

        bool ledgeFrom = false;
        Vector3 ledgeTo = startPosition;

        // If the character's mid-height reaches the wall top, it enters with the knee clips and
        // targets the top itself. Otherwise, if top is within two character heights, it uses the
        // fall entry and targets two heights below the top. For example, with height 2, top 10 and
        // feet at 8.5: 9.5 is below 10 but 12.5 is not, so the target y is 6.
        if (playerLocomotion.transform.position.y + playerLocomotion.GetCharacterController().height / 2.0f >= wallCollider.transform.position.y) {
            ledgeFrom = true;
            clipWallInUse = clipWallKneeIn;
            clipWallOutUse = clipWallKneeOut;

            ledgeTo = wallCollider.transform.position;
            playerLocomotion.CrossFadeAnimationClip(clipWallInUse, 0.25f);
            state = States.In;
        } else if (playerLocomotion.transform.position.y + playerLocomotion.GetCharacterController().height * 2.0f >= wallCollider.transform.position.y) {
            ledgeFrom = true;
            clipWallInUse = clipFallClimbIn;
            ledgeTo.y = wallCollider.transform.position.y - playerLocomotion.GetCharacterController().height * 2.0f;
            playerLocomotion.CrossFadeAnimationClip(clipWallInUse, 0.25f);
            state = States.In;
        }

        // When the chosen step is the lowest and the character is at ledge height, the target is
        // lifted by 0.5.
        if (stepCount == maxSteps) {
            if (playerLocomotion.transform.position.y + playerLocomotion.GetCharacterController().height / 2.0f >= wallCollider.transform.position.y) {
                ledgeTo.y += 0.5f;
            }
        }

        // Turns the character 180 degrees when its facing is opposite its movement along z. The
        // target z is then placed 0.75 on the negative side of the wall or 0.65 on the positive
        // side.
        if (!isFromRight) {
            if (playerLocomotion.GetVelocity().z > 0) {
                if (playerLocomotion.transform.forward.z < 0) {
                    playerLocomotion.transform.Rotate(new Vector3(0, 180, 0));
                }
            }
            ledgeTo.z = wallObject.transform.position.z - 0.75f;
        } else {
            if (playerLocomotion.GetVelocity().z < 0) {
                if (playerLocomotion.transform.forward.z > 0) {
                    playerLocomotion.transform.Rotate(new Vector3(0, 180, 0));
                }
            }
            ledgeTo.z = wallObject.transform.position.z + 0.65f;
        }

        inTranslation = (ledgeTo - playerLocomotion.transform.position);
        // Distance per second that covers one step in one clip. For example, a 2-unit step, a 1 s
        // clip and a multiplier of 1.5 give 3 units/s; the clip then plays in about 0.667 s, which
        // also makes 2 units.
        climbSpeed = wallStepsHeight / clipWallClimb.length * wallClimbMult;
        climbDownSpeed = wallStepsHeight / clipWallClimbDown.length * wallClimbMult;
        testHeightPoint = ledgeTo;

        inTranslationTime = 0.1f;
        inTranslationSpeed = 1.0f / inTranslationTime;

        // Used only when neither ledge branch chose a clip. It picks the plain or the fall entry
        // from the flag set by SetIsFromFall.
        if (!ledgeFrom) {
            if (!isFromFall) {
                clipWallInUse = clipWallClimbIn;
                playerLocomotion.PlayAnimationClip(clipWallClimbIn);
            } else {
                clipWallInUse = clipFallClimbIn;
                playerLocomotion.PlayAnimationClip(clipFallClimbIn);
            }
        }

        // Clears the controller's move direction so that no earlier velocity carries into the
        // climb.
        playerLocomotion.SetMoveDir(Vector3.zero);

        return false;
    }

    public override void Update() {
        switch (state) {
            case States.In: {
                    // Applies one frame's share of the entry offset while the timer is not
                    // negative.
                    if (inTranslationTime >= 0) {
                        playerLocomotion.transform.Translate(inTranslation * inTranslationSpeed * Time.deltaTime, Space.World);
                        inTranslationTime -= Time.deltaTime;
                    }

                    // When the entry clip ends, a wall with autoLedgeGrab and a step within two of
                    // the top goes straight to pulling up onto the ledge. Otherwise the character
                    // waits in Idle.
                    if (!playerLocomotion.IsAnimationPlaying(clipWallInUse)) {
                        if (autoLedgeGrab && stepCount <= 2) {
                            playerLocomotion.PlayAnimationClip(clipWallOutUse);
                            state = States.Out;

                            // The final spot is 0.62 past the wall along its forward axis. The out
                            // offset adds a 0.05 lift on top of that.
                            ledgeOffsetZ = wallObject.transform.forward.z * -0.62f;  

                            outTranslation = wallObject.transform.position + new Vector3(0, 0.05f, -ledgeOffsetZ) - playerLocomotion.transform.position;
                            outTranslationTime = clipWallClimbOut.length;
                            outTranslationSpeed = 1.0f / outTranslationTime;
                        } else {
                            // When tutorial progress is 1, sets canEnterWallClimb on the
                            // tutorial's starting level.
                            if(Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress == 1){
                                TutorialManager.Instance.StartingLevel().canEnterWallClimb = true;
                            }

                            state = States.Idle;
                            playerLocomotion.PlayAnimationClip(clipWallClimbIdle);
                        }
                    }
                }
                break;
            // Idle does nothing here; swipes are read after the switch.
            case States.Idle: {
                }
                break;
            case States.Climb: {
                    // Translate without a Space argument moves along the character's own up axis.
                    Vector3 climbMove = new Vector3(0, climbSpeed, 0);
                    playerLocomotion.transform.Translate(climbMove * Time.deltaTime);

                    if (!playerLocomotion.IsAnimationPlaying(clipWallClimb)) {
                        if (autoLedgeGrab && stepCount <= 2) {
                            state = States.Out;
                            playerLocomotion.PlayAnimationClip(clipWallClimbOut);

                            ledgeOffsetZ = wallObject.transform.forward.z * -0.62f;

                            outTranslation = wallObject.transform.position + new Vector3(0, 0.05f, -ledgeOffsetZ) - playerLocomotion.transform.position;
                            outTranslationTime = clipWallClimbOut.length;
                            outTranslationSpeed = 1.0f / outTranslationTime;
                        } else {
                            // Snaps to the exact step height when the character has drifted 0.05
                            // or more from it, so per-frame movement error does not build up over
                            // several steps.
                            float stepH = 0;
                            stepH = wallCollider.transform.position.y - stepCount * wallStepsHeight;

                            if (Mathf.Abs(playerLocomotion.transform.position.y - stepH) >= 0.05f) {
                                playerLocomotion.transform.position = new Vector3(playerLocomotion.transform.position.x, stepH, playerLocomotion.transform.position.z);
                            }

                            state = States.Idle;
                            playerLocomotion.PlayAnimationClip(clipWallClimbIdle);
                        }
                    }
                }
                break;
            case States.ClimbDown: {
                    Vector3 climbMove = new Vector3(0, -climbDownSpeed, 0);
                    playerLocomotion.transform.Translate(climbMove * Time.deltaTime);

                    if (!playerLocomotion.IsAnimationPlaying(clipWallClimbDown)) {
                        state = States.Idle;
                        playerLocomotion.PlayAnimationClip(clipWallClimbIdle);
                    }
                }
                break;
            case States.JumpOut: {
                    // Waits until the jump-out clip has fully played, then starts the jump and
                    // applies its first frame of movement at once.
                    if (playerLocomotion.AnimationComponent[clipWallClimbJumpOut.name].normalizedTime >= 1) {
                        playerLocomotion.PlayAnimationClip(clipWallClimbJump);
                        state = States.Jump;
                        UpdateJump();
                    }
                }
                break;
            case States.Jump: {
                    UpdateJump();
                }
                break;
            case States.Out: {
                    if (outTranslationTime >= 0) {
                        playerLocomotion.transform.Translate(outTranslation * outTranslationSpeed * Time.deltaTime, Space.World);
                        outTranslationTime -= Time.deltaTime;
                    }

                    // When the out clip ends, the character is placed exactly on the ledge spot
                    // and Run is requested. Release then stops this class from moving anything
                    // further.
                    if (!playerLocomotion.IsAnimationPlaying(clipWallOutUse)) {
                        playerLocomotion.transform.position = wallObject.transform.position + new Vector3(0, 0, -ledgeOffsetZ);
                        playerLocomotion.RequestState(LocomotionStates.Run, false);
                        state = States.Release;
                    }
                }
                break;
        }

        if (state == States.Idle) {
            // Climbing up is allowed only from step 3 or lower. Stepping from 3 to 2 lets an
            // autoLedgeGrab wall pull the character out when the clip ends; otherwise it stays
            // idle at step 2, where further up swipes are cleared without moving.
            if (touchInput.swipeCurrent == TouchInput.Swipes.Up)  {
                climbDistance = wallStepsHeight;

                if (stepCount > 2) {
                    stepCount--;
                    playerLocomotion.PlayAnimationClip(clipWallClimb);
                    wallClimbDistance -= climbDistance;
                    state = States.Climb;
                }
                touchInput.Clear();
            } else if (touchInput.swipeCurrent == TouchInput.Swipes.Down) {
                // At the lowest step, a down swipe drops off instead: the character is set just
                // above the step height, given an upward move direction, and Fall is requested.
                if (stepCount < maxSteps) {
                    stepCount++;
                    playerLocomotion.PlayAnimationClip(clipWallClimbDown);
                    wallClimbDistance += climbDistance;
                    state = States.ClimbDown;
                } else {
                    float stepH = wallCollider.transform.position.y - stepCount * wallStepsHeight;
                    playerLocomotion.transform.localPosition = new Vector3(playerLocomotion.transform.localPosition.x, stepH + 0.01f, playerLocomotion.transform.localPosition.z);

                    playerLocomotion.SetMoveDir(new Vector3(0, 1, 0));
                    playerLocomotion.SetWallClimbExit(true);
                    playerLocomotion.RequestState(LocomotionStates.Fall, false);
                }
                touchInput.Clear();
            } else if ((touchInput.swipeCurrent == TouchInput.Swipes.Right && playerLocomotion.transform.forward.z < 0) || (touchInput.swipeCurrent == TouchInput.Swipes.Left && playerLocomotion.transform.forward.z > 0)) {
                DoJump();
            }
        }
    }

    /// <summary>
    /// Turns the character to face away from the wall: a wall facing +z gives a yaw of 180, which
    /// faces -z. Then it starts the jump-out clip with 0.75 of the full vertical speed.
    /// </summary>
    private void DoJump() {
        if (wallObject.transform.forward.z > 0) {
            playerLocomotion.transform.rotation = Quaternion.Euler(0, 180, 0);
        } else {
            playerLocomotion.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
        playerLocomotion.PlayAnimationClip(clipWallClimbJumpOut);
        jumpSpeedCurrent = jumpSpeedMax * 0.75f;
        state = States.JumpOut;
    }

    /// <summary>
    /// Runs every jump frame. Gravity lowers the vertical speed while the horizontal speed stays at
    /// jumpSpeedMax away from the wall. For example, a max of 8 starts at 6, and gravity 20 over a
    /// 0.02 s frame leaves 5.6. When the jump clip ends, Fall is requested.
    /// </summary>
    private void UpdateJump() {
        Vector3 jumpDir = wallObject.transform.forward * -1;

        jumpSpeedCurrent -= Ixnonex.NinjaWarrior.Globals.gravity * Time.deltaTime;

        playerLocomotion.ClearCollider();

        Vector3 jumpMove = new Vector3(0, jumpSpeedCurrent, jumpSpeedMax * jumpDir.z);

        if (!playerLocomotion.IsAnimationPlaying(clipWallClimbJump)) {
            state = States.Release;
            playerLocomotion.RequestState(LocomotionStates.Fall, false);
        }

        playerLocomotion.SetMoveDir(jumpMove);
    }

    /// <summary>
    /// Clears input and unparents the character. It resets isFromFall so the next entry uses the
    /// plain clip unless the flag is set again. It also reports one wall-climb achievement action
    /// per exit, ends the strength effect, and recentres the camera.
    /// </summary>
    public override bool Exit() {
        touchInput.Clear();

        playerLocomotion.transform.parent = null;
        isFromFall = false;

        AchievementManager.Instance.OnAchievementAction(AchievementType.WallClimb, 1);

        playerLocomotion.DeactiveStrength();

        playerLocomotion.cameraOffsetZ = 0;

        return false;
    }

    /// <summary>
    /// Draws the entry target and a marker at every step height from the top (step 0) down to the
    /// last step, at the target's x and z. It reads wallCollider, so it relies on Enter having run.
    /// </summary>
    public override void OnDrawGizmos() {
        Vector3 testp = testHeightPoint;
        Gizmos.color = new Color(0, 1, 0);
        Gizmos.DrawSphere(testp, 0.2f);

        int stepsCountCO = (int)wallCollider.bounds.size.y / 2;

        for (int i = 0; i <= stepsCountCO; i++) {
            float stepH2 = wallCollider.transform.position.y - i * wallStepsHeight;
            testp.y = stepH2;
            Gizmos.color = new Color(0, 0.5f, 0);
            Gizmos.DrawSphere(testp, 0.2f);
        }
    }

    /// <summary>
    /// Hits with any other tag are ignored here.
    /// </summary>
    public override void Collided(ControllerColliderHit hit) {
        // Each rope tag switches to its matching rope state. The stored hit is handed to the next state.
        if (hit.collider.gameObject.tag == "GameplayRopeSwing") {
            IxnonexDebug.Log("Hit ROPE SWING! " + hit.collider.gameObject.name);
            playerLocomotion.RequestState(LocomotionStates.RopeSwing, false);
            playerLocomotion.StoreControllerHit(hit);
        } else if (hit.collider.gameObject.tag == "GameplayRopeSlide") {
            IxnonexDebug.Log("Hit ROPE SLIDE! " + hit.collider.gameObject.name);

            playerLocomotion.RequestState(LocomotionStates.RopeSlide, false);
            playerLocomotion.StoreControllerHit(hit);
        }
    }

    /// <summary>
    /// Read by Enter only when no ledge branch chose a clip. Exit sets it back to false, so it must
    /// be set before each Enter that should use the fall entry.
    /// </summary>
    public void SetIsFromFall(bool isFalling) {
        isFromFall = isFalling;
    }

    /// <summary>
    /// Remaining entry-movement time; it goes negative once the entry offset has been applied.
    /// </summary>
    public float InTranslationTime() {
        return inTranslationTime;
    }
}
