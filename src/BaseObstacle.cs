using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Holoville.HOTween;
using Holoville.HOTween.Core;

using iSlash;

/// <summary>
/// An obstacle piece that moves along a path or rotates freely, backs off from collectables, and
/// can burn, blink, be sliced, kicked or shattered.
/// </summary>
public class BaseObstacle : MoveableObject
{
	protected const int COLLIDE_ITERATION = 5;

	private const float _collideRadius = 0.1f;
	
	#region fields
	/// <summary>
	/// Current status.
	/// </summary>
	protected ObstacleStatus _status;
	/// <summary>
	/// Core shape controller script.
	/// </summary>
	protected ObstacleShape _shape;
	/// <summary>
	/// Material attached to the shape.
	/// </summary>
	private Material shapeMaterial;
	/// <summary>
	/// Is blinking effect running to the shape?
	/// </summary>
	private bool isBlinking;
	/// <summary>
	/// Blink strenght of effect.
	/// </summary>
	private float _glow;
	/// <summary>
	/// Active tweeners for creation animation.
	/// </summary>
	private Tweener[] createTweeners;
	/// <summary>
	/// Fire mode status flow for animation.
	/// </summary>
	private FireModeChangeStatus fireModeChangeStatus;
	/// <summary>
	/// Fire status change time delta.
	/// </summary>
	private float fireStatusChangeTime;

	/// <summary>
	/// Is fire mode enabled?
	/// </summary>
	private bool _fireModeEnabled;
	/// <summary>
	/// Changing fire mode interval time.
	/// </summary>
	private float _fireModeInterval;
	/// <summary>
	/// Changing fire mode delay.
	/// </summary>
	private float _fireModeDelay;
	/// <summary>
	/// Fire Mode timer.
	/// </summary>
	private float _fireModeTime;
	/// <summary>
	/// Is fire animation running?
	/// </summary>
	private bool _isBurning;
	/// <summary>
	/// Fire amount.
	/// </summary>
	[System.NonSerialized] public float _fireAmount;
	/// <summary>
	/// Fire material instance.
	/// </summary>
	private Material fireMaterialInstance;
	/// <summary>
	/// Current fire animation.
	/// </summary>
	private FireObstacleAnimation fireAnim;
	/// <summary>
	/// Cache for all collectables in GameController.
	/// </summary>
	private List<Star> stars;

	/// <summary>
	/// Current color of the mesh.
	/// </summary>
	private Color _color = Color.white;
	
	/// <summary>
	/// Blinking color.
	/// </summary>
	private Color glowColor = new Color(0.52f, 0.945f, 0.094f);
	/// <summary>
	/// Optional material for heated shapes.
	/// </summary>
	[Header("Fire Settings")]
	public Material fireMaterial;
	/// <summary>
	/// Optional burning effect for heated shapes.
	/// </summary>
	public GameObject fireAnimPrefab;
	/// <summary>
	/// Default color of the shape.
	/// </summary>
	private Color defaultColor = Color.white;
	/// <summary>
	/// Color of the heated shape.
	/// </summary>
	private Color fireColor = new Color(0.9333f, 0.835f, 0.274f);
	
	#endregion
	
	#region public fields
	
	[Header("General Settings")]
	/// <summary>
	/// Collide collectable items except Bomb?
	/// </summary>
	public bool obstacleForObject = true;
	/// <summary>
	/// Collide knifegun blades and thunderbolt?
	/// </summary>
	public bool obstacleForBlade = true;
	/// <summary>
	/// Collider type when is free.
	/// </summary>
    public ShapeColliderType shapeColliderType = ShapeColliderType.BoxCollider;
	/// <summary>
	/// Collider type when is removed.
	/// </summary>
    public ShapeColliderType removedShapeColliderType = ShapeColliderType.BoxCollider;
	
	#endregion
		
	#region properties
	/// <summary>
	/// Core shape controller script.
	/// </summary>
	/// <value>The status.</value>
	public ObstacleStatus status { get { return _status; } }
	/// <summary>
	/// Estimated area of shape.
	/// </summary>
	public ObstacleShape shape { get { return _shape; } }
	/// <summary>
	/// Estimated area of the shape in percent on the board.
	/// </summary>
    public float shapeAreaPercentage { get { return _shape.areaPercentage; } }
	/// <summary>
	/// Collide radius of the shape.
	/// </summary>
    public float collideRadius { get { return _collideRadius; } }
	
    /// <summary>
    /// Is fire animation running?
    /// </summary>
    public bool isBurning { get { return _isBurning; } }
	/// <summary>
	/// Do you have fire mode enabled?
	/// </summary>
    public bool fireModeEnabled { get { return _fireModeEnabled; } }
	/// <summary>
	/// Blink amount of shape.
	/// </summary>
    public float glow 
	{ 
		set 
		{
			if(_glow != value)
			{
				SetGlow(value);
			}
		} 
		get 
		{ 
			return _glow; 
		} 
	}
	/// <summary>
	/// Current color of the shape.
	/// </summary>
    public Color color
    {
        set
        {
            if(_color != value)
            {
                SetColor(value);
            }
        }
        get
        {
            return _color;
        }
    }
	
	#endregion
	
	#region public methods
	/// <summary>
	/// Init components of this obstacle.
	/// </summary>
    public void Init(GameController controller, BoundaryShape shape, Transform parent, Vector3[] points, Vector2 position, float angle, MoveableRotateType rotationType, PathData pathData = null)
	{
        // The piece only counts as moving when it has a non-empty path or a positive rotation
        // speed with rotation allowed.
        _isMoving = (pathData != null && pathData.points != null && pathData.points.Count > 0) || (rotationType != MoveableRotateType.DoNotRotate && _rotationSpeed > 0);

		_rotationAngle = angle;
		_shape = GetComponent<ObstacleShape>();
		_shape.Init(points, position, angle, this);
		_shape.shape.gameObject.layer = shape.gameObject.layer;
		
		// The obstacle mesh replaces the serialized parts, so UpdateSizes and Kick work on the
		// mesh object as the main part.
		_parts = new GameObject[] { _shape.shape.gameObject } ;
		
		shapeMaterial = _shape.meshRenderer.material;
		UpdateSizes();
		
        _shape.AddCollider(shapeColliderType);

		if(controller != null)
		{
			stars = controller.stars;
		}
		
		// The base Init runs last, after _size and _pivot come from the mesh, so the z placement
		// uses the mesh's depth.
		base.Init(controller, shape, parent, position, 0, _rotationAngle, rotationType, pathData);
	}
	
	#endregion
	
	#region game logic
	
	/// <summary>
	/// Update game logic.
	/// </summary>
	protected override void UpdateLogic(float delta)
	{
        if (_isMoving)
        {
            if (path != null)
            {
                UpdateObstaclePathLogic(delta);
            }
            else
            {
                UpdateFreeMovementRotation(delta);
            }
        }

		// A zero interval turns off toggling, so the piece stays in the burning state it was
		// given.
		if(_fireModeEnabled && _fireModeInterval > 0) 
		{
			_fireModeTime += delta;
			
			// During the start delay the timer still counts, so once the delay ends the first
			// toggle can come at once.
			if(_fireModeDelay > 0)
			{
				 _fireModeDelay -= delta;
			}
			else if(_fireModeTime >= _fireModeInterval)
			{
				if(_isBurning)
				{
					this.fireModeChangeStatus = FireModeChangeStatus.WillOff;
					// The burning flag only flips after this grace time (0.5 s off, 0.75 s on),
					// while the one-second fade is still running.
					this.fireStatusChangeTime = 0.5f;
					fireAnim.Stop(1);
					SetFireAmount(0, 1);
				} 
				else 
				{
					this.fireModeChangeStatus = FireModeChangeStatus.WillOn;
					this.fireStatusChangeTime = 0.75f;
					fireAnim.Play();
					SetFireAmount(1, 1);
				}
				_fireModeTime = 0;
			}
			
			if(this.fireModeChangeStatus != FireModeChangeStatus.None) 
			{
				fireStatusChangeTime -= delta;
				if(fireStatusChangeTime < 0)
				{
					_isBurning = this.fireModeChangeStatus == FireModeChangeStatus.WillOn;
					this.fireModeChangeStatus = FireModeChangeStatus.None;
				}
			}
		}
	}

    protected override void UpdateFreeMovementRotation(float delta)
    {
        base.UpdateFreeMovementRotation(delta);

        _shape.UpdateShapePointsByPositionAndAngle(_position, _rotationAngle);
    }

	private void UpdateObstaclePathLogic(float delta)	
	{
		bool isColliding = false;

		ShapePoint[] points = _shape.shapePoints;

		// The frame step is split into COLLIDE_ITERATION substeps. With a delta of 0.05 each
		// substep moves 0.01 s, so fast pieces are less likely to pass through a collectable.
		float dltime = delta / COLLIDE_ITERATION;

		for(int i = 1; i <= COLLIDE_ITERATION; i++)
		{
			UpdatePositionByPath(dltime, false);

			foreach(Star star in stars)
			{
				// Only collectables without a path are tested; the others are left alone here.
				if(!star.hasPath)
				{
					Vector3 starPosition = star.position;
					float starRadius = star.radius;

					bool fCollides = Math.CircleCollidesSegments(points, starPosition, starRadius);

					if(fCollides)
					{
						Vector3 tPosition;
						Vector3 tVelocity;
						bool isHit;

						// The collectable's next free position is checked; the obstacle only backs
						// off when the collectable is also blocked there.
						star.GetFreeMovementPositionAndVelocity(dltime, true, out tPosition, out tVelocity, out isHit);

						if(isHit)
						{
							bool tColliding = Math.CircleCollidesSegments(points, tPosition, starRadius);

							if(tColliding)
							{
								bool intersectionCollide = false;

								Vector3 oldPosition = _position;
								float oldAngle = _rotationAngle;

								float oTime = timeOnPath;
								float oPath = positionOnPath;
								Direction oDir = directionOnPath;
								// The piece first tries to retreat by reversing along the path for
								// up to three full-delta steps.
								directionOnPath = directionOnPath == Direction.Normal ? Direction.Reverse : Direction.Normal;

								for(int l = 0; l < 3; l++)
								{
									UpdatePositionByPath(delta, true);
									
									bool newCollide = Math.CircleCollidesSegments(points, starPosition, starRadius);

									if(!newCollide)
									{
										intersectionCollide = true;
										break;
									}
								}

								// If reversing never clears the overlap, the path state is
								// restored and it tries up to three forward steps instead.
								if(!intersectionCollide)
								{
									timeOnPath = oTime;
									positionOnPath = oPath;
									directionOnPath = oDir;
									UpdatePositionAndRotation(oldPosition, oldAngle);

									for(int l = 0; l < 3; l++)
									{
										UpdatePositionByPath(delta, true);
										
										bool newCollide = Math.CircleCollidesSegments(points, starPosition, starRadius);
										
										if(!newCollide)
										{
											intersectionCollide = true;
											break;
										}
									}
								}

								// When neither direction clears the overlap, the piece stays where
								// it was before the retreat.
								if(!intersectionCollide)
								{
									UpdatePositionAndRotation(oldPosition, oldAngle);
									timeOnPath = oTime;
									positionOnPath = oPath;
									directionOnPath = oDir;
								}

								// After a collision is handled, the remaining collectables and
								// substeps are skipped this frame.
								isColliding = true;
								break;
							}
						}
					}
				}
			}

			if(isColliding)
			{
				break;
			}
		}
	}

	protected override void UpdatePositionAndRotation(Vector3 newPosition, float angle)
	{
		base.UpdatePositionAndRotation(newPosition, angle);

		_shape.UpdateShapePointsByPositionAndAngle(newPosition, angle);
	}
	
	// Return intersection vector with the board boundary.
	protected override Vector2 GetBoundaryShapeIntersectionVector(Vector2 position, float angle)
	{
		Vector2 intersectionVector = Vector2.zero;
		float t = 0;

		if(Math.CircleSegmentIntersectionVector(_boundaryShape.shapePoints, true, position, _collideRadius, ref t, ref intersectionVector))
		{
			return intersectionVector;
		}

		return Vector2.zero;
	}

	private bool GetShapeIntersection(ShapePoint[] points, out IntersectionPoint intersection)
	{
		int count = points.Length;
		ShapePoint p1, p2;
		
		for(int i = 0; i < count; i++) 
		{
			p1 = points[i];
			p2 = points[(i + 1) % count];

			if(_shape.GetSegmentIntersectionPoint(new Vector2(p1.x, p1.y), new Vector2(p2.x, p2.y), out intersection))
			{
				return true;
			}
		}

		intersection = IntersectionPoint.zero;
		return false;
	}
	
	/// <summary>
	/// Kick out the shape from gameplay.
	/// </summary>
	public virtual void Kick(Vector3 force, Vector3 torque)
	{
		// Repeat kicks are ignored, so the piece is detached and its physics set up only once.
		if(_status == ObstacleStatus.Kicked)
		{
			return;
		}
		
		_status = ObstacleStatus.Kicked;
		
		Detach();
        shape.AddCollider(removedShapeColliderType);
		// The component is disabled so that UpdateLogic stops driving a piece that physics now
		// controls.
		enabled = false;

		GameObject part = null;
		GameObject bodyPart = null;
		Vector3 partForce;
		Vector3 partTorque;
		for (int i = 0; i < parts.Length; i++) 
		{
			part = parts[i];
			if(i > 0)
			{
				bodyPart = part;
				// Every part after the first gets its own random impulse of 1 to 1.25 times the
				// force, so the pieces spread apart.
				partForce = force * UnityEngine.Random.Range(1f, 1.25f);
				partTorque = torque * UnityEngine.Random.Range(1f, 1.25f);
			} else {
				// Slot 0 stands for this whole object, which gets the exact force given.
				bodyPart = base.gameObject;
				partForce = force;
				partTorque = torque;
			}
			
			bodyPart.transform.parent = null;
			
			Rigidbody rigidbody = bodyPart.GetComponent<Rigidbody>();
			if(rigidbody == null)
			{
				rigidbody = bodyPart.AddComponent<Rigidbody>();
			}
			
			rigidbody.AddForce(partForce, ForceMode.Impulse);
			rigidbody.AddTorque(partTorque, ForceMode.Impulse);

			ShapeRemover remover = _shape.shape.AddComponent<ShapeRemover>();
			remover.gameObjectWillDestroy = bodyPart;
		}
	}
	
	/// <summary>
	/// Detach this obstacle instance.
	/// </summary>
	public virtual void Detach()
	{
        _isMoving = false;
		
		StopActions();
		
		_gameController.DetachObject(this);
	}
	
	/// <summary>
	/// Show the shape with electricity animation.
	/// </summary>
	public void ShowWithElectricityAnim()
	{
		// While the creation animation is running, further calls are ignored.
		if(createTweeners != null)
		{
			return;
		}
		
		ShowElectricityAnim();
		
		createTweeners = new Tweener[2];
		
		// HOTween.From starts the tween at the given value and runs it back to the current one, so
		// the piece shrinks from 1.35 and fades from cyan.
		createTweeners[0] = HOTween.From(transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(1.35f, 1.35f, 1.35f)).Ease(EaseType.EaseOutSine));
		
		createTweeners[1] = HOTween.From(_shape.meshRenderer.material, 0.2f, new TweenParms().Prop("color", new Color(38.0f/255.0f, 248.0f/255.0f, 1, 1)).OnComplete(OnCreateAnimDidFinish));
	}
	
	/// <summary>
	/// Called when shape is created.
	/// </summary>
	private void OnCreateAnimDidFinish()
	{
		createTweeners = null;
		_gameController.Shake(0.2f, 0.15f);
	}
	
	/// <summary>
	/// If anim is running, kill it.
	/// </summary>
	private void StopCreateAnimation()
	{
		foreach(Tweener tweener in createTweeners)
		{
			HOTween.Kill(tweener);
		}
		createTweeners = null;
		// Scale and colour are set to their end values, since killing the tweens leaves them
		// midway.
		transform.localScale = Vector3.one;
		_shape.meshRenderer.material.color = Color.white;
	}
	
	/// <summary>
	/// Slice shape by two points on the board.
	/// </summary>
	/// <returns><c>true</c>, if slice was succeeded, <c>false</c> otherwise.</returns>
	/// <param name="point1">First slice point.</param>
	/// <param name="point2">Second slice point.</param>
	/// <param name="shapePoints">Additional shape points.</param>
	/// <param name="isRemovedShapePoints">Remove shatter if not any shape point in removedShapePoints?</param>
	public bool Slice(Vector2 point1, Vector2 point2, ShapePoint[] shapePoints, bool isRemovedShapePoints, out RemovedObstacle removedObstacle)
	{
		bool success = _shape.Slice(point1, point2, shapePoints, isRemovedShapePoints, out removedObstacle);
		if(success) 
		{
			UpdateSizes();
			_shape.UpdateCollider();
			
			StopActions();
		}
		return success;
	}
	
	/// <summary>
	/// Slice shape by two points on the board.
	/// </summary>
	public bool Slice(Vector2 point1, Vector2 point2, Plane[] slicePlanes, ShapePoint[] removedShapePoints, out GameObject removedShape)
	{
		bool success = _shape.Slice(point1, point2, slicePlanes, removedShapePoints, out removedShape);
		if(success) 
		{
			UpdateSizes();
			
			_shape.UpdateCollider();
			
			StopActions();
		}
		return success;
	}
	
	/// <summary>
	/// Update sizes and pivot point.
	/// </summary>
	public override void UpdateSizes()
	{
		// The pivot here is measured from the lower bound, which differs from the base formula.
		// Mesh bounds are local, so no scale is divided out.
		_size = _shape.meshFilter.mesh.bounds.size;
		_center = _shape.meshFilter.mesh.bounds.center;
		_pivot = new Vector3((_center.x + _size.x * 0.5f) / _size.x, (_center.y + _size.y * 0.5f) / _size.y, (_center.z + _size.z * 0.5f) / _size.z);
	}
	
	/// <summary>
	/// Begin blinking.
	/// </summary>
	public void StartBlink()
	{
		isBlinking = true;
		this.glow = 0.5f;
		// The glow runs from 0.5 up to 1 and back, forever, until StopBlink replaces it.
		HOTween.To(this, 0.7f, new TweenParms().IntId(Config.tweenIdGame).Prop("glow", 1.0f).Loops(-1, LoopType.Yoyo));
	}
	
	/// <summary>
	/// End blinking.
	/// </summary>
	public void StopBlink(float time = 0.5f)
	{
		HOTween.To(this, time, new TweenParms().IntId(Config.tweenIdGame).Prop("glow", 0f).OnComplete(OnBlinkDidFinish));
	}
	
	/// <summary>
	/// Stop blinking tween.
	/// </summary>
	private void OnBlinkDidFinish()
	{
		isBlinking = false;
	}
	
	/// <summary>
	/// Set blinking amount.
	/// </summary>
	private void SetGlow(float strength)
	{
		_glow = strength;
        // The glow only affects the displayed colour; _color keeps the colour that is restored
        // once blinking stops.
        shapeMaterial.color = Color.Lerp(_color, glowColor, strength);
	}
	
	/// <summary>
	/// Call by thunderbolt.
	/// </summary>
	public void RemoveByThunderbolt()
	{
		Detach();
		
		StopBlink(0.2f);
		
		EventManager.FadeToBlack(0.4f, _collideRadius, 0.15f);
		_shape.InitShatterToolkit();
		StartCoroutine(PlayThunderboltAnimation(0.25f));
	}
	
	/// <summary>
	/// Rotuine for thunderbolt animation.
	/// </summary>
	private IEnumerator PlayThunderboltAnimation(float delay)
	{
		// Waits are on unscaled time, so the sequence still plays while the game is slowed or
		// paused.
		yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));
		Vector3 shapeCenterWorldPoint = GetShapeWorldCenterPoint();
		Transform boltAnim = UnityEngine.Object.Instantiate(_gameController.assetManager.GetGameObject("Thunderbolt Anim")).transform;
		Quaternion oRot = boltAnim.localRotation;
		boltAnim.parent = _boundaryShape.fxContainer;
		boltAnim.position = shapeCenterWorldPoint;
		boltAnim.localRotation = oRot;
		// The mesh and centre are taken before the shatter delay, so the shatter starts from where
		// the bolt hit.
		StartCoroutine(PlayShatterAnimation(0.25f, _shape.meshFilter.mesh, shapeCenterWorldPoint));
	}
	
	/// <summary>
	/// Rotuine for thunderbolt shatter.
	/// </summary>
	private IEnumerator PlayShatterAnimation(float delay, Mesh shapeMesh, Vector3 shapeCenterWorldPoint)
	{
		yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));
		EventManager.FadeToWhite(_collideRadius, _collideRadius);
		ShowSmokeAnim();
		int shatterCount = 3;
		gameObject.transform.Translate(0,0,-0.1f);
		SlicePiece p = _shape.shape.AddComponent<SlicePiece>();
		p.force = new Vector3(-2, 3, -1);
		p.EnableRandomForce(new Vector3(2, 6, -3));
		p.torque = new Vector3(0,0,0);
		p.EnableRandomTorque(new Vector3(15, 15, 15));
		_shape.shatter.Cuts = shatterCount;
		_shape.shatter.Shatter(shapeCenterWorldPoint);
		// The shape reference is cleared before this object is destroyed; nothing may use _shape
		// afterwards.
		_shape = null;
		
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Set fire mode.
	/// </summary>
	public void SetFireModeEnabled(float interval, float delay, bool isOn)
	{
		_fireModeEnabled = true;
		_fireModeInterval = interval;
		_fireModeDelay = delay;
		_isBurning = isOn;
		_fireModeTime = 0;
		this.fireModeChangeStatus = FireModeChangeStatus.None;
		
		if(fireMaterial != null && fireAnimPrefab != null) 
		{
			// The renderer's materials array is copied, changed and assigned back, because
			// changing the returned copy has no effect.
			Material[] materialArray = _shape.meshRenderer.materials;
			materialArray[0] = fireMaterial;
			_shape.meshRenderer.materials = materialArray;
			
			fireMaterialInstance = _shape.meshRenderer.materials[0];
			// The random blend value is overwritten by SetFireAmount straight away when the fire
			// material and animation are set.
			fireMaterialInstance.SetFloat("_Blend", UnityEngine.Random.Range(0f, 1f));
			
            Transform currentFireAnim = UnityEngine.Object.Instantiate(fireAnimPrefab).transform;
			currentFireAnim.parent = this.transform;
			currentFireAnim.localPosition = Vector3.zero;
			currentFireAnim.localRotation = Quaternion.identity;
			
			fireAnim = currentFireAnim.GetComponent<FireObstacleAnimation>();
			fireAnim.Init(_shape);
			
			if(isOn)
			{
				SetFireAmount(1);
				fireAnim.Play();
			} 
			else 
			{
				SetFireAmount(0);
			}
		} 
		else 
		{
			Debug.LogWarning("Fire Material and Fire Animastion is not setted!");
			_fireModeEnabled = false;
		}
	}
	
	/// <summary>
	/// On fire mode enabled.
	/// </summary>
	private void OnFireEnabled()
	{
		_isBurning = true;
	}
	
	/// <summary>
	/// Set fire amount.
	/// </summary>
	/// <param name="amount">Generally set to 0 or 1.</param>
	/// <param name="time">Animation time.</param>
	private void SetFireAmount(float amount, float time)
	{
		if(time > 0)
		{
			HOTween.To(this, time, new TweenParms().Prop("_fireAmount", amount).OnUpdate(UpdateFireAmount));
		}
		else
		{
			SetFireAmount(amount);
		}
	}
	
	/// <summary>
	/// An immediate set; the timed overload sends a zero time here.
	/// </summary>
	private void SetFireAmount(float amount)
	{
		_fireAmount = amount;
		fireMaterialInstance.SetColor("_Color", Color.Lerp(defaultColor, fireColor, amount));
		fireMaterialInstance.SetFloat("_Blend", amount);
	}
	
	/// <summary>
	/// Look for the fire amount.
	/// </summary>
	private void UpdateFireAmount()
	{
		SetFireAmount(_fireAmount);
	}


    private void SetColor(Color color, float time)
    {
        if (time <= 0)
        {
            SetColor(color);
            return;
        }

        HOTween.To(this,
            time,
            new TweenParms().Prop("color", color).Ease(EaseType.Linear));
    }

    private void SetColor(Color color)
    {
        _color = color;
        // While blinking, the new colour is only stored; SetGlow blends from it on the next glow
        // update.
        if(!isBlinking)
        {
            shapeMaterial.color = color;
        }
    }
	
	/// <summary>
	/// Use when start thunderbolt.
	/// </summary>
	private void ShowSmokeAnim()
	{
		Transform smokeAnim = UnityEngine.Object.Instantiate(_gameController.assetManager.GetGameObject("Obstacle Smoke")).transform;
		smokeAnim.parent = _boundaryShape.fxContainer;
		smokeAnim.localPosition = Vector3.zero;
		smokeAnim.localRotation = Quaternion.identity;
		
		ObstacleSmoke smokeController = smokeAnim.GetComponent<ObstacleSmoke>();
		smokeController.Play(_shape);
	}
	
	/// <summary>
	/// Use when called chain of thunderbolt.
	/// </summary>
	private void ShowElectricityAnim()
	{
		Transform anim = UnityEngine.Object.Instantiate(_gameController.assetManager.GetGameObject("Obstalce Electricity")).transform;
		anim.parent = _boundaryShape.fxContainer;
		anim.localPosition = Vector3.zero;
		anim.localRotation = Quaternion.identity;
		
		ObstacleElectricity electricity = anim.GetComponent<ObstacleElectricity>();
		electricity.Init(_shape);
	}
	
	/// <summary>
	/// Return center of shape at world space.
	/// </summary>
	public Vector3 GetShapeWorldCenterPoint()
	{
		Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;
		return localToWorldMatrix.MultiplyPoint(_shape.meshFilter.mesh.bounds.center);
	}
	#endregion
	
	#region game player actions
	
	private void StopActions()
	{
		if(createTweeners != null)
		{
			StopCreateAnimation();
		}
		
		// Stopping actions turns off fire toggling only; the current burning state and material
		// stay as they are.
		_fireModeEnabled = false;
	}
	#endregion game player actions

	#region Obstacle Fire

    private enum FireModeChangeStatus : int
    {
        None = 0,
        WillOn = 1,
        WillOff = 2
    }

    #endregion Obstacle Fire
}
