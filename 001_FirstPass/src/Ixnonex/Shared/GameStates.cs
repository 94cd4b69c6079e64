namespace Ixnonex.Shared
{
	// Ids of the states StateManager registers, in its order; BootLoading (0) is the first state.
	public enum GameStates
	{
		BootLoading,
		BootMain,
		BootError,
		MainMenuLoading,
		MainMenuMain,
		MainMenuError,
		ChallengeLoading,
		ChallengeMain,
		ChallengePause,
		ChallengeError,
		ChallengeIntro,
		ChallengeOutro,
		TitleState
	}
}
