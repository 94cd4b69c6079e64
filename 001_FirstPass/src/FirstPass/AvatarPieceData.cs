using UnityEngine;
using NinjaWarriorClassLib;

namespace FirstPass
{
	/// <summary>
	/// One avatar piece parsed from its bundle name. skinned is true when the bundle had bone
	/// names.
	/// </summary>
	public class AvatarPieceData
	{
		public string name;
		public string rig;
		public bool skinned;
		public Object avatarPiece;
		public string[] boneNames;
		public Material[] materials;

		public string setName;
		public string part;
		public string variant;
		public string gender;
		public string plus;

		public NWEquipmentSlot slot;

		public AvatarPieceData()
		{
		}

		// Instantiates the mesh, creates a MeshFilter and Renderer and puts it on the gameObject to make it non skinned if it's skinned
		public GameObject InstantiateNonSkinnedMesh()
		{                   
			// Non-skinned pieces are returned as plain instances.
			GameObject go = (GameObject)Object.Instantiate(avatarPiece);

			if (!skinned)
			{
				return go;
			}

			SkinnedMeshRenderer skinnedMeshRenderer = go.GetComponent<SkinnedMeshRenderer>();

			MeshRenderer rend = go.AddComponent<MeshRenderer>();
			MeshFilter meshFilter = go.AddComponent<MeshFilter>();

			meshFilter.mesh = skinnedMeshRenderer.sharedMesh;

			rend.sharedMaterials = skinnedMeshRenderer.sharedMaterials;

			//ZERO THE MESH
			var sum = Vector3.zero;
			// Reading meshFilter.mesh gives this filter its own mesh copy, so recentring leaves
			// the shared mesh alone. Vertices (0,0,0) and (2,4,0) average (1,2,0) and become
			// (-1,-2,0) and (1,2,0).
			var vertCount = meshFilter.mesh.vertexCount;
			for (var i = 0; i < vertCount; ++i)
			{
				sum += meshFilter.mesh.vertices[i];
			}
			// get average
			sum /= (float)vertCount;
			// Move each vertex in the mesh in an equal but opposite direction

			Vector3[] verts = meshFilter.mesh.vertices;
			for (var i = 0; i < vertCount; ++i)
			{
				verts[i] -= sum;
			}
			meshFilter.mesh.vertices = verts;

			// Destroy takes effect at the end of the frame, after the mesh has been copied.
			Object.Destroy(skinnedMeshRenderer);

			return go;
		}
	}
}
