/*
 * Drives a vertically scrolling level map. It stacks map pieces built from mapPieceItems, keeps
 * only the pieces near the scroll position loaded, and places level points, roadblocks and friend
 * avatars on top. Drag and swipe gestures fill a small ring of speed samples, which Update turns
 * into inertial scrolling with a rubber-band margin past scrollMin and scrollMax and an eased
 * scroll-back. SetMap either centres on a level point or on the roadblock that still blocks it,
 * may tween the scroll and play an unlock animation, and its successful paths end in OnMapReady.
 * Popup-layer, screen-lock and data events toggle input, and data changes either refresh the map
 * at once or set a dirty flag that CheckUserDataUpdates applies once the map is ready and no
 * darkness tween is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using Prime31;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using iSlash;

public class Map : MonoBehaviour {

    public delegate void MapAction();
    /// <summary>
    /// Raised around the tweened locate animations, so other components can react while the map
    /// moves by itself. Both events are static, so listeners attach to the type rather than to an
    /// instance.
    /// </summary>
    public static event MapAction OnMapActionStart;
    public static event MapAction OnMapActionDidFinish;

    public Transform mainContainer;
    public Transform pieceContainer;
    public Transform pointContainer;
    public Transform roadblockContainer;
    public Transform friendsContainer;
    /// <summary>
    /// Indexed by level minus one throughout, so level 5 is points[4]. The list must cover every
    /// level that SetMap, the friend avatars and the unlock code can reach.
    /// </summary>
    public List<MapPoint> points;
    /// <summary>
    /// Roadblocks are looked up by roadblockId, and the entry with id R1 is shown only in Ninja
    /// mode.
    /// </summary>
    public List<MapRoadblock> roadblocks;
    public CC_GradientRamp gradientRamp;
    public GameObject playerAvatarPrefab;
    public GameObject piecePrefab;
    /// <summary>
    /// One entry per map piece, in bottom-to-top order. Awake builds one piece per entry, and the
    /// entry count fixes the scroll range.
    /// </summary>
    public List<MapPieceItem> mapPieceItems;

    private DataManager dataManager;

    private AssetManager _assetManager;
    public AssetManager assetManager
    {
        get
        {
            return _assetManager;
        }
    }
    
    private SocialManager socialManager;

    /// <summary>
    /// Starts at -1, so the first ClosestIndex call never matches and always loads the starting
    /// pieces.
    /// </summary>
    private int currentPieceIndex = -1;
    /// <summary>
    /// Last finished level seen for the current mode. A change in it makes UserLevelStatusChanged
    /// rebuild the map with animation instead of doing a plain refresh.
    /// </summary>
    private int lastFinishedLevel;
    private List<MapPiece> pieces = new List<MapPiece>();

    // Performance
    private List<MapPoint> visiblePoints = new List<MapPoint>(20);
    /// <summary>
    /// Both visible lists are maintained by the points' and roadblocks' visibility callbacks, so
    /// tint and input changes only touch what is on screen.
    /// </summary>
    private List<MapRoadblock> visibleRoadblocks = new List<MapRoadblock>();

    // Level Mode
    private LevelMode currentLevelMode;

    // Scene
    private Transform endCloud;
    private float endCloudSpeedFactor = 3f;
    private Vector3 endCloudPosition = new Vector3(0f, 0f, -1f);
    /// <summary>
    /// Visible world height of the orthographic camera, used to turn pixel drag distances into
    /// world units.
    /// </summary>
    private float orthoSize2;
    /// <summary>
    /// Public but not serialized so the HOTween property tween can reach it by the name
    /// _scrollYForAnim. Renaming the field breaks the tween string.
    /// </summary>
    [System.NonSerialized]
    public float _scrollYForAnim;

    // Content
    public float pieceWidth = 7.68f;
    public float pieceHeight = 10.24f;
    public float contentTopPadding = 4f;

    // Scroll
    public float scrollFriction = 0.1f;
    public float scrollMaxSpeed = 50f;
    public float scrollOffScreenPadding = 0.25f;
    public float scrollOffScreenFriction = 0.8f;
    public float scrollOffScreenMaxSpeed = 2f;
    public float scrollBackSpeed = 10f;
    private bool isScrollAnimPlaying;
    private bool isScrollBack;
    private bool isEnterOffsetZone;
    private float scrollBackY;
    /// <summary>
    /// scrollPos grows more negative as the map moves up. A point at local y maps to scroll -y
    /// times scrollScale, and scrollMin is the lowest in-range value.
    /// </summary>
    private float scrollPos;
    private float scrollMin;
    private float scrollMax;
    private float scrollSpeed;
    private float scrollScale;
    /// <summary>
    /// Ring buffer of the last dragDeltaPosCount drag speeds, in pixels per second. Zero marks an
    /// empty slot, so a real zero sample is also skipped by the average.
    /// </summary>
    private float[] dragDeltaPos;
    /// <summary>
    /// Time of the previous drag sample, used as the divisor for the next speed sample.
    /// </summary>
    private float dragTime;
    private int dragDeltaPosIndex;
    private int dragDeltaPosCount = 5;
    private Vector3 mainContainerPos;
    /// <summary>
    /// Scaled copies of the layout sizes, recomputed only by SetScale.
    /// </summary>
    private float realPieceHeight;
    private float realScrollOffScreenPadding;
    private float realContentTopPadding;

    // Visual
    private float ninjaModeDarknessAmount = 0.93f;
    /// <summary>
    /// Tint at full Ninja darkness. Points and roadblocks lerp from white toward it by the darkness
    /// amount divided by ninjaModeDarknessAmount.
    /// </summary>
    private Color ninjaModeDarknessColor = new Color(0.57f, 0.76f, 0.83f); // 91c3d4
    /// <summary>
    /// Tweened by name in the same way as _scrollYForAnim, so the field name must match the tween
    /// string.
    /// </summary>
    [System.NonSerialized]
    public float _darknessAmount;

    // Popups
    private bool openUnlockedLevelPopup;
    /// <summary>
    /// Input is turned back on only when neither isPopupLayerVisible nor isScreenLocked holds.
    /// willShowNewLevelUnlockAnim defers an unlock animation until the popup layer closes.
    /// </summary>
    private bool inputEnabled = true;
    private bool isPopupLayerVisible;
    private bool isScreenLocked;
    private bool willShowNewLevelUnlockAnim;

    // Map ready callback
    private GameObject readyCallbackReceiver;
    private string readyCallbackMethodName;

    /// <summary>
    /// Point that was pressed and not yet released. A tap only counts when this same point is
    /// released, and any drag clears it.
    /// </summary>
    private MapPoint mapPointUnderTouch;

    // Darkness
    private bool isDarknessAnimPlaying;
    // Map ready state
    private bool isMapReady;
    /// <summary>
    /// Set when user data changes while the map is not ready or a darkness tween is running.
    /// CheckUserDataUpdates consumes the flag later.
    /// </summary>
    private bool isUserLevelStatusDirty;

    // Social
    private List<MapPlayerAvatar> friendsAvatars = new List<MapPlayerAvatar>();

    /// <summary>
    /// Caches the managers and the camera height, then builds the pieces. Scale is set last because
    /// SetScale repositions the pieces that were just created.
    /// </summary>
    void Awake() {
        dataManager = DataManager.Instance;
        _assetManager = (AssetManager)FindObjectOfType(typeof(AssetManager));
        socialManager = SocialManager.Instance;
        orthoSize2 = Camera.main.orthographicSize * 2f;
        // Save container initial position
        mainContainerPos = mainContainer.localPosition;
        // Level Mode
        currentLevelMode = dataManager.currentLevelMode;
        lastFinishedLevel = dataManager.lastFinishedLevel;
        
        // Create deltaPos array
        CreateDeltaPos();
        // Setup pieces
        int pieceCount = mapPieceItems.Count;
        // Pieces are stacked upward, each one pieceHeight above the last, in unscaled container
        // units.
        for (int i = 0; i < pieceCount; i++) {
            GameObject pieceObject = Instantiate(piecePrefab);
            pieceObject.name = "Piece " + (i + 1);
            Transform pieceTransform = pieceObject.transform;
            pieceTransform.parent = pieceContainer;
            pieceTransform.localPosition = new Vector3(0f, pieceHeight * i, 0f);
            MapPiece piece = pieceObject.GetComponent<MapPiece>();
            MapPieceItem pieceItem = mapPieceItems[i];
            piece.Init(pieceItem.spriteNames, pieceItem.prefab);
            pieces.Add(piece);
        }
        // Calculate scale
        float scale = Mathf.Max(Device.orthoScreenWidth / pieceWidth, 1f);
        // Scale fits the piece width to the screen but never shrinks it. For example, a
        // 9.6-unit-wide view gives 9.6 / 7.68 = 1.25, while a 6-unit view stays at 1.
        SetScale(scale);
    }

    public void SetMap(int levelToShow, bool openLevelPopup) {
        // Clamps to the last level. Zero or a negative value passes through unchanged, and the
        // private overload then replaces it with the current level.
        levelToShow = Mathf.Min(levelToShow, Config.totalLevel);
        SetMap(levelToShow, openLevelPopup, false);
    }

    private void SetMap(int levelToShow, bool openLevelPopup, bool withAnimation, float animationDelay = 0f) {
        // isMapReady stays false until a locate path reaches OnMapReady, so user-data events in
        // the meantime only set the dirty flag.
        isMapReady = false;
        // Update social
        UpdateFriendAvatars();
        // Update roadblocks
        UpdateRoadblocks();
        // Calculate current level
        int level = dataManager.currentLevel;
        bool isNewLevelUnlocked = dataManager.IsCurrentLevelJustUnlocked;
        // A just-unlocked level always overrides the requested one, so the unlock animation plays
        // on the correct point.
        if (levelToShow <= 0 || isNewLevelUnlocked) {
            levelToShow = level;
        }
        // Show Map
        if (IsLevelBlocked(levelToShow) && !Config.ALL_LEVELS_IS_UNLOCKED) {
            // Passing false keeps the current level drawn as locked, and the roadblock is shown
            // instead of the level.
            UpdateMapPoints(false);
            // Show Roadblock
            string roadblockId = LastRoadblockIdNeedPass(levelToShow);
            // FindRoadblock returns null when no MapRoadblock has that id; in that case nothing is
            // located and this path does not reach OnMapReady.
            MapRoadblock roadblock = FindRoadblock(roadblockId);
            if (roadblock != null) {
                LocateTheRoadblock(roadblock, openLevelPopup, withAnimation, animationDelay);
            }
        } else {
            // When a new level was just unlocked, its point starts locked so that ShowUnlockAnim
            // can unlock it visibly.
            UpdateMapPoints(!isNewLevelUnlocked);
            // Show Level
            LocateTheLevelPoint(points[levelToShow - 1], isNewLevelUnlocked, openLevelPopup, withAnimation, animationDelay);
        }
        // Update points
        int from = Mathf.Max(0, levelToShow - 12);
        // Forces rendering of points within 12 indices on either side, clamped to the list. For
        // example, levelToShow 5 renders indices 0 to 17.
        int to = Mathf.Min(levelToShow + 12, points.Count - 1);
        for (int i = from; i <= to; i++) {
                points[i].ForceRender();
        }
        // Update Color
        SetDarkness(currentLevelMode == LevelMode.Ninja ? ninjaModeDarknessAmount : 0f, withAnimation);
    }

    /// <summary>
    /// Refreshes roadblocks, points and tint in place, without moving the scroll or firing
    /// OnMapReady.
    /// </summary>
    private void UpdateMap() {
        UpdateRoadblocks();
        UpdateMapPoints(!IsLevelBlocked(dataManager.currentLevel));
        SetDarkness(currentLevelMode == LevelMode.Ninja ? ninjaModeDarknessAmount : 0f, false);
    }

    // -------------------------------------------------------------------
    // Public Methods
    // -------------------------------------------------------------------

    public void SetMapReadyCallback(GameObject receiverObject, string methodName) {
        // The method is invoked by name through SendMessage every time OnMapReady runs, not just
        // the first time.
        readyCallbackReceiver = receiverObject;
        readyCallbackMethodName = methodName;
    }

    // -------------------------------------------------------------------
    // Map Points
    // -------------------------------------------------------------------

    private void UpdateMapPoints(bool showNextLevelAsActive) {
        // Get level & user progress data
        LevelData[] levelData = dataManager.levels;
        // The progress list can be shorter than the level list, and levels beyond it get zero
        // stars.
        List<LevelProgressData> userLevelProgress = dataManager.userLevelsProgress;
        int progressCount = userLevelProgress.Count;

        // Update points
        int currentLevel = dataManager.currentLevel;
        // A point is initialised only for levels that exist in the level data and fall within
        // Config.totalLevel.
        int pointCount = Mathf.Min(levelData.Length, Config.totalLevel);
        bool isAllLevelsUnlocked = Config.ALL_LEVELS_IS_UNLOCKED;
        for (int i = 0; i < pointCount; i++) {
            // When showNextLevelAsActive is true, indices below currentLevel are unlocked and
            // index currentLevel-1 is active; when false, the current level stays locked. For
            // example, with currentLevel 5, true unlocks indices 0 to 4 with 4 active, and false
            // unlocks 0 to 3.
            bool isUnlockedLevel = showNextLevelAsActive ? (i < currentLevel) : (i < (currentLevel - 1));
            if (isUnlockedLevel || isAllLevelsUnlocked) {
                points[i].Init(this, true, showNextLevelAsActive ? (i == (currentLevel - 1)) : false, levelData[i].settings.gameMode, i < progressCount ? userLevelProgress[i].stars : 0);
            } else {
                points[i].Init(this, false, false, levelData[i].settings.gameMode, 0);
            }
        }
    }

    // -------------------------------------------------------------------
    // Scale
    // -------------------------------------------------------------------

    private void SetScale(float scale) {
        // Don't do anything if scale is same
        if (scrollScale == scale) return;
        // Save scale
        scrollScale = scale;
        // Re-calculate real sizes
        realPieceHeight = pieceHeight * scale;
        // Reaching this line means the scale changed. The first call always gets here, because
        // scrollScale starts at 0 and scale is at least 1.
        realScrollOffScreenPadding = scrollOffScreenPadding * scale;
        realContentTopPadding = contentTopPadding * scale;
        // Update pieces
        for (int i = 0; i < pieces.Count; i++) {
            pieces[i].transform.localPosition = new Vector3(0f, pieceHeight * i, 0f);
        }
        // Update main container
        mainContainer.localScale = new Vector3(scale, scale, 1f);
        // Update containers positions
        float fixPos = pieceHeight * 0.5f - Camera.main.orthographicSize / scale;
        Vector3 pointContainerPos = pointContainer.localPosition;
        Vector3 pieceContainerPos = pieceContainer.localPosition;
        Vector3 roadblockContainerPos = roadblockContainer.localPosition;
        // fixPos puts piece 0's lower edge at the bottom of the camera view, in container units
        // before scaling. All three containers drop by the same padding, so points and roadblocks
        // stay aligned with the pieces.
        pointContainerPos.y = pieceContainerPos.y = roadblockContainerPos.y = fixPos - realScrollOffScreenPadding;
        pointContainer.localPosition = pointContainerPos;
        pieceContainer.localPosition = pieceContainerPos;
        roadblockContainer.localPosition = roadblockContainerPos;
        // Calculate min-max pos
        scrollMin = -realPieceHeight * (pieces.Count - 1) - fixPos * 2f + (realScrollOffScreenPadding * 2f);
        // scrollMin gets more negative by realPieceHeight for each extra piece. The top padding
        // then raises it, which shortens the scroll range at the top end.
        scrollMin += realContentTopPadding;
    }

    // -------------------------------------------------------------------
    // Level Mode
    // -------------------------------------------------------------------

    public void SwitchLevelMode(LevelMode mode) {
        // If mode is same, do not anything
        if (currentLevelMode == mode) return;
        // Save new level mode
        dataManager.currentLevelMode = currentLevelMode = mode;
        // Refreshes the cached last-finished level for the new mode before SetMap, so the next
        // user-data change compares against the right mode. Input is disabled and any fling or
        // scroll-back is stopped so the tween owns the scroll; the locate finish callback
        // re-enables input.
        lastFinishedLevel = dataManager.lastFinishedLevel;
        // Disable input
        SetInputEnabled(false);
        // Stop scroll animation
        StopScroll(true);
        // Update map
        SetMap(dataManager.currentLevel, false, true, 0.5f);
    }

    // -------------------------------------------------------------------
    // Gradient
    // -------------------------------------------------------------------

    private void SetDarkness(float amount, bool withAnimation = true) {
        // Returns early when there is no ramp or the amount already matches, so repeated calls do
        // not restart the tween.
        if (gradientRamp == null || amount == gradientRamp.amount) return;
        bool isDarknessEnabled = amount > 0;
        // The animated path tweens _darknessAmount over 2 seconds, and OnDarknessAnimUpdate pushes
        // each value. Pieces fade over 1.5 seconds, delayed by 1 second when darkening and not
        // delayed when clearing.
        if (withAnimation) {
            // Activate gradient
            gradientRamp.enabled = true;
            // Apply animation
            HOTween.To(
                this,
                2f,
                new TweenParms()
                    .Prop("_darknessAmount", amount)
                    .OnUpdate(OnDarknessAnimUpdate)
                    .OnComplete(OnDarknessAnimDidFinish)
            );
            // Update map pieces
            SetMapPieceDarknessMode(isDarknessEnabled, true, 1.5f, isDarknessEnabled ? 1f : 0f);
            // Update state
            isDarknessAnimPlaying = true;
        } else {
            // The instant path applies everything at once and disables the ramp when the amount is
            // 0.
            _darknessAmount = amount;
            gradientRamp.enabled = isDarknessEnabled;
            SetDarknessAmount(amount);
            SetMapPieceDarknessMode(isDarknessEnabled, false, 0f, 0f);
        }
    }

    private void OnDarknessAnimUpdate() {
        SetDarknessAmount(_darknessAmount);
    }

    private void OnDarknessAnimDidFinish() {
        // The ramp stays enabled during the tween, so it is switched off only after a fade to zero
        // ends.
        if (_darknessAmount == 0f) {
            gradientRamp.enabled = false;
        }
        // Update state
        isDarknessAnimPlaying = false;
        // Check user data updates
        if (isMapReady) {
            // Data changes held back while the tween ran are applied now, but only if the map has
            // already become ready.
            CheckUserDataUpdates();
        }
    }

    private void SetDarknessAmount(float amount) {
        gradientRamp.amount = amount;
        // For example, amount 0.93 gives a lerp factor of 1 and the full Ninja tint, while amount
        // 0 gives white.
        Color c = Color.Lerp(
            Color.white,
            ninjaModeDarknessColor,
            amount / ninjaModeDarknessAmount
        );
        // Update points
        foreach (MapPoint point in visiblePoints) {
            point.color = c;
        }
        // Update roadblocks
        foreach (MapRoadblock roadblock in visibleRoadblocks) {
            roadblock.color = c;
        }
    }

    private void SetMapPieceDarknessMode(bool enabled, bool withAnimation, float time, float delay = 0f) {
        foreach (MapPiece piece in pieces) {
            piece.SetDarknessMode(enabled, withAnimation, time, delay);
        }
    }

    // -------------------------------------------------------------------
    // Scroll & Load
    // -------------------------------------------------------------------

    void Update() {
        // Runs in two phases: an inertial fling while isScrollAnimPlaying is set, then an optional
        // eased scroll-back into range.
        if (isScrollAnimPlaying) {
            float absSpeed = Mathf.Abs(scrollSpeed);
            // The fling ends once the speed drops to 0.01 units per second or below.
            if (absSpeed > 0.01f) {
                float newScrollPos = scrollPos + (scrollSpeed * Time.deltaTime);
                // The first crossing of a bound pins the position to that bound and caps the speed
                // at scrollOffScreenMaxSpeed, so the map enters the padding zone slowly.
                if (!isEnterOffsetZone) {
                    if (newScrollPos > scrollMax || newScrollPos < scrollMin) {
                        scrollPos = newScrollPos > scrollMax ? scrollMax : scrollMin;
                        scrollSpeed = Mathf.Clamp(scrollSpeed, -scrollOffScreenMaxSpeed, scrollOffScreenMaxSpeed);
                        isEnterOffsetZone = true;
                        // No need to continue
                    } else {
                        // Inside the bounds, speed decays by the friction each frame. With 0.1,
                        // each frame keeps 90 percent, so a speed of 50 drops below 0.01 after
                        // about 81 frames.
                        scrollSpeed *= (1f - scrollFriction);
                    }
                } else if (newScrollPos == scrollMax + scrollOffScreenPadding || newScrollPos == scrollMin - scrollOffScreenPadding) {
                    scrollSpeed = 0f;
                } else if (newScrollPos > scrollMax || newScrollPos < scrollMin) {
                    // Past a bound, the larger off-screen friction applies. With 0.8, only 20
                    // percent of the speed survives each frame.
                    scrollSpeed *= (1f - scrollOffScreenFriction);
                }
                // SetScroll still trims to the padding limits, so a fling never goes beyond a
                // bound plus its padding.
                SetScroll(newScrollPos);
            } else {
                // Auto align
                if (scrollPos > scrollMax || scrollPos < scrollMin) {
                    // After the fling, a position outside the bounds schedules a scroll-back to
                    // the bound it crossed.
                    if (scrollPos > scrollMax) {
                        scrollBackY = scrollMax;
                    } else {
                        scrollBackY = scrollMin;
                    }
                    isScrollBack = true;
                    scrollSpeed = 0f;
                }
                isScrollAnimPlaying = false;
            }
        } else if (isScrollBack) {
            // Each frame covers 1/scrollBackSpeed of the remaining gap. With 10, a 2-unit gap
            // shrinks to 1.8, then 1.62, and snaps to the target once it is under 0.01.
            scrollPos += (scrollBackY - scrollPos) / scrollBackSpeed;
            if (Mathf.Abs(scrollPos - scrollBackY) < 0.01f) {
                scrollPos = scrollBackY;
                isScrollBack = false;
            }
            SetScroll(scrollPos);
        }
    }

    IEnumerator ShowUnlockAnim(MapPoint point, bool openLevelPopup, float delay) {
        // Stored for OnMapPointUnlockAnimDidFinish, which the point triggers after its unlock
        // animation. Input stays off until the level popup takes over.
        openUnlockedLevelPopup = openLevelPopup;
        if (openLevelPopup) {
            SetInputEnabled(false);
        }
        yield return new WaitForSeconds(delay);
        // Clearing the just-unlocked flag after Unlock stops later SetMap calls from replaying
        // this animation.
        point.Unlock();
        dataManager.ClearCurrentLevelJustUnlockFlag();
    }

    // -------------------------------------------------------------------
    // PointButton Events
    // -------------------------------------------------------------------

    public void OnMapPointButtonDown(MapPoint point) {
        if (!inputEnabled) return;
        mapPointUnderTouch = point;
    }

    public void OnMapPointButtonUp(MapPoint point) {
        // A release only counts on the point that received the press. OnDragStart and OnDragEnd
        // clear mapPointUnderTouch, so a drag cancels the tap.
        if (!inputEnabled || mapPointUnderTouch == null || mapPointUnderTouch != point) return;
        ShowLevelStartPopup(point.level);
    }

    // Receives message from MapPoint
    public void OnMapPointUnlockAnimDidFinish(MapPoint point) {
        // From the configured level onward, and until registration has happened once, the
        // notification permission request replaces the review prompt.
        int levelNumber = point.level;
        // Remote Notification Permission
        if (Config.remoteNotificationLevelForAsk <= levelNumber && !dataManager.remoteNotificationRegisteredOnce) {
            NotificationManager.Instance.RegisterRemoteNotification();
        } else {
            ShowAskForReviewPopup();
        }
        // Check if this callback received after locate animation or new level is unlocked.
        if (openUnlockedLevelPopup) {
            // The level popup opens only when the unlock was started with openLevelPopup. The flag
            // is then reset so a later unlock does not reuse it.
            StartCoroutine(ShowLevelStartPopup(currentLevelMode, levelNumber, 0.1f));
            openUnlockedLevelPopup = false;
        }
        OnMapReady();
    }

    private void ShowAskForReviewPopup() {
        string title = string.Format(LocalizationManager.GetTermTranslation("RATE/TITLE_X"), BundleInfo.productName);
        string message = LocalizationManager.GetTermTranslation("RATE/TITLE_TEXT");
        // Both texts come from localization terms, with the product name formatted into the title.
        Prime31.EtceteraAndroid.askForReview(15, 24, 48, title, message);
    }

    // -------------------------------------------------------------------
    // Locate Level Point
    // -------------------------------------------------------------------

    /**
     * Inits map and moves scroll to given point.
     */
    private void LocateTheLevelPoint(MapPoint point, bool isNewLevelUnlocked, bool openLevelPopup, bool withAnimation = false, float delay = 0f) {
        // The scroll target is the point's local y, negated and scaled. For example, a point at y
        // 20 with scale 1.25 targets -25.
        float newScrollPos = -point.transform.localPosition.y * scrollScale;
        if (withAnimation) {
            // Send action event
            MapActionStart();
            // Start scroll locate animation
            _scrollYForAnim = scrollPos;
            // Trimming first keeps the tween from aiming past the padding. Duration is distance /
            // 10, clamped to 0.5 to 2 seconds, so 8 units take 0.8 seconds and 30 units take 2
            // seconds.
            newScrollPos = TrimScrollPos(newScrollPos);
            float animTime = Mathf.Clamp(Mathf.Abs(newScrollPos - scrollPos) / 10f, 0.5f, 2f);
            // Passes isNewLevelUnlocked, point and openLevelPopup to the finish callback in that
            // order. OnMapPointLocateAnimDidFinish casts parms by these positions, so the order
            // must not change.
            HOTween.To(
                this,
                animTime,
                new TweenParms()
                    .Delay(delay)
                    .Prop("_scrollYForAnim", newScrollPos)
                    .Ease(EaseType.EaseInOutSine)
                    .OnUpdate(OnMapPointLocateAnimUpdate)
                    .OnComplete(OnMapPointLocateAnimDidFinish, isNewLevelUnlocked, point, openLevelPopup)
            );
        } else {
            // The instant jump loads nearby pieces with asyncLoad false, so they are present
            // straight away. The unlock animation still waits 0.25 seconds.
            SetScroll(newScrollPos, false);
            if (isNewLevelUnlocked) {
                StartCoroutine(ShowUnlockAnim(point, openLevelPopup, 0.25f));
            } else {
                OnMapReady();
            }
        }
    }

    private void OnMapPointLocateAnimUpdate() {
        // Loads pieces asynchronously so they arrive while the tween scrolls.
        SetScroll(_scrollYForAnim, true);
    }

    private void OnMapPointLocateAnimDidFinish(TweenEvent data) {
        // End action event
        MapActionDidFinish();
        // Unlock control
        if (!isScreenLocked && !isPopupLayerVisible) {
            // Input only comes back if no popup layer or screen lock appeared during the
            // animation.
            SetInputEnabled(true);
        }
        bool isNewLevelUnlocked = (bool)data.parms[0];
        MapPoint point = (MapPoint)data.parms[1];
        bool openLevelPopup = (bool)data.parms[2];
        if (isNewLevelUnlocked) {
            // For an unlocked level, OnMapReady comes later, from OnMapPointUnlockAnimDidFinish.
            StartCoroutine(ShowUnlockAnim(point, openLevelPopup, 0.3f));
        } else {
            if (openLevelPopup) {
                StartCoroutine(ShowLevelStartPopup(currentLevelMode, point.level, 0.1f));
            }
            OnMapReady();
        }
    }

    // -------------------------------------------------------------------
    // Point Activity & Render
    // -------------------------------------------------------------------

    private void ReleaseMapPoint() {
        if (mapPointUnderTouch == null) return;
        // Tells the held point it has been released, then drops the reference.
        mapPointUnderTouch.Release();
        mapPointUnderTouch = null;
    }

    public void OnPointVisible(MapPoint point) {
        // A newly visible point takes the current input state. Unless a darkness tween is running,
        // which recolours every frame, it also takes the tint for _darknessAmount.
        visiblePoints.Add(point);
        point.isActive = inputEnabled;
        if (!isDarknessAnimPlaying) {
            point.color = Color.Lerp(
                Color.white,
                ninjaModeDarknessColor,
                _darknessAmount / ninjaModeDarknessAmount
            );
        }
    }

    public void OnPointInvisible(MapPoint point) {
        visiblePoints.Remove(point);
    }

    // -------------------------------------------------------------------
    // Roadblock Button Events
    // -------------------------------------------------------------------

    private void OnRoadblockButtonUp(MapRoadblock roadblock) {
        ShowRoadblockPopup(roadblock.roadblockId);
    }

    private void UpdateRoadblocks() {
        foreach (MapRoadblock roadblock in roadblocks) {
            bool isRoadblockActive = true;
            // R1 is toggled by mode and updated only while it is active. Every other roadblock is
            // always updated.
            if (roadblock.roadblockId == "R1") {
                isRoadblockActive = currentLevelMode == LevelMode.Ninja;
                roadblock.gameObject.SetActive(isRoadblockActive);
            }
            if (isRoadblockActive) {
                roadblock.UpdateRoadblock();
            }
        }
    }

    private bool IsLevelBlocked(int level) {
        // A level is blocked when a roadblock lies below it and is still locked. If there is no
        // such roadblock, the level is not blocked.
        string roadblockId = LastRoadblockIdNeedPass(level);
        if (roadblockId == null) return false;
        return !dataManager.IsRoadblockUnlocked(roadblockId);
    }

    private string LastRoadblockIdNeedPass(int level) {
        string roadblockId = null;
        // Scans unlockLevels in order and stops at the first entry whose level is not below the
        // given level, so entries must be sorted by ascending level. For example, with entries at
        // 10 and 20, level 15 returns the first id, level 25 the second, and level 10 returns
        // null.
        foreach (KeyValuePair<string, int> kvp in Roadblock.unlockLevels) {
            if (kvp.Value < level) {
                roadblockId = kvp.Key;
            } else {
                break;
            }
        }
        return roadblockId;
    }

    private MapRoadblock FindRoadblock(string roadblockId) {
        foreach (MapRoadblock roadblock in roadblocks) {
            // The first match by id wins, and the method returns null when nothing matches.
            if (roadblock.roadblockId == roadblockId) return roadblock;
        }
        return null;
    }

    private void LocateTheRoadblock(MapRoadblock roadblock, bool openPopup, bool withAnimation = false, float delay = 0f) {
        // Uses the same scroll target and tween timing as LocateTheLevelPoint. The finish callback
        // receives openPopup, then roadblockId.
        float newScrollPos = -roadblock.transform.localPosition.y * scrollScale;
        if (withAnimation) {
            // Send action event
            MapActionStart();
            // Start scroll locate animation
            _scrollYForAnim = scrollPos;
            newScrollPos = TrimScrollPos(newScrollPos);
            float animTime = Mathf.Clamp(Mathf.Abs(newScrollPos - scrollPos) / 10f, 0.5f, 2f);
            HOTween.To(
                this,
                animTime,
                new TweenParms()
                    .Delay(delay)
                    .Prop("_scrollYForAnim", newScrollPos)
                    .Ease(EaseType.EaseInOutSine)
                    .OnUpdate(OnRoadblockLocateAnimUpdate)
                    .OnComplete(OnRoadblockLocateAnimDidFinish, openPopup, roadblock.roadblockId)
            );
        } else {
            SetScroll(newScrollPos, false);
            if (openPopup) {
                // The popup opens after 0.5 seconds while OnMapReady runs at once, so the map is
                // ready before the popup appears.
                StartCoroutine(ShowRoadblockPopup(roadblock.roadblockId, 0.5f));
            }
            OnMapReady();
        }
    }

    private void OnRoadblockLocateAnimUpdate() {
        SetScroll(_scrollYForAnim, true);
    }

    private void OnRoadblockLocateAnimDidFinish(TweenEvent data) {
        // End action event
        MapActionDidFinish();
        // Unlock control
        if (!isScreenLocked && !isPopupLayerVisible) {
            SetInputEnabled(true);
        }
        bool openPopup = (bool)data.parms[0];
        string roadblockId = (string)data.parms[1];
        if (openPopup) {
            // The popup delay here is 0.25 seconds, against 0.5 seconds on the instant path.
            StartCoroutine(ShowRoadblockPopup(roadblockId, 0.25f));
        }
        OnMapReady();
    }

    // -------------------------------------------------------------------
    // Roadblock Visible/Invisible Callbacks
    // -------------------------------------------------------------------

    public void OnRoadblockVisible(MapRoadblock roadblock) {
        visibleRoadblocks.Add(roadblock);
        // Takes the current input state and, outside a darkness tween, the current tint, just like
        // OnPointVisible.
        roadblock.isActive = inputEnabled;
        if (!isDarknessAnimPlaying) {
            roadblock.color = Color.Lerp(
                Color.white,
                ninjaModeDarknessColor,
                _darknessAmount / ninjaModeDarknessAmount
            );
        }
    }

    public void OnRoadblockInvisible(MapRoadblock roadblock) {
        visibleRoadblocks.Remove(roadblock);
    }

    IEnumerator ShowLevelStartPopup(LevelMode levelMode, int level, float delay) {
        // Input is disabled before the delay, so no tap or drag lands while waiting. Re-enabling
        // is left to the popup-layer or locate handlers.
        SetInputEnabled(false);
        yield return new WaitForSeconds(delay);
        ShowLevelStartPopup(level);
    }

    void ShowLevelStartPopup(int level) {
        // Builds the popup through PopupManager and shows it immediately.
        Popup levelStartPopup = PopupManager.CreateLevelStartPopup(level);
        levelStartPopup.Show(true, true);
    }

    IEnumerator ShowRoadblockPopup(string roadblockId, float delay) {
        SetInputEnabled(false);
        yield return new WaitForSeconds(delay);
        ShowRoadblockPopup(roadblockId);
    }

    // Behaviours
    void ShowRoadblockPopup(string roadblockId) {
        Popup roadblockPopup = PopupManager.CreateRoadblock(roadblockId);
        roadblockPopup.Show(true, true);
    }

    /// <summary>
    /// Every scroll change passes through here. It trims to the padding limits, moves the
    /// container, picks the nearest piece index, updates the loaded pieces and places the end
    /// cloud.
    /// </summary>
    private void SetScroll(float y, bool asyncLoad = true) {
        // Do not get out of range
        y = TrimScrollPos(y);
        // Save new position
        scrollPos = mainContainerPos.y = y;
        // Update
        mainContainer.localPosition = mainContainerPos;
        // Update index
        int newIndex = (int)(-scrollPos / realPieceHeight + 0.5f);
        // The index rounds to the nearest piece. For example, scroll -19.2 with a piece height of
        // 12.8 gives 1.5 + 0.5 = 2.
        ClosestIndex(newIndex, asyncLoad);
        // Update end cloud
        int cloudIndex = (pieces.Count - 2);
        // The end cloud exists only while the index is within the last two pieces. It is created
        // from the asset manager when first needed and destroyed when scrolling back down.
        if (newIndex >= cloudIndex) {
            if (endCloud == null) {
                endCloud = Instantiate(_assetManager.GetGameObject("Map End Cloud")).transform;
                endCloud.parent = mainContainer;
            }
            // The cloud's y moves endCloudSpeedFactor times as fast as the scroll relative to
            // scrollMin, measured in world space from half the screen height.
            endCloudPosition.y = Device.orthoScreenHeight * 0.5f - (scrollMin - scrollPos) * endCloudSpeedFactor;
            endCloud.position = endCloudPosition;
        } else if (endCloud != null && newIndex < cloudIndex) {
            Destroy(endCloud.gameObject);
            endCloud = null;
        }
    }

    private float TrimScrollPos(float pos) {
        // The hard limit is each bound plus scrollOffScreenPadding, which is the same range the
        // fling and drag can reach.
        if (pos > scrollMax + scrollOffScreenPadding) {
            pos = scrollMax + scrollOffScreenPadding;
        } else if (pos < scrollMin - scrollOffScreenPadding) {
            pos = scrollMin - scrollOffScreenPadding;
        }
        return pos;
    }

    private void ClosestIndex(int index, bool asyncLoad) {
        // Skip if index is same
        if (currentPieceIndex != index) {
            // Keeps exactly the pieces at index-1, index and index+1 loaded, and unloads every
            // other piece that is ready.
            currentPieceIndex = index;

            for (int i = 0; i < pieces.Count; i++) {
                if (index == (i - 1) || index == i || index == (i + 1)) {
                    if (!pieces[i].isReady) {
                        pieces[i].Load(asyncLoad);
                    }
                }else{
                    if (pieces[i].isReady) {
                        pieces[i].Unload(false);
                    }
                }
                
            }
        }
    }

    /// <summary>
    /// stopBackAnimation also cancels a running scroll-back. Drag samples are cleared in either
    /// case.
    /// </summary>
    void StopScroll(bool stopBackAnimation = false) {
        isScrollAnimPlaying = false;
        isEnterOffsetZone = false;
        if (stopBackAnimation) {
            isScrollBack = false;
        }
        ClearDeltaPos();
    }

    void OnDragStart(Gesture gesture) {
        // Block user input if needed
        if (!inputEnabled) return;

        // A new touch cancels any fling and scroll-back, so the finger takes over from the current
        // position.
        isScrollBack = false;
        isScrollAnimPlaying = false;
        isEnterOffsetZone = false;
        // Release button
        ReleaseMapPoint();
        // Clear delta pos array
        ClearDeltaPos();
    }

    void OnDragEnd(Gesture gesture) {
        // Block user input if needed
        if (!inputEnabled) return;

        // The last sample is pixels per second since the previous drag event, and a zero delta
        // adds an empty slot.
        float y = gesture.deltaPosition.y;

        // Add last delta
        float lastDelta = (y != 0f) ? (y / (Time.time - dragTime)) : 0f;
        // The average pixel speed then becomes world speed at orthoSize2 / Screen.height units per
        // pixel, capped at scrollMaxSpeed. For example, a view height of 10 on a 1920-pixel screen
        // turns 1920 pixels per second into 10 units per second.
        AddDeltaPos(lastDelta);

        // Calculate new direction and speed
        scrollSpeed = orthoSize2 * (GetAvarageDeltaPos() / Screen.height);
        // Check max speed
        if (scrollSpeed > scrollMaxSpeed) {
            scrollSpeed = scrollMaxSpeed;
        } else if (scrollSpeed < -scrollMaxSpeed) {
            scrollSpeed = -scrollMaxSpeed;
        }
        // Start move animation
        isScrollAnimPlaying = true;

        // Release button
        ReleaseMapPoint();
    }

    void OnDrag(Gesture gesture) {
        // Block user input if needed
        if (!inputEnabled) return;

        float y = gesture.deltaPosition.y;
        
        float time = Time.time;
        // Speed in pixels per second since the last drag event. dragTime is updated afterwards so
        // the next sample measures its own interval.
        float deltaPos = (y != 0f) ? (y / (time - dragTime)) : 0f;
        AddDeltaPos(deltaPos);
        dragTime = time;

        // Finger delta in pixels maps to world units the same way as in OnDragEnd.
        float newScrollPos = scrollPos + orthoSize2 * (y / Screen.height);
        if (newScrollPos > scrollMax || scrollPos < scrollMin) {
            float diff = 0f;
            if (newScrollPos > scrollMax) {
                diff = newScrollPos - scrollMax;
            } else {
                diff = scrollMin - scrollPos;
            }
            // Rubber band: movement is damped by how deep into the padding it goes, then
            // multiplied by 0.75. Halfway into the padding, only 0.375 of the finger motion
            // applies, and at full depth none does.
            float per = Mathf.Clamp(diff / realScrollOffScreenPadding, 0f, 1f);
            newScrollPos = scrollPos + orthoSize2 * (y / Screen.height) * (1f - per) * 0.75f;
        }
        SetScroll(newScrollPos);
    }

    // -------------------------------------------------------------------
    // Delta Pos Behaviours
    // -------------------------------------------------------------------
    private void CreateDeltaPos() {
        // Created once in Awake. The array length must equal dragDeltaPosCount, which the other
        // helpers loop over.
        dragDeltaPos = new float[dragDeltaPosCount];
    }

    private void AddDeltaPos(float pos) {
        dragDeltaPos[dragDeltaPosIndex] = pos;
        // The write index wraps at dragDeltaPosCount, so the last dragDeltaPosCount samples are
        // kept.
        if (++dragDeltaPosIndex == dragDeltaPosCount) {
            dragDeltaPosIndex = 0;
        }
    }

    private void ClearDeltaPos() {
        dragDeltaPosIndex = 0;
        for (int i = 0; i < dragDeltaPosCount; i++) {
            dragDeltaPos[i] = 0f;
        }
    }

    /// <summary>
    /// Averages only the non-zero samples and returns 0 when all are empty, so a touch with no
    /// motion produces no fling.
    /// </summary>
    private float GetAvarageDeltaPos() {
        float deltaPos = 0f;
        int deltaPosCount = 0;
        for (int i = 0; i < dragDeltaPosCount; i++) {
            // Skip empty position
            if (dragDeltaPos[i] == 0f) continue;

            deltaPos += dragDeltaPos[i];
            deltaPosCount++;
        }
        return deltaPosCount == 0 ? 0f : (deltaPos / deltaPosCount);
    }

    // -------------------------------------------------------------------
    // Input Behaviours
    // -------------------------------------------------------------------
    public void SetInputEnabled(bool enabled) {
        // Returns early for the same value. Otherwise only the currently visible points and
        // roadblocks are switched, and later ones pick up the state in their visibility callbacks.
        if (inputEnabled == enabled) {
            return;
        }
        // Save value
        inputEnabled = enabled;
        // Update map point buttons
        foreach (MapPoint point in visiblePoints) {
            point.isActive = enabled;
        }
        // Update roadblock buttons
        foreach (MapRoadblock roadblock in visibleRoadblocks) {
            roadblock.isActive = enabled;
        }
    }

    // -------------------------------------------------------------------
    // Social Behaviours
    // -------------------------------------------------------------------
    private void UpdateFriendAvatars() {
        // Clear previous avatars
        ClearFriendAvatars();

        // Check if is there any friends
        List<SocialManager.FriendProfile> friendProfiles = socialManager.friendProfiles;
        // Old avatars are always cleared first, so an empty or missing friend list leaves the map
        // with none.
        if (friendProfiles == null || friendProfiles.Count == 0) return;

        // Filter friends by level
        Dictionary<int, List<SocialManager.FriendProfile>> filteredFriends = new Dictionary<int, List<SocialManager.FriendProfile>>();
        foreach (SocialManager.FriendProfile friend in friendProfiles) {
            // The level is the friend's level in the current mode. Zero or less means no avatar is
            // made.
            int friendLevel = currentLevelMode == LevelMode.Casual ? friend.hclCasual : friend.hclNinja;
            if (friendLevel <= 0) continue;
            if (!filteredFriends.ContainsKey(friendLevel)) {
                filteredFriends.Add(friendLevel, new List<SocialManager.FriendProfile>());
            }
            filteredFriends[friendLevel].Add(friend);
        }

        // Render and place avatars
        foreach (KeyValuePair<int, List<SocialManager.FriendProfile>> kvp in filteredFriends) {
            int level = kvp.Key;
            List<SocialManager.FriendProfile> profiles = kvp.Value;
            float screenHalfWidth = Device.orthoScreenWidth * 0.5f;
            for (int i = 0; i < profiles.Count; i++) {
                SocialManager.FriendProfile friendProfile = profiles[i];
                MapPlayerAvatar friendAvatar = Instantiate(playerAvatarPrefab).GetComponent<MapPlayerAvatar>();
                friendAvatar.Init(level, currentLevelMode, friendProfile.facebookId);
                Transform avatarTransform = friendAvatar.transform;
                avatarTransform.parent = friendsContainer;
                avatarTransform.localScale = Vector3.one;
                Vector3 avatarPosition = points[level - 1].transform.position;
                // An avatar goes right (+1) when its point is left of x 0 or more than 1.5 units
                // from screenHalfWidth; otherwise it goes left.
                int placement = (avatarPosition.x < 0 || screenHalfWidth - avatarPosition.x > 1.5f) ? 1 : -1;
                // Each further avatar at the same point shifts 0.075 further outward and upward
                // and 0.01 in z. For example, the third (i 2) sits 0.8 sideways and 0.225 up at z
                // -0.01, and the loop stops after three per level.
                avatarPosition.x += (0.65f + (i * 0.075f)) * placement;
                avatarPosition.y += (0.075f + (i * 0.075f));
                avatarPosition.z = (-0.03f + (i * 0.01f));
                avatarTransform.position = avatarPosition;
                friendsAvatars.Add(friendAvatar);
                // Do not load more than 3 avatar per point
                if (i == 2) break;
            }
        }
    }

    private void ClearFriendAvatars() {
        // Destroys every avatar object, then empties the list so a rebuild starts clean.
        if (friendsAvatars.Count == 0) return;
        foreach (MapPlayerAvatar avatar in friendsAvatars) {
            Destroy(avatar.gameObject);
        }
        friendsAvatars.Clear();
    }

    // -------------------------------------------------------------------
    // Listeners
    // -------------------------------------------------------------------
    private void OnPopupLayerVisible() {
        // The popup layer blocks input and halts any fling, but it leaves a scroll-back running.
        isPopupLayerVisible = true;
        SetInputEnabled(false);
        StopScroll();
    }

    private void OnPopupLayerInvisible() {
        isPopupLayerVisible = false;
        // Input returns only if no screen lock is active.
        if (!isScreenLocked) {
            SetInputEnabled(true);
        }
        StopScroll();

        // New level unlock animation
        if (willShowNewLevelUnlockAnim) {
            // The unlock animation deferred by OnRoadblockUnlocked plays here, unless the current
            // level has become blocked again.
            willShowNewLevelUnlockAnim = false;
            if (!IsLevelBlocked(dataManager.currentLevel)) {
                StartCoroutine(ShowUnlockAnim(points[dataManager.currentLevel - 1], false, 0f));
            }
        }
    }

    private void OnMapReady() {
        // Every successful locate path ends here. The ready callback fires each time, then any
        // deferred data change is applied.
        isMapReady = true;
        if (readyCallbackReceiver != null && readyCallbackMethodName != null) {
            readyCallbackReceiver.SendMessage(readyCallbackMethodName);
        }
        CheckUserDataUpdates();
    }

    private void MapActionStart() {
        // The null check is needed because a static event with no subscribers is null.
        if (OnMapActionStart != null) {
            OnMapActionStart();
        }
    }

    private void MapActionDidFinish() {
        if (OnMapActionDidFinish != null) {
            OnMapActionDidFinish();
        }
    }

    /// <summary>
    /// The screen lock and the popup layer both gate input, and each unlock handler checks the
    /// other flag before re-enabling.
    /// </summary>
    void OnScreenLock() {
        isScreenLocked = true;
        SetInputEnabled(false);
    }

    void OnScreenUnlock() {
        isScreenLocked = false;
        if (!isPopupLayerVisible) {
            SetInputEnabled(true);
        }
    }

    // Social Execution
    void OnFriendListUpdated() {
        UpdateFriendAvatars();
    }

    // DataManager Execution
    private void OnUserChanged(string playerId, UserData userData) {
        // Applies the change now only when the map is ready and no darkness tween is running.
        // Otherwise it marks the data dirty for CheckUserDataUpdates.
        if (isMapReady && !isDarknessAnimPlaying) {
            UserLevelStatusChanged(userData);
        } else {
            isUserLevelStatusDirty = true;
        }
    }

    private void OnUserLevelStatusChanged(LevelMode levelMode, UserData userData) {
        // Changes for the other level mode are ignored.
        if (levelMode != currentLevelMode) return;
        if (isMapReady && !isDarknessAnimPlaying) {
            UserLevelStatusChanged(userData);
        } else {
            isUserLevelStatusDirty = true;
        }
    }

    void OnRoadblockUnlocked(LevelMode levelMode, string aRoadblockId) {
        if (currentLevelMode != levelMode) return;
        // Auto update if can be unlocked last level
        int level = dataManager.currentLevel;
        // If the current level's point is still disabled but no longer blocked, the unlock
        // animation plays now, or after the popup layer closes.
        if (points[level - 1].isDisabled && !IsLevelBlocked(level)) {
            if (isPopupLayerVisible) {
                // Will show animation after popupLayer is completely closed
                willShowNewLevelUnlockAnim = true;
            } else {
                StartCoroutine(ShowUnlockAnim(points[dataManager.currentLevel - 1], false, 0f));
            }
        }
    }

    void OnLevelDataChanged() {
        UpdateMap();
    }

    /**
     * Check if user progress changed and update map if needed.
     */
    private void CheckUserDataUpdates() {
        // The flag is cleared before the update, because UserLevelStatusChanged can start SetMap,
        // which later calls back here through OnMapReady.
        if (isUserLevelStatusDirty) {
            isUserLevelStatusDirty = false;
            UserLevelStatusChanged(dataManager.userData);
        }
    }

    private void UserLevelStatusChanged(UserData userData) {
        // A mode change rebuilds the map for the new mode. A changed last finished level re-runs
        // SetMap with -1, which falls back to the current level, with animation. Otherwise the map
        // gets a plain refresh.
        if (currentLevelMode != userData.currentLevelMode) {
            SwitchLevelMode(userData.currentLevelMode);
        } else if (lastFinishedLevel != userData.LastFinishedLevel(currentLevelMode)) {
            SetMap(-1, false, true, 0f);
        } else {
            UpdateMap();
        }
        // Cached after the branch so the next change compares against this state.
        lastFinishedLevel = userData.LastFinishedLevel(currentLevelMode);
        // A pending unlock animation is dropped when its point is already enabled or the level is
        // still blocked.
        if (willShowNewLevelUnlockAnim) {
            // Will cancel new level animation if needed variables updated 
            // i.e. coming from another scene
            if (!points[dataManager.currentLevel - 1].isDisabled || IsLevelBlocked(dataManager.currentLevel)) {
                willShowNewLevelUnlockAnim = false;
            }
        }
    }

    // -------------------------------------------------------------------
    // Unity Life Cycle
    // -------------------------------------------------------------------

    void OnEnable() {
        // Add listeners
        SubscribeEvents();
    }

    void OnDisable() {
        // Resets to no darkness without a tween before unsubscribing, so the ramp is off while the
        // map is disabled.
        SetDarkness(0f, false);
        // Remove listeners
        UnsubscribeEvents();
    }

    /// <summary>
    /// Unsubscribing again after OnDisable does nothing harmful, because removing a handler that is
    /// not in a C# event's list has no effect.
    /// </summary>
    void OnDestroy() {
        // Remove listeners
        UnsubscribeEvents();
    }

    private void SubscribeEvents() {
        // Drag
        EasyTouch.On_Drag += OnDrag;
        EasyTouch.On_DragStart += OnDragStart;
        EasyTouch.On_DragEnd += OnDragEnd;
        // Swipe events use the same handlers as drag events, so both gestures scroll the map and
        // feed the same speed samples.
        EasyTouch.On_Swipe += OnDrag;
        EasyTouch.On_SwipeStart += OnDragStart;
        EasyTouch.On_SwipeEnd += OnDragEnd;
        // Popup Layer
        EventManager.OnPopupLayerVisible += OnPopupLayerVisible;
        EventManager.OnPopupLayerInvisible += OnPopupLayerInvisible;
        // DataManager
        EventManager.OnUserChanged += OnUserChanged;
        // Data events route through the ready and dirty-flag checks in the handlers above.
        EventManager.OnUserLevelStatusChanged += OnUserLevelStatusChanged;
        EventManager.OnLevelDataChanged += OnLevelDataChanged;
		EventManager.OnRoadblockUnlocked += OnRoadblockUnlocked;
        // GameSparks
        GSEventManager.OnScreenLock += OnScreenLock;
        GSEventManager.OnScreenUnlock += OnScreenUnlock;
        GSEventManager.OnFriendsListUpdated += OnFriendListUpdated;
    }

    /// <summary>
    /// Mirrors SubscribeEvents. Every handler added there must be removed here, or the static
    /// events keep referencing this component.
    /// </summary>
    private void UnsubscribeEvents() {
        // Drag
        EasyTouch.On_Drag -= OnDrag;
        EasyTouch.On_DragStart -= OnDragStart;
        EasyTouch.On_DragEnd -= OnDragEnd;
        EasyTouch.On_Swipe -= OnDrag;
        EasyTouch.On_SwipeStart -= OnDragStart;
        EasyTouch.On_SwipeEnd -= OnDragEnd;
        // Popup Layer
        EventManager.OnPopupLayerVisible -= OnPopupLayerVisible;
        EventManager.OnPopupLayerInvisible -= OnPopupLayerInvisible;
        // DataManager
        EventManager.OnUserChanged -= OnUserChanged;
        EventManager.OnUserLevelStatusChanged -= OnUserLevelStatusChanged;
        EventManager.OnLevelDataChanged -= OnLevelDataChanged;
		EventManager.OnRoadblockUnlocked -= OnRoadblockUnlocked;
        // GameSparks
        GSEventManager.OnScreenLock -= OnScreenLock;
        GSEventManager.OnScreenUnlock -= OnScreenUnlock;
        GSEventManager.OnFriendsListUpdated -= OnFriendListUpdated;
    }
}
