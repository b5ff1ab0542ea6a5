/*
 * Runs a level's tutorial as an ordered list of actions, each of which waits for a game event, a
 * touch or a timer before the next one starts. Init picks the tutorial from the level and mode.
 * StartTutorial loads its actions and may add a generated one, and StartAction subscribes to the
 * event the action needs and shows a hand, a circular mask or an asset. Handlers call
 * OnActionCompleted, which unsubscribes, removes the visuals and advances. A game reset or
 * disabling the component runs Clear, which destroys spawned objects and kills this component's
 * tweens.
 */
using UnityEngine;
using Holoville.HOTween;
using iSlash;

public class TutorialManager : MonoBehaviour {

	private GameController gameController;
	private DataManager dataManager;

	private TutorialHand hand;
	private TutorialMask mask;

	private TutorialType _currentTutorialType;
	private int _actionIndex;
	private TutorialAction[] _actions;
	private TutorialAction _currentAction;

	private TutorialAsset _tutorialAsset;
	private TutorialAsset _actionAsset;
	private TutorialAsset _packshot;

	[Header("Assets")]
	public TutorialAssetItem[] assetItems;

	[Header("Prefabs")]
	public GameObject handPrefab;
	public GameObject maskPrefab;

	/// <summary>
	/// Set when a slice completes a Slash action and cleared on touch up, so that later touch-downs
	/// cannot complete a following Point action until the finger lifts.
	/// </summary>
	private bool _actionWaitingTouchIsUp;
	private Bonus _watchingBonus;

	/// <summary>
	/// Game speed saved before a bonus freeze and restored when the watched bonus is used.
	/// </summary>
	private float lastGameSpeed;


	// ================================================================== GENERAL ==================================================================

	public bool hasActiveTutorial {
		get { return _currentTutorialType != TutorialType.None; }
	}

	public TutorialType currentTutorialType {
		get { return _currentTutorialType; }
	}

	public TutorialAction currentAction {
		get { return _currentAction; }
	}

	public void Init (GameController controller, int level, LevelMode levelMode) {
		gameController = controller;
		dataManager = DataManager.Instance;

		// If a tutorial applies, the flag lets Clear keep its type and actions for a replay.
		// Otherwise Disable switches the object off, which also runs OnDisable.
		_currentTutorialType = GetTutorialType(level, levelMode);

		if (_currentTutorialType != TutorialType.None) {
			isTutorialStartAtBeginingOfLevel = true;
		}
		else {
			Disable();
		}
	}

	public void StartCurrentTutorial () {
		StartTutorial(_currentTutorialType);
	}

	public void StartTutorial (TutorialType type) {
		if (type == TutorialType.None) {
			return;
		}

		// Actions are reloaded only for a new type or after completion or Clear set them to null.
		// Restarting the same type reuses the list, including any added action.
		if (type != _currentTutorialType || _actions == null) {
			GetActionAndAssets(type, out _actions, out _tutorialAsset);

			if (_actions == null) {
				return;
			}

			_currentTutorialType = type;
		}

		Enable();

		if (_tutorialAsset) {
			_tutorialAsset.Show();
		}

		EventManager.TutorialStart(type);

		_actionIndex = 0;
		_actionWaitingTouchIsUp = false;

		// Index 0 requires the loaded action list to hold at least one action.
		StartAction(_actions[0]);

		LogEvent("Start");
	}

	private void OnTutorialCompleted () {
		if (hand) {
			hand.Destroy();
		}

		EventManager.TutorialComplete(_currentTutorialType);

		_packshot = CreatePackShot(_currentTutorialType);

		dataManager.TutorialCompleted(_currentTutorialType, true);
		LogEvent("Complete");

		// These fields are reset only after the data layer and LogEvent have used the finished
		// type.
		_currentTutorialType = TutorialType.None;
		_actions = null;
		_currentAction = null;

		if (_tutorialAsset != null) {
			_tutorialAsset.Hide(1f);
		}
	}

	private TutorialType GetTutorialType (int level, LevelMode levelMode) {
		TutorialData tutorialData = GetTutorialData(level, levelMode);

		if (tutorialData != null) {
			TutorialType type = tutorialData.type;

			if (type != TutorialType.None) {
				// show is true only when the data targets the current mode alone: Casual with
				// forCasualMode only, or Ninja with forNinjaMode only.
				bool show = (levelMode == LevelMode.Casual && tutorialData.forCasualMode && !tutorialData.forNinjaMode) || (levelMode == LevelMode.Ninja && !tutorialData.forCasualMode && tutorialData.forNinjaMode);

				// The completion check, which turns the type into None, applies unless alwaysShow
				// is set. With alwaysShow it still applies outside Casual when show is false.
				// Example: alwaysShow with both mode flags set on a Ninja level gives show false,
				// so a completed tutorial returns None; the same data on a Casual level keeps its
				// type.
				if (!tutorialData.alwaysShow || (!show && levelMode != LevelMode.Casual)) {
					if (dataManager.IsTutorialCompleted(type)) {
						type = TutorialType.None;
					}
				}
			}

			return type;
		}
		else {
			return TutorialType.None;
		}
	}

	private TutorialData GetTutorialData (TutorialType type) {
		TutorialData[] data = dataManager.tutorialsData;

		if (data == null) {
			return null;
		}

		foreach (TutorialData tutorialData in data) {
			if (tutorialData.type == type) {
				return tutorialData;
			}
		}

		return null;
	}

	/// <summary>
	/// The first entry with this level that has its flag set for the given mode wins.
	/// </summary>
	private TutorialData GetTutorialData (int level, LevelMode levelMode) {
		TutorialData[] data = dataManager.tutorialsData;

		if (data == null) {
			return null;
		}

		foreach (TutorialData tutorialData in data) {
			if (tutorialData.level == level) {
				if (levelMode == LevelMode.Casual && tutorialData.forCasualMode || levelMode == LevelMode.Ninja && tutorialData.forNinjaMode) {
					return tutorialData;
				}
			}
		}

		return null;
	}

	public TutorialLevelData GetTutorialLevelData (TutorialType type) {
		if (type == TutorialType.None) {
			return null;
		}

		TutorialData data = GetTutorialData(type);

		if (data != null) {
			return data.levelData;
		}

		return null;
	}

	/// <summary>
	/// Returns a new array one element longer, with add at the end, or at the front when atLast is
	/// false. For example, [A,B] with C and atLast false gives [C,A,B]. A null list gives a
	/// one-element array.
	/// </summary>
	private TutorialAction[] AddAction (TutorialAction[] actions, TutorialAction add, bool atLast = true) {
		if (actions == null && add == null) {
			return null;
		}
		else if (actions == null) {
			return new TutorialAction[]{ add };
		}
		else {
			int length = actions.Length;
			TutorialAction[] result = new TutorialAction[length + 1];

			int i = 0;
			if (!atLast) {
				result[i++] = add;
			}

			for (int j = 0; j < length; j++) {
				result[i++] = actions[j];
			}

			if (atLast) {
				result[i] = add;
			}

			return result;
		}
	}

	private void GetActionAndAssets (TutorialType type, out TutorialAction[] actions, out TutorialAsset asset) {
		actions = null;
		asset = null;

		TutorialData data = GetTutorialData(type);

		if (data == null) {
			return;
		}

		actions = data.actions;
		string tutorialAssetName = null;

		// Some types get a generated action that calls back into the game controller or board. It
		// is appended last, except for PowerSlash, where it goes first.
		if (type == TutorialType.Slash) {
			actions = AddAction(actions, new TutorialPointAction(gameController.OnSlashTutorialPointRibbon, "Slash"));
		}
		else if (type == TutorialType.FirstBonus) {
			actions = AddAction(actions, new TutorialBonusAction(BonusType.None, null));
		}
		else if (type == TutorialType.Cloud || type == TutorialType.SmokeBomb) {
			actions = AddAction(actions, new TutorialBoosterAction(BoosterType.DragonBreath, gameController.gameBoard.OnBoosterTutorialStart, null));
		}
		else if (type == TutorialType.PowerSlash) {
			actions = AddAction(actions, new TutorialBoosterAction(BoosterType.PowerSlash, gameController.gameBoard.OnBoosterTutorialStart, null), false);
		}
		else if (type == TutorialType.NinjaMode) {
			actions = AddAction(actions, new TutorialPointAction(gameController.OnNinjaModeTutorialStart, null));
			tutorialAssetName = "Ninja Mode";
		}

		if (!string.IsNullOrEmpty(tutorialAssetName)) {
			asset = CreateAsset(tutorialAssetName);

			if (asset != null) {
				// Names OnTutorialAssetAnimDidFinish on this object as the callback; that handler
				// destroys the asset and clears the field.
				asset.SetCallback(gameObject, "OnTutorialAssetAnimDidFinish");
			}
		}
	}

	private void StartAction (TutorialAction action) {
		_currentAction = action;
		// OnActionStart runs before the type-specific setup. The action's own asset and the
		// TutorialActionStart event come after that setup.
		action.OnActionStart();

		// ================================================================== SLASH ==================================================================

		if (action.type == TutorialAction.TutorialActionType.Slash) {
			StartSlashAction((TutorialSlashAction)action);
		}

		// ================================================================== BONUS ==================================================================
		else if (action.type == TutorialAction.TutorialActionType.Bonus) {
			StartBonusAction((TutorialBonusAction)action);
		}
		
		// ================================================================== BOOSTER ==================================================================

		else if (action.type == TutorialAction.TutorialActionType.Booster) {
			StartBoosterAction((TutorialBoosterAction)action);
		}

		// ================================================================== WAIT ==================================================================

		else if (action.type == TutorialAction.TutorialActionType.Wait) {
			StartWaitAction((TutorialWaitAction)action);
		}

		// ================================================================== POINT ==================================================================
		
		else if (action.type == TutorialAction.TutorialActionType.Point) {
			StartPointAction((TutorialPointAction)action);
		}

		// ================================================================== ASSET ==================================================================

		if (!string.IsNullOrEmpty(action.assetName)) {
			_actionAsset = CreateAsset(action.assetName);

			if (_actionAsset != null) {
				_actionAsset.SetCallback(gameObject, "OnActionAssetAnimDidFinish");
				_actionAsset.Show();
			}
		}

		EventManager.TutorialActionStart(action);
	}

	private void StartSlashAction (TutorialSlashAction action) {
		InitHand();
		hand.StartSlashAnimation(action.point1, action.point2);

		// This handler stays subscribed until OnActionCompleted or Clear removes it by action
		// type, so the subscriptions here must match those in UnregisterActionEvents.
		EventManager.OnShapeSliced += OnShapeSliced;
	}

	private void StartBonusAction (TutorialBonusAction action) {
		EventManager.OnBonusThrowed += OnBonusThrowed;
		EventManager.OnBonusUsed += OnBonusUsed;
	}

	private void StartBoosterAction (TutorialBoosterAction action) {
		InitMask(action.point, action.circleSize, 0.5f);
		mask.Show(0.25f);

		InitHand();
		Vector2 p = action.point;
		// The hand sits half a circle above the target with angle 180. For example, point (0,0)
		// with circleSize 2 puts it at (0,1).
		p.y += action.circleSize * 0.5f;
		hand.StartPointAnimation(p, 180f);

		EventManager.OnBoosterUsed += OnBoosterUsed;
	}

	private void ShowBonusTapAction () {
		if (_watchingBonus == null) {
			return;
		}

		// The bonus lives in the perspective camera's world. Projecting it to the screen and back
		// through the orthographic camera gives the coordinates the hand and mask use.
		Vector3 screenPoint = GameController.cameraPerspective.WorldToScreenPoint(_watchingBonus.transform.position);
		Vector2 worldPoint = GameController.cameraOrthographic.ScreenToWorldPoint(screenPoint);

		InitHand();
		hand.StartTapAnimation(worldPoint, 0f);

		InitMask(worldPoint, 1.5f, 0.65f);
		mask.Show(0.25f);
	}

	private void StartWaitAction (TutorialWaitAction action) {
		animTime = 0f;
		// animTime goes from 0 to 1 only as a timer, so OnActionCompleted runs after duration
		// seconds. HOTween.Kill(this) in Clear also stops it.
		HOTween.To(this, action.duration, new TweenParms().IntId(Config.tweenIdGame).Prop("animTime", 1f).OnComplete(OnActionCompleted));
	}

	private void StartPointAction (TutorialPointAction action) {
		InitMask(action.point, action.circleSize, 0.65f);
		mask.Show(0.25f);

		InitHand();
		Vector2 p = action.point;
		// For Point actions the hand sits half a circle below the target with angle 0.
		p.y -= action.circleSize * 0.5f;
		hand.StartPointAnimation(p, 0f);
	}

	private void NextAction () {
		_actionIndex++;

		// After the last action completes, the index equals the length and the tutorial finishes.
		if (_actionIndex == _actions.Length) {
			OnTutorialCompleted();
		}
		else {
			StartAction(_actions[_actionIndex]);
		}
	}

	private void OnActionCompleted () {
		// With no action running, a late timer or event after completion or Clear does nothing.
		if (_currentAction == null) {
			return;
		}

		UnregisterActionEvents(_currentAction.type);

		if (hand != null) {
			// The hand and mask are dropped here, so the next action's InitHand and InitMask
			// create new ones.
			hand.Stop(true);
			hand = null;
		}

		if (mask != null) {
			mask.Hide(0.2f);
			mask = null;
		}

		if (_actionAsset != null) {
			_actionAsset.Hide(0.25f);
		}

		_currentAction.OnActionEnd();
		EventManager.TutorialActionEnd(_currentAction);

		_currentAction = null;

		NextAction();
	}

	private void UnregisterActionEvents (TutorialAction.TutorialActionType type) {
		// ================================================================== SLASH ==================================================================

		if (type == TutorialAction.TutorialActionType.Slash) {
			EventManager.OnShapeSliced -= OnShapeSliced;
		}

		// ================================================================== BONUS ==================================================================

		else if (type == TutorialAction.TutorialActionType.Bonus) {
			EventManager.OnBonusThrowed -= OnBonusThrowed;
			EventManager.OnBonusUsed -= OnBonusUsed;
		}
		
		// ================================================================== BOOSTER ==================================================================
		
		else if (type == TutorialAction.TutorialActionType.Booster) {
			EventManager.OnBoosterUsed -= OnBoosterUsed;
		}
	}


	// ================================================================== ACTIONS ==================================================================

	public TutorialAction GetNextTutorialAction () {
		// Returns null when the current action is the last one, for example at index 2 of 3
		// actions.
		if (_actions == null || _actions.Length == _actionIndex + 1) {
			return null;
		}

		return _actions[_actionIndex + 1];
	}

	public bool IsCorrectSlice (IntersectionPoint slicePoint1, IntersectionPoint slicePoint2) {
		if (_currentAction.type != TutorialAction.TutorialActionType.Slash) {
			return false;
		}

		TutorialSlashAction slashAction = (TutorialSlashAction)_currentAction;
		// A non-strict slash action accepts any slice.
		if (!slashAction.strict) {
			return true;
		}

		Vector2 point1 = slashAction.point1;
		Vector2 point2 = slashAction.point2;

		// The two slice endpoints may match the targets in either order.
		return (IsTwoPointNearest(slicePoint1, point1) && IsTwoPointNearest(slicePoint2, point2)) || (IsTwoPointNearest(slicePoint1, point2) && IsTwoPointNearest(slicePoint2, point1));
	}

	private bool IsTwoPointNearest (IntersectionPoint point1, Vector2 point2) {
		// The tolerance is checked per axis, which gives a 0.6-wide square around each target.
		return (Mathf.Abs(point1.x - point2.x) < 0.3f && Mathf.Abs(point1.y - point2.y) < 0.3f);
	}

	private TutorialAsset CreateAsset (string assetName) {
		GameObject prefab = FindAssetPrefab(assetName);

		if (prefab == null) {
			return null;
		}

		GameObject asset = Instantiate(prefab);
		asset.transform.position = Vector3.zero;

		return asset.GetComponent<TutorialAsset>();
	}

	[System.Serializable]
	public class TutorialAssetItem {
		public string name;
		public GameObject prefab;
	}

	private GameObject FindAssetPrefab (string name) {
		foreach (TutorialAssetItem item in assetItems) {
			if (item.name == name) {
				return item.prefab;
			}
		}

		return null;
	}

	private TutorialAsset CreatePackShot (TutorialType type) {
		GameObject prefab = null;

		if (prefab) {
			GameObject go = Instantiate(prefab);
			TutorialAsset asset = go.GetComponent<TutorialAsset>();
			asset.SetCallback(gameObject, "OnPackShotAnimDidFinish");
			asset.Show();

			return asset;
		}

		return null;
	}

	// ================================================================== EVENTS ==================================================================

	private void OnTutorialAssetAnimDidFinish (TutorialAsset asset) {
		Destroy(asset.gameObject);
		_tutorialAsset = null;
	}

	private void OnActionAssetAnimDidFinish (TutorialAsset asset) {
		Destroy(asset.gameObject);
		_actionAsset = null;
	}

	private void OnPackShotAnimDidFinish (TutorialAsset asset) {
		Destroy(asset.gameObject);
		_packshot = null;
	}

	// ================================================================== HAND & MASK ==================================================================

	private void InitMask (Vector2 point, float circleSize, float alpha = 0.65f) {
		if (mask == null) {
			// An existing mask is reused, and Init repositions it on every call.
			mask = Instantiate(maskPrefab).GetComponent<TutorialMask>();
		}

		mask.Init(GameController.cameraOrthographic, alpha, point, circleSize);
	}

	private void InitHand () {
		if (hand == null) {
			hand = Instantiate(handPrefab).GetComponent<TutorialHand>();
		}
	}

	private void OnBonusThrowed (Bonus bonus) {
		if (_currentAction.type == TutorialAction.TutorialActionType.Bonus) {
			BonusType type = ((TutorialBonusAction)_currentAction).bonusType;

			// BonusType.None in the action matches a bonus of any type.
			if (type == BonusType.None || type == bonus.type) {
				lastGameSpeed = gameController.gameSpeed;
				// The game is stopped while the thrown bonus is watched. After 1.25 seconds
				// ShowBonusTapAction points at the bonus.
				gameController.SetGameSpeed(0f, 1f);

				animTime = 0f;
				HOTween.To(this, 1.25f, new TweenParms().IntId(Config.tweenIdGame).Prop("animTime", 1f).OnComplete(ShowBonusTapAction));

				_watchingBonus = bonus;

				bonus.DisableRingAnimation();
			}
		}
	}

	[System.NonSerialized]
	public float animTime;

	private void OnBonusUsed (Bonus bonus) {
		// Only the watched bonus completes the action and restores the saved speed.
		if (_watchingBonus == null || bonus != _watchingBonus) {
			return;
		}

		gameController.SetGameSpeed(lastGameSpeed, 0.5f);

		_watchingBonus = null;

		OnActionCompleted();
	}

	private void OnBoosterUsed (BoosterType boosterType) {
		if (_currentAction != null && _currentAction.type == TutorialAction.TutorialActionType.Booster) {
			OnActionCompleted();
		}
	}

	private void OnShapeSliced (float slicePercent) {
		OnActionCompleted();
		// The flag is set after completion, so a Point action that follows cannot finish until
		// this touch lifts.
		_actionWaitingTouchIsUp = true;
	}

	private void OnTouchUp (Gesture gesture) {
		_actionWaitingTouchIsUp = false;
	}

	private void OnTouchDown (Gesture gesture) {
		if (_actionWaitingTouchIsUp || _currentAction == null) {
			return;
		}

		if (_currentAction.type == TutorialAction.TutorialActionType.Point) {
			OnActionCompleted();
		}
	}

	/// <summary>
	/// Called on the game reset event, subscribed in OnEnable.
	/// </summary>
	private void Reset () {
		LogEvent("Reset");
		Clear();
	}

	private void Clear () {
		if (_currentTutorialType == TutorialType.None) {
			return;
		}

		if (_currentAction != null) {
			UnregisterActionEvents(_currentAction.type);
		}

		if (hand) {
			Destroy(hand.gameObject);
			hand = null;
		}

		if (mask) {
			Destroy(mask.gameObject);
			mask = null;
		}

		if (_tutorialAsset != null) {
			Destroy(_tutorialAsset.gameObject);
			_tutorialAsset = null;
		}

		if (_actionAsset != null) {
			Destroy(_actionAsset.gameObject);
			_actionAsset = null;
		}

		if (_packshot != null) {
			Destroy(_packshot.gameObject);
			_packshot = null;
		}

		_actionIndex = 0;
		_currentAction = null;
		_watchingBonus = null;
		_actionWaitingTouchIsUp = false;

		// For a tutorial chosen by Init for this level, the type and actions are kept so that
		// StartCurrentTutorial can run it again. Otherwise the component is disabled.
		if (!isTutorialStartAtBeginingOfLevel) {
			_currentTutorialType = TutorialType.None;
			_actions = null;

			Disable();
		}

		// Stops the wait and bonus timers tweened on this component.
		HOTween.Kill(this);
	}

	private bool isDisabled;
	private bool isTutorialStartAtBeginingOfLevel;

	private void Enable () {
		// isDisabled starts false, so Enable does nothing until Disable has run.
		if (!isDisabled) {
			return;
		}

		isDisabled = false;
		gameObject.SetActive(true);
	}

	private void Disable () {
		if (isDisabled) {
			return;
		}

		isDisabled = true;
		// Switching the object off triggers OnDisable, which removes the input and reset handlers.
		gameObject.SetActive(false);
	}

	// ================================================================== ANALYTICS ==================================================================

	private void LogEvent (string eventName) {
		AnalyticsManager.LogEvent("Tutorial:" + currentTutorialType.ToString() + ":" + eventName);
	}
	
	// ================================================================== UNITY ==================================================================

	private void OnEnable () {
		// These subscriptions are removed in UnregisterEvents, which both OnDisable and OnDestroy
		// call.
		EventManager.OnGameReset += Reset;
		EasyTouch.On_TouchUp += OnTouchUp;
		EasyTouch.On_TouchDown += OnTouchDown;
	}

	private void OnDisable () {
		UnregisterEvents();

		// Clear runs only while an action is in progress, so a replayable tutorial that has not
		// started keeps its state.
		if (_currentAction != null) {
			Clear();
		}
	}

	private void OnDestroy () {
		UnregisterEvents();

		if (_currentAction != null) {
			LogEvent("Quit");
			Clear();
		}
	}

	private void UnregisterEvents () {
		EventManager.OnGameReset -= Reset;
		EasyTouch.On_TouchUp -= OnTouchUp;
		EasyTouch.On_TouchDown -= OnTouchDown;
	}
}
