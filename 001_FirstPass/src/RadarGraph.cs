/*
 * Builds a filled polygon mesh from a list of radial lengths, one spoke per value. It colours the
 * mesh with a one-pixel texture on a material made from the named shader. ClearGraph empties the
 * last mesh built.
 */
using UnityEngine;
using System.Collections.Generic;

public class RadarGraph: MonoBehaviour
{
    public Mesh mesh;
    public MeshFilter meshFilter;

	private void Awake()
	{
		//Sets up the a MeshFilter if there isn't one.
		meshFilter = gameObject.GetComponent<MeshFilter>();
        // Awake adds a MeshRenderer only when the MeshFilter is missing. CreateRadarGraph uses
        // renderer, so an object that already has a filter needs its own renderer.
        if (meshFilter == null)
        {
            gameObject.AddComponent<MeshRenderer>();
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }
	}
	
	public void CreateRadarGraph (List<float> sideLengths, string shaderName, Color graphColor)
	{
        // Each call creates a new Mesh, Material and texture rather than reusing the previous
        // ones.
        mesh = new Mesh();
        meshFilter.mesh = mesh;

        //Calculate the placement of each point in the graph.
        List<Vector3> vert = new List<Vector3>();
        int sideLength = sideLengths.Count;
        // The first spoke points straight up, at 90 degrees, and each next spoke is 360/count
        // degrees further counter-clockwise; five values give 72-degree steps.
        float angle = (Mathf.PI / 2.0f);
        float angleSep = (2 * Mathf.PI) / sideLength;
        for(int i = 0; i < sideLength; ++i)
        {
            // Each side is its own triangle of centre, spoke i and spoke i+1, with the last side
            // wrapping back to spoke 0. Five values give 15 unshared vertices and 5 triangles.
            vert.Add(Vector3.zero);
            vert.Add(new Vector3(Mathf.Cos(angle) * sideLengths[i], Mathf.Sin(angle) * sideLengths[i], 0 ));
            angle += angleSep;
            vert.Add(new Vector3(Mathf.Cos(angle) * sideLengths[(i+1)%sideLength], Mathf.Sin(angle) * sideLengths[(i + 1) % sideLength], 0));
        }

        //Build the triangle indices and UV's
        List<int> triangles = new List<int>();
        List<Vector2> uvs = new List<Vector2>();
        for (int i = 0; i < vert.Count; ++i)
        {
            triangles.Add(i);
            uvs.Add(Vector2.zero);
        }

        //Assign the mesh data.
        mesh.vertices = vert.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.uv = uvs.ToArray();

        //Set the material
        renderer.material = new Material(Shader.Find(shaderName));
        Texture2D fillTexture = new Texture2D(1, 1);
        fillTexture.SetPixel(0, 0, graphColor);
        fillTexture.Apply();
        renderer.material.mainTexture = fillTexture;

        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();

	}

    public void ClearGraph()
    {
        if (mesh != null)
            mesh.Clear();
    }
}
