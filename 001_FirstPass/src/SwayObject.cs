/*
 * Rocks an object back and forth about one local axis by setting its Euler angles each frame from
 * a point that moves around the unit circle. The angular speed drifts toward a random target,
 * which is picked again every speedChangeTime seconds.
 */
using System;
using UnityEngine;

public class SwayObject : MonoBehaviour
{
	public Vector3 rotateBy;
	public float maxRotation;
	
	public int maxSpeed = 5;
	
	Vector2 testPoint = Vector2.zero;
	Vector2 circlePoint = Vector2.zero;
	Vector2 pointVector = Vector2.zero;
	
	Vector3 rotation = Vector3.zero;
	
	private System.Random rand;
	public float speedChangeTime;
	private float currentSpeedTime;
	private float targetSpeed;
	private float currentSpeed;
	private float tempSpeed;
	
	public SwayObject()
	{
		rand = new System.Random();
		
		currentSpeedTime = 0;
		// This runs at construction, while maxSpeed still holds its initializer value of 5, so the
		// starting speed is 5/2 = 2 by integer division, whatever the Inspector sets.
		targetSpeed = maxSpeed / 2;
		
		currentSpeed = targetSpeed;
	}
	
	private void Update()
	{
		currentSpeedTime += Time.deltaTime;
		
		if(currentSpeedTime >= speedChangeTime)
		{
			currentSpeedTime = 0f;
			// Next excludes its upper bound, so the +1 makes the target range 1 to maxSpeed
			// inclusive; with maxSpeed 5 the target is 1 to 5.
			targetSpeed = rand.Next(1, maxSpeed+1);
		}
		
		// Each frame closes a deltaTime/5 share of the gap; at deltaTime 0.02 that is 0.4% per
		// frame, so speed changes smoothly.
		currentSpeed = Mathf.Lerp(currentSpeed, targetSpeed, Time.deltaTime / 5f);
		
		// testPoint is set once, on the first frame after Inspector values apply; Sin reads
		// maxRotation as radians, giving the point (0, 1/sin(maxRotation)).
		if(testPoint == Vector2.zero)
		{	
			testPoint = new Vector2(0, 1/Mathf.Sin(maxRotation));
		}
		
		tempSpeed = currentSpeed;
		
		circlePoint = new Vector2(Mathf.Cos(Time.time * currentSpeed), Mathf.Sin(Time.time * currentSpeed));
		pointVector = new Vector2(circlePoint.x - testPoint.x, circlePoint.y - testPoint.y);
				
		rotation = Vector3.zero;
			
		if(Mathf.Abs(rotateBy.x) > 0f)
		{
			// testPoint normalized is (0,±1), so the dot equals ±sin(Time.time*currentSpeed),
			// which lies between -1 and 1; this scales the angle to ±maxRotation times the axis
			// weight.
			rotation = new Vector3(Vector2.Dot(testPoint.normalized, circlePoint.normalized) * maxRotation * rotateBy.x, 0f, 0f);
		}
	
		if(Mathf.Abs(rotateBy.y) > 0f)
		{
			rotation = new Vector3(0f, Vector2.Dot(testPoint.normalized, circlePoint.normalized) * maxRotation * rotateBy.y, 0);
		}
	
		// Each axis check overwrites the one before it, so only the last nonzero component of
		// rotateBy takes effect, with z taking precedence over y and y over x.
		if(Mathf.Abs(rotateBy.z) > 0f)
		{
			rotation = new Vector3(0, 0, Vector2.Dot(testPoint.normalized, circlePoint.normalized) * maxRotation * rotateBy.z); 
		}
	
		// Replaces the local rotation outright rather than adding to it.
		transform.localEulerAngles = rotation;
	}
}
