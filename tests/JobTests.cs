// One test a job (start, data, saves, timers, server, downloads, rewards, notifications, achievements,
// ads, quality), each through the game as the program starts it.
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GameSparks.Core;
using Ixtefen;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

public class JobTests
{
	/// <summary>
	/// Every test reads game state through this shortcut, so each assertion sees the data manager
	/// that the latest GameFixture.Start set up.
	/// </summary>
	static DataManager Data { get { return DataManager.Instance; } }

	[Fact]
	public void Job01_StartBuildsTheFirstSceneAndOpensTheMainMenu()
	{
		GameFixture.Start();
		Assert.NotNull(MainController.Instance);
		Assert.NotNull(MainTimer.Instance);
		Assert.NotNull(DownloadManager.Instance);
		Assert.NotNull(GSManager.Instance);
		Assert.Equal("Menu", SceneManager.currentSceneName);
		Assert.NotNull(Act.Live<MenuController>());
		// The profile-picture cache folder must exist after start, so the start path creates it
		// before any picture is saved.
		Assert.True(Directory.Exists(FileUtils.GetFullPath(iSlash.Config.profilePictureCachePath)));
	}

	[Fact]
	public void Job02_ShippedSettingsAndLevelsLoad_ASegmentChangeReloadsTheSettings()
	{
		GameFixture.Start();
		// These are the values in the shipped settings: settings version 13, an energy cap of 5
		// and a level reward of 10. Later tests build on them, such as Job06 raising the version
		// to 14.
		Assert.Equal(13, Data.settingsVersion);
		Assert.Equal(5, Data.energyItem.settings.maxAmount);
		var levels = Enumerable.Range(1, iSlash.Config.totalLevel).Select(Data.GetLevelData).ToList();
		Assert.All(levels, l => Assert.NotEmpty(l.shape.points));
		Assert.Contains(levels, l => l.boss == null && l.settings.targetSlash > 0);
		// Of all the levels, the bosses use exactly three distinct boss types.
		Assert.Equal(3, levels.Where(l => l.boss != null).Select(l => l.boss.type).Distinct().Count());
		Assert.Equal(10, Data.basicSettings.levelCompleteReward);

		int reloads = 0;
		EventManager.OnGameSettingsChanged += () => reloads++;
		var server = new ServerData();
		// The server answer puts the player in the "whale" segment of "spender". Reading it alone
		// does not reload anything; the reload happens on the next main-menu load.
		server.InitWithResponse(Act.Answer("{\"segments\":{\"spender\":\"whale\"}}"));
		Data.userData.IngestServerData(server);
		SceneManager.LoadMainMenu();
		EngineHost.Run(60);
		Assert.Equal("whale", Data.userData.segments["spender"]);
		// Exactly one settings-changed event fires, and the segment's level reward of 20 replaces
		// the base 10.
		Assert.Equal(1, reloads);
		Assert.Equal(20, Data.basicSettings.levelCompleteReward);

		// A device that writes decimals with a comma still reads the shipped settings' dots.
		CultureInfo before = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		CultureInfo.CurrentCulture = comma;
		try {
			// The fixture is restarted under the comma culture, so the shipped settings are parsed
			// again with that culture active.
			GameFixture.Start();
			Assert.Equal(0.5f, Data.cloudSettings.speed);
		}
		finally { CultureInfo.CurrentCulture = before; }
	}

	[Fact]
	public void Job03_ProgressIsSavedAndLoadsBack_AFailedSaveShowsAPopupThatRetries()
	{
		GameFixture.Start();
		// Level 1 is finished with 3 stars and 40 coins. A restart that keeps the save must give
		// back both values.
		Data.LevelComplete(1, 900, 3, 40);
		GameFixture.Start(keepSave: true);
		Assert.Equal(40, Data.softCoin);
		Assert.Equal(3, Data.GetUserLevelProgress(1).stars);

		string file = FileUtils.GetFullPath("UserData_" + Data.userData.playerId);
		File.Delete(file);
		Directory.CreateDirectory(file);   // the disk refuses the write
		// Changing the coins starts a save. Because the path is now a folder, that save fails
		// during the frames run below.
		Data.softCoin = 50;
		EngineHost.Run(60);
		var popup = Act.Live<UserDataSaveFailedPopupContent>();
		Assert.NotNull(popup);

		Directory.Delete(file);
		// With the folder gone, tapping the popup button retries the save. The retry writes 50
		// coins, which the restart then reads back.
		Act.Tap(popup.button);
		EngineHost.Run(60);
		Assert.Null(Act.Live<UserDataSaveFailedPopupContent>());
		GameFixture.Start(keepSave: true);
		Assert.Equal(50, Data.softCoin);
	}

	[Fact]
	public void Job04_EnergyRefillsByWholePeriodsThroughMainTimer_AnExtraSlotRaisesTheMaximum()
	{
		GameFixture.Start();
		InGameItem energy = Data.energyItem;
		long now = Utils.GetGMTInSeconds();
		// Two periods and 100 s ago the player was at 1 energy.
		Data.userData.SetInGameItem(energy, 5, now - 3700, true);
		Data.ChangeInGameItemCount(energy, 1);
		EngineHost.Run(61);   // MainTimer ticks once a second
		// Only whole periods count: 1 energy plus 2 periods gives 3. The fill start moves forward
		// by 3600 to now − 100, so the next unit is due at now − 100 + 1800.
		Assert.Equal(3, energy.count);
		Assert.Equal(now - 100, energy.fillStartTime);
		var timer = (InGameItemTimer)MainTimer.Instance.GetTimer("Energy");
		Assert.True(timer.isRunning);
		Assert.Equal(now - 100 + 1800, timer.endTime);

		Data.hardCoin = 20;
		// Buying the extra slot spends all 20 hard coins and raises the energy cap from 5 to 6.
		Assert.True(Data.PurchaseInGameItem(Data.GetInGameItem(InGameItemKeys.GetExtraEnergySlotKey()), false));
		Assert.Equal(0, Data.hardCoin);
		Assert.Equal(6, energy.settings.maxAmount);
	}

	[Fact]
	public void Job05_OfflineRequestsQueueInThePlayersFile_AndAreSentAgainOnTheBackOff()
	{
		GameFixture.Start();
		var queue = Data.userData.durableRequestQueue;
		int before = queue.Count();
		GSManager.Instance.ChangeLanguageCode("es");
		GSManager.Instance.ChangeLanguageCode("en");
		// Each language change adds one durable request. A new queue object built from the same
		// player id counts the same two, which shows the requests were written to the player's
		// file.
		Assert.Equal(before + 2, queue.Count());
		Assert.Equal(before + 2, new UserDurableRequestQueue(queue.playerId).Count());   // kept in the file

		GS.TestSetConnection(true, true);
		EngineHost.Step();
		// With the connection up, one step hands one request to the GameSparks durable queue and
		// removes it from the player's queue.
		Assert.Equal(before + 1, queue.Count());
		Assert.Equal(1, GS.DurableQueueCount);
		// Clearing GameSparks' queue drops the handed-over request unsent. The player's queue
		// still holds the other one and only resends after the back-off.
		GS.TestClearDurableQueue();
		EngineHost.Run(60);
		Assert.Equal(before + 1, queue.Count());   // the failed send backs off for 30 s
		EngineHost.Step(30f);
		EngineHost.Step();
		Assert.Equal(before, queue.Count());
	}

	[Fact]
	public void Job06_NewerSettingsAreDownloadedPreparedAndLoaded()
	{
		GameFixture.Start();
		string raw = File.ReadAllText(Path.Combine(Application.dataPath, "..", iSlash.Config.rawDataPath, "GameSettings.xml"));
		// The shipped XML becomes a newer settings file: version 13 becomes 14 and the level
		// reward 10 becomes 25. It is then zipped and encrypted with the game's key, so it has the
		// shape of a served settings download.
		raw = raw.Replace("<settings>13</settings>", "<settings>14</settings>")
			.Replace("<levelCompleteReward>10</levelCompleteReward>", "<levelCompleteReward>25</levelCompleteReward>");
		string dir = Path.Combine(Application.persistentDataPath, "server");
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "GameSettings.xml"), raw);
		string zip = Path.Combine(Application.persistentDataPath, "GameSettings.zip");
		using (ZipArchive z = ZipFile.Open(zip, ZipArchiveMode.Create))
			z.CreateEntryFromFile(Path.Combine(dir, "GameSettings.xml"), "GameSettings.xml");
		string served = Path.Combine(dir, "settings.bin");
		Crypto.EncryptFile(zip, served, UserDData.GP21());

		// The handshake offers version 14 at a local file URL. The download and preparation finish
		// within the next frames, but the new settings are only flagged, not used yet.
		Data.IngestHandShakeData(new HandShakeData { valid = true, settingsVersionToUse = 14, settingsXmlURL = "file://" + served });
		EngineHost.Run(10);
		Assert.True(Data.hasNewGameSettings);
		SceneManager.LoadMainMenu();
		EngineHost.Run(60);
		Assert.False(Data.hasNewGameSettings);
		Assert.Equal(14, Data.settingsVersion);
		Assert.Equal(25, Data.basicSettings.levelCompleteReward);
		// Loading the main menu applies the prepared settings, clears the flag and removes the
		// downloaded file.
		Assert.False(File.Exists(FileUtils.GetFullPath("Data/GameSettings_Downloaded")));

		GameFixture.Start(keepSave: true);   // the prepared data is what the next start loads
		Assert.Equal(25, Data.basicSettings.levelCompleteReward);
	}

	[Fact]
	public void Job07_LevelRewardsRoutinesAndTheFacebookRewardAreCollectedOnce()
	{
		GameFixture.Start();
		RewardData level5 = Data.GetLevelReward(5, LevelMode.Casual);
		// Level 5's reward gives 100 soft coins. After it is collected the reward is gone, so
		// asking again returns null and collecting it again returns false.
		Assert.True(Data.CollectReward(level5, "Level"));
		Assert.Equal(100, Data.softCoin);
		Assert.Null(Data.GetLevelReward(5, LevelMode.Casual));
		Assert.False(Data.CollectReward(level5, "Level"));

		RewardData boss = Data.GetLevelReward(15, LevelMode.Casual);   // a boss level without its own reward
		// Level 15 has no reward of its own, so a boss reward is made from the mode and level
		// number. Collecting it adds 150, taking the coins from 100 to 250.
		Assert.Equal("CasualBoss_15", boss.id);
		Assert.True(Data.CollectReward(boss, "Boss"));
		Assert.Equal(250, Data.softCoin);

		GSEventManager.FacebookAuthChange(true);   // not logged in (stand-in): no reward
		Assert.Equal(0, Data.hardCoin);
		Assert.True(Data.CollectReward(Data.GetReward(RewardManager.facebookConnectRewardsKey), "Facebook Connect"));
		Assert.Equal(20, Data.hardCoin);
		// The Facebook connect reward can be collected once for 20 hard coins. After that, looking
		// it up returns null.
		Assert.Null(Data.GetReward(RewardManager.facebookConnectRewardsKey));
	}

	[Fact]
	public void Job08_NotificationsAreScheduledOnPauseAndQuit_AndClearedOnResume()
	{
		GameFixture.Start();
		var scheduled = Prime31.EtceteraAndroid.scheduledNotifications;
		// Setting energy to 2 of the 5 leaves 3 units to refill when the notifications are
		// scheduled.
		Data.ChangeInGameItemCount(Data.energyItem, 2);
		EngineHost.SendApplicationPause(true);
		// xUnit's Subset checks that all three ids are among the scheduled notifications' ids.
		Assert.Subset(scheduled.Select(n => n.cancelsNotificationId).ToHashSet(), new System.Collections.Generic.HashSet<int> { 4501, 4502, 4503 });
		Assert.Contains(scheduled, n => n.cancelsNotificationId == 4500 && n.secondsFromNow > 5300);   // energy full: 3 of 5 missing, 1800 s each
		EngineHost.SendApplicationPause(false);
		// Resuming clears every scheduled notification. Quitting schedules them again.
		Assert.Empty(scheduled);
		EngineHost.SendApplicationQuit();
		Assert.NotEmpty(scheduled);

		NotificationManager.Instance.RegisterRemoteNotification();   // no push id offline; asked again next start
		// The flag is set even though no push id can be got offline.
		Assert.True(Data.remoteNotificationRegisteredOnce);
	}

	/// <summary>The test's own game service: the account signs in when the game asks.</summary>
	class GameService : ISocialPlatform, ILocalUser
	{
		/// <summary>
		/// Authenticate signs in to account. While user is null the service reports itself as not
		/// signed in.
		/// </summary>
		public string account, user;
		public readonly System.Collections.Generic.List<string> reported = new System.Collections.Generic.List<string>();
		public ILocalUser localUser { get { return this; } }
		public bool authenticated { get { return user != null; } }
		public string id { get { return user; } }
		public void Authenticate(System.Action<bool> callback) { user = account; callback(user != null); }
		/// <summary>
		/// Each report is logged as "user:achievement", so the test can see which player an
		/// achievement went to.
		/// </summary>
		public void ReportProgress(string achievementID, double progress, System.Action<bool> callback) { reported.Add(user + ":" + achievementID); callback(true); }
		public void ShowAchievementsUI() { }
	}

	static void SignIn(GameService service, string account)
	{
		service.account = account;
		// Clearing user makes GooglePlayLogin authenticate again, this time as the new account.
		service.user = null;
		Social.Active = service;
		AchievementManager.GooglePlayLogin();
	}

	[Fact]
	public void Job09_AchievementCountersAreKeptPerPlayerAcrossStarts()
	{
		GameFixture.Start();
		var service = new GameService();
		SignIn(service, "p1");
		for (int i = 0; i < 9; i++) AchievementManager.DragonBreathUsed(true);
		SignIn(service, "p2");   // the switch saves the store
		AchievementManager.DragonBreathUsed(true);
		// Player p1 has 9 uses and p2 has 1, so neither has reached the threshold and nothing is
		// reported.
		Assert.Empty(service.reported);

		GameFixture.Start(keepSave: true);
		SignIn(service, "p1");
		AchievementManager.DragonBreathUsed(true);
		// After the restart, p1's tenth use reports the achievement. This shows that p1's count of
		// 9 survived both the switch and the restart.
		Assert.Equal(new[] { "p1:" + Achievement.CLOUD_SWEEPER }, service.reported);
	}

	[Fact]
	public void Job10_InterstitialsFollowTheServersAdLocations()
	{
		GameFixture.Start();
		Assert.False(AdManager.ShouldShowAdInLocation(AdManager.AdLocation.Map));   // no locations yet
		var sessions = SessionDataManager.Instance;
		sessions.CheckResponseForSessionData(Act.Answer(
			"{\"SessionData\":{\"adLocations\":{\"Map\":{\"frequency\":2,\"firstShow\":1},\"LevelFail\":{\"frequency\":0,\"firstShow\":1}},\"minSecondsBetweenAds\":0}}"));
		Assert.True(sessions.ShouldShowAdInLocation("Map"));
		Assert.False(sessions.ShouldShowAdInLocation("LevelFail"));
		// The session data allows Map, but no interstitial is loaded, so the ad manager still says
		// no.
		Assert.False(AdManager.ShouldShowAdInLocation(AdManager.AdLocation.Map));   // the ad network has none loaded
		sessions.DidShowAdInLocation("Map");
		Assert.False(sessions.ShouldShowAdInLocation("Map"));
		Assert.True(sessions.ShouldShowAdInLocation("Map"));   // every second attempt after the first show

		sessions.CheckResponseForSessionData(Act.Answer("{\"SessionData\":{\"minSecondsBetweenAds\":100}}"));
		sessions.DidShowAdInLocation("Map");
		// This first attempt after the show is already refused by the frequency. That means the
		// second attempt below would pass on frequency alone, so its refusal comes from the 100 s
		// gap.
		sessions.ShouldShowAdInLocation("Map");
		Assert.False(sessions.ShouldShowAdInLocation("Map"));
	}

	[Fact]
	public void Job11_TheSavedQualityPresetApplies_AndANewerAppVersionPromptsAnUpdate()
	{
		GameFixture.NewSaveFolder();
		PlayerPrefs.SetString("QualityPreset", "Low");
		GameFixture.Start(keepSave: true);
		Assert.Equal(QualityManager.QualityPreset.Low, QualityManager.selectedQualityPreset);
		Assert.Equal(QualityManager.QualityLevel.Low, QualityManager.qualitySettings.gameQuality);
		QualityManager.SetQualityPreset("High");
		// The High preset maps to a Medium game quality, and the chosen preset name is written
		// back to PlayerPrefs.
		Assert.Equal(QualityManager.QualityLevel.Medium, QualityManager.qualitySettings.gameQuality);
		Assert.Equal("High", PlayerPrefs.GetString("QualityPreset"));

		Data.IngestHandShakeData(new HandShakeData { valid = true, minWarnVersion = "99.0" });
		EngineHost.Run(30);
		var popup = Act.Live<AppUpdatePopupContent>();
		Assert.True(Data.appUpdateRecommended);
		// minWarnVersion 99.0 is above the app's version, so an update is recommended. The cancel
		// button stays visible because the update is not forced.
		Assert.True(popup.cancelButton.gameObject.activeSelf);
		// The update button moves left in its own (local) space, wherever the popup stands.
		popup.transform.parent.position += new Vector3(0f, 5f, 0f);
		Vector3 local = popup.updateButton.transform.localPosition;
		popup.Init(false);
		// Init(false) sets only the local x to −1.18. Its y and z stay as they were, whatever the
		// parent's world position.
		Assert.Equal(new Vector3(-1.18f, local.y, local.z), popup.updateButton.transform.localPosition);

		GameFixture.Start(keepSave: true);   // the next start's handshake recommends the same version: no prompt
		Data.IngestHandShakeData(new HandShakeData { valid = true, minWarnVersion = "99.0" });
		// The same version was already recommended, so the second handshake does not set the flag
		// again.
		Assert.False(Data.appUpdateRecommended);
	}
}
