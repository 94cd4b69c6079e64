/*
 * Holds a respawn position, which GetRespawnPoint returns unchanged, plus a list of objects and an
 * area count.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameDataRespawn : MonoBehaviour 
{
	[SerializeField]
	public Vector3		respawnPosition		= Vector3.zero;
	
	public List<GameObject> ObjectsToReset = new List<GameObject>();
	
	public int tutorialAreaCount = -1;
	
	public Vector3 GetRespawnPoint()
	{
		return(respawnPosition);
	}
}
