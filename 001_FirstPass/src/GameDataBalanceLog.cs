/*
 * Holds tuning values and a completion value for a balance obstacle. Awake stores the start
 * position, and ResetObstacle moves the object back to it, so a reset before Awake would use the
 * zero vector.
 */
using UnityEngine;

public class GameDataBalanceLog : MonoBehaviour 
{
	public 	float	balanceSpeed		= 3.0f;
	public 	float	balanceSpeedMin 	= 1.0f;
	public 	float	balanceSpeedMax 	= 5.0f;
	public	bool	slowDownToMin = false;
	public 	float 	playerSpeedMod	 	= 20.0f;
	public	float	playerSlowdownMod	= 10.0f;
	public	float	logSlowdownMod		= 0.25f;
	public  GameObject    gameplayObject      = null;
		
	Vector3 origin					  	= Vector3.zero;	
	float 	logCompletion					= 0;
	
	public void SetLogCompletion(float percent)
	{
		logCompletion = percent;
	}
	
	public float GetLogCompletion()
	{
		return(logCompletion);
	}
	
	void Awake() 
	{
		origin = this.transform.position;
	}
	
	
	public void ResetObstacle()
	{
		logCompletion = 0;
		this.gameObject.transform.position = origin;
		// A UniSplineComponent must be on the same object; GetComponent returns null without one.
		// The offset is then set to 0 on the iterator obtained from its spline.
		UniSplineComponent splineComponent = this.gameObject.GetComponent<UniSplineComponent>();
		BaseSpline.SplineIterator splineIterator = splineComponent.Spline.GetIterator();
		splineIterator.SetOffset(0);
	}
	
	
}
