/*
 * Moves this object along a chain of splines in order, easing its progress along each one and
 * facing along the curve's tangent.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TMP_SplineCamera : MonoBehaviour
{
	public List<UniSplineComponent> splines = new List<UniSplineComponent>();
	public UniSplineComponent currentSpline;
	public float speed = 15.0f; 
	public float position = 0.0f;
	public Vector3 up = Vector3.up;
	public Ease.Easing easing;
	public float currentSpeed;
		
	private BaseSpline.SplineIterator splineIter;
	private int splineIndex = 0;
	// Use this for initialization
	void Start () {
		// splines must hold at least one entry; splineIndex then points at the next spline to use.
		currentSpline = splines[splineIndex];
		splineIndex++;
		splineIter = currentSpline.Spline.GetIterator ();
		splineIter.SetTransform (currentSpline.transform);
	}
	
	// Update is called once per frame
	void Update () {
		// Example: speed 15 with a 0.02 s frame advances position by 0.3 units.
		position += speed* Time.deltaTime;
		
		// Past the end of the last spline no switch happens and position keeps growing.
		if(position > currentSpline.Spline.Length && splineIndex < splines.Count)
		{
			currentSpline = splines[splineIndex];
			splineIndex++;
			splineIter = currentSpline.Spline.GetIterator();
			splineIter.SetTransform(currentSpline.transform);
			position = 0;
		}
		
		splineIter.SetOffset(Ease.EaseByType(easing,0,currentSpline.Spline.Length,position / currentSpline.Spline.Length));
		Vector3 lastPosition = transform.position;
		transform.position = splineIter.GetPosition();
		transform.rotation = Quaternion.LookRotation (splineIter.GetTangent(),up);
		// Measured from actual displacement, so it reflects the easing rather than speed.
		currentSpeed = (transform.position-lastPosition).magnitude/Time.deltaTime;
	}
}
