// Stands in for Vectrosity (line drawing): a VectorLine holds its points, material, width and
// settings, and owns a GameObject (vectorObject) with a MeshFilter and MeshRenderer (holding an
// empty mesh and the material); it draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType { Continuous }

	public enum Joins { None, Weld }

	public enum EndCap { Mirror }

	public class VectorLine
	{
		static readonly Dictionary<string, object[]> endCaps = new Dictionary<string, object[]>();

		readonly string name;
		readonly Vector3[] points3;
		readonly float lineWidth;
		readonly LineType lineType;
		readonly Joins joins;
		public float textureScale;
		public bool continuousTexture;
		public string endCap;
		public GameObject vectorObject;
		public Mesh mesh;

		public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins = Joins.None)
		{
			this.name = name;
			points3 = points;
			lineWidth = width;
			this.lineType = lineType;
			this.joins = joins;
			mesh = new Mesh();
			vectorObject = new GameObject(name);
			vectorObject.AddComponent<MeshFilter>().mesh = mesh;
			vectorObject.AddComponent<MeshRenderer>().material = material;
		}

		public Material material
		{
			get { return vectorObject.GetComponent<MeshRenderer>().material; }
			set { vectorObject.GetComponent<MeshRenderer>().material = value; }
		}

		public int layer { get { return vectorObject.layer; } set { vectorObject.layer = value; } }
		public int sortingOrder { get { return vectorObject.GetComponent<MeshRenderer>().sortingOrder; } set { vectorObject.GetComponent<MeshRenderer>().sortingOrder = value; } }
		public int sortingLayerID { get { return vectorObject.GetComponent<MeshRenderer>().sortingLayerID; } set { vectorObject.GetComponent<MeshRenderer>().sortingLayerID = value; } }

		/// <summary>Names an end cap (its material and texture) for lines to use by name.</summary>
		public static void SetEndCap(string name, EndCap capType, Material material, Texture2D texture)
		{
			endCaps[name] = new object[] { capType, material, texture };
		}

		/// <summary>Nothing is drawn, so the line's points are left as they are.</summary>
		public void MakeSpline(Vector3[] splinePoints, int segments, bool loop) { }

		public void AddNormals() { }

		/// <summary>Nothing is drawn; the mesh stays as it is.</summary>
		public void Draw3D() { }
	}
}
