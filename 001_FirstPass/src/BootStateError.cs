/*
 * Boot error state whose constructor only passes the ID on to BaseState; its enter, update and
 * exit hooks are empty.
 */
using UnityEngine;
using Ixnonex.Shared;

public class BootStateError : BaseState
{
    private enum State
    {
        Loading,
    }

    private State state;

    public BootStateError(int state) : base(state)
    {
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
