/*
 * Builds a static preview of character models. Start instantiates every head and character prefab
 * under this object, then StripMeshes breaks each instance apart. Every renderer is moved, or
 * copied as a plain mesh, into a new container named after its object, and is filed in
 * PartsDictionary under a lowercase part key. The first object's parts stay visible; later
 * objects' parts are hidden except head pieces, so callers can switch pieces on through the
 * dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using MongoDB.Bson;
using Ixnonex.Shared;
using Ixnonex.NinjaWarrior;

public class GracesCharacterPreview : MonoBehaviour
{
	[SerializeField]
	GameObject[] headFBX;
	[SerializeField]
	GameObject[] characterFBX;

	GameObject[] instantiatedObjects;

	Dictionary<string, List<GameObject>> partsDictionary = new Dictionary<string, List<GameObject>>();
	/// <summary>
	/// Part key to the preview objects that provide it, filled during Start; later objects add
	/// their variants to the same list.
	/// </summary>
	public Dictionary<string, List<GameObject>> PartsDictionary
	{
		get { return partsDictionary; }
		private set { }
	}
	// Use this for initialization
	void Start () 
	{
		List<GameObject> tmpList = new List<GameObject>();

		if(headFBX != null)
		{
			foreach(GameObject hFBX in headFBX)
			{
				GameObject tmpGO = (GameObject)Instantiate(hFBX);
				tmpGO.transform.parent = transform;
				
				tmpList.Add(tmpGO);
			}
		}

		if(characterFBX != null)
		{
			foreach(GameObject cFBX in characterFBX)
			{
				// Null slots in the character array are skipped.
				if(cFBX != null)
				{
					GameObject tmpGO = (GameObject)Instantiate(cFBX);
					tmpGO.transform.parent = transform;

					tmpList.Add(tmpGO);
				}
			}
		}

		instantiatedObjects = tmpList.ToArray();

		StripMeshes();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Each instance gets a container named by the text before its first underscore, so "Ninja_01"
	/// becomes "Ninja".
	/// </summary>
	void StripMeshes()
	{
		List<GameObject> tmpDestroyList = new List<GameObject>();

		var isFirstObject = true;

		foreach(GameObject obj in instantiatedObjects)
		{
			var objName = obj.name.Split('_');

			var gameObjNameTemplate = objName[0];

			var gameObjName = new GameObject(gameObjNameTemplate);
			Transform objTransform = gameObjName.transform;
			objTransform.parent = transform;

			Transform[] bodyParts = obj.GetComponentsInChildren<Transform>();


			if(bodyParts != null)
			{
				bool addWings = false;

				foreach(Transform bParts in bodyParts)
				{
					if(bParts == null) continue;

					Renderer mesh = bParts.GetComponent<Renderer>();

					//We need to get rid of the transform objects.... 
					if(mesh == null)
					{
						// Destruction waits until the end because destroying a GameObject also
						// destroys its children, which would take renderers not yet moved out.
						tmpDestroyList.Add(bParts.gameObject);
						continue;
					}

					// The key is the second underscore segment in lowercase, or "head" when the
					// first segment is head: "Body_Arm_L" gives "arm". A name with no underscore
					// makes objName[1] throw.
					objName = bParts.name.Split('_');
					string str1 = objName[0].ToLower();
					string strName = objName[1];
					strName = strName.ToLower();
					if (str1.Equals("head")) strName = str1;
					if (!partsDictionary.ContainsKey(strName)) partsDictionary.Add(strName, new List<GameObject>());


					// Skinned renderers are copied into a new MeshFilter and MeshRenderer built
					// from the shared mesh data, so they display without their skeleton.
					if(mesh.GetType() == typeof(SkinnedMeshRenderer))
					{
						addWings = true;
						GameObject part = new GameObject(mesh.name);
						part.transform.parent = objTransform;

						MeshFilter filter = part.AddComponent<MeshFilter>();
						MeshRenderer meshRenderer = part.AddComponent<MeshRenderer>();

						SkinnedMeshRenderer tmpMesh = (SkinnedMeshRenderer)mesh;

						Mesh newMesh = new Mesh();

						newMesh.vertices = tmpMesh.sharedMesh.vertices;
						newMesh.triangles = tmpMesh.sharedMesh.triangles;
						newMesh.bounds = tmpMesh.sharedMesh.bounds;
						newMesh.normals = tmpMesh.sharedMesh.normals;
						newMesh.uv = tmpMesh.sharedMesh.uv;
						filter.mesh = newMesh;

						meshRenderer.materials = tmpMesh.materials;
						meshRenderer.material = tmpMesh.material;
						
						partsDictionary[strName].Add(part);
						
						if(!isFirstObject)
							part.SetActive(false);

						part.transform.localRotation = Quaternion.identity;
					}
					else 
					{
						Transform bone = mesh.transform;

						mesh.transform.parent = objTransform;
						partsDictionary[strName].Add(bone.gameObject);

						bone.transform.localRotation = Quaternion.identity;
						
						//Turn off all bones except the head
						if(!isFirstObject && strName != "head") 
							bone.gameObject.SetActive(false);

					}
				}
				// Later objects count as non-first only once an object has contributed a skinned
				// mesh; an object with only plain renderers leaves the flag unchanged.
				isFirstObject = !addWings;
			}
		}

		foreach(GameObject go in tmpDestroyList)
		{
			DestroyImmediate(go);
		}
	}
}
