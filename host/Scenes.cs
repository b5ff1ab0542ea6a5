// The scenes the game loads by name, built as their scene files would hold them: the game's own
// controllers on root objects, and blank placeholders (Wire) for the inspector references the code
// cannot run without. The program and the tests use the same set-ups.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public static class Scenes
{
	public const float OrthoSize = 5.12f;

	// Prefab fields typed GameObject: the component the code takes from their instances.
	static readonly Dictionary<string, Type[]> prefabs = new Dictionary<string, Type[]> {
		{ "MainController.waitIndicatorPrefab", new[] { typeof(WaitIndicator) } },
		{ "PopupController.leaderboardPopupPrefab", new[] { typeof(LeaderboardPopup) } },
		{ "LeaderboardPopup.leaderboardItemPrefab", new[] { typeof(LeaderboardItem) } },
		{ "Map.piecePrefab", new[] { typeof(MapPiece) } },
		{ "Map.playerAvatarPrefab", new[] { typeof(MapPlayerAvatar) } },
		{ "TutorialMapNinjaMode.handPrefab", new[] { typeof(TutorialHand), typeof(Animator) } },
		{ "TutorialMapNinjaMode.maskPrefab", new[] { typeof(TutorialMask) } },
		{ "TutorialManager.handPrefab", new[] { typeof(TutorialHand), typeof(Animator) } },
		{ "TutorialManager.maskPrefab", new[] { typeof(TutorialMask) } },
		{ "GameController.bambooBarPrefab", new[] { typeof(BambooBar) } },
		{ "GameController.bambooSlashCounterPrefab", new[] { typeof(SlashCounter) } },
		{ "GameController.bossBarPrefab", new[] { typeof(SliceBar) } },
		{ "GameController.bossSlashCounterPrefab", new[] { typeof(SlashCounter) } },
		{ "GameBoard.confirmPopupPrefab", new[] { typeof(BoosterConfirmPopup) } },
		{ "BaseObstacle.fireAnimPrefab", new[] { typeof(FireObstacleAnimation), typeof(ParticleSystem) } },
		{ "EnergyButton.energyBarPrefab", new[] { typeof(BuildCircleMesh) } },
		{ "PowerUpController.timerPrefab", new[] { typeof(PowerUpHudTimer), typeof(Animator) } },
		{ "PowerUpController.counterPrefab", new[] { typeof(PowerUpHudCounter), typeof(Animator) } },
		{ "PowerUpController.powerupShowPrefab", new[] { typeof(PowerUpShowController) } },
		{ "LevelStartPopupContent.reqItemPrefab", new[] { typeof(LevelStartReqItem) } },
		{ "LevelStartPopupContent.reqTextPrefab", new[] { typeof(TextMeshPro) } },
		{ "LevelStartPopupContent.boosterBtnPrefab", new[] { typeof(PreBoosterButton) } },
		{ "CoinBuyPopupContent.listItemPrefab", new[] { typeof(CoinBuyPopupItem) } },
		{ "TargetPercentShowcase.targetBar", new[] { typeof(MeshFilter), typeof(MeshRenderer) } },
		{ "TargetPercentShowcase.glowBar", new[] { typeof(MeshFilter), typeof(MeshRenderer) } },
		{ "BossSmoke.attackPrefab", new[] { typeof(BossSmokeAttack), typeof(ParticleSystem), typeof(ParticleDestroyer) } },
		{ "BossSmokeAttack.smokePrefab", new[] { typeof(BossSmokeBomb), typeof(ParticleSystem), typeof(ParticleDestroyer), typeof(GameSoundPlayer) } },
	};

	// Lists of items keyed by an enum: the component of their prefabs.
	static readonly Dictionary<string, Type> keyed = new Dictionary<string, Type> {
		{ "PowerUpShowController.prefabs", typeof(PowerUpShowAnimation) },
		{ "BoosterButton.sprites", typeof(SpriteRenderer) },
		{ "PreBoosterButton.sprites", typeof(SpriteRenderer) },
		{ "LevelRewardContent.boosterSprites", typeof(SpriteRenderer) },
	};

	// Lists and arrays the code indexes: how many entries the scene holds.
	static readonly Dictionary<string, int> sizes = new Dictionary<string, int> {
		{ "GameBoard.boosterButtons", 5 },
		{ "LevelStartPopupContent.stars", 3 },
		{ "LevelStartPopupContent.starContainers", 3 },
		{ "LevelCompletePopupContent.stars", 3 },
		{ "LevelCompletePopupContent.starBgs", 3 },
		{ "LevelCompletePopupContent.starParticles", 3 },
		{ "LevelCompletePopupContent.soundStars", 3 },
		{ "BossAnimator.hits", 4 }, { "BossAnimator.heads", 4 }, { "BossAnimator.eyesClosed", 4 },
		{ "BossAnimator.eyesLeft", 4 }, { "BossAnimator.eyesRight", 4 }, { "BossAnimator.attacks", 4 },
		{ "RoadblockContent.avatars", 3 }, { "LevelRewardContent.icons", 3 },
		{ "GameSoundManager.slashWrongSounds", 1 }, { "GameSoundManager.ironCollideSounds", 1 },
		{ "GameSoundManager.bossHitSounds", 1 }, { "GameSoundManager.bossDefeatSounds", 1 },
	};

	// Buttons whose name their field does not tell.
	static readonly Dictionary<string, string> buttonNames = new Dictionary<string, string> {
		{ "MapMenu.btnInvite", "AppInvite" },
		// The boss booster buttons carry their index in bossBoosters.
		{ "BossBoosterPopupContent.boosterButton1", "BoosterPurchase0" },
		{ "BossBoosterPopupContent.boosterButton2", "BoosterPurchase1" },
		{ "BossBoosterPopupContent.boosterButton3", "BoosterPurchase2" },
		{ "BossBoosterHelperPopupContent.buttonBooster_1", "BoosterPurchase1" },
		{ "BossBoosterHelperPopupContent.buttonBooster_2", "BoosterPurchase2" },
		{ "SettingsPopupContent.buttonLangugage", "Language" },
		{ "EnergyBuyBasePopupContent.refillButton", "EnergyPurchase" },
		{ "EnergyBuyBigPopupContent.slotBuyButton", "SlotPurchase" },
		{ "EnergyBuyBigPopupContent.friendButton", "RequestEnergy" },
		{ "PausePopupContent.btnEndGame", "End Game" },
	};

	// Placeholders the scene holds hidden until the code shows them.
	static readonly string[] hidden = {
		"MapPoint.stars", "LevelStartPopupContent.stars", "RoadblockContent.buttonUnlock", "AppUpdatePopupContent.cancelButton", "LeaderboardPopup.loader",
	};

	// The popups PopupManager builds by name, with their content class; the content's buttons
	// carry the names its On_ButtonUp switches on.
	static readonly (string name, Type content, string[] buttons)[] popups = {
		("Hard Coin Buy", typeof(HardCoinBuyPopupContent), new string[0]),
		("Soft Coin Buy", typeof(SoftCoinBuyPopupContent), new string[0]),
		("Booster Buy", typeof(BoosterBuyPopupContent), new[] { "Purchase" }),
		("Booster Unlock", typeof(BoosterUnlockPopupContent), new[] { "Collect" }),
		("Energy Buy", typeof(EnergyBuyPopupContent), new[] { "EnergyPurchase" }),
		("Energy Buy Big", typeof(EnergyBuyBigPopupContent), new[] { "EnergyPurchase", "RequestEnergy", "SlotPurchase", "Watch" }),
		("Extra Slash Buy", typeof(ExtraSlashBuyContent), new[] { "Purchase", "Skip" }),
		("Item Buy Info", typeof(ItemBuyInfoPopupContent), new[] { "Continue" }),
		("Level Start", typeof(LevelStartPopupContent), new[] { "Play" }),
		("Level Boss", typeof(BossBoosterPopupContent), new string[0]),
		("Boss Booster Helper", typeof(BossBoosterHelperPopupContent), new[] { "Cancel" }),
		("Pause", typeof(PausePopupContent), new[] { "Restart", "Resume", "End Game", "Sound", "Music" }),
		("Quit Level", typeof(QuitLevelPopupContent), new[] { "Ok", "Cancel" }),
		("Level Complete", typeof(LevelCompletePopupContent), new[] { "Restart", "Next" }),
		("Save Me", typeof(SaveMeContent), new[] { "Purchase", "Skip" }),
		("Level Mode Req", typeof(LevelModeReqContent), new[] { "Ok" }),
		("Level Mode Unlocked", typeof(LevelModeUnlockedContent), new[] { "Ok" }),
		("Error", typeof(ErrorPopupContent), new string[0]),
		("Messages", typeof(MessagesContent), new[] { "AcceptAll" }),
		("Friend List", typeof(FriendListContent), new[] { "Send", "SelectAll", "SelectNone" }),
		("Roadblock", typeof(RoadblockContent), new[] { "Unlock", "Purchase", "AskFriends" }),
		("Starter Pack", typeof(StarterPackContent), new[] { "Purchase" }),
		("Settings", typeof(SettingsPopupContent), new[] { "Sound", "Music", "Language", "Quality", "Facebook", "Achievements", "FAQ", "About" }),
		("App Update", typeof(AppUpdatePopupContent), new[] { "Update", "Cancel" }),
		("Facebook Connect", typeof(FacebookConnectContent), new[] { "Facebook" }),
		("Text Info", typeof(TextInfoPopupContent), new string[0]),
		("User Data Save Failed", typeof(UserDataSaveFailedPopupContent), new string[0]),
		("Level Reward", typeof(LevelRewardContent), new[] { "Collect" }),
		("About", typeof(AboutContent), new string[0]),
	};

	public static void RegisterAll()
	{
		foreach (var p in prefabs) Wire.prefabs[p.Key] = p.Value;
		foreach (var p in sizes) Wire.sizes[p.Key] = p.Value;
		foreach (var p in keyed) Wire.keyed[p.Key] = p.Value;
		foreach (var p in buttonNames) Wire.buttonNames[p.Key] = p.Value;
		Wire.hidden.UnionWith(hidden);
		EngineHost.RegisterScene("Loader", Loader);
		EngineHost.RegisterScene("Menu", Menu);
		EngineHost.RegisterScene("Game", Game);
	}

	/// <summary>The first scene: MainTimer, DownloadManager, then MainController on the one object that
	/// MainController keeps across scene loads (MainTimer wakes first).</summary>
	public static void First()
	{
		Wire.NewScene();
		Wire.On(Wire.Make<MainTimer>("MainController", null, typeof(DownloadManager), typeof(MainController)).gameObject);
	}

	static void Loader()
	{
		Wire.NewScene();
		GameObject cam = MainCamera();
		Wire.On(cam);
		Wire.On(Wire.Make<LoaderAnimation>("Loader Animation").gameObject);
		Wire.On(Wire.Make<global::Loader>("Loader").gameObject);
	}

	static void Menu()
	{
		Wire.NewScene();
		Wire.On(MainCamera());
		Sound<SoundManager>();
		Wire.On(Music());
		Wire.On(Assets().gameObject);
		Wire.On(Popups().gameObject);

		MenuController menu = Wire.Bare<MenuController>("Menu");
		GameObject mapScreen = Wire.Obj("Map Screen", menu.transform);
		Dashboard dashboard = Wire.Bare<Dashboard>("Dashboard", mapScreen.transform);
		dashboard.transform.localPosition = new Vector3(0f, OrthoSize - 0.5f, -1f);
		Map map = Wire.Bare<Map>("Map", mapScreen.transform);
		MapMenu mapMenu = Wire.Bare<MapMenu>("Map Menu", mapScreen.transform);
		Wire.shared.AddRange(new Component[] { menu, dashboard, map, mapMenu });
		GameObject mainMenu = Wire.Obj("Main Menu", menu.transform);
		Wire.AddButton("Play", mainMenu.transform, menu.gameObject, typeof(StandardButton));
		menu.mainMenu = mainMenu; menu.mapScreen = mapScreen; menu.mapMenu = mapMenu;
		Wire.FillAll(dashboard.gameObject, 0);
		// The dashboard's cells make one row along the top, clear of the map menu's buttons.
		dashboard.energyCell.transform.localPosition = new Vector3(-1.5f, 0f, 0f);
		dashboard.hardCoinCell.transform.localPosition = Vector3.zero;
		dashboard.softCoinCell.transform.localPosition = new Vector3(1.5f, 0f, 0f);
		FillMap(map);
		Wire.FillAll(mapMenu.gameObject, 0);
		// Home and Settings sit along the bottom edge, below the map's first points; the code sets their x (Messages and
		// Invite go by Home), and places the mode buttons.
		mapMenu.btnHome.transform.localPosition = mapMenu.btnSettings.transform.localPosition = new Vector3(0f, 0.5f - OrthoSize, -0.5f);
		// The mode and starter pack buttons report to the map menu under the names it switches on.
		Wire.Tap(mapMenu.btnNinjaMode.button, "NinjaMode", mapMenu.gameObject);
		Wire.Tap(mapMenu.btnCasualMode.button, "CasualMode", mapMenu.gameObject);
		Wire.Tap(mapMenu.btnStarterPack.button, "StarterPack", mapMenu.gameObject);
		// The code rests the starter pack holder just above the top left edge; its button hangs below the dashboard's row.
		mapMenu.btnStarterPack.button.transform.localPosition = new Vector3(0f, -1.8f, -0.5f);
		mapMenu.btnNinjaMode.transform.parent = mapMenu.btnCasualMode.transform.parent = mapMenu.modeButtonsContainer;
		mapMenu.transform.localPosition = new Vector3(0f, 0f, -1f);   // the menu's buttons sit in front of the map
		Wire.On(menu.gameObject);
	}

	static void FillMap(Map map)
	{
		Wire.FillAll(map.gameObject, 0);
		// The map scrolls and scales its main container, which holds the others.
		foreach (Transform t in new[] { map.pieceContainer, map.pointContainer, map.roadblockContainer, map.friendsContainer }) t.parent = map.mainContainer;
		int levels = iSlash.Config.totalLevel;
		map.mapPieceItems = new List<MapPieceItem>();
		for (int i = 0; i < Mathf.CeilToInt(levels / 10f) + 1; i++)
			map.mapPieceItems.Add(new MapPieceItem { prefab = Wire.Prefab("Piece Art " + (i + 1)), spriteNames = "piece_" + (i + 1) });
		// Points climb the map ten to a piece, zigzagging; roadblocks sit below their first level.
		map.points = new List<MapPoint>();
		for (int i = 0; i < levels; i++) {
			MapPoint p = Wire.Make<MapPoint>("Level " + (i + 1), map.pointContainer, typeof(SpriteRenderer), typeof(BoxCollider2D));
			Wire.Set(p, "_level", i + 1);
			p.transform.localPosition = new Vector3((i % 4 - 1.5f) * 1.2f, 1.5f + i * 1.024f, 0f);
			map.points.Add(p);
		}
		map.roadblocks = new List<MapRoadblock>();
		foreach (var r in Roadblock.unlockLevels) {
			MapRoadblock rb = Wire.Make<MapRoadblock>("Roadblock " + r.Key, map.roadblockContainer, typeof(SpriteRenderer), typeof(BoxCollider2D));
			rb.roadblockId = r.Key;
			rb.map = map;
			rb.useBroadcast = rb.useSpecificalMethod = true;   // a tap reaches Map.OnRoadblockButtonUp
			rb.receiverGameObject = map.gameObject;
			rb.upMethodName = "OnRoadblockButtonUp";
			rb.transform.localPosition = new Vector3(0f, 1f + r.Value * 1.024f, 0f);
			map.roadblocks.Add(rb);
		}
	}

	static void Game()
	{
		Wire.NewScene();
		GameObject cam = MainCamera();
		cam.AddComponent<CameraFade>();
		Wire.On(cam);
		// The shape and its effects are 3D, seen by a perspective camera.
		GameObject persp = Wire.Obj("Perspective Camera", null, typeof(Camera));
		persp.tag = "PerspectiveCamera";
		Camera pc = persp.GetComponent<Camera>();
		pc.orthographic = false;
		pc.fieldOfView = 60f;
		pc.cullingMask = LayerMask.GetMask(iSlash.Config.layerName3D, iSlash.Config.layerName3DFront);
		persp.transform.position = new Vector3(0f, 0f, -10f);
		Wire.On(persp);
		cam.GetComponent<Camera>().cullingMask = ~pc.cullingMask;

		Sound<GameSoundManager>();
		Wire.On(Music());
		Wire.On(Assets().gameObject);
		// The level backgrounds in Resources are pictures: a renderer the game tints (thunderbolt fades).
		foreach (SetSettingsData set in DataManager.Instance.setSettings) {
			var bg = (GameObject)Resources.Load("Bg/" + set.backgroundName, typeof(GameObject));
			if (bg.GetComponent<Renderer>() == null) bg.AddComponent<MeshRenderer>();
		}
		Wire.On(Popups().gameObject);

		// GameController wakes first: the others take its level stats in their Awake.
		var controllers = new Component[] {
			Wire.Bare<GameController>("Game Controller"), Wire.Bare<SlashLineController>("Slash Line Controller"), Wire.Bare<Combo>("Combo"),
			Wire.Bare<PowerUpController>("PowerUp Controller"), Wire.Bare<TutorialManager>("Tutorial Manager"),
			Wire.Bare<BoosterController>("Booster Controller"), Wire.Bare<GameBoard>("Game Board"),
			Wire.Bare<BonusController>("Bonus Controller"),
		};
		Wire.shared.AddRange(controllers);
		foreach (Component c in controllers) Wire.FillAll(c.gameObject, 0);
		var board = (GameBoard)controllers[6];
		board.energyButton.gameObject.AddComponent<Animator>();   // it plays its win and lose animations
		Clips(board.energyButton.gameObject, "Win", "OnChangeMajorValue", "Lose", "OnMajorLoseCount");
		Clips(((TutorialManager)controllers[4]).handPrefab, "End", "OnHandAnimDidFinish", "Tap End", "OnHandAnimDidFinish", "Point End", "OnHandAnimDidFinish");
		Clips(((PowerUpController)controllers[3]).timerPrefab, "Disappear", "OnDisapearAnimDidFinish");
		Clips(((PowerUpController)controllers[3]).counterPrefab, "Disappear", "OnDisapearAnimDidFinish");
		foreach (GameBoardButton b in board.GetComponentsInChildren<GameBoardButton>(true)) b.useBroadcast = false;   // they report to the board themselves
		// The booster confirm bar's parts slide up with it, its buttons on the bar.
		BoosterConfirmPopup confirm = board.confirmPopupPrefab.GetComponent<BoosterConfirmPopup>();
		foreach (Component part in new Component[] { confirm.icon, confirm.bg.transform, confirm.buttonOk, confirm.buttonCancel }) part.transform.parent = confirm.popup.transform;
		confirm.buttonOk.transform.localPosition = confirm.buttonCancel.transform.localPosition = new Vector3(0f, 0f, -0.5f);
		foreach (Component c in controllers) Wire.On(c.gameObject);
	}

	/// <summary>The end events of the clips the object's Animator plays (trigger, method or methods in order
	/// split by spaces; each clip half a second).</summary>
	static void Clips(GameObject g, params string[] events)
	{
		for (int i = 0; i < events.Length; i += 2) g.GetComponent<Animator>().events[events[i]] = (0.5f, events[i + 1].Split(' '));
	}

	static GameObject MainCamera()
	{
		GameObject g = Wire.Obj("Main Camera", null, typeof(Camera));
		g.tag = "MainCamera";
		Camera c = g.GetComponent<Camera>();
		c.orthographic = true;
		c.orthographicSize = OrthoSize;
		g.transform.position = new Vector3(0f, 0f, -10f);
		return g;
	}

	/// <summary>The persistent music source with the tracks the code plays by name; they loop.</summary>
	static GameObject Music()
	{
		MusicManager m = Wire.Make<MusicManager>("Music Manager", null, typeof(AudioSource));
		m.GetComponent<AudioSource>().loop = true;
		m.musics = Array.ConvertAll(new[] { "Gameplay", "Gameplay Boss", "Level Complete" }, n => new MusicManager.MusicItem { name = n, sound = new AudioClip { name = n } });
		return m.gameObject;
	}

	/// <summary>The scene's one sound manager (the boss gets it too), with the effects the code plays by name.</summary>
	static void Sound<T>() where T : SoundManager
	{
		T s = Wire.Make<T>("Sound Manager", null, typeof(AudioSource));
		s.sounds = Array.ConvertAll(new[] { "Slash", "Slash Shape", "Shape Slice", "Star Collide", "Level Refresh", "New Level Unlock",
			"Booster Unlock", "Booster Buddha", "Booster Shield Intro", "Booster Shield Break" }, n => new SoundManager.SoundItem { name = n, sound = new AudioClip { name = n } });
		Wire.shared.Add(s);
		Wire.On(s.gameObject);
	}

	/// <summary>The scene's AssetManager: a prefab for every name and type the code asks it for.</summary>
	static AssetManager Assets()
	{
		AssetManager am = Wire.Make<AssetManager>("Asset Manager");
		Wire.shared.Add(am);
		var objects = new List<AssetManager.GameObjectAsset>();
		foreach (var a in new (string, Type)[] {
			("Map Point Unlock", null), ("Map Point Current", null), ("Map End Cloud", null),
			("Tutorial Ninja Mode", typeof(TutorialMapNinjaMode)), ("Collected Energy Use", typeof(CollectedEnergyUse)),
			("Obstacle Select Point", typeof(ObstacleSelectPoint)),
			("Level Complete Anim", typeof(LevelCompleteAnimation)), ("Dragon Breath Wind", typeof(DragonBreathWind)),
			("Thunderbolt Anim", null),
			("Iron Hit Anim", null), ("Star Hit Anim", null), ("Level Refresh Anim", null),
			("Bamboo Bonus Anim", null), ("Shield Use Animation", null), ("Ice Block", null), ("Doom Star Explosion", null),
			("Star Explosion", null),
		})
			objects.Add(new AssetManager.GameObjectAsset { name = a.Item1, obj = a.Item2 == null ? Wire.Prefab(a.Item1) : Wire.Prefab(a.Item1, a.Item2) });
		Clips(objects.Find(o => o.name == "Tutorial Ninja Mode").obj.GetComponent<TutorialMapNinjaMode>().handPrefab, "Tap End", "OnHandAnimDidFinish", "Point End", "OnHandAnimDidFinish");
		// Prefabs with more than one component, or a particle child (the regeneration fx).
		objects.Add(new AssetManager.GameObjectAsset { name = "Iron Edge", obj = Wire.Prefab("Iron Edge", typeof(IronEdge), typeof(ObstacleShape)) });
		objects.Add(new AssetManager.GameObjectAsset { name = "Obstacle Smoke", obj = Wire.Prefab("Obstacle Smoke", typeof(ObstacleSmoke), typeof(ParticleSystem)) });
		objects.Add(new AssetManager.GameObjectAsset { name = "Obstalce Electricity", obj = DestroyerOff(Wire.Prefab("Obstalce Electricity", typeof(ObstacleElectricity), typeof(ParticleSystem), typeof(ParticleDestroyer))) });
		GameObject regFx = Wire.Prefab("Shape Regeneration Fx", typeof(ShapeRegeneraionFx), typeof(ParticleSystem));
		EngineHost.Asset(() => Wire.Obj("Particles", regFx.transform, typeof(ParticleSystem)));
		objects.Add(new AssetManager.GameObjectAsset { name = "Shape Regeneration Fx", obj = regFx });
		GameObject clouds = Wire.Prefab("Clouds", typeof(Clouds));   // a group of three clouds
		for (int i = 0; i < 3; i++)
			EngineHost.Asset(() => {
				GameObject cloud = Wire.Obj("Cloud " + i, clouds.transform, typeof(Cloud), typeof(SpriteRenderer));
				cloud.GetComponent<SpriteRenderer>().sprite = Wire.BlankSprite("Cloud");
				Wire.FillAll(cloud, 1);
				return cloud;
			});
		objects.Add(new AssetManager.GameObjectAsset { name = "Clouds", obj = clouds });
		Wire.Set(am, "gameObjects", objects);
		var stars = new List<AssetManager.StarAsset>();
		foreach (StarType t in Enum.GetValues(typeof(StarType)))
			if (t != StarType.None) {
				GameObject star = Wire.Prefab(t + " Star", t == StarType.Bamboo ? typeof(BambooStar) : typeof(Star));
				Wire.Set(star.GetComponent<Star>(), "_type", t);   // each star prefab is of its type
				stars.Add(new AssetManager.StarAsset { type = t, obj = star });
			}
		Wire.Set(am, "stars", stars);
		GameObject wood = Wire.Prefab("Wood Obstacle", typeof(Obstacle), typeof(ObstacleShape));
		wood.GetComponent<Obstacle>().obstacleForBlade = false;   // the blade cuts wood; iron stops it
		Wire.Set(am, "obstacles", new List<AssetManager.ObstacleAsset> {
			new AssetManager.ObstacleAsset { type = ObstacleType.Iron, obj = Wire.Prefab("Iron Obstacle", typeof(IronObstacle), typeof(ObstacleShape)) },
			new AssetManager.ObstacleAsset { type = ObstacleType.FlatIron, obj = Wire.Prefab("FlatIron Obstacle", typeof(FlatIronObstacle), typeof(ObstacleShape)) },
			new AssetManager.ObstacleAsset { type = ObstacleType.Wood, obj = wood },
		});
		var bonuses = new List<AssetManager.BonusAsset>();
		foreach (BonusType t in Enum.GetValues(typeof(BonusType)))
			if (t != BonusType.None) {
				GameObject bonus = Wire.Prefab(t + " Bonus", typeof(Bonus));
				bonus.GetComponent<Bonus>().type = t;
				bonuses.Add(new AssetManager.BonusAsset { type = t, obj = bonus });
			}
		Wire.Set(am, "bonuses", bonuses);
		// Materials: the fixed names the code asks for, and the shape materials the level data names.
		var names = new HashSet<string> { "Shape Path Cap", "Shape Path", "Shape Decal", "SpriteDefault", "SpriteStencil" };
		foreach (StandardButton.ButtonType t in Enum.GetValues(typeof(StandardButton.ButtonType))) { names.Add("ButtonFont" + t); names.Add("ButtonFont" + t + "Stencil"); }
		foreach (LevelData level in DataManager.Instance.levels) {
			ShapeSettingsData shape = level.shape.settings;
			foreach (string n in new[] { shape.materialName, shape.insideMaterialName, shape.menuMaterialName })
				if (!string.IsNullOrEmpty(n)) { names.Add(n); names.Add(n + "-Low"); }
		}
		var materials = new List<AssetManager.MaterialAsset>();
		foreach (string n in names) materials.Add(new AssetManager.MaterialAsset { name = n, obj = new Material(Shader.Find("Sprites/Default")) { name = n } });
		Wire.Set(am, "materials", materials);
		Wire.Set(am, "textures", new List<AssetManager.Texture2DAsset> { new AssetManager.Texture2DAsset { name = "Shape Path Cap", obj = new Texture2D(4, 4) { name = "Shape Path Cap" } } });
		GameObject smokeBoss = Wire.Prefab("Smoke Boss", typeof(BossSmoke), typeof(BossAnimator), typeof(Animator));
		GameObject smokeAttack = DestroyerOff(smokeBoss.GetComponent<BossSmoke>().attackPrefab);
		DestroyerOff(smokeAttack.GetComponent<BossSmokeAttack>().smokePrefab);
		GameObject timeBoss = Wire.Prefab("Time Boss", typeof(BossTime), typeof(BossAnimator), typeof(Animator), typeof(GameSoundPlayer));
		GameObject ironBoss = Wire.Prefab("Iron Boss", typeof(BossIron), typeof(BossAnimator), typeof(Animator));
		// The bosses' clips: a hit changes the head's sprite, then ends; an attack shows the attack face, its end the head
		// again. A single attack, and the smoke boss's (nothing ends it), play to their end by themselves. Reset Idle cuts
		// the eyes' clip.
		const string hit = "OnChangeHitSprite OnHitAnimationDidFinish", attack = "OnAttackFaceSprite OnBackHeadSprite OnAttackAnimDidFinish";
		foreach (GameObject boss in new[] { smokeBoss, timeBoss, ironBoss }) {
			Clips(boss, "Hit 1", hit, "Hit 2", hit, "Hit Big 1", hit, "Hit Big 2", hit, "Look", "OnIdleAnimationDidFinish", "Close", "OnIdleAnimationDidFinish",
				"Attack Start", "OnAttackFaceSprite", "Attack Once", attack, "Attack End", "OnBackHeadSprite OnAttackAnimDidFinish");
			boss.GetComponent<Animator>().cuts["Reset Idle"] = new[] { "OnIdleAnimationDidFinish" };
		}
		Clips(smokeBoss, "Attack Start", attack);
		Wire.Set(am, "bosses", new List<AssetManager.BossAsset> {
			new AssetManager.BossAsset { type = BossType.Smoke, obj = smokeBoss },
			new AssetManager.BossAsset { type = BossType.Time, obj = timeBoss },
			new AssetManager.BossAsset { type = BossType.Iron, obj = ironBoss },
		});
		return am;
	}

	/// <summary>A prefab's ParticleDestroyer starts off: the code turns it on when the particles are to end.</summary>
	static GameObject DestroyerOff(GameObject prefab)
	{
		prefab.GetComponent<ParticleDestroyer>().enabled = false;
		return prefab;
	}

	/// <summary>The scene's PopupController with a prefab for every popup name.</summary>
	static PopupController Popups()
	{
		PopupController pc = Wire.Make<PopupController>("Popups");
		Wire.shared.Add(pc);
		pc.popupPrefabs = new List<GameObject>();
		foreach (var p in popups) pc.popupPrefabs.Add(PopupPrefab(p.name, p.content, p.buttons));
		// The settings' round buttons: sound and music switch on and off, language and quality step through their items.
		var settings = pc.popupPrefabs.Find(x => x.name == "Settings").GetComponent<Popup>().contentPrefab.GetComponent<SettingsPopupContent>();
		settings.buttonSound.isToggle = settings.buttonMusic.isToggle = true;
		settings.buttonLangugage.itemNames = new List<string> { "en", "es" };
		settings.buttonQuality.itemNames = new List<string>(Enum.GetNames(typeof(QualityManager.QualityPreset)));
		return pc;
	}

	static GameObject PopupPrefab(string name, Type contentType, string[] buttons)
	{
		return EngineHost.Asset(() => {
			// The energy shops animate their energy count on an Animator; its clips set the count's label.
			bool energy = typeof(EnergyBuyBasePopupContent).IsAssignableFrom(contentType);
			GameObject content = Wire.Prefab(name + " Content", energy ? new[] { contentType, typeof(Animator) } : new[] { contentType });
			if (energy) Clips(content, "EnergyCountChanged", "UpdateEnergyCountLabel", "EnergyPurchased", "UpdateEnergyCountLabel");
			foreach (string b in buttons)
				if (Array.Find(content.GetComponentsInChildren<Button>(true), x => x.buttonName == b) == null)
					Wire.AddButton(b, content.transform, content, ButtonType(contentType)).transform.localPosition = Wire.NextSlot();
			GameObject g = Wire.Obj(name, null, typeof(Popup));
			Popup popup = g.GetComponent<Popup>();
			popup.contentPrefab = content;
			Wire.Fill(popup, 0);
			// The window's parts move with its container.
			foreach (Component part in new Component[] { popup.buttonClose, popup.title, popup.contentContainer.transform, popup.popupBg })
				part.transform.parent = popup.popupContainer;
			g.SetActive(true);
			return g;
		});
	}

	/// <summary>The Button class the content's On_ButtonUp takes.</summary>
	static Type ButtonType(Type content)
	{
		for (Type t = content; t != null; t = t.BaseType) {
			var m = t.GetMethod("On_ButtonUp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
			if (m != null && m.GetParameters().Length == 1) return m.GetParameters()[0].ParameterType;
		}
		return typeof(Button);
	}
}
