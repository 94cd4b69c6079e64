/*
 * Holds a single swing speed multiplier for the attached object.
 */
using UnityEngine;

public class GameDataRopeSwing : MonoBehaviour 
{
	public	float	swingSpeedMult	= 1.0f;
}
