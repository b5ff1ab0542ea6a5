using System.Collections.Generic;

/// <summary>
/// What happened in the level being played: time, slashes, combos, objects hit and sliced, bonuses,
/// boosters and boss attacks. Created with the level and sent to analytics when it ends.
/// </summary>
public class LevelStats
{
	private float _levelTime;
	private int _slashCount;
	private float _shapePercentage = 1f;
	private int _maxCombo;
	private int _combo;
	private float _lastComboSliceTime;
	private int _visibleCloudCount;

	private float _comboMinSlicePercent;
	private float _comboTimeOut;

	private Dictionary<string, int> _collidedObjects = new Dictionary<string, int>();
	private Dictionary<string, int> _slicedObjects = new Dictionary<string, int>();
	private Dictionary<BonusType, int> _bonusThrowCounts = new Dictionary<BonusType, int>();
	private Dictionary<BonusType, int> _bonusUseCounts = new Dictionary<BonusType, int>();
	private Dictionary<BonusType, int> _bonusMissCounts = new Dictionary<BonusType, int>();
	private Dictionary<BoosterType, int> _boosterUseCounts = new Dictionary<BoosterType, int>();
	private Dictionary<BossType, int> _bossAttackCounts = new Dictionary<BossType, int>();

	public int remaingSlashCount;
	public BonusType activeBonusWhenLevelComplete;
	public BoosterType activeBoosterWhenLevelComplete;

	public LevelStats()
	{
		BasicGameSettings settings = DataManager.Instance.basicSettings;
		_comboMinSlicePercent = settings.comboMinSlicePercent;
		_comboTimeOut = settings.comboTimeOutInSeconds;

		EventManager.OnCloudEnterScreen += OnCloudEnterScreen;
		EventManager.OnCloudExitScreen += OnCloudExitScreen;
		EventManager.OnGameReset += OnGameReset;
	}

	public float levelTime
	{
		get { return _levelTime; }
	}

	/// <summary>
	/// The play time when the level was completed; the time stops with the game.
	/// </summary>
	public float levelCompleteTime
	{
		get { return _levelTime; }
	}

	public int slashCount
	{
		get { return _slashCount; }
	}

	/// <summary>
	/// The share of the shape left after the last slash, 0..1.
	/// </summary>
	public float shapePercentage
	{
		get { return _shapePercentage; }
	}

	/// <summary>
	/// The longest run of slashes that each cut at least comboMinSlicePercent and came within
	/// comboTimeOutInSeconds of the previous one; a run counts from two slashes.
	/// </summary>
	public int maxCombo
	{
		get { return _maxCombo; }
	}

	public bool isCloudVisible
	{
		get { return _visibleCloudCount > 0; }
	}

	public Dictionary<string, int> collidedObjects
	{
		get { return _collidedObjects; }
	}

	public void Update(float deltaTime)
	{
		_levelTime += deltaTime;
	}

	public void CollidedWithObject(string name, int count)
	{
		Add(_collidedObjects, name, count);
	}

	public void ObjectSliced(string name, int count)
	{
		Add(_slicedObjects, name, count);
	}

	public void ShapeSliced(int slicesCount, float slicePercentage, float shapePercent)
	{
		_slashCount++;
		_shapePercentage = shapePercent;

		if (slicePercentage < _comboMinSlicePercent)
		{
			_combo = 0;
			return;
		}

		_combo = (_combo > 0 && _levelTime - _lastComboSliceTime <= _comboTimeOut) ? _combo + 1 : 1;
		_lastComboSliceTime = _levelTime;
		if (_combo > 1 && _combo > _maxCombo)
			_maxCombo = _combo;
	}

	public void BonusThrowed(BonusType type)
	{
		Add(_bonusThrowCounts, type, 1);
	}

	public void BonusUsed(BonusType type)
	{
		Add(_bonusUseCounts, type, 1);
	}

	public void BonusMissed(BonusType type)
	{
		Add(_bonusMissCounts, type, 1);
	}

	public void BoosterUsed(BoosterType type)
	{
		Add(_boosterUseCounts, type, 1);
	}

	public void BossAttacked(BossType type)
	{
		Add(_bossAttackCounts, type, 1);
	}

	public int GetTotalBonusThrowCount()
	{
		return Sum(_bonusThrowCounts);
	}

	public int GetTotalBonusUseCount()
	{
		return Sum(_bonusUseCounts);
	}

	public int GetTotalBoosterUseCount()
	{
		return Sum(_boosterUseCounts);
	}

	public int GetBossAttackCount(BossType type)
	{
		int count;
		return _bossAttackCounts.TryGetValue(type, out count) ? count : 0;
	}

	/// <summary>
	/// Logs the level's numbers to analytics. The level is over, so the stats stop listening.
	/// </summary>
	public void SendStatistics()
	{
		EventManager.OnCloudEnterScreen -= OnCloudEnterScreen;
		EventManager.OnCloudExitScreen -= OnCloudExitScreen;
		EventManager.OnGameReset -= OnGameReset;

		AnalyticsManager.LogEvent("Gameplay:Stats:Time", _levelTime);
		AnalyticsManager.LogEvent("Gameplay:Stats:SlashCount", _slashCount);
		AnalyticsManager.LogEvent("Gameplay:Stats:BonusUseCount", GetTotalBonusUseCount());
		AnalyticsManager.LogEvent("Gameplay:Stats:BoosterUseCount", GetTotalBoosterUseCount());
		foreach (KeyValuePair<string, int> pair in _collidedObjects)
			AnalyticsManager.LogEvent("Gameplay:Stats:Collided:" + pair.Key, pair.Value);
	}

	/// <summary>
	/// A restart or a refresh starts the level over; the clouds on screen stay.
	/// </summary>
	private void OnGameReset()
	{
		_levelTime = 0f;
		_slashCount = 0;
		_shapePercentage = 1f;
		_maxCombo = 0;
		_combo = 0;
		_collidedObjects.Clear();
		_slicedObjects.Clear();
		_bonusThrowCounts.Clear();
		_bonusUseCounts.Clear();
		_bonusMissCounts.Clear();
		_boosterUseCounts.Clear();
		_bossAttackCounts.Clear();
	}

	private void OnCloudEnterScreen()
	{
		_visibleCloudCount++;
	}

	private void OnCloudExitScreen()
	{
		if (_visibleCloudCount > 0)
			_visibleCloudCount--;
	}

	private static void Add<T>(Dictionary<T, int> counts, T key, int count)
	{
		int current;
		counts.TryGetValue(key, out current);
		counts[key] = current + count;
	}

	private static int Sum<T>(Dictionary<T, int> counts)
	{
		int total = 0;
		foreach (int count in counts.Values)
			total += count;
		return total;
	}
}
