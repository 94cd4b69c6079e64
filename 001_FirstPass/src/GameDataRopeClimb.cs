/*
 * Holds two per-object rope climb settings as fields, with no behavior.
 */
using UnityEngine;

public class GameDataRopeClimb : MonoBehaviour 
{
	public bool autoLedgeGrab = true;
	public float climbSpeedMult = 1.0f;
}
