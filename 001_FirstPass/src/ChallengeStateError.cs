using UnityEngine;

using Ixnonex.Shared;

/// <summary>
/// Empty challenge error state; it only records its state ID.
/// </summary>
public class ChallengeStateError : BaseState
{
    public ChallengeStateError(int state)
        : base(state)
    {
        stateID = state;
    }

    public override void OnEnter()
    {
        
    }

    public override void OnUpdate(float dt)
    {

    }

    public override void OnExit()
    {

    }
}
