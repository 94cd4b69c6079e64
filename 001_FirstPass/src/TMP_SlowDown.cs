/*
 * Sets every animation state on this object to playbackSpeed once at start, 0.2 by default.
 */
using UnityEngine;

public class TMP_SlowDown : MonoBehaviour 
{

	public float playbackSpeed = 0.2f;

	// Use this for initialization
	void Start () 
	{
		foreach(AnimationState state in animation)
		state.speed = playbackSpeed;
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
