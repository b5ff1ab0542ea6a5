// Starts the game as host/Program does, for the tests: a fresh save folder, the game data made by
// the editor step (once), a reset engine, the first scene and the main menu. The engine and the
// game keep static state, so the tests run one at a time.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameFixture
{
	static readonly string root = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
	static bool built;

	/// <summary>A new player's device: an empty save folder.</summary>
	public static string NewSaveFolder()
	{
		Application.persistentDataPath = Path.Combine(root, Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Application.persistentDataPath);
		return Application.persistentDataPath;
	}

	/// <summary>Starts the game on a new device, or again on the same one (keepSave: a restart).</summary>
	public static void Start(bool keepSave = false, bool menu = true)
	{
		if (!keepSave) NewSaveFolder();
		if (!built) { GameDataBuilder.Build(); built = true; }
		EngineHost.LogToConsole = false;
		EngineHost.Reset();
		ClearGameStatics();
		Scenes.RegisterAll();
		Scenes.First();
		if (menu) SceneManager.LoadMainMenu();
		EngineHost.Run(60);
	}

	/// <summary>What a new process would not hold: the game's singletons, static event subscribers
	/// (the objects of the last run), the achievement store and the quality preset's once-flag.</summary>
	static void ClearGameStatics()
	{
		const BindingFlags all = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		foreach (Type t in typeof(MainController).Assembly.GetTypes())
			foreach (FieldInfo f in t.GetFields(all))
				if (!f.IsLiteral && !f.IsInitOnly && !t.ContainsGenericParameters && (f.Name == "_instance" || typeof(Delegate).IsAssignableFrom(f.FieldType)))
					f.SetValue(null, null);
		typeof(QualityManager).GetField("_init", all).SetValue(null, false);
		typeof(AchievementManager).GetField("currentAchievementData", all).SetValue(null, null);
		((System.Collections.IDictionary)typeof(AchievementManager).GetField("achievementDataByPlayerId", all).GetValue(null)).Clear();
		GameSparks.Core.GS.TestSetConnection(false, false);
		GameSparks.Core.GS.TestClearDurableQueue();
		Prime31.EtceteraAndroid.scheduledNotifications.Clear();
		GameAnalyticsSDK.GameAnalytics.designEvents.Clear();
	}

	/// <summary>A private field of the game's (the tests read what the game keeps to itself).</summary>
	public static T Get<T>(object target, string field)
	{
		return (T)Wire.Get(target, field);
	}
}

public static class Act
{
	/// <summary>A finger down and up on the object, where the camera shows it (as the host's tap).</summary>
	public static void Tap(Component c)
	{
		Vector2 p;
		Assert.True(Program.ScreenPoint(c.gameObject, out p));
		EngineHost.Touch(0, p, TouchPhase.Began);
		EngineHost.Step();
		EngineHost.Touch(0, p, TouchPhase.Ended);
		EngineHost.Step();
	}

	/// <summary>The live (active) object of the type, or null.</summary>
	public static T Live<T>() where T : Component
	{
		T c = UnityEngine.Object.FindObjectOfType<T>();
		return c != null && c.gameObject.activeInHierarchy ? c : null;
	}

	/// <summary>A server answer whose script data is the JSON.</summary>
	public static GameSparks.Core.GSTypedResponse Answer(string scriptDataJson)
	{
		var data = (System.Collections.Generic.IDictionary<string, object>)GameSparks.Core.GSJson.From("{\"scriptData\":" + scriptDataJson + "}");
		return new GameSparks.Core.GSTypedResponse(new GameSparks.Core.GSData(data));
	}
}
