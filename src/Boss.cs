/*
 * Holds the shared boss logic: hit points, a damage state from 0 to 3, and a countdown that fires
 * DoAction for subclasses to override. Init must follow Awake, since it hands the sound manager to
 * the BossAnimator fetched there, and it then loads hit points and per-state timing arrays through
 * SetSettings. Hit and Heal both go through SetHitPoint, which clamps the value, updates the state
 * and may shorten the countdown. Game events from EventManager start, stop and reset the boss, and
 * the subscriptions follow OnEnable and OnDisable.
 */
using UnityEngine;
using I2.Loc;

public class Boss : MonoBehaviour
{
    /// <summary>
    /// Highest state index, so each per-state array must hold at least maxBossState + 1 entries.
    /// </summary>
    protected const int maxBossState = 3;

    protected GameController gameController;
    protected SliceBar lifeBar;
    protected AssetManager assetManager;
    protected GameSoundManager soundManager;
    protected BossAnimator bossAnimator;

    protected float actionTime;
    protected int actionCount;
    
    protected bool isPlaying;
    protected bool isActionEnabled;

    protected BossType _type;
    protected int _level;
    protected float _hitPoint;
    protected float _totalHitPoint;
    
    /// <summary>
    /// Damage state set in SetHitPoint: 0 above 75% of total hit points, down to 3 at 25% or less
    /// while above zero; it indexes the three arrays below.
    /// </summary>
    protected int bossState;
    protected float [] actionTimeMax;
    protected float [] actionTimeMin;
    /// <summary>
    /// Per-state chance in [0, 1] that the first action fires at once when the state changes.
    /// </summary>
    protected float [] actionOnceRatio;

    public int level
    {
        get { return _level; }
    }

    public float hitPoint
    {
        get { return _hitPoint; }
    }

    public float originalHitPoint
    {
        get { return _totalHitPoint; }
    }



    #region MonoBehaviour Methods

    protected virtual void Awake()
    {
        bossAnimator = GetComponent<BossAnimator>();
    }

    public virtual void Init(LevelBossData levelBossData, GameController controller, SliceBar bossLifebar)
    {
        _type = levelBossData.type;
        _level = levelBossData.level;
        gameController = controller;
        assetManager = controller.assetManager;
        lifeBar = bossLifebar;
        soundManager = bossAnimator.soundManager = gameController.soundManager;
        lifeBar.gameObject.SetActive(true);
        // Settings come from the boss type and level, and the level data can override hit points
        // in SetSettings.
        SetSettings(levelBossData, DataManager.Instance.GetBoss(_type).GetBossSettings(_level));
    }

    protected virtual void Start ()
    {
    }

    protected virtual void Update ()
    {
        if (!isPlaying || !isActionEnabled)
            return;

        var scaledDeltaTime = Time.deltaTime;
        // While actionTime is at or below zero, DoAction is called on every frame, so an override
        // must restart the timer or clear isActionEnabled.
        if (actionTime > 0f)
            actionTime -= scaledDeltaTime;
        else
            DoAction();
    }

    protected virtual void DoAction()
    {
    }

    protected virtual void StartAttackMode()
    {
        gameController.levelStats.BossAttacked(_type);
    }

    protected virtual float GetActionTime()
    {
        // Float Random.Range may return either bound, and bossState picks the window: min 2 and
        // max 4 in the current state give a delay from 2 to 4 seconds.
        return Random.Range(actionTimeMin[bossState], actionTimeMax[bossState]);
    }

    #endregion
    
    #region Hit, Heal, ...
    
    protected virtual void SetSettings(LevelBossData levelBossData, BossData.BossSettings bossSettings)
    {
        float [] arr = null;

        // HitPoint
        if (bossSettings.hitPoint > 0f)
            _totalHitPoint = _hitPoint = levelBossData.hp > 0 ? levelBossData.hp : bossSettings.hitPoint;
        else
            Debug.LogError("BOSS ERROR: Hit Point ayarlarinda bir sorun var!");
        // Action Time Max
        arr = bossSettings.actionTimeMax;
        // Length must exceed maxBossState, so 4 or more entries, letting every state from 0 to 3
        // be indexed.
        if (arr != null && arr.Length > maxBossState)
            actionTimeMax = Ixtefen.Utils.CopyArray(ref arr);
        else
            Debug.LogError("BOSS ERROR: ActionTimeMax ayarlarinda bir sorun var!");
        // Action Time Min
        arr = bossSettings.actionTimeMin;
        if (arr != null && arr.Length > maxBossState)
            actionTimeMin = Ixtefen.Utils.CopyArray(ref arr);
        else
            Debug.LogError("BOSS ERROR: ActionTimeMin ayarlarinda bir sorun var!");
        // Action Once Hit Point Ratio
        arr = bossSettings.actionOnceRatio;
        if (arr != null && arr.Length > maxBossState)
            actionOnceRatio = Ixtefen.Utils.CopyArray(ref arr);
        else
            actionOnceRatio = new float [maxBossState+1];
    }

    public void Hit(float damage, float slicePower)
    {
        SetHitPoint(_hitPoint - damage);

        var percentage = _hitPoint / _totalHitPoint;
        // Percentage is current over total, e.g. 30 of 120 gives 0.25, and slicePower goes to the
        // bar along with it.
        lifeBar.SetPercentage(percentage, slicePower);

        // animation
        bossAnimator.Hit(percentage);
    }
    
    public void Heal(float amount)
    {
        SetHitPoint(_hitPoint + amount);

        var percentage = _hitPoint / _totalHitPoint;
        lifeBar.SetPercentage(percentage, 0f);
        
        // animation
        bossAnimator.Heal(percentage);
    }

    protected void SetHitPoint(float hitPoint)
    {
        hitPoint = Mathf.Clamp(hitPoint, 0f, _totalHitPoint);
        // An unchanged value, such as a hit at zero or a heal at full health, returns here with no
        // callback and no state change.
        if (hitPoint == _hitPoint)
            return;

        var change = hitPoint - _hitPoint;
        _hitPoint = hitPoint;

        OnChangeBossHitPoint(change);

        // sets the boss state
        int newState = 0;
        // Example with 100 total: 80 gives state 0, 60 gives 1, 40 gives 2, and 25 gives 3 because
        // each bound is strict.
        if (_hitPoint > _totalHitPoint * 0.75f)
            newState = 0;
        else if (_hitPoint > _totalHitPoint * 0.5f)
            newState = 1;
        else if (_hitPoint > _totalHitPoint * 0.25f)
            newState = 2;
        else if (_hitPoint > 0f)
            newState = 3;

        // Boss state has changed ?
        if (newState != bossState)
        {
            bossState = newState;
            OnChangeBossState();
        }
    }

    protected virtual void OnChangeBossHitPoint(float change)
    {

    }

    protected virtual void OnChangeBossState()
    {
        if (!isActionEnabled)
            return;

        // Attack once mode
        if (actionCount == 0 
            & actionOnceRatio[bossState] > Random.Range(0f, 1f))
        {
            actionTime = 0f;
        }
        else
        {
            // Otherwise the countdown is only ever shortened to a fresh delay for the new state,
            // never lengthened.
            var newTime = GetActionTime();
            if (actionTime > newTime)
                actionTime = newTime;
        }
    }

    #endregion

    #region Localization

    public static BossType GetType(string type)
    {
       BossType result = BossType.None;
        try 
        { 
            // Enum.Parse is case-sensitive and also accepts numeric strings; null or unknown names
            // throw and leave None as the result.
            result = (BossType)System.Enum.Parse(typeof(BossType), type); 
        } 
        catch (System.Exception ) 
        { 
        }
        return result;
    }

    #endregion

    #region Events

    protected virtual void OnGameStart()
    {
        isPlaying = true;
    }
    
    protected virtual void Reset()
    {
        isPlaying = false;
        // Restores full health and state 0, and clears the action count so attack-once mode can
        // trigger again.
        _hitPoint = _totalHitPoint;
        bossState = 0;
        actionCount = 0;
        actionTime = 0f;
        bossAnimator.Reset();
    }

    protected virtual void OnGameOver()
    {
        isPlaying = false;
    }

    protected virtual void OnLevelComplete()
    {
        isPlaying = false;
    }

    protected virtual void OnShapeSliced(float slicePercentage)
    {
    }

    public static string GetLocalizedName(BossType type)
    {
        if (type == BossType.Smoke)
            return LocalizationManager.GetTermTranslation("BOSS/SMOKE_BOMBER");
        if (type == BossType.Iron)
            return LocalizationManager.GetTermTranslation("BOSS/IRON_KING");
        if (type == BossType.Time)
            return LocalizationManager.GetTermTranslation("BOSS/TIME_BENDER");
        return null;
    }

    public static string GetLocalizedInfo(BossType type)
    {
        if (type == BossType.Smoke)
            return LocalizationManager.GetTermTranslation("BOSS/SMOKE_BOMBER_TEXT");
        if (type == BossType.Iron)
            return LocalizationManager.GetTermTranslation("BOSS/IRON_KING_TEXT");
        if (type == BossType.Time)
            return LocalizationManager.GetTermTranslation("BOSS/TIME_BENDER_TEXT");
        return null;
    }

    #endregion
    
    #region EventSystem

    protected virtual void OnEnable()
    {
        RegisterEvents();
    }

    protected virtual void OnDisable()
    {
        UnregisterEvents();
    }

    protected virtual void OnDestroy()
    {
        // Removing a handler that is not subscribed is a no-op for C# events, so unsubscribing
        // again after OnDisable does no harm.
        UnregisterEvents();
    }

    protected virtual void RegisterEvents()
    {
        // Each handler added here needs a matching removal in UnregisterEvents, or a disabled boss
        // would still receive events.
        EventManager.OnGameStart += OnGameStart;
        EventManager.OnGameReset += Reset;
        EventManager.OnGameOver += OnGameOver;    
        EventManager.OnLevelComplete += OnLevelComplete;
        EventManager.OnShapeSliced += OnShapeSliced;
    }

    protected virtual void UnregisterEvents()
    {
        EventManager.OnGameStart -= OnGameStart;
        EventManager.OnGameReset -= Reset;
        EventManager.OnGameOver -= OnGameOver;    
        EventManager.OnLevelComplete -= OnLevelComplete;
        EventManager.OnShapeSliced -= OnShapeSliced;
    }

    #endregion
}
