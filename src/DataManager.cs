/*
 * Keeps a single, lazily created DataManager that holds the current player's UserData and all game
 * configuration read from encrypted XML: the level data and the game settings. It exposes both to
 * the rest of the game. The constructor reads launch and version bookkeeping from PlayerPrefs,
 * builds UserData, loads levels, settings and sound preferences, links item, energy and roadblock
 * data, then subscribes to EventManager and GSEventManager. Coin, item, level, reward and
 * roadblock changes go through this class. It clamps or checks each value, writes it through
 * UserData with an optional save flag, and reports to GSManager and AnalyticsManager. Newer data
 * files are downloaded from IngestHandShakeData and applied later by CheckAndUpdateGameData, with
 * PlayerPrefs version keys carrying the pending state across restarts.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Runtime.InteropServices;
using UnityEngine;
using iSlash;
using Ixtefen;

public class DataManager
{
	#region NativeCalls
	/// <summary>
	/// The "__Internal" library name makes the runtime resolve this function from native code
	/// linked into the app binary itself, not from a separate dynamic library.
	/// </summary>
	[DllImport("__Internal")]
	public static extern string LoadFromITunesDocuments (string filename);
	#endregion

	#region PlayerPrefs Keys
	/// <summary>
	/// Launch count and install time are stored as strings because PlayerPrefs has no long type.
	/// Init parses them back with long.Parse.
	/// </summary>
	private const string gameInstallTimeKey				= "GameInstallTime";
	private const string gameLaunchCountKey 			= "GameLaunchCount";
	
	private const string currentPlayerIdStoreKey 		= "CurrentPlayerId";
	private const string playerIdsUsedOnDeviceKey 		= "PlayerIdsUsedOnDevice";
	private const string lastRecommendedAppVersion		= "LastRecommendedAppVersion";
	/// <summary>
	/// These two keys hold the version of a downloaded file that has not been prepared yet. Init
	/// reads a missing key as -1, which means nothing is waiting.
	/// </summary>
	private const string waitingToPrepairLevelDataVerKey		= "WaitingToPrepairLevelDataVersion";
	private const string waitingToPrepairGameSettingsVerKey	= "WaitingToPrepairGameSettingsVersion";
	/// <summary>
	/// The last downloaded versions let LoadData decide whether the locally prepared file is newer
	/// than the copy built into the app.
	/// </summary>
	private const string lastDownloadedLevelDataVerKey	= "LastDownladedLevelDataVersion";
	private const string lastDownloadedGameSettingsVerKey	= "LastDownloadedGameSettingsVersion";
	
	private const string remoteNotificationRegisteredOnceKey	= "RemoteNotificationRegisteredOnce";
	
	private const string welcomeSocialPopupLastShowTimeKey		= "WelcomeSocialPopupLastShowTime";
	private const string welcomeSocialPopupLastShowedTypeKey	= "welcomeSocialPopupLastShowedType";
	#endregion
	
	#region Fields
	/// <summary>
	/// Mirrors the CurrentPlayerId pref. ChangeCurrentPlayerId is the only method that writes both
	/// together.
	/// </summary>
	private string				_currentPlayerId;
	private UserData			_userData;
	/// <summary>
	/// Holds whole GMT seconds from Utils.GetGMTInSeconds. CheckAndUpdateUserData compares it with
	/// the current time to throttle progress requests.
	/// </summary>
	private float				_lastUserDataSyncTime;
	
	/// <summary>
	/// Refers to the dictionary owned by _userData. It is fetched again whenever _userData is
	/// replaced, so it always belongs to the current player.
	/// </summary>
	private Dictionary<string, InGameItem>		_inGameItems;
	private Dictionary<string, InGameItemSettings>	_inGameItemSettings;
	private InGameItem			_energyItem;
	/// <summary>
	/// Lookups cast the LevelMode to an int index. This relies on the enum values running 0, 1, 2…
	/// in the order Enum.GetValues returns them.
	/// </summary>
	private InGameItem[]		_roadblockItems;
	
	private LevelMode		_currentLevelMode;
	
	private RewardManager	_rewardManager;
	
	private LevelData[]				_levels;
	private SetSettingsData[]		_setSettings;
	private TutorialData[]			_tutorialsData;
	private ShapeSettingsData[]		_shapePresets;
	private DecalData[]				_shapeDecals;
	private DecalData[]				_shapeBorders;
	private HardCoinPurchaseSettings[]	_hardCoinSettings;
	private SoftCoinPurchaseSettings[]	_softCoinSettings;
	private BossData[]				_bosses;
	private BossBoosterSettings		_bossBoosterSettings;
	private BossBoosterData[]		_bossBoosters;
	private StarterPackSettings		_starterPackSettings;
	private BasicGameSettings		_basicSettings;
	
	private int		_settingsVersion;
	private int		_priceDataVersion;
	private int		_levelDataVersion;
	
	/// <summary>
	/// Computed in SetInGameItemSettings as the energy item's maxAmount divided by
	/// basicSettings.energyUnit.
	/// </summary>
	private int		_defaultEnergySlotCount;
	
	private Dictionary<BoosterType, int>	_boosterUnlockLevels;
	private Dictionary<BoosterType, int>	_preBoosterUnlockLevels;
	private Dictionary<BonusType, int>		_bonusUnlockLevels;
	
	private bool	_isSoundEnabled	= true;
	private	bool	_isMusicEnabled	= true;
	
	private Cloud.CloudSettings _cloudSettings;
	
	/// <summary>
	/// A value of -1 means no download of that kind is in flight. IngestHandShakeData only starts a
	/// download while it is -1, so at most one level-data and one settings download run at a time.
	/// </summary>
	private int	downloadingLevelDataVersion 	= -1;
	private int downloadingGameSettingsVersion 	= -1;
	/// <summary>
	/// These values are persisted in PlayerPrefs, so a download that finished in an earlier session
	/// is still prepared on the next CheckAndUpdateGameData.
	/// </summary>
	private int	_waitingToPrepairLevelDataVersion 	= -1;
	private int	_waitingToPrepairGameSettingsVersion 	= -1;
	private int _lastDownloadedLevelDataVersion 		= -1;
	private int _lastDownloadedGameSettingsVersion 		= -1;
	
	private bool	_appUpdateRecommended;
	private bool	_appUpdateRequired;
	/// <summary>
	/// Set on a player switch or a segment change. CheckAndUpdateGameData then reloads the
	/// settings, because LoadGameSettings segments the XML by the current user's segments.
	/// </summary>
	private bool	gameSettingsMustUpdate;
	
	private long	_gameInstallTime;
	private long	_gameLaunchCount;
	
	private bool	_remoteNotificationRegisteredOnce;
	
	private long	_welcomeSocialPopupLastShowTime;
	#endregion
	
	#region Constructor
	/// <summary>
	/// PlayerPrefs key for a one-time first-run marker.
	/// </summary>
	string	versionString_1_0 = "iSlash_Version_1_0";		
	/// <summary>
	/// Private constructor to prevent instance creation
	/// </summary>
	private DataManager()
	{
		// PlayerPrefs.GetInt returns 0 for a missing key, so CreateVersion1_0 runs only when the
		// marker has never been written, for example on a fresh install.
		int version = PlayerPrefs.GetInt(versionString_1_0);
		if(version == 0)
		{
			CreateVersion1_0();
			PlayerPrefs.SetInt(versionString_1_0, 1);
			PlayerPrefs.Save();
		}
		// All loading happens here, inside the constructor called under the lock in Instance.
		// _instance is assigned only after both the constructor and Init have returned.
		Init();
	}
	#endregion
	
	#region Singelton Instance
	/// <summary>
	/// A (private static) variable for holding the instance of the DataManager. The instance will not be initialized
	/// and loaded until it is actually needed.
	/// </summary>
    private static DataManager _instance = null;

    /// <summary>
    /// An (private static readonly) object to implement thread safety
    /// </summary>
    private static readonly object padlock = new object();
	
	/// <summary>
	/// This will check is there any instance alive or it has been initialized once again.
	/// Property will also make it sure that the object creation is singleton in nature.
	/// </summary>
    public static DataManager Instance
    {
        get {
			// Every access takes the lock, so concurrent first calls still build exactly one
			// instance.
			lock (padlock)
			{
				if (_instance == null)
				{
					_instance = new DataManager();
				}
				return _instance;
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Order matters here. UserData must exist before LoadAllData, because LoadGameSettings reads
	/// _userData.segments. Settings must be loaded before InitInGameItems receives
	/// _inGameItemSettings. The items must exist before the energy and roadblock lookups read them
	/// from _inGameItems.
	/// </summary>
	private void Init()
	{
		if(PlayerPrefs.HasKey(gameLaunchCountKey))
		{
			_gameLaunchCount = long.Parse(PlayerPrefs.GetString(gameLaunchCountKey));
		}
		
		// The launch count rises by one each time the singleton is built, which is once per
		// process. For example, a stored "4" becomes 5 and is written back as "5".
		PlayerPrefs.SetString(gameLaunchCountKey, (++_gameLaunchCount).ToString());
				
		if(PlayerPrefs.HasKey(gameInstallTimeKey))
		{
			_gameInstallTime = long.Parse(PlayerPrefs.GetString(gameInstallTimeKey));	
		}
		
		// The install time keeps its first-run value. Only a missing or non-positive stored value
		// is replaced with the current GMT seconds.
		if(_gameInstallTime <= 0)
		{
			_gameInstallTime = Utils.GetGMTInSeconds();
			PlayerPrefs.SetString(gameInstallTimeKey, _gameInstallTime.ToString());
		}
		
		// Falls back to UserData.guestPlayerName when no player id has ever been stored.
		_currentPlayerId = PlayerPrefs.HasKey(currentPlayerIdStoreKey) ? PlayerPrefs.GetString(currentPlayerIdStoreKey) : UserData.guestPlayerName;
		
		_waitingToPrepairLevelDataVersion 		= PlayerPrefs.HasKey(waitingToPrepairLevelDataVerKey) 		? PlayerPrefs.GetInt(waitingToPrepairLevelDataVerKey) 	: -1;
		_waitingToPrepairGameSettingsVersion 	= PlayerPrefs.HasKey(waitingToPrepairGameSettingsVerKey)	? PlayerPrefs.GetInt(waitingToPrepairGameSettingsVerKey): -1;
		
		_lastDownloadedLevelDataVersion 		= PlayerPrefs.HasKey(lastDownloadedLevelDataVerKey)			? PlayerPrefs.GetInt(lastDownloadedLevelDataVerKey)		: -1;
		_lastDownloadedGameSettingsVersion 		= PlayerPrefs.HasKey(lastDownloadedGameSettingsVerKey)		? PlayerPrefs.GetInt(lastDownloadedGameSettingsVerKey)	: -1;
		
		// A missing key reads as 0, so anything other than a stored 1 counts as not registered.
		_remoteNotificationRegisteredOnce = PlayerPrefs.GetInt(remoteNotificationRegisteredOnceKey) == 1 ? true : false;
		
		// Stays 0 until the popup time is first written through the welcomeSocialPopupLastShowTime
		// setter.
		_welcomeSocialPopupLastShowTime = PlayerPrefs.HasKey(welcomeSocialPopupLastShowTimeKey)
															? long.Parse(PlayerPrefs.GetString(welcomeSocialPopupLastShowTimeKey))
															: 0;
		
		// UserData is given a reference back to this manager.
		_userData = new UserData(_currentPlayerId, this);			
		LoadAllData();	
		// Items are created from the settings that LoadAllData just parsed.
		_userData.InitInGameItems(_inGameItemSettings);
		
		_inGameItems 		= _userData.inGameItems;
		_energyItem 		= GetInGameItem(InGameItemKeys.GetEnergyKey());
		
		_currentLevelMode	= _userData.currentLevelMode;
		
		_lastUserDataSyncTime = Utils.GetGMTInSeconds();
		
		// If the loaded UserData reports a playerId different from the one requested, that id
		// becomes the stored current id.
		ChangeCurrentPlayerId(_userData.playerId);
		
		InitRoadblocks();
		
		// Handlers are attached only after all the state they read has been set up.
		EventManager.OnUserDataChanged += OnUserDataChanged;
		EventManager.OnUserLevelStatusChanged += OnUserLevelStatusChanged;
		EventManager.OnUserSegmentChanged += OnSegmentDataChanged;
		
		EventManager.OnTimerIsUp += OnTimerIsUp;
		
		GSEventManager.OnFinishProcessingMessage += OnFinishProcessingMessage;
	}
	
	private void CreateVersion1_0()
	{
		Debug.Log("Version 1.0 Initializing");
	}

	/// <summary>
	/// MergeAllLevelsWithSetSettings needs both _levels from LoadLevels and _setSettings from
	/// LoadGameSettings, so it must run last.
	/// </summary>
	private void LoadAllData()
	{
		LoadLevels();
		LoadGameSettings();
		LoadUserSettings();
		
		MergeAllLevelsWithSetSettings();
	}

	#region UserData
	public UserData userData{
		get{
			return _userData;
		}
	}
	
	public void SaveUserData()
	{
		_userData.Save();
	}
		
	public string currentPlayerId{
		get{
			return _currentPlayerId;
		}
	}
	
	/// <summary>
	/// Does nothing when the id is unchanged. It writes the pref but leaves the flush to
	/// PlayerPrefs.Save, which SwitchPlayerId calls.
	/// </summary>
	private void ChangeCurrentPlayerId(string playerId)
	{
		if(_currentPlayerId == playerId)
			return;
		
		_currentPlayerId = playerId;
		PlayerPrefs.SetString(currentPlayerIdStoreKey, playerId);
	}
	
	/// <summary>
	/// A null or empty playerId returns the current UserData untouched. Otherwise the old player is
	/// saved first so its pending changes persist, and a new UserData is built and filled from
	/// serverData. The derived fields (items, energy, mode, sync time) are refreshed, roadblocks
	/// are resolved again against the new item dictionary, and UserChanged is raised last.
	/// </summary>
	public UserData SwitchPlayer(string playerId, ServerData serverData)
	{
		if(!string.IsNullOrEmpty(playerId))
		{
			_userData.Save();
			
			SwitchPlayerId(playerId);
			
			_userData = new UserData(playerId, this);			
			_userData.InitInGameItems(_inGameItemSettings);
			
			// Server data is ingested after InitInGameItems, so its values land on items that
			// already exist.
			_userData.IngestServerData(serverData);
			_inGameItems 		= _userData.inGameItems;
			_energyItem 		= GetInGameItem(InGameItemKeys.GetEnergyKey());
			
			_currentLevelMode	= _userData.currentLevelMode;
			_lastUserDataSyncTime = Utils.GetGMTInSeconds();
			
			// The next CheckAndUpdateGameData reloads the settings, because the new player may
			// have different segments.
			gameSettingsMustUpdate = true;
			InitRoadblocks();
			
			EventManager.UserChanged(playerId, _userData);
		}
		
		return _userData;
	}
	
	/// <summary>
	/// Returns false only for a null or empty id. For a new id it stores the id as current and
	/// updates the comma-separated list of ids used on this device. For example, a stored "a,b"
	/// becomes "a,b,c" when switching to c, and stays "a,b" when switching to b. The id is appended
	/// only when a non-empty list already exists.
	/// </summary>
	private bool SwitchPlayerId(string playerId)
	{
		if(string.IsNullOrEmpty(playerId))
			return false;
		
		if(playerId != _currentPlayerId)
		{
			ChangeCurrentPlayerId(playerId);
			
			string activePlayerIdsCsv = PlayerPrefs.GetString(playerIdsUsedOnDeviceKey);
			
			if(!string.IsNullOrEmpty(activePlayerIdsCsv))
			{
				char[] splitChar = {','};
				string[] activePlayerIds = activePlayerIdsCsv.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
				bool found = false;
				for(int i = 0; i < activePlayerIds.Length; ++i)
				{
					if(activePlayerIds[i] == playerId)
					{
						found = true;
						break;
					}
				}
				
				if(!found)
				{
					activePlayerIdsCsv = activePlayerIdsCsv + "," + playerId;
					PlayerPrefs.SetString(playerIdsUsedOnDeviceKey, activePlayerIdsCsv);
				}
				Debug.Log("User Already Exists:" + found);
			}
			
			// One Save flushes both the current-id pref and the device list.
			PlayerPrefs.Save();
		}
		
		return true;
	}
	
	/// <summary>
	/// Returns the raw comma-separated string, which is empty when nothing has been stored.
	/// </summary>
	public string GetAllPlayerIds()
	{
		return PlayerPrefs.GetString(playerIdsUsedOnDeviceKey);
	}
	#endregion
	
	#region User Events
	/// <summary>
	/// Keeps the stored current id in step when the user data reports a different player.
	/// </summary>
	private void OnUserDataChanged(UserData userData)
	{
		if(_currentPlayerId != _userData.playerId)
			ChangeCurrentPlayerId(userData.playerId);
	}
	
	private void OnUserLevelStatusChanged(LevelMode levelMode, UserData userData)
	{
	}
	
	/// <summary>
	/// A segment change can alter which parts of the settings XML apply, so the settings are
	/// flagged for reload.
	/// </summary>
	private void OnSegmentDataChanged()
	{
		gameSettingsMustUpdate = true;
	}
	#endregion
	
	#region Server Sync Methods
	/// <summary>
	/// Requests progress only when more than userDataMinSyncTime seconds have passed since the last
	/// sync. With a minimum of 300 and a last sync at 1000, a call at 1200 (difference 200) does
	/// nothing, and a call at 1301 (difference 301) sends a request.
	/// </summary>
	public void CheckAndUpdateUserData()
	{
		if(_basicSettings.userDataMinSyncTime < Utils.GetGMTInSeconds() - _lastUserDataSyncTime)
		{
			UpdateUserData();
		}
	}
	
	/// <summary>
	/// The sync time advances only when GetGameProgress reports that the request went out, so a
	/// failed attempt is retried on the next check.
	/// </summary>
	private bool UpdateUserData()
	{
		bool requestResult = GSManager.Instance.GetGameProgress();
		if(requestResult)
		{
			_lastUserDataSyncTime = Utils.GetGMTInSeconds();
		}
		
		return requestResult;
	}
	#endregion
	
	#region Coins
	public int hardCoin{
		get{
			return _userData.hardCoin;
		}
		set{
			SetHardCoin(value);
		}
	}
	
	/// <summary>
	/// Negative counts are clamped to 0, and the event fires only on a real change. With 5 coins,
	/// setting -3 stores 0 and raises the event; setting 0 again does nothing.
	/// </summary>
	private void SetHardCoin(int count, bool save = true)
	{
		count = Mathf.Max(count, 0);
		
		if(_userData.hardCoin != count)
		{
			_userData.SetHardCoin(count, save);
			EventManager.HardCoinCountChanged();
		}
	}
	
	public int softCoin{
		get{
			return _userData.softCoin;
		}
		set{
			SetSoftCoin(value);
		}
	}
	
	/// <summary>
	/// Uses the same clamp-and-notify rule as SetHardCoin, applied to soft coins.
	/// </summary>
	private void SetSoftCoin(int count, bool save = true)
	{
		count = Mathf.Max(count, 0);
		
		if(_userData.softCoin != count)
		{
			_userData.SetSoftCoin(count, save);
			EventManager.SoftCoinCountChanged();
		}
	}
	#endregion
	
	#region Energy System
	public InGameItem energyItem{
		get{
			return _energyItem;			
		}
	}
	
	public int defaultEnergySlotCount{
		get{
			return _defaultEnergySlotCount;
		}
	}
	
	public int collectedEnergyCount{
		get{ 
			return _userData.collectedEnergyCount;
		}
	}
	
	/// <summary>
	/// A count of -1 uses the whole collected pool; any other count is capped by the pool. Free
	/// room is measured in whole energy units with integer division. With maxAmount 5, current 2
	/// and energyUnit 1, there are 3 empty slots, so a pool of 4 fills 3 and leaves 1. With unit
	/// 10, max 50 and current 35, only 1 slot is free. The method returns the number of slots
	/// filled.
	/// </summary>
	public int UseCollectedEnergy(int count = -1)
	{
		count = count == -1 ? _userData.collectedEnergyCount : Mathf.Min(_userData.collectedEnergyCount, count);
		int emptySlotCount = (_energyItem.settings.maxAmount - _energyItem.count) / _basicSettings.energyUnit;
		int countToFill = Mathf.Min(count, emptySlotCount);
		if(countToFill > 0)
		{
			// ChangeInGameItemCount returns how much the count really changed after clamping to
			// maxAmount, and only a positive change is logged as gained energy.
			int realEnergyCount = ChangeInGameItemCount(_energyItem, energyItem.count + countToFill * _basicSettings.energyUnit);
			
			_userData.collectedEnergyCount -= countToFill;
			
			AnalyticsManager.LogEvent("Social:Energy:GiftUsed", countToFill);
			if(realEnergyCount > 0)
			{
				AnalyticsManager.GainResource(AnalyticsManager.ResourceCurrency.Energy, realEnergyCount, AnalyticsManager.ResourceItemType.Gift, "Friend");
			}
		}
			
		return countToFill;
	}
	
	/// <summary>
	/// Gifted energy goes into the collected pool, not into the energy item. UseCollectedEnergy
	/// moves it into the item later.
	/// </summary>
	public void EnergyReceivedFromFriend(int count)
	{
		_userData.collectedEnergyCount += count;
		EventManager.EnergyReceivedFromFriend(count);
	}
	#endregion
	
	#region InGameItems
	public Dictionary<string, InGameItemSettings> inGameItemSettings{
		get{
			return _inGameItemSettings;
		}
	}
	
	/// <summary>
	/// Builds the settings map keyed by each setting's key. Dictionary.Add throws on a repeated
	/// key. An empty list logs an error and keeps the previous map. _basicSettings must already be
	/// loaded for energyUnit: maxAmount 5 with energyUnit 1 gives 5 default energy slots.
	/// </summary>
	private void SetInGameItemSettings(XmlNodeList itemList)
	{
		if(itemList.Count == 0)
		{
			UnityEngine.Debug.LogError("InGameItem Settings XML is empty!");
			return;
		}
		
		_inGameItemSettings = new Dictionary<string, InGameItemSettings>(itemList.Count);
		for(int i=0; i < itemList.Count; ++i)
		{
			InGameItemSettings setting = new InGameItemSettings(itemList[i]);
			_inGameItemSettings.Add(setting.key, setting);
		}
		
		string energyKey = InGameItemKeys.GetEnergyKey();
		if(_inGameItemSettings.ContainsKey(energyKey))
		{
			InGameItemSettings energySetting = _inGameItemSettings[energyKey];
			_defaultEnergySlotCount = energySetting.maxAmount / _basicSettings.energyUnit;
		}
	}
	
	#region GetItem
	/// <summary>
	/// For a name not in the dictionary, the indexer throws KeyNotFoundException.
	/// </summary>
	public InGameItem GetInGameItem(string name)
	{
		return _inGameItems[name];
	}
	#endregion
	
	#region ChangeItem
	/// <summary>
	/// Sets an absolute count and returns the change, or 0 when nothing changed. The count is
	/// clamped to at least 0 and, when maxAmount is positive, to at most maxAmount; a maxAmount of
	/// 0 or less means no upper cap. The auto-fill start time is stamped when auto-fill is enabled,
	/// no timer is running (start is 0) and the new count is below maxAutoFillCount. It is cleared
	/// once the count reaches that limit. For example, spending energy from 5 to 4 with a limit of
	/// 5 starts the timer.
	/// </summary>
	public int ChangeInGameItemCount(InGameItem item, int count, bool save = true)
	{
		InGameItemSettings setting 	= item.settings;
		int maxAmount 				= setting.maxAmount;
		
		if(count < 0)
			count = 0;
		
		if(maxAmount > 0 && count > maxAmount)
			count = maxAmount;
		
		int previousCount = item.count;
		long fillStartTime = item.fillStartTime;
		
		if(previousCount == count)
			return 0;
		
		InGameItemTimeCost timeCost = setting.timeCost;
		
		int autoFillMaxAmount = timeCost.maxAutoFillCount;
		if(timeCost.autoFillEnabled && fillStartTime == 0 && count < autoFillMaxAmount)
		{
			fillStartTime = Utils.GetGMTInSeconds();
		}else if(fillStartTime > 0 && count >= autoFillMaxAmount)
		{
			fillStartTime = 0;
		}
		
		_userData.SetInGameItem(item, count, fillStartTime, false, save);
		
		return count - previousCount;
	}
	#endregion
	
	#region AutoFill
	/// <summary>
	/// Fills every item without saving, then saves once for all of them.
	/// </summary>
	public void FillAllInGameItems()
	{
		foreach(InGameItem item in _inGameItems.Values)
		{
			FillInGameItem(item, false);
		}
		_userData.Save();
	}
	
	public int FillInGameItem(InGameItem item)
	{
		return FillInGameItem(item, true);
	}
	
	/// <summary>
	/// Adds one itemCount for each whole period of timeCost.amount seconds since fillStartTime, and
	/// returns the amount added. With a period of 600, itemCount 1, count 2, max 5, start 1000 and
	/// now 2500, the difference is 1500, which gives 2 periods. The count becomes 4 and the start
	/// moves to 2200, so the 300 leftover seconds carry over. A difference of 3000 gives 5 periods,
	/// so the count is capped at 5 and the start is reset to 0.
	/// </summary>
	private int FillInGameItem(InGameItem item, bool save)
	{
		InGameItemTimeCost timeCost = item.settings.timeCost;
		
		int	count	= item.count;
		int	max		= timeCost.maxAutoFillCount;
		int	time	= timeCost.amount;
		
		// A period of 0 would divide by zero below, so it is treated like auto-fill being off.
		if(!timeCost.autoFillEnabled || count >= max || time == 0)
		{
			return 0;
		}
		
		long startTime = item.fillStartTime;
		long curTime = Utils.GetGMTInSeconds();
		long diffTime = (curTime - startTime);
		if(diffTime < time)
		{
			return 0;
		}
		
		int itemCount = timeCost.itemCount;
		int filledCount = (int)(diffTime / time) * itemCount;

		int amount = count + filledCount;
		long newStartTime = 0;
		if(amount >= max)
		{
			amount = max;
		}else
		{
			// filledCount / itemCount is the number of whole periods counted, so the start
			// advances by exactly those periods.
			newStartTime = startTime + time * (filledCount / itemCount);
		}
		
		_userData.SetInGameItem(item, amount, newStartTime, false, save);
		
		return amount - count;
	}
	#endregion
	
	#region Purchase
	/// <summary>
	/// A cost of 0 or less means the item cannot be bought, and the method returns false. The
	/// purchase also fails when the item is capped and already at maxAmount, or when the chosen
	/// coin balance is short. Coins are deducted without saving, and the following
	/// ChangeInGameItemCount saves (its default), so the coin and item changes persist together.
	/// For example, 10 hard coins and a cost of 3 leave 7 coins and one more item.
	/// </summary>
	public bool PurchaseInGameItem(InGameItem item, bool specialCost)
	{
		InGameItemCost cost = specialCost ? item.settings.specialCost : item.settings.cost;
		if(cost.cost > 0)
		{
			if(item.settings.maxAmount > 0 && item.count >= item.settings.maxAmount)
				return false;
			
			if(cost.coinType == CoinType.Hard)
			{
				if(cost.cost <= _userData.hardCoin)
				{
					SetHardCoin(_userData.hardCoin - cost.cost, false);
				}else
				{
					return false;
				}
			}else
			{
				if(cost.cost <= _userData.softCoin)
				{
					SetSoftCoin(_userData.softCoin - cost.cost, false);
				}else
				{
					return false;
				}
			}
			
			ChangeInGameItemCount(item, item.count + cost.itemCount);
			return true;
		}
		
		return false;
	}
	#endregion

	#endregion
	#region Roadblocks
	/// <summary>
	/// Resolves one roadblock item for each LevelMode value. Every mode needs an entry under its
	/// roadblock key in _inGameItems, or the indexer throws.
	/// </summary>
	private void InitRoadblocks()
	{
		Array levelModes = Enum.GetValues(typeof(LevelMode));
		_roadblockItems = new InGameItem[levelModes.Length];
		for(int i = 0; i < levelModes.Length; i++)
		{
			LevelMode levelMode = (LevelMode)levelModes.GetValue(i);
			_roadblockItems[i] = _inGameItems[InGameItemKeys.GetRoadblockKey(levelMode)];
		}
	}
	
	/// <summary>
	/// Returns the roadblock item for the current level mode.
	/// </summary>
	public InGameItem roadblockItem{
		get{
			return _roadblockItems[(int)_currentLevelMode];
		}
	}
	
	public InGameItem GetRoadblockItem(LevelMode levelMode)
	{
		return _roadblockItems[(int)levelMode];
	}
	
	#region RoadblockUnlock
	/// <summary>
	/// The unlock is recorded in UserData, and the server is told only when UserData reports a new
	/// unlock. The roadblock item count is then raised to the number of unlocked roadblocks, and
	/// never lowered. With an item count of 2 and 3 unlocked roadblocks, the count becomes 3.
	/// </summary>
	private bool RoadblockUnlocked(LevelMode levelMode, string roadblockId, string unlockReason, bool save = true)
	{
		bool res = _userData.RoadblockUnlocked(levelMode, roadblockId, save);
		if(res)
		{
			GSManager.Instance.RoadBlockUnlocked(Roadblock.GetRoadblockIdWithPrefix(levelMode, roadblockId), unlockReason);
		}
		
		InGameItem item = GetInGameItem(InGameItemKeys.GetRoadblockKey(levelMode));
		int totalUnlockedRoadblocks = _userData.UnlockedRoadblocks(levelMode).Count;
		
		if(totalUnlockedRoadblocks > item.count)
			ChangeInGameItemCount(item, totalUnlockedRoadblocks, save);
		
		return res;
	}
	
	public bool IsRoadblockUnlocked(string roadblockId)
	{
		return _userData.IsRoadblockUnlocked(_currentLevelMode, roadblockId);
	}
	#endregion
	
	#region FriendPasses
	public List<string> GetRoadblockFriendPasses(string roadblockId)
	{
		return _userData.GetRoadblockFriendPasses(_currentLevelMode, roadblockId);
	}
	
	/// <summary>
	/// A roadblock is full at exactly three friend passes. A null list counts as not full.
	/// </summary>
	public bool IsRoadblockPassFull(string roadblockId)
	{
		List<string> friendPasses = _userData.GetRoadblockFriendPasses(_currentLevelMode, roadblockId);
		
		return friendPasses != null && friendPasses.Count == 3;
	}
	
	/// <summary>
	/// The prefixed id is split into a plain id and a mode. The pass is stored without saving. The
	/// third pass unlocks the roadblock with reason "PASS", also without saving, and one Save then
	/// covers both changes. When UserData reports the pass was not taken, nothing is saved or
	/// announced.
	/// </summary>
	private void RoadblockPassReceivedFromFriend(string roadblockIdWithPrefix, string friendFacebookId)
	{
		string roadblockId;
		LevelMode levelMode;
		Roadblock.GetRoadblockIdAndLevelMode(roadblockIdWithPrefix, out roadblockId, out levelMode);
		
		bool passed = _userData.RoadblockPassReceivedFromFriend(levelMode, roadblockId, friendFacebookId, false);
		if(passed)
		{
			List<string> facebookIds = _userData.GetRoadblockFriendPasses(levelMode, roadblockId);
			if(facebookIds.Count == 3)
			{
				RoadblockUnlocked(levelMode, roadblockId, "PASS", false);
			}
			userData.Save();
			EventManager.RoadblockFriendPassReceived(levelMode, roadblockId);
		}
	}
	#endregion
	#endregion
	
	#region UserLevelProgress
	public LevelProgressData GetUserLevelProgress(int levelNumber)
	{
		return _userData.LevelProgress(_currentLevelMode, levelNumber);
	}
	
	public List<LevelProgressData> userLevelsProgress{
		get{
			return _userData.LevelProgress(_currentLevelMode);
		}
	}
	
	public int lastFinishedLevel{
		get{
			return _userData.LastFinishedLevel(_currentLevelMode);
		}
	}
	
	public int GetLastFinishedLevel(LevelMode levelMode)
	{
		return _userData.LastFinishedLevel(levelMode);
	}
	
	/// <summary>
	/// The next level after the last finished one, capped by the smaller of Config.totalLevel and
	/// the loaded level count. With 12 finished and 50 levels this gives 13; with 50 finished it
	/// stays 50.
	/// </summary>
	public int currentLevel{
		get{
			return Mathf.Min(userData.LastFinishedLevel(_currentLevelMode) + 1, Mathf.Min(Config.totalLevel, _levels.Length));
		}
	}
	
	public bool IsCurrentLevelJustUnlocked{
		get{
			return _userData.IsCurrenLevelJustUnlocked(_currentLevelMode);
		}
	}
	
	public void ClearCurrentLevelJustUnlockFlag()
	{
		_userData.SetIsCurrenLevelJustUnlocked(_currentLevelMode, false, true);
	}
	
	/// <summary>
	/// A level counts as finished when it is at or below the last finished level for that mode.
	/// </summary>
	public bool IsLevelFinished(LevelMode levelMode, int level)
	{
		return _userData.LastFinishedLevel(levelMode) >= level;
	}
	
	
	/// <summary>
	/// Ninja mode opens once the last finished Casual level reaches ninjaModeMinLevel. Every other
	/// mode is always available.
	/// </summary>
	public bool isLevelModeAvailable(LevelMode mode)
	{
		if(mode == LevelMode.Ninja)
		{
			return _userData.LastFinishedLevel(LevelMode.Casual) >= _basicSettings.ninjaModeMinLevel;
		}
		
		return true;
	}
	
	/// <summary>
	/// Failures are counted only before a level is first finished, so replays of finished levels
	/// leave the count alone. Nothing is saved here.
	/// </summary>
	public void LevelFail(int level)
	{
		if(IsLevelFinished(_currentLevelMode, level))
			return;
		
		int failCount = _userData.FailCountBeforeFinishLevel(_currentLevelMode, level) + 1;
		
		_userData.SetFailCountBeforeFinishLevel(_currentLevelMode, level, failCount, false);
	}
	
	/// <summary>
	/// All changes (last level, progress, coins, pre-booster unlocks) are made with save set to
	/// false, then written by a single Save. The fail-count analytics run only when this completion
	/// moved the last finished level forward, which is the first completion. The leaderboard is
	/// downloaded in GSManager's response callback, after the result has been reported.
	/// </summary>
	public void LevelComplete(int level, int score, int stars, int softRewards)
	{
		bool lastFinishedLevelChanged = SetLastFinishedLevel(level, false);
		
		_userData.SetLevelsProgress(_currentLevelMode, level, score, stars, false);
		
		SetSoftCoin(softCoin + softRewards, false);
		
		// Passes the completed level. Pre-boosters whose unlock level is at or below it get
		// unlocked.
		UnlockPreboosters(level, false);
		
		_userData.Save();
		
		if(lastFinishedLevelChanged)
		{
			AnalyticsManager.LevelFailCountBeforeComplete(_currentLevelMode, level, _userData.FailCountBeforeFinishLevel(_currentLevelMode, level));
		}
		
		GSManager.Instance.LevelComplete(_currentLevelMode.ToString(), level, stars, score, softRewards, response =>
		{
			SocialManager.Instance.DownloadLevelLeaderboard(_currentLevelMode.ToString(), level);
		});
	}
	
	/// <summary>
	/// Only moves forward. It returns false for level 0 or less, or when the last finished level is
	/// already at or beyond it. With 7 finished, completing 5 returns false and completing 8 stores
	/// 8.
	/// </summary>
	private bool SetLastFinishedLevel(int level, bool save = true)
	{
		if(level <= 0 || _userData.LastFinishedLevel(_currentLevelMode) >= level)
			return false;
		
		_userData.SetLastFinishedLevel(_currentLevelMode, level, false);
		
		// currentLevel is read after the update, so it exceeds level only when a further level
		// exists. Finishing level 50 of 50 gives a currentLevel of 50, and the just-unlocked flag
		// is not set.
		if(currentLevel > level)
		{
			_userData.SetIsCurrenLevelJustUnlocked(_currentLevelMode, true, false);
		}
		
		// Compares the roadblock passes needed for the new current level with the roadblock item
		// count for this mode.
		int requiredPasses = Roadblock.NeededRoadblockPass(currentLevel);
		if(requiredPasses > _roadblockItems[(int)_currentLevelMode].count)
		{
			userData.UpdateRoadblock(_currentLevelMode, level, false, false);
		}
		
		if(save)
		{
			_userData.Save();
		}
		
		return true;
	}
	#endregion
	
	#region GameModes
	/// <summary>
	/// Writes the mode to both this field and UserData. It does not save or raise an event.
	/// </summary>
	public LevelMode currentLevelMode{
		get{
			return _currentLevelMode;
		}
		set{
			if(_currentLevelMode == value)
				return;
			
			_userData.currentLevelMode = _currentLevelMode = value;
		}
	}
	#endregion
	
	#region NinjaMode Tutorial
	public bool isNinjaLevelsTutorialShowed{
		get{
			return _userData.isNinjaLevelsTutorialShowed;
		}
		set{
			_userData.isNinjaLevelsTutorialShowed = value;
		}
	}
	#endregion
	
	#region Money
	public bool userDidSpendMoney{
		get{
			return _userData.didSpendMoney;
		}
		set{
			_userData.didSpendMoney = value;
		}
	}
	#endregion
	
	#region Energy Refill
	public long energyRefillVideoTrackTime{
		get{
			return _userData.energyRefillVideoTrackTime;
		}
		set{
			_userData.energyRefillVideoTrackTime = value;
		}
	}
	
	public int energyRefillVideoTrackCount{
		get{
			return _userData.energyRefillVideoTrackCount;
		}
		set{
			_userData.energyRefillVideoTrackCount = value;
		}
	}
	#endregion
	
	#region Bonus Touch
	public int bonusMissCountForReminder{
		get{
			return _userData.bonusMissCountForReminder;
		}
	}
	
	public void SetBonusMissCountForReminder(int count, bool save)
	{
		userData.SetBonusMissCountForReminder(count, save);
	}
	
	public int bonusTouchReminderShowCount{
		get{
			return _userData.bonusTouchReminderShowCount;
		}
	}
	
	public void SetBonusTouchReminderShowCount(int count, bool save)
	{
		userData.SetBonusTouchReminderShowCount(count, save);
	}
	
	public int bonusTouchTutorialRestartCount{
		get{
			return _userData.bonusTouchTutorialRestartCount;
		}
	}
	
	public void SetBonusTouchTutorialRestartCount(int count, bool save)
	{
		userData.SetBonusTouchTutorialRestartCount(count, save);
	}
	#endregion
	
	#region Starter Pack
	public int starterPackCurrentOfferId{
		get{
			return _userData.starterPackCurrentOfferId;
		}
		set{
			_userData.starterPackCurrentOfferId = value;
		}
	}
	
	public int starterPackPurchasedOfferId{
		get{
			return _userData.starterPackPurchasedOfferId;
		}
		set{
			_userData.starterPackPurchasedOfferId = value;
		}
	}
	
	public long starterPackStartTime{
		get{
			return _userData.starterPackStartTime;
		}
		set{
			_userData.starterPackStartTime = value;
		}
	}
	
	public bool starterPackPurchased{
		get{
			return _userData.starterPackPurchased;
		}
		set{
			_userData.starterPackPurchased = value;
		}
	}
	#endregion
	
	#region Boosters
	public void BoosterUnlocked(BoosterType type, bool save = true)
	{
		_userData.BoosterUnlocked(type, save);
		GSManager.Instance.BoosterUnlocked(type.ToString(), GetInGameItem(InGameItemKeys.GetBoosterKey(type)).settings.firstStartAmount);
	}
	
	public bool IsBoosterUnlocked(BoosterType type)
	{
		return _userData.IsBoosterUnlocked(type);
	}
	
	public List<BoosterType> unlockedBoosters{
		get{
			return _userData.unlockedBoosters;
		}
	}
	
	public void PreBoosterUnlocked(BoosterType type, bool save = true)
	{
		_userData.PreBoosterUnlocked(type, save);
		GSManager.Instance.BoosterUnlocked(UserData.preBossterPrefix + type.ToString(), GetInGameItem(InGameItemKeys.GetBoosterKey(type)).settings.firstStartAmount);
	}
	
	public bool IsPreBoosterUnlocked(BoosterType type)
	{
		return _userData.IsPreBoosterUnlocked(type);
	}
	
	public List<BoosterType> unlockedPreBoosters{
		get{
			return _userData.unlockedPreBoosters;
		}
	}
	#endregion
	
	#region Bonuses
	public void BonusUnlocked(BonusType type, bool save = true)
	{
		_userData.BonusUnlocked(type, save);
		GSManager.Instance.BonusesUnlocked(type.ToString());
	}
	
	public bool IsBonusUnlocked(BonusType type)
	{
		return _userData.IsBonusUnlocked(type);
	}
	
	public List<BonusType> unlockedBonuses{
		get{
			return _userData.unlockedBonuses;
		}
	}
	#endregion

	#region Tutorials
	public bool TutorialCompleted(TutorialType type, bool save = true)
	{
		return _userData.TutorialCompleted(type, save);
	}
	
	public bool IsTutorialCompleted(TutorialType type)
	{
		return _userData.IsTutorialCompleted(type);
	}
	
	public void ResetTutorial(TutorialType type, bool save = true)
	{
		_userData.ResetTutorial(type, save);
	}
	#endregion
	
	#region Sound & Music
	/// <summary>
	/// The setting is written to PlayerPrefs, and SoundStatusChanged is raised, only when the value
	/// actually changes.
	/// </summary>
	public bool isSoundEnabled{
		get{
			return _isSoundEnabled;
		}
		set{
			if(_isSoundEnabled == value)
				return;
			
			_isSoundEnabled = value;
			
			PlayerPrefs.SetInt("SoundEnabled",		value 			? 1 : 0);
			
			EventManager.SoundStatusChanged(value);
		}
	}
	
	public bool isMusicEnabled{
		get{
			return _isMusicEnabled;
		}
		set{
			if(_isMusicEnabled == value)
				return;
			
			_isMusicEnabled = value;
			
			PlayerPrefs.SetInt("MusicEnabled", 		value 			? 1 : 0);

			EventManager.MusicStatusChanged(value);
		}
	}

	/// <summary>
	/// A missing key defaults to enabled. Any stored value other than 1 reads as disabled.
	/// </summary>
	private void LoadUserSettings()
	{
		_isSoundEnabled 		= (PlayerPrefs.HasKey("SoundEnabled")		? (PlayerPrefs.GetInt("SoundEnabled") 		== 1 ? true : false) : true);
		_isMusicEnabled 		= (PlayerPrefs.HasKey("MusicEnabled")		? (PlayerPrefs.GetInt("MusicEnabled") 		== 1 ? true : false) : true);
	}
	#endregion
	
	#region ISMessages
	/// <summary>
	/// A LifeSent message adds one energy to the collected pool. A RoadBlockSent message records a
	/// friend pass for the roadblock it names.
	/// </summary>
	private void OnFinishProcessingMessage(ISMessages.Message message)
	{
		if(message.type == ISMessages.MessageType.LifeSent)
		{
			EnergyReceivedFromFriend(1);
			
			AnalyticsManager.LogEvent("Social:Energy:GiftReceived", 1f);
		}else if(message.type == ISMessages.MessageType.RoadBlockSent)
		{
			RoadblockPassReceivedFromFriend(message.roadBlockId, message.fromFacebookId);
			
			AnalyticsManager.GainResource(AnalyticsManager.ResourceCurrency.RoadblockPass, 1, AnalyticsManager.ResourceItemType.Gift, "Friend");
		}
	}
	#endregion
	
	#region GameSettings
	#region TutorialsData
	public TutorialData[] tutorialsData{
		get{
			return _tutorialsData;
		}
	}
	#endregion

	#region RewardData
	public RewardManager rewardManager{
		get{
			return _rewardManager;
		}
	}
	
	/// <summary>
	/// Returns the reward only when it exists and has not been collected yet; otherwise it returns
	/// null.
	/// </summary>
	public RewardData GetReward(string rewardId)
	{
		RewardData rewardData = _rewardManager.GetRewardData(rewardId);
		Debug.Log("-- DATA: " + rewardId + " d: " + rewardData + " u: " + userData.IsRewardCollected(rewardId));
		if(rewardData != null)
		{
			return userData.IsRewardCollected(rewardId) == false ? rewardData : null;
		}
		return null;
	}
	
	/// <summary>
	/// Same rule as GetReward, but the reward is looked up by level and mode.
	/// </summary>
	public RewardData GetLevelReward(int level, LevelMode levelMode)
	{
		RewardData rewardData = _rewardManager.GetLevelRewardData(level, levelMode);		
		if(rewardData != null)
		{
			return userData.IsRewardCollected(rewardData.id) == false ? rewardData : null;
		}
		return null;
	}
	
	/// <summary>
	/// Adds reward to player's assets and marks it as collected
	/// </summary>
	/// <param name="rewardData"></param>
	/// <param name="reasonInfo">for analytics</param>
	/// <returns>True if successful, false otherwise</returns>
	public bool CollectReward(RewardData rewardData, string reasonInfo)
	{
		if(rewardData == null)	return false;
		string rewardId = rewardData.id;
		UnityEngine.Debug.Log(" reward id: " + rewardId);
		// A reward already marked collected is refused, so collecting twice adds nothing.
		if(_userData.IsRewardCollected(rewardId))	return false;
		
		UnityEngine.Debug.Log(" reward data #2: " + rewardData);
		string rewardPrefix;
		int paramater;
		// The reward id is split into a prefix and a number. A null prefix rejects the reward
		// before any asset changes.
		RewardManager.GetRewardPrefixAndParamater(rewardId, out rewardPrefix, out paramater);
		
		UnityEngine.Debug.Log(" reward data - rewardPrefix : " + rewardPrefix);
		
		if(rewardPrefix == null)
		{
			return false;
		}
		
		int hardCoinReward = rewardData.hardCoin;
		int softCoinReward = rewardData.softCoin;
		Dictionary<string, int> itemsReward = rewardData.vGoods;
		
		// Coins are added without saving; the single Save below persists them.
		if(hardCoinReward > 0)
		{
			SetHardCoin(hardCoin + hardCoinReward, false);
			AnalyticsManager.GainResource(AnalyticsManager.ResourceCurrency.HardCoin, hardCoinReward, AnalyticsManager.ResourceItemType.Gift, reasonInfo);
		}
		
		if(softCoinReward > 0)
		{
			SetSoftCoin(softCoin + softCoinReward, false);
			AnalyticsManager.GainResource(AnalyticsManager.ResourceCurrency.SoftCoin, softCoinReward, AnalyticsManager.ResourceItemType.Gift, reasonInfo);
		}
		
		if(itemsReward != null)
		{
			foreach(KeyValuePair<string, int> pair in itemsReward)
			{
				string itemName = pair.Key;
				int itemAmount = pair.Value;
				
				// Non-positive item amounts are skipped.
				if(itemAmount > 0)
				{
					InGameItem item = GetInGameItem(itemName);
					if(item != null)
					{
						// Goes through ChangeInGameItemCount, so the item's maxAmount cap applies.
						ChangeInGameItemCount(item, item.count + itemAmount, false);
						if(itemName == InGameItemKeys.GetEnergyKey())
						{
							AnalyticsManager.GainResource(AnalyticsManager.ResourceCurrency.Energy, itemAmount, AnalyticsManager.ResourceItemType.Gift, reasonInfo);
						}
					}
				}
			}
		}
		
		// The reward is marked collected before the one Save, so the granted assets and the
		// collected flag are written together.
		_userData.CollectReward(rewardId, false);
		
		_userData.Save();
		
		// The server is told about the full reward amounts only after the local save.
		GSManager.Instance.ProcessGift(rewardPrefix, paramater, hardCoinReward, softCoinReward, itemsReward, null);
		
		return true;
	}
	
	public int levelRewardPopupHelperButtonShowCount{
		get{
			return _userData.levelRewardPopupHelperButtonShowCount;
		}
	}
	
	public bool SetLevelRewardPopupHelperButtonShowCount(int count, bool save = true)
	{
		return _userData.SetLevelRewardPopupHelperButtonShowCount(count, save);
	}
	
	public bool IsRewardCollected(string rewardId)
	{
		return _userData.IsRewardCollected(rewardId);
	}
	#endregion
	
	#region XmlLoading
	/// <summary>
	/// A downloaded copy is read only when local data is not forced and the last downloaded version
	/// of that kind is newer than the built-in one. For example, built-in level version 3 and
	/// downloaded 5 reads the stored file, while downloaded -1 uses the bundled resource. If the
	/// stored copy is missing or fails to parse, it falls back to the bundled resource. Null means
	/// both failed. Segments are applied to whichever document loaded.
	/// </summary>
	private XmlDocument LoadData(string filename, Dictionary<string, string> segments = null)
	{
		XmlDocument doc = null;
		// Level data is told apart from settings by whether the filename contains
		// Config.levelDataFilename.
		bool isLevelData = filename.Contains(Config.levelDataFilename);
		
		if(!Config.FORCE_TO_USE_LOCAL_GAME_DATA)
		{
			if(doc == null)
			{
				if((isLevelData && _lastDownloadedLevelDataVersion > BundleInfo.builtInLevelDataVersion) ||
					(!isLevelData && _lastDownloadedGameSettingsVersion > BundleInfo.builtInGameSettingsVersion))
				{
					string encryptedXmlText = FileUtils.LoadEncryptedFile("Data/" + filename, UserDData.GP22());
					if(encryptedXmlText != null)
					{
						doc = CreateXMLDocument(encryptedXmlText);
					}
				}
			}
		}
		
		if(doc == null)
		{
			string xmlText = FileUtils.LoadEncryptedResources("Data/" + filename, UserDData.GP22());
			
			if(xmlText != null)
			{
				doc = CreateXMLDocument(xmlText);
			}
		}
		
		if(doc == null)
		{
			Debug.LogError("File Corrupted: " + filename);
			return null;
		}
		
		if(segments != null)
		{
			Segmentation.SegmentDocument(doc, segments);
		}
		
		return doc;
	}
	#endregion
	
	/// <summary>
	/// Reloads levels first, then settings, each raising its own change event.
	/// </summary>
	public void UpdateGameData()
	{
		UpdateLevels();
		UpdateGameSettings();
	}
	
	#region Levels
	/// <summary>
	/// Returns false when the document is missing or has no level elements; in that case the
	/// existing levels are kept. Without a version element, the previous _levelDataVersion is kept.
	/// Exactly Config.totalLevel levels are read in file order, so the file needs at least that
	/// many level elements, and any extra ones are ignored.
	/// </summary>
	private bool LoadLevels()
	{
		XmlDocument doc	= LoadData(Config.levelDataFilename);
		if(doc == null)	return false;
		
		XmlNodeList temp = doc.GetElementsByTagName("version");
		if(temp != null && temp.Count > 0)
		{
			_levelDataVersion	= int.Parse(temp[0].InnerText);
		}
		
		XmlNodeList levelList = doc.GetElementsByTagName("level");
		if(levelList.Count == 0)
		{
			Debug.LogError("Level Settings XML is empty!");
			return false;
		}
		
		_levels = null;
		_levels = new LevelData[Config.totalLevel];
		
		for(int i = 0; i < Config.totalLevel; i++)
		{
			_levels[i] = new LevelData(levelList[i].ChildNodes);
		}
		
		XmlNodeList tutorialList = doc.GetElementsByTagName("tutorial");
		XmlNodeList tutorialLevelDatas = doc.GetElementsByTagName("tutorialLevelData");
		
		SetTutorials(tutorialList, tutorialLevelDatas);
		
		return true;
	}
	
	/// <summary>
	/// Maps each tutorialLevelData node's type attribute to its inner XML; Add throws if a type
	/// repeats. Tutorials whose type is None are dropped, and the others get their matching raw
	/// level XML when there is one. A tutorial list with no entries logs a warning and keeps the
	/// previous array.
	/// </summary>
	private void SetTutorials(XmlNodeList tutorials, XmlNodeList tutorialLevelDatas)
	{
		int	count = tutorials.Count;
		
		if(count == 0)
		{
			Debug.LogWarning("Tutorial XML is empty!");
			return;
		}
		
		Dictionary<TutorialType, string> tutorialLevelSettingsXml = null;
		if(tutorialLevelDatas != null && tutorialLevelDatas.Count > 0)
		{
			tutorialLevelSettingsXml = new Dictionary<TutorialType, string>(tutorialLevelDatas.Count);
			foreach(XmlNode node in tutorialLevelDatas)
			{
				TutorialType type = Tutorial.GetType(node.Attributes.GetNamedItem("type").Value);
				if(type != TutorialType.None)
					tutorialLevelSettingsXml.Add(type, node.InnerXml);
			}
		}
		
		List<TutorialData> tutorialDataList = new List<TutorialData>();
		
		for(int i = 0; i < count;  i++)
		{
			TutorialData tutorialData = new TutorialData(tutorials[i]);
			if(tutorialData != null && tutorialData.type != TutorialType.None)
			{
				TutorialType type = tutorialData.type;
				
				if(tutorialLevelSettingsXml != null && tutorialLevelSettingsXml.ContainsKey(type))
				{
					tutorialData.SetLevelRawData(tutorialLevelSettingsXml[type]);
				}
				
				tutorialDataList.Add(tutorialData);
			}
		}
		
		_tutorialsData = tutorialDataList.ToArray();
	}
	
	private XmlDocument CreateXMLDocument(string xmlText)
	{
		XmlDocument doc = new XmlDocument();
		// With no resolver, the parser does not fetch external DTDs or entities referenced by the
		// text.
		doc.XmlResolver = null;
		
		try
		{
	        doc.LoadXml(xmlText);
		}catch(Exception e)
		{
			Debug.LogWarning("XML Parse Error: " + e);
			return null;
		}
		
		return doc;
	}
	
	/// <summary>
	/// Fills gaps in each level's shape from its set settings. A presetId of -1 takes the set's
	/// preset. A missing meshSettings gets a new copy built from the set's settings, and an
	/// existing one is merged with them. levelData.setId is used directly as an index into
	/// _setSettings.
	/// </summary>
	private void MergeAllLevelsWithSetSettings()
	{
		if(_levels == null)
			return;
		
		foreach(LevelData levelData in _levels)
		{
			LevelShapeData shape = levelData.shape;
			SetSettingsData setSettings = _setSettings[levelData.setId];
			
			if(shape.presetId == -1)
			{
				shape.presetId = setSettings.shapePresetId;
			}
			
			if(shape.meshSettings == null)
			{
				shape.meshSettings = new MeshCreatorSettings(setSettings.meshSettings);
			}else
			{
				shape.meshSettings.Merge(setSettings.meshSettings);
			}
		}
	}
	
	public LevelData[] levels{
		get{
			return _levels;
		}
	}
	
	/// <summary>
	/// Level numbers are 1-based, so level 1 is _levels[0]. Numbers beyond the array length return
	/// null.
	/// </summary>
	public LevelData GetLevelData(int levelNumber)
	{
		if(_levels.Length < levelNumber)
			return null;
		return _levels[levelNumber - 1];
	}
	
	/// <summary>
	/// Levels are merged with the set settings again after reloading, and LevelDataChanged is
	/// raised last.
	/// </summary>
	private void UpdateLevels()
	{
		LoadLevels();
		MergeAllLevelsWithSetSettings();
		
		EventManager.LevelDataChanged();
	}
	#endregion
	
	#region GameSettings
	/// <summary>
	/// Sections are read in a fixed order. Basic settings come before items, because
	/// SetInGameItemSettings needs energyUnit. Each section element is taken as the first match,
	/// [0], so every section must exist in the file. A new RewardManager replaces the old one on
	/// each load.
	/// </summary>
	private bool LoadGameSettings()
	{	
		XmlDocument doc = LoadData(Config.gameSettingsFilename, _userData.segments);
		if(doc == null)		return false;
		
		XmlNodeList versions = doc.GetElementsByTagName("versions")[0].ChildNodes;
		SetSettingsVersions(versions);
		
		XmlNodeList basicSettings = doc.GetElementsByTagName("basicSettings")[0].ChildNodes;
		SetBasicSettings(basicSettings);
		
		XmlNodeList itemSettings = doc.GetElementsByTagName("inGameItems")[0].ChildNodes;
		SetInGameItemSettings(itemSettings);
		
		XmlNodeList bossSettings = doc.GetElementsByTagName("bosses")[0].ChildNodes;
		SetBossSettings(bossSettings);
		
		XmlNode bossBoosterSettings = doc.GetElementsByTagName("bossBoosters")[0];
		SetBossBooster(bossBoosterSettings);
		
		XmlNodeList coinSettings = doc.GetElementsByTagName("coins")[0].ChildNodes;	
		SetCoinSettings(coinSettings);
		
		XmlNodeList boosterSettings = doc.GetElementsByTagName("boosters")[0].ChildNodes;	
		SetBoosterSettings(boosterSettings);
		
		XmlNodeList preBoosterSettings = doc.GetElementsByTagName("preBoosters")[0].ChildNodes;	
		SetPreBoosterSettings(preBoosterSettings);
		
		XmlNodeList bonusSettings = doc.GetElementsByTagName("bonuses")[0].ChildNodes;
		SetBonusSettings(bonusSettings);
		
		XmlNodeList cloudSettings = doc.GetElementsByTagName("cloud")[0].ChildNodes;
		SetCloudSettings(cloudSettings);
		
		XmlNodeList levelSetSettings = doc.GetElementsByTagName("setSettings")[0].ChildNodes;
		SetLevelSetSettings(levelSetSettings);
		
		XmlNodeList shapeSettings = doc.GetElementsByTagName("shapeSettings")[0].ChildNodes;
		SetShapeSettings(shapeSettings);
		
		XmlNodeList rewardList = doc.GetElementsByTagName("rewards")[0].ChildNodes;
		_rewardManager = new RewardManager(rewardList);
		
		XmlNodeList offerList = doc.GetElementsByTagName("offerSettings")[0].ChildNodes;
		SetOfferSettings(offerList);
		
		return true;
	}
	
	/// <summary>
	/// Clears the reload flag and then raises GameSettingsChanged.
	/// </summary>
	private void UpdateGameSettings()
	{
		LoadGameSettings();
		gameSettingsMustUpdate = false;
		
		EventManager.GameSettingsChanged();
	}
	
	/// <summary>
	/// Only "settings" and "price" children are read; other names are ignored.
	/// </summary>
	private void SetSettingsVersions(XmlNodeList nodeList)
	{
		if(nodeList.Count == 0){
			Debug.LogError("Version XML is empty!");
			return;
		}
		
		foreach(XmlNode set in nodeList)
		{
			string name = set.Name;
			if(name == "settings")
			{
				_settingsVersion	= int.Parse(set.InnerText);
			}else if(name == "price")
			{
				_priceDataVersion	= int.Parse(set.InnerText);
			}
		}
	}
	
	public int settingsVersion{
		get{
			return _settingsVersion;
		}
	}
	
	public int priceDataVersion{
		get{
			return _priceDataVersion;
		}
	}
	
	public int levelDataVersion{
		get{
			return _levelDataVersion;
		}
	}
	
	private void SetBasicSettings(XmlNodeList nodeList)
	{
		if(nodeList.Count == 0){
			Debug.LogError("Basic Settings XML is empty!");
			return;
		}
		
		_basicSettings = new BasicGameSettings(nodeList);
	}
	
	public BasicGameSettings basicSettings{
		get{
			return _basicSettings;
		}
	}

	#region LevelSetSettings
	/// <summary>
	/// Array position is the set id that levels use in MergeAllLevelsWithSetSettings and
	/// GetSetSettings.
	/// </summary>
	private void SetLevelSetSettings(XmlNodeList levelSetList)
	{
		if(levelSetList.Count == 0){
			Debug.LogError("Set Settings XML is empty!");
			return;
		}
		
		_setSettings = new SetSettingsData[levelSetList.Count];
		for(int i=0; i < levelSetList.Count; ++i)
		{
			_setSettings[i] = new SetSettingsData(levelSetList[i].ChildNodes);
		}
	}
	
	public SetSettingsData[] setSettings{
		get{
			return _setSettings;
		}
	}
	
	public SetSettingsData GetSetSettings(int setId)
	{
		return _setSettings[setId];
	}
	#endregion
	
	#region ShapeSettings
	/// <summary>
	/// Reads the presets, decals and borders sections, each into an array in file order. An empty
	/// sub-list logs an error and returns from the whole method, so later sections in that pass
	/// keep their previously loaded arrays.
	/// </summary>
	private void SetShapeSettings (XmlNodeList shapeList)
	{
		if(shapeList.Count == 0){
			Debug.LogError("Shape Settings List XML is Empty!");
			return;
		}
		
		foreach(XmlNode o in shapeList)
		{
			string name = o.Name;
			if (name == "presets")
			{
				XmlNodeList list = o.ChildNodes;
				
				if(list.Count==0){
					Debug.LogError("Shape Preset XML is Empty!");
					return;
				}
				
				_shapePresets = new ShapeSettingsData[list.Count];
				
				for (int i = 0; i < list.Count; ++i)
				{
					_shapePresets[i] = new ShapeSettingsData(list[i].ChildNodes);
				}
			} else if (name == "decals")
			{
				XmlNodeList list = o.ChildNodes;
				
				if(list.Count==0){
					Debug.LogError("Shape Decal XML is Empty!");
					return;
				}
				
				_shapeDecals = new DecalData[list.Count];
				
				for (int i = 0; i < list.Count; ++i)
				{
					_shapeDecals[i] = new DecalData(list[i].ChildNodes);
				}
			} else if (name == "borders")
			{
				XmlNodeList list = o.ChildNodes;
				
				if(list.Count==0){
					Debug.LogError("Shape Border XML is Empty!");
					return;
				}
				
				_shapeBorders = new DecalData[list.Count];
				
				for (int i = 0; i < list.Count; ++i)
				{
					_shapeBorders[i] = new DecalData(list[i].ChildNodes);
				}
			}
		}
	}
	
	public ShapeSettingsData[] shapePresets{
		get{
			return _shapePresets;
		}
	}
	
	/// <summary>
	/// A negative id, such as the -1 used for "no preset", returns null. Other ids index the array
	/// in file order.
	/// </summary>
	public ShapeSettingsData GetShapePreset(int id)
	{
		if(id < 0)
			return null;
		
		return _shapePresets[id];
	}
	
	public DecalData[] shapeDecals{
		get{
			return _shapeDecals;
		}
	}
		
	public DecalData GetShapeDecalData(int id)
	{
		if(id < 0)	return null;
		
		return _shapeDecals[id];
	}
	
	public DecalData[] shapeBorders{
		get{
			return _shapeBorders;
		}
	}
		
	public DecalData GetShapeBorderData(int id)
	{
		if(id < 0)	return null;
		
		return _shapeBorders[id];
	}
	#endregion

	#region BossSettings
	/// <summary>
	/// Bosses of type None are dropped, so array positions may not follow file order. GetBoss finds
	/// bosses by type instead.
	/// </summary>
	private void SetBossSettings(XmlNodeList bossList)
	{
		int	count = bossList.Count;
		
		if(count == 0)
		{
			Debug.LogError("Boss Settings XML is empty!");
			return;
		}
		
		List<BossData> bossDataList = new List<BossData>(count);
		
		for(int i = 0; i < count;  i++)
		{
			BossData bossData = new BossData(bossList[i]);
			if(bossData.type != BossType.None)
			{
				bossDataList.Add(bossData);
			}
		}
		
		_bosses = bossDataList.ToArray();
	}
	
	/// <summary>
	/// The whole node is passed on, not just its children, so BossBoosterSettings can read from the
	/// node itself.
	/// </summary>
	private void SetBossBooster(XmlNode boosterNode)
	{
		XmlNodeList boosters = boosterNode.ChildNodes;
		
		if(boosters.Count == 0)
		{
			Debug.LogError("Boss Booster Settings XML is empty!");
			return;
		}
				
		_bossBoosters = new BossBoosterData[boosters.Count];
		
		for (int i = 0; i < boosters.Count; ++i)
		{
			_bossBoosters[i] = new BossBoosterData(boosters[i]);
		}
		
		_bossBoosterSettings = new BossBoosterSettings(boosterNode);
	}
	
	/// <summary>
	/// Linear search that returns the first boss of that type, or null.
	/// </summary>
	public BossData GetBoss(BossType type)
	{
		foreach(BossData data in _bosses)
		{
			if(data.type == type)
			{
				return data;
			}
		}
		
		return null;
	}
	
	public BossData[] bosses{
		get{
			return _bosses;
		}
	}
	
	public BossBoosterData[] bossBoosters{
		get{
			return _bossBoosters;
		}
	}
	
	public BossBoosterSettings bossBoosterSettings{
		get{
			return _bossBoosterSettings;
		}
	}
	#endregion
	
	#region CoinSettings
	/// <summary>
	/// Reads the hardCoins and softCoins lists into purchase-setting arrays. An empty inner list
	/// returns early, so any coin list not yet reached keeps its old array.
	/// </summary>
	private void SetCoinSettings(XmlNodeList coinList)
	{
		if(coinList.Count == 0){
			Debug.LogError("Coin Settings XML is Empty");
			return;
		}
		
		foreach(XmlNode coins in coinList)
		{
			string name = coins.Name;
			if (name == "hardCoins")
			{
				XmlNodeList list = coins.ChildNodes;
				
				if(list.Count==0){
					Debug.LogError("Hard Coin XML is Empty");
					return;
				}
				
				_hardCoinSettings = new HardCoinPurchaseSettings[list.Count];
				
				for (int i = 0; i < list.Count; ++i)
				{
					_hardCoinSettings[i] = new HardCoinPurchaseSettings(list[i]);
				}
			} else if (name == "softCoins")
			{
				XmlNodeList list = coins.ChildNodes;
				
				if(list.Count==0){
					Debug.LogError("Soft Coin XML is Empty");
					return;
				}
				
				_softCoinSettings = new SoftCoinPurchaseSettings[list.Count];
				
				for (int i = 0; i < list.Count; ++i)
				{
					_softCoinSettings[i] = new SoftCoinPurchaseSettings(list[i]);
				}
			}
		}
	}
	
	public HardCoinPurchaseSettings[] hardCoinSettings{
		get{
			return _hardCoinSettings;
		}
	}
	
	public SoftCoinPurchaseSettings[] softCoinSettings{
		get{
			return _softCoinSettings;
		}
	}
	#endregion
	
	#region BoosterSettings
	/// <summary>
	/// Each child's element name gives the booster type, and its first child's text gives the
	/// unlock level. Unknown names are skipped, and a repeated name overwrites the earlier level.
	/// </summary>
	private void SetBoosterSettings(XmlNodeList boosterList)
	{
		if(boosterList.Count == 0){
			Debug.LogError("Booster List XML is Empty!");
			return;
		}
		
		_boosterUnlockLevels = new Dictionary<BoosterType, int>(boosterList.Count);
		
		foreach(XmlNode o in boosterList)
		{
			BoosterType boosterType = Booster.GetType(o.Name);
			if(boosterType != BoosterType.None)
			{
				_boosterUnlockLevels[boosterType] = int.Parse(o.FirstChild.InnerText);
			}
		}
	}
	
	/// <summary>
	/// Returns -1 when the booster has no configured unlock level.
	/// </summary>
	public int GetBoosterUnlockLevel(BoosterType type)
	{
		if(_boosterUnlockLevels == null || !_boosterUnlockLevels.ContainsKey(type))
		{
			return -1;
		}
		
		return _boosterUnlockLevels[type];
	}
	
	private void SetPreBoosterSettings(XmlNodeList boosterList)
	{
		if(boosterList.Count == 0){
			Debug.LogError("PreBooster List XML is Empty!");
			return;
		}
		
		_preBoosterUnlockLevels = new Dictionary<BoosterType, int>(boosterList.Count);
		
		foreach(XmlNode o in boosterList)
		{
			BoosterType boosterType = Booster.GetType(o.Name);
			if(boosterType != BoosterType.None)
			{
				_preBoosterUnlockLevels[boosterType] = int.Parse(o.FirstChild.InnerText);
			}
		}
	}
	
	/// <summary>
	/// Returns -1 when no pre-booster settings have been loaded.
	/// </summary>
	public int GetPreBoosterUnlockLevel(BoosterType type)
	{
		if(_preBoosterUnlockLevels == null)
		{
			return -1;
		}
		
		return _preBoosterUnlockLevels[type];
	}
	
	/// <summary>
	/// Unlocks every pre-booster whose level is at or below the given one and is not yet unlocked,
	/// reporting each to GSManager. With levels A=3 and B=10, finishing level 5 unlocks only A.
	/// </summary>
	private void UnlockPreboosters(int lastFinishedLevel, bool save = true)
	{
		foreach(KeyValuePair<BoosterType, int> pair in _preBoosterUnlockLevels)
		{
			if(pair.Value <= lastFinishedLevel && !IsPreBoosterUnlocked(pair.Key))
			{
				PreBoosterUnlocked(pair.Key, save);
			}
		}
	}
	#endregion
	
	#region BonusSettings
	private void SetBonusSettings(XmlNodeList bonusList)
	{
		if(bonusList.Count == 0){
			Debug.LogError("Bonus List XML is Empty!");
			return;
		}
		
		_bonusUnlockLevels = new Dictionary<BonusType, int>(bonusList.Count);
		
		foreach(XmlNode o in bonusList)
		{
			BonusType bonusType = Bonus.GetType(o.Name);
			if(bonusType != BonusType.None)
			{
				_bonusUnlockLevels[bonusType] = int.Parse(o.FirstChild.InnerText);
			}
		}
	}
	
	public int GetBonusUnlockLevel(BonusType type)
	{
		if(_bonusUnlockLevels == null)
		{
			return -1;
		}
		
		return _bonusUnlockLevels[type];
	}
	#endregion
	
	#region OfferSettings
	/// <summary>
	/// Only the starterPacks offer is read; other offer names are ignored.
	/// </summary>
	private void SetOfferSettings(XmlNodeList offerList)
	{
		if(offerList.Count == 0){
			Debug.LogError("Offer List XML is Empty!");
			return;
		}
		
		foreach(XmlNode offers in offerList)
		{
			string name = offers.Name;
			if(name == "starterPacks")
			{
				XmlNodeList packs = offers.ChildNodes;
				if(packs.Count == 0)
				{
					Debug.LogError("Starter Pack List XML is Empty!");
					return;
				}
				_starterPackSettings = new StarterPackSettings(packs);
			}
		}
	}
	
	public StarterPackSettings starterPackSettings{
		get{
			return _starterPackSettings;
		}
	}
	#endregion
	
	public Cloud.CloudSettings cloudSettings{
		get{
			return _cloudSettings;
		}
	}
	
	#region CloudSettings
	/// <summary>
	/// The struct is reset to default first, so any value missing from the XML becomes 0. When
	/// removeEndOfLevel has enabled="1", the timing values come from that node's children;
	/// otherwise they come from the top-level cloud nodes. Numbers parse with the invariant
	/// culture, so "0.5" reads the same on any device locale.
	/// </summary>
	private void SetCloudSettings (XmlNodeList nodeList)
	{
		if(nodeList.Count == 0){
			Debug.LogError("Clound Settings List XML is Empty!");
			return;
		}
		
		XmlNode removeAtEndNode = null;
		bool removeAtEnd = false;
		
		_cloudSettings = default(Cloud.CloudSettings);
		
		foreach(XmlNode o in nodeList)
		{
			string name = o.Name;

			if (name == "speed")
			{
				_cloudSettings.speed = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "slowDownSpeed")
			{
				_cloudSettings.slowDownSpeed = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "cloudsBaseScale")
			{
				_cloudSettings.cloudsBaseScale = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "maxCloudScale")
			{
				_cloudSettings.maxCloudScale = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "minCloudScale")
			{
				_cloudSettings.minCloudScale = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "motherCloudAlpha")
			{
				_cloudSettings.motherCloudAlpha = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "minChildCloudAlpha")
			{
				_cloudSettings.minChildCloudAlpha = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "maxChildCloudAlpha")
			{
				_cloudSettings.maxChildCloudAlpha = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "removeEndOfLevel")
			{
				removeAtEndNode = o;
				
				removeAtEnd = o.Attributes.GetNamedItem("enabled").Value == "1" ? true : false;
			}
		}
		
		if(removeAtEnd)
		{
			_cloudSettings.removeAtEndOfLevel = true;
			// The field is passed by ref, so SetCloudTimeSettings writes straight into
			// _cloudSettings rather than into a copy of the struct.
			SetCloudTimeSettings(removeAtEndNode.ChildNodes, ref _cloudSettings);
		}else
		{
			_cloudSettings.removeAtEndOfLevel = false;
			SetCloudTimeSettings(nodeList, ref _cloudSettings);
		}
	}
	
	private void SetCloudTimeSettings (XmlNodeList nodeList, ref Cloud.CloudSettings settings)
	{
		foreach(XmlNode o in nodeList)
		{
			string name = o.Name;
			
			if (name == "minAppearTime")
			{
				settings.minAppearTime = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "maxAppearTime")
			{
				settings.maxAppearTime = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "minReappearTime")
			{
				settings.minReappearTime = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "maxReappearTime")
			{
				settings.maxReappearTime = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "minAfterWindAppearTime")
			{
				settings.minAfterWindAppearTime = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			} else if (name == "maxAfterWindAppearTime")
			{
				settings.maxAfterWindAppearTime = float.Parse(o.InnerText, CultureInfo.InvariantCulture);
			}
			
		}
	}
	#endregion
	#endregion

	#endregion
	#region New Data Check
	/// <summary>
	/// Version strings are parsed by System.Version, which needs at least a major.minor form. A
	/// required update raises its event and returns before any data download starts. A new file is
	/// downloaded only when no download of that kind is running and the server version is above
	/// both the loaded version and any version already waiting.
	/// </summary>
	public void IngestHandShakeData(HandShakeData handShakeData)
	{
		Version currentVersion = new Version(BundleInfo.version);
		
		string minForceVersion = handShakeData.minForceVersion;
		if(minForceVersion != null)
		{
			Version forcedVersion = new Version(minForceVersion);
			
			_appUpdateRequired = forcedVersion > currentVersion;
			if(_appUpdateRequired)
			{
				EventManager.AppUpdateRequired();
				return;
			}
		}
		
		// A recommendation is raised once for each warn version. With app 1.2 and warn 1.3, an
		// empty stored value triggers it and stores 1.3. The next handshake with 1.3 stays silent,
		// and a later warn of 1.4 triggers it again.
		string minWarnVersion = handShakeData.minWarnVersion;
		if(minWarnVersion != null)
		{
			Version warnVersion = new Version(minWarnVersion);
			
			if(warnVersion > currentVersion)
			{
				string lastRecommended = PlayerPrefs.GetString(lastRecommendedAppVersion);
				// The recommendation is raised again only when no warn version was stored or the
				// stored one is older than the current warn version.
				if(string.IsNullOrEmpty(lastRecommended) || (new Version(lastRecommended) < warnVersion))
				{
					PlayerPrefs.SetString(lastRecommendedAppVersion, minWarnVersion);
					_appUpdateRecommended = true;
					EventManager.AppUpdateRecommended();
				}
			}
		}
		
		if(downloadingLevelDataVersion == -1)
		{
			if(handShakeData.levelsVersionToUse != null)
			{
				int levelDataVersion = (int)handShakeData.levelsVersionToUse;
				if(levelDataVersion > _levelDataVersion && levelDataVersion > _waitingToPrepairLevelDataVersion)
				{
					string levelDataUrl = handShakeData.levelsXmlURL;
					if(!string.IsNullOrEmpty(levelDataUrl))
					{
						downloadingLevelDataVersion = levelDataVersion;
						DownloadManager.Instance.DownloadFile(levelDataUrl, "Data/LevelData_Downloaded", OnLevelDataDownloadSuccess, OnLevelDataDownloadFail);
					}
				}
			}
		}
		
		if(downloadingGameSettingsVersion == -1)
		{
			if(handShakeData.settingsVersionToUse != null)
			{
				int gameSettingsVersion = (int)handShakeData.settingsVersionToUse;
				if(gameSettingsVersion > _settingsVersion && gameSettingsVersion > _waitingToPrepairGameSettingsVersion)
				{
					string gameSettingsUrl = handShakeData.settingsXmlURL;
					if(!string.IsNullOrEmpty(gameSettingsUrl))
					{
						downloadingGameSettingsVersion = gameSettingsVersion;
						DownloadManager.Instance.DownloadFile(gameSettingsUrl, "Data/GameSettings_Downloaded", OnSettingsDownloadSuccess, OnSettingsDownloadFail);
					}
				}
			}
		}
	}

	/// <summary>
	/// The version is recorded as waiting and persisted, then the in-flight marker is cleared.
	/// NewLevelDataReady is raised so callers can apply the file with CheckAndUpdateGameData.
	/// </summary>
	private void OnLevelDataDownloadSuccess(string filename)
	{
		SetWaitingToPrepairLevelDataVersion(downloadingLevelDataVersion);
		
		AnalyticsManager.LogEvent("GameData:LevelData:DownloadCompleted:Ver" + downloadingLevelDataVersion);
	
		downloadingLevelDataVersion = -1;
		EventManager.NewLevelDataReady();
	}
	
	/// <summary>
	/// Only the in-flight marker is cleared, so a later handshake can try the download again.
	/// </summary>
	private void OnLevelDataDownloadFail(string filename)
	{
		AnalyticsManager.LogError("GameData:LevelData:DownloadFailed:Ver" + downloadingLevelDataVersion);
		
		downloadingLevelDataVersion = -1;
	}
	
	private void OnSettingsDownloadSuccess(string filename)
	{
		SetWaitingToPrepairGameSettingsVersion(downloadingGameSettingsVersion);
		
		AnalyticsManager.LogEvent("GameData:GameSettings:DownloadComplete:Ver" + downloadingGameSettingsVersion);
		downloadingGameSettingsVersion = -1;
		EventManager.NewGameSettingsReady();
	}
	
	private void OnSettingsDownloadFail(string filename)
	{
		AnalyticsManager.LogError("GameData:GameSettings:DownloadFailed:Ver" + downloadingGameSettingsVersion);
	
		downloadingGameSettingsVersion = -1;
	}
	
	/// <summary>
	/// Persists only on change. Writing -1 persists the "nothing waiting" state.
	/// </summary>
	private void SetWaitingToPrepairLevelDataVersion(int version)
	{
		if(version == _waitingToPrepairLevelDataVersion)	return;
		
		_waitingToPrepairLevelDataVersion = version;
		PlayerPrefs.SetInt(waitingToPrepairLevelDataVerKey, version);
	}
	
	public bool hasNewLevelData{
		get{
			return _waitingToPrepairLevelDataVersion != -1;
		}
	}
	
	private void SetWaitingToPrepairGameSettingsVersion(int version)
	{
		if(version == _waitingToPrepairGameSettingsVersion)	return;
		
		_waitingToPrepairGameSettingsVersion = version;
		PlayerPrefs.SetInt(waitingToPrepairGameSettingsVerKey, version);
	}
	
	public bool hasNewGameSettings{
		get{
			return _waitingToPrepairGameSettingsVersion != -1;
		}
	}
	
	private void SetLastDownloadedLevelDataVersion(int version)
	{
		if(version == _lastDownloadedLevelDataVersion)	return;
		
		_lastDownloadedLevelDataVersion = version;
		PlayerPrefs.SetInt(lastDownloadedLevelDataVerKey, version);
	}
	
	private void SetLastDownloadedGameSettingsVersion(int version)
	{
		if(version == _lastDownloadedGameSettingsVersion)	return;
		
		_lastDownloadedGameSettingsVersion = version;
		PlayerPrefs.SetInt(lastDownloadedGameSettingsVerKey, version);
	}
	
	/// <summary>
	/// Pending downloads are applied first. SetNewGameSettings clears gameSettingsMustUpdate when
	/// it reloads, so the settings are not loaded twice in one call.
	/// </summary>
	public void CheckAndUpdateGameData()
	{
		SetNewLevelData();
		SetNewGameSettings();
		
		if(gameSettingsMustUpdate)
		{
			UpdateGameSettings();
		}
	}
	
	/// <summary>
	/// The last downloaded version is set before UpdateLevels, so LoadData picks up the newly
	/// prepared file. The waiting version is cleared whether or not preparation worked, so a failed
	/// file is not retried. _levelDataVersion is unchanged after a failure, so a later handshake
	/// can download the file again.
	/// </summary>
	private void SetNewLevelData()
	{
		if(_waitingToPrepairLevelDataVersion == -1)	return;
		
		Debug.Log("Replacing Level Data (version " + _waitingToPrepairLevelDataVersion + ")");
		
		if(PrepareDownloadedGameData("Data/LevelData_Downloaded", Config.levelDataFilename, _waitingToPrepairLevelDataVersion))
		{
			SetLastDownloadedLevelDataVersion(_waitingToPrepairLevelDataVersion);
			UpdateLevels();
		}
		
		SetWaitingToPrepairLevelDataVersion(-1);
	}
	
	private void SetNewGameSettings()
	{
		if(_waitingToPrepairGameSettingsVersion == -1)	return;
		
		Debug.Log("Replacing Game Settings (version " + _waitingToPrepairGameSettingsVersion + ")");
		
		if(PrepareDownloadedGameData("Data/GameSettings_Downloaded", Config.gameSettingsFilename, _waitingToPrepairGameSettingsVersion))
		{	
			SetLastDownloadedGameSettingsVersion(_waitingToPrepairGameSettingsVersion);
			UpdateGameSettings();
		}
		
		SetWaitingToPrepairGameSettingsVersion(-1);
	}
	#endregion

	#region Updating Data Files
	/// <summary>
	/// Turns a downloaded file into the stored copy that LoadData reads. The download is decrypted
	/// into Data/&lt;name&gt;.zip, unzipped into Data/, which must yield Data/&lt;name&gt;.xml, and
	/// encrypted again into Data/&lt;name&gt;. Each stage runs only if the previous ones worked,
	/// and each failure is logged to analytics. A missing downloaded file returns false before any
	/// work starts.
	/// </summary>
	private bool PrepareDownloadedGameData(string path, string originalFilename, int dataVersion)
	{
		if(!FileUtils.IsFileExists(path))
			return false;
		
		bool succeeded = true;
		
		string inputEncryptedFilePath 	= FileUtils.GetFullPath(path);
		string dataFolder 				= FileUtils.GetFullPath("Data/");
		string outputZipFilePath 		= dataFolder + originalFilename + ".zip";
		string zipFileExtractedFileName	= dataFolder + originalFilename + ".xml";
		string replacingEncryptedFilePath = dataFolder + originalFilename; 
		
		// The analytics prefix is chosen the same way LoadData tells level data apart.
		string eventFilePrefix = originalFilename.Contains(Config.levelDataFilename) ? "LevelData" : "GameSettings";
		//decrypting file
		if(System.IO.File.Exists(inputEncryptedFilePath))
		{
			try
			{
				Crypto.DecryptFile(inputEncryptedFilePath, outputZipFilePath, UserDData.GP22());
			}catch(Exception e)
			{
				Debug.LogWarning("Decrypt Error: " + e.Message);
				AnalyticsManager.LogError("GameData:" + eventFilePrefix + ":Prepare:DecryptFailed:Ver" + dataVersion + ":" + e.Message);
				
				succeeded = false;
			}
		}
		else
		{
			AnalyticsManager.LogError("GameData:" + eventFilePrefix + ":Prepare:DownloadedFileNotFound:Ver" + dataVersion);
			
			succeeded = false;
		}
		
		//unzipping file
		if(succeeded)
		{
			if(System.IO.File.Exists(outputZipFilePath))
			{
				try
				{
					ZipUtil.Unzip(outputZipFilePath, dataFolder);
				}catch(Exception e)
				{
					Debug.LogWarning("UnZip Error: " + e.Message);
					AnalyticsManager.LogError("GameData:" + eventFilePrefix + ":Prepare:UnzipFailed:Ver " + dataVersion);	
							
					succeeded = false;
				}
			}
			else
			{
				AnalyticsManager.LogError("GameData:" + eventFilePrefix + ":Prepare:ZipFileNotFound:Ver" + dataVersion);
				
				succeeded = false;
			}
		}
		
		//encrypting file
		if(succeeded)
		{
			if(System.IO.File.Exists(zipFileExtractedFileName))
			{
				try{
					Crypto.EncryptFile(zipFileExtractedFileName, replacingEncryptedFilePath, UserDData.GP21());
				}catch(Exception e)
				{
					Debug.LogWarning("Encrypt Error: " + e.Message);	
					AnalyticsManager.LogError("GameData:" + eventFilePrefix + ":Prepare:EncryptFailed:Ver " + dataVersion + ":" + e.Message);		
							
					succeeded = false;
				}
			}
			else
			{
				AnalyticsManager.LogError("GameData:" + eventFilePrefix + ":Prepare:PlainFileNotFound:Ver" + dataVersion);
				
				succeeded = false;
			}
		}
		
		if(succeeded)
		{
			AnalyticsManager.LogEvent("GameData:" + eventFilePrefix + ":PrepareFinished:Ver" + dataVersion);
		}
	
		//file removing
		System.IO.File.Delete(inputEncryptedFilePath);
		// File.Delete does nothing for a file that does not exist, so cleanup also runs after an
		// early failure. The downloaded and intermediate files are removed in every case.
		System.IO.File.Delete(outputZipFilePath);
		System.IO.File.Delete(zipFileExtractedFileName);
		
		return succeeded;
	}	
	#endregion

	#region AppUpdateCheck
	public bool appUpdateRecommended{
		get{
			return _appUpdateRecommended;
		}
	}
	
	public bool appUpdateRequried{
		get{
			return _appUpdateRequired;
		}
	}
	#endregion
	
	#region JobsDone
	/// <summary>
	/// Item timers refill their item. Roadblock timers are handled only as a kind of item timer:
	/// after the refill they also unlock their roadblock with reason "TIMER", which saves by
	/// default.
	/// </summary>
	private void OnTimerIsUp(Timer timer)
	{
		if(timer is InGameItemTimer)
		{
			FillInGameItem(((InGameItemTimer)timer).item);
			if(timer is RoadblockTimer)
			{
				RoadblockTimer roadblockTimer = (RoadblockTimer)timer;
				RoadblockUnlocked(roadblockTimer.levelMode, roadblockTimer.roadblockId, "TIMER");
			}
		}
	}
	#endregion

	#region Additional Info
	public long gameLaunchCount{
		get{
			return _gameLaunchCount;
		}
	}
	
	public long gameInstallTime{
		get{
			return _gameInstallTime;
		}
	}
	
	/// <summary>
	/// Written to PlayerPrefs only when the value changes.
	/// </summary>
	public bool remoteNotificationRegisteredOnce{
		get{ 
			return _remoteNotificationRegisteredOnce;
		}
		set{
			if(_remoteNotificationRegisteredOnce == value)
				return;
			
			_remoteNotificationRegisteredOnce = value;
			PlayerPrefs.SetInt(remoteNotificationRegisteredOnceKey, _remoteNotificationRegisteredOnce ? 1 : 0);
		}
	}
	
	public long welcomeSocialPopupLastShowTime{
		get{
			return _welcomeSocialPopupLastShowTime;
		}
		// Stored as a string in PlayerPrefs for the same long-value reason as the install time.
		set{
			if(_welcomeSocialPopupLastShowTime == value)
				return ;
			
			_welcomeSocialPopupLastShowTime = value;
			PlayerPrefs.SetString(welcomeSocialPopupLastShowTimeKey, _welcomeSocialPopupLastShowTime.ToString());
		}
	}
	#endregion
}
