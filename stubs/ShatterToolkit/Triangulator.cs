// Stands in for Shatter Toolkit's Triangulator: fills the outline given by points and edges (pairs of
// point indices, joined into closed loops) with triangles, by ear clipping in the plane facing
// normal. Triangles are wound so Vector3.Cross(b - a, c - a) points along normal. newEdges gets the
// diagonals it adds (pairs of point indices); newTriangleEdges, for each triangle, the indices of its
// three edges in the given edges followed by the new ones.
using System.Collections.Generic;
using UnityEngine;

public class Triangulator : ITriangulator
{
	readonly List<Vector3> points;
	readonly List<int> edges;
	readonly Vector3 normal;

	public Triangulator(List<Vector3> points, List<int> edges, Vector3 normal)
	{
		this.points = points;
		this.edges = edges;
		this.normal = normal;
	}

	public void Fill(out int[] newEdges, out int[] newTriangles, out int[] newTriangleEdges)
	{
		var edgeIndex = new Dictionary<long, int>();
		var next = new Dictionary<int, int>();
		for (int i = 0; i + 1 < edges.Count; i += 2)
		{
			edgeIndex[Key(edges[i], edges[i + 1])] = i / 2;
			next[edges[i]] = edges[i + 1];
		}

		var added = new List<int>();
		var triangles = new List<int>();
		var visited = new HashSet<int>();
		for (int i = 0; i + 1 < edges.Count; i += 2)
		{
			if (visited.Contains(edges[i])) continue;
			var loop = new List<int>();
			for (int p = edges[i]; !visited.Contains(p); )
			{
				visited.Add(p);
				loop.Add(p);
				if (!next.TryGetValue(p, out p)) break;
			}
			Clip(loop, triangles, added, edgeIndex);
		}

		var triangleEdges = new List<int>();
		for (int t = 0; t < triangles.Count; t += 3)
			for (int k = 0; k < 3; k++)
				triangleEdges.Add(edgeIndex[Key(triangles[t + k], triangles[t + (k + 1) % 3])]);

		newEdges = added.ToArray();
		newTriangles = triangles.ToArray();
		newTriangleEdges = triangleEdges.ToArray();
	}

	void Clip(List<int> loop, List<int> triangles, List<int> added, Dictionary<long, int> edgeIndex)
	{
		// Orient the loop so that its convex corners turn along the normal.
		Vector3 area = Vector3.zero;
		for (int i = 0; i < loop.Count; i++)
			area += Vector3.Cross(points[loop[i]], points[loop[(i + 1) % loop.Count]]);
		if (Vector3.Dot(area, normal) < 0f) loop.Reverse();

		while (loop.Count >= 3)
		{
			int n = loop.Count, ear = -1;
			for (int i = 0; i < n && ear < 0; i++)
				if (IsEar(loop, i)) ear = i;
			if (ear < 0) ear = 0; // only degenerate corners left: clip anyway
			int a = loop[(ear + n - 1) % n], b = loop[ear], c = loop[(ear + 1) % n];
			triangles.Add(a); triangles.Add(b); triangles.Add(c);
			foreach (long key in new[] { Key(a, b), Key(b, c), Key(c, a) })
				if (!edgeIndex.ContainsKey(key))
				{
					edgeIndex[key] = edges.Count / 2 + added.Count / 2;
					added.Add((int)(key >> 32)); added.Add((int)key);
				}
			loop.RemoveAt(ear);
		}
	}

	bool IsEar(List<int> loop, int i)
	{
		int n = loop.Count;
		Vector3 a = points[loop[(i + n - 1) % n]], b = points[loop[i]], c = points[loop[(i + 1) % n]];
		if (Turn(a, b, c) <= 0f) return false;
		for (int j = 0; j < n; j++)
		{
			if (j == i || j == (i + n - 1) % n || j == (i + 1) % n) continue;
			Vector3 p = points[loop[j]];
			if (Turn(a, b, p) >= 0f && Turn(b, c, p) >= 0f && Turn(c, a, p) >= 0f) return false;
		}
		return true;
	}

	float Turn(Vector3 a, Vector3 b, Vector3 c)
	{
		return Vector3.Dot(Vector3.Cross(b - a, c - a), normal);
	}

	static long Key(int a, int b)
	{
		return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
	}
}
