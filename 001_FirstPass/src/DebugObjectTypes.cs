/*
 * Draws on-screen counts of loaded objects, grouped by type, while showTypes is enabled.
 */
using UnityEngine;

public class DebugObjectTypes : MonoBehaviour 
{
	/// <summary>
	/// Off by default, so nothing is drawn until it is switched on, for example in the Inspector.
	/// </summary>
	public bool showTypes = false;
	
	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}

	void OnGUI()
	{
		if(showTypes)
		{
			// Resources.FindObjectsOfTypeAll also returns assets and inactive objects, so these
			// counts cover more than the active scene. Each label runs a full search on every GUI
			// event.
			GUILayout.Label ("All " + Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object)).Length);
	       	GUILayout.Label ("Textures " + Resources.FindObjectsOfTypeAll(typeof(Texture)).Length);
	        GUILayout.Label ("AudioClips " + Resources.FindObjectsOfTypeAll(typeof(AudioClip)).Length);
	       	GUILayout.Label ("Meshes " + Resources.FindObjectsOfTypeAll(typeof(Mesh)).Length);
	       	GUILayout.Label ("Materials " + Resources.FindObjectsOfTypeAll(typeof(Material)).Length);
	       	GUILayout.Label ("GameObjects " + Resources.FindObjectsOfTypeAll(typeof(GameObject)).Length);
	       	GUILayout.Label ("Components " + Resources.FindObjectsOfTypeAll(typeof(Component)).Length);    
	       	GUILayout.Label ("Terrain " + Resources.FindObjectsOfTypeAll(typeof(Terrain)).Length);			
		}
	}
}
