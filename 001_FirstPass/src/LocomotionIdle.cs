/*
 * Runs the player's standing-still state in the locomotion state machine. The constructor loads
 * four clips and registers them with the player; Enter caches their animation states, attaches
 * animation events once, and plays either a wall or vault bump clip followed by idle, or idle
 * alone, depending on the wallHit flag set beforehand through SetWallHit. Each Update reads the
 * current swipe and asks the player for a new state (run, jump, surf, ledge grab or a reverse
 * turn). DoMove then decides which requested states may be entered from idle, and Exit clears the
 * flags so the next entry starts plain.
 */
using UnityEngine;
using XmlDocumentation = Ixnonex.NinjaWarrior.Globals;
using NinjaWarriorClassLib.Achievements;

public class LocomotionIdle : LocomotionBase
{
    /// <summary>
    /// Each clip is loaded in the constructor and added to the player's animation component, and
    /// its name is the key Enter uses to fetch the matching AnimationState.
    /// </summary>
    private AnimationClip clipIdle;
    private AnimationClip clipHitWall;
    private AnimationClip clipHitVault;
    private AnimationClip clipIdleTurn;

    /// <summary>
    /// These are fetched on the first Enter rather than in the constructor. Update reads the
    /// enabled flags of the wall and vault states, so Enter must have run before the first Update.
    /// </summary>
    private AnimationState animStateIdle;
    private AnimationState animStateHitWall;
    private AnimationState animStateHitVault;
    private AnimationState animStateIdleTurn;

    private bool vaultHit;
    /// <summary>
    /// Set when a reverse turn starts and reset on every Enter; turnTime counts seconds so that Run
    /// is still requested if the turn clip runs long.
    /// </summary>
    private bool isTurning = false;
    private float turnTime = 0.0f;

    /* Events */
    AnimationEvent wallHitEvent;
    /// <summary>
    /// Both events are created on the first Enter and added to the clips; the null tests stop a
    /// second copy being attached on later entries.
    /// </summary>
    AnimationEvent vaultHitEvent;

    /* Local reference for checking when to end a vault state */
    LocomotionVault vaultState;

    public LocomotionIdle(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput)
    {
        clipIdle = Resources.Load("Animations/Old/NW_Idle_001", typeof(AnimationClip)) as AnimationClip;
        clipHitWall = Resources.Load("Animations/Old/NW_wall_stop_001", typeof(AnimationClip)) as AnimationClip;
        clipHitVault = Resources.Load("Animations/Old/NW_vault_stop_001", typeof(AnimationClip)) as AnimationClip;
        clipIdleTurn = Resources.Load("Animations/Old/NW_reverse_001", typeof(AnimationClip)) as AnimationClip;

        playerLocomotion.AddAnimationClip(clipIdle);
        playerLocomotion.AddAnimationClip(clipHitWall);
        playerLocomotion.AddAnimationClip(clipHitVault);
        playerLocomotion.AddAnimationClip(clipIdleTurn);

        // Starts false, so the first entry plays only the idle crossfade unless SetWallHit(true)
        // is called before it.
        wallHit = false;
    }

    /// <summary>
    /// Only the states listed here can follow idle, and any other request gets null. LedgeGrab is
    /// accepted only while the current swipe is Up, and it sets DoRollOver on the ledge-grab state
    /// before returning it.
    /// </summary>
    public override LocomotionBase DoMove(LocomotionStates newMove)
    {
        if (newMove == LocomotionStates.Run)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Run);
        }
        else if (newMove == LocomotionStates.Jump)
        {
            // The wall-climb exit flag is cleared before control passes to the jump state.
            playerLocomotion.SetWallClimbExit(false);
            return playerLocomotion.GetLocomotionState(LocomotionStates.Jump);
        }
        else if (newMove == LocomotionStates.Ragdoll)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Ragdoll);
        }
        else if (newMove == LocomotionStates.Cutscene)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Cutscene);
        }
        else if (newMove == LocomotionStates.Vault)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Vault);
        }
        else if (newMove == LocomotionStates.WallClimb)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.WallClimb);
        }
        else if (newMove == LocomotionStates.BalanceLog)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.BalanceLog);
        }
        else if (newMove == LocomotionStates.Surf)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Surf);
        }
        else if (newMove == LocomotionStates.LedgeGrab && touchInput.swipeCurrent == TouchInput.Swipes.Up)
        {
            LocomotionLedgeGrab ledgeGrab = playerLocomotion.GetLocomotionState(LocomotionStates.LedgeGrab) as LocomotionLedgeGrab;
            ledgeGrab.DoRollOver = true;
            return playerLocomotion.GetLocomotionState(LocomotionStates.LedgeGrab);
        }
        return (null);
    }

    public override bool Enter()
    {
        if (animStateIdle == null)
        {
            animStateIdle = playerLocomotion.AnimationComponent[clipIdle.name];
        }

        if (animStateIdleTurn == null)
        {
            animStateIdleTurn = playerLocomotion.AnimationComponent[clipIdleTurn.name];
        }

        if (animStateHitWall == null)
        {
            animStateHitWall = playerLocomotion.AnimationComponent[clipHitWall.name];
        }

        if (animStateHitVault == null)
        {
            animStateHitVault = playerLocomotion.AnimationComponent[clipHitVault.name];
        }

        // A time of 0 makes the event fire as the clip starts, and DontRequireReceiver keeps Unity
        // from reporting an error when nothing handles the named message.
        if (wallHitEvent == null)
        {
            wallHitEvent = new AnimationEvent();
            wallHitEvent.functionName = "WallHitEvent";
            wallHitEvent.messageOptions = SendMessageOptions.DontRequireReceiver;
            wallHitEvent.time = 0.0f;
            animStateHitWall.clip.AddEvent(wallHitEvent);
        }

        if (vaultHitEvent == null)
        {
            vaultHitEvent = new AnimationEvent();
            vaultHitEvent.functionName = "VaultHit";
            vaultHitEvent.messageOptions = SendMessageOptions.DontRequireReceiver;
            vaultHitEvent.time = 0.0f;
            animStateHitVault.clip.AddEvent(vaultHitEvent);
        }

        if (vaultState == null)
        {
            // Update calls CheckVaulting on this cached state every frame.
            vaultState = playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Vault) as LocomotionVault;
        }

        // Resetting here means a turn that was cut short on an earlier visit doesn't end the new
        // one early.
        isTurning = false;
        turnTime = 0.0f;

        if (touchInput != null)
        {
            // Clears input so the swipe that led into idle isn't read again by the first Update.
            touchInput.Clear();
        }

        Vector3 dir = playerLocomotion.GetVelocity();

        /* Play wallHit OR vaultHit animation and queue idle when enter idle from run */
        
        if (playerLocomotion.InVaultArea() && wallHit)
        {
            // Both bump branches need wallHit, and the vault area wins. For example, wallHit true
            // inside a vault area plays the vault stop, wallHit true elsewhere plays the wall
            // stop, and wallHit false just fades to idle over 0.1s. CompleteOthers starts idle
            // only after the bump clip finishes.
            playerLocomotion.CrossFadeAnimationClip(clipHitVault, 0.25f);
            playerLocomotion.PlayAnimationClipQueued(clipIdle, QueueMode.CompleteOthers);
        }
        else if (wallHit)
        {
            playerLocomotion.CrossFadeAnimationClip(clipHitWall, 0.25f);
            playerLocomotion.PlayAnimationClipQueued(clipIdle, QueueMode.CompleteOthers);
        }
        else
        {
            playerLocomotion.CrossFadeAnimationClip(clipIdle, 0.1f);
        }
        // Rest is switched on for the time spent in idle and switched off again in Exit.
        playerLocomotion.SetRest(true);
        return false;
    }

    public override void Update()
    {
        // This needs vaultState, which is set in Enter.
        vaultState.CheckVaulting();

        // During tutorial step 1, once the wall bump clip has finished after a wall hit, the
        // tutorial is told the wall hit may be entered.
        if ((Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress == 1) && (wallHit) && !playerLocomotion.IsAnimationPlaying(clipHitWall))
        {
            TutorialManager.Instance.StartingLevel().canEnterWallHit = true;
        }

        // Swipes are ignored while either bump animation is still enabled, so the player stays in
        // idle until it finishes.
        if (touchInput != null && !animStateHitWall.enabled && !animStateHitVault.enabled)
        {
            switch (touchInput.swipeCurrent)
            {
                case TouchInput.Swipes.Left:
                case TouchInput.Swipes.Right:

                    if (playerLocomotion.InSurfTrigger())
                    {
                        // Sideways surf needs the swipe to point against the facing. For example,
                        // with forward.z 1 and a Left swipe, the player turns half a circle about
                        // the up axis, Surf is requested and the surf collider is stored, while a
                        // Right swipe does nothing here.
                        if ((playerLocomotion.transform.forward.z < 0.0f && touchInput.swipeCurrent == TouchInput.Swipes.Right) || 
                            (playerLocomotion.transform.forward.z > 0.0f && touchInput.swipeCurrent == TouchInput.Swipes.Left))
                        {
                            IxnonexDebug.Log("Surf!!!");
                            playerLocomotion.transform.RotateAround(Vector3.up, Mathf.PI);
                            playerLocomotion.RequestState(LocomotionStates.Surf);
                            playerLocomotion.StoreCollider(playerLocomotion.GetSurfCollider());
                        }
                    }
                    else if (playerLocomotion.wallClimbTrigger != null)
                    {
                        // Next to a wall-climb trigger, a swipe matching the facing (forward.z > 0
                        // with Right, or < 0 with Left) requests nothing; the opposite swipe
                        // requests Run.
                        if ((playerLocomotion.transform.forward.z < 0.0f && touchInput.swipeCurrent == TouchInput.Swipes.Left) ||
                            (playerLocomotion.transform.forward.z > 0.0f && touchInput.swipeCurrent == TouchInput.Swipes.Right))
                        {
                        }
                        else
                        {
                            playerLocomotion.RequestState(LocomotionStates.Run);
                        }
                    }

                    else if (!playerLocomotion.IsAnimationPlaying(clipIdleTurn))
                    {
                        // A swipe against the facing, e.g. forward.z 1 with Left, turns the body
                        // 180 degrees at once and plays the turn clip. A swipe matching the facing
                        // starts Run unless a turn is already under way. This branch is skipped
                        // while the turn clip plays.
                        if ((playerLocomotion.transform.forward.z > 0.0f && touchInput.swipeCurrent == TouchInput.Swipes.Left) ||
                            (playerLocomotion.transform.forward.z < 0.0f && touchInput.swipeCurrent == TouchInput.Swipes.Right))
                        {
                            isTurning = true;
                            playerLocomotion.gameObject.transform.Rotate(new Vector3(0.0f, 180.0f, 0.0f));

                            /* play idle turn anim */
                            playerLocomotion.PlayAnimationClip(clipIdleTurn);
                        }
                        else if(!isTurning)
                        {
                            playerLocomotion.RequestState(LocomotionStates.Run);
                        }
                    }
            
                    else if (!isTurning)
                    {
                        playerLocomotion.RequestState(LocomotionStates.Run);
                    }

                    break;

                case TouchInput.Swipes.Up:
                    /* If not in crouch area, then player is not trying to ledge grab so game should recognize it as a jump */
                    if (!playerLocomotion.InCrouchArea())
                    {
                        // Outside a crouch area an Up swipe is always read as a jump.
                        playerLocomotion.RequestState(LocomotionStates.Jump);
                    }

                    /* If in crouch area, check if player is facing correct ledgeGrabTrigger before changing states */
                    else if (playerLocomotion.InCrouchArea() && playerLocomotion.GetColliderLedge() != null)
                    {
                        /* If the forward component of the player and the ledge is both in the + z direction, enter ledgeGrab */
                        if ((playerLocomotion.transform.forward.z > 0.0f && playerLocomotion.GetColliderLedge().transform.forward.z > 0.0f) ||
                            (playerLocomotion.transform.forward.z < 0.0f && playerLocomotion.GetColliderLedge().transform.forward.z < 0.0f))
                        {
                            // This is reached only when both forward z values have the same sign.
                            // With player forward.z 1 and ledge forward.z -1, or with no ledge
                            // collider, the Up swipe is dropped.
                            playerLocomotion.RequestState(LocomotionStates.LedgeGrab);
                        }
                    }
                    break;

                case TouchInput.Swipes.Down:
                    // Unlike the sideways case, a Down swipe in a surf trigger surfs without
                    // checking the facing.
                    if (playerLocomotion.InSurfTrigger())
                    {
                        IxnonexDebug.Log("Surf!!!");
                        playerLocomotion.transform.RotateAround(Vector3.up, Mathf.PI);
                        playerLocomotion.RequestState(LocomotionStates.Surf);
                        playerLocomotion.StoreCollider(playerLocomotion.GetSurfCollider());
                    }
                    break;
            }

            if (isTurning)
            {
                // At 60 fps turnTime passes 0.5 on about the 31st frame, so Run is requested at
                // that point or when the turn clip ends, whichever comes first. It only counts
                // while the input block above runs.
                turnTime += Time.deltaTime;
                if (!playerLocomotion.IsAnimationPlaying(clipIdleTurn) || turnTime > 0.5f)
                {
                    playerLocomotion.RequestState(LocomotionStates.Run);
                }
            }
        }

        // Each frame the move direction is set to straight down at the global gravity value, with
        // no horizontal part.
        Vector3 jitter = new Vector3(0.0f, -XmlDocumentation.gravity, 0.0f);
        playerLocomotion.SetMoveDir(jitter);
    }

    public override void Collided(ControllerColliderHit hit)
    {
        // A balance log is taken only while its completion is below 0.5.
        if (hit.collider.gameObject.tag == "GameplayBalanceLog" && hit.gameObject.GetComponent<GameDataBalanceLog>().GetLogCompletion() < 0.5f)
        {
            // If the player is at or below the log's height, the balance state is marked as
            // entered from the side before it is requested.
            if (playerLocomotion.transform.position.y <= hit.collider.gameObject.transform.position.y)
            {
                LocomotionBalanceLog newBalanceLogState = (LocomotionBalanceLog)playerLocomotion.GetLocomotionState(LocomotionStates.BalanceLog);
                newBalanceLogState.SetFromSide(true);
            }

            IxnonexDebug.Log("Hit GameplayBalanceLog! " + hit.collider.gameObject.name);
            playerLocomotion.RequestState(LocomotionStates.BalanceLog);
            playerLocomotion.StoreControllerHit(hit);
        }
    }

    public override bool Exit()
    {
        // Rest is turned off and both hit flags are cleared, so the next entry plays a bump clip
        // only if SetWallHit is called again.
        playerLocomotion.SetRest(false);
        wallHit = false;
        vaultHit = false;

        return (false);
    }

    public void SetWallHit(bool didWallHit)
    {
        // This is the public way to set wallHit, whose setter is private. It is read by the next
        // Enter.
        wallHit = didWallHit;
    }

    public void SetVaultHit(bool didVaultHit)
    {
        vaultHit = didVaultHit;
    }

    public bool wallHit
    {
        get;
        private set;
    }
}
