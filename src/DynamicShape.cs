using UnityEngine;
using System.Collections.Generic;
using iSlash;
using Math = iSlash.Math;

/// <summary>
/// A flat outline shown as an extruded, bevelled mesh on a child object ("Shape"): hit tests,
/// crossings of a segment with the outline, and the two pieces of a cut. A point's cut value tells
/// the edge that starts there: 0 an edge of the level's outline, -1 the rest of such an edge after a
/// cut, n &gt; 0 the wall of the n-th cut.
/// </summary>
public class DynamicShape : MonoBehaviour
{
	private const float ON_EDGE_DISTANCE = 0.001f;
	private const float SAME_POINT_DISTANCE = 0.00001f;

	protected MeshCreator _meshCreator;
	protected MeshRenderer _meshRenderer;
	protected MeshFilter _meshFilter;
	protected ShapePoint[] _shapePoints;
	protected List<ShapePoint> tmpSlicePoints1;
	protected List<ShapePoint> tmpSlicePoints2;
	protected List<float> tmpDistances;
	protected GameObject _shape;
	protected Collider _collider;

	public ShapePoint[] shapePoints { get { return _shapePoints; } }
	public GameObject shape { get { return _shape; } }

	protected void Init(ShapePoint[] points, Material[] materials, MeshCreatorSettings settings, MeshCreator textureSource = null)
	{
		_shape = new GameObject("Shape");
		_shape.layer = gameObject.layer;
		Transform shapeTransform = _shape.transform;
		shapeTransform.parent = transform;
		shapeTransform.localPosition = Vector3.zero;
		shapeTransform.localRotation = Quaternion.identity;
		shapeTransform.localScale = Vector3.one;

		_meshFilter = _shape.AddComponent<MeshFilter>();
		_meshRenderer = _shape.AddComponent<MeshRenderer>();
		_meshRenderer.materials = materials;

		tmpSlicePoints1 = new List<ShapePoint>(points.Length);
		tmpSlicePoints2 = new List<ShapePoint>(points.Length);
		tmpDistances = new List<float>(points.Length);

		_meshCreator = new MeshCreator(settings, points, textureSource);
		_shapePoints = points;
		CreateShape(points);
	}

	/// <summary>
	/// Builds the mesh of the outline; _shapePoints is left as it is.
	/// </summary>
	protected void CreateShape(ShapePoint[] points)
	{
		_meshFilter.sharedMesh = _meshCreator.Create(points);
	}

	/// <summary>
	/// Rebuilds the mesh for the piece that stays after a cut (its cut wall is marked in its
	/// points).
	/// </summary>
	protected void CutShape(ShapePoint[] remainingShape, ShapePoint[] removedShape, Vector2 slashPoint1, Vector2 slashPoint2, bool usingFirstShape, bool firstShapeIsToTheRightOfCut)
	{
		CreateShape(remainingShape);
	}

	public void AddCollider(ShapeColliderType colliderType, Mesh mesh)
	{
		if (_collider != null)
		{
			Destroy(_collider);
			_collider = null;
		}

		if (colliderType == ShapeColliderType.BoxCollider)
		{
			BoxCollider box = _shape.AddComponent<BoxCollider>();
			box.center = mesh.bounds.center;
			box.size = mesh.bounds.size;
			_collider = box;
		}
		else if (colliderType == ShapeColliderType.MeshCollider)
		{
			MeshCollider meshCollider = _shape.AddComponent<MeshCollider>();
			meshCollider.sharedMesh = mesh;
			_collider = meshCollider;
		}
	}

	public void UpdateCollider()
	{
		Mesh mesh = _meshFilter.sharedMesh;

		if (_collider is MeshCollider)
		{
			MeshCollider meshCollider = (MeshCollider)_collider;
			meshCollider.sharedMesh = null;
			meshCollider.sharedMesh = mesh;
		}
		else if (_collider is BoxCollider)
		{
			BoxCollider box = (BoxCollider)_collider;
			box.center = mesh.bounds.center;
			box.size = mesh.bounds.size;
		}
	}

	public bool PointIsInside(Vector2 point)
	{
		return Math.PointInPolygon(point, _shapePoints);
	}

	/// <summary>
	/// Every crossing of the segment with the outline, nearest to point1 first. index is the edge
	/// (the index of its first point) and type the edge's type.
	/// </summary>
	public void GetSegmentIntersectionPoints(Vector2 point1, Vector2 point2, ref List<IntersectionPoint> intersections)
	{
		intersections.Clear();
		tmpDistances.Clear();
		int count = _shapePoints.Length;

		for (int i = 0; i < count; i++)
		{
			ShapePoint a = _shapePoints[i];
			Vector2 ip;

			if (SegmentsIntersect(point1, point2, a.ToVector2(), _shapePoints[(i + 1) % count].ToVector2(), out ip))
			{
				float distance = (ip - point1).sqrMagnitude;
				int n = 0;
				while (n < tmpDistances.Count && tmpDistances[n] <= distance) n++;

				tmpDistances.Insert(n, distance);
				intersections.Insert(n, new IntersectionPoint(ip.x, ip.y, ip.x, ip.y, a.type, i));
			}
		}
	}

	/// <summary>
	/// Splits the outline along the cut point1-point2 (both on the outline, on different edges).
	/// shape1 runs from point1 along the outline to point2, shape2 from point2 on to point1;
	/// firstShapeIsToTheRightOfCut tells whether shape1 lies to the right of point1 -> point2.
	/// </summary>
	public bool GetSlices(IntersectionPoint point1, IntersectionPoint point2, out ShapePoint[] shape1, out ShapePoint[] shape2, out bool firstShapeIsToTheRightOfCut)
	{
		shape1 = shape2 = null;
		firstShapeIsToTheRightOfCut = false;

		Vector2 cut1 = new Vector2(point1.x, point1.y);
		Vector2 cut2 = new Vector2(point2.x, point2.y);
		int edge1 = FindEdge(cut1);
		int edge2 = FindEdge(cut2);

		if (edge1 < 0 || edge2 < 0 || edge1 == edge2)
		{
			return false;
		}

		int cutId = 1;
		foreach (ShapePoint point in _shapePoints)
		{
			cutId = Mathf.Max(cutId, point.cut + 1);
		}

		CollectPiece(tmpSlicePoints1, cut1, edge1, cut2, edge2, cutId);
		CollectPiece(tmpSlicePoints2, cut2, edge2, cut1, edge1, cutId);

		if (tmpSlicePoints1.Count < 3 || tmpSlicePoints2.Count < 3)
		{
			return false;
		}

		shape1 = tmpSlicePoints1.ToArray();
		shape2 = tmpSlicePoints2.ToArray();
		// The pieces keep the outline's direction, so the first one (which ends on the cut run
		// backwards) is to the right of the cut when the outline is counterclockwise.
		firstShapeIsToTheRightOfCut = Math.SignedArea(_shapePoints) > 0;

		return true;
	}

	protected virtual void Update()
	{
	}

	/// <summary>
	/// The piece from start (on edge startEdge) along the outline to end (on edge endEdge), closed
	/// by the cut wall from end back to start. Points are renumbered from 0.
	/// </summary>
	private void CollectPiece(List<ShapePoint> piece, Vector2 start, int startEdge, Vector2 end, int endEdge, int cutId)
	{
		int count = _shapePoints.Length;
		ShapePoint edgePoint = _shapePoints[startEdge];

		piece.Clear();
		AddPoint(piece, new ShapePoint(start.x, start.y, edgePoint.type, 0, edgePoint.cut > 0 ? edgePoint.cut : -1));

		for (int i = (startEdge + 1) % count; ; i = (i + 1) % count)
		{
			AddPoint(piece, _shapePoints[i]);
			if (i == endEdge) break;
		}

		AddPoint(piece, new ShapePoint(end.x, end.y, ShapePointType.Normal, 0, cutId));

		if (piece.Count > 1 && ShapePoint.DistanceSquared(piece[0], piece[piece.Count - 1]) < SAME_POINT_DISTANCE)
		{
			piece.RemoveAt(piece.Count - 1);
		}

		for (int i = 0; i < piece.Count; i++)
		{
			ShapePoint point = piece[i];
			point.index = i;
			piece[i] = point;
		}
	}

	private static void AddPoint(List<ShapePoint> piece, ShapePoint point)
	{
		// A cut through a corner would repeat that corner.
		if (piece.Count > 0 && ShapePoint.DistanceSquared(piece[piece.Count - 1], point) < SAME_POINT_DISTANCE)
		{
			piece[piece.Count - 1] = point;
			return;
		}
		piece.Add(point);
	}

	/// <summary>
	/// The edge the point lies on, or -1.
	/// </summary>
	private int FindEdge(Vector2 point)
	{
		int count = _shapePoints.Length;
		int best = -1;
		float bestDistance = ON_EDGE_DISTANCE * ON_EDGE_DISTANCE;

		for (int i = 0; i < count; i++)
		{
			Vector2 a = _shapePoints[i].ToVector2();
			Vector2 d = _shapePoints[(i + 1) % count].ToVector2() - a;
			float t = d.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(point - a, d) / d.sqrMagnitude) : 0;
			float distance = (a + d * t - point).sqrMagnitude;

			if (distance <= bestDistance)
			{
				bestDistance = distance;
				best = i;
			}
		}

		return best;
	}

	/// <summary>
	/// Crossing of segment p1-p2 with edge a-b; the edge's end point belongs to the next edge.
	/// </summary>
	protected static bool SegmentsIntersect(Vector2 p1, Vector2 p2, Vector2 a, Vector2 b, out Vector2 intersection)
	{
		intersection = Vector2.zero;
		Vector2 r = p2 - p1, s = b - a;
		float denominator = r.x * s.y - r.y * s.x;

		if (denominator == 0)
		{
			return false;
		}

		Vector2 ap = a - p1;
		float t = (ap.x * s.y - ap.y * s.x) / denominator;
		float u = (ap.x * r.y - ap.y * r.x) / denominator;

		if (t < 0 || t > 1 || u < 0 || u >= 1)
		{
			return false;
		}

		intersection = p1 + r * t;
		return true;
	}
}
