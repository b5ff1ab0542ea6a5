/*
 * Edit-mode component that turns a closed 2D outline into a filled mesh and gives it a material
 * from Resources. Both DrawShape overloads copy their points into a list and pass it to MakeShape,
 * which links consecutive points into a loop of edges, triangulates it and replaces the
 * MeshFilter's shared mesh. Awake must run before Init or ChangeMaterial, since both use the
 * cached renderer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class LevelEditorShape : MonoBehaviour {
	protected MeshFilter meshFilter;
	protected MeshRenderer meshRenderer;

	void Awake () {
		meshFilter = GetComponent<MeshFilter>();
		meshRenderer = GetComponent<MeshRenderer>();
	}
	
	public void Init(int sortingOrder, string materialName) {
		Material material = LoadMaterial(materialName);
		meshRenderer.sortingOrder = sortingOrder;
		meshRenderer.sharedMaterial = material;
	}
	
	public void DrawShape(Vector3[] shapePoints) {
		int length = shapePoints.Length;
		List<Vector3> points = new List<Vector3>(length);
		for (int i=0; i<length; i++) {
			points.Add(shapePoints[i]);
		}
		MakeShape(points);
	}
	
	public void DrawShape(List<LevelShapePointData> shapePoints) {
		int length = shapePoints.Count;
		List<Vector3> points = new List<Vector3>(length);
		for (int i=0; i<length; i++) {
			points.Add(shapePoints[i].point);
		}
		MakeShape(points);
	}
	
	private void MakeShape(List<Vector3> points) {
		int length = points.Count;
		List<int> edges = new List<int>(length);
		// Edges are stored as index pairs with the last pairing back to 0; for 3 points: 0,1, 1,2,
		// 2,0.
		for (int i=0; i<length; i++) {
			edges.Add (i);
			if (i+1 == length) {
				edges.Add (0);
			}
			else {
				edges.Add (i+1);
			}
		}
		
		ITriangulator triangulation = new Triangulator(points, edges, new Vector3(0, 0, -1));
		int[] newEdges, newTriangles, newTriangleEdges;
		// Only newTriangles feeds the mesh; its vertices are the input points.
		triangulation.Fill(out newEdges, out newTriangles, out newTriangleEdges);
		int pointLength = points.Count;
		// One normal per vertex; the loop below sets each to +Z.
		Vector3[] normals = new Vector3[pointLength];
		for (int i=0; i<pointLength; i++) {
			if (i < pointLength) {
				normals[i] = new Vector3(0, 0, 1);
			}
			else {
				normals[i] = new Vector3(0, 0, -1);
			}
		}
	
		Mesh shapeMesh = new Mesh();
		shapeMesh.vertices = points.ToArray();
		shapeMesh.triangles = newTriangles;
		shapeMesh.normals = normals;
		
		// A new Mesh is built and assigned on every call.
		meshFilter.sharedMesh = shapeMesh;
	}
	
	protected Material LoadMaterial(String name) {
		// Materials come from Resources under LevelEditor/Materials; Resources.Load returns null
		// when nothing is found there.
		String path = "LevelEditor/Materials/" + name;
		return Resources.Load<Material>(path);
	}
	
	public void ChangeMaterial(String materialName) {
		meshRenderer.sharedMaterial = LoadMaterial(materialName);
	}
}
