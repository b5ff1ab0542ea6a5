// One test a job (gameplay: levels, cuts, hazards, win and loss, bosses, boosters, bonuses,
// tilt, tutorials, sound, editor), each from the game's start through the host's Game scene, with
// swipes and taps on the screen; then the rules those jobs rest on.
using System;
using System.Linq;
using iSlash;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

/// <summary>Plays a level as the player would: loads it, waits for play, swipes across the board.</summary>
static class Play
{
	public static DataManager Data { get { return DataManager.Instance; } }
	public static GameController Game { get { return Act.Live<GameController>(); } }

	/// <summary>The errors and exceptions the game logged since the level was loaded.</summary>
	public static readonly System.Collections.Generic.List<string> Errors = new System.Collections.Generic.List<string>();
	static void Log(string message, string stack, LogType type) { if (type == LogType.Exception || type == LogType.Error) { Errors.Add(message); Console.WriteLine(type + " " + message + "\n" + stack); } }

	public static InGameItem Item(BoosterType t) { return Data.GetInGameItem(InGameItemKeys.GetBoosterKey(t)); }

	/// <summary>A new player at the level, with three of each pre-booster if asked; a booster unlock is collected.</summary>
	public static GameController Level(int level, int bossBooster = -1, bool preBoosters = false, bool start = true)
	{
		if (start) GameFixture.Start();
		Application.logMessageReceived -= Log;
		Application.logMessageReceived += Log;
		Errors.Clear();
		Random.InitState(3);
		Data.TutorialCompleted(TutorialType.FirstBonus);   // a player who has tapped a bonus before
		if (preBoosters) { Data.ChangeInGameItemCount(Item(BoosterType.ExtraSlash), 3); Data.ChangeInGameItemCount(Item(BoosterType.ExtraBamboo), 3); }
		SceneManager.LoadGame(level, bossBooster);
		Assert.True(Until(() => {
			if (Shows("Collect")) Program.Tap("Collect");
			return Game != null && Game.status == GameStatus.Playing;
		}));
		return Game;
	}

	/// <summary>Runs frames until the condition holds (at most ten game seconds).</summary>
	public static bool Until(Func<bool> done, int frames = 600)
	{
		for (int i = 0; i < frames; i++) { if (done()) return true; EngineHost.Step(); }
		return done();
	}

	/// <summary>Where the player sees a point of the board (shape space) on the screen.</summary>
	public static Vector2 Screen(Vector2 p)
	{
		return GameController.cameraPerspective.WorldToScreenPoint(new Vector3(p.x, p.y, Game.boundaryShape.frontZ));
	}

	public static void Cut(Vector2 a, Vector2 b) { Program.Swipe(Screen(a), Screen(b)); }

	/// <summary>Cuts off the side of the board past every star, 0.8 clear of them (0.3 radius, 0.5 for
	/// their drift during the swipe): side 0 above, 1 below, 2 left, 3 right.</summary>
	public static void CutBeside(int side)
	{
		var stars = Game.stars.Select(st => (Vector2)st.position).ToList();
		float m = 0.8f;
		if (side == 0) { float y = stars.Max(p => p.y) + m; Cut(new Vector2(-4f, y), new Vector2(4f, y)); }
		if (side == 1) { float y = stars.Min(p => p.y) - m; Cut(new Vector2(4f, y), new Vector2(-4f, y)); }
		if (side == 2) { float x = stars.Min(p => p.x) - m; Cut(new Vector2(x, 4f), new Vector2(x, -4f)); }
		if (side == 3) { float x = stars.Max(p => p.x) + m; Cut(new Vector2(x, -4f), new Vector2(x, 4f)); }
	}

	/// <summary>Cuts around the stars until the level is won.</summary>
	public static void Win()
	{
		for (int side = 0; side < 4 && Game.status == GameStatus.Playing; side++) CutBeside(side);
		Assert.Equal(GameStatus.LevelCompleted, Game.status);
	}

	public static T Get<T>(string field) { return GameFixture.Get<T>(Game, field); }

	/// <summary>Taps the button once it shows.</summary>
	public static void Tap(string name) { Assert.True(Until(() => Shows(name))); Program.Tap(name); }

	/// <summary>Taps the button once it takes taps.</summary>
	public static void Press(Func<Button> button) { Assert.True(Until(() => button() != null && button().isActive)); Act.Tap(button()); }

	static PausePopupContent PausePopup { get { return Act.Live<PausePopupContent>(); } }
	public static void Pause(Func<PausePopupContent, Button> button) { Press(() => PausePopup != null ? button(PausePopup) : null); }

	/// <summary>A live object of the name on the screen; a button must also take taps.</summary>
	public static bool Shows(string name)
	{
		Vector2 p;
		return EngineHost.AllObjects().Any(g => g.name == name && g.activeInHierarchy && (g.GetComponent<Button>() == null || g.GetComponent<Button>().isActive) && Program.ScreenPoint(g, out p));
	}
}

public class GameplayTests
{
	static DataManager Data { get { return DataManager.Instance; } }

	[Fact]
	public void Job24_ThePreviewAndTheStartedLevelHaveTheShapeHudObjectsAndBoosterButtons()
	{
		GameFixture.Start();
		PopupManager.CreateLevelStartPopup(6).Show();   // the preview: the shape, its iron edge and its resting obstacle
		LevelStartShowcase preview = Act.Live<LevelStartShowcase>();
		Assert.Equal(6, preview.shape.shapePoints.Length);
		Assert.Equal(1, preview.shape.ironEdgeContainer.GetComponentsInChildren<IronEdge>().Length);
		Assert.Equal(1, preview.shape.obstacleContainer.GetComponentsInChildren<Obstacle>().Length);
		SceneManager.LoadGame(6);
		Assert.True(Play.Until(() => Play.Shows("Collect")));   // Shield unlocks at level 3
		Assert.NotEqual(GameStatus.Playing, Play.Game.status);
		Play.Tap("Collect");
		Assert.True(Play.Until(() => Play.Game.status == GameStatus.Playing));
		GameController gc = Play.Game;
		Assert.Equal(6, gc.boundaryShape.shapePoints.Length);
		Assert.NotNull(Play.Get<BambooBar>("bambooBar"));
		Assert.Null(Play.Get<SlashCounter>("slashCounter"));   // no slash limit in casual mode
		Assert.Equal(new[] { StarType.Standard, StarType.Bamboo }, gc.stars.Select(s => s.type));
		Assert.Single(gc.obstacles);
		Assert.Single(gc.ironEdges);
		Assert.Contains(gc.gameBoard.boosterButtons, b => b.boosterType == BoosterType.Shield);
		Assert.True(Data.IsBoosterUnlocked(BoosterType.Shield));
	}

	[Fact]
	public void Job25_ACutWithTheStarsOnOneSideRemovesTheOtherPiece_ACutBetweenStarsIsRefused()
	{
		GameController gc = Play.Level(2);
		// The hexagon is 5 wide at y 0 and 2.5 wide at y +-2.2: the piece above y 1.2 falls away.
		Func<float, float> width = y => 2f * (2.5f - 1.25f * y / 2.2f);
		float removed = (width(1.2f) + width(2.2f)) / 2f * 1f, total = gc.boundaryShape.originalArea;
		Assert.Equal(16.5f, total, 3);
		Play.Cut(new Vector2(-3f, 1.2f), new Vector2(3f, 1.2f));
		Assert.Equal(1f - removed / total, gc.boundaryShape.areaPercentage, 3);
		Assert.Equal(gc.boundaryShape.areaPercentage, Play.Get<float>("shapePercent"));
		Assert.Equal(1, gc.levelStats.slashCount);
		Assert.False(Play.Shows("Warning Line"));

		// A cut on the line halfway between the two stars would leave one on each side.
		Vector2 s1 = gc.stars[0].position, s2 = gc.stars[1].position, mid = (s1 + s2) / 2f;
		Vector2 dir = new Vector2(-(s2 - s1).y, (s2 - s1).x).normalized * 4f;
		float area = gc.boundaryShape.currentArea;
		Play.Cut(mid - dir, mid + dir);
		Assert.Equal(area, gc.boundaryShape.currentArea);
		Assert.True(Play.Shows("Warning Line"));
		Assert.Equal(1, gc.levelStats.slashCount);
	}

	[Fact]
	public void Job26_AStarHitTakesTheShieldFirst_ThenFailsTheLevel_NearTheTargetSaveMeIsOffered()
	{
		GameController gc = Play.Level(2);
		Assert.True(gc.powerUpContoller.AddShieldPowerUp(false));
		Vector2 star = gc.stars[0].position;
		Play.Cut(star + new Vector2(-4f, 0.01f), star + new Vector2(4f, 0.01f));
		Assert.Equal(0, gc.powerUpContoller.shieldCount);
		Assert.Equal(GameStatus.Playing, gc.status);
		int energy = Data.energyItem.count;
		star = gc.stars[0].position;
		Play.Cut(star + new Vector2(-4f, 0.01f), star + new Vector2(4f, 0.01f));
		Assert.Equal(GameStatus.GameOver, gc.status);
		Assert.Equal(energy - 1, Data.energyItem.count);

		// Within saveMinPercentage (0.1) of the 0.35 target a hit offers Save Me; giving up fails the level.
		Assert.True(Play.Until(() => gc.status == GameStatus.Playing));
		Play.CutBeside(0);
		Assert.InRange(gc.boundaryShape.areaPercentage, 0.35f, 0.45f);
		star = gc.stars[0].position;
		Play.Cut(star + new Vector2(-4f, 0.01f), star + new Vector2(4f, 0.01f));
		Assert.True(Play.Until(() => Act.Live<SaveMeContent>() != null));
		Assert.NotEqual(GameStatus.GameOver, gc.status);
		Data.hardCoin = 10;   // its price: the request goes to the server; offline it fails after 3 s
		Play.Tap("Purchase");
		Assert.True(Play.Until(() => Act.Live<ErrorPopupContent>() != null, 300));
		Assert.Equal(10, Data.hardCoin);
		EngineHost.Run(60);   // it slides in
		Play.Press(() => Act.Live<ErrorPopupContent>().button);
		Play.Tap("Skip");
		Assert.True(Play.Until(() => gc.status == GameStatus.GameOver));
		Assert.Equal(energy - 2, Data.energyItem.count);
	}

	[Fact]
	public void Job27_WinningSavesScoreStarsAndCoins_ThePopupRestartsOrGoesOn()
	{
		GameController gc = Play.Level(4);
		Play.Win();
		LevelStats stats = gc.levelStats;
		int slash, time, bamboo, combo;
		iSlash.Math.CalculateScore(stats.slashCount, stats.levelTime, stats.shapePercentage, stats.maxCombo, gc.levelData.settings, LevelMode.Casual, out slash, out time, out bamboo, out combo);
		int score = new[] { slash, time, bamboo, combo }.Where(x => x > 0).Sum(), stars = iSlash.Math.CalculateLevelStar(score);
		Assert.True(Play.Until(() => Act.Live<LevelCompletePopupContent>() != null));
		Assert.Equal(stars, Data.GetUserLevelProgress(4).stars);
		Assert.Equal(score, Data.GetUserLevelProgress(4).score);
		Assert.Equal(10 * stars, Data.softCoin);

		Play.Tap("Restart");
		Assert.True(Play.Until(() => gc.status == GameStatus.Playing));
		Assert.Equal(1f, gc.boundaryShape.areaPercentage);
		Play.Win();
		Play.Tap("Next");
		Assert.True(Play.Until(() => Act.Live<MenuController>() != null));
		Assert.Equal(10 * Data.GetUserLevelProgress(4).stars, Data.softCoin);   // coins only for stars above the best
		Assert.Equal(5, SceneManager.GetSceneArguments()["level_to_show"]);
	}

	[Fact]
	public void Job28_LosingTakesEnergyAndRefreshes_OutOfSlashesOffersExtraSlashes()
	{
		GameController gc = Play.Level(4);
		int energy = Data.energyItem.count;
		Vector2 star = gc.stars[0].position;
		Play.Cut(star + new Vector2(-4f, 0f), star + new Vector2(4f, 0f));
		Assert.Equal(GameStatus.GameOver, gc.status);
		Assert.Equal(energy - 1, Data.energyItem.count);
		Assert.True(Play.Until(() => gc.status == GameStatus.Playing));   // the level refreshes
		// An energy spent and refilled at once: the button shows the loss, then the refill.
		Data.ChangeInGameItemCount(Data.energyItem, energy - 2);
		Data.ChangeInGameItemCount(Data.energyItem, energy - 1);
		TMPro.TextMeshPro badge = gc.gameBoard.energyButton.badgeLabel;
		Assert.True(Play.Until(() => badge.text == (energy - 2).ToString()));
		Assert.True(Play.Until(() => badge.text == (energy - 1).ToString()));

		// Four thin corners off the bottom use up the four slashes, far from the target.
		for (int i = 0; i < 4; i++) {
			float c = i < 2 ? 4f : 3.7f, side = i % 2 == 0 ? -1f : 1f;   // the lines x+y=-c and x-y=c
			Play.Cut(new Vector2(side * (c - 1.4f), -1.4f), new Vector2(side * (c - 2.8f), -2.8f));
		}
		Assert.Equal(0, Play.Get<int>("_remainingSlashCount"));
		Play.Tap("Skip");
		Assert.True(Play.Until(() => gc.status == GameStatus.GameOver));
		Assert.Equal(energy - 1, Data.energyItem.count);   // no energy for running out of slashes
	}

	[Fact]
	public void Job29_PauseResumeRestartAndQuitTheLevel()
	{
		GameController gc = Play.Level(2);
		Play.Tap("Pause");
		Play.Pause(p => p.btnResume);
		Assert.True(gc.isPaused);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Play.Until(() => !gc.isPaused));
		Assert.Equal(1f, Time.timeScale);

		Play.CutBeside(0);
		int energy = Data.energyItem.count;
		Play.Tap("Pause");
		Play.Pause(p => p.btnRestart);
		Assert.True(Play.Until(() => gc.status == GameStatus.Playing && !gc.isPaused));
		Assert.Equal(1f, gc.boundaryShape.areaPercentage);
		Assert.Equal(0, gc.levelStats.slashCount);   // the level's stats start over: the new try is scored alone
		Assert.Equal(energy - 1, Data.energyItem.count);

		EngineHost.SendApplicationPause(true);   // leaving the app pauses the game
		Play.Pause(p => p.GetComponentsInChildren<Button>().First(b => b.buttonName == "End Game"));
		Play.Tap("Ok");
		Assert.True(Play.Until(() => Act.Live<MenuController>() != null));
		Assert.Equal(energy - 2, Data.energyItem.count);
	}

	[Fact]
	public void Job30_BossesTakeCutsAsDamage_IronAddsEdges_SmokeThrowsBombs_TimeGivesPiecesBack()
	{
		GameController gc = Play.Level(15, 2);   // Time boss, bought with the strongest booster
		Boss boss = Play.Get<Boss>("boss");
		Assert.Equal(SlashType.BossHi, gc.slashType);
		Play.CutBeside(0);
		float cut = 1f - gc.boundaryShape.areaPercentage;
		Assert.Equal(60f - cut * 160f, boss.hitPoint, 3);
		Assert.True(Play.Until(() => gc.boundaryShape.areaPercentage == 1f));
		Assert.Equal(60f, boss.hitPoint, 3);

		gc = Play.Level(5, 0);   // Iron
		Assert.True(Play.Until(() => gc.ironEdges.Count == 1));
		gc = Play.Level(10, 0);   // Smoke
		Data.TutorialCompleted(TutorialType.SmokeBomb);
		Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<BossSmokeBomb>() != null));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void Bosses_AWinAfterTenSecondsScoresAndShowsItsPopup_DragonBreathBlowsTheSmokeAway()
	{
		GameFixture.Start();
		Data.TutorialCompleted(TutorialType.SmokeBomb);
		Data.BoosterUnlocked(BoosterType.DragonBreath, true);
		GameController gc = Play.Level(10, 2, start: false);   // Smoke, with the strongest booster; no slash target
		BossSmokeBomb smoke = null;
		Assert.True(Play.Until(() => (smoke = UnityEngine.Object.FindObjectOfType<BossSmokeBomb>()) != null));
		Play.Tap("BoosterButtons0");   // Dragon Breath, the one booster unlocked
		Assert.True(GameFixture.Get<bool>(smoke, "isDissipating"));
		EngineHost.Run(600);   // after ten seconds no time part is left
		Play.Win();
		Assert.True(Play.Until(() => Act.Live<LevelCompletePopupContent>() != null, 900));
		EngineHost.Run(300);   // the score counts up
		Assert.True(Data.GetUserLevelProgress(10).score >= 7500);   // the whole bamboo part
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void Job31_BoosterButtonsGiveAShieldAPowerSlashAndAThunderbolt()
	{
		GameFixture.Start();
		foreach (BoosterType t in new[] { BoosterType.Shield, BoosterType.Bomb, BoosterType.Thunderbolt, BoosterType.PowerSlash }) Data.BoosterUnlocked(t, true);
		GameController gc = Play.Level(6, start: false);
		Assert.Equal(new[] { BoosterType.Shield, BoosterType.Bomb, BoosterType.Thunderbolt, BoosterType.PowerSlash },
			gc.gameBoard.boosterButtons.Take(4).Select(b => b.boosterType));
		Play.Tap("BoosterButtons0");
		Assert.Equal(1, gc.powerUpContoller.shieldCount);
		Assert.Equal(2, Play.Item(BoosterType.Shield).count);
		Play.Tap("BoosterButtons3");
		Assert.Equal(SlashType.PowerSlash, gc.slashType);

		// The Thunderbolt selects the iron edge: a cut cancels it for free; Ok shatters the edge.
		int bolts = Play.Item(BoosterType.Thunderbolt).count;
		Func<bool> shown = () => Act.Live<BoosterConfirmPopup>() != null && Act.Live<BoosterConfirmPopup>().status == BoosterConfirmPopup.ConfirmPopupStatus.Visible;
		Play.Tap("BoosterButtons2");
		Assert.True(Play.Until(shown));
		Play.Cut(new Vector2(-3f, 1.2f), new Vector2(0.5f, 1.2f));
		Assert.True(Play.Until(() => Act.Live<BoosterConfirmPopup>() == null));
		Assert.Equal(bolts, Play.Item(BoosterType.Thunderbolt).count);
		Play.Tap("BoosterButtons2");
		Assert.True(Play.Until(shown));
		Play.Tap("Ok");
		Assert.Empty(gc.ironEdges);
		Assert.Equal(bolts - 1, Play.Item(BoosterType.Thunderbolt).count);
		EngineHost.Run(60);   // the bolt and the shatter
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void Job32_OwnedPreBoostersAddSlashesAndBambooAtTheStart()
	{
		GameFixture.Start();
		Assert.Equal(0, Play.Item(BoosterType.ExtraSlash).count + Play.Item(BoosterType.ExtraBamboo).count);   // a new player has none: they unlock later
		GameController gc = Play.Level(4, preBoosters: true, start: false);
		Assert.Equal(4 + 3, Play.Get<int>("_remainingSlashCount"));
		Assert.Equal(0.4f + 0.05f, Play.Get<float>("targetPercent"), 4);
		Assert.Equal(2, Play.Item(BoosterType.ExtraSlash).count);
		Assert.Equal(2, Play.Item(BoosterType.ExtraBamboo).count);
	}

	[Fact]
	public void Job33_ABigCutThrowsABonus_TappingTheBombExplodesAStar()
	{
		GameController gc = Play.Level(2);
		Play.CutBeside(0);   // removes 0.2 of the rest or more: the Bomb bonus (Buddha unlocks at 4)
		Bonus bonus = null;
		Assert.True(Play.Until(() => (bonus = UnityEngine.Object.FindObjectsOfType<Bonus>().FirstOrDefault(b => b.isActive)) != null));
		Assert.Equal(BonusType.Bomb, bonus.type);
		Act.Tap(bonus);
		Assert.True(Play.Until(() => gc.stars.Count == 1));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void Job34_ObstaclesTurnAndGetCut_CloudsDriftInAndAreBlownAway()
	{
		GameController gc = Play.Level(6);
		Obstacle wood = gc.obstacles.Single();
		float angle = wood.transform.localRotation.eulerAngles.z;
		EngineHost.Run(30);
		Assert.NotEqual(angle, wood.transform.localRotation.eulerAngles.z);   // it turns on the spot
		Play.Cut(new Vector2(-3f, 1.2f), new Vector2(0.5f, 1.2f));   // through the wood and off the top left
		Assert.True(gc.boundaryShape.areaPercentage < 1f);

		Data.TutorialCompleted(TutorialType.Cloud);
		gc = Play.Level(8, start: false);
		Clouds clouds = null;
		Assert.True(Play.Until(() => (clouds = UnityEngine.Object.FindObjectOfType<Clouds>()) != null, 1200));
		Assert.Equal(0.5f, UnityEngine.Object.FindObjectsOfType<Cloud>().Max(c => c.speed));   // the shipped cloud speed
		Assert.True(Play.Until(() => gc.levelStats.isCloudVisible, 1200));
		Camera cam = GameController.cameraPerspective;
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<Cloud>(), c => {   // seen only once a cloud is on screen
			Bounds b = c.GetComponent<Renderer>().bounds;
			return cam.WorldToScreenPoint(b.max).x > 0 && cam.WorldToScreenPoint(b.min).x < UnityEngine.Screen.width;
		});
		gc.OnDragonBreathPowerUpUsed();
		Assert.True(Play.Until(() => !gc.levelStats.isCloudVisible, 1200));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void Job35_TiltTurnsTheShape()
	{
		GameController gc = Play.Level(2);
		EngineHost.SetAcceleration(new Vector3(1f, 0f, 0f));
		EngineHost.Run(60);
		EngineHost.SetAcceleration(Vector3.zero);
		Assert.Equal(7.5f, gc.boundaryShape.transform.eulerAngles.y, 1);   // the filtered tilt reaches its 0.5 limit
	}

	[Fact]
	public void Job36_TheSlashTutorialTakesOnlyItsOwnCutsThenPointsAtTheBar()
	{
		GameController gc = Play.Level(1);
		Assert.True(Play.Until(() => gc.isTutorialEnabled));
		EngineHost.Run(840);   // the star moves, but stays clear of the hand's cuts
		Play.Cut(new Vector2(-3f, -2f), new Vector2(3f, -2f));   // not the cut the hand shows
		Assert.Equal(1f, gc.boundaryShape.areaPercentage);
		Play.Cut(new Vector2(1f, 3f), new Vector2(1f, -3f));
		Play.Cut(new Vector2(-3f, 1.5f), new Vector2(1.5f, 1.5f));
		Assert.Equal(GameStatus.LevelCompleted, gc.status);
		Assert.Equal(TutorialAction.TutorialActionType.Point, gc.tutorialManager.currentAction.type);   // the hand points at the bar
		Program.Swipe(Play.Screen(Vector2.zero), Play.Screen(Vector2.zero));   // a touch anywhere ends it
		Assert.True(Play.Until(() => Data.IsTutorialCompleted(TutorialType.Slash)));
		Assert.Contains("Tutorial:Slash:Complete", GameAnalyticsSDK.GameAnalytics.designEvents);
		Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<TutorialHand>() == null));   // the pointing hand goes
	}

	[Fact]
	public void Job37_MusicAndSoundsFollowTheToggles()
	{
		GameController gc = Play.Level(5, 0);
		AudioSource music = gc.musicManager.GetComponent<AudioSource>();
		Assert.True(music.isPlaying);
		Assert.Equal("Gameplay Boss", music.clip.name);
		Play.Tap("Pause");
		Play.Pause(p => p.btnMusic);
		Play.Pause(p => p.btnSound);
		Assert.False(music.isPlaying);
		Assert.False(GameFixture.Get<bool>(gc.soundManager, "isEnabled"));
		Play.Pause(p => p.btnMusic);
		Assert.True(music.isPlaying);
	}

	[Fact]
	public void Job38_TheLevelEditorDrawsALevelsOutlineAndItsShapesTriangles()
	{
		GameFixture.Start();
		LevelEditor editor = LevelEditorLoader.Open(6, 0, 0);   // an L-shaped outline of six points
		Assert.Equal(Data.levelDataVersion, editor.version);
		Gizmos.lineCount = 0;
		editor.SendMessage("OnDrawGizmosSelected");
		Assert.Equal(6, Gizmos.lineCount);   // the closed outline, one line an edge
		Assert.Equal(4 * 3, editor.transform.Find("Shape").GetComponent<MeshFilter>().sharedMesh.triangles.Length);   // four triangles
	}

	// ---- The rules the jobs rest on ----

	static ShapePoint[] Outline(params float[] xy)
	{
		return Enumerable.Range(0, xy.Length / 2).Select(i => new ShapePoint(xy[2 * i], xy[2 * i + 1], ShapePointType.Normal, i)).ToArray();
	}

	[Fact]
	public void Math_AreaInsideAndTheTwoPiecesOfACut()
	{
		// A 4 x 4 square with a 2 x 2 notch out of its top right: a concave outline of area 12.
		ShapePoint[] notched = Outline(0, 0, 4, 0, 4, 2, 2, 2, 2, 4, 0, 4);
		Assert.Equal(12f, iSlash.Math.ShapeArea(notched));
		Assert.True(iSlash.Math.PointInPolygon(new Vector2(1f, 3f), notched));
		Assert.False(iSlash.Math.PointInPolygon(new Vector2(3f, 3f), notched));   // in the notch
		Assert.False(iSlash.Math.PointInPolygon(new Vector2(5f, 1f), notched));
		Assert.True(iSlash.Math.CircleCollidesSegment(new Vector2(1f, 1.2f), 0.3f, new Vector2(0f, 1f), new Vector2(4f, 1f)));
		Assert.False(iSlash.Math.CircleCollidesSegment(new Vector2(1f, 1.4f), 0.3f, new Vector2(0f, 1f), new Vector2(4f, 1f)));

		// The board splits a cut into the two pieces on either side; they add up to the whole.
		GameController gc = Play.Level(2);
		var hits = new System.Collections.Generic.List<IntersectionPoint>();
		gc.boundaryShape.GetSegmentIntersectionPoints(new Vector2(-4f, 1f), new Vector2(4f, 1f), ref hits);
		Assert.Equal(2, hits.Count);
		ShapePoint[] one, two;
		bool circle;
		Assert.True(gc.boundaryShape.GetSlices(hits[0], hits[1], out one, out two, out circle));
		float a1 = iSlash.Math.ShapeArea(one), a2 = iSlash.Math.ShapeArea(two);
		Assert.Equal(16.5f, a1 + a2, 3);
		Assert.NotEqual(iSlash.Math.PointInPolygon(new Vector2(0f, 2f), one), iSlash.Math.PointInPolygon(new Vector2(0f, 2f), two));
	}

	[Fact]
	public void Score_PartsOfTheMaxAndTheStarsTheyEarn()
	{
		var settings = Play.Level(4).levelData.settings;   // 4 slashes, target 0.4
		int slash, time, bamboo, combo;
		iSlash.Math.CalculateScore(1, 8f, 0.2f, 5, settings, LevelMode.Casual, out slash, out time, out bamboo, out combo);
		Assert.Equal(new[] { 10000, 5000, 3750, 1250 }, new[] { slash, time, bamboo, combo });   // 40%, 20%, 30% x half, 10% x half
		iSlash.Math.CalculateScore(5, 40f, 0.4f, 0, settings, LevelMode.Casual, out slash, out time, out bamboo, out combo);
		Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { slash, time, bamboo, combo });
		Assert.Equal(3, iSlash.Math.CalculateLevelStar(15000));   // from 60% of maxScore
		Assert.Equal(2, iSlash.Math.CalculateLevelStar(14999));
		Assert.Equal(2, iSlash.Math.CalculateLevelStar(7500));
		Assert.Equal(1, iSlash.Math.CalculateLevelStar(7499));
	}

	[Fact]
	public void History_GivesTheCutPiecesBackLastFirst_WithItsEffectAtTheBoardFront()
	{
		GameController gc = Play.Level(2);
		BoundaryShape shape = gc.boundaryShape;
		shape.EnableHistory();
		Play.CutBeside(0);
		float afterOne = shape.areaPercentage;
		Play.CutBeside(2);
		Assert.True(shape.areaPercentage < afterOne);

		Assert.True(shape.GetBackRemovedPiece());
		Assert.Equal(afterOne, shape.areaPercentage, 4);
		var fx = UnityEngine.Object.FindObjectOfType<ShapeRegeneraionFx>().GetComponent<ParticleSystem>();
		var particles = new ParticleSystem.Particle[fx.particleCount];
		fx.GetParticles(particles);
		Assert.NotEmpty(particles);
		Assert.All(particles, q => Assert.Equal(shape.frontZ - 0.2f, q.position.z, 3));   // in front of the board, not inside it
		Assert.True(Play.Until(() => shape.GetBackRemovedPiece()));   // once the first piece is home
		Assert.Equal(1f, shape.areaPercentage, 4);
		EngineHost.Run(120);
		Assert.False(shape.GetBackRemovedPiece());
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void Reset_RestoresTheWholeShapeAndItsCollider()
	{
		BoundaryShape.shapeColliderType = ShapeColliderType.BoxCollider;
		try {
			GameController gc = Play.Level(2);
			Vector3 full = gc.boundaryShape.shape.GetComponent<BoxCollider>().size;
			Play.CutBeside(0);
			Assert.NotEqual(full, gc.boundaryShape.shape.GetComponent<BoxCollider>().size);
			EventManager.GameReset();
			Assert.Equal(1f, gc.boundaryShape.areaPercentage);
			Assert.Equal(full, gc.boundaryShape.shape.GetComponent<BoxCollider>().size);
		}
		finally { BoundaryShape.shapeColliderType = ShapeColliderType.MeshCollider; }
	}

	[Fact]
	public void Boss_HitPointsStayBetweenZeroAndTheBossTotal()
	{
		GameController gc = Play.Level(5, 0);
		Boss boss = Play.Get<Boss>("boss");
		Assert.Equal(60f, boss.originalHitPoint);
		boss.Hit(10f, 1f);
		boss.Heal(30f);
		Assert.Equal(60f, boss.hitPoint);
		boss.Hit(100f, 1f);
		Assert.Equal(0f, boss.hitPoint);
	}

	[Fact]
	public void BossHelper_EverySecondFailOffersAStrongerBladeForTheRetry()
	{
		GameController gc = Play.Level(5, 0);
		for (int i = 0; i < 2; i++) {
			Assert.True(Play.Until(() => gc.status == GameStatus.Playing));
			Vector2 star = gc.stars[0].position;
			Play.Cut(star + new Vector2(-4f, 0.01f), star + new Vector2(4f, 0.01f));
			Assert.Equal(GameStatus.GameOver, gc.status);
			Assert.Equal(i == 1, Play.Until(() => Act.Live<BossBoosterHelperPopupContent>() != null, 150));
		}
		Data.softCoin = 200;   // the middle booster's price
		Play.Tap("BoosterPurchase1");
		Assert.True(Play.Until(() => gc.status == GameStatus.Playing));
		Assert.Equal(SlashType.BossMid, gc.slashType);
		Assert.Equal(0, Data.softCoin);
	}

	[Fact]
	public void IronBoss_AddsNoIronOnceItCoversThreeQuartersOfTheOutline()
	{
		// Two long edges (76% of the outline) and, between them, short ones still open to iron after both.
		GameFixture.Start();
		Data.GetLevelData(5).shape.points = Outline(-3f, -1f, 3f, -1f, 3f, 0.05f, 3f, 0.35f, 3f, 0.65f, 3f, 1.7f, -3f, 0.05f)
			.Select(p => new LevelShapePointData(new Vector2(p.x, p.y), ShapePointType.Normal)).ToList();
		GameController gc = Play.Level(5, 0, start: false);
		Assert.True(Play.Until(() => gc.ironEdges.Count == 2, 1800));
		Assert.False(Play.Until(() => gc.ironEdges.Count > 2, 1800));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void IronEdge_StopsTheBladeWithASparkAlongTheSwipe_ABurningOneHurts()
	{
		GameController gc = Play.Level(6);
		Play.Cut(new Vector2(1.2f, -0.5f), new Vector2(3f, -0.5f));   // out through the iron edge at x 2
		GameObject spark = EngineHost.AllObjects().Single(g => g.name.StartsWith("Iron Hit Anim"));
		Assert.Equal(270f, spark.transform.localRotation.eulerAngles.z, 1);   // rightwards: -90, not 90 (from the far end)
		Assert.Equal(1f, gc.boundaryShape.areaPercentage);
		Assert.Equal(GameStatus.Playing, gc.status);

		gc = Play.Level(7, start: false);   // its obstacle and iron edge burn
		Assert.True(gc.obstacles.Single().isBurning && gc.ironEdges.Single().isBurning);
		Play.Cut(new Vector2(1.2f, -0.5f), new Vector2(3f, -0.5f));   // a burning edge hurts
		Assert.Equal(GameStatus.GameOver, gc.status);
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void Obstacle_BlinkStopsWithinTheTimeGiven()
	{
		GameController gc = Play.Level(4);
		Obstacle iron = gc.obstacles.Single();
		iron.StartBlink();
		EngineHost.Run(30);
		iron.StopBlink(0.2f);
		EngineHost.Run(18);
		Assert.Equal(0f, iron.glow);
		Assert.False(GameFixture.Get<bool>(iron, "isBlinking"));
	}

	[Fact]
	public void Clouds_WaitForTheLevelToBePlayed_TheirTutorialThenLeavesTheGameRunning()
	{
		GameFixture.Start();
		Data.BoosterUnlocked(BoosterType.Shield);
		Data.BoosterUnlocked(BoosterType.Bomb);
		SceneManager.LoadGame(8, -1);
		Assert.True(Play.Until(() => Play.Shows("Collect")));   // Dragon Breath unlocked
		EngineHost.Run(300);   // the popup left open for five seconds
		Assert.Null(UnityEngine.Object.FindObjectOfType<Clouds>());
		Program.Tap("Collect");
		GameController gc = Play.Game;
		Assert.True(Play.Until(() => gc.isTutorialEnabled, 1200));   // the clouds come: their tutorial
		Play.Press(() => UnityEngine.Object.FindObjectsOfType<BoosterButton>().FirstOrDefault(b => b.boosterType == BoosterType.DragonBreath));
		Assert.True(Play.Until(() => Data.IsTutorialCompleted(TutorialType.Cloud)));
		float time = gc.levelStats.levelTime;
		EngineHost.Run(60);
		Assert.False(gc.isPaused);
		Assert.True(gc.levelStats.levelTime > time);
	}

	[Fact]
	public void Tutorial_TheIceTutorialsCutThrowsItsBonus_OnceTheBonusIsTappedTheBoardTakesCuts()
	{
		GameController gc = Play.Level(9);
		Assert.True(Play.Until(() => gc.isTutorialEnabled));
		Play.Cut(new Vector2(-3f, 0.2f), new Vector2(3f, 0.2f));   // the hand's cut throws the bonus
		Bonus bonus = null;
		Assert.True(Play.Until(() => (bonus = UnityEngine.Object.FindObjectsOfType<Bonus>().FirstOrDefault(b => b.isActive)) != null));
		Act.Tap(bonus);
		Assert.True(Play.Until(() => Data.IsTutorialCompleted(TutorialType.IceBonus)));
		float left = gc.boundaryShape.areaPercentage;
		Play.CutBeside(2);
		Assert.True(gc.boundaryShape.areaPercentage < left);
	}
}
