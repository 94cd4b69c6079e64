/*
 * Moves the player while they hang from a rope and swing on it. Enter works out how far below the
 * rope's pivot the player holds on, how much swing energy to start with and a short move onto the
 * rope, then Update runs a small state machine. The Swing state rotates the rope and places the
 * player on an arc around its pivot. A swipe calls RopeJump, which picks a launch velocity from
 * the rope's tilt and switches to SwingOut until the clip ends and Fall is requested. The hold
 * distance is shared with LocomotionRopeClimb through GetPlayerRopePos and ResetPlayerRopePos, and
 * Enter must run before Update or OnDrawGizmos because it resolves ropeObject.
 */
using UnityEngine;
using NinjaWarriorClassLib.Achievements;

public class LocomotionRopeSwing : LocomotionBase
{
    private enum States
    {
        In,
        Idle,
        Swing,
        SwingOut,
        Release
    }

    public bool canEnterTutorial = false;

    private AnimationClip clipIn;
    private AnimationClip clipIdle;
    private AnimationClip clipSwing;
    private AnimationClip clipSwingOut;
    private GameObject parentHead;
    private GameObject head;

    private GameObject ropeObject;
    private Vector3 inTranslation = Vector3.zero;
    private float inTranslationTime;
    private float inTranslationSpeed;
    private Vector3 targetPosition = Vector3.zero;

    /// <summary>
    /// Rope and player pitch in degrees, built up each frame in the Swing state from a cosine rate
    /// term.
    /// </summary>
    private float swingAngle;
    private float swingAngleSpeed = 120;
    private float swingFrequency = 0.5f;
    private float swingTime;
    /// <summary>
    /// swingEnergy eases toward targetEnergy, which itself falls linearly at energyDecay per
    /// second; their ratio to swingEnergyMax scales the swing amplitude and the jump speed.
    /// </summary>
    private float swingEnergy;
    private float swingEnergyMax = 1;
    private float targetEnergy = 1.0f;
    private float energyFactor = 0.5f;
    private float energyDecay = 0.4f;
    private float deltaSwing;
    private float swingOutTime;
    private Vector3 fallSpeed = Vector3.zero;
    private float swingSpeedMult = 1;
    private bool fromClimb = false;
    /// <summary>
    /// Distance from the rope's pivot down to the player's hold point, used as the radius of the
    /// swing arc.
    /// </summary>
    private float ropeHoldPos;
    private bool toRopeClimb;
    private bool fromRopeClimb;
    private bool startAtMaxSwing = false;
    private Vector3 gizmoPoint = Vector3.zero;

    private States state = States.In;

    private float zOffset = 0f;

    public LocomotionRopeSwing(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput)
    {
        clipIn                  = (AnimationClip)Resources.Load("Animations/Old/NW_ropegrab_in_001", typeof(AnimationClip));
        clipIdle                = (AnimationClip)Resources.Load("Animations/Old/NW_ropegrab_idle_001", typeof(AnimationClip));
        clipSwing               = (AnimationClip)Resources.Load("Animations/Old/NW_ropeswing_loop_001", typeof(AnimationClip));
        clipSwingOut            = (AnimationClip)Resources.Load("Animations/Old/NW_ropeswing_out_001", typeof(AnimationClip));

        playerLocomotion.AddAnimationClip(clipIn);
        playerLocomotion.AddAnimationClip(clipSwing);
        playerLocomotion.AddAnimationClip(clipSwingOut);

        // Inverse of the swing-out clip length, used as a rate in SwingOut; a 0.5 s clip gives 2.
        swingOutTime = 1.0f / clipSwingOut.length;
    }

    /// <summary>
    /// Returns the registered instance for each listed state; any other request, such as Run, gets
    /// null.
    /// </summary>
    public override LocomotionBase DoMove(LocomotionBase.LocomotionStates newMove)
    {
        if (newMove == LocomotionBase.LocomotionStates.Fall)
        {
            return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Fall);
        }
        else if (newMove == LocomotionBase.LocomotionStates.Jump)
        {
            return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Jump);
        }
        else if (newMove == LocomotionBase.LocomotionStates.RopeClimb)
        {
            return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.RopeClimb);
        }
        else if (newMove == LocomotionBase.LocomotionStates.RopeSlide)
        {
            return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.RopeSlide);
        }
        else if (newMove == LocomotionBase.LocomotionStates.BarSwing)
        {
            return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.BarSwing);
        }
        else if (newMove == LocomotionBase.LocomotionStates.WallClimb)
        {
            return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.WallClimb);
        }
        else if (newMove == LocomotionBase.LocomotionStates.RopeSwing)
        {
            return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.RopeSwing);
        }
        else if (newMove == LocomotionBase.LocomotionStates.LedgeGrab)
        {
            return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.LedgeGrab);
        }
        else if (newMove == LocomotionBase.LocomotionStates.Ragdoll)
        {
            return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Ragdoll);
        }

        return null;
    }

    public override bool Enter()
    {
        canEnterTutorial = false;
        state = States.In;
        swingTime = 0;
        swingAngle = 0;

        toRopeClimb = false;
        fromRopeClimb = false;

        // Exit sets targetEnergy to zero, so re-entering after an exit takes this branch, marks
        // fromClimb and restarts swingEnergy from zero.
        if (targetEnergy <= 0)
        {
            fromClimb = true;
            swingEnergy = 0;
            targetEnergy = 1.0f;
        }

        // With zero decay the target energy holds steady until a tap or swipe changes energyDecay
        // in Update.
        energyDecay = 0;

        ropeObject = playerLocomotion.RopeSwingTrigger().gameObject;

        LocomotionRun runState = (LocomotionRun)playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Run);
        LocomotionRopeClimb ropeClimbState = playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.RopeClimb) as LocomotionRopeClimb;

        // A nonzero value means LocomotionRopeClimb handed over a hold position; zero means it is
        // worked out here from where the player meets the rope.
        ropeHoldPos = ropeClimbState.GetPlayerRopePos();

        if (ropeHoldPos == 0)
        {
            Vector3 playerHoldTarget = new Vector3(0, playerLocomotion.transform.position.y, ropeObject.transform.position.z);
            gizmoPoint = playerHoldTarget;

            Vector3 holdDelta = ropeObject.transform.position - playerHoldTarget;
            // The vertical gap to the rope's pivot; a rope at y 10 and a player at y 5 give a hold
            // distance of 5.
            ropeHoldPos = holdDelta.y;

            if (!startAtMaxSwing)
            {
                // Starting energy is the share of run speed carried in; an exit speed of 6 against
                // a run speed of 12 gives 0.5.
                swingEnergy = Mathf.Abs(runState.GetExitSpeed() / runState.GetSpeedRun() * swingEnergyMax);
            }
            else
            {
                swingEnergy = swingEnergyMax;
            }
            targetEnergy = swingEnergyMax;

            targetPosition = Vector3.zero;

            zOffset = 0f;

            if (playerLocomotion.isAboveRope(ropeObject.transform.position))
            {
                if (playerLocomotion.transform.forward.z < 0f)
                {
                    zOffset *= -1f;
                }
                
                // Only targetPosition uses this point 4.75 below the pivot; ropeHoldPos has
                // already been taken from the original height.
                playerHoldTarget = ropeObject.transform.position + new Vector3(0, -4.75f, 0);
            }
            
            // If the velocity points against the facing, the player is turned around and no new
            // target is worked out; otherwise the target sits 0.5 behind the rope along the
            // facing.
            if (playerLocomotion.transform.forward.z > 0)
            {
                if (playerLocomotion.GetVelocity().z < 0)
                {
                    playerLocomotion.transform.Rotate(new Vector3(0, 180, 0));
                }
                else
                {
                    targetPosition = playerHoldTarget + new Vector3(0, 0, 0);
                    targetPosition.z = ropeObject.transform.position.z - 0.5f + zOffset;
                    inTranslation = targetPosition - playerLocomotion.transform.position;
                }
            }
            else if (playerLocomotion.transform.forward.z < 0)
            {
                if (playerLocomotion.GetVelocity().z > 0)
                {
                    playerLocomotion.transform.Rotate(new Vector3(0, 180, 0));
                }
                else
                {
                    targetPosition = playerHoldTarget + new Vector3(0, 0, 0);
                    targetPosition.z = ropeObject.transform.position.z + 0.5f + zOffset;
                    inTranslation = targetPosition - playerLocomotion.transform.position;
                }
            }
        }
        else
        {
            fromRopeClimb = true;
            // Coming off a rope climb, the hold distance is simply the current vertical gap, and
            // the in-translation is skipped in Update.
            ropeHoldPos = (ropeObject.transform.position.y - playerLocomotion.transform.position.y);
        }


        // The sign follows the facing, so the camera factor is +16 or -16.
        playerLocomotion.SetCameraSpeedFactor(16.0f * playerLocomotion.transform.forward.z);

        // Swing frequency and clip speed use the same multiplier so the rope's oscillation stays
        // in step with the loop animation; a 2 s clip at multiplier 1 gives 0.5 Hz.
        swingFrequency = (1.0f / clipSwing.length) * swingSpeedMult;
        playerLocomotion.AnimationComponent[clipSwing.name].speed = swingSpeedMult;

        // The move onto the rope is spread over 0.1 s at 10 per second, so the translated total
        // comes to about inTranslation.
        inTranslationTime = 0.1f;
        inTranslationSpeed = 1.0f / inTranslationTime;

        // if we have speed on Z go right to swing
        Vector3 velocity = playerLocomotion.GetVelocity();
        // Enough sideways speed, or a re-entry, starts swinging at once; otherwise the grab clip
        // plays first with the swing loop queued after it.
        if (velocity.z > 0.1f || velocity.z < -0.1f || fromClimb)
        {
            state = States.Swing;
            playerLocomotion.PlayAnimationClip(clipSwing);
        }
        else
        {
            playerLocomotion.PlayAnimationClip(clipIn);
            playerLocomotion.PlayAnimationClipQueued(clipSwing, QueueMode.CompleteOthers);
        }

        // The rope's collider is off while attached and is turned back on in Exit.
        ropeObject.GetComponent<CapsuleCollider>().enabled = false;

        // Movement comes from setting the position directly, so the controller's own move
        // direction is zeroed.
        playerLocomotion.SetMoveDir(Vector3.zero);

        return false;
    }

    public override void Update()
    {
        switch (state)
        {
            case States.In:
                // The approach move continues here; In ends only when the grab clip stops playing.
                if (inTranslationTime >= 0 && !fromRopeClimb)
                {
                    playerLocomotion.transform.Translate(inTranslation * inTranslationSpeed * Time.deltaTime, Space.World);
                    inTranslationTime -= Time.deltaTime;
                }

                if (playerLocomotion.IsAnimationPlaying(clipIn) == false)
                {
                    state = States.Swing;
                }
                break;
            case States.Swing:
                if (inTranslationTime >= 0 && !fromRopeClimb)
                {
                    playerLocomotion.transform.Translate(inTranslation * inTranslationSpeed * Time.deltaTime, Space.World);
                    inTranslationTime -= Time.deltaTime;
                }
                else if (inTranslationTime < 0 && !canEnterTutorial)
                {
                    inTranslationTime -= Time.deltaTime;

                    if (inTranslationTime < -0.15f)
                    {
                        canEnterTutorial = true;
                    }
                }
                if (targetEnergy > 0 || swingEnergy > 0)
                {
                    if (playerLocomotion.IsAnimationPlaying(clipSwing) == false)
                    {
                        playerLocomotion.CrossFadeAnimationClip(clipSwing, 1.0f);
                    }

                    // Swing time runs backward when facing -z, which mirrors the phase of the
                    // oscillation.
                    if (playerLocomotion.transform.forward.z < 0)
                    {
                        swingTime -= Time.deltaTime;
                    }
                    else
                    {
                        swingTime += Time.deltaTime;
                    }

                    targetEnergy -= Time.deltaTime * energyDecay;
                    // Energy moves half of its gap to the target per second; 1 against a target of
                    // 0.5 with dt 0.02 becomes 0.995.
                    swingEnergy -= (swingEnergy - targetEnergy) * energyFactor * Time.deltaTime;

                    // Integrating this rate gives a sine swing of amplitude 120 times energy ratio
                    // over 2π times frequency; at full energy and 0.5 Hz that is about 38.2
                    // degrees.
                    swingAngle += (Mathf.Cos(2 * Mathf.PI * swingFrequency * swingTime) * (swingEnergy / swingEnergyMax) * Time.deltaTime * swingAngleSpeed);
                    
                    // The player hangs 0.6 behind the rope along its forward axis, mirrored along
                    // with the facing.
                    Vector3 ropeoffset = ropeObject.transform.forward * -0.6f;
                    float flip = 1;
                    if (playerLocomotion.transform.forward.z < 0)
                    {
                        ropeoffset *= -1;
                        flip = -1;
                    }

                    ropeObject.transform.eulerAngles = new Vector3(-swingAngle * flip, 0, 0);

                    // Places the player on a circle of radius ropeHoldPos below the pivot; at 30
                    // degrees and radius 5 that is y -4.33 and z 2.5 relative to the pivot.
                    playerLocomotion.transform.position = new Vector3(0, Mathf.Cos((Mathf.PI / 180) * swingAngle) * -ropeHoldPos, Mathf.Sin((Mathf.PI / 180) * swingAngle) * ropeHoldPos * flip) + ropeObject.transform.position + ropeoffset;

                    if (playerLocomotion.transform.forward.z < 0)
                    {
                        playerLocomotion.transform.eulerAngles = new Vector3(swingAngle * flip, playerLocomotion.transform.eulerAngles.y, 0);
                    }
                    else
                    {
                        playerLocomotion.transform.eulerAngles = new Vector3(-swingAngle * flip, playerLocomotion.transform.eulerAngles.y, 0);
                    }
                }
                else
                {
                    // Once both energies reach zero, the idle clip fades in and the Idle state
                    // waits for swingEnergy to go negative.
                    playerLocomotion.CrossFadeAnimationClip(clipIdle, 1.0f);
                    state = States.Idle;
                }

                // A swipe toward the facing, up or down launches the player; up and down also
                // freeze decay, and a tap sets decay to 15 so the swing dies out quickly.
                switch (touchInput.swipeCurrent)
                {
                    case TouchInput.Swipes.Right:
                        if (playerLocomotion.transform.forward.z > 0)
                        {
                            RopeJump();
                        }
                        break;

                    case TouchInput.Swipes.Left:
                        if (playerLocomotion.transform.forward.z < 0)
                        {
                            RopeJump();
                        }
                        break;

                    case TouchInput.Swipes.Up:
                    case TouchInput.Swipes.Down:
                        energyDecay = 0.0f;
                        RopeJump();
                        break;

                    case TouchInput.Swipes.Tap:
                        energyDecay = 15.0f;
                        break;
                }

                break;

            case States.SwingOut:

                // eulerAngles.x wraps into 0 to 360, so 358 and above means slightly below level;
                // within 2 degrees either way the pitch snaps upright.
                if (playerLocomotion.transform.rotation.eulerAngles.x <= 2 || playerLocomotion.transform.rotation.eulerAngles.x >= 358)
                {
                    playerLocomotion.transform.rotation = Quaternion.Euler(0, playerLocomotion.transform.eulerAngles.y, 0);
                }
                else
                {
                    // The step is the tangent of the last swing angle scaled by frame time and
                    // clip rate, so a wider swing rights itself faster.
                    float theta = (Mathf.Tan(swingAngle * Mathf.Deg2Rad) * Time.deltaTime * swingOutTime);
                    ropeObject.transform.RotateAround(Vector3.left, -theta);
                    playerLocomotion.transform.RotateAround(Vector3.left, -theta);
                }

                fallSpeed = playerLocomotion.GetVelocity();
                // Gravity is applied at twice 9.8, taking 19.6 per second off the vertical speed.
                fallSpeed.y -= 9.8f * Time.deltaTime * 2;

                playerLocomotion.SetMoveDir(fallSpeed);

                // The fall is requested only when the swing-out clip has finished.
                if (playerLocomotion.IsAnimationPlaying(clipSwingOut) == false)
                {
                    playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Fall, false);
                }

                break;

            case States.Idle:
                // Only a negative energy hands over to the rope climb, with toRopeClimb keeping
                // the hold distance through Exit.
                if (swingEnergy < 0)
                {
                    toRopeClimb = true;
                    playerLocomotion.RequestState(LocomotionBase.LocomotionStates.RopeClimb, false);
                }
                break;
        }
    }

    public void RopeJump()
    {
        // Launch speed is at most 16, at full energy, and scales down with the energy ratio.
        float vel = (swingEnergy / swingEnergyMax) * 16.0f * Mathf.Sign(deltaSwing);

        Vector3 newVelocity = Vector3.zero;

        // The rope's pitch reads back in 0 to 360, so values near 360 mean tilted one way and
        // small values the other; each branch picks the launch sign for that tilt and facing, and
        // the near-level cases add an upward 5.
        if (playerLocomotion.transform.forward.z > 0)
        {
            if (ropeObject.transform.rotation.eulerAngles.x <= 18)
            {
                newVelocity = ropeObject.transform.forward * Mathf.Abs(vel);
                
                newVelocity.y = 5;
            }
            else if (ropeObject.transform.rotation.eulerAngles.x >= 180)
            {
                newVelocity = ropeObject.transform.forward * Mathf.Abs(vel);
            }
            else
            {
                if (vel > 0)
                {
                    vel = -vel;
                }

                newVelocity = ropeObject.transform.forward * vel;
            }
        }
        else if (playerLocomotion.transform.forward.z < 0)
        {
            if (ropeObject.transform.rotation.eulerAngles.x >= 342)
            {
                if (vel > 0)
                {
                    vel = -vel;
                }

                newVelocity = ropeObject.transform.forward * vel;
                newVelocity.y = 5;
            }
            else if (ropeObject.transform.rotation.eulerAngles.x <= 180)
            {
                newVelocity = ropeObject.transform.forward * -vel;
            }
            else
            {
                newVelocity = ropeObject.transform.forward * Mathf.Abs(vel);
            }
        }

        // check we're not launching backwards
        if ((playerLocomotion.transform.forward.z > 0 && newVelocity.z > 0) || (playerLocomotion.transform.forward.z < 0 && newVelocity.z < 0))
        {
            if (playerLocomotion.transform.forward.z < 0)
            {
                playerLocomotion.transform.rotation = Quaternion.identity;
                playerLocomotion.transform.eulerAngles = new Vector3(0, 180, 0);
            }
            else
            {
                playerLocomotion.transform.rotation = Quaternion.identity;
            }

            playerLocomotion.SetMoveDir(newVelocity);
            playerLocomotion.ClearRopeSwingTrigger();

            state = States.SwingOut;
            playerLocomotion.PlayAnimationClip(clipSwingOut);

            // set the invisible parent free
            if (!toRopeClimb)
            {
                playerLocomotion.transform.parent = null;
            }
        }
        else
        {
            // clear the current swipe if deemed unsafe to wipe in next Update()
            touchInput.Clear();
        }
    }

    public override bool Exit()
    {
        // The max-swing request lasts for a single entry only.
        startAtMaxSwing = false;
        canEnterTutorial = false;

        // The hold distance is kept only on the way to a rope climb, so GetPlayerRopePos still
        // returns it afterward.
        if (!toRopeClimb)
        {
            ResetPlayerRopePos();
        }

        playerLocomotion.SetCameraSpeedFactor(0.0f);
        playerLocomotion.transform.rotation = Quaternion.Euler(0, playerLocomotion.transform.eulerAngles.y, 0);

        // Zeroing targetEnergy makes the next Enter treat the entry as coming from a climb.
        targetEnergy = 0;
        swingEnergy = 0;
        // The rope is put back to its rest pose so the next grab starts from level.
        ropeObject.transform.rotation = Quaternion.identity;

        touchInput.Clear();

        ropeObject.GetComponent<CapsuleCollider>().enabled = true;
        playerLocomotion.EnableCollision(true);

        // Each exit from the swing counts one swing toward achievements.
        AchievementManager.Instance.OnAchievementAction(NinjaWarriorClassLib.Achievements.AchievementType.Swing, 1);

        playerLocomotion.DeactiveStrength();

        return false;
    }

    public override void Collided(ControllerColliderHit hit)
    {
        // Touching an object tagged as a rope slide requests that state and stores the hit for it.
        if (hit.collider.gameObject.tag == "GameplayRopeSlide")
        {
            IxnonexDebug.Log("Hit ROPESLIDE! " + hit.collider.gameObject.name);
            playerLocomotion.RequestState(LocomotionBase.LocomotionStates.RopeSlide, false);
            playerLocomotion.StoreControllerHit(hit);
        }
    }

    public override void OnDrawGizmos()
    {
        // Draws a green marker offset from the hold target found in Enter and a yellow one down
        // the rope's up axis at the hold distance.
        Vector3 gizmoPointPlayersHead = gizmoPoint;
        Gizmos.color = new Color(0, 1, 0);
        Vector3 gizmoPointPlayersHeadOffset = gizmoPointPlayersHead + new Vector3(0f, -3f, -0.6f);
        Gizmos.DrawSphere(gizmoPointPlayersHeadOffset, 0.2f);

        Vector3 gizmoPointRopePosition = ropeObject.transform.position + ropeObject.transform.up * -ropeHoldPos;
        Gizmos.color = new Color(1, 1, 0);
        Gizmos.DrawSphere(gizmoPointRopePosition, 0.2f);
    }

    public void ResetPlayerRopePos()
    {
        ropeHoldPos = 0;
    }

    public float GetPlayerRopePos()
    {
        return ropeHoldPos;
    }

    /// <summary>
    /// Read only by Enter when it works out a fresh hold position, where it makes the swing start
    /// at full energy instead of the carried-in run speed.
    /// </summary>
    public void StartAtMaxSwing(bool max)
    {
        startAtMaxSwing = max;
    }
}
