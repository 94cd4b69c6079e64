/*
 * Holds the plant time and jump speed that LocomotionWallJump reads from the wall it hits.
 */
using UnityEngine;

public class GameDataWallJump : MonoBehaviour 
{
	public	float	wallPlantTime		= 0.5f;
	public	float	wallJumpSpeed 	= 8.0f;
}
