/*
 * Holds four wall climb tuning fields, with no behavior of its own.
 */
using UnityEngine;

public class GameDataWallClimb : MonoBehaviour 
{
	public	bool	autoLedgeGrab	= true;
	public	float	climbSpeedMult	= 1.0f;
	public  float	stepHeight		= 2.0f;
	public	float	wallJumpSpeed 	= 8.0f;
}
