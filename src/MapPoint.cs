/*
 * A level button on the map whose look (sprite, label, stars and current-level marker) follows a
 * small record of mode, active state, current state and star count. Init passes new data straight
 * to SetButton while the point is on screen; otherwise it parks the data until OnBecameVisible or
 * ForceRender applies it. SetButton touches only what differs from the last applied record and
 * then stores the new one. Unlock plays an unlock animation, marks the point current after 0.6 s
 * and notifies the map at 1.15 s, while presses and touch releases are forwarded to the map.
 */
using UnityEngine;
using Holoville.HOTween;
using TMPro;

public class MapPoint : Button
{
	[SerializeField]
	private int _level;
    
	private Map _map;

    public GameObject[] stars = new GameObject[3];

    public int level { get { return _level; } }
    
    /// <summary>
    /// Last applied record, which SetButton compares against; tmpPointData holds data deferred
    /// while invisible, flagged by isPointDataDirty.
    /// </summary>
    private MapPointData pointData;
    private MapPointData tmpPointData;
	private bool isPointDataDirty = false;

	private GameObject currentPointAnim;
    
    private SpriteRenderer spriteRenderer;
    public Color color { get { return spriteRenderer.color; } set { spriteRenderer.color = value; } }

    public TextMeshPro label;
    public Sprite activeSprite;
    public Sprite passiveSprite;
	public Sprite bossActiveSprite;
	public Sprite bossPassiveSprite;

    public Material standartFontMat;
    public Material bossFontMat;
    private bool _isVisible;

    protected override void Awake()
    {
        base.Awake();

        isDisabled = true;
        
		// The starting record is Standard, inactive, not current, no stars, so a first Init with
		// those same values changes nothing on screen.
		pointData = new MapPointData(GameMode.Standard, false, false, 0);
        spriteRenderer = GetComponent<SpriteRenderer>();
	}

	public void Init(Map map, bool isActiveLevel, bool isCurrentLevel, GameMode gameMode, int starCount)
    {
		_map = map;

		if (_isVisible)
		{
			SetButton(new MapPointData(gameMode, isActiveLevel, isCurrentLevel, starCount));
		}
		else {
			tmpPointData = new MapPointData(gameMode, isActiveLevel, isCurrentLevel, starCount);
			isPointDataDirty = true;		
		}
    }

    private void SetButton(MapPointData data)
    {
        GameMode mode = data.mode;
        // The sprite is swapped only when mode or active state changed; for example Boss and
        // active picks bossActiveSprite.
        if (mode != pointData.mode || data.isActive != pointData.isActive)
        {
            switch (mode)
            {
            case GameMode.Standard:
                spriteRenderer.sprite = data.isActive ? activeSprite : passiveSprite;
                break;
                case GameMode.Boss:
                    spriteRenderer.sprite = data.isActive ? bossActiveSprite : bossPassiveSprite;
                    break;
            }
        }

        if (data.isActive != pointData.isActive)
        {
            if (data.isActive)
            {
                // The font material follows the mode as the point turns active.
                label.fontMaterial = mode == GameMode.Standard ? standartFontMat : bossFontMat;
				
                label.gameObject.SetActive(true);
                label.text = _level.ToString();
            }
            else {
                label.gameObject.SetActive(false);
            }
        }

        // One star lights only the third object; any other count lights the first starCount, so 2
        // lights stars 0 and 1, and 0 or less lights none.
        if (data.starCount != pointData.starCount)
        {
            if (data.starCount == 1)
            {
                stars[0].SetActive(false);
                stars[1].SetActive(false);
                stars[2].SetActive(true);
            }
            else {
                for (int i = 0; i < 3; ++i)
                {
                    stars[i].SetActive(data.starCount > i);
                }
            }
        }

		// Runs before pointData is replaced, because SetCurrentLevel compares with the stored
		// isCurrent and updates it.
		SetCurrentLevel(data.isCurrent);

        isDisabled = !data.isActive;
		pointData = data;
    }

    public void Unlock()
    {
        GameObject animObject = Object.Instantiate(_map.assetManager.GetGameObject("Map Point Unlock"));
		Vector3 pos = transform.position;
		pos.y += 0.2f;
		pos.z -= 0.25f;
		animObject.transform.position = pos;

        // Applied with current false; the marker comes from the delayed SetAsCurrentLevel and the
        // map is told in OnUnlockAnimDidFinish, both delays ignoring time scale.
        SetButton(new MapPointData(pointData.mode, true, false, pointData.starCount));

        HOTweenTools.Invoke(SetAsCurrentLevel, 0.6f, UpdateType.TimeScaleIndependentUpdate);
        HOTweenTools.Invoke(OnUnlockAnimDidFinish, 1.15f, UpdateType.TimeScaleIndependentUpdate);
		soundManager.Play("New Level Unlock", 1f);
    }

	private void SetAsCurrentLevel()
	{
		SetCurrentLevel(true);
	}

    private void OnUnlockAnimDidFinish()
    {
        isDisabled = false;
        _map.OnMapPointUnlockAnimDidFinish(this);
    }

	private void SetCurrentLevel(bool current)
	{
		// Asking for the same state twice does nothing, so this method keeps at most one marker
		// object per point.
		if (current == pointData.isCurrent)
			return;
		
		pointData.isCurrent = current;
		
		if (current) {
			currentPointAnim = Object.Instantiate(_map.assetManager.GetGameObject("Map Point Current"));
			currentPointAnim.transform.parent = transform;
			currentPointAnim.transform.localPosition = new Vector3(0f, -0.17f, 0.1f);
		}
		else if (currentPointAnim != null) {
			Destroy(currentPointAnim);
			currentPointAnim = null;
		}
	}

	private void OnBecameVisible()
	{
		_isVisible = true;

		// Applies data parked by Init while the point was off screen.
		if (isPointDataDirty)
		{
			isPointDataDirty = false;
			SetButton (tmpPointData);
		}
			
		_map.OnPointVisible(this);
	}

	private void OnBecameInvisible()
	{
		_isVisible = false;

		_map.OnPointInvisible(this);
	}

	public void ForceRender()
	{
		if (!isPointDataDirty)
			return;

		SetButton (tmpPointData);
		isPointDataDirty = false;
	}

    protected override void OnButtonDown()
    {
        base.OnButtonDown();

        _map.OnMapPointButtonDown(this);
    }

    protected override void OnButtonUp(bool byTouch)
    {
        base.OnButtonUp(byTouch);

        // Only a release caused by touch reaches the map.
        if (byTouch)
            _map.OnMapPointButtonUp(this);
    }

    public void _SetLevel(int level)
    {
        _level = level;
        if (transform.parent != null)
            name = "Level - " + level;
    }

    private struct MapPointData
    {
        public GameMode mode;
        public bool isActive;
		public bool isCurrent;
        public int starCount;

		public MapPointData(GameMode mode, bool isActive, bool isCurrent, int starCount)
        {
            this.mode = mode;
            this.isActive = isActive;
		    this.isCurrent = isCurrent;
            this.starCount = starCount;
        }
    }
}
