using UnityEngine;
using Holoville.HOTween;
using iSlash;
using Math = iSlash.Math;

/// <summary>
/// A star on the board. It drifts and bounces inside the outline (and off the obstacles), or runs
/// along its path. The blade must not cross it; the slice must leave all stars on one side. Power
/// ups explode it, freeze it (it stops and falls away with the piece it stands on) or change it to
/// a bamboo star.
/// </summary>
public class Star : MoveableObject
{
	[Header("Star Settings")]
	[SerializeField] protected StarType _type = StarType.Standard;
	/// <summary>
	/// Radius the blade and the outline test against, at scale 1.
	/// </summary>
	[SerializeField] protected float _radius = 0.3f;
	/// <summary>
	/// Radius a slash must pass within to cut a sliceable star, at scale 1.
	/// </summary>
	[SerializeField] protected float _radiusForSlice = 0.2f;
	[SerializeField] protected bool _explodable = true;
	[SerializeField] protected bool _freezable = true;
	[SerializeField] protected bool _changableToBamboo = true;
	[SerializeField] protected MoveableRotateType _starRotateType = MoveableRotateType.CCW;
	/// <summary>
	/// Time a changing star takes to grow to its size.
	/// </summary>
	[SerializeField] protected float changeTime = 0.5f;

	[System.NonSerialized] public bool isDebugMode;

	protected StarStatus _coreStatus = StarStatus.Normal;
	protected float _scale = 1f;
	protected Vector2 velocity;
	protected GameObject iceBlock;

	public StarType type { get { return _type; } }
	public float radius { get { return _radius * _scale; } }
	public float radiusForSlice { get { return _radiusForSlice * _scale; } }
	public virtual bool sliceable { get { return false; } }
	public bool explodable { get { return _explodable && _coreStatus != StarStatus.Kicked; } }
	public bool freezable { get { return _freezable; } }
	public bool changableToBamboo { get { return _changableToBamboo; } }
	public StarStatus coreStatus { get { return _coreStatus; } }
	public bool hasPath { get { return path != null; } }

	/// <summary>
	/// Places the star; without a path it drifts at _speed in the direction of angle. A changing
	/// star (one that takes the place of another) grows from nothing to its scale first.
	/// </summary>
	public void Init(GameController controller, BoundaryShape shape, Transform parent, Vector2 position, float angle, PathData pathData, bool changing, float scale)
	{
		_scale = scale;
		transform.localScale = new Vector3(scale, scale, scale);

		base.Init(controller, shape, parent, position, _speed, angle, _starRotateType, pathData);

		velocity = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * _speed;
		_isMoving = true;

		if (changing)
		{
			_coreStatus = StarStatus.Changing;
			transform.localScale = Vector3.zero;
			HOTween.To(transform, changeTime, new TweenParms().IntId(Config.tweenIdGame).Prop("localScale", new Vector3(scale, scale, scale)).Ease(EaseType.EaseOutBack).OnComplete(OnChangeDidFinish));
		}
	}

	private void OnChangeDidFinish()
	{
		if (_coreStatus == StarStatus.Changing)
		{
			_coreStatus = StarStatus.Normal;
		}
	}

	protected override void Update()
	{
		base.Update();

		if (isDebugMode)
		{
			Vector3 center = transform.position;
			for (int i = 0; i < 16; i++)
			{
				float a1 = i * Mathf.PI / 8f, a2 = (i + 1) * Mathf.PI / 8f;
				Debug.DrawLine(center + new Vector3(Mathf.Cos(a1), Mathf.Sin(a1), 0) * radius, center + new Vector3(Mathf.Cos(a2), Mathf.Sin(a2), 0) * radius, Color.yellow);
			}
		}
	}

	#region movement

	protected override void UpdateFreeMovementRotation(float delta)
	{
		Vector3 newPosition;
		Vector3 newVelocity;
		bool isHit;

		GetFreeMovementPositionAndVelocity(delta, false, out newPosition, out newVelocity, out isHit);
		velocity = newVelocity;

		float step = _rotationSpeed * delta;
		float angle = _starRotateType == MoveableRotateType.CW ? _rotationAngle - step : _starRotateType == MoveableRotateType.CCW ? _rotationAngle + step : _rotationAngle;

		UpdatePositionAndRotation(newPosition, angle);
	}

	protected override Vector2 GetBoundaryShapeIntersectionVector(Vector2 position, float angle)
	{
		float t = 0;
		Vector2 vector = Vector2.zero;

		if (Math.CircleSegmentIntersectionVector(_boundaryShape.shapePoints, true, position, radius, ref t, ref vector))
		{
			// The outline pushes the star inwards.
			return Math.PointInPolygon(position, _boundaryShape.shapePoints) ? vector : -vector;
		}

		return Vector2.zero;
	}

	/// <summary>
	/// Where the drifting star will be after delta seconds and its velocity then: it is pushed back
	/// off the outline (and, unless ignoreObstacles, off the obstacles) and its drift bounces.
	/// isHit tells whether anything pushed it.
	/// </summary>
	public void GetFreeMovementPositionAndVelocity(float delta, bool ignoreObstacles, out Vector3 newPosition, out Vector3 newVelocity, out bool isHit)
	{
		Vector2 v = velocity;
		Vector2 p = new Vector2(_position.x + v.x * delta, _position.y + v.y * delta);
		Vector2 push = GetBoundaryShapeIntersectionVector(p, _rotationAngle);

		if (!ignoreObstacles && _gameController != null)
		{
			foreach (Obstacle obstacle in _gameController.obstacles)
			{
				float t = 0;
				Vector2 vector = Vector2.zero;
				ShapePoint[] points = obstacle.shape.shapePoints;

				if (Math.CircleSegmentIntersectionVector(points, true, p, radius, ref t, ref vector))
				{
					// An obstacle pushes the star outwards.
					push += Math.PointInPolygon(p, points) ? -vector : vector;
				}
			}
		}

		isHit = push != Vector2.zero;

		if (isHit)
		{
			p += push;

			Vector2 normal = push.normalized;
			float along = Vector2.Dot(v, normal);
			if (along < 0)
			{
				v -= normal * (2 * along);
			}
		}

		newPosition = new Vector3(p.x, p.y, _position.z);
		newVelocity = new Vector3(v.x, v.y, 0);
	}

	#endregion

	#region power ups

	/// <summary>
	/// Takes the star out of the game with an explosion. The explosion's StarExplosionHelper removes
	/// the star when its animation reaches that point; without one the star goes at once.
	/// </summary>
	public void Explode()
	{
		if (_coreStatus == StarStatus.Kicked)
		{
			return;
		}

		Detach();

		GameObject prefab = _gameController.assetManager.GetGameObject(_type == StarType.Doom ? "Doom Star Explosion" : "Star Explosion");
		StarExplosionHelper helper = null;

		if (prefab != null)
		{
			GameObject explosion = Instantiate(prefab, transform.position, Quaternion.identity);
			explosion.transform.parent = _boundaryShape.fxContainer;
			helper = explosion.GetComponent<StarExplosionHelper>();
		}

		if (helper != null)
		{
			helper.star = this;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The star stops in a block of ice; it no longer decides the kept side of a slice and falls
	/// away with a piece that is cut off.
	/// </summary>
	public void Freeze()
	{
		if (_coreStatus != StarStatus.Normal && _coreStatus != StarStatus.Changing)
		{
			return;
		}

		_coreStatus = StarStatus.Freezed;
		_isMoving = false;

		GameObject prefab = _gameController.assetManager.GetGameObject("Ice Block");
		if (prefab != null)
		{
			iceBlock = Instantiate(prefab);
			iceBlock.transform.parent = transform;
			iceBlock.transform.localPosition = Vector3.zero;
			iceBlock.transform.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Puts a star of the given type in this one's place, moving the same way, and removes this one.
	/// </summary>
	public void ChangeTo(StarType newType)
	{
		if (_coreStatus == StarStatus.Kicked)
		{
			return;
		}

		float angle = velocity != Vector2.zero ? Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg : _rotationAngle;
		Star star = _gameController.AddStar(newType, _position, angle, path, true, _scale);

		if (star != null && path != null)
		{
			star.positionOnPath = positionOnPath;
			star.directionOnPath = directionOnPath;
			star.timeOnPath = timeOnPath;
		}

		if (newType == StarType.Bamboo)
		{
			GameObject prefab = _gameController.assetManager.GetGameObject("Bamboo Bonus Anim");
			if (prefab != null)
			{
				GameObject anim = Instantiate(prefab, transform.position, Quaternion.identity);
				anim.transform.parent = _boundaryShape.fxContainer;
			}
		}

		_coreStatus = StarStatus.Kicked;
		_gameController.RemoveStar(this);
	}

	/// <summary>
	/// Throws the star off the board; it is destroyed once it has left the screen.
	/// </summary>
	public void Kick(Vector3 force, Vector3 torque)
	{
		if (_coreStatus == StarStatus.Kicked)
		{
			return;
		}

		Detach();
		transform.parent = null;

		Rigidbody body = GetComponent<Rigidbody>();
		if (body == null)
		{
			body = gameObject.AddComponent<Rigidbody>();
		}
		body.AddForce(force, ForceMode.Impulse);
		body.AddTorque(torque, ForceMode.Impulse);

		GameObject model = _parts != null && _parts.Length > 0 && _parts[0] != null ? _parts[0] : gameObject;
		model.AddComponent<ShapeRemover>().gameObjectWillDestroy = gameObject;
	}

	/// <summary>
	/// Takes the star off the game's list; it stops where it is.
	/// </summary>
	protected void Detach()
	{
		_coreStatus = StarStatus.Kicked;
		_isMoving = false;
		_gameController.DetachObject(this);
	}

	#endregion
}
