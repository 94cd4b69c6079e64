/*
 * Draws in the editor a green outline for every non-trigger BoxCollider found in the scene, as a
 * rectangle in each collider's forward-up plane through its bounds center.
 */
using UnityEngine;

public class GameplayVisualizer : MonoBehaviour {

	BoxCollider[] sceneColliders;

	//Do this so we don't have to constantly recalc this function, doing it once each time it comes into view
	//is sufficient...

	void OnDrawGizmos()
	{
		// The collider list is gathered once and cached, so colliders added after the first draw
		// are not outlined.
		if(sceneColliders == null)
		{
			sceneColliders = FindObjectsOfType(typeof(BoxCollider)) as BoxCollider[];
		}
		
		Vector3[] volume = new Vector3[4];
		
		foreach(BoxCollider col in sceneColliders)
		{
			if(!col.isTrigger)
			{
				Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 0.5f);
	
				
				// Corners run back-top, back-bottom, front-bottom, front-top, using the collider's
				// extents along its own forward and up axes.
				volume[0] = col.transform.collider.bounds.center + col.transform.forward * -col.extents.z + col.transform.up * col.extents.y;
			
				
				
				volume[1] = col.transform.collider.bounds.center + col.transform.forward * -col.extents.z	+col.transform.up*-col.extents.y;
				
				
				
				volume[2] = col.transform.collider.bounds.center + col.transform.forward * col.extents.z + col.transform.up * -col.extents.y;
				
			    
			
				volume[3] = col.transform.collider.bounds.center + col.transform.forward * col.extents.z + col.transform.up * col.extents.y;
				
				Gizmos.DrawLine(volume[0],volume[1]);
				Gizmos.DrawLine(volume[1],volume[2]);
				Gizmos.DrawLine(volume[2],volume[3]);
				Gizmos.DrawLine(volume[3],volume[0]);
			}
		}
	}
}
