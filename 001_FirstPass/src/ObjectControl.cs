using UnityEngine;
using System.Collections.Generic;
public class ObjectControl : MonoBehaviour 
{
	public List<GameObject> objectsToControl;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnTriggerEnter(Collider other)
	{
		// Each object's state is flipped, so entry and exit cancel out when both happen.
		foreach(GameObject obj in objectsToControl)
			obj.SetActive(!obj.activeSelf);
	}
	//added on trigger exit because of killbox
	void OnTriggerExit(Collider other)
	{
		// Exit flips the state again, which puts the objects back as they were before entry.
		foreach(GameObject obj in objectsToControl)
			obj.SetActive(!obj.activeSelf);
	}
}
