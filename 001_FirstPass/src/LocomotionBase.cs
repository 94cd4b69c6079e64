/*
 * Defines the common shape of every player locomotion state. Each state keeps the PlayerLocomotion
 * and TouchInput passed to its constructor, and uses DoMove to decide which state object a
 * requested move leads to. Each is driven through Enter, Update and Exit. The collision, gizmo and
 * obstacle-reset hooks do nothing unless overridden.
 */
using UnityEngine;

public abstract class LocomotionBase
{
    public enum LocomotionStates
    {
        Idle,
        Run,
        Jump,
        WallJump,
        Fall,
        Land,
        LandRun,
        RopeClimb,
        RopeSwing,
        RopeSlide,
        HardLand,
        LedgeGrab,
        BalanceLog,
        Ragdoll,
        Cutscene,
        Trampoline,
        WallClimb,
        BarSwing,
        Vault,
        Slide,
        Surf,
        TuckAndRoll,
        MAX,
    }

    
    protected PlayerLocomotion playerLocomotion;
    protected TouchInput touchInput;

    public abstract LocomotionBase DoMove(LocomotionStates newMove);
    public abstract bool Enter();
    public abstract void Update();
    public abstract bool Exit();
    

    public LocomotionBase(PlayerLocomotion playerLocomotion, TouchInput touchInput)
    {
        this.playerLocomotion = playerLocomotion;
        this.touchInput = touchInput;
    }

    public virtual void Collided(ControllerColliderHit hit)
    {
    }

    public virtual void OnDrawGizmos()
    {
    }

    public virtual void ResetObstacle()
    {
    }
}
