using UnityEngine;

/// <summary>
/// Responsible for automatically detroying game objects not needed anymore.
/// </summary>
public class ShapeRemover : MonoBehaviour
{
    public GameObject gameObjectWillDestroy;
	
	private Renderer renderer;

	/// <summary>
	/// Helper variable of the shape position.
	/// </summary>
	private Vector3 position;
	
	/// <summary>
	/// Flag for handling this gameobject visibility.
	/// </summary>
	private bool hasBecomeVisible;
	
	/// <summary>
	/// Flag that indicates whether the shape is able to remove itself.
	/// </summary>
	private bool checkPosition;

    /// <summary>
    /// Variable that holds a reference to gameplay camera.
    /// </summary>
    Camera cam = GameController.cameraPerspective;

    void Awake()
    {
        renderer = GetComponent<Renderer>();
    }

    /// <summary>
	/// Here, when checkPosition flag becomes true, occurs the shape region detection.
	/// If the shape reaches the end of the screen, it is detroyed.
	/// </summary>
    private void Update()
    {
        if (checkPosition)
        {
            position = transform.position;
            // Tests a point one renderer height above the pivot, so removal waits until that point
            // falls below the screen bottom.
            position.y += renderer.bounds.size.y;
			
			if (cam.WorldToScreenPoint(position).y < 0)
			{
				DestroyGameObject();
			}
        }
    }

	void OnBecameVisible()
    {
        hasBecomeVisible = true;
    }

	/// <summary>
	/// If the shapes goes out of the view, handle it in order to detroy it.
	/// </summary>
    void OnBecameInvisible()
    {
        // Shapes spawned out of view are not removed before they have been seen once.
        if (hasBecomeVisible)
        {
			checkPosition = true;
        }
    }

	/// <summary>
	/// Detroys the shape from the game.
	/// </summary>
    private void DestroyGameObject()
    {
		// The assigned object, when set, is destroyed in place of this one.
		if(gameObjectWillDestroy != null)
		{
			Destroy(gameObjectWillDestroy);
		}
		else
		{
			Destroy(gameObject);
		}
		
    }

    void OnEnable()
    {
        EventManager.OnGameReset += DestroyGameObject;
    }
    void OnDisable() {
        UnregisterEvents();
    }
    void OnDestroy() {
        UnregisterEvents();
    }
    /// <summary>
    /// Called from both OnDisable and OnDestroy; removing a handler that is not subscribed does
    /// nothing.
    /// </summary>
    private void UnregisterEvents()
    {
        EventManager.OnGameReset -= DestroyGameObject;
    }	
}
