/*
 * Spins its object by rotateBy per timeToRotate seconds, which is 90 degrees about y per second
 * with the defaults.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
	public Vector3 rotateBy;
	public float timeToRotate;

	public RotateObject()
	{
		rotateBy = new Vector3(0f, 90f, 0f);
		timeToRotate = 1f;
	}

	void Update () 
	{
		gameObject.transform.Rotate(rotateBy * (Time.deltaTime / timeToRotate));
	}
}
