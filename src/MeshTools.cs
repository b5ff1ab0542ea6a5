using UnityEngine;

public static class MeshTools
{
	/// <summary>
	/// Adds a quad p1-p2-p3-p4 (two triangles, clockwise as seen from the front) with its uvs.
	/// </summary>
	public static void BuildQuad(MeshBuilder meshBuilder, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4)
	{
		int index = meshBuilder.vertices.Count;
		meshBuilder.vertices.Add(p1);
		meshBuilder.vertices.Add(p2);
		meshBuilder.vertices.Add(p3);
		meshBuilder.vertices.Add(p4);
		meshBuilder.uvs.Add(uv1);
		meshBuilder.uvs.Add(uv2);
		meshBuilder.uvs.Add(uv3);
		meshBuilder.uvs.Add(uv4);
		meshBuilder.triangles.Add(index);
		meshBuilder.triangles.Add(index + 1);
		meshBuilder.triangles.Add(index + 2);
		meshBuilder.triangles.Add(index);
		meshBuilder.triangles.Add(index + 2);
		meshBuilder.triangles.Add(index + 3);
	}
}
