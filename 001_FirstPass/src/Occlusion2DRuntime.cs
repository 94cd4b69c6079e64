using UnityEngine;

/// <summary>
/// Occlusion helper on the course camera (ChallengeCamera/Control/Camera). ChallengeStateIntro sets
/// doInit at each course start to have it set itself up again for the new course; nothing is
/// rendered here, so there is nothing to set up.
/// </summary>
public class Occlusion2DRuntime : MonoBehaviour
{
	public bool doInit;
}
