/*
 * Holds the player still during a cutscene. Enter plays the victory clip loaded in the
 * constructor, and Update clears the move direction every frame. DoMove allows leaving only to
 * Idle and returns null for anything else.
 */
using UnityEngine;

public class LocomotionCutscene : LocomotionBase
{
    private AnimationClip clipIdel;

    public LocomotionCutscene(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput)
    {
        clipIdel = Resources.Load("Animations/NW_victory_001", typeof(AnimationClip)) as AnimationClip;

        playerLocomotion.AddAnimationClip(clipIdel);
    }

    public override LocomotionBase DoMove(LocomotionStates newMove)
    {
        if (newMove == LocomotionStates.Idle)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Idle);
        }

        return null;
    }

    public override bool Enter()
    {
        playerLocomotion.PlayAnimationClip(clipIdel);
        return false;
    }

    public override void Update()
    {
        // Zeroed every frame, so no leftover movement carries the player while this state is
        // active.
        playerLocomotion.SetMoveDir(Vector3.zero);
    }

    public override bool Exit()
    {
        return false;
    }
}
