/*
 * Drives the StateManager singleton from Unity: Start requests the loading state matching the
 * scene name, and Update passes each frame's delta time.
 */
using Ixnonex.Shared;
using Ixnonex.NinjaWarrior;

public class StateManagerUnity : UnityEngine.MonoBehaviour
{
	void Start()
	{
		// Scene names are lowered so the checks ignore case; any other scene requests
		// ChallengeLoading only when a player exists.
		if(UnityEngine.Application.loadedLevelName.ToLower().Contains("boot"))			
		{
			if(StateManager.Instance.GetCurrentID() != (int)GameStates.BootLoading)
				StateManager.Instance.Set(GameStates.BootLoading);
		}
		else if(UnityEngine.Application.loadedLevelName.ToLower().Contains("mainmenu"))
		{
			if(StateManager.Instance.GetCurrentID() != (int)GameStates.MainMenuLoading)
				StateManager.Instance.Set(GameStates.MainMenuLoading);
		}
		else if(StateManager.Instance.GetCurrentID () != (int)GameStates.ChallengeLoading)
		{
			if(Globals.Player != null) // for stand-alone scenes
			{
				Globals.canReceiveMobileMessage = false;
				StateManager.Instance.Set(GameStates.ChallengeLoading);
			}
		}
	}

	void Update()
	{
		StateManager.Instance.Update(UnityEngine.Time.deltaTime);
	}
}
