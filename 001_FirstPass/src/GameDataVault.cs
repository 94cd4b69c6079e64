/*
 * Holds three boolean vault options as fields, with no behavior of its own.
 */
using UnityEngine;

public class GameDataVault : MonoBehaviour 
{
	public		bool			autoVault		= false;
	public		bool			sameLevel		= false;
	public		bool			toFalling 		= false;
	
}
