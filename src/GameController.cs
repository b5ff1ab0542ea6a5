/*
 * Runs one level of a shape-slicing game. Start reads the level number from the scene arguments,
 * builds the boundary shape, background, HUD bars, stars, obstacles and iron edges, then makes
 * play possible after a delay, possibly after a booster-unlock popup or pre-booster animations.
 * EasyTouch touch events are projected onto the shape's plane, and each move is intersected with
 * the shape outline; once two crossing points exist, the chord between them is cut unless a hazard
 * lies on it. Each cut shrinks the shape, feeds the bamboo bar or boss, spends a slash, and may
 * end the level or open a helper popup. Pause and Resume share a retain count, gameSpeed drives
 * Time.timeScale, and list changes set dirty flags that LateUpdate turns into count events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Ixtefen.Tweens;
using Ixtefen;

using iSlash;
using Math = iSlash.Math;

/*
 * GameController
 * 
 * GameController manages
 * - Gameplay
 * - Slice
 * - Level
 * - Object Instantiation
 * - Goes to Menu
 */

public class GameController : MonoBehaviour
{
	/// <summary>
	/// Baseline values that SetGameSpeed multiplies by the game speed, so the physics step shrinks
	/// together with time. At speed 0.3, fixedDeltaTime becomes 0.0048 and timeScale becomes 0.3.
	/// </summary>
	private const float ORIGINAL_FIXED_DELTA = 0.016f;
	private const float ORIGINAL_TIME_SCALE = 1.0f;
		
	/// <summary>
	/// The window is measured with Time.time, which advances with timeScale. While gameSpeed is
	/// 0.5, the one-second window therefore lasts two real seconds.
	/// </summary>
	private const float sliceTimeOutDuration = 1.0f;		// Duration in which player must achieve slicing circle, otherwise it doesn't count to slice
	
	/// <summary>
	/// Both cameras are static, so every instance shares them. Awake fills them in: the perspective
	/// camera is found by tag and the orthographic one is Camera.main.
	/// </summary>
	[SerializeField]
	public static Camera cameraOrthographic;
	
	[SerializeField]
	public static Camera cameraPerspective;
	
	/// <summary>
	/// Drawn at screen touch points projected to slashTrailDistanceFromCamera. It is stopped
	/// whenever a slash ends, is cancelled or interaction is disabled.
	/// </summary>
	public SlashTrail slashTrail;
	
	public ParticleSystem slashParticles;
	
	public Transform controllerContainer;
	public Transform fxContainer;
	public Transform hudContainer;
	
	/// <summary>
	/// slicePower = minSlicePower + clamp(slideSpeed / slicePowerUnitSpeed, 0, 1) * (1 -
	/// minSlicePower). With the defaults, a slide speed of 50 gives 0.2 + 0.5 * 0.8 = 0.6, and any
	/// speed of 100 or more gives 1.
	/// </summary>
	public float minSlicePower = 0.2f;
	public float slicePowerUnitSpeed = 100.0f;
	
	/// <summary>
	/// When enabled, each cut fragment's collider is switched off for disableColliderForDuration
	/// right after it is created.
	/// </summary>
	public bool disableColliderWhenSlice = true;
	public float disableColliderForDuration = 0.25f;
	
	/// <summary>
	/// The horizontal push on a removed piece is clamped to this range before it is multiplied by
	/// slice power.
	/// </summary>
	public float sliceForceRangeXmin = -150.0f;
	public float sliceForceRangeXmax = 150.0f;
	/// <summary>
	/// Min and max vectors are blended by the cut's angle in RemovedShapeForce. The z component is
	/// picked at random between them.
	/// </summary>
	public Vector3 sliceForceMin = new Vector3(0f, 100f, -25f);
	public Vector3 sliceForceMax = new Vector3(250f, 350f, -100f);
	public Vector3 sliceTorqueMin = new Vector3(0f, 0f, 0f);
	public Vector3 sliceTorqueMax = new Vector3(50f, 75f, 75f);
	
	/// <summary>
	/// The raw accelerometer x is clamped to plus or minus accelerationLimit and then low-pass
	/// filtered with this factor in Update.
	/// </summary>
	public float accelerationLimit = 0.5f;
	public float accelerometerFilteringFactor = 0.3f;
	
	/// <summary>
	/// Moves through Initializing, Starting, Playing, LevelCompleted and GameOver. LevelCompleted
	/// and GameOver each guard against running twice by checking it.
	/// </summary>
	private GameStatus _status;
	private GameMode _gameMode;
	
	private bool _isPaused;
	/// <summary>
	/// Counts nested Pause calls. The game only resumes when the same number of Resume calls have
	/// arrived.
	/// </summary>
	private int _pauseRetainCount = 0;

	/// <summary>
	/// Screen-space touch points, current and previous.
	/// </summary>
	private Vector2 touchPosition = Vector2.zero;
	private Vector2 lastTouchPosition = Vector2.zero;
	/// <summary>
	/// The same touches projected into world space at the shape's depth. Slicing and hazard checks
	/// use these.
	/// </summary>
	private Vector2 shapeTouchPosition = Vector2.zero;
	private Vector2 lastShapeTouchPosition = Vector2.zero;
	/// <summary>
	/// The outline crossing still waiting for a partner. A value whose x and y are both 0 is
	/// treated as "no open crossing" throughout this class.
	/// </summary>
	private IntersectionPoint lastIntersection = IntersectionPoint.zero;
	/// <summary>
	/// Scratch lists reused on every move so that no new lists are allocated. intersections holds
	/// the merged, ordered crossing points handed to SliceShape.
	/// </summary>
	private List<IntersectionPoint> intersections = new List<IntersectionPoint>(25);
	private List<IntersectionPoint> intersections1 = new List<IntersectionPoint>(10);
	private List<IntersectionPoint> intersections2 = new List<IntersectionPoint>(10);
	
	/// <summary>
	/// sliceTime is the seconds since the first outline crossing of the current slash.
	/// firstIntOccured marks that such a crossing exists.
	/// </summary>
	private float sliceTime;
	private float slicePower;
	private float firstIntersectionTime;
	private bool firstIntOccured;
	private bool isTouchInsideShape = false;
	
	/// <summary>
	/// In Standard mode the level completes once shapePercent, the remaining fraction of the shape
	/// starting at 1, falls to targetPercent or below.
	/// </summary>
	private float targetPercent;
	private float shapePercent;
	
	/// <summary>
	/// A targetSlashCount of 0 means no slash limit. The slash counter is created and updated only
	/// when it is positive.
	/// </summary>
	private int targetSlashCount;
	private int _remainingSlashCount;
	
	/// <summary>
	/// The boss booster level selects the slash type and damage multiplier. The two counters pace
	/// how often the boss booster helper popup is offered after failures.
	/// </summary>
	private int _bossBoosterLevel;
	private float _bossBoosterPower;
	private int bossFightFailCountForHelper = 0;
	private int bossBoosterHelperPromptCount = 0;
	
	private DataManager dataManager;
	private GSManager gsManager;
	
	private GameBackground bg;
	private Boss boss;
	private BoundaryShape _boundaryShape;
	private SlashLineController slashLineCtrl;
	private PowerUpController _powerUpCtrl;
	private BoosterController boosterCtrl;
	private BonusController bonusCtrl;
	private CloudController cloudCtrl;
	private EasyTouch easyTouch;
	private Combo combo;
	private GameBoard _gameBoard;
	private GameSoundManager _soundManager;
	private MusicManager _musicManager;
	private SlashSoundHelper slashSoundHelper;
	private TutorialManager _tutorialManager;
	private AssetManager _assetManager;
	private PopupController popupCtrl;
	private LevelStats _levelStats;
	
	private List<Star> _stars;
	private List<Obstacle> _obstacles;
	private List<IronEdge> _ironEdges;
	
	private InGameItem energyItem;
	private LevelData _levelData;
	
	private SlashType _slashType;
	private SlashType defaultSlashType;
	private LevelMode _levelMode;
	
	private int _level;
	
	private bool _touchesEnabled;
	private bool _isTutorialEnabled;
	private float _gameSpeed;
	private float oldGameSpeed;
	 
	private bool _isLevelHasPlayed;
	
	/// <summary>
	/// Filtered tilt value that persists between frames for the low-pass filter.
	/// </summary>
	private float ax;
	
	// Boosters
	private bool isGameWaitPreBoostersForStart;
	
	// Booster Unlock
	private BoosterType newUnlockedBooster = BoosterType.None;
	
	/// <summary>
	/// Blocks a second helper popup while one is pending. OnPopupLayerInvisible clears it.
	/// </summary>
	private bool isHelperPopupOpen;
	
	/// <summary>
	/// Cached counts; events fire only when a recount changes them.
	/// </summary>
	private int _explodableStarCount;
	private int _ironObjectCount;
	
	/// <summary>
	/// Slash particle colours come from the level's shape settings, and each particle gets a random
	/// blend of the two.
	/// </summary>
	private Color32 slashParticleColor1;
	private Color32 slashParticleColor2;
	
	/// <summary>
	/// Dirty flags set by add, remove and detach calls. Many changes within one frame lead to a
	/// single recount in LateUpdate.
	/// </summary>
	private bool willUpdateStarCount = false;
	private bool willUpdateIronEdgeCount = false;
	private bool willUpdateObstacleCount = false;
	
	//--Unity prefab objects--
	public GameObject bambooBarPrefab;
	/// <summary>
	/// HUD prefabs. Only the set matching the level's game mode is instantiated, under
	/// hudContainer.
	/// </summary>
	public GameObject bambooSlashCounterPrefab;
	
	public GameObject bossBarPrefab;
	public GameObject bossStagePrefab;
	public GameObject bossSlashCounterPrefab;
	
	private BambooBar bambooBar;
	private Transform bossStage;
	private SliceBar bossBar;
	private SlashCounter slashCounter;
	//--------------------------
	
	private float shapeFrontZ;
	/// <summary>
	/// The slash line sits 0.01 in front of the shape's front face. The trail is drawn at the
	/// shape's distance from the camera.
	/// </summary>
	private float slashLineZ;
	private float slashTrailDistanceFromCamera;
	
	private CameraFade cameraFade;
	
	/// <summary>
	/// Filled by CreateSlices and read by SliceObjectsOnShape for the same cut. Both lists are
	/// cleared at the start of every CreateSlices call.
	/// </summary>
	private List<BambooStar> tmpStarsToSlice;
	private List<Star> _freezedStars;
	
	/// <summary>
	/// Snapshot of the EasyTouch cameras taken at Start. It is restored when the popup layer hides.
	/// </summary>
	private List<ECamera> defaultTouchCameras = new List<ECamera>(3);
	
	/// <summary>
	/// One-element plane array reused for every cut and passed to the shape and to bamboo stars.
	/// </summary>
	private Plane[] tmpSlicePlanes = new Plane[1];
	
	public bool isDebugMode;
	
	public GameStatus status 						{ get{ return _status; }}
	public GameMode gameMode						{ get{ return _gameMode; }}
	public LevelMode levelMode						{ get{ return _levelMode; }}
	public bool isPaused 							{ get{ return _isPaused; }}
	public bool isLevelHasPlayed					{ get{ return _isLevelHasPlayed; }}
	public int level 								{ get{ return _level; }}
	public List<Star> stars 						{ get{ return _stars; }}
	public List<Obstacle> obstacles					{ get{ return _obstacles; }}
	public List<IronEdge> ironEdges					{ get{ return _ironEdges; }}
	public BoundaryShape boundaryShape 				{ get{ return _boundaryShape; }}
	public AssetManager assetManager				{ get{ return _assetManager; }}
	public List<Star> freezedStars 					{ get{ return _freezedStars; }}
	public int explodableStarCount					{ get{ return _explodableStarCount; }}
	public int ironObjectCount						{ get{ return _ironObjectCount; }}
	public float bossBoosterPower					{ get{ return _bossBoosterPower; }}
	public SlashType slashType						{ get{ return _slashType; }}
	public GameBoard gameBoard						{ get{ return _gameBoard; }}
	public LevelStats levelStats					{ get{ return _levelStats; }}
	public LevelData levelData						{ get{ return _levelData; }}
	public PowerUpController powerUpContoller		{ get{ return _powerUpCtrl; }}
	public GameSoundManager soundManager			{ get{ return _soundManager; }}
	public MusicManager musicManager				{ get{ return _musicManager; }} 
	public TutorialManager tutorialManager			{ get{ return _tutorialManager; }}
	public bool isTutorialEnabled					{ get{ return _isTutorialEnabled; }}
	
	/// <summary>
	/// The setter routes through SetGameSpeed, so a HOTween tween on the "gameSpeed" property
	/// updates timeScale on every tween step.
	/// </summary>
	public float gameSpeed 
	{ 
		get{ return _gameSpeed; } 
		set{ SetGameSpeed(value); }
	}
	
	/// <summary>
	/// These forward to static BoundaryShape fields, so the setting is shared by every
	/// BoundaryShape rather than held per instance.
	/// </summary>
	public ShapeColliderType shapeCollider 
	{ 
		get{ return BoundaryShape.shapeColliderType; } 
		set{ BoundaryShape.shapeColliderType = value; }
	}
	
	public ShapeColliderType removedShapeCollider 
	{ 
		get{ return BoundaryShape.removedShapeColliderType; } 
		set{ BoundaryShape.removedShapeColliderType = value; }
	}
	
	void Awake()
	{
		// The level statistics object exists from Awake on, before Start runs.
		_status = GameStatus.Initializing;
		
		_levelStats = new LevelStats();
		
		// Set Cameras
		
		foreach(Camera camera in Camera.allCameras)
		{
			// The first camera tagged PerspectiveCamera wins. If none is tagged, cameraPerspective
			// keeps its previous static value.
			if(camera.tag == "PerspectiveCamera")
			{
				cameraPerspective = camera;
				break;
			}
		}
		
		cameraOrthographic = Camera.main;
	}
	
	void Start()
	{
		// Scene components are looked up before SetLevel runs, because level building calls into
		// most of them.
		tmpStarsToSlice = new List<BambooStar>(10);
		_freezedStars = new List<Star>(10);
		
		dataManager = DataManager.Instance;
		gsManager = GSManager.Instance;
		
		_powerUpCtrl = (PowerUpController)FindObjectOfType(typeof(PowerUpController));
		boosterCtrl = (BoosterController)FindObjectOfType(typeof(BoosterController));
		bonusCtrl = (BonusController)FindObjectOfType(typeof(BonusController));
		slashLineCtrl = (SlashLineController)FindObjectOfType(typeof(SlashLineController));
		
		cameraFade = Camera.main.GetComponent<CameraFade>();
		
		easyTouch = (EasyTouch)FindObjectOfType(typeof(EasyTouch));
		_assetManager = (AssetManager)FindObjectOfType(typeof(AssetManager));
		combo = (Combo)FindObjectOfType(typeof(Combo));
		_gameBoard = (GameBoard)FindObjectOfType(typeof(GameBoard));
		_soundManager = (GameSoundManager)FindObjectOfType(typeof(GameSoundManager));
		_musicManager = (MusicManager)FindObjectOfType(typeof(MusicManager));
		slashSoundHelper = new SlashSoundHelper(_soundManager);
		_tutorialManager = (TutorialManager)FindObjectOfType(typeof(TutorialManager));
		popupCtrl = (PopupController)FindObjectOfType(typeof(PopupController));
		
		energyItem = dataManager.energyItem;
		
		_stars = new List<Star>();
		_obstacles = new List<Obstacle>();
		_ironEdges = new List<IronEdge>();
		
		// Keeps the initial touch cameras so they can be restored after popups swap in the main
		// camera.
		foreach(ECamera touchCamera in easyTouch.touchCameras)
		{
			defaultTouchCameras.Add(touchCamera);
		}
		
		// A scene loaded with arguments must carry an int under "level". Without arguments, level
		// 2 is used.
		Hashtable args = SceneManager.GetSceneArguments();
		if(args != null)
		{
			_level = (int)args["level"];
		}
		else
		{
			_level = 2;		// For testing purpose
		}
		
		// gameBoard and tutorialManager must be initialised before SetLevel. SetStage reads
		// hasActiveTutorial, and SetIronEdges reads currentTutorialType.
		_levelMode = dataManager.currentLevelMode;
		
		_gameBoard.Init(this);
		_tutorialManager.Init(this, _level, _levelMode);
		
		SetLevel();
		
		// Input stays off until SetGameAsPlayable turns it on.
		SetInteractionEnabled(false);
		
		// The start sequence runs as a coroutine: wait 0.5 seconds, show an optional unlock popup,
		// play optional pre-booster animations, then become playable.
		StartCoroutine(SetGame(0.5f));
		PlayGameMusic();
		
		EventManager.GameReady();
	}

	void Update()
	{
		// While paused, tilt, level statistics and the slice timeout all freeze.
		if(_isPaused) { return; }
		
		float dt = Time.deltaTime;
		
		// Set shape accelerometer input

		float tmpAX = ax;
		
		// Example: starting from ax 0, a raw reading of 1.0 clamps to 0.5 and gives 0.15. Holding
		// it there, the next frame gives 0.5 * 0.3 + 0.7 * 0.15 = 0.255.
		ax = Mathf.Clamp(Input.acceleration.x, -accelerationLimit, accelerationLimit) * accelerometerFilteringFactor +
			(1f-accelerometerFilteringFactor) * ax;
		
		if(tmpAX != ax)
		{
			// tiltRatio stays within -1..1, because ax never exceeds the limit.
			float tiltRatio = ax / accelerationLimit;
			boundaryShape.Rotate(tiltRatio);
			bg.Pan(tiltRatio);
		}
		
		// Level Statistic
		
		_levelStats.Update(dt);
		
		// Check the shape & touch control whether there is a non-sliced intersection point
		
		if(firstIntOccured)
		{
			sliceTime = Time.time - firstIntersectionTime;
			
			if(sliceTime < sliceTimeOutDuration)
			{
				Star star = CheckStarsCollidesSegment(lastShapeTouchPosition, shapeTouchPosition);
				// During a tutorial, star hits are ignored and only obstacles are checked.
				if(star != null && !_isTutorialEnabled)
				{
					PlayerCollidedWithStar(star, GetStarWithSegmentIntersectionPoint(star, lastShapeTouchPosition, shapeTouchPosition));
				}
				else
				{
					CheckObstacleCollide(lastShapeTouchPosition, shapeTouchPosition);
				}
			}
			else
			{
				// Passing the time limit drops the open crossing and timer without a damage or
				// sound cue.
				SliceCanceled();
			}
		}
	}
	
	/// <summary>
	/// Runs after every Update, so a frame's add, remove and detach calls produce at most one
	/// recount of each kind.
	/// </summary>
	void LateUpdate()
	{
		// Star count
		
		if(willUpdateStarCount)
		{
			willUpdateStarCount = false;
			UpdateStarCount();
		}
		
		// Iron Edge count
		
		if(willUpdateIronEdgeCount)
		{
			willUpdateIronEdgeCount = false;
			UpdateIronEdgeCount();
		}
		
		// Obstacle count
		
		if(willUpdateObstacleCount)
		{
			willUpdateObstacleCount = false;
			UpdateObstacleCount();
		}
	}
	
	//--- Level ---
	
	void SetLevel()
	{
		// Level Data
		
		_levelData = dataManager.GetLevelData(_level);
		
		// SetLevel builds everything for the level from DataManager data: bonuses, booster
		// buttons, shape, HUD for the game mode, background, stars, obstacles, iron edges and
		// asset cache. It finally freezes all movers.
		LevelSettings settings = _levelData.settings;
		ShapeSettingsData shapeSettings = _levelData.shape.settings;
		
		// The arguments are read again here for the optional boss booster level.
		Hashtable args = SceneManager.GetSceneArguments();
		
		SetBonuses(_levelData.bonuses);
		
		List<BoosterType> boosters;
		// Fills the booster list and newUnlockedBooster. SetGame later turns a non-None unlock
		// into a popup.
		Booster.GetBoosters(_level, _levelData, out boosters, out newUnlockedBooster);
		_gameBoard.SetBoosterButtons(boosters, newUnlockedBooster);
		
		// Shape
		
		GameObject shapeObj = new GameObject("Shape");
		
		shapeObj.layer = LayerMask.NameToLayer(Config.layerName3D);
		
		// The shape is created before stars, obstacles and iron edges because they are parented to
		// its containers.
		_boundaryShape = shapeObj.AddComponent<BoundaryShape>();
		_boundaryShape.Init(this, _assetManager, _levelData, false);
		
		if(isDebugMode)
		{
			_boundaryShape.isDebugMode = isDebugMode;
		}
		
		// Depths taken from the shape are reused for the slash line, trail and hit animations.
		shapeFrontZ = _boundaryShape.frontZ;
		slashLineZ = shapeFrontZ - 0.01f;
		slashTrailDistanceFromCamera = _boundaryShape.distanceFromCamera;
		
		// Target & Gamemode UIs
		
		_slashType = SlashType.Normal;
		
		float barRightX = 0.0f;
		
		// Casual levels use targetSlash; any other level mode uses the ninja-mode count.
		targetSlashCount = _levelMode == LevelMode.Casual ? settings.targetSlash : settings.targetSlashInNinjaMode;
		
		_gameMode = settings.gameMode;
		
		// Standard builds the bamboo bar; Boss builds the boss bar, stage and boss. Any other mode
		// gets neither, and barRightX stays 0.
		if(_gameMode == GameMode.Standard)
		{
			bambooBar = Instantiate(bambooBarPrefab).GetComponent<BambooBar>();
			
			bambooBar.transform.parent = hudContainer;
			bambooBar.transform.position = new Vector3(0f, 5.2604f, 0f);
			
			bambooBar.Init(_gameBoard.size.x);
			
			// Half the bar width. It places the slash counter and combo relative to the bar's left
			// edge.
			barRightX = bambooBar.size.x * 0.5f;
			
			targetPercent = settings.targetPercent;
			
			bambooBar.SetTargetPercentage(targetPercent);
			
			_powerUpCtrl.SetIconPosition(barRightX, 4.467f);
			
			if(targetSlashCount > 0)
			{
				slashCounter = Instantiate(bambooSlashCounterPrefab).GetComponent<SlashCounter>();
				
				slashCounter.transform.parent = hudContainer;
				slashCounter.transform.position = new Vector3(-barRightX + 0.52f, 4.828f, 0.1f);
			}
		}
		else if(_gameMode == GameMode.Boss)
		{
			LevelBossData bossData = _levelData.boss;
			
			bossBar = Instantiate(bossBarPrefab).GetComponent<SliceBar>();
			
			bossBar.transform.parent = hudContainer;
			bossBar.transform.position = new Vector3(0f, 5.16f, 0f);
			
			bossBar.Init(_gameBoard.size.x);
			
			barRightX = bossBar.size.x * 0.5f;
			
			bossStage = Instantiate(bossStagePrefab).transform;
			
			bossStage.parent = hudContainer;
			bossStage.position = new Vector3(-barRightX + 0.59f, 4.931f, 0f);
			
			GameObject bossPrefab = _assetManager.GetBossPrefab(bossData.type);
			
			// If no prefab exists for the boss type, no boss object is created and boss stays
			// unset.
			if(bossPrefab != null)
			{
				GameObject bossObj = Instantiate(bossPrefab);
				
				bossObj.transform.parent = bossStage;
				bossObj.transform.localPosition = new Vector3(0.014f, -0.325f, 0f-0.1f);
				
				boss = bossObj.GetComponent<Boss>();
				boss.Init(bossData, this, bossBar);
			}
			
			// A Standard-style percent target is not used in Boss mode. Completion there depends
			// on the boss's hit points.
			targetPercent = 0f;
			
			// The boss booster level comes from the scene arguments, or 0 when there are none.
			SetBossBooster(args != null ? (int)args["boss_booster"] : 0);
			
			_powerUpCtrl.SetIconPosition(barRightX, 4.366f);
			
			if(targetSlashCount > 0)
			{
				slashCounter = Instantiate(bossSlashCounterPrefab).GetComponent<SlashCounter>();
				
				slashCounter.transform.parent = hudContainer;
				slashCounter.transform.position = new Vector3(-barRightX + 1.074f, 4.739f, 0.1f);
			}
		}
		
		// Captured after SetBossBooster, so ending a power slash restores the boss slash type
		// instead of Normal.
		defaultSlashType = _slashType;
		
		// Remember it's a shape, so the percent always starts full
		shapePercent = 1f;
		
		if(targetSlashCount > 0)
		{
			// _remainingSlashCount starts at 0, so any positive target passes
			// SetRemainingSlashCount's equality check and reaches the counter.
			SetRemainingSlashCount(targetSlashCount, false);
		}
		
		// Slash Counter, Combo
		
		Vector3 comboPosition = combo.transform.position;
		
		comboPosition.x = -barRightX + 0.05f;
		
		if(_gameMode == GameMode.Boss)
		{
			comboPosition.y = 3.96f;
		}
		else
		{
			// The combo sits lower when a slash counter occupies the space above it in Standard
			// mode.
			comboPosition.y = targetSlashCount > 0 ? 3.93f : 4.56f;
		}
		
		combo.transform.position = comboPosition;
		
		// Stage
		
		SetStage(_levelData);
		
		// The slash line controller draws into the shape's fx container at slashLineZ.
		slashLineCtrl.Init(_slashType, slashLineZ, _boundaryShape.fxContainer);
		
		slashParticleColor1 = shapeSettings.slashParticleColor1;
		slashParticleColor2 = shapeSettings.slashParticleColor2;
		
		// Stars
		
		SetStars(_levelData.stars);
		
		// Obstacles
		
		SetObstacles(_levelData.obstacles);
		
		// Iron Edges
		
		SetIronEdges(_levelData.shape);
		
		// Cache
		
		CacheLevelObjects(_levelData, boosters);
		
		// --
		
		ChangeAllObjectsSpeedFactor(0f, 0f);
	}
	
	/// <summary>
	/// Preloads animations and effects the level may need, judged from its bonuses, boosters, star
	/// types, boss type and clouds. The bomb explosion is cached once even when both a bonus and a
	/// booster need it.
	/// </summary>
	private void CacheLevelObjects(LevelData levelData, List<BoosterType> boosters)
	{
		LevelSettings settings = levelData.settings;
		bool isBombInCache = false;
		
		foreach(LevelBonusData bonus in levelData.bonuses)
		{
			if(bonus.type == BonusType.Bamboo)
			{
				_assetManager.CacheStar(StarType.Bamboo);
				_assetManager.CacheGameObject("Bamboo Bonus Anim");
			}
			else if(bonus.type == BonusType.Shield)
			{
				_assetManager.CacheGameObject("Shield Use Animation");
			}
			else if(bonus.type == BonusType.Ice)
			{
				_assetManager.CacheGameObject("Ice Block");
			}
			else if(bonus.type == BonusType.Bomb)
			{
				isBombInCache = true;
			}
		}
		
		foreach(BoosterType booster in boosters)
		{
			if(booster == BoosterType.Thunderbolt)
			{
				_assetManager.CacheGameObject("Thunderbolt Anim");
			}
			else if(booster == BoosterType.Bomb)
			{
				isBombInCache = true;
			}
		}
		
		bool isExplosionInStarsList = false;

		foreach(LevelStarData star in levelData.stars)
		{
			// Only the first Doom star triggers caching. Later iterations find the flag set and do
			// nothing.
			if(!isExplosionInStarsList)
			{
				if(star.type == StarType.Doom)
				{
					_assetManager.CacheGameObject("Doom Star Explosion");
					isExplosionInStarsList = true;
				}
			}
		}
		
		if(settings.gameMode == GameMode.Boss)
		{
			LevelBossData bossData = levelData.boss;
			
			if(bossData.type == BossType.Iron)
			{
				_assetManager.CacheGameObject("Obstalce Electricity");
			}
			else if(bossData.type == BossType.Time)
			{
				_assetManager.CacheGameObject("Shape Regeneration Fx");
			}
		}
		
		if(settings.cloudEnabled)
		{
			_assetManager.CacheGameObject("Clouds");
			_assetManager.CacheGameObject("Dragon Breath Wind");
		}
		
		if(isBombInCache)
		{
			_assetManager.CacheGameObject("Star Explosion");
		}
	}
	
	private void SetStage(LevelData levelData)
	{
		// Bg
		
		SetSettingsData set = dataManager.GetSetSettings(levelData.setId);
		LevelSettings levelProperties = levelData.settings;
		
		// Backgrounds are loaded by name from Resources under "Bg/". A missing one is logged.
		GameObject bgPrefab = (GameObject)Resources.Load("Bg/" + set.backgroundName, typeof(GameObject));
		
		if(!bgPrefab)
		{
			Debug.LogError("Bg not found! Filename: " + set.backgroundName);
		}
		
		int bgLayer = LayerMask.NameToLayer(Config.layerName3D);
		
		// An empty container holds the instantiated background as its "Content" child.
		// GameBackground is attached to the container and later drives pan and shake.
		GameObject bgContainer = new GameObject("Bg");
		bgContainer.layer = bgLayer;
		
		GameObject bgContainerContent = Instantiate(bgPrefab);
		bgContainerContent.name = "Content";
		bgContainerContent.layer = bgLayer;
		
		Transform bgTransform = bgContainerContent.transform;
		bgTransform.parent = bgContainer.transform;
		bgTransform.localPosition = Vector3.zero;
		
		bg = bgContainer.AddComponent<GameBackground>();
		bg.Init(new Vector3(0f, 0f, 0.5f));
		
		// Ambiance Particle
		
		if(!string.IsNullOrEmpty(set.ambianceParticleName))
		{
			GameObject pPrefab = (GameObject)Resources.Load("Particles/" + set.ambianceParticleName, typeof(GameObject));
			
			if(!pPrefab)
			{
				Debug.LogError("Ambiance particle not found!: Filename: " + set.ambianceParticleName);
			}
			
			GameObject particle = Instantiate(pPrefab);
			particle.transform.parent = fxContainer;
		}
		
		// Cloud
		
		if(levelProperties.cloudEnabled && levelProperties.gameMode != GameMode.Boss && !_tutorialManager.hasActiveTutorial)
		{
			CreateCloudController();
		}
	}
	
	private void CreateCloudController()
	{
		// Logs when a controller already exists, then creates a new one and overwrites the
		// reference.
		if(cloudCtrl != null)
		{
			Debug.LogError("Already there is a Cloud Controller!");
		}
		
		GameObject obj = new GameObject("Cloud Manager");
		obj.transform.parent = controllerContainer;
		obj.transform.position = Vector3.zero;
		
		cloudCtrl = obj.AddComponent<CloudController>();
		cloudCtrl.Init(this, _boundaryShape);
	}
	
	private IEnumerator SetGame(float delay)
	{
		// Starting status keeps popup visibility from pausing the game during the start sequence.
		_status = GameStatus.Starting;
		
		yield return new WaitForSeconds(delay);
		
		if(newUnlockedBooster != BoosterType.None)
		{
			Popup popup = PopupManager.CreateBoosterUnlockPopup(newUnlockedBooster);
			// The close callback is looked up by method name. Renaming
			// StartGameWithUnlockBoosterCheck would silently break the link.
			popup.SetCloseCallBack(gameObject, "StartGameWithUnlockBoosterCheck");
			popup.Show(true, true);
		}
		else
		{
			StartGameWithPreboosterCheck();
		}
	}
	
	private void StartGameWithUnlockBoosterCheck()
	{
		// If there is any uneascape booster unlock condition
		
		if(newUnlockedBooster != BoosterType.None)
		{
			_gameBoard.AddBoosterButton(newUnlockedBooster, true);
			
			// Cleared after the button is added, so a repeated call does not add the button again.
			newUnlockedBooster = BoosterType.None;
		}
		
		StartGameWithPreboosterCheck();
	}
	
	private void StartGameWithPreboosterCheck()
	{
		// Sets timeScale to 1 and lets movers run while the pre-booster animations play.
		gameSpeed = 1f;
		
		ChangeAllObjectsSpeedFactor(1f, 1f);
		
		int extraBambooCount = 0;
		int extraSlashCount = 0;
		
		if(gameMode == GameMode.Standard)
		{
			// Pre-booster counts are the owned item counts. Extra bamboo applies only in Standard
			// mode, and extra slash only when there is a slash limit.
			extraBambooCount = dataManager.GetInGameItem(InGameItemKeys.GetBoosterKey(BoosterType.ExtraBamboo)).count;
		}
		if(targetSlashCount > 0)
		{
			extraSlashCount = dataManager.GetInGameItem(InGameItemKeys.GetBoosterKey(BoosterType.ExtraSlash)).count;
		}
		
		if(extraBambooCount > 0 || extraSlashCount > 0)
		{
			if(extraBambooCount > 0)
			{
				boosterCtrl.UseExtraBambooPreBooster(bambooBar.ribbonPosition);
			}
			
			if(extraSlashCount > 0)
			{
				boosterCtrl.UseExtraSlashPreBooster(GetSlashCounterCenter());
			}
			
			// Play starts later, when OnPowerUpShowEnd sees this flag.
			isGameWaitPreBoostersForStart = true;
		}
		else
		{
			StartCoroutine(SetGameAsPlayable(0.5f));
		}
	}
	
	/// <summary>
	/// Restarts play after the refresh animation. The music is started again as well.
	/// </summary>
	private void StartGame()
	{
		_status = GameStatus.Starting;
		
		gameSpeed = 1f;
		ChangeAllObjectsSpeedFactor(1f, 1f);
		
		StartCoroutine(SetGameAsPlayable(0.5f));
		PlayGameMusic();
	}
	
	private IEnumerator SetGameAsPlayable(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		// Touches, bonuses and the board come alive only here, after the delay.
		_status = GameStatus.Playing;
		
		SetInteractionEnabled(true);
		
		EventManager.GameStart();
		AnalyticsManager.StartLevel(_levelMode, _level);
		
		// A pending tutorial starts only once the level is playable.
		if(_tutorialManager.hasActiveTutorial)
		{
			_tutorialManager.StartCurrentTutorial();
		}
	}
	
	public void Pause()
	{
		// Each Pause needs its own Resume. Two Pause calls make the count 2; the first Resume
		// leaves the game paused, and the second resumes it.
		_pauseRetainCount++;
		
		if(_isPaused == true) { return; }
		
		_isPaused = true;
		
		// Pauses the game tweens, including any gameSpeed tween from SetGameSpeed(float, float),
		// which carries this id.
		HOTween.Pause(Config.tweenIdGame);
		
		SetInteractionEnabled(false);
		
		// The current speed is saved and the speed set to 0, which sets timeScale to 0 until
		// Resume restores it.
		oldGameSpeed = _gameSpeed;
		gameSpeed = 0f;
		
		EventManager.GamePaused();
	}
	
	public void Resume()
	{
		// A Resume with no outstanding Pause is ignored, so the count never goes negative.
		if(_pauseRetainCount == 0) { return; }
		
		_pauseRetainCount--;
		
		if(_pauseRetainCount > 0) { return; }
			
		_isPaused = false;
		
		HOTween.Play(Config.tweenIdGame);
		
		SetInteractionEnabled(true);
		
		gameSpeed = oldGameSpeed;
		
		EventManager.GameResumed();
	}
	
	public void Reset()
	{
		// Restarts the current level in place: game tweens are killed, touch and slice state is
		// cleared, and stars, iron edges and obstacles are rebuilt from _levelData at speed 0.
		_status = GameStatus.Initializing;
		
		HOTween.Kill(Config.tweenIdGame);
		
		// GameReset fires before the rebuild and GameLateReset after it, so listeners can act on
		// either side.
		EventManager.GameReset();
		
		lastIntersection = IntersectionPoint.zero;
		lastShapeTouchPosition = Vector2.zero;
		shapeTouchPosition = Vector2.zero;
		shapePercent = 1f;
		
		_isPaused = false;
		_isLevelHasPlayed = false;
		_isTutorialEnabled = false;
		isTouchInsideShape = false;
		
		// Clearing the retain count together with _isPaused ends any nesting of pauses from before
		// the reset.
		_pauseRetainCount = 0;
		
		ClearCurrentSliceVariables();
		
		// The counts are zeroed, and the Add calls below set the dirty flags again. LateUpdate
		// then recounts and raises the count events whenever the rebuilt totals differ from 0.
		_explodableStarCount = 0;
		_ironObjectCount = 0;

		gameSpeed = 1f;
		
		// Restores the slash count to targetSlashCount, which already includes any extra-slash
		// pre-booster added earlier.
		if(targetSlashCount > 0)
		{
			SetRemainingSlashCount(targetSlashCount, false);
		}
		
		willUpdateStarCount = false;
		willUpdateIronEdgeCount = false;
		willUpdateObstacleCount = false;
		
		SetStars(_levelData.stars);
		SetIronEdges(_levelData.shape);
		SetObstacles(_levelData.obstacles);
		
		ChangeAllObjectsSpeedFactor(0f, 0f);
		
		EventManager.GameLateReset();
	}
	
	public void HardReset()
	{
		// Additionally restarts clouds and clears power-ups before the normal reset.
		if(cloudCtrl != null)
		{
			cloudCtrl.Restart();
		}
		
		_powerUpCtrl.Clear();
		
		Reset();
	}

	/// <summary>
	/// Ramps the movers' speed factor down and disables input; it does not touch timeScale.
	/// </summary>
	private void Stop(float slowDownTime = 1.5f)
	{
		ChangeAllObjectsSpeedFactor(0f, slowDownTime);
		
		SetInteractionEnabled(false);
	}
	
	private void ResumeStoppedGame(float speedUpTime = 0.5f)
	{
		StartCoroutine(_ResumeStoppedGame(speedUpTime));
	}
	
	private IEnumerator _ResumeStoppedGame(float speedUpTime)
	{
		ChangeAllObjectsSpeedFactor(1f, speedUpTime);
		
		// Waits in unscaled time, so the speed-up delay holds whatever the time scale is.
		yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(speedUpTime));
		
		SetInteractionEnabled(true);
	}

	private void LevelCompleted()
	{
		// Guarded by status, so repeated completion triggers run the sequence once.
		if(_status == GameStatus.LevelCompleted)
		{
			return;
		}
		
		_status = GameStatus.LevelCompleted;
		
		Stop(1.5f);
		
		// Tweens the game into slow motion (0.3) over 0.1 seconds while the completion animation
		// plays.
		SetGameSpeed(0.3f, 0.1f);
		
		// Play Level Complete Animation
		
		GameObject obj = Instantiate(_assetManager.GetGameObject("Level Complete Anim"), Vector3.zero, Quaternion.identity);
		LevelCompleteAnimation levelCompleteAnimation = obj.GetComponent<LevelCompleteAnimation>();
		levelCompleteAnimation.Play(1f, this);
		
		// Music
		_musicManager.Stop(1f);
		
		// Level stats
		
		levelStats.remaingSlashCount = _remainingSlashCount;
		
		levelStats.activeBonusWhenLevelComplete = _powerUpCtrl.activeBonus;
		levelStats.activeBoosterWhenLevelComplete = _powerUpCtrl.activeBooster;
		
		AnalyticsManager.LogEvent("Gameplay:LevelCompleted:" + level, _levelStats.levelCompleteTime);
		
		EventManager.LevelComplete();
	}
	
	private void LevelFailed(bool changeEnergy, float actionDelay = 1.5f)
	{
		// GameOver runs first. When changeEnergy is set it lowers the energy item, so the count
		// read below is the value after that charge.
		GameOver(changeEnergy);
		
		AchievementManager.LevelFailed(level, this);
		
		int energyCount = energyItem.count;
			
		// Example: energy 1 and changeEnergy true leave a count of 0. If collected energy remains,
		// its use animation plays and the level is refreshed; with no energy of either kind, the
		// buy-energy popup is shown.
		if(energyCount > 0 || dataManager.collectedEnergyCount > 0)
		{
			if(energyCount == 0)
			{
				UseCollectedEnergy();
			}
			
			BossBoosterSettings bossBoosterSettings = dataManager.bossBoosterSettings;
			
			// A maxPromptCount of 0 means no limit. With a limit of 2, the check passes while the
			// prompt count is 0, 1 or 2.
			if(_gameMode == GameMode.Boss && _bossBoosterLevel == 0 && 
				(bossBoosterSettings.maxPromptCount == 0 || bossBoosterHelperPromptCount <= bossBoosterSettings.maxPromptCount))
			{
				++bossFightFailCountForHelper;
				// With bossFightFailCountToShow 3, the first two qualifying failures refresh the
				// level. The third shows the helper popup and resets the failure counter.
				if(bossFightFailCountForHelper >= bossBoosterSettings.bossFightFailCountToShow)
				{
					bossFightFailCountForHelper = 0;
					++bossBoosterHelperPromptCount;
					
					StartCoroutine(ShowBossBoosterHelperPopup(actionDelay));
				}
				else
				{
					RefreshLevel(actionDelay);
				}
			}
			else
			{
				RefreshLevel(actionDelay);
			}
		}
		else
		{
			// Buy Energy Pop-up
			StartCoroutine(ShowExtraEnergyBuyPopup(actionDelay));
		}
	}
	
	private void GameOver(bool changeEnergy)
	{
		// Guarded by status, so a second failure in the same attempt neither charges energy again
		// nor logs again.
		if(_status == GameStatus.GameOver)
		{
			return;
		}
		
		_status = GameStatus.GameOver;
		
		Stop(1.5f);
		
		if(changeEnergy)
		{
			dataManager.ChangeInGameItemCount(energyItem, energyItem.count - 1, true);
		}
		
		_powerUpCtrl.StopImpermanentTimers();
		
		dataManager.LevelFail(_level);
		
		EventManager.GameOver();
		AnalyticsManager.LevelFailed(_levelMode, _level);
	}
	
	private void RefreshLevel()
	{
		// An ad may play first. The refresh animation then starts from the ad's close callback.
		if(AdManager.ShouldShowAdInLocation(AdManager.AdLocation.LevelFail))
		{
			AdManager.ShowAdInLocation(AdManager.AdLocation.LevelFail, new AdManager.AdCloseDelegate(PlayRefreshLevelAnimation));
		}
		else
		{
			PlayRefreshLevelAnimation();
		}
	}
	
	private void RefreshLevel(float delay)
	{
		StartCoroutine(_RefreshLevel(delay));
	}
	
	private IEnumerator _RefreshLevel(float delay)
	{
		// Unscaled wait, because the game may be slowed or stopped when this runs.
		yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(delay));
		RefreshLevel();
	}
	
	//--- Events ---
	
	private void OnTouchStart(Gesture gesture)
    {
		// Current and previous points are set to the touch start, so the first move's segment
		// begins exactly where the finger landed.
		if(!_touchesEnabled) { return; }
		
		touchPosition = lastTouchPosition = gesture.startPosition;
		shapeTouchPosition = lastShapeTouchPosition = (Vector2)GetShapeTouchPosition(lastTouchPosition);
		
		slashTrail.Draw(cameraPerspective.ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, slashTrailDistanceFromCamera)));
		
		slashSoundHelper.OnTouchStart(touchPosition);
    }
	
	private void OnTouchDown(Gesture gesture)
    {
		if(!_touchesEnabled) { return; }
		
		// Each move report advances the touch segment and runs the slice checks.
		HandleTouch(gesture.position);
    }

    private void OnTouchUp(Gesture gesture)
    {
		if(!_touchesEnabled) { return; }
		
		// The lift position is processed as a last move before all slash state is dropped.
		HandleTouch(gesture.position);
		
		// Forgetting the open crossing prevents the next touch from joining a chord to where this
		// one left off.
		lastIntersection = IntersectionPoint.zero;
		shapeTouchPosition = Vector2.zero;
		lastShapeTouchPosition = Vector2.zero;

		ClearCurrentSliceVariables();

		slashTrail.Stop();
		
		slashSoundHelper.OnTouchEnd(touchPosition);
    }
	
	private void HandleTouch(Vector3 position)
	{
		// The previous current point becomes the segment start in both screen space and shape
		// space.
		lastTouchPosition = touchPosition;
		touchPosition = position;
		
		lastShapeTouchPosition = shapeTouchPosition;
		shapeTouchPosition = (Vector2)GetShapeTouchPosition(touchPosition);
		
		isTouchInsideShape = _boundaryShape.PointIsInside(shapeTouchPosition);
		
		// Zero-length moves are skipped, so a finger held still does not recompute crossings.
		if(shapeTouchPosition.x - lastShapeTouchPosition.x != 0 || shapeTouchPosition.y - lastShapeTouchPosition.y != 0)
		{
			CheckSlices(lastShapeTouchPosition, shapeTouchPosition);
		}
		
		// The trail shows only after the slash has crossed the outline or while the finger is
		// outside the shape. A touch that starts inside the shape shows no trail until it crosses
		// the border.
		if(lastIntersection.x != 0 || lastIntersection.y != 0 || !_boundaryShape.PointIsInside(shapeTouchPosition))
		{
			slashTrail.Draw(cameraPerspective.ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, slashTrailDistanceFromCamera)));
		}
		
		slashSoundHelper.OnTouchMove(touchPosition);
	}
	
	private Vector3 GetShapeTouchPosition(Vector2 touchPosition)
	{
		// Projects a screen point to the shape's distance from the perspective camera.
		return cameraPerspective.ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, _boundaryShape.distanceFromCamera));
	}
	
	private void SetInteractionEnabled(bool enabled)
	{
		// In a tutorial, touches are toggled here only when the current action exists and is not a
		// Bonus action. Otherwise touch state is left to the tutorial action handlers.
		if(!_isTutorialEnabled || (_isTutorialEnabled && _tutorialManager.currentAction != null && _tutorialManager.currentAction.type != TutorialAction.TutorialActionType.Bonus))
		{
			SetTouchesEnabled(enabled);
		}
		
		// Bonuses and the game board are toggled in every case.
		bonusCtrl.SetInteractionEnabled(enabled);
		_gameBoard.SetInteractionEnabled(enabled);
		
		if(!enabled)
		{
			slashTrail.Stop();
		}
	}
	
	private void SetTouchesEnabled(bool enabled)
	{
		_touchesEnabled = enabled;
		
		// Enabling clears all crossing state, so a crossing from before the disable is never
		// paired with a new one.
		if(enabled == true)
		{
			lastIntersection = IntersectionPoint.zero;
			lastShapeTouchPosition = Vector2.zero;
			shapeTouchPosition = Vector2.zero;
			isTouchInsideShape = false;
			
			ClearCurrentSliceVariables();
		}
	}
	
	//--- Stars ---
	
	private void SetStars(List<LevelStarData> data)
	{
		// Null data leaves the current stars untouched. Otherwise the old stars are destroyed and
		// the list is rebuilt.
		if(data == null)
		{
			return;
		}
		
		if(_stars.Count > 0)
		{
			RemoveAllStars();
		}
		
		foreach(LevelStarData starData in data)
		{
			AddStar(starData);
		}
	}
	
	public Star AddStar(LevelStarData data)
	{
		float angle = 0;
		// Random uses 0 to 360 degrees. Range uses angleStart up to angleStart plus angle; for
		// example, start 30 and angle 60 give a random 30 to 90. Any other type uses angle as is.
		if(data.angleType == StarAngleType.Random)
		{
			angle = Random.Range(0f, 360f);
		}
		else if(data.angleType == StarAngleType.Range)
		{
			angle = Random.Range(data.angleStart, data.angleStart + data.angle);
		}
		else
		{
			angle = data.angle;
		}
		
		return AddStar(data.type, data.position, angle, data.pathData);
	}
	
	public Star AddStar(StarType type, Vector2 position)
	{
		return AddStar(type, position, Random.Range(0f, 360f));
	}

	public Star AddStar(StarType type, Vector2 position, float angle, PathData pathData = null, bool changing = false, float scale = 1.0f)
	{
		GameObject prefab = assetManager.GetStarPrefab(type);

		// Returns null, adding nothing, when the asset manager has no prefab for the type.
		if(prefab == null)
		{
			return null;
		}

		GameObject obj = Instantiate(prefab);
		
		Star star = obj.GetComponent<Star>();
		star.Init(this, _boundaryShape, _boundaryShape.starContainer, position, angle, pathData, changing, scale);
		
		if(isDebugMode)
		{
			star.isDebugMode = true;
		}
		
		_stars.Add(star);
		
		// The name uses the list count after the add, so the third star added is numbered 3.
		obj.name = "Star " + _stars.Count + " - " + type;
		
		willUpdateStarCount = true;
		
		return star;
	}
	
	public void RemoveStar(Star star)
	{
		// Unity's object check skips Destroy when the star's GameObject is already destroyed. The
		// star is still removed from the list.
		if(star.gameObject)
		{
			Destroy(star.gameObject);
		}
		
		_stars.Remove(star);
		
		willUpdateStarCount = true;
	}
	
	private void RemoveAllStars()
	{
		if(_stars.Count == 0) { return; }
		
		// Destroy is deferred by Unity, while the list is cleared immediately. No dirty flag is
		// set here; callers re-adding stars set it.
		foreach(Star star in _stars)
		{
			Destroy(star.gameObject);
		}
		
		_stars.Clear();
	}
	
	public void DetachObject(Star star)
	{
		// Takes the star off the list without destroying it, so it stops counting as a level star
		// while its object lives on.
		_stars.Remove(star);
		
		willUpdateStarCount = true;
	}
	
	private Star CheckStarsCollidesSegment(Vector2 point1, Vector2 point2)
	{
		foreach(Star star in _stars)
		{
			// Only stars that cannot be sliced are hazards. Sliceable stars are cut instead, in
			// CreateSlices. The first hit in list order is returned.
			if(!star.sliceable)
			{
				if(Math.CircleCollidesSegment((Vector2)star.position, star.radius, point1, point2))
				{
					return star;
				}
			}
		}
		
		return null;
	}
	
	private Vector3 GetStarWithSegmentIntersectionPoint(Star star, Vector3 point1, Vector3 point2)
	{
		Vector2 ip;
		// The hit point is found in the shape's local plane. z is placed at the star's front
		// (local z minus size.z), and the point is converted to world space through the shape's
		// transform.
		Math.CircleCollidesSegment((Vector2)star.position, star.radius, point1, point2, out ip);
		
		Matrix4x4 objMatrix = _boundaryShape.transform.localToWorldMatrix;
		
		return objMatrix.MultiplyPoint3x4(new Vector3(ip.x, ip.y, star.transform.localPosition.z - star.size.z));
	}
	
	//--- Obstacles ---
	
	private void SetObstacles(List<LevelObstacleData> data)
	{
		// Null data leaves the current obstacles untouched.
		if(data == null)
		{
			return;
		}
		
		if(_obstacles.Count > 0)
		{
			RemoveAllObstacles();
		}
		
		foreach(LevelObstacleData obstacleData in data)
		{
			AddObstacle(obstacleData);
		}
	}
	
	public Obstacle AddObstacle(LevelObstacleData data)
	{
		LevelSettings settings = _levelData.settings;
		
		// -1 is the "unset" marker. A type with no level setting, or a negative level value, falls
		// back to the basic settings' per-type defaults.
		float speed = -1f;
		float rotationSpeed = -1f;
				
		ObstacleType type = data.type;
		if(type == ObstacleType.Iron)
		{
			speed = settings.ironObstacleSpeed;
			rotationSpeed = settings.ironObstacleRotationSpeed;
		}
		else if(type == ObstacleType.FlatIron)
		{
			speed = settings.flatIronObstacleSpeed;
			rotationSpeed = settings.flatIronObstacleRotationSpeed;
		}
		if(type == ObstacleType.Wood)
		{
			speed = settings.woodObstacleSpeed;
			rotationSpeed = settings.woodObstacleRotationSpeed;
		}
		
		if(speed < 0)
		{
			speed = dataManager.basicSettings.DefaultObstacleSpeed(type);
		}
		if(rotationSpeed < 0)
		{
			rotationSpeed = dataManager.basicSettings.DefaultObstacleRotationSpeed(type);
		}
		
		Obstacle obstacle = AddObstacle(type, data.position, data.points.ToArray(), data.angle, data.rotateType, data.pathData, speed, rotationSpeed);
		
		if(obstacle == null) { return null; }
		
		LevelObstacleSettings obstacleSettings = data.settings;
		
		// Fire mode is set up from the level data after the obstacle exists.
		if(obstacleSettings.fireModeEnabled)
		{
			obstacle.SetFireModeEnabled(obstacleSettings.fireModeInterval, obstacleSettings.fireModeDelay, obstacleSettings.fireModeOn);
		}
		
		return obstacle;
	}

	public Obstacle AddObstacle(ObstacleType type, Vector2 position, Vector3[] points, float angle, MoveableRotateType rotateType, PathData pathData = null, float speed = -1f, float rotationSpeed = -1f)
	{
		GameObject prefab = _assetManager.GetObstaclePrefab(type);

		if(prefab == null)
		{
			return null;
		}

		GameObject obj = Instantiate(prefab);
		
		Obstacle obstacle = obj.GetComponent<Obstacle>();
		// Obstacles are parented to the shape's obstacle container, so they move and rotate with
		// the shape.
		obstacle.Init(this, _boundaryShape, _boundaryShape.obstacleContainer, points, position, angle, rotateType, pathData, speed, rotationSpeed);
		
		_obstacles.Add(obstacle);
		
		obj.name = "Obstacle " + _obstacles.Count + " - " + type;
		
		willUpdateObstacleCount = true;
		
		return obstacle;
	}
	
	public void RemoveObstacle(Obstacle obstacle)
	{
		// Skips Destroy when the GameObject is already gone, but still removes the entry.
		if(obstacle.gameObject)
		{
			Destroy(obstacle.gameObject);
		}
		
		_obstacles.Remove(obstacle);
		
		willUpdateObstacleCount = true;
	}
	
	private void RemoveAllObstacles()
	{
		if(_obstacles.Count == 0) { return; }
		
		foreach(Obstacle obstacle in _obstacles)
		{
			Destroy(obstacle.gameObject);
		}
		
		_obstacles.Clear();
	}
	
	private bool CheckObstacleCollide(Vector2 point1, Vector2 point2)
	{
		Obstacle obstacle;
		IntersectionPoint ip;
		
		bool collides = false;
		
		// A burning obstacle hurts the player whatever the slash type. A cold one stops every
		// slash except a power slash, which passes through.
		if(CheckObstaclesCollidesSegment(point1, point2, out obstacle, out ip))
		{
			if(obstacle.isBurning)
			{
				PlayerGetDamage(new Vector3(ip.x, ip.y, obstacle.transform.localPosition.z - obstacle.size.z));
				
				_levelStats.CollidedWithObject("FireObstacle", 1);
				
				collides = true;
			}
			else if(_slashType != SlashType.PowerSlash)
			{
				// The angle is the direction from the segment start to the hit point in degrees,
				// turned by -90. A hit straight to the right of point1 gives -90.
				SliceCollidedWithIron(ip, Mathf.Atan2(ip.y - point1.y, ip.x - point1.x) * 180f / Mathf.PI - 90f);
				
				_levelStats.CollidedWithObject("IronObstacle", 1);
				
				collides = true;
			}
		}
		
		return collides;
	}
	
	private bool CheckObstaclesCollidesSegment(Vector2 point1, Vector2 point2, out Obstacle obstacle, out IntersectionPoint intersection)
	{
		foreach(Obstacle compObstacle in _obstacles)
		{
			// Only obstacles flagged obstacleForBlade can block the blade. The first hit in list
			// order is reported.
			if(compObstacle.obstacleForBlade)
			{
				if(compObstacle.shape.GetSegmentIntersectionPoint(point1, point2, out intersection))
				{
					obstacle = compObstacle;
					return true;
				}
			}
		}
		
		obstacle = null;
		intersection = IntersectionPoint.zero;
		return false;
	}
	
	public void DetachObject(Obstacle obstacle)
	{
		_obstacles.Remove(obstacle);
		
		willUpdateObstacleCount = true;
	}

	//--- Iron Edges ---
	
	private void SetIronEdges(LevelShapeData shapeData)
	{
		// Null shape data leaves the current edges untouched.
		if(shapeData == null)
		{
			return;
		}
		
		// During the PowerSlash tutorial, every non-iron outline point also gets a plain iron
		// edge, so the whole outline becomes iron.
		bool hasIronEdgeForPowerSlash = _tutorialManager.currentTutorialType == TutorialType.PowerSlash;
		
		if(_ironEdges.Count > 0)
		{
			RemoveAllIronEdges();
		}
		
		ShapePoint[] shapePoints = boundaryShape.shapePoints;
		List<LevelObstacleSettings> settingsList = shapeData.ironEdgeSettings;
		
		int shapeCount = shapePoints.Length;
		int ironEdgeCount = 0;
		
		// Fire settings are read by a running index over the Iron points only. ironEdgeSettings
		// needs at least one entry per Iron point, in outline order.
		for(int i = 0; i < shapeCount; i++)
		{
			if(shapePoints[i].type == ShapePointType.Iron)
			{
				IronEdge iron = AddIronEdge(i);
				
				LevelObstacleSettings settings = settingsList[ironEdgeCount];
				
				// Set fire edge
				
				if(settings.fireModeEnabled)
				{
					iron.SetFireModeEnabled(settings.fireModeInterval, settings.fireModeDelay, settings.fireModeOn);
				}
				
				ironEdgeCount++;
			}
			else if(hasIronEdgeForPowerSlash)
			{
				AddIronEdge(i);
			}
		}
	}

	public IronEdge AddIronEdge(int shapePointIndex)
	{
		// All iron edges come from one named prefab. The shape point index tells the edge which
		// outline edge it covers.
		GameObject prefab = _assetManager.GetGameObject("Iron Edge");
		GameObject obj = Instantiate(prefab);

		IronEdge iron = obj.GetComponent<IronEdge>();
		iron.Init(this, _boundaryShape, _boundaryShape.ironEdgeContainer, shapePointIndex);
		
		if(isDebugMode)
		{
			iron.isDebugMode = true;
		}
		
		_ironEdges.Add(iron);

		obj.name = "Iron Edge " + _ironEdges.Count;
		
		willUpdateIronEdgeCount = true;
		
		return iron;
	}
	
	private void RemoveAllIronEdges()
	{
		if(_ironEdges.Count == 0) { return; }
		
		foreach(IronEdge iron in _ironEdges)
		{
			Destroy(iron.gameObject);
		}
		
		_ironEdges.Clear();
	}
	
	public void DetachObject(IronEdge iron)
	{
		_ironEdges.Remove(iron);
		
		willUpdateIronEdgeCount = true;
	}
	
	private bool CheckIronEdgesCollide(Vector2 point1, Vector2 point2)
	{
		IronEdge iron;
		IntersectionPoint ip;
		
		bool collides = false;
		
		if(CheckIronEdgesCollidesSegment(point1, point2, out iron, out ip))
		{
			// Same rule as obstacles: burning edges damage the player, and cold edges stop any
			// slash except a power slash.
			if(iron.isBurning)
			{
				PlayerGetDamage(new Vector3(ip.x, ip.y, iron.transform.localPosition.z - iron.size.z));
				
				_levelStats.CollidedWithObject("FireEdge", 1);
				
				collides = true;
			}
			else if(_slashType != SlashType.PowerSlash)
			{
				SliceCollidedWithIron(ip, Mathf.Atan2(ip.y - point1.y, ip.x - point1.x) * 180f / Mathf.PI - 90f);
				
				_levelStats.CollidedWithObject("IronEdge", 1);
				
				collides = true;
			}
		}
		
		return collides;
	}

	private bool CheckIronEdgesCollidesSegment(Vector2 point1, Vector2 point2, out IronEdge ironEdge, out IntersectionPoint intersection)
	{
		// Unlike obstacles, every iron edge can block, with no per-edge flag.
		foreach(IronEdge compIronEdge in _ironEdges)
		{
			if(compIronEdge.shape.GetSegmentIntersectionPoint(point1, point2, out intersection))
			{
				ironEdge = compIronEdge;
				return true;
			}
		}
		
		ironEdge = null;
		intersection = IntersectionPoint.zero;
		return false;
	}
	
	//--- Base Obstacle ---
	
	public void DetachObject(BaseObstacle obstacle)
	{
		// Dispatches by exact runtime type. Anything that is not exactly IronEdge goes to the
		// Obstacle overload.
		if(obstacle.GetType() == typeof(IronEdge))
		{
			DetachObject((IronEdge)obstacle);
		}
		else
		{
			DetachObject((Obstacle)obstacle);
		}
	}
	
	/// <summary>
	/// Only stars and obstacles have speed factors; iron edges are not included.
	/// </summary>
	private void ChangeAllObjectsSpeedFactor(float speed, float time)
	{
		foreach(Star star in _stars)
		{
			star.SetSpeedFactor(speed, time);
		}
		
		foreach(Obstacle obstacle in _obstacles)
		{
			obstacle.SetSpeedFactor(speed, time);
		}
	}
	
	public void SetBossBooster(int boosterLevel)
	{
		// An out-of-range level is logged but still stored. The slash type then keeps its previous
		// value.
		if(boosterLevel < 0 || boosterLevel > 2)
		{
			Debug.Log("Boss booster level must be between 0 to 2");
		}
		
		if(boosterLevel == 0)
		{
			_slashType = SlashType.Normal;
		}
		else if(boosterLevel == 1)
		{
			_slashType = SlashType.BossMid;
		}
		else if(boosterLevel == 2)
		{
			_slashType = SlashType.BossHi;
		}
		
		_bossBoosterLevel = boosterLevel;
		// The damage multiplier comes from the DataManager boss booster entry at that level's
		// index.
		_bossBoosterPower = dataManager.bossBoosters[boosterLevel].power;
	}
	
	private void SetBonuses(List<LevelBonusData> data)
	{
		bonusCtrl.SetBonuses(_level, data);
	}
	
	//--- Power up functionalities ---
	
	public void ExplodeStarByPowerUp(Star star, bool isBonus)
	{
		star.Explode();
		
		// Bonus star destructions count toward achievements outside tutorials only.
		if(!_isTutorialEnabled && isBonus)
		{
			AchievementManager.StartDestroyedByBonus(star.type, _levelStats);
		}
	}
	
	public void OnBuddhaPowerUpStart()
	{
		// Multiplies the current speed, so it stacks on top of any slow motion already active.
		gameSpeed *= PowerUpController.buddhaTimeFactor;
	}
	
	public void OnBuddhaPowerUpDidFinish()
	{
		// A finished effect eases back to normal speed over 0.2 seconds; an interrupted one snaps
		// back.
		SetGameSpeed(1f, 0.2f);
	}
	
	public void OnBuddhaPowerUpInterrupted()
	{
		gameSpeed = 1f;
	}
	
	public void FreezeStarByPowerUp(Star star)
	{
		star.Freeze();
	}
	
	public void ChageStarToBambooByPowerUp(Star star)
	{
		star.ChangeTo(StarType.Bamboo);
	}
	
	public void OnPowerSlashPowerUpStart()
	{
		boosterCtrl.OnPowerSlashPowerUpStart();
		SetSlashType(SlashType.PowerSlash);
	}
	
	public void OnPowerSlashPowerUpDidFinished()
	{
		FinishPowerSlashPowerUp();
	}
	
	public void OnPowerSlashPowerUpInterrupted()
	{
		FinishPowerSlashPowerUp();
	}
	
	private void FinishPowerSlashPowerUp()
	{
		boosterCtrl.OnPowerSlashPowerUpDidFinished();
		
		// The power slash stays active while a power combo is running. OnPowerComboEnd mirrors
		// this and keeps it while the booster is active.
		if(!combo.isPowerComboMode)
		{
			SetSlashType(defaultSlashType);
		}
	}
	
	public void RemoveObstacleByThunderbolt(BaseObstacle obstacle)
	{
		obstacle.RemoveByThunderbolt();
	}
	
	public void OnDragonBreathPowerUpUsed()
	{
		float dieOutDelay;
		Direction direction;
		
		// Break Clouds
		if(cloudCtrl != null && cloudCtrl.clouds != null)
		{
			direction = cloudCtrl.clouds.GetDissipateDirection();
			dieOutDelay = 0;
		}
		else
		{
			direction = (Random.Range(0, 2) == 1 ? Direction.Reverse : Direction.Normal);
			dieOutDelay = 3;
		}
		
		GameObject prefab = assetManager.GetGameObject("Dragon Breath Wind");
		DragonBreathWind dragonBreathWind = Instantiate(prefab).GetComponent<DragonBreathWind>();
		dragonBreathWind.Init(direction, dieOutDelay);
		
		EventManager.DragonBreathPowerUpUsed(direction);
	}
	
	public void OnExtraSlashPowerUpUsed(bool isPreBooster)
	{
		// A pre-booster raises the slash target itself and refills the counter before play. An
		// in-game use adds slashes and resumes the game that Stop froze.
		if(isPreBooster)
		{
			targetSlashCount += BoosterController.extraSlashCount;
			_remainingSlashCount = targetSlashCount;
			
			slashCounter.ChangeSlashWithBooster(_remainingSlashCount);
		}
		else
		{
			SetRemainingSlashCount(_remainingSlashCount + BoosterController.extraSlashCount, false);
			
			ResumeStoppedGame(0.5f);
			
			gsManager.ExtraSlashUsed();
		}
	}
	
	public void OnExtraBambooPowerUpUsed()
	{
		// Raising the target makes completion earlier. A target of 0.4 plus an extra 0.1 completes
		// once the shape is at 0.5 or less.
		targetPercent += BoosterController.extraBambooPercent;
		bambooBar.ChangeTargetPercentageWithBooster(targetPercent);
	}
	
	// ---
	
	private void UseSaveMe()
	{
		// Reached through a popup close callback by name. The count is lowered but never below 0,
		// then the game resumes and a shield is added.
		InGameItem saveMeItem = dataManager.GetInGameItem(InGameItemKeys.GetSaveMeKey());
		int saveMeCount = saveMeItem.count;
		
		dataManager.ChangeInGameItemCount(saveMeItem, Mathf.Max(saveMeCount-1, 0), true);
		
		ResumeStoppedGame(0.5f);
		
		_powerUpCtrl.AddShieldPowerUp(false, true);
		
		gsManager.SaveMeUsed();
	}
	
	//--- Slice ---
	
	private void CheckSlices(Vector2 lastPoint, Vector2 curPoint)
	{
		// Two or more merged crossings make a cut attempt. The slice timer is then reset whatever
		// the outcome.
		UpdateIntersections(lastPoint, curPoint);
		
		if(intersections.Count > 1)
		{
			// In a tutorial, only the first two crossings are checked against the expected slice.
			if(
				!_isTutorialEnabled || 
				(_isTutorialEnabled && _tutorialManager.IsCorrectSlice(intersections[0], intersections[1]))
				)
			{
				SliceShape(intersections);
			}
			
			ClearCurrentSliceVariables();
		}
		
		// Leaving the shape drops the open crossing and the timer, so a slash must re-enter to
		// start again.
		if(!isTouchInsideShape)
		{
			lastIntersection = IntersectionPoint.zero;
			
			firstIntOccured = false;
			firstIntersectionTime = 0f;
			
			slashSoundHelper.OnShapeIntersectionEnd();
		}
	}
	
	private void UpdateIntersections(Vector2 lastPoint, Vector2 curPoint)
	{
		// Crossings of the current move are collected first. They are appended after any crossings
		// found from the open crossing.
		intersections.Clear();
		_boundaryShape.GetSegmentIntersectionPoints(lastPoint, curPoint, ref intersections1);
		
		IntersectionPoint intersection2;

		int intersections1Count = intersections1.Count;

		// With an open crossing, the list starts with it, followed by crossings of the segment
		// from it to the current touch.
		if(lastIntersection.x != 0 || lastIntersection.y != 0)
		{
			intersections.Add(lastIntersection);
			
			_boundaryShape.GetSegmentIntersectionPoints(new Vector2(lastIntersection.x, lastIntersection.y), shapeTouchPosition, ref intersections2);
			
			int intersections2Count = intersections2.Count;
			
			if(intersections2Count > 0)
			{
				IntersectionPoint lastIntersection1 = intersections1Count > 0 ? intersections1[intersections1Count - 1] : IntersectionPoint.zero;
				
				for(int n2 = 0; n2 < intersections2Count; n2++)
				{
					intersection2 = intersections2[n2];
					// Points on the same outline edge as the open crossing, or as this move's last
					// crossing, are dropped so one edge does not supply both ends of a chord.
					if(intersection2.index != lastIntersection.index && lastIntersection1.index != intersection2.index 
						&& intersection2.x != 0 && intersection2.y != 0)
					{
						intersections.Add(intersection2);
					}
				}
				
				intersections2.Clear();
			}
		}

		if(intersections1Count > 0)
		{
			for(int n2 = 0; n2 < intersections1Count; n2++)
			{
				intersections.Add(intersections1[n2]);
			}
			
			intersections1.Clear();
		}

		int intersectionsCount = intersections.Count;

		if(intersectionsCount > 0)
		{
			// The timer starts at the slash's first outline crossing, not at touch down.
			if(!firstIntOccured)
			{
				firstIntOccured = true;
				firstIntersectionTime = Time.time;
				
				slashSoundHelper.OnShapeIntersectionStart();
			}

			// Checking iron edges can interrupt the slash, and the interrupt clears the open
			// crossing. The last crossing is kept only when no edge was hit.
			if(!CheckIronEdgesCollide(lastShapeTouchPosition, shapeTouchPosition))
			{
				lastIntersection = intersections[intersectionsCount - 1];
			}
		}
	}
	
	private void SliceShape(List<IntersectionPoint> intersectionPoints)
	{
		// Tutorials ignore the time limit. Otherwise a slash that took too long is cancelled
		// instead of cut.
		sliceTime = Time.time - firstIntersectionTime;
		if(_isTutorialEnabled || sliceTime < sliceTimeOutDuration)
		{
			// Create slices
			
			int slicesCount = 0;
			IntersectionPoint point1;
			IntersectionPoint point2;
			float tmpArea = _boundaryShape.currentArea;
			
			// Speed is the latest move's length over the time since the first crossing; a time of
			// 0 counts as speed 1. Example: a 30-unit move after 0.5 seconds gives 60, so power is
			// 0.2 + 0.6 * 0.8 = 0.68.
			float slideSpeed = sliceTime == 0f ? 1 : Vector2.Distance(shapeTouchPosition, lastShapeTouchPosition) / sliceTime;
			slicePower = minSlicePower + Mathf.Clamp(slideSpeed / slicePowerUnitSpeed, 0, 1) * (1f - minSlicePower);
			
			// Consecutive crossings are paired into chords. Pairs at the same point or on the same
			// outline edge are skipped.
			for(int n = 0; n < intersectionPoints.Count - 1; n++)
			{
				point1 = intersectionPoints[n];
				point2 = intersectionPoints[n + 1];
				
				if(!IntersectionPoint.EqualToPoint(point1, point2) && point1.index != point2.index)
				{
					// A chord is cut only if its midpoint lies inside the shape. A chord running
					// outside the outline, which can happen on concave shapes, is skipped.
					if(_boundaryShape.PointIsInside(new Vector2((point1.x + point2.x) / 2f, (point1.y + point2.y) / 2f)))
					{
						// Is there any star on the circle path?
						
						Vector2 touch1 = new Vector2(point1.x, point1.y);
						Vector2 touch2 = new Vector2(point2.x, point2.y);
						
						Star star = CheckStarsCollidesSegment(touch1, touch2);
						if(star != null && !_isTutorialEnabled)
						{
							PlayerCollidedWithStar(star, GetStarWithSegmentIntersectionPoint(star, touch1, touch2));
						}
						else
						{
							// Iron edges are checked before obstacles. Only a chord free of stars,
							// edges and obstacles is cut.
							bool collidesWithIron = CheckIronEdgesCollide(touch1, touch2);
							
							// Are there any obstacles on the circle path?
							
							bool collidesWithObstacle = !collidesWithIron && CheckObstacleCollide(touch1, touch2);
							
							if(!collidesWithIron && !collidesWithObstacle)
							{
								bool sliced = CreateSlices(point1, point2);
								
								if(sliced)
								{
									slicesCount++;
								}
							}
						}
					}
				}
			}
			
			if(slicesCount > 0)
			{
				// The area lost across all cuts of this slash, as a fraction of the original area.
				// In Boss mode, 10% lost with booster power 1.5 deals 0.15 damage.
				float areaDiff = tmpArea - _boundaryShape.currentArea;
				float slicePercentage = areaDiff / _boundaryShape.originalArea;
				
				if(_gameMode == GameMode.Standard)
				{
					bambooBar.SetPercentage(shapePercent, slicePower);
				}
				else if(_gameMode == GameMode.Boss)
				{
					float damage = slicePercentage * _bossBoosterPower;
					boss.Hit(damage, slicePower);
				}
				
				OnShapeSliced(slicesCount, slicePercentage);
				
				_levelStats.ShapeSliced(slicesCount, slicePercentage, shapePercent);
			}
		}
		else
		{
			SliceCanceled();
		}
	}
	
	private bool CreateSlices(IntersectionPoint point1, IntersectionPoint point2)
	{
		bool sliced = false;
		bool shape1Star = false;
		bool shape2Star = false;
		
		// Create slice
		
		Vector2 cutPoint1 = new Vector2(point1.x, point1.y);
		Vector2 cutPoint2 = new Vector2(point2.x, point2.y);
		
		ShapePoint[] activeshape;
		ShapePoint[] removedShape;
		
		bool isCircle;
		
		// The shape splits into the two outline polygons on either side of the chord, or refuses
		// the cut.
		bool slicingIsAccepted = _boundaryShape.GetSlices(point1, point2, out activeshape, out removedShape, out isCircle);
		
		if(!slicingIsAccepted)
		{
			return false;
		}
		
		tmpStarsToSlice.Clear();
		_freezedStars.Clear();

		Vector3 starPosition;
		
		foreach(Star star in _stars)
		{
			starPosition = star.position;
			
			// Sliceable stars crossing the chord are cut. Other unfrozen stars mark which side
			// they lie on. Frozen freezable stars are gathered to be knocked away if their side
			// falls off.
			if(star.sliceable && Math.CircleCollidesSegment((Vector2)starPosition, star.radiusForSlice, cutPoint1, cutPoint2))
			{
				tmpStarsToSlice.Add((BambooStar)star);
			}
			else if(star.coreStatus != StarStatus.Freezed)
			{
				if(Math.PointInPolygon((Vector2)starPosition, activeshape))
				{
					shape1Star = true;
				}
				else
				{
					shape2Star = true;
				}
			}
			else
			{
				if(star.freezable)
				{					
					_freezedStars.Add(star);
				}
			}
		}
		
		// No star in any of slice which means one of the points is on outside border
		
		if(!shape1Star && !shape2Star)
		{
			// Area of shape1 and shape2
			if(Math.ShapeArea(activeshape) > Math.ShapeArea(removedShape))
			{
				shape1Star = true;
			}
			else
			{
				shape2Star = true;
			}
		}
		
		// Star at each slice, red warning line and sound
		
		if(shape1Star && shape2Star)
		{
			// Stars on both sides forbid the cut. A warning line and sound play, and no cut is
			// counted.
			slashLineCtrl.ShowWarningLine(cutPoint1, cutPoint2);
			_soundManager.PlaySlashWrong();
			
			slashSoundHelper.OnSlashInteruppted();
			return false;
		}
		
		if(_boundaryShape.MeshDoesAllowCut(cutPoint1, cutPoint2, shape1Star, isCircle))
		{
			if(!shape1Star)
			{
				// After the swap, activeshape is always the piece that stays and removedShape the
				// piece that falls away.
				Utils.Swap(ref activeshape, ref removedShape);
			}
			
			Rect removedShapeBounds = Math.GetBound(removedShape);
			
			// A removed piece with zero width or height is ignored and no cut is counted.
			if(removedShapeBounds.width > 0 && removedShapeBounds.height > 0)
			{
				float tmpArea = _boundaryShape.currentArea;
				
				// Shape slice force
				Vector3 shapeForce;
				Vector3 shapeTorque;
				Vector3 removedShapeOffset;
				RemovedShapeForce (	point1, 
				                   	point2, 
				                  	slicePower, 
				                  	removedShape, 
				                  	out shapeForce, 
				                  	out shapeTorque, 
				                  	out removedShapeOffset
				                  );
				
				tmpSlicePlanes[0] = Math.MakeSlicePlane(cutPoint1, cutPoint2, Mathf.Abs(cameraPerspective.transform.position.z));
				
				// Even when no fragment object comes back, the area change, bonus throw and
				// effects below still run.
				RemovedShape fragment = _boundaryShape.CreateSlice(cutPoint1, cutPoint2, ref activeshape, ref removedShape, shape1Star, shapeForce, shapeTorque, removedShapeOffset, tmpSlicePlanes, shape1Star, isCircle);
				
				if(fragment != null)
				{
					if(disableColliderWhenSlice)
					{
						fragment.EnableCollider(false, disableColliderForDuration);
					}

					SliceObjectsOnShape(cutPoint1, cutPoint2, removedShape, fragment, shapeForce, shapeTorque, removedShapeOffset, tmpSlicePlanes);
				}
				
				float sliceArea = _boundaryShape.currentArea;
				float areaDiff = tmpArea - sliceArea;
				
				// Updated after every cut, so later chords of the same slash see the reduced
				// shape.
				shapePercent = _boundaryShape.areaPercentage;
				
				// The bonus ratio is removed area over remaining area: removing 2 from a shape of
				// 10 gives 2 / 8 = 0.25.
				bonusCtrl.ThrowBonus(areaDiff / sliceArea, point1, point2, shapeForce);

				slashLineCtrl.ShowSlashRay(slashType, cutPoint1, cutPoint2);
				ShowSlashParticles(cutPoint1, cutPoint2, shapeForce, removedShapeOffset);
				
				slashSoundHelper.OnShapeSliced(Vector2.Distance(cutPoint1, cutPoint2));
				
				sliced = true;
			}
		}
		
		return sliced;
	}
	
	private void SliceObjectsOnShape(	Vector2 slicePoint1, 
	                                    Vector2 slicePoint2, 
	                                    ShapePoint[] removedShapePoints, 
	                                    RemovedShape removedShape, 
	                                    Vector3 baseForce, 
	                                    Vector3 baseTorque, 
	                                    Vector3 removedShapeOffset,
	                                    Plane[] slicePlanes
	)
	{
		// Reused for frozen star kicks, one component at a time.
		Vector3 force = Vector3.zero;
		
		float baseForceMagnitude = baseForce.magnitude;
		
		// Offset cut points
		
		Vector2 planeOffset = (slicePoint2 - slicePoint1).normalized * 0.1f;
		
		// The cut line is extended 0.1 past each end so objects touching the endpoints are also
		// cut.
		Vector2 offsetedSlicePoint1 =  slicePoint1 - planeOffset;
		Vector2 offsetedSlicePoint2 =  slicePoint2 + planeOffset;
		 
		// Iron Edges
		
		if(_ironEdges.Count > 0)
		{
			// Index loops are used because Detach and Kick are expected to take the current entry
			// off the list. The index steps back so the entry shifted into slot j is not skipped.
			for(int j = 0; j < _ironEdges.Count; j++)
			{
				IronEdge iron = _ironEdges[j];
				
				bool destoryIron = false;
				
				RemovedObstacle removedIron;
				
				bool sliced = iron.Slice(offsetedSlicePoint1, offsetedSlicePoint2, removedShapePoints, true, out removedIron);
				
				if(sliced)
				{
					// An edge left with less than 10% of its area after the cut is knocked away as
					// well.
					if(iron.shapeAreaPercentage < 0.1f)
					{
						destoryIron = true;
					}
					
					removedIron.transform.Translate(removedShapeOffset);
					removedIron.Kick(baseForce * Random.Range(1f, 1.5f), baseTorque * Random.Range(0.75f, 1.25f));
					
					_levelStats.ObjectSliced("IronEdge", 1);
				}
				else if(Math.PointInPolygon((Vector2)(iron.position + iron.center), removedShapePoints))
				{
					iron.transform.Translate(removedShapeOffset);
					
					if(baseForceMagnitude > 5f)
					{
						destoryIron = true;
					}
					else
					{
						iron.transform.parent = removedShape.transform;
						iron.Detach();
						j--;
					}
				}
				
				if(destoryIron)
				{
					iron.Kick(baseForce * Random.Range(1f, 1.25f), baseTorque * Random.Range(0.15f, 0.2f));
					j--;
				}
			}
		}
				
		// Obstacles
		
		if(_obstacles.Count > 0)
		{
			for(int j = 0; j < _obstacles.Count; j++)
			{
				Obstacle obstacle = _obstacles[j];
				
				bool destoryObstacle = false;
				
				RemovedObstacle removedObstacle;

				bool sliced = obstacle.Slice(offsetedSlicePoint1, offsetedSlicePoint2, removedShapePoints, true, out removedObstacle);
				
				if(sliced)
				{
					bool isMoving = obstacle.isMoving;
					
					// A moving obstacle is knocked away if it ends outside the shape, or if its
					// collide circle touches any outline segment of the cut shape.
					if(isMoving)
					{
						Vector3 obstaclePosition = obstacle.position;
						
						if(_boundaryShape.PointIsInside(obstaclePosition))
						{
							destoryObstacle = Math.CircleCollidesSegments(_boundaryShape.shapePoints, (Vector2)obstaclePosition, obstacle.collideRadius);
						}
						else
						{
							destoryObstacle = true;
						}
					}
					else if(obstacle.shapeAreaPercentage < 0.1f) 
					{
						destoryObstacle = true;
					}

					if(destoryObstacle)
					{
						obstacle.transform.Translate(removedShapeOffset);
					}
					
					if(removedObstacle != null)
					{
						removedObstacle.transform.Translate(removedShapeOffset);
						
						// For moving obstacles, there is no size rule for crossing type, so  it should always force to go
						// away from shape center, not even joining to removedShape
						if(isMoving || baseForceMagnitude > 5f)
						{
							removedObstacle.Kick(baseForce * Random.Range(1f, 1.25f), baseTorque * Random.Range(0.15f, 0.2f));
						}
						else
						{
							removedObstacle.transform.parent = removedShape.transform;
						}
					}
					
					_levelStats.ObjectSliced(obstacle.type + "Obstacle", 1);
				}
				else if(Math.PointInPolygon((Vector2)(obstacle.position + obstacle.center), removedShapePoints))
				{
					obstacle.transform.Translate(removedShapeOffset);
					
					if(baseForceMagnitude > 5f)
					{
						destoryObstacle = true;
					}
					else
					{
						obstacle.transform.parent = removedShape.transform;
						obstacle.Detach();
						j--;
					}
				}
				
				if(destoryObstacle)
				{
					obstacle.Kick(baseForce * Random.Range(1f, 1.25f), baseTorque * Random.Range(0.2f, 0.3f));
					j--;
				}
			}
		}
		
		// Bamboo Stars
		
		if(tmpStarsToSlice.Count > 0)
		{
			// Bamboo stars on the chord are shifted like the fragment and then split along the
			// slice plane.
			foreach(BambooStar starToSlice in tmpStarsToSlice)
			{
				starToSlice.transform.Translate(removedShapeOffset);
				starToSlice.Slice(slicePlanes, baseForce, baseTorque);
			}
			
			_levelStats.ObjectSliced("BambooStar", tmpStarsToSlice.Count);
		}
		
		// Freezed Stars
		
		if(_freezedStars.Count > 0)
		{
			for(int j = 0; j < _freezedStars.Count; j++)
			{
				Star star = _freezedStars[j];
				
				// Frozen stars inside the removed piece get a harder push: 1.25 to 1.5 times in x
				// and y, and 1.5 to 2 times in z.
				if(Math.PointInPolygon((Vector2)star.position, removedShapePoints))
				{
					star.transform.Translate(removedShapeOffset);
					
					force.x = baseForce.x * Random.Range(1.25f, 1.5f);
					force.y = baseForce.y * Random.Range(1.25f, 1.5f);
					force.z = baseForce.z * Random.Range(1.5f, 2f);
					star.Kick(force, baseTorque * Random.Range(0.15f, 0.3f));
				}
			}
		}
	}

	private void RemovedShapeForce(	IntersectionPoint point1, 
	                               	IntersectionPoint point2, 
	                               	float power, 
	                               	ShapePoint[] shapePoints, 
	                               	out Vector3 force, 
	                               	out Vector3 torque, 
	                               	out Vector3 positionOffset
	                               )
	{
		// Computes how the removed piece flies: a push and spin based on the chord's angle and on
		// which side of the chord the piece lies. For some cases it also moves the piece 0.5
		// toward the camera.
		positionOffset = Vector3.zero;
		
		// Calculate Force Direction
		
		Vector3 forceDirection = new Vector3(point2.x - point1.x, point2.y - point1.y, 0);
		forceDirection.Normalize();
		
		// Calculate Force Amount
		
		float dist = IntersectionPoint.Distance(point1, point2);
		float partialDist = Mathf.Abs(point1.x - point2.x);
		// Angle from vertical, folded by slope. A horizontal chord gives 90 degrees. A chord
		// falling at 45 degrees keeps 45, and one rising at 45 degrees becomes 180 - 45 = 135.
		float angle = Mathf.PI * 0.5f - Mathf.Acos(partialDist / dist);
		
		if(Mathf.Sign(point2.x - point1.x) == Mathf.Sign(point2.y - point1.y))
		{
			angle = Mathf.PI - angle;
		}
		
		float cosAngle = Mathf.Cos(angle);
		float sinAngle = Mathf.Sin(angle);
		
		// Shape center's location relative to slash line
		
		float positionDir = 1f;
		
		// positionDir is 1 when the removed piece's centre is above the chord and -1 when below. A
		// vertical chord leaves it at 1.
		if(point1.x != point2.x)
		{
			float m = (point2.y - point1.y) / (point2.x - point1.x);
			float c = point2.y - (m * point2.x);
			
			Vector2 shapeCenter = Math.GetShapeCenter(shapePoints);
			float lineY = m * shapeCenter.x + c;
			
			positionDir = shapeCenter.y < lineY ? -1 : 1;
		}
		
		Vector3 offsetFactor = Vector3.one;
		
		float angleDeg = angle * Mathf.Rad2Deg;
		
		// Force calculation
			
		force = new Vector3();
			
		// A piece above the chord is pushed up. For a horizontal cut at power 1, x = clamp(0 + 0 *
		// 250) = 0 and y = 100 + 1 * 250 * 1 = 350 with the default ranges.
		if(positionDir > 0)
		{
			force.x = Mathf.Clamp(positionDir * (sliceForceMin.x + cosAngle * (sliceForceMax.x - sliceForceMin.x)), sliceForceRangeXmin, sliceForceRangeXmax) * power;
			
			force.y = sliceForceMin.y + sinAngle * (sliceForceMax.y - sliceForceMin.y) * power;
			
			force.z = Random.Range(sliceForceMin.z, sliceForceMax.z);
			
			offsetFactor.y = 0f;
		}
		else
		{
			// A piece below a steep chord, within 30 degrees of vertical, gets the same formula
			// but reduced depth, and is moved toward the camera.
			if(angleDeg < 30 || angleDeg > 150f)
			{
				force.x = Mathf.Clamp(positionDir * (sliceForceMin.x + cosAngle * (sliceForceMax.x - sliceForceMin.x)), sliceForceRangeXmin, sliceForceRangeXmax) * power;
				force.y = sliceForceMin.y + sinAngle * (sliceForceMax.y - sliceForceMin.y) * power;
				force.z = Random.Range(sliceForceMin.z, sliceForceMax.z) * 0.75f;
				
				offsetFactor.y = 0f;
				
				positionOffset.z = -0.5f;
			}
			else if(angleDeg < 80f || angleDeg > 100f)
			{
				
				float angle90Diff = angleDeg < 90f ? (angleDeg + 90f) * Mathf.Deg2Rad : (angleDeg - 90f) * Mathf.Deg2Rad;
				
				force.x = Mathf.Clamp(sliceForceMin.x + Mathf.Cos(angle90Diff) * (sliceForceMax.x - sliceForceMin.x), sliceForceRangeXmin, sliceForceRangeXmax) * power * 1.5f;
				force.y = sliceForceMin.y + Mathf.Sin(angle90Diff) * sliceForceMax.y * power;
				force.z = Random.Range(sliceForceMin.z, sliceForceMax.z) * 0.75f;
				offsetFactor.y = 0f;
				offsetFactor.z = 0f;
				
				positionOffset.z = -0.5f;
			}
			else
			{
				// A piece below a near-horizontal chord (80 to 100 degrees) drops with half the
				// upward formula. At 90 degrees and power 1 this gives (100 + 350) * 0.5 = 225.
				// Its spin is randomised to either side.
				force.y = (sliceForceMin.y + Mathf.Sin(angle) * sliceForceMax.y * power) * 0.5f;
				force.z = Random.Range(sliceForceMin.z, sliceForceMax.z) * 0.75f;
				
				if(point1.x > point2.x)
				{
					force.x = -force.x;
				}
				
				offsetFactor.x = Random.Range(0, 2f) < 1 ? -0.5f : 0.5f;
				offsetFactor.y = 2;
				offsetFactor.z = 0f;
				
				positionOffset.z = -0.5f;
			}
		}
		
		// Torque calculation
		
		torque = new Vector3();
		// Spin scales with power and the per-branch factors. An upward chord reverses the x spin,
		// and a rightward one reverses the y spin.
		torque.x = -(sliceTorqueMin.x + sliceTorqueMax.x * power) * offsetFactor.x;
		torque.y = (sliceTorqueMin.y + Mathf.Cos(angle) * (sliceTorqueMax.y - sliceTorqueMin.y) * power) * offsetFactor.y;
		torque.z = (sliceTorqueMin.z + Mathf.Sin(angle) * (sliceTorqueMax.z - sliceTorqueMin.z) * power) * offsetFactor.z;
		
		if(point1.y < point2.y)
		{
			torque.x = -torque.x;
		}
		if(forceDirection.x > 0)
		{
			torque.y = -torque.y;
		}
	}
	
	//--- ---
	
	private void OnShapeSliced(int slices, float slicePercentage)
	{
		// One call spends one slash however many chords it cut.
		if(slices == 0)
		{
			return;
		}
		
		_isLevelHasPlayed = true;
		
		EventManager.ShapeSliced(slicePercentage);

		if(targetSlashCount > 0)
		{
			SetRemainingSlashCount(_remainingSlashCount - 1, false);
		}
		
		// Completion is checked before running out of slashes, so a final slash that reaches the
		// target completes the level. Example: target 0.3 and a shape at 0.28 complete.
		if((_gameMode == GameMode.Standard && shapePercent <= targetPercent) ||
			(_gameMode == GameMode.Boss && boss.hitPoint <= 0f))
		{
			// Show Level Complete Anim
			LevelCompleted();
			
			// Stop further bonus generation
			bonusCtrl.StopNewGeneratedBonuses();
		}
		else if(targetSlashCount > 0 && _remainingSlashCount == 0)
		{
			ShowExtraSlashPopup();
			
			// Stop further bonus generation
			bonusCtrl.StopNewGeneratedBonuses();
		}
	}

	private void SliceCanceled()
	{
		// A timeout ends the slash without sound. SliceInterrupted below adds the interrupt sound
		// for hits.
		lastIntersection = IntersectionPoint.zero;
		
		ClearCurrentSliceVariables();
		
		slashTrail.Stop();
	}
	
	private void SliceInterrupted()
	{
		lastIntersection = IntersectionPoint.zero;
		
		ClearCurrentSliceVariables();
		
		slashTrail.Stop();

		slashSoundHelper.OnSlashInteruppted();
	}
		
	private void PlayerCollidedWithStar(Star star, Vector3 collidePosition)
	{
		PlayerGetDamage(collidePosition);
		
		_levelStats.CollidedWithObject(star.type + "Star", 1);
	}
	
	private void SliceCollidedWithIron(IntersectionPoint position, float angle)
	{
		SliceInterrupted();
		
		// Set animation
		
		GameObject prefab = _assetManager.GetGameObject("Iron Hit Anim");
		GameObject obj = Instantiate(prefab);
		
		Transform animTransform = obj.transform;
		
		animTransform.parent = _boundaryShape.fxContainer;
		
		// The angle is brought into 0 to 360. Angles between 90 and 180 are pulled toward 90, and
		// those between 180 and 270 toward 270: 150 becomes 114, and 200 becomes 242.
		while(angle < 0)
		{
			angle += 360;
		}
		if(angle > 90 && angle < 180)
		{
			angle = 90 + (angle - 90f) * 0.4f;
		}
		else if(angle > 180 && angle < 270)
		{
			angle = 270 - (270 - angle) * 0.4f;
		}
		
		animTransform.localPosition = new Vector3(position.x, position.y, shapeFrontZ);
		animTransform.localRotation = Quaternion.Euler (0, 0f, angle);
		
		// Cam shake
		
		Shake(0.15f, 0.2f, true);
		
		// Play sound
		
		_soundManager.PlayIronCollide();
	}
	
	private void PlayerGetDamage(Vector3 damagePosition)
	{
		SliceInterrupted();

		PlayDamageAnimation(damagePosition);
		
		// A shield absorbs the hit first. Next, after at least one cut outside a tutorial, a shape
		// within saveMeMinPercentage of the target gets the save-me offer (shape 0.45, target 0.4,
		// minimum 0.1 qualifies). Otherwise the level fails and costs energy.
		if(_powerUpCtrl.shieldCount > 0)
		{
			_powerUpCtrl.UseShieldPowerUp();
		}
		else if(!_isTutorialEnabled && _isLevelHasPlayed && (shapePercent - targetPercent) <= dataManager.basicSettings.saveMeMinPercentage)
		{
			ShowSaveMePopup();
		}
		else
		{
			LevelFailed(true, 1.5f);
		}
		
		EventManager.PlayerGetDamage();
	}
	
	private void ShowSlashParticles(Vector2 slicePoint1, Vector2 slicePoint2, Vector3 shapeForce, Vector3 removedShapeOffset)
	{
		// The branches treat the angle as degrees between -180 and 180. Negative angles scale the
		// force by 0.5 to 1, positive ones by 1 to 1.5, and the result is never below 5.
		float angle = Math.Angle2D(1, 0, slicePoint2.x - slicePoint1.x, slicePoint2.y - slicePoint1.y);
		
		float baseForceMagnitude = shapeForce.magnitude;
		float slashParticleForceMagnitude = 0f;
		
		// top-left
		if(angle < 0 && angle > -90)
		{
			float n = 1-(-angle / 90f);
			slashParticleForceMagnitude = baseForceMagnitude * Mathf.Min(n + 0.5f, 1);
		}
		// bottom-left
		else if(angle > -180 && angle < -90)
		{
			float n = 1-((angle + 180) / 90f);
			slashParticleForceMagnitude = baseForceMagnitude * Mathf.Min(n + 0.5f, 1);
		}
		// top-right
		else if(angle < 180 && angle > 90)
		{
			float n = 1-((angle - 90) / 90f);
			slashParticleForceMagnitude = baseForceMagnitude * (1 + n * 0.5f);
		}
		// bottom-right
		else if(angle < 90 && angle > 0)
		{
			float n = angle / 90f;
			slashParticleForceMagnitude = baseForceMagnitude * (1 + (n * 0.5f));
		}
		else
		{
			slashParticleForceMagnitude = baseForceMagnitude;
		}
		
		slashParticleForceMagnitude = Mathf.Max(slashParticleForceMagnitude, 5f);
		
		// The particle direction is turned 25 degrees toward the side the cut travelled.
		if(slicePoint1.x < slicePoint2.x)
		{
			angle += 25f;
		}
		else
		{
			angle -= 25f;
		}
		
		float radAngle = angle * Mathf.Deg2Rad;
		
		Vector2 slashParticleForce = new Vector2(Mathf.Cos(radAngle) * slashParticleForceMagnitude, Mathf.Sin(radAngle) * slashParticleForceMagnitude);

		float slicedLength = Vector2.Distance(slicePoint1, slicePoint2);
		// A 4-unit cut emits 20 to 40 particles, and never fewer than 15. The size cap is the
		// length over 10, kept between 0.2 and 0.45, so 3 units caps at 0.3.
		int emitCount = Mathf.Max((int)(slicedLength * Random.Range(5f, 10f)), 15);
		float maxSize =  Mathf.Max(Mathf.Min(slicedLength / 10f, 0.45f), 0.2f);
		
		for(int i = 0; i < emitCount; ++i)
		{
			// (i + 1) / emitCount runs from 1 / emitCount up to 1, eased before placing each
			// particle along the cut.
			float t = Tweens.CircEaseOut((i + 1f) / (float)emitCount);
			
			Vector3 position = Vector3.Lerp(slicePoint1, slicePoint2, t);
			
			position.z = Random.Range(shapeFrontZ, shapeFrontZ + removedShapeOffset.z);
			
			slashParticles.Emit(position, new Vector3(slashParticleForce.x * Random.Range(0.75f, 1.5f), slashParticleForce.y * Random.Range(0.75f, 1.5f), Random.Range(-0.5f, -1.25f)), 
				Random.Range(0.1f, maxSize), Random.Range(1.5f, 2.25f),
				Color32.Lerp(slashParticleColor1, slashParticleColor2, Random.Range(0f, 1f)));
		}
	}
	
	private void PlayDamageAnimation(Vector3 position)
	{
		cameraFade.FadeFrom(0.6f, 0.1f);
		
		// Moved 0.01 toward the camera, in front of the hit surface.
		position.z -= 0.01f;
		
		GameObject prefab = _assetManager.GetGameObject("Star Hit Anim");
		GameObject obj = Instantiate(prefab);
		
		Transform animTransform = obj.transform;
		
		animTransform.parent = _boundaryShape.fxContainer;
		animTransform.localPosition = position;
		animTransform.localRotation = Quaternion.Euler (0, 0f, Random.Range (0, 360f));
		
		_soundManager.Play("Star Collide");
	}

	private void PlayRefreshLevelAnimation()
	{
		GameObject animGameObj = Instantiate(assetManager.GetGameObject("Level Refresh Anim"));
		
		Vector3 extents = animGameObj.GetComponent<Renderer>().bounds.size * 0.2f;
		
		// The sign flies from off-screen top-right to the centre, then off-screen bottom-left. Its
		// offset uses a fifth of its render size.
		Vector3 topPos = new Vector3((Device.orthoScreenWidth * 0.5f + extents.x), (Device.orthoScreenHeight * 0.5f + extents.y), -5);
		Vector3 centerPos = new Vector3(0f, 0f, 0f-5f);
		Vector3 bottomPos = new Vector3((0f-Device.orthoScreenWidth * 0.5f - extents.x), (0f-Device.orthoScreenHeight * 0.5f - extents.y), -5);
		
		animGameObj.transform.position = topPos;
		
		// Reset runs when the sign reaches the centre, so the rebuild happens while it covers the
		// board. Completion of the whole sequence destroys the sign and calls StartGame.
		Tweener t1 = HOTween.To(animGameObj.transform, 0.35f, new TweenParms()
		               .OnStart(OnLevelRefreshAnimationDidStart)
		               .Prop("position", centerPos)
		               .Ease(EaseType.Linear)
		               .OnComplete(Reset));
		
		Tweener t2 = HOTween.To(animGameObj.transform, 0.35f, new TweenParms()
		               .Prop("position", bottomPos)
		               .Ease(EaseType.Linear));
		
		Sequence seq = new Sequence(new SequenceParms().OnComplete(OnLevelRefreshAnimationDidFinish, animGameObj));
		seq.Append(t1);
		seq.Append(t2);
		seq.Play();
	}
	
	private void OnLevelRefreshAnimationDidStart()
	{
		_soundManager.Play("Level Refresh");
	}
	
	private void OnLevelRefreshAnimationDidFinish(TweenEvent data)
	{
		GameObject animGameObj = (GameObject)data.parms[0];
		
		Destroy(animGameObj);
		
		StartGame();
	}
	
	private void OnLevelCompleteAnimationDidFinish()
	{
		StartCoroutine(ShowLevelCompletePopup(1.5f));
		
		SetGameSpeed(1f, 0.25f);
	}
	
	public void Shake(float magnitude, float time, bool background = false, UpdateType updateType = UpdateType.Update)
	{
		// The background shakes at half strength, and only when asked.
		_boundaryShape.Shake(magnitude, time, updateType);
		
		if(background)
		{
			bg.Shake(magnitude * 0.5f, time, updateType);
		}
	}

	private void UseCollectedEnergy()
	{
		CollectedEnergyUse collectedEnergyUse = Instantiate(assetManager.GetGameObject("Collected Energy Use")).GetComponent<CollectedEnergyUse>();
		
		// The collected-energy animation starts 1.25 above the energy button and ends at the
		// button.
		Vector3 energyButtonPosition = _gameBoard.energyButton.transform.position;
		Vector3 energyUsePosition = energyButtonPosition;
		energyUsePosition.y = energyUsePosition.y + 1.25f;
		
		collectedEnergyUse.Init(energyUsePosition, energyButtonPosition, 1.2f);
	}
	
	public void SetGameSpeed(float newSpeed)
	{
		// An unchanged speed returns early, so the time settings are not rewritten.
		if(newSpeed == _gameSpeed)
		{
			return;
		}
		
		_gameSpeed = newSpeed;
		
		Time.fixedDeltaTime = ORIGINAL_FIXED_DELTA * _gameSpeed;
		Time.timeScale = ORIGINAL_TIME_SCALE * _gameSpeed;
	}
	
	public void SetGameSpeed(float newSpeed, float time)
	{
		// Tweens the gameSpeed property, so timeScale follows on each step. The game tween id lets
		// Pause halt it and Reset kill it.
		HOTween.To(this, time, new TweenParms()
			.IntId(Config.tweenIdGame)
			.Prop("gameSpeed", newSpeed)
		);
	}
	
	private void SetRemainingSlashCount(int slashCount, bool withAnimation = true)
	{
		// An unchanged count returns early without touching the counter. slashCounter must exist,
		// which holds whenever targetSlashCount is positive.
		if(_remainingSlashCount == slashCount)
		{
			return;
		}
		
		_remainingSlashCount = slashCount;
		
		slashCounter.SetSlash(slashCount, withAnimation);
	}
	
	private void SetSlashType(SlashType type)
	{
		// Only a real change updates the trail's look.
		if(_slashType == type)
		{
			return;
		}
		
		_slashType = type;
		slashTrail.SetSlashType(type);
	}
	
	private void OnPowerComboStart()
	{
		SetSlashType(SlashType.PowerSlash);
	}
	
	private void OnPowerComboEnd()
	{
		// A power combo ending keeps the power slash while the power-slash booster is active.
		if(_powerUpCtrl.activeBooster == BoosterType.PowerSlash)
		{
			return;
		}
		
		SetSlashType(defaultSlashType);
	}
	
	private void UpdateStarCount()
	{
		int explodableCount = 0;
		
		// Counts explodable stars and raises the event only when the total changes.
		foreach(Star star in stars)
		{
			if(star.explodable)
			{
				explodableCount++;
			}
		}
		
		if(explodableCount != _explodableStarCount)
		{
			_explodableStarCount = explodableCount;
			EventManager.ExplodableStarCountChanged();
		}
	}
	
	private void UpdateIronEdgeCount()
	{
		UpdateIronObjectCount();
	}
	
	private void UpdateObstacleCount()
	{
		UpdateIronObjectCount();
	}
	
	private void UpdateIronObjectCount()
	{
		// Iron objects are every iron edge plus Iron and FlatIron obstacles; wood is not counted.
		// Both edge and obstacle recounts land here, and the second one in a frame finds no
		// change.
		int count = ironEdges.Count;

		foreach(Obstacle obstacle in obstacles)
		{
			ObstacleType type = obstacle.type;
			if(type == ObstacleType.Iron || type == ObstacleType.FlatIron)
			{
				count++;
			}
		}
		
		if(count != _ironObjectCount)
		{
			_ironObjectCount = count;
			EventManager.IronObjectCountChanged();
		}
	}
	
	//--- Popups ---
	
	private void OnPauseButtonPressed()
	{
		ShowPausePopup();
	}
	
	private void ShowExtraSlashPopup()
	{
		if(isHelperPopupOpen) { return; }
		
		isHelperPopupOpen = true;
		
		float delay = 1.5f;
		
		// The slowdown is scaled by game speed (0.75 seconds at speed 0.5). The popup waits 1.5
		// unscaled seconds, and boss levels hide the bamboo display.
		Stop(delay * _gameSpeed);
		
		StartCoroutine(ShowExtraSlashBuyPopup(targetPercent, !(gameMode == GameMode.Boss), delay));
	}
	
	private void ShowSaveMePopup()
	{
		if(isHelperPopupOpen) { return; }
		
		isHelperPopupOpen = true;
		
		float delay = 1.5f;
		
		Stop(delay * _gameSpeed);
		
		StartCoroutine(ShowSaveMePopup(shapePercent, targetPercent, !(gameMode == GameMode.Boss), delay));
	}
	
	private void ShowExtraEnergyPopup()
	{
		if(isHelperPopupOpen) { return; }
		
		// Same guard as the other helper popups. It opens the out-of-energy popup after 1.5
		// unscaled seconds.
		isHelperPopupOpen = true;
		
		StartCoroutine(ShowExtraEnergyBuyPopup(1.5f));
	}
	
	private IEnumerator ShowExtraSlashBuyPopup(float targetPercent, bool showBamboo, float delay)
	{
		yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(delay));
		
		Popup popup = PopupManager.CreateExtraSlashBuyPopup(this, targetPercent, showBamboo);
		popup.Show(true, true);
	}
	
	private IEnumerator ShowExtraEnergyBuyPopup(float delay)
	{
		yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(delay));
		
		Popup popup = PopupManager.CreateOutOfEnergyPopup(this, "InGame");
		popup.Show(true, true);
	}
	
	private IEnumerator ShowLevelCompletePopup(float delay)
	{
		yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(delay));
		
		Popup popup = PopupManager.CreateLevelCompletePopup(this);
		popup.Show(true, true);
	}
	
	private IEnumerator ShowSaveMePopup(float currentPercent, float targetPercent, bool showBamboo, float delay)
	{
		yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(delay));
		
		Popup popup = PopupManager.CreateSaveMePopup(this, targetPercent, showBamboo);
		popup.Show(true, true);
	}
	
	private void ShowPausePopup(bool withAnimation = true)
	{
		Popup popup = PopupManager.CreatePausePopup(_level, this);
		popup.Show(withAnimation, withAnimation);
	}
	
	private IEnumerator ShowBossBoosterHelperPopup(float delay)
	{
		yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(delay));
		
		Popup popup = PopupManager.CreateBossBoosterHelperPopup(this);
		popup.Show(true, true);
	}
	
	private void OnPopupLayerVisible()
	{
		// Popups pause the game except during the start sequence. The main camera replaces the
		// touch cameras so touches reach the popup.
		if(status != GameStatus.Starting)
		{
			Pause();
		}
		
		easyTouch.touchCameras.Clear();
		EasyTouch.AddCamera(Camera.main, false);
	}
	
	private void OnPopupLayerInvisible()
	{
		// During Starting and GameOver the game is not resumed. After a game over it stays paused
		// until Reset clears _isPaused and the retain count.
		if(status != GameStatus.Starting && status != GameStatus.GameOver)
		{
			Resume();
		}
		
		isHelperPopupOpen = false;
		
		List<ECamera> cameras = easyTouch.touchCameras;
		cameras.Clear();
		
		foreach(ECamera touchCamera in defaultTouchCameras)
		{
			cameras.Add(touchCamera);
		}
	}
	
	public void OnSaveMePurchasedOnHelperPopup(Popup popup)
	{
		// Each popup answer sets a close callback by method name, so renaming those methods breaks
		// the link.
		popup.SetCloseCallBack(gameObject, "UseSaveMe");
	}
	
	public void OnSaveMeDismissedOnHelperPopup(Popup popup)
	{
		// With energy left, closing fails the level normally. Without energy, the game ends at
		// once and the out-of-energy popup is chained after this one.
		if(energyItem.count > 0)
		{
			popup.SetCloseCallBack(gameObject, "LevelFailedBySaveMeHelperPopup");
		}
		else
		{
			GameOver(true);
			popup.SetNextPopup(PopupManager.CreateOutOfEnergyPopup(this, "InGame"));
		}
	}
	
	public void OnExtraSlashPurchasedOnHelperPopup(Popup popup)
	{
		popup.SetCloseCallBack(boosterCtrl.gameObject, "UseExtraSlashBooster");
	}
	
	public void OnExtraSlashDismissedOnHelperPopup(Popup popup)
	{
		popup.SetCloseCallBack(gameObject, "LevelFailedByExtraSlashHelperPopup");
	}
	
	private void LevelFailedBySaveMeHelperPopup()
	{
		LevelFailed(true, 0f);
	}
	
	private void LevelFailedByExtraSlashHelperPopup()
	{
		// Declining extra slashes fails the level without charging energy, and the refresh follows
		// with no delay.
		LevelFailed(false, 0f);
	}
	
	//--- Go back to map ---

	public void GoBackToMap()
	{
		// Returns to the map at the current level without opening a new level.
		GoBackToMap(level, false);
	}
	
	public void GoBackToMap(int levelToShow, bool openNewLevel)
	{
		SceneManager.LoadMap(levelToShow, openNewLevel);
	}
	
	//---
	
	private void OnTutorialStart(TutorialType type)
	{
		_isTutorialEnabled = true;
		
		// Cloud and SmokeBomb tutorials pause the game, and their completion resumes it through
		// the retain count.
		if(type == TutorialType.Cloud || type == TutorialType.SmokeBomb)
		{
			Pause();
		}
	}
	
	private void OnTutorialComplete(TutorialType type)
	{
		_isTutorialEnabled = false;
		
		if(type == TutorialType.Cloud || type == TutorialType.SmokeBomb)
		{
			Resume();
		}
	}
	
	private void OnTutorialActionStart(TutorialAction action)
	{
		// Non-slash tutorial actions block slicing while they run.
		if(action.type != TutorialAction.TutorialActionType.Slash)
		{
			SetTouchesEnabled(false);
		}
	}
	
	private void OnTutorialActionEnd(TutorialAction action)
	{
		if(action.type != TutorialAction.TutorialActionType.Slash)
		{
			SetTouchesEnabled(true);
		}
	}
	
	public void OnNinjaModeTutorialStart(TutorialPointAction action)
	{
		action.SetProperties((Vector2)GetSlashCounterCenter(), 1.5f);
	}
	
	public void OnSlashTutorialPointRibbon(TutorialPointAction action)
	{
		action.SetProperties((Vector2)bambooBar.ribbonPosition, 1.5f);
	}
	
	//---
	
	private void ClearCurrentSliceVariables()
	{
		// Leaves lastIntersection alone. Callers that must drop the open crossing clear it
		// themselves.
		firstIntOccured = false;
		firstIntersectionTime = 0f;
		
		sliceTime = 0f;
		slicePower = 0f;
	}
	
	private void PlayGameMusic()
	{
		_musicManager.Play(_levelData.settings.gameMode == GameMode.Standard ? "Gameplay" : "Gameplay Boss");
	}
	
	private Vector3 GetSlashCounterCenter()
	{
		Vector3 offset = Vector3.zero;
		
		if(gameMode == GameMode.Standard)
		{
			offset.y = 0.026f;
			offset.y = -0.321f;
		}
		else
		{
			// Boss
			offset.x = 0.55f;
		}
		
		// The result is the slash counter's position plus a mode-specific offset.
		return slashCounter.transform.position + offset;
	}

	public void OnPowerUpShowStart()
	{
	}
	
	public void OnPowerUpShowEnd()
	{
		// Starts play only when pre-boosters delayed the start. Other power-up shows leave status
		// untouched.
		if(isGameWaitPreBoostersForStart)
		{
			isGameWaitPreBoostersForStart = false;
			
			StartCoroutine(SetGameAsPlayable(0f));
		}
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
		// When application deactivated before AppReturn
		
		if(pauseStatus && !_isPaused && popupCtrl.visiblePopupCount == 0)
		{
			ShowPausePopup(false);
		}
	}
	
    void OnAndroidBackButtonPressed()
    {
		// The back button opens the pause popup only when the board's pause button is active.
		if(!_isPaused && _gameBoard.isPauseButtonActive)
		{
			ShowPausePopup();
		}
	}
	
	void OnEnable()
	{
		// Every subscription here is undone in UnregisterEvents. Removing a handler that is not
		// subscribed leaves the event unchanged, so running it on both disable and destroy is
		// harmless.
		EventManager.OnPopupLayerVisible += OnPopupLayerVisible;
		EventManager.OnPopupLayerInvisible += OnPopupLayerInvisible;
		EventManager.OnPowerComboStart += OnPowerComboStart;
		EventManager.OnPowerComboEnd += OnPowerComboEnd;
		
		EventManager.OnTutorialStart += OnTutorialStart;
		EventManager.OnTutorialComplete += OnTutorialComplete;
		
		EventManager.OnTutorialActionStart += OnTutorialActionStart;
		EventManager.OnTutorialActionEnd += OnTutorialActionEnd;
		
		EventManager.OnAndroidBackButtonPressed += OnAndroidBackButtonPressed;
		
		EasyTouch.On_TouchStart += OnTouchStart;
		EasyTouch.On_TouchDown += OnTouchDown;
		EasyTouch.On_TouchUp += OnTouchUp;
	}
	
	private void OnDisable()
	{
		UnregisterEvents();
	}
	
	void OnDestroy()
	{
		// Restores timeScale and the physics step to normal before the scene goes, then sends the
		// level statistics.
		gameSpeed = 1f;
		
		_levelStats.SendStatistics();
		
		UnregisterEvents();
	}
	
	private void UnregisterEvents()
	{
		EventManager.OnPopupLayerVisible -= OnPopupLayerVisible;
		EventManager.OnPopupLayerInvisible -= OnPopupLayerInvisible;
		EventManager.OnPowerComboStart -= OnPowerComboStart;
		EventManager.OnPowerComboEnd -= OnPowerComboEnd;
		
		EventManager.OnTutorialStart -= OnTutorialStart;
		EventManager.OnTutorialComplete -= OnTutorialComplete;
		
		EventManager.OnTutorialActionStart -= OnTutorialActionStart;
		EventManager.OnTutorialActionEnd -= OnTutorialActionEnd;
		
		EventManager.OnAndroidBackButtonPressed -= OnAndroidBackButtonPressed;
		
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_TouchDown -= OnTouchDown;
		EasyTouch.On_TouchUp -= OnTouchUp;
	}
}
