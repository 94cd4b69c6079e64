/*
 * Each frame, aims the camera along the mouse pointer's ray, held within a maximum angle of the
 * parent's rotation, and either eases toward that aim or snaps to it. SetLimit and ResetLimit
 * change the cap.
 */
using UnityEngine;

public class CameraLook : MonoBehaviour {
	
	bool outsideRect = false;
	private float cameraLimit = 30.0f;
	public float cameraSpeedMax = 10.0f;
	public bool doCameraLag = true;
	Vector3 clampedRotation;
	float cameraLimitBackup;
	Quaternion cameraRotatation;
	
	void Start()
	{
		this.cameraLimitBackup = this.cameraLimit;
	}
	
	void Update()
	{
		// The camera is first aligned with its parent so the mouse ray is built from that
		// orientation, not last frame's.
		transform.rotation = transform.parent.rotation;
		Vector3 forwardVector = camera.ScreenPointToRay(Input.mousePosition).direction;
		Quaternion rotationTarget = Quaternion.LookRotation(forwardVector, Vector3.up);
		
		float angleDifference = Quaternion.Angle(transform.parent.rotation, rotationTarget);
		if(angleDifference > cameraLimit)
		{
			// Slerp at limit/angle stops exactly at the cap: an aim 45 degrees off with a limit of
			// 30 gives t = 0.667, landing 30 degrees from the parent.
			rotationTarget = Quaternion.Slerp(transform.parent.rotation, rotationTarget, cameraLimit / angleDifference);
		}
		
		if(doCameraLag == true)
		{
			// For example, deltaTime 0.02 at speed 10 covers 20% of the remaining turn this frame.
			float step = Mathf.Min(Time.deltaTime * cameraSpeedMax, 1.0f);
	        transform.rotation = Quaternion.Slerp(cameraRotatation, rotationTarget, step);
	        cameraRotatation = transform.rotation;
		}
		else {
			transform.rotation = rotationTarget;
		}
	}
	
	public void SetLimit(float limit)
	{
		// Folds any angle into 0–180: -400 gives 40, and 270 gives 90.
		cameraLimit = Mathf.Abs(limit) % 360.0f;
		if(cameraLimit > 180.0f)
		{
			cameraLimit = 360.0f - cameraLimit;
		}
	}
	
	public void ResetLimit()
	{
		cameraLimit = Mathf.Abs(cameraLimitBackup) % 360.0f;
		if(cameraLimit > 180.0f)
		{
			cameraLimit = 360.0f - cameraLimit;
		}
	}
}
