/*
 * Holds trampoline bounce tuning and eases a trampoline object's scale back to a size.
 * ResetTrampoline arms a flag, and Update clears it once the scale is within 0.001 of that size.
 */
using UnityEngine;

[System.Serializable]
public class GameDataTrampoline : MonoBehaviour 
{
	public Vector3		lowTarget		= Vector3.zero;
	public Vector3		highTarget		= Vector3.zero;
	public Vector3		lowTargetLeft	= Vector3.zero;
	public Vector3		highTargetLeft	= Vector3.zero;
	
	public	float		trampolineBounce = 1.65f;
	public	float		maxBounce		= 20.0f;
	public	float		minBounce		= 5.0f;
	public	float		bounceBoost		= 0.25f;
	public	float		boostTime		= 0.5f;
	public	float		inAirLow		= 1.0f;
	public	float		inAirHigh		= 1.0f;
	
	public		GameObject				trampolineObject		= null;
	
	private		bool					resetTrampoline			= false;
	Vector3 	trampScale				= Vector3.zero;
	
	public void ResetTrampoline(Vector3 scale)
	{
		resetTrampoline = true;
		trampScale = scale;
	}
	
	void Update() 
	{
		if( resetTrampoline == true )
		{
			// A factor of deltaTime*10 closes a share of the remaining gap each frame, about 17%
			// at 60 fps, so the scale slows as it nears the target.
			trampolineObject.transform.localScale = Vector3.Lerp(trampolineObject.transform.localScale, trampScale, Time.deltaTime*10.0f);
			if(Vector3.Distance(trampolineObject.transform.localScale, trampScale) < 0.001f)
				resetTrampoline = false;
		}
	}
}
