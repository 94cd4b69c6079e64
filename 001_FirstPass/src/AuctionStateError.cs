/*
 * Auction error state that only records its state ID; its enter, update and exit hooks are empty.
 */
using UnityEngine;
using Ixnonex.Shared;

public class AuctionStateError : BaseState
{
    public AuctionStateError(int state)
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
