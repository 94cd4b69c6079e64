/*
 * Holds per-object ledge grab options as public fields, with no behavior.
 */
using UnityEngine;

public class GameDataLedgeGrab : MonoBehaviour 
{
	public	bool	autoPullUp		= false;
	public	float	ledgeClimbMult	= 1.0f;
	public	bool	allowLetGo		= true;
	public	bool	allowRollOver	= true;
}
