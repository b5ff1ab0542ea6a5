// Stands in for UnityEngine.Mesh and UnityEngine.MeshFilter: vertex data, sub-mesh triangle lists and bounds.
// Arrays are copied in and out as Unity does, so a mesh is only changed through its setters.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
		Vector2[] _uv = new Vector2[0], _uv2 = new Vector2[0];
		Color[] _colors = new Color[0];
		Vector4[] _tangents = new Vector4[0];
		int[][] _sub = { new int[0] };
		Bounds _bounds;

		public Mesh() { }

		static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		public Vector3[] vertices { get { return Copy(_vertices); } set { _vertices = Copy(value); } }
		public Vector3[] normals { get { return Copy(_normals); } set { _normals = Copy(value); } }
		public Vector4[] tangents { get { return Copy(_tangents); } set { _tangents = Copy(value); } }
		public Vector2[] uv { get { return Copy(_uv); } set { _uv = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(_uv2); } set { _uv2 = Copy(value); } }
		public Color[] colors { get { return Copy(_colors); } set { _colors = Copy(value); } }
		public int vertexCount { get { return _vertices.Length; } }
		public Bounds bounds { get { return _bounds; } set { _bounds = value; } }

		// All sub-meshes' triangles in one list; setting it leaves one sub-mesh (and recalculates bounds, as Unity does).
		public int[] triangles
		{
			get
			{
				int n = 0;
				foreach (int[] s in _sub) n += s.Length;
				int[] all = new int[n];
				n = 0;
				foreach (int[] s in _sub) { Array.Copy(s, 0, all, n, s.Length); n += s.Length; }
				return all;
			}
			set { _sub = new int[][] { Copy(value) }; RecalculateBounds(); }
		}

		public int subMeshCount
		{
			get { return _sub.Length; }
			set
			{
				int[][] s = new int[Math.Max(value, 0)][];
				for (int i = 0; i < s.Length; i++) s[i] = i < _sub.Length ? _sub[i] : new int[0];
				_sub = s;
			}
		}
		public int[] GetTriangles(int submesh) { return Copy(_sub[submesh]); }
		public void SetTriangles(int[] tris, int submesh) { SetTriangles(tris, submesh, true); }
		public void SetTriangles(int[] tris, int submesh, bool calculateBounds)
		{
			if (submesh < 0 || submesh >= _sub.Length) throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
			int[][] s = (int[][])_sub.Clone();
			s[submesh] = Copy(tris);
			_sub = s;
			if (calculateBounds) RecalculateBounds();
		}

		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout)
		{
			_vertices = new Vector3[0]; _normals = new Vector3[0]; _tangents = new Vector4[0];
			_uv = new Vector2[0]; _uv2 = new Vector2[0]; _colors = new Color[0];
			_sub = new int[_sub.Length][];
			for (int i = 0; i < _sub.Length; i++) _sub[i] = new int[0];
			_bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0) { _bounds = new Bounds(); return; }
			Vector3 min = _vertices[0], max = _vertices[0];
			foreach (Vector3 v in _vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			Bounds b = new Bounds();
			b.SetMinMax(min, max);
			_bounds = b;
		}

		// Each vertex gets the normalized sum of the (area-weighted) normals of the triangles that use it.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[_vertices.Length];
			foreach (int[] s in _sub)
				for (int i = 0; i + 2 < s.Length; i += 3)
				{
					int a = s[i], b = s[i + 1], c = s[i + 2];
					if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
					Vector3 f = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
					n[a] += f; n[b] += f; n[c] += f;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			_normals = n;
		}

	}

	public sealed class MeshFilter : Component
	{
		Mesh _shared;
		int _owner; // id of the filter that made _shared its own copy (a clone made by Instantiate is not it)

		public Mesh sharedMesh { get { return _shared; } set { _shared = value; _owner = 0; } }

		// First access gives this filter its own copy of the shared mesh (a new one when there is none).
		public Mesh mesh
		{
			get
			{
				if (_owner != GetInstanceID() || ReferenceEquals(_shared, null))
				{
					Mesh m = new Mesh();
					if (_shared != null)
					{
						Mesh s = _shared;
						m.vertices = s.vertices; m.normals = s.normals; m.tangents = s.tangents; m.uv = s.uv; m.uv2 = s.uv2; m.colors = s.colors;
						m.subMeshCount = s.subMeshCount;
						for (int i = 0; i < s.subMeshCount; i++) m.SetTriangles(s.GetTriangles(i), i, false);
						m.bounds = s.bounds;
						m.name = s.name + " Instance";
					}
					_shared = m;
					_owner = GetInstanceID();
				}
				return _shared;
			}
			set { _shared = value; _owner = GetInstanceID(); }
		}
	}
}
