/*
 * Tracks achievement progress for each signed-in Google Play Games player. It reports unlocked
 * achievements through Unity's Social API and keeps the data in an encrypted XML file.
 * AchievementManager loads all saved AchievementData at Init, selects the data for the logged-in
 * player after authentication, and forwards game events to it. AchievementData turns level results
 * and game events into achievement ids, holds each id as unsent until the platform confirms it,
 * then moves it to sent. Until UpdateCurrentPlayer finds a logged-in id, no data is current and
 * forwarded events are dropped.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using GooglePlayGames;

/// <summary>
/// Achievement state for one player id. Boss, slash and dragon breath counters are saved; the
/// shield and destroyed-star counters last only for the current game and reset on
/// EventManager.OnGameStart.
/// </summary>
public class AchievementData {
	private string _playerId;
	public string playerId {
		get { return _playerId; }
	}
	
	/// <summary>
	/// Limits RetrySendingAchievements to two rounds per instance; it is not saved, so it starts at
	/// zero after loading.
	/// </summary>
	private int retryCount;
	private int slashCount;
	private Dictionary<BossType, int> bossBeatCount = new Dictionary<BossType, int>();
	private int dragonBreathCloud;
	private int dragonBreathSmoke;
	
	/// <summary>
	/// Ids confirmed by the platform; AchievementReported stores 100 for each.
	/// </summary>
	private Dictionary<string, int> sent = new Dictionary<string, int>(5);
	/// <summary>
	/// Ids recorded but not yet confirmed; AchievementReported removes an id from here when it adds
	/// it to sent.
	/// </summary>
	private Dictionary<string, int> unsent = new Dictionary<string, int>(5);
	
	// local
	
	private int shieldBonusUseCount;
	private int destroyedSawStarCount;
	private int destroyedDoomStarCount;
	
	public AchievementData(string playerId) {
		this._playerId = playerId;
		
		RegisterEvents();
	}
	
	/////////
	
	public AchievementData(string playerId, XmlNode dataNode) {
		this._playerId = playerId;
		
		foreach (XmlNode node in dataNode.ChildNodes) {
			if (node.Name == "bossBeat_Iron") {
				bossBeatCount[BossType.Iron] = XmlConvert.ToInt32(node.InnerText);
			}
			else if (node.Name == "bossBeat_Smoke") {
				bossBeatCount[BossType.Smoke] = XmlConvert.ToInt32(node.InnerText);
			}
			else if (node.Name == "bossBeat_Time") {
				bossBeatCount[BossType.Time] = XmlConvert.ToInt32(node.InnerText);
			}
			else if (node.Name == "slashCount") {
				slashCount = XmlConvert.ToInt32(node.InnerText);
			}
			else if (node.Name == "dragonBreathCloud") {
				dragonBreathCloud = XmlConvert.ToInt32(node.InnerText);
			}
			else if (node.Name == "dragonBreathSmoke") {
				dragonBreathSmoke = XmlConvert.ToInt32(node.InnerText);
			}
			else if (node.Name == "sent") {
				foreach (XmlNode node_ in node.ChildNodes) {
					sent[node_.Name] = XmlConvert.ToInt32(node_.InnerText);
				}
			}
			else if (node.Name == "unsent") {
				foreach (XmlNode node_ in node.ChildNodes) {
					unsent[node_.Name] = XmlConvert.ToInt32(node_.InnerText);
				}
			}
		}
		
		RegisterEvents();
	}
	
	~AchievementData() {
		UnregisterEvents();
	}
	
	void RegisterEvents() {
		EventManager.OnGameStart += ResetVariables;
	}
	
	void UnregisterEvents() {
		EventManager.OnGameStart -= ResetVariables;
	}
	
	void ResetVariables () {
		shieldBonusUseCount = 0;
		destroyedSawStarCount = 0;
		destroyedDoomStarCount = 0;
	}
	
	/// <summary>
	/// Acts only on an id not seen before, so repeated calls do nothing. The id is queued as unsent
	/// before the report, so a failed or skipped report can be resent later.
	/// </summary>
	public void ReportAchievement(string achievementId) {
		if (!sent.ContainsKey(achievementId) && !unsent.ContainsKey(achievementId)) {
			unsent[achievementId] = 100;
			
			if (AchievementManager.IsAuthenticated()) {
				Social.ReportProgress(achievementId, 100, success => {
					if (success) {
						AchievementReported(achievementId);
					}
				});
			}
		}
	}
	
	public void AchievementReported(string achievementId) {
		sent[achievementId] = 100;
		if (unsent.ContainsKey(achievementId)) {
			unsent.Remove(achievementId);
		}
	}
	
	/// <summary>
	/// Resends every unsent id. It runs only while authenticated, only when this data belongs to
	/// the logged-in player, and at most twice per instance.
	/// </summary>
	public void RetrySendingAchievements() {
		if (!AchievementManager.IsAuthenticated()) {
			return;
		}
		
		if (retryCount < 2 && playerId == AchievementManager.LoggedInPlayerId()) {
			// Keys are copied first because a success callback removes entries from unsent, which
			// would break enumeration if it ran during the loop.
			List<string> idsToReport = new List<string>(10);
			foreach (string achievementId in unsent.Keys) idsToReport.Add(achievementId);
			foreach (string achievementId in idsToReport) {
				Social.ReportProgress(achievementId, 100, success => {
					if (success) {
						AchievementReported(achievementId);
					}
				});
			}
			++retryCount;
		}
	}
	
	// Level Completed
	public void LevelCompleted(int level, GameController gameController) {
		LevelStats levelStats = gameController.levelStats;
		LevelData levelData = gameController.levelData;
		LevelSettings settings = levelData.settings;
				
		int bonusUseCount = levelStats.GetTotalBonusUseCount();
		int bonusThrowCount = levelStats.GetTotalBonusThrowCount();
		int boosterUseCount = levelStats.GetTotalBoosterUseCount();
		int ironEdgeCount = levelData.shape.ironEdgeSettings.Count;
		
		int lockedObstacleCount = 0;
		List<LevelObstacleData> obstacles = levelData.obstacles;
		if (obstacles != null) {
			foreach (LevelObstacleData obstacleData in obstacles) {
				if (obstacleData.type == ObstacleType.FlatIron || obstacleData.type == ObstacleType.Iron) {
					lockedObstacleCount ++;
				}
			}
		}
		
		// The boss achievements need this boss type beaten at least 10 times in total, counting
		// this win.
		if (levelData.boss != null) {
			BossType type = levelData.boss.type;
			if (bossBeatCount.ContainsKey(type)) {
				bossBeatCount[type] ++;
			}
			else {
				bossBeatCount[type] = 1;
			}
			
			if (bossBeatCount[type] >= 10) {
				if (type == BossType.Iron) {
					ReportAchievement(Achievement.BLACKSMITH);
				}
				else if (type == BossType.Time) {
					ReportAchievement(Achievement.TIMELESS);
				}
				else if (type == BossType.Smoke) {
					ReportAchievement(Achievement.NIGHT_HUNTER);
				}
			}
			
			if (bonusUseCount == 0 && boosterUseCount == 0) {
				ReportAchievement(Achievement.NEW_MASTER);
			}
			
			// A Time boss gives TIME_STOPPER when it made no attacks; an Iron or Smoke boss beaten
			// with levelTime below 10 gives IRON_STRIKER or QUICK_DRAW.
			if (type == BossType.Time) {
				if (levelStats.GetBossAttackCount(type) == 0) {
					ReportAchievement(Achievement.TIME_STOPPER);
				}
			}
			else {
				if (levelStats.levelTime < 10) {
					if (type == BossType.Iron) {
						ReportAchievement(Achievement.IRON_STRIKER);
					}
					else if (type == BossType.Smoke) {
						ReportAchievement(Achievement.QUICK_DRAW);
					}
				}
			}
		}
		
		if (levelStats.slashCount == 1) {
			ReportAchievement(Achievement.SUPER_SLASH);
		}
		// Running total across levels. Going from 9,000 to 10,500 reports CRAZY_SLASHER; a jump
		// from 9,000 straight past 25,000 reports only PSYCHO_SLASHER.
		slashCount += levelStats.slashCount;
		if (slashCount >= 25000) {
			ReportAchievement(Achievement.PSYCHO_SLASHER);
		}
		else if (slashCount >= 10000) {
			ReportAchievement(Achievement.CRAZY_SLASHER);
		}
		
		if (levelStats.levelTime < 3) {
			ReportAchievement(Achievement.ASSASSIN);
		}
		
		if (ironEdgeCount > 0 && gameController.ironEdges.Count == 0) {
			ReportAchievement(Achievement.IRON_SLASHER);
		}
		
		// CLEAN_SLASHER applies only to levels with iron edges or Iron/FlatIron obstacles, and
		// needs zero collisions recorded under IronEdge, IronObstacle or FireEdge.
		if (ironEdgeCount > 0 || lockedObstacleCount > 0) {
			int lockedSlashCount = 0;
			
			var collidedObjects = levelStats.collidedObjects;
			if (collidedObjects.Count > 0) {
				foreach (var kvp in collidedObjects) {
					if (kvp.Key == "IronEdge") {
						lockedSlashCount += kvp.Value;
					}
					else if (kvp.Key == "IronObstacle") {
						lockedSlashCount += kvp.Value;
					}
					
					if (kvp.Key == "FireEdge") {
						lockedSlashCount += kvp.Value;
					}
				}
			}
			
			if (lockedSlashCount == 0) {
				ReportAchievement(Achievement.CLEAN_SLASHER);
			}
		}
		
		// A target of 0.8 with shapePercentage 0.65 gives 0.15 > 0.1, so OVER_SLASHER is reported;
		// 0.75 would not be.
		if (settings.targetPercent - levelStats.shapePercentage > 0.1f) {
			ReportAchievement(Achievement.OVER_SLASHER);
		}
		
		if (bonusThrowCount >= 3 && bonusUseCount == 0) {
			ReportAchievement(Achievement.NEED_NO_TOYS);
		}
		
		if (levelStats.activeBonusWhenLevelComplete == BonusType.Buddha) {
			ReportAchievement(Achievement.TIME_BENDER);
		}
		
		// Needs Ninja mode, a slash target above zero and exactly 3 slashes remaining.
		if (gameController.levelMode == LevelMode.Ninja && settings.targetSlashInNinjaMode > 0 && levelStats.remaingSlashCount == 3) {
			ReportAchievement(Achievement.LEGEND);
		}
		
		if (levelStats.isCloudVisible) {
			ReportAchievement(Achievement.BLIND_WARRIOR);
		}
	}
	
	// Level Failed
	public void LevelFailed(int level, GameController gameController) {
		LevelStats levelStats = gameController.levelStats;
		LevelData levelData = gameController.levelData;
		// Reported when shapePercentage minus targetPercent is at most 0.1.
		if (levelStats.shapePercentage - levelData.settings.targetPercent <= 0.1f) {
			ReportAchievement(Achievement.NAMELESS_HERO);
		}
	}
	
	// Star is destroyed without being in target area
	public void StarDestroyedByBonus(StarType type, LevelStats levelStats) {
		if (type == StarType.Saw) {
			if (++destroyedSawStarCount == 2) {
				ReportAchievement(Achievement.SAW_KILLER);
			}
		}
		else if (type == StarType.Ghost) {
			if (++destroyedDoomStarCount == 2) {
				ReportAchievement(Achievement.GHOST_HUNTER);
			}
		}
		else if (type == StarType.Doom) {
			ReportAchievement(Achievement.BOMB_SQUAD);
		}		
	}
	
	// Shield has just been activated
	public void ShieldBonusUsed() {
		if (++shieldBonusUseCount == 3) {
			ReportAchievement(Achievement.ARMORED_WARRIOR);
		}
	}
	
	// Dragon Breath has been used
	public void DragonBreathUsed(bool forCloud) {
		if (forCloud) {
			dragonBreathCloud ++;
			if (dragonBreathCloud >= 10) {
				ReportAchievement(Achievement.CLOUD_SWEEPER);
			}
		}
		else {
			dragonBreathSmoke ++;
			if (dragonBreathSmoke >= 10) {
				ReportAchievement(Achievement.WINDMAKER);
			}
		}
	}
	
	// Save

	public void SaveIntoNode(XmlNode node, XmlDocument doc) {
		XmlNode sentNode = doc.CreateNode(XmlNodeType.Element, "sent", string.Empty);
		foreach (string achievementId in sent.Keys) {
			XmlNode achievementNode = doc.CreateNode(XmlNodeType.Element, achievementId, string.Empty);
			achievementNode.InnerText = "100";
			sentNode.AppendChild(achievementNode);
		}
		node.AppendChild(sentNode);
		
		XmlNode unsentNode = doc.CreateNode(XmlNodeType.Element, "unsent", string.Empty);
		foreach (string achievementId in unsent.Keys) {
			XmlNode achievementNode = doc.CreateNode(XmlNodeType.Element, achievementId, string.Empty);
			achievementNode.InnerText = unsent[achievementId].ToString();
			unsentNode.AppendChild(achievementNode);
		}
		node.AppendChild(unsentNode);
		
		foreach (var kvp in bossBeatCount) {
			// Gives bossBeat_ plus the enum name, e.g. bossBeat_Iron; the loading constructor
			// reads back Iron, Smoke and Time.
			SaveInt("bossBeat_" + kvp.Key, kvp.Value, node, doc);
		}
		SaveInt("slashCount", slashCount, node, doc);
		SaveInt("dragonBreathCloud", dragonBreathCloud, node, doc);
		SaveInt("dragonBreathSmoke", dragonBreathSmoke, node, doc);
	}
	
	void SaveInt(string name, int value, XmlNode parentNode, XmlDocument doc) {
		XmlNode node = doc.CreateNode(XmlNodeType.Element, name, string.Empty);
		node.InnerText = value.ToString();
		parentNode.AppendChild(node);
	}
	
	/// <summary>
	/// Writes each value as an entry child under one named element.
	/// </summary>
	void SaveIntArray(string name, int[] values, XmlNode parentNode, XmlDocument doc) {
		XmlNode node = doc.CreateNode(XmlNodeType.Element, name, string.Empty);
		for (int i=0;i<values.Length;i++) {
			XmlNode entryNode = doc.CreateNode(XmlNodeType.Element, "entry", string.Empty);
			entryNode.InnerText = values[i].ToString();
			node.AppendChild(entryNode);
		}
		parentNode.AppendChild(node);
	}

}

public static class AchievementManager {
	
	public delegate void GameServiceAuthStatusChange();
	public static event GameServiceAuthStatusChange OnGameServiceLoggedIn;

	/// <summary>
	/// Loads the saved data before Google Play Games is activated as the Social platform.
	/// </summary>
	public static void Init() {
		Load();
		PlayGamesPlatform.Activate();
	}
	
	/// <summary>
	/// Signs in automatically only after a stored successful sign-in and when not already
	/// authenticated.
	/// </summary>
	public static void GameInittedToHomeScreen() {
		if (PlayerPrefs.GetInt(UserWantsGooglePlay, 0) != 0 && !IsAuthenticated()) {
			GooglePlayLogin();
		}
	}
	
	///////////
	
	static AchievementData currentAchievementData = null;
	
	static Dictionary<string, AchievementData> achievementDataByPlayerId = new Dictionary<string, AchievementData>(2);
	
	static readonly string UserWantsGooglePlay = "UWGP";
	
	/// <summary>
	/// Prevents a second Authenticate call while the first callback is still pending.
	/// </summary>
	static bool isAuthenticating = false;
	
	public static void GooglePlayLogin() {
		if (IsAuthenticated() || isAuthenticating) {
			return;
		}
		isAuthenticating = true;
		
		// Cleared before the attempt; only the success callback sets it to 1.
		PlayerPrefs.SetInt(UserWantsGooglePlay, 0);
		
		Social.localUser.Authenticate(success => {
			isAuthenticating = false;
			if (success) {
				PlayerPrefs.SetInt(UserWantsGooglePlay, 1);
				OnPlayerAuthenticated();
				PlayerPrefs.Save();
			}
			else {
				PlayerPrefs.SetInt(UserWantsGooglePlay, 0);
				OnPlayerFailedToAuthenticate(LoggedInPlayerId());
				PlayerPrefs.Save();
			}
		});
	}
	
	// Public functions
	
	public static void ReportAchievement(string achievementId) {
		if (currentAchievementData != null) {
			currentAchievementData.ReportAchievement(achievementId);
			Save();
		}
	}
	
	public static void LevelCompleted(int level, GameController gameController) {
		if (currentAchievementData != null) {
			currentAchievementData.LevelCompleted(level, gameController);
			Save();
		}
	}
	
	public static void LevelFailed(int level, GameController gameController) {
		if (currentAchievementData != null) {
			currentAchievementData.LevelFailed(level, gameController);
			Save();
		}
	}
	
	/// <summary>
	/// The bonus star, shield and dragon breath calls do not call Save, so their changes reach disk
	/// only with a later save.
	/// </summary>
	public static void StartDestroyedByBonus(StarType type, LevelStats levelStats) {
		if (currentAchievementData != null) {
			currentAchievementData.StarDestroyedByBonus(type, levelStats);
		}
	}
	
	public static void DragonBreathUsed(bool forCloud) {
		if (currentAchievementData != null) {
			currentAchievementData.DragonBreathUsed(forCloud);
		}		
	}
	
	public static void ShieldBonusUsed() {
		if (currentAchievementData != null) {
			currentAchievementData.ShieldBonusUsed();
		}		
	}
	
	public static bool IsAuthenticated() {
		return Social.Active.localUser.authenticated;
	}
	
	/// <summary>
	/// Returns null when there is no local user, or when its id is empty or "0".
	/// </summary>
	public static string LoggedInPlayerId() {
		string result = null;
		
		ILocalUser gameServices = Social.localUser;
		
		if (gameServices != null) {
			string id = gameServices.id;
			if (!string.IsNullOrEmpty(id) && id != "0") {
				result = id;
			}
		}
		
		return result;
	}
	
	// Log out or log in
	static void UpdateCurrentPlayer() {
		try {
			string playerIdAfter = null;
			playerIdAfter = LoggedInPlayerId();
			
			string playerIdBefore = currentAchievementData == null ? null : currentAchievementData.playerId;
			
			if (playerIdBefore == playerIdAfter) {
				return;
			}
			
			if (currentAchievementData != null) {
				Save();
			}
			
			if (playerIdAfter != null) {
				AchievementData ad = null;
				bool found = achievementDataByPlayerId.TryGetValue(playerIdAfter, out ad);
				if (found) {
					currentAchievementData = ad;
					currentAchievementData.RetrySendingAchievements();
				}
				else {
					currentAchievementData = new AchievementData(playerIdAfter);
					achievementDataByPlayerId[playerIdAfter] = currentAchievementData;
				}
			}
		}
		catch (Exception ex) {
			Debug.LogException(ex);
		}
	}
	
	/// <summary>
	/// Retries unsent reports, then opens the achievements UI, or starts sign-in instead when not
	/// authenticated.
	/// </summary>
	public static void ShowAchievementsViewController() {
		if (currentAchievementData != null) {
			currentAchievementData.RetrySendingAchievements();
		}
		
		if (!IsAuthenticated()) {
			GooglePlayLogin();
		}
		else {
			Social.ShowAchievementsUI();
		}
	}
	
	public static void GooglePlayLoginButtonPressed() {
		GooglePlayLogin();
	}

	// Data read/write.
	
	static void Load() {
		if (achievementDataByPlayerId.Count > 0) {
			Debug.LogError("There is already an AchievementData during time of loading!");
		}
		
		string text = null;
		
		string filePath = AchievementsDataPath();
		if (File.Exists(filePath)) {
			try {
				text = Crypto.DecryptFile(filePath, UserDData.GP12());
			}
			catch (Exception ex) {
				Debug.Log("Achievement XML Load Error: " + ex.Message);
				text = null;
			}
		}
		
		if (text != null) {
			XmlDocument doc = new XmlDocument();
			// Stops the parser from resolving external resources.
			doc.XmlResolver = null;
			doc.LoadXml(text);
			
			XmlNode root = doc.DocumentElement;
			foreach (XmlNode node in root.ChildNodes) {
				AchievementData ad = new AchievementData(PlayerIdFromXmlName(node.Name), node);
				achievementDataByPlayerId[ad.playerId] = ad;
			}
		}
	}
	
	/// <summary>
	/// Rewrites the whole file with every known player on each call; errors are only logged.
	/// </summary>
	static void Save() {
		try {
			XmlDocument doc = new XmlDocument();
			XmlNode root = doc.CreateNode(XmlNodeType.Element, "AchievementDatas", string.Empty);
			
			foreach (string playerId in achievementDataByPlayerId.Keys) {
				AchievementData ad = achievementDataByPlayerId[playerId];
				XmlNode node = doc.CreateNode(XmlNodeType.Element, XmlNameFromPlayerId(ad.playerId), string.Empty);
				ad.SaveIntoNode(node, doc);
				root.AppendChild(node);
			}
			
			doc.AppendChild(root);
			
			byte[] encodedBytes = Crypto.Encrypt(doc.OuterXml, UserDData.GP11());
			File.WriteAllBytes(AchievementsDataPath(), encodedBytes);
		}
		catch (Exception ex) {
			Debug.Log("Achievement XML Save Error: " + ex.Message);
		}
	}
	
	static string AchievementsDataPath() {
		return string.Concat(Application.persistentDataPath, "/", "Achievements");
	}
	
	/// <summary>
	/// Inverse of XmlNameFromPlayerId: drops the first character.
	/// </summary>
	static string PlayerIdFromXmlName(string xmlName) {
		if (xmlName != null && xmlName.Length > 1) {
			return xmlName.Substring(1);
		}
		return null;
	}
	
	/// <summary>
	/// The prefix makes the element name start with a letter, as XML requires, even for numeric
	/// ids.
	/// </summary>
	static string XmlNameFromPlayerId(string playerId) {
		return "P" + playerId;
	}
	
	// Events

	static void OnAchievementReported(string achievementId) {
		if (currentAchievementData != null) {
			currentAchievementData.AchievementReported(achievementId);
		}		
	}
	
	/// <summary>
	/// The current player is updated before OnGameServiceLoggedIn is raised, so listeners already
	/// see that player's data.
	/// </summary>
	static void OnPlayerAuthenticated() {
		UpdateCurrentPlayer();
		if (OnGameServiceLoggedIn != null) {
			OnGameServiceLoggedIn();
		}
	}
	
	/// <summary>
	/// Re-reads the current player from the logged-in id.
	/// </summary>
	static void OnPlayerFailedToAuthenticate(string playerId) {
		UpdateCurrentPlayer();
	}
	
	static void OnPlayerLoggedOut() {
		UpdateCurrentPlayer();
	}

}
