// One test a job (main menu, map and menus), each through the game as the program
// starts it and taps its buttons; then the rules and branches those jobs rest on.
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MenuTests
{
	static DataManager Data { get { return DataManager.Instance; } }

	/// <summary>A new player on the map, with the first levels finished (one star each); a starter
	/// pack offer is not yet due.</summary>
	static Map ToMap(int finished = 0, bool ninjaTutorial = true, bool offer = false)
	{
		GameFixture.Start();
		if (!offer) Data.starterPackStartTime = Ixtefen.Utils.GetGMTInSeconds();
		Data.isNinjaLevelsTutorialShowed = !ninjaTutorial;
		for (int i = 1; i <= finished; i++) Data.LevelComplete(i, 100, 1, 0);
		Press("Play", 150);
		return Act.Live<Map>();
	}

	/// <summary>Taps the live button that reports this name, where the camera shows it.</summary>
	static void Press(string buttonName, int frames = 60)
	{
		Button b = Object.FindObjectsOfType<Button>().LastOrDefault(x => x.buttonName == buttonName && x.gameObject.activeInHierarchy);
		Assert.True(b != null, "no live button " + buttonName);
		Act.Tap(b);
		EngineHost.Run(frames);
	}

	static void Back(int frames = 60)
	{
		EngineHost.SetKey(KeyCode.Escape, true);
		EngineHost.Step();
		EngineHost.SetKey(KeyCode.Escape, false);
		EngineHost.Run(frames);
	}

	static T Shown<T>() where T : PopupContent
	{
		T c = Act.Live<T>();
		return c != null && GameFixture.Get<object>(c.popup, "status").ToString() == "Visible" ? c : null;
	}

	/// <summary>A finger pulled down the screen, faster frame by frame, and lifted where it stopped.</summary>
	static void Fling()
	{
		Vector2 p = new Vector2(360f, 900f);
		EngineHost.Touch(0, p, TouchPhase.Began);
		EngineHost.Step();
		foreach (float d in new[] { 20f, 10f, 10f, 20f, 30f, 40f, 50f }) {
			p.y -= d;
			EngineHost.Touch(0, p, TouchPhase.Moved);
			EngineHost.Step();
		}
		EngineHost.Touch(0, p, TouchPhase.Ended);
		EngineHost.Step();
	}

	static object Call(object target, string method, params object[] args)
	{
		return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
	}

	// ---- Map and menus: one test a job ----

	[Fact]
	public void Job12_TheMainMenuOpensTheMap_ANewLevelUnlocksAndOpensItsStartPopup()
	{
		GameFixture.Start();
		var menu = Act.Live<MenuController>();
		Assert.True(menu.mainMenu.activeSelf);
		Assert.False(menu.mapScreen.activeSelf);
		Press("Play", 150);
		Assert.True(menu.mapScreen.activeSelf);
		Map map = Act.Live<Map>();
		Assert.False(map.points[0].isDisabled);
		Assert.True(map.points[1].isDisabled);

		Data.LevelComplete(1, 900, 3, 10);   // back from a won level: the map shows the next one
		SceneManager.LoadMap(1, true);
		EngineHost.Run(10);
		map = Act.Live<Map>();
		Assert.True(map.points[1].isDisabled);   // the unlock animation is still to come
		EngineHost.Run(150);
		Assert.False(map.points[1].isDisabled);
		Assert.False(Data.IsCurrentLevelJustUnlocked);
		Assert.All(map.points[0].stars, s => Assert.True(s.activeSelf));
		Assert.Equal(2, GameFixture.Get<int>(Shown<LevelStartPopupContent>(), "level"));

		for (int i = 2; i <= 4; i++) Data.LevelComplete(i, 900, 3, 10);   // the next point, level 5, is a boss's
		SceneManager.LoadMap(4, true);
		EngineHost.Run(160);
		MapPoint boss = Act.Live<Map>().points[4];
		Assert.False(boss.isDisabled);
		Assert.Same(boss.bossFontMat, boss.label.fontMaterial);
	}

	[Fact]
	public void Job13_ADragScrollsTheMap_TheFlingKeepsTheLastFiveSamplesAndStops()
	{
		Map map = ToMap();
		float y0 = map.mainContainer.localPosition.y;
		Fling();
		// The fling is the mean of the last five samples: 20..50 px a frame (the lift adds a zero).
		Assert.Equal(-2f * Scenes.OrthoSize * 35f * 60f / Screen.height, GameFixture.Get<float>(map, "scrollSpeed"), 2);
		float y1 = map.mainContainer.localPosition.y;
		Assert.True(y1 < y0);
		EngineHost.Run(120);
		float y2 = map.mainContainer.localPosition.y;
		Assert.True(y2 < y1 - 1f);
		EngineHost.Run(10);
		Assert.Equal(y2, map.mainContainer.localPosition.y);   // it has stopped
		var pieces = GameFixture.Get<System.Collections.Generic.List<MapPiece>>(map, "pieces");
		Assert.InRange(pieces.Count(x => x.isReady), 1, 3);
	}

	[Fact]
	public void Job14_TappingALevelOpensItsStartPopup_PlayStartsTheLevel()
	{
		ToMap();
		Assert.True(Program.Tap("Level 1"));
		EngineHost.Run(60);
		Assert.Equal(1, GameFixture.Get<int>(Shown<LevelStartPopupContent>(), "level"));
		Press("Play", 120);
		Assert.Equal("Game", SceneManager.currentSceneName);
		Assert.Equal(1, (int)SceneManager.GetSceneArguments()["level"]);
		Assert.NotNull(Act.Live<GameController>());
	}

	[Fact]
	public void Job15_NinjaIsLockedUntilItsLevel_ThenItsUnlockedPopupAndTutorialLeadToTheSwitch()
	{
		ToMap();
		Press("NinjaMode");
		Assert.NotNull(Shown<LevelModeReqContent>());
		Assert.Equal(LevelMode.Casual, Data.currentLevelMode);

		Map map = ToMap(Data.basicSettings.ninjaModeMinLevel);
		var unlocked = Shown<LevelModeUnlockedContent>();
		Assert.NotNull(unlocked);
		Press("Ok", 120);
		Assert.True(Data.isNinjaLevelsTutorialShowed);
		Assert.NotNull(Act.Live<TutorialMapNinjaMode>());
		Press("NinjaMode", 200);
		Assert.Equal(LevelMode.Ninja, Data.currentLevelMode);
		Assert.True(Act.Live<MapMenu>().btnCasualMode.button.gameObject.activeInHierarchy);
		Press("CasualMode", 200);
		Assert.Equal(LevelMode.Casual, Data.currentLevelMode);
	}

	[Fact]
	public void Job16_ARoadblockAsksForCoins_FriendsAreNotAvailableOffline_ItsTimerUnlocksTheNextLevel()
	{
		Map map = ToMap(20, false);
		Assert.True(map.points[20].isDisabled);
		Data.userData.RoadblockPassReceivedFromFriend(LevelMode.Casual, "R2", "friend", false);
		Assert.True(Program.Tap("Roadblock R2"));
		EngineHost.Run(60);
		var roadblock = Shown<RoadblockContent>();
		Assert.True(roadblock.avatars[0].check.activeSelf);   // a friend's pass shows as an avatar, ticked
		Assert.False(roadblock.buttonAskFriends.gameObject.activeSelf);   // not logged in, login not possible
		Assert.True(roadblock.buttonAskFriendsOff.gameObject.activeSelf);
		Press("Purchase", 120);   // 15 hard coins, none owned: the coin detour
		Assert.NotNull(Shown<HardCoinBuyPopupContent>());
		Assert.False(Data.IsRoadblockUnlocked("R2"));

		var timer = MainTimer.Instance.GetTimer(Data.roadblockItem.settings.key);
		Wire.Set(timer, "_endTime", Ixtefen.Utils.GetGMTInSeconds() - 1);   // a day later
		EngineHost.Run(150);
		Assert.True(Data.IsRoadblockUnlocked("R2"));
		Back(150);   // the coin shop closes, the roadblock comes back
		Press("Unlock", 150);
		Assert.False(map.points[20].isDisabled);
	}

	[Fact]
	public void Job17_TheEnergyShopRefillsForHardCoins_OfflineTheRequestFailsAndKeepsTheCoins()
	{
		ToMap();
		Data.ChangeInGameItemCount(Data.energyItem, 2);
		Press("Energy");
		Assert.NotNull(Shown<EnergyBuyBigPopupContent>());
		Press("EnergyPurchase", 120);   // 10 hard coins, none owned: the coin detour
		Assert.NotNull(Shown<HardCoinBuyPopupContent>());

		ToMap();
		Data.ChangeInGameItemCount(Data.energyItem, 2);
		Data.hardCoin = 10;
		Press("Energy");
		Press("EnergyPurchase", 300);   // sent to the server; offline it fails after 3 s
		Assert.NotNull(Shown<ErrorPopupContent>());
		Assert.Equal(10, Data.hardCoin);
		Assert.Equal(2, Data.energyItem.count);
	}

	[Fact]
	public void EnergyShop_AnEnergyRefillWhileItIsOpenShowsOnIt_AndItsTimerCountsOn()
	{
		ToMap();
		Press("Energy");
		InGameItem energy = Data.energyItem;
		Data.userData.SetInGameItem(energy, 5, Ixtefen.Utils.GetGMTInSeconds() - 1801, true);   // an energy is due
		Data.ChangeInGameItemCount(energy, 2);
		EngineHost.Run(61);   // MainTimer ticks once a second
		var shop = Shown<EnergyBuyBigPopupContent>();
		Assert.Equal("3<#ff9572>/</color>5", shop.energyCountLabel.text);
		Assert.StartsWith("More in 29:", shop.timeCounterLabel.text);   // counting on to the next energy
	}

	[Fact]
	public void Job18_BuyingCoins_TheUnpaidStoreShowsAFailure_SoftCoinsDetourToHardCoins()
	{
		ToMap();
		Press("HardCoin");
		Assert.NotNull(Shown<HardCoinBuyPopupContent>());
		Press("hardcoins_1");
		Assert.NotNull(Shown<ErrorPopupContent>());
		Assert.Equal(0, Data.hardCoin);

		ToMap();
		Press("SoftCoin");
		Press("softcoins_1", 120);   // 10 hard coins, none owned
		Assert.NotNull(Shown<HardCoinBuyPopupContent>());

		// A buy while another hard request is pending fails at once: the error shows, nothing thrown.
		ToMap();
		Data.hardCoin = 10;
		Press("SoftCoin");
		Data.userData.currentHardRequest = new ISRequests.BKLogEventRequest(new System.Collections.Generic.Dictionary<string, object>());
		Press("softcoins_1");
		Assert.NotNull(Shown<ErrorPopupContent>());
		Assert.Equal(0, Data.softCoin);
	}

	[Fact]
	public void Job19_APreBoosterIsBoughtWithSoftCoins_TooFewCoinsOpenTheCoinShop()
	{
		ToMap();
		InGameItem shield = Data.GetInGameItem(InGameItemKeys.GetBoosterKey(BoosterType.Shield));
		Data.ChangeInGameItemCount(shield, 0);
		foreach (BoosterType t in new[] { BoosterType.Bomb, BoosterType.Thunderbolt }) {
			Data.PreBoosterUnlocked(t);
			Data.ChangeInGameItemCount(Data.GetInGameItem(InGameItemKeys.GetBoosterKey(t)), 0);
		}
		Assert.True(Program.Tap("Level 1"));
		EngineHost.Run(60);
		var start = Shown<LevelStartPopupContent>();
		var buttons = GameFixture.Get<System.Collections.Generic.List<PreBoosterButton>>(start, "preBoosterButtons");
		// Shield, then the regular ones the player has none of, up to three buttons.
		Assert.Equal(new[] { BoosterType.Shield, BoosterType.Bomb, BoosterType.Thunderbolt }, buttons.Select(b => b.boosterType));
		Act.Tap(buttons[0]);
		EngineHost.Run(60);
		Assert.NotNull(Shown<BoosterBuyPopupContent>());
		Press("Purchase", 120);   // 300 soft coins, none owned
		Assert.NotNull(Shown<SoftCoinBuyPopupContent>());
		Assert.Equal(0, shield.count);

		Data.softCoin = 400;
		Back(90);   // the coin shop closes, the booster popup comes back
		Assert.NotNull(Shown<BoosterBuyPopupContent>());
		Press("Purchase", 90);
		Assert.Equal(100, Data.softCoin);
		Assert.Equal(3, shield.count);
		Assert.Equal(3, buttons[0].count);
	}

	[Fact]
	public void Job20_TheStarterPackIsOfferedAtItsLevel_APurchaseEndsTheOffer()
	{
		ToMap(10, offer: true);
		EngineHost.Run(60);
		Assert.NotNull(Shown<StarterPackContent>());
		Assert.True(OfferManager.Instance.isStarterPackOfferActive);
		Press("Close");
		Press("Energy");   // the offer's button leaves the dashboard free
		Assert.NotNull(Shown<EnergyBuyBigPopupContent>());
		Press("Close");
		Press("StarterPack");
		Assert.NotNull(Shown<StarterPackContent>());
		Press("Purchase");   // offline: no purchase can start
		Assert.NotNull(Shown<ErrorPopupContent>());
		Assert.False(Data.starterPackPurchased);

		Unibiller.TestCompletePurchase(StarterPack.purchaseKeys[0], "{\"json\":\"{}\",\"signature\":\"s\"}");   // the store's own answer
		EngineHost.Run(60);
		Assert.True(Data.starterPackPurchased);
		Assert.False(OfferManager.Instance.isStarterPackOfferActive);
		Assert.Equal(-1, OfferManager.Instance.GetStarterPackOfferIdForSuggets());
	}

	[Fact]
	public void Job21_SettingsSwitchSoundMusicLanguageAndQuality_ALanguageChangeIsSentOnClose()
	{
		ToMap();
		Press("Settings");
		Assert.NotNull(Shown<SettingsPopupContent>());
		int queued = Data.userData.durableRequestQueue.Count();
		var quality = QualityManager.selectedQualityPreset;
		Press("Sound");
		Press("Music");
		Press("Language");
		Press("Quality");
		Assert.False(Data.isSoundEnabled);
		Assert.False(Data.isMusicEnabled);
		Assert.Equal("es", I2.Loc.LocalizationManager.CurrentLanguageCode);
		Assert.NotEqual(quality, QualityManager.selectedQualityPreset);
		Press("About");
		Assert.NotNull(Shown<AboutContent>());
		Back();
		Back();
		Assert.Null(Act.Live<SettingsPopupContent>());
		Assert.Equal(queued + 1, Data.userData.durableRequestQueue.Count());
	}

	[Fact]
	public void Job22_OfflineTheSocialSideIsEmpty_ConnectingIsCancelledAndGrantsNothing()
	{
		ToMap();
		var mapMenu = Act.Live<MapMenu>();
		Assert.False(mapMenu.btnMessages.gameObject.activeSelf);
		Assert.False(mapMenu.btnInvite.gameObject.activeSelf);
		Assert.Empty(SocialManager.Instance.friendProfiles);
		Assert.Empty(SocialManager.Instance.messages);
		PopupManager.CreateMessages().Show();
		EngineHost.Run(60);
		Assert.Empty(Shown<MessagesContent>().GetComponentsInChildren<MessagesContentItem>());
		Back();
		PopupManager.CreateFacebookConnect("Messages").Show();
		EngineHost.Run(60);
		Press("Facebook");
		Assert.False(GSManager.Instance.IsFacebookLoggedIn());
		Assert.Equal(0, Data.hardCoin);
	}

	[Fact]
	public void Job23_BackClosesTheTopPopup_GoesHomeFromTheMap_AndPausesTheGame()
	{
		ToMap();
		Assert.True(Program.Tap("Level 1"));
		EngineHost.Run(60);
		Back();
		Assert.Null(Act.Live<LevelStartPopupContent>());
		var menu = Act.Live<MenuController>();
		Assert.False(menu.mainMenu.activeSelf);
		Back();
		Assert.True(menu.mainMenu.activeSelf);

		SceneManager.LoadGame(1);
		EngineHost.Run(400);
		Back();
		Assert.NotNull(Shown<PausePopupContent>());
		Assert.True(GameFixture.Get<bool>(Act.Live<GameController>(), "_isPaused"));
	}

	// ---- The rules these rest on ----

	[Fact]
	public void Map_AFlingPastTheTopIsSlowedAtTheEndAndSettlesBackOnIt()
	{
		Map map = ToMap();
		float top = GameFixture.Get<float>(map, "scrollMin");
		Fling();   // -16.8 units a second
		Call(map, "SetScroll", top + 0.27f, false);   // the next frame crosses the end
		float lowest = 0f;
		for (int i = 0; i < 240; i++) {
			EngineHost.Step();
			lowest = Mathf.Min(lowest, GameFixture.Get<float>(map, "scrollPos"));
		}
		Assert.InRange(lowest, top - 0.1f, top);   // capped at 2 a second past the end
		Assert.Equal(top, GameFixture.Get<float>(map, "scrollPos"), 2);
		Assert.NotNull(GameFixture.Get<Transform>(map, "endCloud"));
	}

	[Fact]
	public void LevelStart_WithoutEnergyAsksForEnergy_ABossLevelStartsThroughItsBooster()
	{
		ToMap();
		Data.ChangeInGameItemCount(Data.energyItem, 0);
		Assert.True(Program.Tap("Level 1"));
		EngineHost.Run(60);
		Press("Play", 90);
		Assert.NotNull(Shown<EnergyBuyPopupContent>());
		Assert.Equal("Menu", SceneManager.currentSceneName);

		ToMap();
		Data.softCoin = 250;
		PopupManager.CreateLevelStartPopup(15).Show();
		EngineHost.Run(60);
		Press("Play", 120);
		Assert.NotNull(Shown<BossBoosterPopupContent>());
		Press("BoosterPurchase1", 120);   // 200 soft coins
		Assert.Equal(50, Data.softCoin);
		Assert.Equal("Game", SceneManager.currentSceneName);
		Assert.Equal(1, (int)SceneManager.GetSceneArguments()["boss_booster"]);
	}

	[Fact]
	public void FriendList_TheSelectButtonFollowsTheRows_AndTheRowsFollowTheInputLock()
	{
		ToMap();
		foreach (string id in new[] { "1", "2" })
			SocialManager.Instance.friendProfiles.Add(new SocialManager.FriendProfile { facebookId = id, displayName = "Friend " + id });
		PopupManager.CreateFriendList(FriendListContent.ActionType.SendEnergy, null, "Test").Show();
		EngineHost.Run(60);
		var list = Shown<FriendListContent>();
		var rows = GameFixture.Get<FriendListContentItem[]>(list, "friendItems");
		Assert.Equal("SelectAll", list.btnSelect.buttonName);   // no one is chosen at first
		Call(rows[0].checkbox, "OnButtonUp", true);
		Assert.Equal("SelectAll", list.btnSelect.buttonName);
		Call(rows[1].checkbox, "OnButtonUp", true);   // everyone chosen by hand
		Assert.Equal("SelectNone", list.btnSelect.buttonName);
		Call(rows[1].checkbox, "OnButtonUp", true);
		Assert.Equal("SelectAll", list.btnSelect.buttonName);
		list.OnButtonStatusChanged(false);
		Assert.All(rows, r => Assert.False(r.checkbox.isActive));
	}

	[Fact]
	public void Leaderboard_TheServersFriendsBoardListsTheScoresAndPlacesTheFriendOnTheMap_OfflineThePanelCloses()
	{
		Map map = ToMap(3);
		SocialManager.Instance.friendProfiles.Add(new SocialManager.FriendProfile { facebookId = "7", displayName = "Ann" });
		var panel = Act.Live<PopupController>().CreateLeaderboardPopup(2);
		Call(panel, "ShowLeaderboard");   // logged in: the panel asks the (offline) server for the board
		var answer = (System.Collections.Generic.IDictionary<string, object>)GameSparks.Core.GSJson.From(
			"{\"data\":[{\"rank\":1,\"userName\":\"Ann\",\"Score\":2400,\"externalIds\":{\"FB\":\"7\"}},{\"rank\":2,\"userName\":\"Me\",\"Score\":900}]}");
		Call(SocialManager.Instance, "OnLevelLeaderboardResponse", "Casual", 2,
			new GameSparks.Api.Responses.LeaderboardDataResponse(new GameSparks.Core.GSData(answer)));
		Assert.Equal(new[] { "2400", "900" }, panel.GetComponentsInChildren<LeaderboardItem>().Select(i => i.labelScore.text));
		Assert.Equal(2, SocialManager.Instance.friendProfiles[0].hclCasual);
		var avatar = GameFixture.Get<System.Collections.Generic.List<MapPlayerAvatar>>(map, "friendsAvatars").Single();
		Assert.Equal(2, avatar.level);
		EngineHost.Run(60);
		Assert.True(panel == null);   // the offline request failed: the panel closes as it did
	}
}
