/*
 * Moves one cloud sprite horizontally and tells its owning Clouds object when the cloud first
 * comes on screen and when it has left. Move sets the direction and speed and enables the
 * component so that Update runs. Update tests the cloud's edges in screen pixels and translates
 * the cloud until it exits. Dissipate makes the cloud speed up away, optionally turning it around
 * first.
 */
using UnityEngine;

public class Cloud : MonoBehaviour
{
    #region Struct
    public struct CloudSettings
    {
        public bool removeAtEndOfLevel;
        public float speed;
        public float slowDownSpeed;
        public float minAppearTime;
        public float maxAppearTime;
        public float minReappearTime;
        public float maxReappearTime;
        public float minAfterWindAppearTime;
        public float maxAfterWindAppearTime;
        public float cloudsBaseScale;
        public float maxCloudScale;
        public float minCloudScale;
        public float motherCloudAlpha;
        public float minChildCloudAlpha;
        public float maxChildCloudAlpha;
    }
    #endregion

    #region Properties
    [System.NonSerialized]
    public int parallax;
    [System.NonSerialized]
    public float speed;
    [System.NonSerialized]
    public float speedFactor = 1f;
    [System.NonSerialized]
    public Clouds clounds;
    #endregion

    #region Private Vars
    private float vx;
    private iSlash.Direction direction;
    private Camera cam;
    private Renderer renderer;
    private Vector3 halfSize = Vector3.zero;
    private bool isDissipating;
    private bool _isEnterScreen;
    private bool _isExitScreen;
    public bool isEnterScreen { get { return _isEnterScreen; } }
    public bool isExitScreen { get { return _isExitScreen; } }
    #endregion

    #region Unity Events
    void Awake()
    {
        renderer = GetComponent<Renderer>();
    }
    void Start()
    {
        cam = GameController.cameraPerspective;
        // Half of the renderer's world-space size, added to or subtracted from the position to get
        // the cloud's right or left edge.
        halfSize = renderer.bounds.size / 2f;
    }
    #endregion

    #region Move Method
    public void Move(iSlash.Direction aDirection)
    {
        direction = aDirection;
        vx = direction == iSlash.Direction.Reverse ? -speed : speed;
        enabled = true;
    }
    #endregion

    #region Dissipate Method
    public bool Dissipate(bool changeDirection)
    {
        // Repeat calls return false, so only the first request takes effect.
        if (isDissipating) return false;
        isDissipating = true;
        if (changeDirection)
        {
            // Only direction flips while vx keeps its sign, so Update's acceleration pulls vx
            // through zero toward the new side. The edge checks also switch to the new direction's
            // edges.
            direction = (direction == iSlash.Direction.Normal) ? iSlash.Direction.Reverse : iSlash.Direction.Normal;
        }
        return true;
    }
    #endregion

    #region Unity Event Methods
    void Update()
    {
        float delta = Time.deltaTime;

        // Check for Exit
        if (direction == iSlash.Direction.Normal)
        {
            // Moving in the Normal direction, the cloud enters when its right edge passes screen x
            // 0. It exits once its left edge is more than 50 pixels past the right border, and the
            // Reverse branch mirrors this.
            if (!_isEnterScreen && cam.WorldToScreenPoint(transform.position + halfSize).x > 0)
            {
                OnEnterScreen();
            }
            else if (!_isExitScreen)
            {
                float x = cam.WorldToScreenPoint(transform.position - halfSize).x;
                if (x > Screen.width + 50f)
                {
                    OnExitScreen();
                }
            }
        }
        else
        {
            if (!_isEnterScreen && cam.WorldToScreenPoint(transform.position - halfSize).x < Screen.width)
            {
                OnEnterScreen();
            }
            else if (!_isExitScreen)
            {
                float x = cam.WorldToScreenPoint(transform.position + halfSize).x;
                if (x < -50f)
                {
                    OnExitScreen();
                }
            }
        }
        // After exiting, the cloud stops moving. While dissipating, its speed grows each frame by
        // 7.5% of base speed toward the current direction, capped at ten times base: with a speed
        // of 2, that means steps of 0.15 up to 20.
        if (!_isExitScreen)
        {
            if (isDissipating)
            {
                if (direction == iSlash.Direction.Normal)
                {
                    if (vx < speed * 10f)
                    {
                        vx += speed * 0.075f;
                    }
                }
                else
                {
                    if (vx > -speed * 10f)
                    {
                        vx -= speed * 0.075f;
                    }
                }
            }

            // speedFactor scales the step, and Translate moves the cloud along its local x axis.
            transform.Translate(new Vector3(vx * speedFactor * delta, 0, 0));
        }
    }

    // Cloud Events
    private void OnEnterScreen()
    {
        _isEnterScreen = true;
        clounds.OnCloudEnterScreen(this);
    }
    private void OnExitScreen()
    {
        _isExitScreen = true;
        clounds.OnCloudExitScreen(this);
    }
    #endregion
}
