// Stands in for UnityEngine.Renderer and UnityEngine.Rendering.ShadowCastingMode: holds materials, sorting and
// visibility settings; bounds are the world box of what it shows (sprite or mesh). Draws nothing.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool _enabled = true;
		Material[] _shared = new Material[0];
		int _instanced; // id of the renderer that made its own material copies (a clone made by Instantiate is not it)
		string _sortingLayerName = "Default";

		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public bool isVisible { get { return _enabled && gameObject.activeInHierarchy; } }
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get { return _sortingLayerName; } set { _sortingLayerName = value ?? "Default"; } }
		public int sortingLayerID { get { return SortingLayer.NameToID(_sortingLayerName); } set { _sortingLayerName = SortingLayer.IDToName(value); } }

		public Material sharedMaterial
		{
			get { return _shared.Length > 0 ? _shared[0] : null; }
			set { if (_shared.Length == 0) _shared = new Material[1]; else _shared = (Material[])_shared.Clone(); _shared[0] = value; _instanced = 0; }
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])_shared.Clone(); }
			set { _shared = value == null ? new Material[0] : (Material[])value.Clone(); _instanced = 0; }
		}

		// First access copies the shared materials into materials of this renderer only (as Unity does).
		public Material material
		{
			get { Instance(); return _shared[0]; }
			set { sharedMaterial = value; _instanced = GetInstanceID(); }
		}
		public Material[] materials
		{
			get { Instance(); return (Material[])_shared.Clone(); }
			set { sharedMaterials = value; _instanced = GetInstanceID(); }
		}

		void Instance()
		{
			if (_instanced == GetInstanceID() && _shared.Length > 0) return;
			Material[] m = _shared.Length > 0 ? (Material[])_shared.Clone() : new Material[1];
			for (int i = 0; i < m.Length; i++)
			{
				Material copy = m[i] != null ? new Material(m[i]) : new Material((Shader)null);
				copy.name = (m[i] != null ? m[i].name : "Default-Material") + " (Instance)";
				m[i] = copy;
			}
			_shared = m;
			_instanced = GetInstanceID();
		}

		// The box this renderer shows, in its own space; a point when there is nothing to show.
		internal virtual Bounds LocalBounds()
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}

		public Bounds bounds { get { return TransformBounds(transform.localToWorldMatrix, LocalBounds()); } }

		// World axis-aligned box around the eight corners of a local box.
		internal static Bounds TransformBounds(Matrix4x4 m, Bounds b)
		{
			Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents;
			Vector3 ext = new Vector3(
				Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
				Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
				Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
			return new Bounds(c, ext * 2f);
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds()
		{
			MeshFilter f = GetComponent<MeshFilter>();
			Mesh m = f != null ? f.sharedMesh : null;
			return m != null ? m.bounds : base.LocalBounds();
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;

		internal override Bounds LocalBounds()
		{
			return sprite != null ? sprite.bounds : base.LocalBounds();
		}
	}

	// Sorting layers by name; ids are handed out in the order names are first met ("Default" is 0).
	public struct SortingLayer
	{
		static readonly List<string> names = new List<string> { "Default" };

		public static int NameToID(string name)
		{
			lock (names)
			{
				int i = names.IndexOf(name);
				if (i < 0) { names.Add(name); i = names.Count - 1; }
				return i;
			}
		}
		public static string IDToName(int id)
		{
			lock (names) return id >= 0 && id < names.Count ? names[id] : "Default";
		}
	}
}
