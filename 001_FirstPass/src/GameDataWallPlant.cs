/*
 * An empty component, so its presence on an object is all it carries.
 */
using UnityEngine;

public class GameDataWallPlant : MonoBehaviour 
{
	
	
}
