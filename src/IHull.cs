/*
 * Hull with a mesh that splits along a plane into two hulls.
 */
using UnityEngine;

public interface IHull {
	Mesh GetMesh();
	void Split( Vector3 localPointOnPlane, Vector3 localPlaneNormal, bool fillCut, UvMapper uvMapper, ColorMapper colorMapper, out IHull resultA, out IHull resultB );
	bool IsEmpty { get; }
}
