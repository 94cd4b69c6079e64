using UnityEngine;

/// <summary>
/// Receiver, on the player avatar's root, of the AnimationEvents the locomotion states add to its
/// clips (VaultHit and TuckAndRollEvent require one). Nothing in the game reacts to them.
/// </summary>
public class AnimationEventListener : MonoBehaviour
{
	void BadLedgeEvent() {}
	void ClimbInEvent() {}
	void ClimbUpEvent() {}
	void VaultHit() {}
	void TuckAndRollEvent() {}
	void WallHitEvent() {}
	void HardLand() {}
	void TurnAroundEvent() {}
}
