/*
 * Keeps one player's saved game state in memory and mirrors each change into an XmlDocument, which
 * is written to a per-player file whose name comes from the player id. The constructor either
 * loads that file through Load, which passes each top-level element to a matching Set parser, or
 * builds a new document with guest defaults. Setters update a field, rewrite the matching XML
 * child through ChangeNodeValue, and call Save unless they are given save false. Passing save
 * false lets batch paths such as SetServerData and InitRoadblock write the file once.
 * InitInGameItems must run after construction to attach settings to the items and to start the
 * energy and roadblock timers. Only the most recently constructed instance stays subscribed to the
 * EventManager item and settings events.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using UnityEngine;
using Ixtefen;

/// <summary>
/// User Data = This class holds and responsible for User's all saved data in the game.
/// </summary>
public class UserData {

	#region VARIABLES

	/// <summary>
	/// Placeholder id for a user the server has not yet identified. It becomes part of the file
	/// name, so this player's data sits in UserData_guest until IngestServerData renames it under
	/// the server id.
	/// </summary>
	public static string guestPlayerName = "guest";
	/// <summary>
	/// Marks a pre-booster id in server data. SetServerData strips this prefix, so Pre_ followed by
	/// a booster name unlocks that booster in the pre-booster list rather than the booster list.
	/// </summary>
	public static string preBossterPrefix = "Pre_";
	/// <summary>
	/// The instance whose handlers are on the EventManager events. Each new constructor removes the
	/// previous instance's handlers before adding its own, so item and settings events reach one
	/// instance at a time.
	/// </summary>
	static UserData _activeInstance;
	// The number of level modes; per-mode arrays are indexed by (int)LevelMode.
	const int levelModeCount = (int)LevelMode.Ninja + 1;

	DataManager dataManager;
	/// <summary>
	/// Shared timer singleton. The constructor calls RemoveAll on it, so timers started for an
	/// earlier user are gone before InitInGameItems adds this user's timers.
	/// </summary>
	MainTimer mainTimer;

	/// <summary>
	/// Energy entry taken from _inGameItems by InitEnergy. It stays null until InitInGameItems has
	/// run.
	/// </summary>
	InGameItem _energyItem;
	
	string _userName;
	string _password;
	string _playerId;
	string _displayName;
	string _facebookId;
	bool _didRegisterUserName;

	bool _isTestUser;

	int _hardCoin;
	int _softCoin;
	/// <summary>
	/// Items keyed by settings key. Items read by Load have null settings until UpdateInGameItems
	/// attaches them.
	/// </summary>
	Dictionary<string, InGameItem> _inGameItems;
	int _collectedEnergyCount;

	LevelMode _currentLevelMode;
	bool _isNinjaLevelsTutorialShowed;
	bool _didSpendMoney;
	long _energyRefillVideoTrackTime;
	int _energyRefillVideoTrackCount;
	int _bonusMissCountForReminder;
	int _bonusTouchReminderShowCount;
	int _bonusTouchTutorialRestartCount;
	long _starterPackStartTime;
	bool _starterPackPurchased;
	/// <summary>
	/// Highest finished level per mode. SetServerData only moves it upward, when the server value
	/// is larger than the local one.
	/// </summary>
	int[] _lastFinishedLevel = new int[levelModeCount];
	bool[] _isCurrenLevelJustUnlocked = new bool[levelModeCount];

	/// <summary>
	/// Progress per mode, where entry level - 1 holds that level's stars and score. A list of 5
	/// entries therefore covers levels 1 to 5.
	/// </summary>
	List<LevelProgressData>[] _levelsProgress = new List<LevelProgressData>[levelModeCount];
	/// <summary>
	/// Both offer ids stay -1 until a value is loaded from a StarterPack element or assigned
	/// through the properties below.
	/// </summary>
	int _starterPackCurrentOfferId = -1;
	int _starterPackPurchasedOfferId = -1;
	int _levelRewardPopupHelperButtonShowCount;

	List<BoosterType> _unlockedBoosters;
	List<BoosterType> _unlockedPreBoosters;
	List<BonusType> _unlockedBonuses;
	List<TutorialType> _completedTutorials;
	List<string>[] _unlockedRoadblocks = new List<string>[levelModeCount];
	/// <summary>
	/// For each mode, maps a roadblock id to the Facebook ids of the friends who sent a pass for
	/// it.
	/// </summary>
	Dictionary<string, List<string>>[] _roadblockFriendPasses = new Dictionary<string,List<string>>[levelModeCount];
	List<string> _collectedRewards;
	/// <summary>
	/// Stays null until a purchase is loaded or added, and UnprocessedPurchases returns it as is.
	/// </summary>
	List<DLPurchase> _purchases;
	Dictionary<string, string> _segments;

	/// <summary>
	/// Created with the player id, and re-pointed by ChangeId in IngestServerData when a guest
	/// receives a server id.
	/// </summary>
	UserDurableRequestQueue _durableRequestQueue;

	public bool attemptingHandShake = false;
	public bool handshakeComplete = false;
	public bool needsToRecoverFromTimeOut = false;
	public bool gettingGameProgress = false;
	public object currentHardRequest;

	/// <summary>
	/// Document mirrored by the setters. The XmlNode fields below point into it, so updates never
	/// search from the root. StarterPack, Rewards, Purchases and Analytics nodes stay null until
	/// their Create methods run or Load finds them.
	/// </summary>
	XmlDocument xmlDoc;
	XmlNode rootNode;
	XmlNode playerNode;
	XmlNode playerStatusNode;
	XmlNode resourcesNode;
	XmlNode inGameItemNode;
	XmlNode unlockedBoosterNode;
	XmlNode unlockedPreBoosterNode;
	XmlNode unlockedBonusNode;
	XmlNode completedTutorialNode;
	/// <summary>
	/// Per-mode element arrays, indexed the same way as the per-mode data arrays.
	/// </summary>
	XmlNode[] roadblockFriendPassNode;
	XmlNode[] unlockedRoadblockNode;
	XmlNode levelsStatusNode;
	XmlNode[] levelsProgressNode;
	XmlNode starterPackNode;
	XmlNode rewardsCollectedNode;
	XmlNode rewardsUserSettingsNode;
	XmlNode purchasesNode;
	XmlNode segmentsNode;
	XmlNode analyticsNode;

	/// <summary>
	/// Each mode keeps a single level number with its fail count. FailCountBeforeFinishLevel
	/// reports the count only for that stored level.
	/// </summary>
	int[] _levelNumberForFailCountBeforeFinishLevel = new int[levelModeCount];
	int[] _failCountBeforeFinishLevel = new int[levelModeCount];

	/// <summary>
	/// Timers that run for the whole session, looked up by item through GetCoreTimer.
	/// AddToCoreTimer adds a timer to this list only once.
	/// </summary>
	public List<InGameItemTimer> coreTimers = new List<InGameItemTimer>();

	#endregion


	#region INIT

	/// <summary>
	/// An empty id leaves the instance with no document, no collections, no queue and no event
	/// subscription. Save then returns without writing because xmlDoc is null.
	/// </summary>
	public UserData(string playerId, DataManager aDataManager)
	{
		if (string.IsNullOrEmpty(playerId))
			return;

		dataManager = aDataManager;
		mainTimer = MainTimer.Instance;
		// Clears the shared timers before this user's timers are created by InitInGameItems.
		mainTimer.RemoveAll();

		_inGameItems = new Dictionary<string, InGameItem>();
		_unlockedBoosters = new List<BoosterType>();
		_unlockedPreBoosters = new List<BoosterType>();
		_unlockedBonuses = new List<BonusType>();
		_completedTutorials = new List<TutorialType>();
		_unlockedRoadblocks[(int)LevelMode.Casual] = new List<string>();
		_unlockedRoadblocks[(int)LevelMode.Ninja] = new List<string>();
		_roadblockFriendPasses[(int)LevelMode.Casual] = new Dictionary<string, List<string>>();
		_roadblockFriendPasses[(int)LevelMode.Ninja] = new Dictionary<string, List<string>>();

		_levelsProgress[(int)LevelMode.Casual] = new List<LevelProgressData>();
		_levelsProgress[(int)LevelMode.Ninja] = new List<LevelProgressData>();

		_collectedRewards = new List<string>();
		_segments = new Dictionary<string, string>();

		// Moves the event subscription from the previous instance to this one, so a replaced
		// instance no longer changes items or timers.
		if (_activeInstance != null)
		{
			EventManager.OnInGameItemChanged -= _activeInstance.OnInGameItemChanged;
			EventManager.OnGameSettingsChanged -= _activeInstance.OnGameSettingsChanged;
		}
		_activeInstance = this;

		EventManager.OnInGameItemChanged += OnInGameItemChanged;
		EventManager.OnGameSettingsChanged += OnGameSettingsChanged;
		
		// If load data for a player id is failed, default values for the user are generated.
		// In generated user data, id is set as "guest" and all player name's are generated randomly.
		// When device is connected server, then received player id replaces it.
		bool loadeSuccess = Load(playerId);
		// Load fails on a missing or empty file and on XML that does not parse. Either case falls
		// through to building a new document.
		if (!loadeSuccess)
		{
			Debug.Log("User Data Created!");
			
			// The root and Player nodes come first because the setters below write their values as
			// children of playerNode through ChangeNodeValue.
			xmlDoc = new XmlDocument();
			rootNode = xmlDoc.CreateNode(XmlNodeType.Element, "UserData", string.Empty);
			xmlDoc.AppendChild(rootNode);
			
			playerNode = xmlDoc.CreateNode(XmlNodeType.Element, "Player", string.Empty);
			rootNode.AppendChild(playerNode);
			
			// Passing save false here delays the write until the Save at the end, when every
			// section node exists.
			SetPlayerId(guestPlayerName, false);
			SetDisplayName(guestPlayerName, false);
			SetUserName(Utils.RandomUserName(), false);
			SetPassword(Utils.RandomPassword(), false);
			
			playerStatusNode = xmlDoc.CreateNode(XmlNodeType.Element, "PlayerStatus", string.Empty);
			rootNode.AppendChild(playerStatusNode);
			
			resourcesNode = xmlDoc.CreateNode(XmlNodeType.Element, "Resources", string.Empty);
			rootNode.AppendChild(resourcesNode);
			
			inGameItemNode = xmlDoc.CreateNode(XmlNodeType.Element, "InGameItems", string.Empty);
			rootNode.AppendChild(inGameItemNode);
			
			unlockedBoosterNode = xmlDoc.CreateNode(XmlNodeType.Element, "UnlockedBoosters", string.Empty);
			rootNode.AppendChild(unlockedBoosterNode);

			unlockedPreBoosterNode = xmlDoc.CreateNode(XmlNodeType.Element, "UnlockedPreBoosters", string.Empty);
			rootNode.AppendChild(unlockedPreBoosterNode);

			unlockedBonusNode = xmlDoc.CreateNode(XmlNodeType.Element, "UnlockedBonuses", string.Empty);
			rootNode.AppendChild(unlockedBonusNode);

			//Roadblock
			XmlNode roadblocksNode = xmlDoc.CreateNode(XmlNodeType.Element, "Roadblocks", string.Empty);
			rootNode.AppendChild(roadblocksNode);

			XmlNode unlockedNode = xmlDoc.CreateNode(XmlNodeType.Element, "Unlocked", string.Empty);
			roadblocksNode.AppendChild(unlockedNode);

			unlockedRoadblockNode = new XmlNode[levelModeCount];
			unlockedRoadblockNode[(int)LevelMode.Casual] = xmlDoc.CreateNode(XmlNodeType.Element, "Casual", string.Empty);
			unlockedNode.AppendChild(unlockedRoadblockNode[(int)LevelMode.Casual]);
			unlockedRoadblockNode[(int)LevelMode.Ninja] = xmlDoc.CreateNode(XmlNodeType.Element, "Ninja", string.Empty);
			unlockedNode.AppendChild(unlockedRoadblockNode[(int)LevelMode.Ninja]);

			// Casual R1 starts unlocked. This call keeps the default save, so the document is also
			// written at this point and the unlock event is raised. The Save below writes the
			// document again once all nodes exist.
			RoadblockUnlocked(LevelMode.Casual, "R1");

			XmlNode friendPassNode = xmlDoc.CreateNode(XmlNodeType.Element, "FriendPass", string.Empty);
			roadblocksNode.AppendChild(friendPassNode);

			roadblockFriendPassNode = new XmlNode[levelModeCount];
			roadblockFriendPassNode[(int)LevelMode.Casual] = xmlDoc.CreateNode(XmlNodeType.Element, "Casual", string.Empty);
			friendPassNode.AppendChild(roadblockFriendPassNode[(int)LevelMode.Casual]);
			roadblockFriendPassNode[(int)LevelMode.Ninja] = xmlDoc.CreateNode(XmlNodeType.Element, "Ninja", string.Empty);
			friendPassNode.AppendChild(roadblockFriendPassNode[(int)LevelMode.Ninja]);
			//Roadblock

			completedTutorialNode = xmlDoc.CreateNode(XmlNodeType.Element, "CompletedTutorials", string.Empty);
			rootNode.AppendChild(completedTutorialNode);

			levelsStatusNode = xmlDoc.CreateNode(XmlNodeType.Element, "LevelsStatus", string.Empty);
			rootNode.AppendChild(levelsStatusNode);

			XmlNode levelsProgressNodes = xmlDoc.CreateNode(XmlNodeType.Element, "LevelsProgress", string.Empty);
			rootNode.AppendChild(levelsProgressNodes);

			levelsProgressNode = new XmlNode[levelModeCount];
			levelsProgressNode[(int)LevelMode.Casual] = xmlDoc.CreateNode(XmlNodeType.Element, "Casual", string.Empty);
			levelsProgressNodes.AppendChild(levelsProgressNode[(int)LevelMode.Casual]);
			levelsProgressNode[(int)LevelMode.Ninja] = xmlDoc.CreateNode(XmlNodeType.Element, "Ninja", string.Empty);
			levelsProgressNodes.AppendChild(levelsProgressNode[(int)LevelMode.Ninja]);

			segmentsNode = xmlDoc.CreateNode(XmlNodeType.Element, "Segments", string.Empty);
			rootNode.AppendChild(segmentsNode);

			// A new document has no StarterPack, Rewards, Purchases or Analytics element. Their
			// Create methods add them the first time they are needed.
			Save();
		}

		// Created after the load or build step, so the queue uses the id read from the file, or
		// guest for a new user.
		_durableRequestQueue = new UserDurableRequestQueue(_playerId);
	}
	#endregion


	#region OBSERVER

	/// <summary>
	/// While its handlers sit on the static EventManager events, this instance stays reachable.
	/// This therefore can only run after a newer constructor has removed those handlers.
	/// </summary>
	~UserData()
	{
		EventManager.OnInGameItemChanged -= OnInGameItemChanged;
		EventManager.OnGameSettingsChanged -= OnGameSettingsChanged;
	}
	#endregion


	#region INGEST DATA

	/// <summary>
	/// Accepts server data in two cases: a guest user, who is first moved to the server's id, or a
	/// user whose id already matches. Data for any other id is dropped and nothing changes.
	/// </summary>
	public void IngestServerData(ServerData serverData)
	{
		// If player id of user data is "guest",
		// changing user data's player id as server sent
		if (_playerId == guestPlayerName)
		{
			// Changing user data's defailt player id as server sent
			string oldPlayerId = _playerId;
			string newPlayerId = serverData.playerId;
			
			// The id, the file name and the request queue are all moved to the new id before
			// SetServerData runs its own saves.
			SetPlayerId(newPlayerId, true);
			UserDataIO.RenameFile(GetFilename(oldPlayerId), GetFilename(newPlayerId), true);

			_durableRequestQueue.ChangePlayerId(newPlayerId);
		}
		// Else if ,player id is different with server sne player id,
		// that user data is ignored
		else if (_playerId != serverData.playerId)
		{
			return;
		}

		SetServerData(serverData);
	}
	
	/// <summary>
	/// Applies each non-null server field with save false, records whether anything changed and
	/// which modes got new level data, and then saves once. It then raises UserDataChanged and a
	/// UserLevelStatusChanged for each affected mode. Null fields keep their local values.
	/// </summary>
	private void SetServerData(ServerData serverData)
	{
		bool hasChanged = false;

		bool[] doesHaveNewLevelDatas = new bool[levelModeCount];
		// Null highest-completed values count as 0, so they never pass the > checks against a
		// local level of 0 or more. The initializer lists two values, and the compiler accepts
		// that only while levelModeCount is two.
		int[] hightestCompletedLevels = new int[levelModeCount] {serverData.hclCasual != null ? (int)(serverData.hclCasual) : 0, serverData.hclNinja != null ? (int)(serverData.hclNinja) : 0};

		// Player
		if (!string.IsNullOrEmpty(serverData.playerId))
		{
			SetPlayerId(serverData.playerId, false);
			hasChanged = true;
		}
		if (!string.IsNullOrEmpty(serverData.userName))
		{
			SetUserName(serverData.userName, false);
			hasChanged = true;
		}
		if (!string.IsNullOrEmpty(serverData.password))
		{
			SetPassword(serverData.password, false);
			hasChanged = true;
		}
		if (!string.IsNullOrEmpty(serverData.facebookId))
		{
			SetFacebookId(serverData.facebookId);
			hasChanged = true;
		}
		if (!string.IsNullOrEmpty(serverData.displayName))
		{
			SetDisplayName(serverData.displayName);
			hasChanged = true;
		}
		
		// Player Status
		if (serverData.isTestUser != null)
		{
			SetTestUser((bool)serverData.isTestUser, false);
			hasChanged = true;
		}

		// Resources
		if (serverData.hardCoins != null)
		{
			// The coin-changed events fire right after each field is set, before the single Save
			// at the end.
			SetHardCoin((int)serverData.hardCoins, false);
			EventManager.HardCoinCountChanged();
			hasChanged = true;
		}
		if (serverData.softCoins != null)
		{
			SetSoftCoin((int)serverData.softCoins, false);
			EventManager.SoftCoinCountChanged();
			hasChanged = true;
		}

		if (serverData.didSpendMoney != null)
		{
			SetDidSpendMoney((bool)serverData.didSpendMoney, false);
			hasChanged = true;
		}

		// Unlocked Boosters
		List<string> boosterIds = serverData.boostersUnlocked;
		if (boosterIds != null)
		{
			// For example, Pre_ followed by a booster name becomes that booster type and goes to
			// PreBoosterUnlocked. The same name without the prefix goes to BoosterUnlocked.
			int preBoosterPrefixLength = preBossterPrefix.Length;
			foreach (string boosterId in boosterIds)
			{
				bool isPreBooster = boosterId.StartsWith(preBossterPrefix);
				BoosterType type = Booster.GetType(isPreBooster ? boosterId.Substring(preBoosterPrefixLength) : boosterId);
				// Ids the lookup does not recognise map to None and are skipped. This includes
				// pre-booster ids whose suffix is unknown.
				if (type == BoosterType.None)
				{
					continue;
				}

				if (!isPreBooster)
				{
					BoosterUnlocked(type, false);
				}
				else
				{
					PreBoosterUnlocked(type, false);
				}
			}
			// This marks the data as changed whenever the list is present, even if every id was
			// already unlocked or skipped.
			hasChanged = true;
		}

		// Unlocked Bonuses
		List<string> bonusIds = serverData.bonusesUnlocked;
		if (bonusIds != null)
		{
			foreach (string bonusId in bonusIds)
			{
				BonusType type = Bonus.GetType(bonusId);
				if (type == BonusType.None)
				{
					continue;
				}
				
				BonusUnlocked(type, false);
			}
			hasChanged = true;
		}

		List<string> roadBlockIds = serverData.roadBlocksUnlocked;
		if(roadBlockIds != null)
		{

			// Counts are taken before any server ids are added, so the loop at the end can tell
			// which modes gained roadblocks. The arrays are indexed by enum position, which
			// matches (int)LevelMode while the mode values run from 0 upward.
			Array levelModes = Enum.GetValues(typeof(LevelMode));
			int levelModesLength = levelModes.Length;
			int[] unlockBlockCountsBefore = new int[levelModesLength];
			for(int i=0; i<levelModesLength; i++)
			{
				unlockBlockCountsBefore[i] = _unlockedRoadblocks[i].Count;
			}
				
			string casualRPrefix = Roadblock.GetRoadblockPrefix(LevelMode.Casual);
			string ninjaRPrefix = Roadblock.GetRoadblockPrefix(LevelMode.Ninja);
			foreach(string roadblockId in roadBlockIds)
			{
				// Any id that does not start with the casual prefix is treated as Ninja, and the
				// length of the ninja prefix is cut from it.
				LevelMode levelMode = roadblockId.StartsWith(casualRPrefix) ? LevelMode.Casual : LevelMode.Ninja;
				string id = levelMode == LevelMode.Casual ? roadblockId.Substring(casualRPrefix.Length) : roadblockId.Substring(ninjaRPrefix.Length);
				RoadblockUnlocked(levelMode, id, false);			
			}
			
			int levelModeIndex = 0;
			foreach(LevelMode levelMode in levelModes)
			{
				// This runs before _lastFinishedLevel is raised further down, so the local value
				// still holds the old level. Example: local 20, server 30 and unlock levels R1 0,
				// R2 20, R3 40 unlock R1 and R2, because 30 is greater than 0 and 20, but not R3.
				// A mode with no local finished level is skipped.
				if(_lastFinishedLevel[levelModeIndex] > 0 && hightestCompletedLevels[levelModeIndex] > _lastFinishedLevel[levelModeIndex])
				{
					foreach(KeyValuePair<string, int> pair in Roadblock.unlockLevels)
					{
						if(hightestCompletedLevels[levelModeIndex] > pair.Value)
						{
							RoadblockUnlocked(levelMode, pair.Key, false);
						}
					}
				}
				levelModeIndex++;
			}
			
			//CAUTION: Check previous unlocked roadblocks count, and if new roadblock came for levelmode, set is new level data for that levelmode.
			for(int i=0; i<levelModesLength; i++)
			{
				// A mode counts as having new level data only if its roadblock count grew since
				// the snapshot above.
				if(_unlockedRoadblocks[i].Count > unlockBlockCountsBefore[i])
				{
					doesHaveNewLevelDatas[i] = true; //CAUTION: If new level comes, set data changed true.
				}
			}
			hasChanged = true;
		}

		// Set new values for in game items
		Dictionary<string, int> inGameItemList = serverData.vGoods;
		// Only keys already present locally are updated, through dataManager.ChangeInGameItemCount
		// with false. Server keys unknown to this user are ignored.
		if(inGameItemList != null)
		{
			foreach(KeyValuePair<string, int> item in inGameItemList)
			{
				string key = item.Key;
				
				// Is user data has a key of in game items
				if(_inGameItems.ContainsKey(key) == true)
					dataManager.ChangeInGameItemCount(_inGameItems[key], item.Value, false);
			}

			hasChanged = true;
		}

		// Hightest Completed Level - Casual
		if (hightestCompletedLevels[(int)LevelMode.Casual] > _lastFinishedLevel[(int)LevelMode.Casual])
		{
			// A player whose server casual level is already past ninjaModeMinLevel gets the ninja
			// tutorial flag set, so the tutorial is treated as shown.
			if (hightestCompletedLevels[(int)LevelMode.Casual] > dataManager.basicSettings.ninjaModeMinLevel
			    && !_isNinjaLevelsTutorialShowed)
			{
				SetIsNinjaLevelsTutorialShowed(true, false);
			}

			SetLastFinishedLevel(LevelMode.Casual, hightestCompletedLevels[(int)LevelMode.Casual], false);
			hasChanged = true;

			doesHaveNewLevelDatas[(int)LevelMode.Casual] = true; //CAUTION: If last level comes, set data changed true.
		}

		// Hightest Completed Level - Ninja
		if (hightestCompletedLevels[(int)LevelMode.Ninja] > _lastFinishedLevel[(int)LevelMode.Ninja])
		{
			SetLastFinishedLevel(LevelMode.Ninja, hightestCompletedLevels[(int)LevelMode.Ninja], false);
			hasChanged = true;
			
			doesHaveNewLevelDatas[(int)LevelMode.Ninja] = true; //CAUTION: If last level comes, set data changed true.
		}

		// Casual Progress
		Dictionary<string, object> casualProgress = serverData.casualProgress;
		if(casualProgress != null)
		{
			// Progress from the server is treated as new level data for the mode whenever it is
			// present, whether or not any entry actually differed.
			UpdateLevelStatus(LevelMode.Casual, casualProgress, false);
			hasChanged = true;

			doesHaveNewLevelDatas[(int)LevelMode.Casual] = true; //CAUTION: If progress level comes, set data changed true.
		}
		
		// Ninja Progress
		Dictionary<string, object> ninjaProgress = serverData.ninjaProgress;
		if(ninjaProgress != null)
		{
			UpdateLevelStatus(LevelMode.Ninja, ninjaProgress, false);
			hasChanged = true;

			doesHaveNewLevelDatas[(int)LevelMode.Ninja] = true; //CAUTION: If progress level comes, set data changed true.
		}

		// Rewards
		Dictionary<string, bool> gifts = serverData.gifts;
		if (gifts != null)
		{
			bool doesRewardsChanged = false;
			foreach (KeyValuePair<string, bool> gift in gifts)
			{
				// CollectReward() method returns [bool] value for doesReceiptChange to batch the progress like save user data
				// Server rewards are filled only one time after hand shake and will not be changed while application is plaing.
				if (gift.Value)
				{
					// Only gifts marked true are collected. CollectReward returns false for ids
					// already collected, so the rewards event fires only when at least one new id
					// arrived.
					bool rewardCollectResult = CollectReward(gift.Key, false);
					if (rewardCollectResult)
					{
						doesRewardsChanged = true;
					}
				}
			}
			
			if (doesRewardsChanged)
			{
				EventManager.UserRewardsChanged();
				hasChanged = true;
			}
		}

		// Segments
		if (serverData.segments != null)
		{
			// UpdateSegments returns false when the incoming segments match the stored ones, which
			// leaves hasChanged and the segment event untouched.
			bool doesSegmentChanged = UpdateSegments(serverData.segments, false);
			if (doesSegmentChanged)
			{
				EventManager.UserSegmentChanged();
				hasChanged = true;
			}
		}

		// Update roadblock count before Save();
		if (doesHaveNewLevelDatas[(int)LevelMode.Casual])
		{
			// Roadblocks are recounted from each flagged mode's final last finished level before
			// the Save below, so the recount is part of what gets written.
			UpdateRoadblock(LevelMode.Casual, _lastFinishedLevel[(int)LevelMode.Casual], false, false);
		}
		if (doesHaveNewLevelDatas[(int)LevelMode.Ninja])
		{
			UpdateRoadblock(LevelMode.Ninja, _lastFinishedLevel[(int)LevelMode.Ninja], false, false);
		}

		// If there are changed datas, save it
		if (hasChanged)
		{
			// The file is written before UserDataChanged is raised, so listeners see state that is
			// already saved.
			Save();
		}

		// If there are changes in user data, send event for it
		if (hasChanged)
		{
			EventManager.UserDataChanged(this);
		}
		
		// Level status events come after UserDataChanged, one for each mode that received
		// roadblocks, a higher level or progress.
		if (doesHaveNewLevelDatas[(int)LevelMode.Casual])
		{
			EventManager.UserLevelStatusChanged(LevelMode.Casual, this);
		}
		
		if (doesHaveNewLevelDatas[(int)LevelMode.Ninja])
		{
			EventManager.UserLevelStatusChanged(LevelMode.Ninja, this);
		}
	}
	#endregion


	#region SETTINGS


	// Get data from Service and Update Datas
	
	private void UpdateLevelStatus(LevelMode levelMode, Dictionary<string, object> progress, bool save = true)
	{
		// Each value must be a GameSparks GSData, because the cast throws for any other type.
		// Stars come from the entry's ST number and score from its SC number, and an entry missing
		// either one is skipped.
		if (progress == null)
			return;
		
		int index = (int)levelMode;

		foreach (KeyValuePair<string, object> item in progress)
		{
			GameSparks.Core.GSData progressData = (GameSparks.Core.GSData)item.Value;
			
			long? stars = progressData.GetNumber("ST");
			long? score = progressData.GetNumber("SC");
			
			if (stars == null || score == null)
				continue;
			
			// The key's first character is dropped and the rest is parsed as the level. A key made
			// of one character followed by 7 therefore sets level 7.
			SetLevelsProgress(index, int.Parse(item.Key.Substring(1)), (int)(score), (int)(stars), false);
		}
		
		if (save)
			Save();
	}
	#endregion


	#region INGAME ITEM SECTION
	/// <summary>
	/// Must run after construction. It attaches settings to the items, because loaded ones have
	/// none, and adds items that are new in the settings. It then sets up energy and roadblocks and
	/// starts the energy core timer. InitEnergy runs before AddDefaultCoreTimers, so on the first
	/// call its core timer lookup finds nothing, and AddToCoreTimer starts the timer instead.
	/// </summary>
	public void InitInGameItems(Dictionary<string, InGameItemSettings> inGameItemSettings)
	{
		UpdateInGameItems(inGameItemSettings);
		
		InitEnergy();
		InitRoadblock();
		AddDefaultCoreTimers();
	}

	/// <summary>
	/// Known keys get their new settings. Unknown keys become items with firstStartAmount and
	/// fillStartTime 0, added to the document but not saved here.
	/// </summary>
	private void UpdateInGameItems(Dictionary<string, InGameItemSettings> inGameItemSettings)
	{
		foreach (InGameItemSettings settings in inGameItemSettings.Values)
		{
			string key = settings.key;
			
			if(_inGameItems.ContainsKey(key) == true)
			{
				InGameItem item = _inGameItems[key];
				item._SetSettings(settings);
			}
			else
			{
				AddInGameItems(key, new InGameItem(settings.firstStartAmount, 0, settings));
			}
		}
	}
	
	//CAUTION: Energy's timers always run in background.
	private void InitEnergy()
	{
		//Check if there is timer for energy. If there is, run it.
		_energyItem = _inGameItems[InGameItemKeys.GetEnergyKey()];
		// The energy and extra-slot items must exist in _inGameItems, or the dictionary lookups
		// throw. The core timer is taken off the main timer before the maximum changes. It is put
		// back only when it is not running and energy is below the new maximum, so full energy
		// ends with no running timer.
		InGameItemTimer energyCoreTimer = GetCoreTimer(_energyItem);
		if(energyCoreTimer != null)
			mainTimer.Remove(energyCoreTimer);
		
		// The extra-slot item's count feeds the energy maximum. Passing silence true keeps this
		// settings change quiet during setup.
		int extraSlotCount = _inGameItems[InGameItemKeys.GetExtraEnergySlotKey()].count;
		UpdateEnergyExtraSlotCount(extraSlotCount, true);
		
		energyCoreTimer = GetCoreTimer(_energyItem);
		if(energyCoreTimer != null && 
		   energyCoreTimer.isRunning == false && 
		   _energyItem.count < _energyItem.settings.maxAmount)
			mainTimer.Add(energyCoreTimer);
	}
	
	public InGameItem energyItem
	{
		get { return _energyItem; }
	}
	
	//CAUTION: When ever go to levelmap, update energy item's max amount.
	private void UpdateEnergyExtraSlotCount(int count, bool silence, bool save = true)
	{
		// Example: with defaultEnergySlotCount 5, a count of 2 and energyUnit 10, the maximum,
		// auto-fill limit and both cost counts all become 70.
		int maxAmount = (dataManager.defaultEnergySlotCount + count) * dataManager.basicSettings.energyUnit;
		SetInGameItemSettings(_energyItem, maxAmount, maxAmount, maxAmount, maxAmount, silence, save);
		
		// If the maximum drops below the current count, for example 90 against a new maximum of
		// 70, the count is cut to 70 and the fill start time is reset to 0.
		if(_energyItem.count > maxAmount)
			_energyItem._Change(maxAmount, 0, false);
	}
	#endregion

	#region USER SETTINGS - PLAYER SECTION

	public string playerId
	{
		get { return _playerId; }
	}
	
	private void SetPlayerId(string playerId, bool save = true)
	{
		// Equal values return early with no XML write and no Save. The other setters here follow
		// the same pattern, so repeating a value costs nothing.
		if (_playerId == playerId)
			return;

		_playerId = playerId;
		ChangeNodeValue(playerNode, "PlayerId", playerId);

		if (save)
		{
			Save();
		}
	}

	public string displayName
	{
		get { return _displayName; }
	}
	
	private void SetDisplayName(string displayName, bool save = true)
	{
		if (_displayName == displayName)
			return;
		
		_displayName = displayName;
		ChangeNodeValue(playerNode, "DisplayName", displayName);
		
		if (save)
		{
			Save();
		}
	}

	public string userName
	{
		get { return _userName; }
	}
	
	private void SetUserName(string userName, bool save = true)
	{
		if (_userName == userName) return;

		_userName = userName;
		ChangeNodeValue(playerNode, "UserName", userName);

		if (save)
		{
			Save();
		}
	}

	public string password
	{
		get { return _password; }
	}
	
	private void SetPassword(string password, bool save = true)
	{
		if (_password == password) return;

		_password = password;
		ChangeNodeValue(playerNode, "Password", password);
		
		if (save)
		{
			Save();
		}
	}

	public string facebookId
	{
		get { return _facebookId; }
	}
	
	private void SetFacebookId(string fadebookId, bool save = true)
	{
		if (_facebookId == fadebookId) return;

		_facebookId = fadebookId;
		ChangeNodeValue(playerNode, "FacebookId", fadebookId);
		
		if (save)
		{
			Save();
		}
	}

	//Returns if there's any linked FB acciunt to this player in GS
	public bool HasLinkedFBAccount()
	{
		// An empty or null stored Facebook id counts as no linked account.
		if(string.IsNullOrEmpty(_facebookId) == true)
			return false;
		else
			return true;
	}

	public bool didRegisterUserName
	{
		get { return _didRegisterUserName; }
		set {
			// This property always saves when the value changes. It has no save-false variant for
			// batching.
			if (_didRegisterUserName != value) {
				_didRegisterUserName = value;
				ChangeNodeValue(playerNode, "DidRegisterUserName", value);
				Save();
			}
		}
	}

	public bool isTestUser
	{
		get { return _isTestUser; }
	}

	private void SetTestUser(bool enabled, bool save = true)
	{
		if (_isTestUser == enabled) {
			return;
		}

		_isTestUser = enabled;
		ChangeNodeValue(playerNode, "TestUser", enabled);

		if (save) {
			Save();
		}
	}

	/// <summary>
	/// Reads the Player element and keeps a reference to it for later writes. Element names not
	/// listed are ignored, and flags read as true only for the exact text 1, which is how
	/// AppendValueToParent writes true.
	/// </summary>
	private void SetPlayer(XmlNode node)
	{
		playerNode = node;
		
		foreach (XmlNode childItem in node.ChildNodes)
		{
			string nodeName = childItem.Name;
			
			if (nodeName == "PlayerId")
			{
				_playerId = childItem.InnerText;
			}
			else if (nodeName == "DisplayName")
			{
				_displayName = childItem.InnerText;
			}
			else if (nodeName == "UserName")
			{
				_userName = childItem.InnerText;
			}
			else if (nodeName == "Password")
			{
				_password = childItem.InnerText;
			}
			else if (nodeName == "FacebookId")
			{
				_facebookId = childItem.InnerText;
			}
			else if (nodeName == "DidRegisterUserName")
			{
				_didRegisterUserName = (childItem.InnerText == "1" ? true : false);
			}
			else if (nodeName == "TestUser")
			{
				_isTestUser = (childItem.InnerText == "1" ? true : false);
			}
		}
	}
	
	/// <summary>
	/// Fields missing from the file keep their defaults. Numeric fields go through Parse, so their
	/// text must be plain digits.
	/// </summary>
	private void SetPlayerStatus(XmlNode node)
	{
		playerStatusNode = node;
		
		foreach (XmlNode childItem in node.ChildNodes)
		{
			string nodeName = childItem.Name;

			if (nodeName == "IsNinjaLevelsTutorialShowed")
			{
				_isNinjaLevelsTutorialShowed = (childItem.InnerText == "1" ? true : false);
			}
			else if (nodeName == "DidSpendMoney")
			{
				_didSpendMoney = (childItem.InnerText == "1" ? true : false);
			}
			else if (nodeName == "EnergyRefillVideoTrackTime")
			{
				_energyRefillVideoTrackTime = long.Parse(childItem.InnerText);
			}
			else if (nodeName == "EnegryRefillVideoTrackCount")
			{
				_energyRefillVideoTrackCount = int.Parse(childItem.InnerText);
			}
			else if (nodeName == "BonusMissCountForReminder")
			{
				_bonusMissCountForReminder = int.Parse(childItem.InnerText);
			}
			else if (nodeName == "BonusTouchReminderShowCount")
			{
				_bonusTouchReminderShowCount = int.Parse(childItem.InnerText);
			}
			else if (nodeName == "BonusTouchTutorialRestartCount")
			{
				_bonusTouchTutorialRestartCount = int.Parse(childItem.InnerText);
			}
		}
	}

	public bool isNinjaLevelsTutorialShowed
	{
		get { return _isNinjaLevelsTutorialShowed; }
		set { SetIsNinjaLevelsTutorialShowed(value); }
	}
	
	private void SetIsNinjaLevelsTutorialShowed(bool status, bool save = true)
	{
		// SetServerData calls this with save false so the tutorial flag is part of its single
		// batch write.
		if (_isNinjaLevelsTutorialShowed == status) return;

		_isNinjaLevelsTutorialShowed = status;
		ChangeNodeValue(playerStatusNode, "IsNinjaLevelsTutorialShowed", _isNinjaLevelsTutorialShowed);

		if (save)
		{
			Save();
		}
	}

	public bool didSpendMoney
	{
		get { return _didSpendMoney; }
		set { SetDidSpendMoney(value); }
	}

	private void SetDidSpendMoney(bool spend, bool save = true)
	{
		if (_didSpendMoney == spend) return;
		
		_didSpendMoney = spend;
		ChangeNodeValue(playerStatusNode, "DidSpendMoney", spend);
		
		if (save)
		{
			Save();
		}
	}

	public long energyRefillVideoTrackTime
	{
		get { return _energyRefillVideoTrackTime; }
		set
		{
			if (_energyRefillVideoTrackTime != value)
			{
				_energyRefillVideoTrackTime = value;
				ChangeNodeValue(playerStatusNode, "EnergyRefillVideoTrackTime", value);
				Save();
			}
		}
	}

	public int energyRefillVideoTrackCount
	{
		get { return _energyRefillVideoTrackCount; }
		set
		{
			if (_energyRefillVideoTrackCount != value)
			{
				_energyRefillVideoTrackCount = value;
				// Uses the same element name that SetPlayerStatus reads back.
				ChangeNodeValue(playerStatusNode, "EnegryRefillVideoTrackCount", value);
				Save();
			}
		}
	}

	public int bonusMissCountForReminder
	{
		get { return _bonusMissCountForReminder; }
		set { SetBonusMissCountForReminder(value); }
	}

	public void SetBonusMissCountForReminder(int count, bool save = true)
	{
		if (_bonusMissCountForReminder == count) return;

		_bonusMissCountForReminder = count;
		ChangeNodeValue(playerStatusNode, "BonusMissCountForReminder", count);
		
		if (save)
		{
			Save();
		}
	}
	
	public int bonusTouchReminderShowCount
	{
		get { return _bonusTouchReminderShowCount; }
		set { SetBonusTouchReminderShowCount(value); }
	}

	public void SetBonusTouchReminderShowCount(int count, bool save = true)
	{
		if (_bonusTouchReminderShowCount == count) return;
		
		_bonusTouchReminderShowCount = count;
		ChangeNodeValue(playerStatusNode, "BonusTouchReminderShowCount", count);
		
		if (save)
		{
			Save();
		}
	}

	public int bonusTouchTutorialRestartCount
	{
		get { return _bonusTouchTutorialRestartCount; }
		set { SetBonusTouchTutorialRestartCount(value); }
	}

	public void SetBonusTouchTutorialRestartCount(int count, bool save = true)
	{
		if (_bonusTouchTutorialRestartCount == count) return;
		
		_bonusTouchTutorialRestartCount = count;
		ChangeNodeValue(playerStatusNode, "BonusTouchTutorialRestartCount", count);
		
		if (save)
		{
			Save();
		}
	}
	#endregion
	
	#region USER SETTINGS - RESOURCES

	public int hardCoin
	{
		get { return _hardCoin; }
		set { SetHardCoin(value); }
	}
	
	public void SetHardCoin(int count, bool save = true)
	{
		if (_hardCoin == count) return;
		
		_hardCoin = count;
		ChangeNodeValue(resourcesNode, "HardCoin", count);
		
		if (save)
		{
			Save();
		}
	}
	
	public int softCoin
	{
		get { return _softCoin; }
		set { SetSoftCoin(value); }
	}
	
	public void SetSoftCoin(int count, bool save = true)
	{
		if (_softCoin == count) return;
		
		_softCoin = count;
		ChangeNodeValue(resourcesNode, "SoftCoin", count);
		
		if (save)
		{
			Save();
		}
	}
	
	public int collectedEnergyCount
	{
		get { return _collectedEnergyCount; }
		set
		{
			if (_collectedEnergyCount != value)
			{
				_collectedEnergyCount = value;
				ChangeNodeValue(resourcesNode, "CollectedEnergy", value);
				Save();
			}
		}
	}
	
	/// <summary>
	/// Reads coins and the collected energy count. Missing elements leave the values at 0, and the
	/// setters add the elements on first change.
	/// </summary>
	private void SetResources(XmlNode node)
	{
		resourcesNode = node;
		
		foreach (XmlNode childItem in node.ChildNodes)
		{
			string nodeName = childItem.Name;

			if (nodeName == "HardCoin")
			{
				_hardCoin = int.Parse(childItem.InnerText);
			}
			else if (nodeName == "SoftCoin")
			{
				_softCoin = int.Parse(childItem.InnerText);
			}
			else if (nodeName == "CollectedEnergy")
			{
				_collectedEnergyCount = int.Parse(childItem.InnerText);
			}
		}
	}
	#endregion

	#region USER SETTINGS - LEVEL

	private void SetLevelsStatus(XmlNode node)
	{
		levelsStatusNode = node;
		
		foreach (XmlNode childItem in node.ChildNodes)
		{
			string nodeName = childItem.Name;

			if (nodeName == "CurrentLevelMode")
			{
				// The mode is stored as the enum's int value, which is the form the
				// currentLevelMode setter writes.
				_currentLevelMode = (LevelMode)int.Parse(childItem.InnerText);
			}
			else if (nodeName == "LastFinishedLevels")
			{
				// The array length comes from the file, so a stored value with fewer entries than
				// levelModeCount gives a shorter array.
				_lastFinishedLevel = Utils.ConvertToIntArray(childItem.InnerText);
			}
			else if (nodeName == "IsCurrentLevelJustUnlocked")
			{
				_isCurrenLevelJustUnlocked = Utils.ConvertToBoolArray(childItem.InnerText);
			}
		}
	}

	public LevelMode currentLevelMode
	{
		get { return _currentLevelMode; }
		set
		{
			if (_currentLevelMode != value)
			{
				_currentLevelMode = value;
				ChangeNodeValue(levelsStatusNode, "CurrentLevelMode", (int)_currentLevelMode);
				Save();
			}
		}
	}

	public int LastFinishedLevel(LevelMode levelMode)
	{
		return _lastFinishedLevel[(int)levelMode];
	}

	public void SetLastFinishedLevel(LevelMode levelMode, int level, bool save=true)
	{
		int index = (int)levelMode;
		if (_lastFinishedLevel[index] == level)
			return;

		_lastFinishedLevel[index] = level;
		// The whole per-mode array is rewritten as one string, which SetLevelsStatus reads back
		// with ConvertToIntArray.
		ChangeNodeValue(levelsStatusNode, "LastFinishedLevels", Utils.ConvertToString(_lastFinishedLevel));
		
		if (save)
			Save();
	}
	
	public bool IsCurrenLevelJustUnlocked(LevelMode levelMode)
	{
		return _isCurrenLevelJustUnlocked[(int)levelMode];
	}
	
	public void SetIsCurrenLevelJustUnlocked(LevelMode levelMode, bool unlocked, bool save=true)
	{
		int index = (int)levelMode;
		if (_isCurrenLevelJustUnlocked[index] == unlocked)
			return;
		
		_isCurrenLevelJustUnlocked[index] = unlocked;
		// Stored the same way as the finished levels, with ConvertToBoolArray doing the reading on
		// load.
		ChangeNodeValue(levelsStatusNode, "IsCurrentLevelJustUnlocked", Utils.ConvertToString(_isCurrenLevelJustUnlocked));
		
		if (save)
			Save();
	}
	#endregion

	#region USER SETTINGS - STARTER PACK
	public int starterPackCurrentOfferId
	{
		get { return _starterPackCurrentOfferId; }
		set
		{
			if (_starterPackCurrentOfferId != value)
			{
				_starterPackCurrentOfferId = value;

				// A new or older document may have no StarterPack element yet, so each starter
				// pack setter creates it on first use.
				if (starterPackNode == null) CreateStaterPackNode();

				ChangeNodeValue(starterPackNode, "StarterPackCurrentOfferId", starterPackCurrentOfferId);
				Save();
			}
		}
	}
	
	public int starterPackPurchasedOfferId
	{
		get { return _starterPackPurchasedOfferId; }
		set
		{
			if (_starterPackPurchasedOfferId != value)
			{
				_starterPackPurchasedOfferId = value;
				
				if (starterPackNode == null) CreateStaterPackNode();
				
				ChangeNodeValue(starterPackNode, "StarterPackPurchasedOfferId", _starterPackPurchasedOfferId);
				Save();
			}
		}
	}
	
	public long starterPackStartTime
	{
		get { return _starterPackStartTime; }
		set
		{
			if (_starterPackStartTime != value)
			{
				_starterPackStartTime = value;

				if (starterPackNode == null) CreateStaterPackNode();

				ChangeNodeValue(starterPackNode, "StarterPackStartTime", _starterPackStartTime);
				Save();
			}
		}
	}
	
	public bool starterPackPurchased
	{
		get { return _starterPackPurchased; }
		set
		{
			if (_starterPackPurchased != value)
			{
				_starterPackPurchased = value;
				
				if (starterPackNode == null) CreateStaterPackNode();
				
				ChangeNodeValue(starterPackNode, "StarterPackPurchased", _starterPackPurchased);
				Save();
			}
		}
	}

	/// <summary>
	/// Idempotent. Each starter pack setter can call it without first checking whether another
	/// setter already created the node.
	/// </summary>
	private void CreateStaterPackNode()
	{
		if (starterPackNode != null) return;
		
		starterPackNode = xmlDoc.CreateNode(XmlNodeType.Element, "StarterPack", string.Empty);
		rootNode.AppendChild(starterPackNode);
	}
	
	/// <summary>
	/// Read values replace the -1 and false defaults. Flags use the same 1/0 text form as the other
	/// bool elements.
	/// </summary>
	private void SetStarterPack(XmlNode node)
	{
		starterPackNode = node;
		
		foreach (XmlNode childItem in node.ChildNodes)
		{
			string nodeName = childItem.Name;
			
			if (nodeName == "StarterPackCurrentOfferId")
			{
				_starterPackCurrentOfferId = int.Parse(childItem.InnerText);
			}
			else if (nodeName == "StarterPackPurchasedOfferId")
			{
				_starterPackPurchasedOfferId = int.Parse(childItem.InnerText);
			}
			else if (nodeName == "StarterPackStartTime")
			{
				_starterPackStartTime = long.Parse(childItem.InnerText);
			}
			else if (nodeName == "StarterPackPurchased")
			{
				_starterPackPurchased = (childItem.InnerText == "1" ? true : false);
			}
		}
	}
	#endregion

	#region USER SETTINGS - GET ALL INGAME ITEMS
	public Dictionary<string, InGameItem> inGameItems
	{
		get { return _inGameItems; }
	}
	
	/// <summary>
	/// Updates the live item first, then the Item element whose key attribute matches. An item with
	/// no such element keeps its XML unchanged. Every Item child must carry a key attribute for the
	/// lookup to work.
	/// </summary>
	public void SetInGameItem(InGameItem item, int count, long fillStartTime, bool silence = false, bool save = true)
	{
		string key = item.settings.key;

		item._Change(count, fillStartTime, silence);
		
		foreach (XmlNode childItem in inGameItemNode.ChildNodes)
		{
			if(childItem.Attributes["key"].Value == key)
			{
				ChangeNodeValue(childItem, "count", count);
				ChangeNodeValue(childItem, "fillStartTime", fillStartTime);
				break;
			}
		}
		
		if (save)
		{
			Save();
		}
	}
	
	public void SetInGameItemSettings(InGameItem item, int maxAmount, int maxAutoFillCount, int costItemCount = -1, int specialCostItemCount = -1, bool silence = false, bool save = true)
	{
		InGameItemSettings itemSettings = item.settings;

		// Negative limits are clamped to 0, and the cost counts are passed through unchanged.
		if(maxAmount < 0)
			maxAmount = 0;
		
		if(maxAutoFillCount < 0)
			maxAutoFillCount = 0;
					
		// Starts a refill when the item has a time cost, a positive auto-fill limit, a count below
		// that limit and no fill in progress. For example, count 3, a new limit of 5 and
		// fillStartTime 0 set fillStartTime to the current GMT seconds, quietly.
		if(item.settings.timeCost.amount > 0 && 
		   maxAutoFillCount > 0 && 
		   item.count < maxAutoFillCount && 
		   item.fillStartTime == 0)
		{
			SetInGameItem(item, item.count, Utils.GetGMTInSeconds(), true, save);
			Debug.Log(" * REFILL: " + item.settings.key + " " + save);
		}
				
		// Applied after the refill check, which has already used the new maxAutoFillCount.
		itemSettings._Change(maxAmount, maxAutoFillCount, costItemCount, specialCostItemCount, silence);
	}
	
	private void SetInGameItems(XmlNode node)
	{
		inGameItemNode = node;
		
		foreach (XmlNode itemNode in node.ChildNodes)
		{
			// Loaded items get null settings, so nothing may read item.settings until
			// UpdateInGameItems has run. A repeated key in the file makes Dictionary.Add throw.
			_inGameItems.Add(itemNode.Attributes["key"].Value, 
			                 new InGameItem(int.Parse(itemNode.SelectSingleNode("count").InnerText), 
			               					long.Parse(itemNode.SelectSingleNode("fillStartTime").InnerText), 
			               					null));
		}
	}
	
	/// <summary>
	/// Adds the item to the dictionary and the document together, writing both count and
	/// fillStartTime, so SetInGameItem can later find the element by key.
	/// </summary>
	private void AddInGameItems(string key, InGameItem item)
	{
		_inGameItems.Add(key, item);
		
		XmlNode itemNode = xmlDoc.CreateNode(XmlNodeType.Element, "Item", string.Empty);
		inGameItemNode.AppendChild(itemNode);
		
		XmlAttribute keyAttr = xmlDoc.CreateAttribute("key");
		keyAttr.Value = key;
		itemNode.Attributes.Append(keyAttr);
		
		AppendValueToParent(itemNode, "count", item.count);
		AppendValueToParent(itemNode, "fillStartTime", item.fillStartTime);
	}
	#endregion

	#region USER SETTINGS - UNLOCKED BOOSTERS
	/// <summary>
	/// Each child element is named after a BoosterType. Names the lookup does not recognise are
	/// dropped on load.
	/// </summary>
	private void SetBoosterStatus(XmlNode node)
	{
		unlockedBoosterNode = node;
		
		foreach (XmlNode boosterNode in node.ChildNodes)
		{
			BoosterType type = Booster.GetType(boosterNode.Name);

			if (type == BoosterType.None)
				continue;
			
			_unlockedBoosters.Add(type);
		}
	}
	
	/// <summary>
	/// Returns true only when the type is newly added. None and repeats return false without
	/// touching the document or saving.
	/// </summary>
	public bool BoosterUnlocked(BoosterType type, bool save = true)
	{
		if (type == BoosterType.None)
			return false;
		
		if (_unlockedBoosters.Contains(type))
			return false;
		
		_unlockedBoosters.Add(type);
		
		// The element name is the enum's ToString text, which SetBoosterStatus maps back to the
		// type with Booster.GetType.
		XmlNode boosterNode = xmlDoc.CreateNode(XmlNodeType.Element, type.ToString(), string.Empty);
		unlockedBoosterNode.AppendChild(boosterNode);
		
		if (save)
		{
			Save();
		}
		
		return true;
	}
	
	public bool IsBoosterUnlocked(BoosterType type)
	{
		return _unlockedBoosters.Contains(type);
	}
	
	public List<BoosterType> unlockedBoosters
	{
		get { return _unlockedBoosters; }
	}
	
	/// <summary>
	/// Same format as the booster list, but read into the separate pre-booster list.
	/// </summary>
	private void SetPreBoosterStatus(XmlNode node)
	{
		unlockedPreBoosterNode = node;
		
		foreach (XmlNode boosterNode in node.ChildNodes)
		{
			BoosterType type = Booster.GetType(boosterNode.Name);
			
			if (type == BoosterType.None)
				continue;
			
			_unlockedPreBoosters.Add(type);
		}
	}
	
	/// <summary>
	/// Mirrors BoosterUnlocked for the pre-booster list and element.
	/// </summary>
	public bool PreBoosterUnlocked(BoosterType type, bool save = true)
	{
		if (type == BoosterType.None)
			return false;
		
		if (_unlockedPreBoosters.Contains(type))
			return false;
		
		_unlockedPreBoosters.Add(type);
		
		XmlNode boosterNode = xmlDoc.CreateNode(XmlNodeType.Element, type.ToString(), string.Empty);
		unlockedPreBoosterNode.AppendChild(boosterNode);
		
		if (save)
		{
			Save();
		}
		
		return true;
	}
	
	public bool IsPreBoosterUnlocked(BoosterType type)
	{
		return _unlockedPreBoosters.Contains(type);
	}
	
	public List<BoosterType> unlockedPreBoosters
	{
		get { return _unlockedPreBoosters; }
	}
	#endregion
	
	#region USER SETTINGS - UNLOCKED BONUS
	/// <summary>
	/// Same element-per-type format as the boosters, using Bonus.GetType.
	/// </summary>
	private void SetBonusStatus(XmlNode node)
	{
		unlockedBonusNode = node;
		
		foreach (XmlNode bonusNode in node.ChildNodes)
		{
			BonusType type = Bonus.GetType(bonusNode.Name);
			
			if (type == BonusType.None)
				continue;
			
			_unlockedBonuses.Add(type);
		}
	}
	
	/// <summary>
	/// Returns true only for a newly unlocked bonus, so SetServerData can pass repeated ids without
	/// creating duplicate elements.
	/// </summary>
	public bool BonusUnlocked(BonusType type, bool save = true)
	{
		if (type == BonusType.None)
			return false;
		
		if (_unlockedBonuses.Contains(type))
			return false;
		
		_unlockedBonuses.Add(type);
		
		XmlNode bonusNode = xmlDoc.CreateNode(XmlNodeType.Element, type.ToString(), string.Empty);
		unlockedBonusNode.AppendChild(bonusNode);
		
		if (save)
		{
			Save();
		}
		
		return true;
	}
	
	public bool IsBonusUnlocked(BonusType type)
	{
		return _unlockedBonuses.Contains(type);
	}
	
	public List<BonusType> unlockedBonuses
	{
		get { return _unlockedBonuses; }
	}
	#endregion
	
	#region USER SETTINGS - ROADBLOCK
	/// <summary>
	/// Recounts roadblocks for each mode from its last finished level, quietly and with save false.
	/// Each mode's roadblock item must already exist in _inGameItems.
	/// </summary>
	private void InitRoadblock()
	{
		Array levelModes = Enum.GetValues(typeof(LevelMode));
		foreach(LevelMode levelMode in levelModes)
		{
			int lastFinishedLevel = _lastFinishedLevel[(int)levelMode];
			UpdateRoadblock(levelMode, lastFinishedLevel, true, false);
		}
	}

	private void SetRoadblocks(XmlNode node)
	{
		// Both arrays are rebuilt here. A mode whose element is missing from the file keeps a null
		// entry.
		unlockedRoadblockNode = new XmlNode[levelModeCount];
		roadblockFriendPassNode = new XmlNode[levelModeCount];

		foreach (XmlNode childItem in node.ChildNodes)
		{
			string childItemName = childItem.Name;
			
			if(childItemName == "Unlocked")
			{
				foreach (XmlNode item in childItem.ChildNodes)
				{
					// Any mode element not named Casual is treated as Ninja.
					int levelModeIndex = (item.Name == "Casual" ? (int)LevelMode.Casual : (int)LevelMode.Ninja);
					unlockedRoadblockNode[levelModeIndex] = item;
					
					foreach (XmlNode blockNode in item.ChildNodes)
					{
						_unlockedRoadblocks[levelModeIndex].Add(blockNode.Name);
					}
				}
			}
			else if(childItemName == "FriendPass")
			{
				foreach (XmlNode item in childItem.ChildNodes)
				{
					int levelModeIndex = (item.Name == "Casual" ? (int)LevelMode.Casual : (int)LevelMode.Ninja);
					roadblockFriendPassNode[levelModeIndex] = item;
					
					foreach (XmlNode blockNode in item.ChildNodes)
					{
						string key = blockNode.Name;
						string values = blockNode.InnerText;
						if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(values))
						{
							// Friend ids are stored as comma-joined text, so a list of a and b is
							// saved as a,b and read back here as two ids. Entries with empty text
							// are skipped.
							_roadblockFriendPasses[levelModeIndex].Add(key, new List<string>(values.Split(',')));
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The id becomes an element name, so it must be a valid XML name. The unlock event fires for
	/// each new id, including ids added during batches that use save false.
	/// </summary>
	public bool RoadblockUnlocked(LevelMode levelMode, string roadblockId, bool save = true)
	{
		if (string.IsNullOrEmpty(roadblockId))
			return false;
		
		int levelModeIndex = (int)levelMode;
		if (_unlockedRoadblocks[levelModeIndex].Contains(roadblockId))
			return false;
		
		_unlockedRoadblocks[levelModeIndex].Add(roadblockId);
		
		XmlNode blockNode = xmlDoc.CreateNode(XmlNodeType.Element, roadblockId, string.Empty);
		unlockedRoadblockNode[levelModeIndex].AppendChild(blockNode);
		
		if (save)
		{
			Save();
		}
		
		EventManager.RoadblockUnlocked(levelMode, roadblockId);

		return true;
	}

	public bool IsRoadblockUnlocked(LevelMode levelMode, string roadblockId)
	{
		return _unlockedRoadblocks[(int)levelMode].Contains(roadblockId);
	}

	public List<string> UnlockedRoadblocks(LevelMode levelMode)
	{
		return _unlockedRoadblocks[(int)levelMode];
	}
	
	public void UpdateRoadblock(LevelMode levelMode, int level, bool silence, bool save)
	{
		InGameItem roadblockItem = _inGameItems[InGameItemKeys.GetRoadblockKey(levelMode)];
		InGameItemSettings roadblockItemSettings = roadblockItem.settings;
		
		// unlockedCount is how many roadblocks this mode has unlocked. nowMaxCount is how many the
		// next level needs, taken from Roadblock.NeededRoadblockPass.
		int unlockedCount = _unlockedRoadblocks[(int)levelMode].Count;
		int nowMaxCount = Roadblock.NeededRoadblockPass(level + 1);
		
		bool hasRoadblockBeenAdded = false;
		if (nowMaxCount > unlockedCount)
		{
			// If the level has a next roadblock id, one of the missing roadblocks is left for the
			// timer. Example: 1 unlocked and 3 needed, with a next id, gives 1 to unlock now, for
			// 2 in total.
			int unlockCountForUpdateEvent = nowMaxCount - unlockedCount;
			string nextRoadblockId = Roadblock.GetRoadblockId(level);
			if (nextRoadblockId != null)
			{
				unlockCountForUpdateEvent--;
			}
			
			if (unlockCountForUpdateEvent > 0)
			{
				unlockedCount += unlockCountForUpdateEvent;
				
				List<string> roadblockIds = new List<string>(Roadblock.unlockLevels.Keys);
				// Unlocks the first unlockedCount ids in the enumeration order of
				// Roadblock.unlockLevels. Ids already unlocked are skipped by RoadblockUnlocked.
				for (int i = 0; i < unlockedCount; i++)
				{
					string roadblockId = roadblockIds[i];
					RoadblockUnlocked(levelMode, roadblockId, false);
				}

				// The fill start time is kept only while more roadblocks are still needed than are
				// now unlocked, as in the 2-of-3 example.
				SetInGameItem(roadblockItem, unlockedCount, (nowMaxCount > unlockedCount) ? roadblockItem.fillStartTime : 0, true, false);
				
				hasRoadblockBeenAdded = true;
			}
		}
		
		int currentItemCount = roadblockItem.count;
		// The timer is kept running while the item count or the unlocked count is still below what
		// the next level needs.
		bool isContinueTimerNeedToBeRun = (nowMaxCount > currentItemCount || nowMaxCount > unlockedCount);
		bool itemCountNeedToChange = unlockedCount > currentItemCount;
		bool itemSettingsNeedToChange = nowMaxCount > roadblockItemSettings.maxAmount;

		if (itemCountNeedToChange)
		{
			SetInGameItem(roadblockItem, unlockedCount, 0, itemSettingsNeedToChange ? true : silence, itemSettingsNeedToChange ? false : save);
		}

		if (itemSettingsNeedToChange)
		{
			SetInGameItemSettings(roadblockItem, nowMaxCount, nowMaxCount, nowMaxCount, nowMaxCount, silence, save);
		}

		// Any existing roadblock timer is removed first, so at most one runs for this item after
		// the call.
		RoadblockTimer roadblockTimer = (RoadblockTimer)mainTimer.GetTimer(roadblockItemSettings.key);
		
		if (roadblockTimer != null)
		{
			mainTimer.Remove(roadblockTimer);
		}

		if (isContinueTimerNeedToBeRun)
		{
			string nextRoadblockId = Roadblock.GetRoadblockId(level);
			if (nextRoadblockId != null)
			{
				mainTimer.Add(new RoadblockTimer(roadblockItemSettings.key, levelMode, nextRoadblockId, roadblockItem));
			}
		}

		if (hasRoadblockBeenAdded)
		{
			// When ids were added, a call with save false still writes the file here. With save
			// true, it writes here only when neither the count nor the settings changed above.
			if ((itemCountNeedToChange || itemSettingsNeedToChange) == false || save == false)
			{
				Save();
			}
		}
	}

	/// <summary>
	/// Returns true when a new giver was recorded, which also rewrites that roadblock's element. A
	/// repeat giver is only logged and returns false.
	/// </summary>
	public bool RoadblockPassReceivedFromFriend(LevelMode levelMode, string roadblockId, string friendFacebookId, bool save = true)
	{
		if (string.IsNullOrEmpty(roadblockId) || string.IsNullOrEmpty(friendFacebookId))
			return false;
		
		bool needToSave = false;
		
		XmlNode roadblockFriendPassNodeChild = null;
		
		int levelModeIndex = (int)levelMode;
		Dictionary<string, List<string>> roadblockFriendPasses = _roadblockFriendPasses[levelModeIndex];
		List<string> giverFacebookIds = null;
		if (roadblockFriendPasses.ContainsKey(roadblockId))
		{
			giverFacebookIds = roadblockFriendPasses[roadblockId];
			if (giverFacebookIds.Contains(friendFacebookId))
			{
				Debug.Log("Facebook Id already sent pass! id: " + friendFacebookId);
			}
			else
			{
				giverFacebookIds.Add(friendFacebookId);
				
				foreach (XmlNode friendPassItem in roadblockFriendPassNode[levelModeIndex].ChildNodes)
				{
					if (friendPassItem.Name == roadblockId)
					{
						roadblockFriendPassNodeChild = friendPassItem;
						break;
					}
				}
				
				needToSave = true;
			}
		}
		else
		{
			giverFacebookIds = new List<string>(1);
			giverFacebookIds.Add(friendFacebookId);
			
			roadblockFriendPasses.Add(roadblockId, giverFacebookIds);
			
			needToSave = true;
		}
		
		if (needToSave)
		{
			if (roadblockFriendPassNodeChild == null)
			{
				roadblockFriendPassNodeChild = xmlDoc.CreateNode(XmlNodeType.Element, roadblockId, string.Empty);
				roadblockFriendPassNode[levelModeIndex].AppendChild(roadblockFriendPassNodeChild);
			}
			
			// Joins the givers with commas, the format SetRoadblocks splits on load. Example: a
			// and b become a,b.
			string ids = giverFacebookIds[0];
			for (int i = 1; i < giverFacebookIds.Count; i++)
			{
				ids += "," + giverFacebookIds[i];
			}
			
			roadblockFriendPassNodeChild.InnerText = ids;
			
			if (save)
			{
				Save();
			}
		}
		
		return needToSave;
	}

	/// <summary>
	/// Returns the live list, so changes made by the caller affect the stored passes. Returns null
	/// when the roadblock has no passes.
	/// </summary>
	public List<string> GetRoadblockFriendPasses(LevelMode levelMode, string roadblockId)
	{
		int levelModeIndex = (int)levelMode;
		if (_roadblockFriendPasses[levelModeIndex].ContainsKey(roadblockId))
		{
			return _roadblockFriendPasses[levelModeIndex][roadblockId];
		}
		
		return null;
	}
	#endregion
	
	#region USER SETTINGS - TUTORIAL
	/// <summary>
	/// Each completed tutorial is stored as an element named after its TutorialType.
	/// </summary>
	private void SetTutorials(XmlNode node)
	{
		completedTutorialNode = node;
		
		foreach (XmlNode childItem in node.ChildNodes)
		{
			TutorialType type = Tutorial.GetType(childItem.Name);

			if (type == TutorialType.None)
				continue;
			
			_completedTutorials.Add(type);
		}
	}
	
	/// <summary>
	/// Returns true only for a newly completed tutorial. None and repeats change nothing.
	/// </summary>
	public bool TutorialCompleted(TutorialType type, bool save = true)
	{
		if (type == TutorialType.None)
			return false;
		
		if (_completedTutorials.Contains(type))
			return false;
		
		_completedTutorials.Add(type);
		
		XmlNode tutorialNode = xmlDoc.CreateNode(XmlNodeType.Element, type.ToString(), string.Empty);
		completedTutorialNode.AppendChild(tutorialNode);
		
		if (save)
		{
			Save();
		}
		
		return true;
	}
	
	public bool IsTutorialCompleted(TutorialType type)
	{
		return _completedTutorials.Contains(type);
	}
	
	/// <summary>
	/// Returns false when the tutorial is None or was not completed, without touching the document.
	/// </summary>
	public bool ResetTutorial(TutorialType type, bool save = true)
	{
		if (type == TutorialType.None)
			return false;
		
		if (!_completedTutorials.Contains(type))
			return false;
		
		_completedTutorials.Remove(type);
		
		string name = type.ToString();
		foreach (XmlNode tutorialNode in completedTutorialNode.ChildNodes)
		{
			if (tutorialNode.Name == name)
			{
				completedTutorialNode.RemoveChild(tutorialNode);
				Debug.Log("Remove Name: " + tutorialNode.Name);
				// Leaves the loop right after removing a child, so the enumeration does not go on
				// over the collection it just changed.
				break;
			}
		}
		
		if (save)
		{
			Save();
		}
		
		return true;
	}
	#endregion
	
	#region USER SETTINGS - LEVEL PROGRESS
	/// <summary>
	/// Level elements are read in document order, so the nth Level element becomes level n.
	/// </summary>
	private void SetLevelsProgress(XmlNode node)
	{		
		levelsProgressNode = new XmlNode[levelModeCount];

		foreach (XmlNode childItem1 in node.ChildNodes)
		{
			int levelModeIndex = (childItem1.Name == "Casual" ? (int)LevelMode.Casual : (int)LevelMode.Ninja);
			levelsProgressNode[levelModeIndex] = childItem1;
			
			foreach (XmlNode childItem2 in childItem1.ChildNodes)
			{
				int score = int.Parse(childItem2.SelectSingleNode("score").InnerText);
				int stars = int.Parse(childItem2.SelectSingleNode("stars").InnerText);
				
				_levelsProgress[levelModeIndex].Add(new LevelProgressData(stars, score));
			}
		}
	}

	public void SetLevelsProgress(LevelMode levelMode, int level, int score, int stars, bool save = true)
	{
		SetLevelsProgress((int)levelMode, level, score, stars, save);
	}
	
	private void SetLevelsProgress(int levelModeIndex, int level, int score, int stars, bool save)
	{		
		// level counts from 1. Example: with 2 stored levels, setting level 5 adds zero entries
		// for levels 3 and 4 and then level 5 with the given values. Setting level 2 instead
		// updates entry 1 in place.
		if (_levelsProgress[levelModeIndex].Count >= level)
		{
			LevelProgressData levelProgressData = _levelsProgress[levelModeIndex][level - 1];
			levelProgressData.Change(stars, score);
			
			XmlNode levelProgressItemNode = levelsProgressNode[levelModeIndex].ChildNodes[level - 1];
			ChangeNodeValue(levelProgressItemNode, "score", score);
			ChangeNodeValue(levelProgressItemNode, "stars", stars);
		}
		else
		{
			int previousCount = _levelsProgress[levelModeIndex].Count;
			
			for (int i = 1; i < level - previousCount; i++)
			{
				AddLevelProgress(levelModeIndex, 0, 0);
			}
			
			AddLevelProgress(levelModeIndex, stars, score);
		}
		
		if (save)
		{
			Save();
		}
	}

	public List<LevelProgressData> LevelProgress(LevelMode levelMode)
	{
		return _levelsProgress[(int)levelMode];
	}

	public LevelProgressData LevelProgress(LevelMode levelMode, int level)
	{
		int levelModeIndex = (int)levelMode;
		// A level beyond the stored list returns a new zero entry that is not added, so changes to
		// it are not kept.
		if (_levelsProgress[levelModeIndex].Count < level)
		{
			return new LevelProgressData(0, 0);
		}
		
		return _levelsProgress[levelModeIndex][level - 1];
	}

	
	// This private method doesn't called from outer class!!
	private void AddLevelProgress(int levelModeIndex, int stars, int score)
	{
		// The list and the document are kept in step, so ChildNodes[level - 1] in
		// SetLevelsProgress finds the same level as the list entry.
		_levelsProgress[levelModeIndex].Add(new LevelProgressData(stars, score));

		XmlNode itemNode = xmlDoc.CreateNode(XmlNodeType.Element, "Level", string.Empty);
		levelsProgressNode[levelModeIndex].AppendChild(itemNode);
		
		AppendValueToParent(itemNode, "stars", stars);
		AppendValueToParent(itemNode, "score", score);
	}
	#endregion

	#region USER SETTINGS - REWARDS - COLLECTABLE STATES

	/// <summary>
	/// Rewards has two children: Collected, with one element per reward id, and UserSettings, with
	/// counters.
	/// </summary>
	private void SetRewardsStatus(XmlNode node)
	{
		foreach (XmlNode childItem in node.ChildNodes)
		{
			string nodeName = childItem.Name;
			if (nodeName == "Collected")
			{
				rewardsCollectedNode = childItem;
				foreach (XmlNode collectedRewardItem in childItem.ChildNodes)
				{
					string rewardId = collectedRewardItem.Name;
					if (!string.IsNullOrEmpty(rewardId))
					{
						_collectedRewards.Add(rewardId);
					}
				}
			}
			else if (nodeName == "UserSettings")
			{
				rewardsUserSettingsNode = childItem;
				
				foreach (XmlNode userSettingsRewardItem in childItem.ChildNodes)
				{
					string settingsItemName = userSettingsRewardItem.Name;
					if (settingsItemName == "LevelRewardPopupHelperButtonShowCount")
					{
						_levelRewardPopupHelperButtonShowCount = int.Parse(userSettingsRewardItem.InnerText);
					}
				}
			}
		}
	}
	
	private void CreateRewardNodes()
	{
		// Both children are created together, so if either already exists nothing is added.
		if (rewardsCollectedNode != null || rewardsUserSettingsNode != null) return;
		
		XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "Rewards", string.Empty);
		rootNode.AppendChild(node);
		
		rewardsCollectedNode = xmlDoc.CreateNode(XmlNodeType.Element, "Collected", string.Empty);
		node.AppendChild(rewardsCollectedNode);
		
		rewardsUserSettingsNode = xmlDoc.CreateNode(XmlNodeType.Element, "UserSettings", string.Empty);
		node.AppendChild(rewardsUserSettingsNode);
	}
	
	/// <summary>
	/// Returns true only for a new non-empty id. SetServerData relies on this to decide whether to
	/// raise the rewards event.
	/// </summary>
	public bool CollectReward(string rewardId, bool save = true)
	{
		if (string.IsNullOrEmpty(rewardId)) return false;
		if (_collectedRewards.Contains(rewardId)) return false;
		_collectedRewards.Add(rewardId);
		
		if (rewardsCollectedNode == null) CreateRewardNodes();
		
		XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, rewardId, string.Empty);
		rewardsCollectedNode.AppendChild(node);
		
		if (save)
		{
			Save();
		}
		
		return true;
	}
	
	public bool IsRewardCollected(string rewardId)
	{
		return _collectedRewards.Contains(rewardId);
	}
	
	public List<string> collectedRewards
	{
		get { return _collectedRewards; }
	}
	#endregion

	#region USER SETTINGS - REWARDS - USER PREFERENCES
	public int levelRewardPopupHelperButtonShowCount
	{
		get { return _levelRewardPopupHelperButtonShowCount; } 
	}
	
	/// <summary>
	/// Returns false when the count is unchanged. Otherwise it creates the Rewards nodes if needed
	/// and records the new count.
	/// </summary>
	public bool SetLevelRewardPopupHelperButtonShowCount(int count, bool save = true)
	{
		if (_levelRewardPopupHelperButtonShowCount == count) return false;
		
		_levelRewardPopupHelperButtonShowCount = count;
		
		if (rewardsUserSettingsNode == null) CreateRewardNodes();
		
		ChangeNodeValue(rewardsUserSettingsNode, "LevelRewardPopupHelperButtonShowCount", count);
		
		if (save)
		{
			Save();
		}
		
		return true;
	}
	#endregion

	#region USER SETTINGS - SEGMENTS

	public Dictionary<string, string> segments
	{
		get { return _segments; }
	}

	/// <summary>
	/// Replaces the whole segment set, in memory and in the document, but only when
	/// IsSegmentDataChanged reports a difference. A null argument therefore never clears the stored
	/// segments.
	/// </summary>
	private bool UpdateSegments(Dictionary<string, string> segments, bool save = true)
	{
		if (IsSegmentDataChanged(segments) == false)
			return false;

		_segments.Clear();

		if (segmentsNode != null)
		{
			segmentsNode.RemoveAll();
		}
		else
		{
			segmentsNode = xmlDoc.CreateNode(XmlNodeType.Element, "Segments", string.Empty);
			rootNode.AppendChild(segmentsNode);
		}


		// Add new values to segments and overwrite the new segments to nodes
		if (segments != null)
		{
			foreach (KeyValuePair<string, string> keyValue in segments)
			{
				string key = keyValue.Key;
				string value = keyValue.Value;

				// Pairs with a null key or value are dropped, so the stored set can be smaller
				// than the one received.
				if (key == null || value == null)
					continue;

				_segments.Add(key, value); // Add value in dictionary
				AppendValueToParent(segmentsNode, key, value); // Save value in xml
			}
		}
		
		if (save)
		{
			Save();
		}

		return true;
	}

	/// <summary>
	/// Returns false for null input or when both sets are empty. Otherwise it logs each difference
	/// to analytics and reports whether there was any.
	/// </summary>
	private bool IsSegmentDataChanged(Dictionary<string, string> newSegments)
	{
		if (newSegments == null)
			return false;

		int newSegmentCount = newSegments.Count;
		int lastSegmentCount = _segments.Count;

		if (newSegmentCount == 0 && lastSegmentCount == 0)
			return false;


		Dictionary<string, string> addedSegments = null;
		Dictionary<string, string> removedSegments = null;

		if (newSegmentCount > 0)
		{
			foreach (KeyValuePair<string, string> keyValue in newSegments)
			{
				string key = keyValue.Key;
				string value = keyValue.Value;

				// A pair counts as added unless the old set holds the same key with the same
				// value. Example: old a:1, b:2 and new a:1, b:3, c:4 give added b:3 and c:4, and
				// the loop below gives removed b:2.
				if ((lastSegmentCount > 0 && _segments.ContainsKey(key) == true && _segments[key] == value) == false)
				{
					if (addedSegments == null)
						addedSegments = new Dictionary<string, string>(3); // CAUTION: Created first when only necessary

					addedSegments.Add(key, value);
				}
			}
		}

		if (lastSegmentCount > 0)
		{
			foreach (KeyValuePair<string, string> keyValue in _segments)
			{
				string key = keyValue.Key;
				string value = keyValue.Value;

				// A changed value therefore shows up both as removed, with its old value, and as
				// added, with its new value.
				if ((newSegmentCount > 0 && newSegments.ContainsKey(key) == true && newSegments[key] == value) == false)
				{
					if (removedSegments == null)
						removedSegments = new Dictionary<string, string>(3); // CAUTION: Created first when only necessary

					removedSegments.Add(key, value);
				}
			}
		}

		// Analytics
		if (removedSegments != null)
		{
			foreach (KeyValuePair<string, string> keyValue in removedSegments)
			{
				AnalyticsManager.LogEvent("Segments:Removed:" + keyValue.Key + ":" + keyValue.Value);
			}
		}
		if (addedSegments != null)
		{
			foreach (KeyValuePair<string, string> keyValue in addedSegments)
			{
				AnalyticsManager.LogEvent("Segments:Added:" + keyValue.Key + ":" + keyValue.Value);
			}
		}


		return addedSegments != null || removedSegments != null;
	}

	/// <summary>
	/// Empty keys or values are skipped on load, matching the filtering done when segments are
	/// written.
	/// </summary>
	private void SetSegments(XmlNode node)
	{
		segmentsNode = node;

		foreach (XmlNode childItem in node.ChildNodes)
		{
			string key = childItem.Name;
			string value = childItem.InnerText;

			if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
			{
				_segments.Add(key, value);
			}
		}
	}
	#endregion

	#region USER SETTINGS - PURCHASES
	/// <summary>
	/// Always saves, and creates the Purchases element and the list on first use.
	/// </summary>
	public void AddDLPurchase(DLPurchase purchase)
	{
		if (purchase == null) return;
		
		if (purchasesNode == null) CreatePurchasesNode();
		if (_purchases == null) _purchases = new List<DLPurchase>();
		
		_purchases.Add(purchase);
		
		purchasesNode.AppendChild(purchase.CreateNode(xmlDoc));
		
		Save();
	}
	
	/// <summary>
	/// Removes only the first purchase with that receipt. It then rebuilds every Purchases child
	/// from the list, so the document matches the list again.
	/// </summary>
	public void RemoveReceipt(string receipt)
	{
		if (string.IsNullOrEmpty(receipt)) return;
		if (_purchases == null) return;
		
		int idx = FindDLPurchaseIndex(receipt);
		if (idx >= 0)
		{
			_purchases.RemoveAt(idx);
			
			purchasesNode.RemoveAll();
			
			foreach (DLPurchase purchase in _purchases)
			{
				purchasesNode.AppendChild(purchase.CreateNode(xmlDoc));
			}
			
			Save();
		}
	}
	
	private int FindDLPurchaseIndex(string receipt)
	{
		for (int i = 0; i < _purchases.Count; i++)
		{
			if (_purchases[i].receipt == receipt)
			{
				return i;
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// Safe to call before any purchase exists, because a null list simply reports false.
	/// </summary>
	public bool DoesReceiptAlreadyExist(string receipt)
	{
		return _purchases != null && FindDLPurchaseIndex(receipt) >= 0;
	}
	
	/// <summary>
	/// May return null when nothing has been loaded or added.
	/// </summary>
	public List<DLPurchase> UnprocessedPurchases()
	{
		return _purchases;
	}
	
	public int UnprocessedPurchaseCount()
	{
		return _purchases != null ? _purchases.Count : 0;
	}
	
	private void CreatePurchasesNode()
	{
		if (purchasesNode != null) return;
		
		purchasesNode = xmlDoc.CreateNode(XmlNodeType.Element, "Purchases", string.Empty);
		rootNode.AppendChild(purchasesNode);
	}
	
	/// <summary>
	/// Each child element is turned back into a purchase by the DLPurchase constructor.
	/// </summary>
	private void SetPurchases(XmlNode node)
	{
		purchasesNode = node;
		
		var purchaseNodes = node.ChildNodes;
		_purchases = new List<DLPurchase>(purchaseNodes.Count);
		foreach (XmlNode purchaseNode in purchaseNodes)
		{
			_purchases.Add(new DLPurchase(purchaseNode));
		}
	}
	#endregion


	#region DURABLE REQUEST
	public UserDurableRequestQueue durableRequestQueue
	{
		get { return _durableRequestQueue; }
	}
	#endregion


	#region TIMERS

	/// <summary>
	/// The energy core timer needs _energyItem, so this must run after InitEnergy.
	/// </summary>
	private void AddDefaultCoreTimers()
	{
		AddToCoreTimer(new InGameItemTimer("Energy", _energyItem));
	}
	
	private void AddToCoreTimer(InGameItemTimer timer)
	{
		InGameItem item = timer.item;
		
		// An item that has no settings source or is already in the list is skipped.
		if (item == null || coreTimers.Contains(timer))
			return;
		
		coreTimers.Add(timer);
		
		InGameItemSettings settings = item.settings;
		// The timer joins the main timer only when the item auto-fills and is below its maximum.
		// Otherwise it waits in coreTimers until OnInGameItemChanged starts it.
		if (settings.timeCost.autoFillEnabled && item.count < settings.maxAmount)
			mainTimer.Add(timer);
	}

	/// <summary>
	/// Matches by item reference, so the item must be the same instance stored in _inGameItems.
	/// </summary>
	public InGameItemTimer GetCoreTimer(InGameItem item)
	{
		foreach(InGameItemTimer timer in coreTimers)
		{
			if(timer.item == item)
				return timer;
		}
		
		return null;
	}
	#endregion

	#region USER SETTINGS - SAVE DATA FOR ANALYTICS
	private void CreateAnalyticsNode()
	{
		if (analyticsNode != null) return;
		
		analyticsNode = xmlDoc.CreateNode (XmlNodeType.Element, "Analytics", string.Empty);
		rootNode.AppendChild(analyticsNode);
	}
	
	/// <summary>
	/// Loading replaces the per-mode arrays with arrays whose length comes from the stored text.
	/// </summary>
	private void SetAnalytics(XmlNode node)
	{
		analyticsNode = node;
		
		foreach (XmlNode childItem in node.ChildNodes)
		{
			string nodeName = childItem.Name;
			
			if (nodeName == "FailCountBeforeFinishLevel")
			{
				_failCountBeforeFinishLevel = Utils.ConvertToIntArray(childItem.InnerText);
			}
			else if (nodeName == "LevelNumberForFailCountBeforeFinishLevel")
			{
				_levelNumberForFailCountBeforeFinishLevel = Utils.ConvertToIntArray(childItem.InnerText);
			}
		}
	}

	/// <summary>
	/// Keeps one level and count per mode, overwriting the previous pair, and stores both arrays as
	/// strings.
	/// </summary>
	public void SetFailCountBeforeFinishLevel(LevelMode levelMode, int level, int failCount, bool save = true)
	{
		int index = (int)levelMode;
		_levelNumberForFailCountBeforeFinishLevel[index] = level;
		_failCountBeforeFinishLevel[index] = failCount;
		
		if (analyticsNode == null) CreateAnalyticsNode();
		
		ChangeNodeValue(analyticsNode, "FailCountBeforeFinishLevel", Utils.ConvertToString(_failCountBeforeFinishLevel));
		ChangeNodeValue(analyticsNode, "LevelNumberForFailCountBeforeFinishLevel", Utils.ConvertToString(_levelNumberForFailCountBeforeFinishLevel));
		
		if (save)
		{
			Save();
		}
	}
	
	/// <summary>
	/// Example: a stored Casual pair of level 12 with 3 fails returns 3 when asked about level 12
	/// and 0 for level 13.
	/// </summary>
	public int FailCountBeforeFinishLevel(LevelMode levelMode, int level)
	{
		int index = (int)levelMode;
		if (_levelNumberForFailCountBeforeFinishLevel[index] == level)
		{
			return _failCountBeforeFinishLevel[index];
		}
		
		return 0;
	}
	#endregion

	#region XML HANDLING

	/// <summary>
	/// The overloads differ only in how the value is turned into text. Bools are written as 1 or 0,
	/// the form the Set parsers compare against.
	/// </summary>
	private void AppendValueToParent(XmlNode parentNode, string nodeName, string value)
	{
		XmlNode childNode = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, string.Empty);
		childNode.InnerText = value;
		
		parentNode.AppendChild(childNode);
	}
	
	private void AppendValueToParent(XmlNode parentNode, string nodeName, int value)
	{
		XmlNode childNode = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, string.Empty);
		childNode.InnerText = value.ToString();
		
		parentNode.AppendChild(childNode);
	}
	
	private void AppendValueToParent(XmlNode parentNode, string nodeName, long value)
	{
		XmlNode childNode = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, string.Empty);
		childNode.InnerText = value.ToString();
		
		parentNode.AppendChild(childNode);
	}
	
	private void AppendValueToParent(XmlNode parentNode, string nodeName, bool value)
	{
		XmlNode childNode = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, string.Empty);
		childNode.InnerText = value ? "1" : "0";
		
		parentNode.AppendChild(childNode);
	}
	
	/// <summary>
	/// Searches direct children only and returns the first with the name, or null.
	/// </summary>
	private XmlNode FindNode(XmlNode parentNode, string nodeName)
	{
		foreach (XmlNode childNode in parentNode)
		{
			if (childNode.Name == nodeName)
			{
				return childNode;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Updates an existing child or appends a new one, so the setters work whether or not the file
	/// already had the element.
	/// </summary>
	private void ChangeNodeValue(XmlNode parentNode, string nodeName, string value)
	{
		XmlNode childNode = FindNode(parentNode, nodeName);
		if (childNode != null)
		{
			childNode.InnerText = value;
			return;
		}
		
		AppendValueToParent(parentNode, nodeName, value);
	}
	
	private void ChangeNodeValue(XmlNode parentNode, string nodeName, int value)
	{
		XmlNode childNode = FindNode(parentNode, nodeName);
		if (childNode != null)
		{
			childNode.InnerText = value.ToString();
			return;
		}
		
		AppendValueToParent(parentNode, nodeName, value);
	}
	
	private void ChangeNodeValue(XmlNode parentNode, string nodeName, long value)
	{
		XmlNode childNode = FindNode(parentNode, nodeName);
		if (childNode != null)
		{
			childNode.InnerText = value.ToString();
			return;
		}
		
		AppendValueToParent(parentNode, nodeName, value);
	}

	private void ChangeNodeValue(XmlNode parentNode, string nodeName, bool value)
	{
		XmlNode childNode = FindNode(parentNode, nodeName);
		if (childNode != null)
		{
			childNode.InnerText = value ? "1" : "0";
			return;
		}
		
		AppendValueToParent(parentNode, nodeName, value);
	}
	#endregion

	#region FILE SAVE & LOAD

	/// <summary>
	/// Returns false for a missing or empty file or for text that does not parse, and the
	/// constructor then builds a new document. Root children with other names are ignored.
	/// </summary>
	private bool Load(string playerId)
	{
		string xmlStr = UserDataIO.LoadFile(GetFilename(playerId));
		
		if (string.IsNullOrEmpty(xmlStr))
		{
			return false;
		}
		
		xmlDoc = new XmlDocument();
		try
		{
			xmlDoc.LoadXml(xmlStr);
		}
		catch (Exception e)
		{
			Debug.Log("User Data XML Parse Error: " + e);
			return false;
		}
		
		// The parsers keep references to the nodes they are given, so later setters write into
		// this loaded document.
		rootNode = xmlDoc.DocumentElement;
		
		foreach(XmlNode childItem in rootNode.ChildNodes)
		{
			string nodeName = childItem.Name;
			
			if (nodeName == "Player")
			{
				SetPlayer(childItem);
			}
			else if (nodeName == "Resources")
			{
				SetResources(childItem);
			}
			else if (nodeName == "PlayerStatus")
			{
				SetPlayerStatus(childItem);
			}
			else if (nodeName == "StarterPack")
			{
				SetStarterPack(childItem);
			}
			else if (nodeName == "InGameItems")
			{
				SetInGameItems(childItem);
			}
			else if (nodeName == "UnlockedBoosters")
			{
				SetBoosterStatus(childItem);
			}
			else if (nodeName == "UnlockedPreBoosters")
			{
				SetPreBoosterStatus(childItem);
			}
			else if (nodeName == "UnlockedBonuses")
			{
				SetBonusStatus(childItem);
			}
			else if (nodeName == "Roadblocks")
			{
				SetRoadblocks(childItem);
			}
			else if (nodeName == "CompletedTutorials")
			{
				SetTutorials(childItem);
			}
			else if (nodeName == "LevelsStatus")
			{
				SetLevelsStatus(childItem);
			}
			else if (nodeName == "LevelsProgress")
			{
				SetLevelsProgress(childItem);
			}
			else if (nodeName == "Rewards")
			{
				SetRewardsStatus(childItem);
			}
			else if (nodeName == "Segments")
			{
				SetSegments(childItem);
			}
			else if (nodeName == "Purchases")
			{
				SetPurchases(childItem);
			}
			else if (nodeName == "Analytics")
			{
				SetAnalytics(childItem);
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Writes the whole document each time, under the file name for the current _playerId, and
	/// reports success or failure through EventManager.
	/// </summary>
	public void Save()
	{
		if (xmlDoc == null) return;

		bool doesSaveSuccess = UserDataIO.SaveFile(xmlDoc.OuterXml, GetFilename(_playerId), false);

		if (doesSaveSuccess == true)
		{
			EventManager.UserDataSaved();
		}
		else
		{
			EventManager.UserDataSaveFailed();
		}
	}
	
	/// <summary>
	/// Example: a guest user's file is UserData_guest.
	/// </summary>
	private string GetFilename(string playerId)
	{
		return "UserData_" + playerId;
	}
	#endregion

	#region EventManager Actions
	/// <summary>
	/// Handles item change events from EventManager. A change to the extra-slot item recalculates
	/// the energy maximum. A running timer is removed once the item reaches exactly its maximum.
	/// Otherwise the item's core timer is started when the item auto-fills and is below its
	/// maximum.
	/// </summary>
	private void OnInGameItemChanged(InGameItem item)
	{
		string key = item.settings.key;
		
		if (key == InGameItemKeys.GetExtraEnergySlotKey())
		{
			UpdateEnergyExtraSlotCount(item.count, false);
		}

		InGameItemTimer timer = (InGameItemTimer)mainTimer.GetTimer(key);
		if(timer != null)
		{
			if(item.count == item.settings.maxAmount)
				mainTimer.Remove(timer);
		}
		else
		{
			timer = GetCoreTimer(item);
			if(timer != null)
			{
				InGameItemSettings settings = item.settings;
				if(settings.timeCost.autoFillEnabled && item.count < settings.maxAmount)
				{
					// The end time is the fill start plus one time-cost interval, so the timer
					// fires when the next unit is due.
					timer.SetEndTime(item.fillStartTime + settings.timeCost.amount);
					mainTimer.Add(timer);
				}
			}
		}
	}
	
	/// <summary>
	/// Reapplies item settings and recounts energy and roadblocks after settings change. Core
	/// timers are not added again here.
	/// </summary>
	private void OnGameSettingsChanged()
	{
		UpdateInGameItems(dataManager.inGameItemSettings);
		
		InitEnergy();
		InitRoadblock();
	}
	#endregion
}
