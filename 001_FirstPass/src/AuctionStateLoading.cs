/*
 * Auction loading state that only records its state ID; its enter, update and exit hooks are
 * empty.
 */
using UnityEngine;
using Ixnonex.Shared;

public class AuctionStateLoading : BaseState
{
    private enum State
    {
        Loading,
    }

	private State state;
	
    public AuctionStateLoading(int state) : base(state)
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
