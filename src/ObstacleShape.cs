using UnityEngine;
using System.Collections.Generic;
using iSlash;
using Math = iSlash.Math;

/// <summary>
/// The mesh of an obstacle or iron edge. The mesh is built from the outline in the obstacle's own
/// space; shapePoints is the outline placed on the board (moved and turned with the obstacle).
/// A slash cuts it in two and the cut-off part falls away as a RemovedObstacle.
/// </summary>
public class ObstacleShape : DynamicShape
{
	public MeshCreatorSettings meshSettings = new MeshCreatorSettings();
	public Material[] materials;

	private ShapePoint[] localPoints;
	private float originalArea;
	private float _currentArea;
	private Vector3 position;
	private float angle;
	private BaseObstacle obstacle;
	private ShatterTool _shatter;
	private List<IntersectionPoint> tmpIntersections = new List<IntersectionPoint>(4);

	public MeshRenderer meshRenderer { get { return _meshRenderer; } }
	public MeshFilter meshFilter { get { return _meshFilter; } }
	public float currentArea { get { return _currentArea; } }
	public float areaPercentage { get { return _currentArea / originalArea; } }
	public ShatterTool shatter { get { return _shatter; } }

	public void Init(Vector3[] points, Vector2 aPosition, float anAngle, BaseObstacle anObstacle)
	{
		obstacle = anObstacle;
		localPoints = new ShapePoint[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			localPoints[i] = new ShapePoint(points[i].x, points[i].y, ShapePointType.Normal, i);
		}

		Init(localPoints, materials, meshSettings);
		originalArea = _currentArea = Math.ShapeArea(localPoints);
		_shapePoints = new ShapePoint[localPoints.Length];
		UpdateShapePointsByPositionAndAngle(aPosition, anAngle);
	}

	public void AddCollider(ShapeColliderType colliderType)
	{
		AddCollider(colliderType, _meshFilter.sharedMesh);
	}

	/// <summary>
	/// Places the outline on the board: turned by angle degrees, then moved to position.
	/// </summary>
	public void UpdateShapePointsByPositionAndAngle(Vector3 aPosition, float anAngle)
	{
		position = aPosition;
		angle = anAngle;
		Vector2 offset = new Vector2(aPosition.x, aPosition.y);

		if (_shapePoints.Length != localPoints.Length)
		{
			_shapePoints = new ShapePoint[localPoints.Length];
		}

		for (int i = 0; i < localPoints.Length; i++)
		{
			_shapePoints[i] = ShapePoint.Rotate(localPoints[i], anAngle) + offset;
		}
	}

	/// <summary>
	/// The crossing of the segment with the outline nearest to point1.
	/// </summary>
	public bool GetSegmentIntersectionPoint(Vector2 point1, Vector2 point2, out IntersectionPoint intersection)
	{
		GetSegmentIntersectionPoints(point1, point2, ref tmpIntersections);
		intersection = tmpIntersections.Count > 0 ? tmpIntersections[0] : IntersectionPoint.zero;
		return tmpIntersections.Count > 0;
	}

	/// <summary>
	/// Cuts the obstacle along the slash. The part inside shapePoints (isRemovedShapePoints: they
	/// are the piece cut off the board) or outside them (they are the piece that stays) falls away
	/// as removedObstacle.
	/// </summary>
	public bool Slice(Vector2 point1, Vector2 point2, ShapePoint[] shapePoints, bool isRemovedShapePoints, out RemovedObstacle removedObstacle)
	{
		removedObstacle = null;
		GetSegmentIntersectionPoints(point1, point2, ref tmpIntersections);

		if (tmpIntersections.Count < 2)
		{
			return false;
		}

		ShapePoint[] piece1, piece2;
		bool firstIsRight;
		if (!GetSlices(tmpIntersections[0], tmpIntersections[1], out piece1, out piece2, out firstIsRight))
		{
			return false;
		}

		bool firstInside = Math.PointInPolygon(Math.GetShapeCenter(piece1), shapePoints);
		bool firstRemoved = isRemovedShapePoints == firstInside;
		ShapePoint[] kept = ToLocal(firstRemoved ? piece2 : piece1);
		ShapePoint[] removed = ToLocal(firstRemoved ? piece1 : piece2);

		localPoints = kept;
		CreateShape(localPoints);
		_currentArea = Math.ShapeArea(localPoints);
		UpdateShapePointsByPositionAndAngle(position, angle);

		GameObject removedObj = new GameObject("Removed Obstacle");
		removedObj.layer = gameObject.layer;
		Transform removedTransform = removedObj.transform;
		removedTransform.parent = transform.parent;
		removedTransform.localPosition = transform.localPosition;
		removedTransform.localRotation = transform.localRotation;
		removedTransform.localScale = transform.localScale;

		removedObstacle = removedObj.AddComponent<RemovedObstacle>();
		removedObstacle.Init(removed, _meshRenderer.materials, meshSettings, _meshCreator, _shape.transform);

		return true;
	}

	public bool Slice(Vector2 point1, Vector2 point2, Plane[] slicePlanes, ShapePoint[] removedShapePoints, out GameObject removedShape)
	{
		RemovedObstacle removedObstacle;
		bool sliced = Slice(point1, point2, removedShapePoints, true, out removedObstacle);
		removedShape = removedObstacle != null ? removedObstacle.gameObject : null;
		return sliced;
	}

	/// <summary>
	/// Readies the mesh to be shattered (thunderbolt).
	/// </summary>
	public void InitShatterToolkit()
	{
		if (_shatter == null)
		{
			_shatter = _shape.AddComponent<ShatterTool>();
		}
	}

	private ShapePoint[] ToLocal(ShapePoint[] points)
	{
		Vector2 offset = new Vector2(position.x, position.y);
		ShapePoint[] result = new ShapePoint[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			result[i] = ShapePoint.Rotate(points[i] - offset, -angle);
		}
		return result;
	}
}
