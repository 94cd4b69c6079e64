/*
 * Error state for the main menu flow: logs once on entry and does nothing afterwards.
 */
using Ixnonex.Shared;

public class MainMenuStateError : BaseState
{
	public MainMenuStateError(int state)
		: base(state)
	{
		stateID = state;
	}

	public override void OnEnter()
	{
		IxnonexDebug.Log("Main Menu Error");
	}

	public override void OnUpdate(float dt)
	{
	}

	public override void OnExit()
	{
	}
}
