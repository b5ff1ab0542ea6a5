using UnityEngine;
using Holoville.HOTween;
using iSlash;

/// <summary>
/// Base class for all classes standing on slice surface.
/// Contains basic components for obstacles and blades.
/// </summary>
public class ObjectOnShape : MonoBehaviour
{
    #region fields
    /// <summary>
    /// Main controller instance.
    /// </summary>
    protected GameController _gameController;
    /// <summary>
    /// Container board master object.
    /// </summary>
    protected BoundaryShape _boundaryShape;
    /// <summary>
    /// Sound manager instance.
    /// </summary>
    protected SoundManager _soundManager;

    /// <summary>
    /// Shadow object refferency.
    /// </summary>
	protected GameObject shadow;

    /// <summary>
    /// Size of the main part for position and scaling calculations.
    /// </summary>
    protected Vector3 _size;
    /// <summary>
    /// Pivot point for position calculations.
    /// </summary>
    protected Vector3 _pivot;
    /// <summary>
    /// Geometry center.
    /// </summary>
    protected Vector3 _center;

    [Header("Base Settings")]

    /// <summary>
    /// Parts of the object.
    /// Main part must be the first item.
    /// </summary>
    [SerializeField] protected GameObject[] _parts;

    /// <summary>
    /// Texture for shadow.
    /// </summary>
    [SerializeField] protected Sprite shadowSprite;
    /// <summary>
    /// Scale for shadow.
    /// </summary>
    [SerializeField] protected float shadowScale = 1f;
    /// <summary>
    /// Transperancy for shadow.
    /// </summary>
    [SerializeField] protected float shadowAlpha = 0.6f;
    /// <summary>
    /// Position byond object for shadow.
    /// </summary>
    [SerializeField] protected float shadowDistanceFromStar = 0.001f;
    /// <summary>
    /// Distance from the container board surface.
    /// </summary>
    [SerializeField] protected float distanceFromShape = 0.02f;
    #endregion

    #region properties
    /// <summary>
    /// Core parts of the object array.
    /// Main part must be the first item.
    /// </summary>
    public GameObject[] parts { get { return _parts; } }
    /// <summary>
    /// Size of the main part for position and scaling calculations.
    /// </summary>
    public Vector3 size { get { return _size; } }
    /// <summary>
    /// Pivot point for position calculations.
    /// </summary>
    public Vector3 pivot { get { return _pivot; } }
    /// <summary>
    /// Geometry center.
    /// </summary>
    public virtual Vector3 center { get { return _center; } }
    /// <summary>
    /// Main controller instance.
    /// </summary>
	public GameController gameController { get { return _gameController; } }
    /// <summary>
    /// Container board master object.
    /// </summary>
    public BoundaryShape boundaryShape { get { return _boundaryShape; } }
    /// <summary>
    /// Sound manager instance.
    /// </summary>
	public SoundManager soundManager { get { return _soundManager; } }
    #endregion

    #region public methods
    /// <summary>
    /// Initiate components of ObjectOnShape.
    /// </summary>
    /// <param name="controller">Current instance of GameController.</param>
    /// <param name="shape">Parent board shape.</param>
    /// <param name="parent">Parent transform for child elements.</param>
    /// <param name="position">Relative position point for ObjectOnShape.</param>
    /// <param name="rotation">Rotation for ObjectOnShape.</param>
    public virtual ObjectOnShape Init(GameController controller, BoundaryShape shape, Transform parent, Vector2 position, Quaternion rotation)
	{
		// Init must run after Awake so that _size and _pivot are already set; the shadow offset
		// and GetShapeOnZ both read them.
		_gameController = controller;
		_boundaryShape = shape;
        // Without a controller the shared SoundManager instance is used, so a piece can be placed
        // outside a running game.
        _soundManager = controller != null ? controller.soundManager : SoundManager.Instance;

		// The piece takes the board's layer, so it is rendered and hit-tested with the board it
		// stands on.
		if (shape != null)
		{
			gameObject.layer = shape.gameObject.layer;
		}
        transform.parent = parent;

        // The shadow is only built on high quality with a sprite; GetShapeOnZ moves the piece by
        // shadowDistanceFromStar only when a shadow exists.
        if (QualityManager.qualitySettings.gameQuality == QualityManager.QualityLevel.High && shadowSprite != null) 
		{
			shadow = new GameObject("Shadow");
			shadow.layer = gameObject.layer;
			SpriteRenderer shadowRenderer = shadow.AddComponent<SpriteRenderer>();
			shadowRenderer.sprite = shadowSprite;
			shadowRenderer.material.color = new Color (1, 1, 1, shadowAlpha);
			
			Transform shadowTransform = shadow.transform;
			shadowTransform.parent = transform;
			shadowTransform.localScale = new Vector3 (shadowScale, shadowScale, 1);
			// The shadow sits at the back face of the main part (size.z times pivot.z), pushed a
			// further shadowDistanceFromStar behind it.
			shadowTransform.localPosition = new Vector3 (0, 0, _size.z * _pivot.z - shadowDistanceFromStar);
		}

		// With no board the piece sits at z = 0, because GetShapeOnZ would dereference the missing
		// board.
		if (_boundaryShape != null) 
		{
			transform.localPosition = new Vector3 (position.x, position.y, GetShapeOnZ());
		} 
		else 
		{
			transform.localPosition = new Vector3 (position.x, position.y, 0);
		}

		transform.localRotation = rotation;

        return this;
	}

    /// <summary>
    /// Initiate size and pivot point properties of game object.
    /// </summary>
    public virtual void UpdateSizes()
	{
        // Callers must keep _parts non-empty; Awake returns early on an empty array, but a direct
        // call would throw here.
        if (_parts[0] != null)
        {
            Renderer renderer = _parts[0].GetComponent<Renderer>();
            if (renderer != null)
            {
                // Renderer bounds are in world space, so x and y are divided by the local scale to
                // get unscaled sizes; z keeps its world value.
                _size = renderer.bounds.size;
                Vector3 scale = transform.localScale;
                _size.x /= scale.x;
                _size.y /= scale.y;
            }

            MeshFilter meshFilter = _parts[0].GetComponent<MeshFilter>();
            if (meshFilter != null && meshFilter.sharedMesh != null)
            {
                _center = meshFilter.sharedMesh.bounds.center;
                // The pivot is the fraction of each axis from the mesh centre to the upper bound.
                // For a size of 2 and a centre of 0.5 that is (1 - 0.5) / 2 = 0.25. A zero size on
                // any axis divides by zero.
                _pivot = new Vector3((_size.x * 0.5f - _center.x) / _size.x, (_size.y * 0.5f - _center.y) / _size.y, (_size.z * 0.5f - _center.z) / _size.z);
            }
        }
	}
    #endregion

    #region protected methods
    /// <summary>
    /// Front Z position for ObjectOnShape.
    /// </summary>
    protected float GetShapeOnZ()
	{
		// The front face of the piece is placed distanceFromShape in front of the board front, and
		// a further shadow gap in front when a shadow exists.
		float position = _boundaryShape.frontZ - _size.z * _pivot.z - distanceFromShape;
		if (shadow != null) 
		{
			position -= shadowDistanceFromStar;
		}
		return position;
	}
    #endregion

    #region unity methods
    protected virtual void Awake()
    {
        if (_parts == null || _parts.Length == 0)
        {
            return;
        }

        if (_parts[0] == null)
        {
            // An empty first slot is filled from a child named "model", or from this object
            // itself, so the main part is never left null after Awake.
            _parts[0] = FindModel();
        }

        UpdateSizes();
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }
    #endregion

    #region private methods
    /// <summary>
    /// Find objects named "model" in child elements.
    /// </summary>
    private GameObject FindModel()
    {
        GameObject model = null;
        foreach (Transform part in transform)
        {
            if (part.name == "model")
            {
                model = part.gameObject;
                break;
            }
        }

        if (model == null)
        {
            model = this.gameObject;
        }

        return model;
    }
    #endregion
}
