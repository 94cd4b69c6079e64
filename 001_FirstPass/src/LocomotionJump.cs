/*
 * Runs the player's jump state. The constructor turns the jump height into a launch speed. Enter
 * checks for a ledge close enough to grab in the air and forces the swipe to Up, so the first
 * Update launches at once: it plays the clip, then builds a velocity from that speed plus the
 * current forward z speed. Later Updates apply gravity until the apex, then request WallJump or
 * Fall. Exit counts the jump toward achievements and may tell the run state to keep its speed.
 */
using UnityEngine;
using XmlDocumentation = Ixnonex.NinjaWarrior.Globals;
using NinjaWarriorClassLib.Achievements;

public class LocomotionJump : LocomotionBase
{
    /// <summary>
    /// Changed through the constructor and SetJumpHeight, which both recompute jumpSpeed from it.
    /// </summary>
    private float jumpHeight = 2.0f;
    /// <summary>
    /// While true, Update waits for an Up swipe before launching; after the launch, gravity is
    /// applied instead.
    /// </summary>
    bool isCharge = true;
    private AnimationClip clipJump;
    private float jumpSpeed;
    /// <summary>
    /// This holds the live velocity during the jump: set at launch and lowered by gravity each
    /// frame.
    /// </summary>
    private Vector3 jumpDir;
    private Vector3 initialVelocity;
    private Quaternion jumpRotation;
    LocomotionVault vaultState;

    public LocomotionJump(PlayerLocomotion playerLocomotion, TouchInput touchInput, float jumpHeight) : base(playerLocomotion, touchInput)
    {
        clipJump = Resources.Load("Animations/Old/NW_jump_001", typeof(AnimationClip)) as AnimationClip;

        playerLocomotion.AddAnimationClip(clipJump);

        this.jumpHeight = jumpHeight;
        // From v² = 2gh, this is the upward speed whose constant deceleration g peaks at height h.
        // For example, h 2 and g 9.8 give sqrt(39.2), about 6.26.
        jumpSpeed = Mathf.Sqrt(jumpHeight * 2.0f * XmlDocumentation.gravity);
    }

    /// <summary>
    /// Only the states listed here can follow a jump, and any other request gets null.
    /// </summary>
    public override LocomotionBase DoMove(LocomotionStates newMove)
    {
        if (newMove == LocomotionStates.Fall)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Fall);
        }
        else if (newMove == LocomotionStates.WallJump)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.WallJump);
        }
        else if (newMove == LocomotionStates.WallClimb)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.WallClimb);
        }
        else if (newMove == LocomotionStates.RopeClimb)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.RopeClimb);
        }
        else if (newMove == LocomotionStates.LedgeGrab)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.LedgeGrab);
        }
        else if (newMove == LocomotionStates.RopeSwing)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.RopeSwing);
        }
        else if (newMove == LocomotionStates.RopeSlide)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.RopeSlide);
        }
        else if (newMove == LocomotionStates.Ragdoll)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Ragdoll);
        }
        else if (newMove == LocomotionStates.BarSwing)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.BarSwing);
        }
        else if (newMove == LocomotionStates.Vault)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Vault);
        }
        else if (newMove == LocomotionStates.Idle)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Idle);
        }
        else if (newMove == LocomotionStates.BalanceLog)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.BalanceLog);
        }
        return (null);
    }

    public override bool Enter()
    {
        if (vaultState == null)
        {
            vaultState = playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Vault) as LocomotionVault;
        }
        // Re-armed on each entry so each jump starts with a fresh launch.
        isCharge = true;

        if (!touchInput.IsEnded())
        {
            
        }

        /* This checks if you are close enough to a ledge and facing it then ledge grabbing when you are in the air */
        Collider ledgeCollider = playerLocomotion.GetColliderLedge();
        if (ledgeCollider != null)
        {
            /* Utilizing dot products here to get the correct cos value and find angle between the collider and the player */
            Vector3 ledgeDirection = ledgeCollider.transform.position - playerLocomotion.transform.position;

            // The first dot test needs the ledge to lie ahead along its own forward. The second
            // needs the player to face within about 25.8 degrees of the ledge's forward (acos
            // 0.9), since both forwards are unit vectors.
            if (Vector3.Dot(ledgeCollider.transform.forward, ledgeDirection) > 0.01f && Vector3.Dot(ledgeCollider.transform.forward, playerLocomotion.transform.forward) > 0.9f)
            {
                // The collider is stored only when the request reports success.
                if (playerLocomotion.RequestState(LocomotionStates.LedgeGrab, false, 10))
                {
                    playerLocomotion.StoreCollider(ledgeCollider);
                }
            }
        }

        // Forcing Up here lets the first Update launch the jump without waiting for a new swipe.
        touchInput.swipeCurrent = TouchInput.Swipes.Up;

        return false;
    }

    public override void Update()
    {
        // This needs vaultState, which is cached in Enter.
        vaultState.CheckForBadVault();

        /* Wait for an up swipe before playing the animation and jump */
        if (isCharge)
        {
            if (touchInput.swipeCurrent == TouchInput.Swipes.Up)
            {
                isCharge = false;
                
                playerLocomotion.PlayAnimationClip(clipJump);
                
                AudioController.Play("Jump");
                // Launch velocity is jumpSpeed upward plus the current forward z speed, and the
                // sideways x part is dropped. Clearing input afterwards keeps the forced Up from
                // being read again.
                jumpDir = new Vector3(0.0f, Vector3.up.y, 0.0f);
                jumpDir *= jumpSpeed;
                initialVelocity = playerLocomotion.GetVelocity();
                initialVelocity.y = 0.0f;
                jumpDir += new Vector3(0.0f, 0.0f, initialVelocity.z);
                touchInput.Clear();
            }
            else if (touchInput.swipeCurrent == TouchInput.Swipes.Tap)
            {
            }
        }

        else
        {
            // Each frame gravity times delta time is taken off the vertical speed. With 6.26 and g
            // 9.8 the apex comes after about 0.64 seconds.
            jumpDir += new Vector3(0.0f, -XmlDocumentation.gravity * Time.deltaTime, 0.0f);
            playerLocomotion.SetMoveDir(jumpDir);

            // At the apex the jump always ends with a request: WallJump if a wall-jump collider
            // faces the player (dot below -0.9, about 25.8 degrees off head-on), otherwise Fall.
            if (jumpDir.y <= 0.0f)
            {
                Collider wallJumpCollider = playerLocomotion.GetWallJumpCollider();
                if (wallJumpCollider != null && Vector3.Dot(wallJumpCollider.transform.forward, playerLocomotion.transform.forward) < -0.9f)
                {
                    playerLocomotion.StoreCollider(wallJumpCollider);
                    playerLocomotion.RequestState(LocomotionStates.WallJump);
                }
                else
                {
                    playerLocomotion.RequestState(LocomotionStates.Fall);
                }
            }
        }
    }

    public override bool Exit()
    {
        // Any exit counts one jump toward achievements.
        AchievementManager.Instance.OnAchievementAction(AchievementType.Jump, 1);
        LocomotionRun run = (LocomotionRun)(playerLocomotion.GetLocomotionState(LocomotionStates.Run));
        // Only forward z speed is compared, so moving toward negative z never keeps speed. For
        // example, with a run speed of 10 the threshold is 4.
        if (playerLocomotion.GetVelocity().z >= (run.GetSpeedRun() / 2.5f))
        {
            /* If the player velocity is at least 40% of their fastest speed, keep their speed after the jump */
            run.KeepSpeed(true);
        }
        return (false);
    }

    public override void Collided(ControllerColliderHit hit)
    {
        if (hit.collider.gameObject.tag == "GameplayRopeClimb")
        {
            IxnonexDebug.Log("Hit ROPECLIMB! " + hit.collider.gameObject.name);

            // Rope climb and rope slide store the hit for the next state; rope swing requests its
            // state without storing it.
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
            playerLocomotion.RequestState(LocomotionStates.RopeSwing);
        }
        else if (hit.collider.gameObject.tag == "GameplayBalanceLog" && hit.gameObject.GetComponent<GameDataBalanceLog>().GetLogCompletion() < 0.5f)
        {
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

    public void SetJumpHeight(float newHeight)
    {
        this.jumpHeight = newHeight;
        // The new speed applies from the next launch; a jump already in flight keeps its jumpDir.
        jumpSpeed = Mathf.Sqrt(jumpHeight * 2.0f * XmlDocumentation.gravity);
    }
}
