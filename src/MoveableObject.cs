using UnityEngine;
using System.Collections.Generic;
using iSlash;
using Math = iSlash.Math;

/// <summary>
/// An object on the board that moves along a PathData (back and forth, or round a closed path) or
/// drifts freely and bounces off the board's outline, turning by its MoveableRotateType. Its speed
/// is scaled by the speed factor (SetSpeedFactor).
/// </summary>
public class MoveableObject : ObjectOnShape
{
	private const int PATH_SEGMENTS_PER_UNIT = 10;

	[Header("Movement Settings")]
	/// <summary>
	/// Speed along the path, in units a second.
	/// </summary>
	[SerializeField] protected float _speed = 1f;
	/// <summary>
	/// Turning speed, in degrees a second.
	/// </summary>
	[SerializeField] protected float _rotationSpeed = 45f;

	protected bool _isMoving;
	protected float _rotationAngle;
	protected Vector3 _position;
	protected MoveableRotateType rotateType;
	protected PathData path;
	protected float timeOnPath;
	/// <summary>
	/// Where the object is on its path, 0 (start) to 1 (end).
	/// </summary>
	protected float positionOnPath;
	protected Direction directionOnPath;

	private Vector2 velocity;
	private List<Vector2> pathPoints;
	private List<float> pathDistances;
	private float pathLength;
	private float speedFactor = 1f;
	private float targetSpeedFactor = 1f;
	private float speedFactorRate;

	public bool isMoving { get { return _isMoving; } }
	public Vector3 position { get { return _position; } }

	/// <summary>
	/// Places the object; without a path it drifts at moveSpeed in the direction of angle.
	/// </summary>
	public void Init(GameController controller, BoundaryShape shape, Transform parent, Vector2 position, float moveSpeed, float angle, MoveableRotateType rotationType, PathData pathData = null)
	{
		base.Init(controller, shape, parent, position, Quaternion.Euler(0, 0, angle));

		rotateType = rotationType;
		_rotationAngle = angle;
		_position = transform.localPosition;
		velocity = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * moveSpeed;
		path = pathData != null && pathData.points != null && pathData.points.Count > 1 ? pathData : null;

		if (path != null)
		{
			BuildPath();
			positionOnPath = Mathf.Clamp01(path.positionOnPath);
			directionOnPath = path.reverseDir ? Direction.Reverse : Direction.Normal;
			timeOnPath = 0;
			UpdatePositionByPath(0, false);
		}
	}

	/// <summary>
	/// Changes the speed factor to speedFactor over time seconds (at once for 0).
	/// </summary>
	public void SetSpeedFactor(float factor, float time)
	{
		targetSpeedFactor = factor;

		if (time <= 0)
		{
			speedFactor = factor;
			speedFactorRate = 0;
		}
		else
		{
			speedFactorRate = Mathf.Abs(factor - speedFactor) / time;
		}
	}

	protected override void Update()
	{
		if (speedFactor != targetSpeedFactor)
		{
			speedFactor = speedFactorRate > 0 ? Mathf.MoveTowards(speedFactor, targetSpeedFactor, speedFactorRate * Time.deltaTime) : targetSpeedFactor;
		}

		UpdateLogic(Time.deltaTime * speedFactor);
	}

	protected virtual void UpdateLogic(float delta)
	{
		if (!_isMoving)
		{
			return;
		}

		if (path != null)
		{
			UpdatePositionByPath(delta, false);
		}
		else
		{
			UpdateFreeMovementRotation(delta);
		}
	}

	/// <summary>
	/// Drifts and turns; where the object meets the board's outline it is pushed back inside and its
	/// drift bounces off.
	/// </summary>
	protected virtual void UpdateFreeMovementRotation(float delta)
	{
		float angle = _rotationAngle + GetRotationStep(delta);
		Vector3 newPosition = new Vector3(_position.x + velocity.x * delta, _position.y + velocity.y * delta, _position.z);
		Vector2 push = GetBoundaryShapeIntersectionVector(newPosition, angle);

		if (push != Vector2.zero)
		{
			newPosition.x += push.x;
			newPosition.y += push.y;

			Vector2 normal = push.normalized;
			float along = Vector2.Dot(velocity, normal);
			if (along < 0)
			{
				velocity -= normal * (2 * along);
			}
		}

		UpdatePositionAndRotation(newPosition, angle);
	}

	protected virtual void UpdatePositionAndRotation(Vector3 newPosition, float angle)
	{
		_position = newPosition;
		_rotationAngle = angle;
		transform.localPosition = newPosition;
		transform.localRotation = Quaternion.Euler(0, 0, angle);
	}

	/// <summary>
	/// How far the object at position (turned by angle) reaches over the board's outline, as the
	/// vector that moves it back; zero when it is clear.
	/// </summary>
	protected virtual Vector2 GetBoundaryShapeIntersectionVector(Vector2 position, float angle)
	{
		float t = 0;
		Vector2 vector = Vector2.zero;
		float radius = Mathf.Max(_size.x, _size.y) * 0.5f;

		if (Math.CircleSegmentIntersectionVector(_boundaryShape.shapePoints, true, position, radius, ref t, ref vector))
		{
			// The outline pushes the object inwards.
			return Math.PointInPolygon(position, _boundaryShape.shapePoints) ? vector : -vector;
		}

		return Vector2.zero;
	}

	/// <summary>
	/// Moves along the path by delta seconds at _speed, turning back at the ends of an open path.
	/// With keepRotation the angle is left as it is.
	/// </summary>
	protected void UpdatePositionByPath(float delta, bool keepRotation)
	{
		float step = pathLength > 0 ? _speed * delta / pathLength : 0;
		timeOnPath += delta;
		positionOnPath += directionOnPath == Direction.Normal ? step : -step;

		if (path.closed)
		{
			positionOnPath = Mathf.Repeat(positionOnPath, 1f);
		}
		else if (positionOnPath > 1)
		{
			positionOnPath = Mathf.Max(0, 2 - positionOnPath);
			directionOnPath = Direction.Reverse;
		}
		else if (positionOnPath < 0)
		{
			positionOnPath = Mathf.Min(1, -positionOnPath);
			directionOnPath = Direction.Normal;
		}

		Vector2 tangent;
		Vector2 point = GetPointOnPath(positionOnPath, out tangent);
		float angle = _rotationAngle;

		if (!keepRotation)
		{
			angle = rotateType == MoveableRotateType.ByPath ? Mathf.Atan2(tangent.y, tangent.x) * Mathf.Rad2Deg : angle + GetRotationStep(delta);
		}

		UpdatePositionAndRotation(new Vector3(point.x, point.y, _position.z), angle);
	}

	/// <summary>
	/// Degrees to turn in delta seconds: CW turns clockwise, CCW counterclockwise, the ping-pong
	/// types turn one way going forward on the path and back the other way.
	/// </summary>
	private float GetRotationStep(float delta)
	{
		float step = _rotationSpeed * delta;
		bool forward = directionOnPath == Direction.Normal;

		switch (rotateType)
		{
			case MoveableRotateType.CW: return -step;
			case MoveableRotateType.CCW: return step;
			case MoveableRotateType.PinponOnPath: return forward ? -step : step;
			case MoveableRotateType.ReversePinponOnPath: return forward ? step : -step;
		}
		return 0;
	}

	/// <summary>
	/// Samples the path (a Catmull-Rom spline through its points when spline is set) into a
	/// polyline with the distance along it.
	/// </summary>
	private void BuildPath()
	{
		List<Vector3> points = path.points;
		int count = points.Count;
		pathPoints = new List<Vector2>();
		pathDistances = new List<float>();

		if (!path.spline)
		{
			for (int i = 0; i < count; i++) pathPoints.Add(points[i]);
		}
		else
		{
			int last = path.closed && count > 2 ? count - 1 : count;
			int segmentCount = path.closed ? last : last - 1;

			for (int i = 0; i < segmentCount; i++)
			{
				Vector2 p0 = points[path.closed ? (i - 1 + last) % last : Mathf.Max(i - 1, 0)];
				Vector2 p1 = points[i % last];
				Vector2 p2 = points[(i + 1) % last];
				Vector2 p3 = points[path.closed ? (i + 2) % last : Mathf.Min(i + 2, last - 1)];
				int steps = Mathf.Max(1, (int)(Vector2.Distance(p1, p2) * PATH_SEGMENTS_PER_UNIT));

				for (int s = 0; s < steps; s++)
				{
					float t = (float)s / steps;
					float t2 = t * t, t3 = t2 * t;
					pathPoints.Add(0.5f * (2 * p1 + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t2 + (3 * p1 - p0 - 3 * p2 + p3) * t3));
				}
			}
			pathPoints.Add(path.closed ? (Vector2)points[0] : (Vector2)points[last - 1]);
		}

		pathLength = 0;
		pathDistances.Add(0);
		for (int i = 1; i < pathPoints.Count; i++)
		{
			pathLength += Vector2.Distance(pathPoints[i - 1], pathPoints[i]);
			pathDistances.Add(pathLength);
		}
	}

	private Vector2 GetPointOnPath(float ratio, out Vector2 tangent)
	{
		float distance = ratio * pathLength;
		int i = 1;
		while (i < pathPoints.Count - 1 && pathDistances[i] < distance) i++;

		Vector2 a = pathPoints[i - 1], b = pathPoints[i];
		float segment = pathDistances[i] - pathDistances[i - 1];
		tangent = (b - a).normalized;
		return segment > 0 ? Vector2.Lerp(a, b, (distance - pathDistances[i - 1]) / segment) : a;
	}
}
