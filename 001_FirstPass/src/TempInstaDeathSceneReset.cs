/*
 * Reloads the current scene when an object tagged Player, matched case-insensitively, enters this
 * trigger.
 */
using UnityEngine;

public class TempInstaDeathSceneReset : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(other.transform.gameObject.tag.Equals("Player", System.StringComparison.OrdinalIgnoreCase))
		{
			Application.LoadLevel(Application.loadedLevel);
		}
	}
}
