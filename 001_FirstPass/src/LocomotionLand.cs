using UnityEngine;
using XmlDocumentation = Ixnonex.NinjaWarrior.Globals;

/// <summary>
/// Normal landing: holds the player in place while the land clip plays, then goes to Idle unless an
/// Up swipe jumps first.
/// </summary>
public class LocomotionLand : LocomotionBase
{
    private AnimationClip clipLand;

    public LocomotionLand(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput)
    {
        clipLand = Resources.Load("Animations/Old/NW_land_001", typeof(AnimationClip)) as AnimationClip;
        playerLocomotion.AddAnimationClip(clipLand);
    }

    public override LocomotionBase DoMove(LocomotionStates newMove)
    {
        if (newMove == LocomotionStates.Idle)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Idle);
        }
        else if (newMove == LocomotionStates.Jump)
        {
            playerLocomotion.SetWallClimbExit(false);
            return playerLocomotion.GetLocomotionState(LocomotionStates.Jump);
        }
        return (null);
    }

    public override bool Enter()
    {
        /* Here we just freeze the player horizontally and vertically set movement to gravity and play land animation once (this is to make it look like player is actually dropping, HIT THE GROUND, then play animation. but really he is only dropping by gravity and then play his hit land animation. */
        playerLocomotion.SetMoveDir(new Vector3(0.0f, -XmlDocumentation.gravity, 0.0f));
        playerLocomotion.PlayAnimationClip(clipLand);
        
        return false;
    }

    public override void Update()
    {
        switch (touchInput.swipeCurrent)
        {
            case TouchInput.Swipes.Up:
                IxnonexDebug.Log("Jump!!!");
                // The Jump request is made before the clip check, so a swipe during the landing
                // takes effect that frame.
                playerLocomotion.RequestState(LocomotionStates.Jump);
                break;
        }

        if (!playerLocomotion.IsAnimationPlaying(clipLand))
        {
            /* Wait for land animation to finish then set state to idle so player can resume running */
            playerLocomotion.RequestState(LocomotionStates.Idle);
        }
    }

    public override bool Exit()
    {
        return (false);
    }
}
