/*
 * Handles the player while airborne. Update reshapes the vertical speed, adds gravity, and
 * switches to an extended falling clip once the fall has lasted 0.75 seconds. On touching ground
 * it picks tuck-and-roll, hard land, running land or plain land from the swipe, fall length and
 * horizontal speed. Collided lets mid-air contact with tagged objects request their states and
 * stores the hit for them. Update only handles Falling, so setting state to HardLand or Release
 * when requesting a new state stops the fall logic.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class LocomotionFall : LocomotionBase
{
    private enum States
    {
        Falling,
        HardLand,
        Release,
    };

    private AnimationClip clipFall;
    private AnimationClip clipFallExtended;

    /// <summary>
    /// Fetched on the first Enter and reused afterwards; CheckForBadVault runs on it every falling
    /// frame.
    /// </summary>
    private LocomotionVault vaultState;

    private bool tuckSwiped;
    private bool dangerousFall;
    private float fallTimer;
    private Vector3 initialVelocity;

    private States state;

    public LocomotionFall(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput)
    {
        //Load animations
        clipFall = Resources.Load("Animations/Old/NW_fall_001", typeof(AnimationClip)) as AnimationClip;
        clipFallExtended = Resources.Load("Animations/Old/NW_fall_extended_001", typeof(AnimationClip)) as AnimationClip;

        //Add anim clips
        playerLocomotion.AddAnimationClip(clipFall);
        playerLocomotion.AddAnimationClip(clipFallExtended);
    }

    /// <summary>
    /// A fall can lead to most states, and WallClimb is first told the move comes from a fall. Any
    /// move not listed returns null.
    /// </summary>
    public override LocomotionBase DoMove(LocomotionStates newMove)
    {
        if (newMove == LocomotionStates.Idle)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Idle);
        }
        else if (newMove == LocomotionStates.Land)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Land);
        }
        else if (newMove == LocomotionStates.LandRun)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.LandRun);
        }
        else if (newMove == LocomotionStates.Ragdoll)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Ragdoll);
        }
        else if (newMove == LocomotionStates.Cutscene)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Cutscene);
        }
        else if (newMove == LocomotionStates.RopeSwing)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.RopeSwing);
        }
        else if (newMove == LocomotionStates.RopeSlide)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.RopeSlide);
        }
        else if (newMove == LocomotionStates.RopeClimb)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.RopeClimb);
        }
        else if (newMove == LocomotionStates.BalanceLog)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.BalanceLog);
        }
        else if (newMove == LocomotionStates.LedgeGrab)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.LedgeGrab);
        }
        else if (newMove == LocomotionStates.HardLand)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.HardLand);
        }
        else if (newMove == LocomotionStates.Trampoline)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Trampoline);
        }
        else if (newMove == LocomotionStates.WallClimb)
        {
            LocomotionWallClimb wallClimbState = (LocomotionWallClimb)playerLocomotion.GetLocomotionState(LocomotionStates.WallClimb);
            wallClimbState.SetIsFromFall(true);
            return playerLocomotion.GetLocomotionState(LocomotionStates.WallClimb);
        }
        else if (newMove == LocomotionStates.WallJump)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.WallJump);
        }
        else if (newMove == LocomotionStates.BarSwing)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.BarSwing);
        }
        else if (newMove == LocomotionStates.Surf)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Surf);
        }
        else if (newMove == LocomotionStates.TuckAndRoll)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.TuckAndRoll);
        }
        else if (newMove == LocomotionStates.Vault)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Vault);
        }
        return null;
    }

    public override bool Enter()
    {
        if (vaultState == null)
        {
            vaultState = (LocomotionVault)playerLocomotion.GetLocomotionState(LocomotionStates.Vault);
        }

        Vector3 vel = playerLocomotion.GetVelocity();
        initialVelocity = new Vector3(vel.x, vel.y, vel.z);

        fallTimer = 0.0f;
        tuckSwiped = false;
        dangerousFall = false;

        state = States.Falling;

        // Blends into the fall clip over half a second and turns rest on; Exit turns it off again.
        playerLocomotion.CrossFadeAnimationClip(clipFall, 0.5f);
        playerLocomotion.SetRest(true);
        return false;
    }

    public override void Update()
    {
        switch (state)
        {
            case States.Falling:
                {
                    vaultState.CheckForBadVault();

                    Vector3 vel = playerLocomotion.GetVelocity();

                    fallTimer += Time.deltaTime;
                    // After 0.75 s in the air the fall is marked dangerous once, with a crossfade
                    // to the extended clip. From then on that clip is restarted whenever it stops,
                    // so it keeps playing.
                    if (fallTimer >= 0.75f && !dangerousFall)
                    {
                        dangerousFall = true;
                        playerLocomotion.CrossFadeAnimationClip(clipFallExtended, 0.25f);
                    }
                    if (dangerousFall && !playerLocomotion.IsAnimationPlaying(clipFallExtended))
                    {
                        playerLocomotion.PlayAnimationClip(clipFallExtended);
                    }

                    // A down swipe at any point in the fall is remembered for the landing choice.
                    if (touchInput.swipeCurrent == TouchInput.Swipes.Down)
                    {
                        tuckSwiped = true;
                    }

                    // Vertical speed is read from the controller and reshaped before gravity.
                    // Upward speed of 5 or more is cut to 0, and speed at or below -30 is clamped
                    // to -30. For example, -35 becomes -30 and then loses gravity * deltaTime.
                    if (vel.y >= 5.0f)
                    {
                        vel.y = 0.0f;
                    }
                    else if (vel.y <= -30.0f)
                    {
                        vel.y = -30.0f;
                    }
                    vel.y -= Globals.gravity * Time.deltaTime;

                    playerLocomotion.SetMoveDir(vel);

                    // Landing choice in priority order: tuck-and-roll if Down was swiped and the z
                    // speed exceeds 0.1 in the facing direction; else hard land after a dangerous
                    // fall; else running land if the z speed is over 0.2 either way; else plain
                    // land. For example, a 1 s fall with no swipe lands hard whatever the speed.
                    if (playerLocomotion.OnGround())
                    {
                        if (tuckSwiped && Mathf.Sign(playerLocomotion.transform.forward.z) == Mathf.Sign(playerLocomotion.GetVelocity().z) && Mathf.Abs(playerLocomotion.GetVelocity().z) > 0.1f)
                        {
                            state = States.Release;
                            playerLocomotion.RequestState(LocomotionStates.TuckAndRoll, false);
                        }
                        else if (dangerousFall)
                        {
                            state = States.HardLand;
                            playerLocomotion.RequestState(LocomotionStates.HardLand, false);
                        }
                        else if (vel.z > 0.2f || vel.z < -0.2f)
                        {
                            state = States.Release;
                            playerLocomotion.RequestState(LocomotionStates.LandRun, false);
                        }
                        else
                        {
                            state = States.Release;
                            playerLocomotion.RequestState(LocomotionStates.Land, false);
                        }
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Clears touch input and the rope slide obstacle flag, and turns off the rest mode set in
    /// Enter.
    /// </summary>
    public override bool Exit()
    {
        touchInput.Clear();
        playerLocomotion.SetInRopeSlideObstacle(false);
        playerLocomotion.SetRest(false);
        return false;
    }

    public override void Collided(ControllerColliderHit hit)
    {
        if (hit.collider.gameObject.tag == "GameplaySurf")
        {
            // A surf ramp counts only if the player is on its up side, meaning the direction from
            // ramp to player has a positive dot with the ramp's up. If the hit normal's z sign
            // differs from the facing z, the velocity is reversed and the player is turned by PI
            // about the up axis.
            Vector3 dir = playerLocomotion.transform.position - hit.collider.transform.position;
            if (Vector3.Dot(hit.collider.transform.up, dir.normalized) > 0.0f)
            {
                if (Mathf.Sign(hit.normal.z) != Mathf.Sign(playerLocomotion.transform.forward.z))
                {
                    playerLocomotion.SetMoveDir(-playerLocomotion.GetVelocity());
                    playerLocomotion.transform.RotateAround(Vector3.up, Mathf.PI);
                }

                IxnonexDebug.Log("Hit Surf Ramp! " + hit.collider.gameObject.name);
                state = States.Release;
                playerLocomotion.RequestState(LocomotionStates.Surf, false, 5u);
                
                // The trigger collider is the sibling named Surf_Trigger under the ramp's parent,
                // and it is handed to the player.
                Collider surfTriggerCollider = hit.collider.transform.parent.FindChild("Surf_Trigger").gameObject.GetComponent<Collider>();
                playerLocomotion.SetSurfCollider(surfTriggerCollider);
            }
        }
        else if (hit.collider.gameObject.tag == "GameplayRopeClimb")
        {
            IxnonexDebug.Log("Hit ROPECLIMB! " + hit.collider.gameObject.name);
            state = States.Release;
            playerLocomotion.RequestState(LocomotionStates.RopeClimb, false);
            playerLocomotion.StoreControllerHit(hit);
        }
        else if (hit.collider.gameObject.tag == "GameplayRopeSlide" && !playerLocomotion.InRopeSlideObstacle())
        {
            // A rope slide is requested only while InRopeSlideObstacle is false. State stays
            // Falling here, so the fall updates keep running.
            IxnonexDebug.Log("Hit ROPESLIDE! " + hit.collider.gameObject.name);
            playerLocomotion.RequestState(LocomotionStates.RopeSlide, false, 15u);
            playerLocomotion.StoreControllerHit(hit);
        }
        else if (hit.collider.gameObject.tag == "GameplayTrampoline")
        {
            IxnonexDebug.Log("Hit TRAMPOLINE! " + hit.collider.gameObject.name);
            state = States.Release;
            playerLocomotion.RequestState(LocomotionStates.Trampoline, false, 10u);
            playerLocomotion.StoreControllerHit(hit);
        }
        else if (hit.collider.gameObject.tag == "GameplayBalanceLog")
        {
            // A balance log is entered only if its completion is under 0.5. When the player is at
            // or below the log's height, BalanceLog is told the entry is from the side.
            if (hit.gameObject.GetComponent<GameDataBalanceLog>().GetLogCompletion() < 0.5f)
            {
                if (playerLocomotion.transform.position.y <= hit.collider.gameObject.transform.position.y)
                {
                    LocomotionBalanceLog balanceState = (LocomotionBalanceLog)playerLocomotion.GetLocomotionState(LocomotionStates.BalanceLog);
                    balanceState.SetFromSide(true);
                }
                IxnonexDebug.Log("Hit GameplayBalanceLog! " + hit.collider.gameObject.name);
                playerLocomotion.RequestState(LocomotionStates.BalanceLog, false);
                playerLocomotion.StoreControllerHit(hit);
            }
        }
        else
        {
            // Contact with any other object is still stored on the player.
            playerLocomotion.StoreControllerHit(hit);
        }
    }
}
