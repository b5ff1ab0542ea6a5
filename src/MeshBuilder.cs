using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Collects vertices, uvs and triangles and turns them into a Mesh.
/// </summary>
public class MeshBuilder
{
	public List<Vector3> vertices = new List<Vector3>();
	public List<Vector2> uvs = new List<Vector2>();
	public List<int> triangles = new List<int>();

	public Mesh CreateMesh()
	{
		Mesh mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	public void Clear()
	{
		vertices.Clear();
		uvs.Clear();
		triangles.Clear();
	}
}
