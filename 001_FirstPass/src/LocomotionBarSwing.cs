/*
 * Drives the player through a bar swing. On entry it parents the player to the bar they hit and
 * slides them to a point below it while a sped-up grab clip plays, then loops the swing clip.
 * Update runs a small state machine in which ReadInput turns the current swipe into a jump-off
 * flag or a request to flip to the bar's other side, and the swing state acts on those flags only
 * when a swing cycle ends. JumpOff launches the player along a fixed 35 degree arc, and Release
 * applies gravity until the out clip ends and a fall is requested. Exit unparents the player and
 * keeps only their yaw.
 */
using UnityEngine;
using System.Timers;
using Ixnonex.NinjaWarrior;

public class LocomotionBarSwing : LocomotionBase
{
    /// <summary>
    /// Substates stepped by Update; Enter always resets the state to In.
    /// </summary>
    private enum States
    {
        In,
        Swing,
        Idle,
        Rotate,
        Release,
    };

    /// <summary>
    /// Attach point relative to the bar: 4 units below it and 0.7 units behind it along the
    /// player's facing z. The 1.4 z shift that ReadInput uses for switching sides is twice
    /// barOffsetZ.
    /// </summary>
    private const float barOffsetY = -4.0f;
    private const float barOffsetZ = 0.7f;

    private AnimationClip clipIn;
    private AnimationClip clipSwing;
    private AnimationClip clipOut;
    private AnimationClip clipSwitch;

    /// <summary>
    /// The bar the player collided with, taken from playerLocomotion.GetCollider() in Enter; the
    /// player stays parented to it until Exit.
    /// </summary>
    private GameObject barObject;
    private Vector3 jumpVector = Vector3.zero;
    /// <summary>
    /// inTranslation holds the total world move for the current glide and inTranslationSpeed is 1
    /// divided by its duration. Moving inTranslation * inTranslationSpeed * deltaTime each frame
    /// therefore covers the whole offset once the duration has elapsed. Enter and ReadInput both
    /// overwrite these values.
    /// </summary>
    private Vector3 inTranslation;
    private float inTranslationTime;
    private float inTranslationSpeed;
    private float jumpPower;
    /// <summary>
    /// rotateRequest is set by a side-switch swipe and cleared when Rotate finishes; jumpingOff
    /// stays set until the next Enter resets it.
    /// </summary>
    private bool rotateRequest;
    private bool jumpingOff;
    private float rotateTimer;

    private States state;

    /// <summary>
    /// Loads the four clips from Resources and registers them with the player, so Enter and Update
    /// can play them by clip.
    /// </summary>
    public LocomotionBarSwing(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput)
    {
        clipIn = Resources.Load("Animations/Old/NW_bar_swing_in_001", typeof(AnimationClip)) as AnimationClip;
        clipSwing = Resources.Load("Animations/Old/NW_bar_swing_001", typeof(AnimationClip)) as AnimationClip;
        clipOut = Resources.Load("Animations/Old/NW_bar_swing_out_001", typeof(AnimationClip)) as AnimationClip;
        clipSwitch = Resources.Load("Animations/Old/NW_bar_swing_switch_001", typeof(AnimationClip)) as AnimationClip;

        playerLocomotion.AddAnimationClip(clipIn);
        playerLocomotion.AddAnimationClip(clipSwing);
        playerLocomotion.AddAnimationClip(clipOut);
        playerLocomotion.AddAnimationClip(clipSwitch);
    }

    /// <summary>
    /// Maps a requested move to the next state object and returns null for any move not listed. For
    /// Fall and RopeSwing it first calls StartAtMaxSwing(true) on the rope swing state.
    /// </summary>
    public override LocomotionBase DoMove(LocomotionStates newMove)
    {
        if (newMove == LocomotionStates.Fall)
        {
            LocomotionRopeSwing ropeSwingState = (LocomotionRopeSwing)playerLocomotion.GetLocomotionState(LocomotionStates.RopeSwing);
            ropeSwingState.StartAtMaxSwing(true);
            return playerLocomotion.GetLocomotionState(LocomotionStates.Fall);
        }
        else if (newMove == LocomotionStates.BarSwing)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.BarSwing);
        }
        else if (newMove == LocomotionStates.RopeSlide)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.RopeSlide);
        }
        else if (newMove == LocomotionStates.RopeClimb)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.RopeClimb);
        }
        else if (newMove == LocomotionStates.RopeSwing)
        {
            LocomotionRopeSwing ropeSwingState = (LocomotionRopeSwing)playerLocomotion.GetLocomotionState(LocomotionStates.RopeSwing);
            ropeSwingState.StartAtMaxSwing(true);

            return playerLocomotion.GetLocomotionState(LocomotionStates.RopeSwing);
        }
        return null;
    }

    public override bool Enter()
    {
        state = States.In;
        jumpPower = 16.0f;
        jumpingOff = false;
        // The bar is the collider the player last hit. Its local rotation is reset to identity
        // before its forward axis is used in the facing checks below.
        barObject = playerLocomotion.GetCollider().gameObject;
        barObject.transform.localRotation = Quaternion.identity;

        Vector3 playerAttachPos = Vector3.zero;
        playerAttachPos = barObject.transform.position + new Vector3(0.0f, barOffsetY, 0.0f);
        // Z is set separately so the attach point sits barOffsetZ behind the bar along the
        // player's facing. For example, bar z 10 with forward.z 1 gives z 9.3, and forward.z -1
        // gives 10.7.
        playerAttachPos.z = barObject.transform.position.z - (barOffsetZ * playerLocomotion.transform.forward.z);



        // Offset from the current position to the attach point, covered during the In glide.
        inTranslation = playerAttachPos - playerLocomotion.transform.position;
        // The grab clip plays at speed 3, so it lasts a third of its length, and the glide uses
        // that same duration. For example, a 0.9 s clip gives inTranslationTime 0.3 and
        // inTranslationSpeed of about 3.33 per second.
        inTranslationTime = clipIn.length / 3.0f;
        inTranslationSpeed = 1.0f / inTranslationTime;

        Vector3 vel = playerLocomotion.GetVelocity();

        playerLocomotion.AnimationComponent[clipIn.name].speed = 3.0f;
        playerLocomotion.CrossFadeAnimationClip(clipIn, 0.1f);

        // Parenting makes the player follow the bar's transform, and the move direction is cleared
        // while attached.
        playerLocomotion.transform.parent = barObject.transform;
        playerLocomotion.SetMoveDir(Vector3.zero);

        //Check if user has performed any actions
        bool didSwipe = (System.DateTime.Now.Ticks - touchInput.swipeTime) < 10000000.0f;
        // A swipe counts as recent if swipeTime is within 10,000,000 ticks of now, which is one
        // second at 100 ns per DateTime tick. A recent left or right swipe matching the checks
        // below sets jumpingOff, so the player leaves as soon as the glide ends.
        if (didSwipe)
        {
            IxnonexDebug.Log(">>> " + touchInput.swipePrevious);
            //Check for swipes
            switch (touchInput.swipePrevious)
            {
                // Left jumps off only when the player faces opposite the bar's forward (dot below
                // -0.9). Right jumps off only when the player faces along it (dot above 0.9).
                case TouchInput.Swipes.Left:
                    {
                        if (Vector3.Dot(playerLocomotion.transform.forward, barObject.transform.forward) < -0.9f)
                        {
                            jumpingOff = true;
                        }

                        break;
                    }
                case TouchInput.Swipes.Right:
                    {
                        if (Vector3.Dot(playerLocomotion.transform.forward, barObject.transform.forward) > 0.9f)
                        {
                            jumpingOff = true;
                        }

                        break;
                    }
            }
        }
        // Zeroed so the same swipe is not treated as recent again on a later entry.
        touchInput.swipeTime = 0;

        return false;
    }

    public override void Update()
    {
        switch (state)
        {
            case States.In:
                {
                    // Input is read only once inTranslationTime has dropped below zero. The glide
                    // keeps moving the player while the time is still zero or more.
                    if (inTranslationTime < 0.0f)
                    {
                        ReadInput();
                    }

                    if (inTranslationTime >= 0.0f)
                    {
                        playerLocomotion.transform.Translate(inTranslation * inTranslationSpeed * Time.deltaTime, Space.World);
                        inTranslationTime -= Time.deltaTime;
                    }
                    else if (jumpingOff)
                    {
                        JumpOff();
                    }
                    else
                    {
                        // No jump is pending, so the swing clip starts looping.
                        playerLocomotion.PlayAnimationClip(clipSwing);
                        state = States.Swing;
                    }
                    break;
                }
            case States.Swing:
                {
                    ReadInput();

                    // ReadInput's flags are acted on only between swing cycles, once the clip has
                    // stopped. A side switch takes priority over jumping off; otherwise the swing
                    // clip restarts.
                    if (!playerLocomotion.IsAnimationPlaying(clipSwing))
                    {
                        if (rotateRequest)
                        {
                            playerLocomotion.PlayAnimationClip(clipSwitch);
                            state = States.Rotate;
                        }
                        else if (jumpingOff)
                        {
                            JumpOff();
                        }
                        else
                        {
                            playerLocomotion.PlayAnimationClip(clipSwing);
                        }
                    }
                    break;
                }
            case States.Idle:
                {
                    ReadInput();
                    break;
                }
            case States.Rotate:
                {
                    // Rotate reuses the inTranslation and inTranslationSpeed set by ReadInput: 1.4
                    // units in z spread over clipSwitch.length seconds.
                    playerLocomotion.transform.Translate(inTranslation * inTranslationSpeed * Time.deltaTime, Space.World);

                    rotateTimer -= Time.deltaTime;
                    // When the switch clip's time is up, the player is snapped to face the other
                    // way: yaw 0 if facing negative z, otherwise 180. Position x is set to 0, and
                    // z is recomputed from the bar using the new facing.
                    if (rotateTimer <= 0.0f)
                    {
                        if(playerLocomotion.transform.forward.z < 0.0f)
                        {
                            playerLocomotion.transform.rotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                            playerLocomotion.transform.position = new Vector3(0.0f, playerLocomotion.transform.position.y, barObject.transform.position.z - barOffsetZ * playerLocomotion.transform.forward.z);
                        }
                        else
                        {
                            playerLocomotion.transform.rotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
                            playerLocomotion.transform.position = new Vector3(0.0f, playerLocomotion.transform.position.y, barObject.transform.position.z - barOffsetZ * playerLocomotion.transform.forward.z);
                        }
                        playerLocomotion.PlayAnimationClip(clipSwing);
                        rotateRequest = false;
                        state = States.Swing;
                    }
                    break;
                }
            case States.Release:
                {
                    // Gravity is added into the launch vector each frame, and control passes to
                    // Fall once the out clip stops.
                    jumpVector += new Vector3(0.0f, -Globals.gravity * Time.deltaTime, 0.0f);
                    playerLocomotion.SetMoveDir(jumpVector);

                    if (!playerLocomotion.IsAnimationPlaying(clipOut))
                    {
                        playerLocomotion.RequestState(LocomotionStates.Fall, false);
                    }
                    break;
                }
        }
    }

    public override bool Exit()
    {
        // Detaches from the bar, sets scale to 2 and keeps only the world yaw, dropping any pitch
        // or roll picked up while parented.
        playerLocomotion.transform.parent = null;
        playerLocomotion.transform.localScale = new Vector3(2,2,2);
        playerLocomotion.transform.localRotation = Quaternion.Euler(0.0f, playerLocomotion.transform.rotation.eulerAngles.y, 0.0f);

        // Reports one bar swing action each time this state is left.
        AchievementManager.Instance.OnAchievementAction(NinjaWarriorClassLib.Achievements.AchievementType.BarSwing, 1);


        playerLocomotion.DeactiveStrength();
        return false;
    }

    /// <summary>
    /// Touching a rope while on the bar requests the matching rope state and stores the hit for it.
    /// Other tags are ignored.
    /// </summary>
    public override void Collided(ControllerColliderHit hit)
    {
        if (hit.collider.gameObject.tag == "GameplayRopeClimb")
        {
            IxnonexDebug.Log("Hit ROPECLIMB! " + hit.collider.gameObject.name);
            playerLocomotion.RequestState(LocomotionStates.RopeClimb, false);
            playerLocomotion.StoreControllerHit(hit);
        }
        else if (hit.collider.gameObject.tag == "GameplayRopeSlide")
        {
            IxnonexDebug.Log("Hit ROPESLIDE! " + hit.collider.gameObject.name);
            playerLocomotion.RequestState(LocomotionStates.RopeSlide, false);
            playerLocomotion.StoreControllerHit(hit);
        }
        else if (hit.collider.gameObject.tag == "GameplayRopeSwing")
        {
            IxnonexDebug.Log("Hit ROPESWING! " + hit.collider.gameObject.name);
            playerLocomotion.RequestState(LocomotionStates.RopeSwing, false);
            playerLocomotion.StoreControllerHit(hit);
        }
    }

    /// <summary>
    /// A left or right swipe in the player's facing sense along the bar sets jumpingOff. The
    /// opposite swipe queues a side switch of 1.4 units in z over the switch clip's length, and
    /// both kinds clear touch input. Up or Down always sets jumpingOff.
    /// </summary>
    private void ReadInput()
    {
        switch (touchInput.swipeCurrent)
        {
            case TouchInput.Swipes.Left:
                {
                    if (Vector3.Dot(playerLocomotion.transform.forward, barObject.transform.forward) < -0.9f)
                    {
                        jumpingOff = true;
                    }
                    else if (!rotateRequest)
                    {
                        // Switching sides with Left moves toward +z. While rotateRequest is
                        // already set, further switch swipes are ignored but still cleared.
                        inTranslation = new Vector3(0.0f, 0.0f, 1.4f);
                        rotateTimer = clipSwitch.length;
                        inTranslationSpeed = 1.0f / rotateTimer;
                        rotateRequest = true;
                    }

                    touchInput.Clear();
                    break;
                }
            case TouchInput.Swipes.Right:
                {
                    if (Vector3.Dot(playerLocomotion.transform.forward, barObject.transform.forward) > 0.9f)
                    {
                        jumpingOff = true;
                    }
                    else if (!rotateRequest)
                    {
                        inTranslation = new Vector3(0.0f, 0.0f, -1.4f);
                        rotateTimer = clipSwitch.length;
                        inTranslationSpeed = 1.0f / rotateTimer;
                        rotateRequest = true;
                    }

                    touchInput.Clear();
                    break;
                }
            case TouchInput.Swipes.Up:
            case TouchInput.Swipes.Down:
                {
                    // Up and Down set jumpingOff without clearing touch input.
                    IxnonexDebug.Log("BarSwing JUMP!");
                    jumpingOff = true;
                    break;
                }
        }
    }

    private void JumpOff()
    {
        playerLocomotion.CrossFadeAnimationClip(clipOut, 0.1f);
        state = States.Release;

        // Launch at 35 degrees above horizontal along the player's facing z, scaled by jumpPower.
        // With 16 this gives about 9.18 upward and 13.11 along z times forward.z.
        jumpVector = new Vector3(0.0f, Mathf.Sin(35 * Mathf.Deg2Rad), Mathf.Cos(35 * Mathf.Deg2Rad) * playerLocomotion.transform.forward.z);
        jumpVector *= jumpPower;

        playerLocomotion.SetMoveDir(jumpVector);
        touchInput.swipeTime = 0;
    }

    public override void OnDrawGizmos()
    {
        // Marks the attach point with a green sphere, using a fixed -0.7 z offset rather than the
        // facing-dependent offset from Enter.
        Vector3 pos = barObject.transform.position;
        Vector3 attachPos = pos + new Vector3(0.0f, barOffsetY, -barOffsetZ);
        
        Gizmos.color = new Color(0.0f, 1.0f, 0.0f);
        Gizmos.DrawSphere(attachPos, 0.2f);

    }
}
