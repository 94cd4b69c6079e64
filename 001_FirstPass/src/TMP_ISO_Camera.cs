/*
 * Copies followObject's position to this object every frame, leaving its rotation unchanged.
 */
using UnityEngine;

public class TMP_ISO_Camera : MonoBehaviour 
{

	public GameObject followObject;

	// Use this for initialization
	void Start () 
	{	
	}
	
	// Update is called once per frame
	void Update () 
	{
		transform.position = followObject.transform.position;	
	}
}
