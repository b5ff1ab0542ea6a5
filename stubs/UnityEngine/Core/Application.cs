// Stands in for UnityEngine.Application (+ RuntimePlatform, SystemLanguage, LogType), Time,
// Screen, SystemInfo (+ DeviceType) and QualitySettings. Paths, platform and screen size are set
// by the host; Time is advanced by EngineHost.Step.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public delegate void LogCallback(string condition, string stackTrace, LogType type);

	public static class Application
	{
		public static string persistentDataPath { get; set; } = Path.GetFullPath("save");
		public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static string version { get; set; } = "1.0";
		public static string productName { get; set; } = "Game";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;

		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get; internal set; } = -1;
		public static bool isLoadingLevel { get; internal set; }
		public static void LoadLevel(string name) { Engine.LoadLevel(name, null); }
		public static void LoadLevel(int index) { Engine.LoadLevel(index >= 0 && index < Engine.scenes.Count ? Engine.scenes[index] : "#" + index, null); }
		public static AsyncOperation LoadLevelAsync(string name) { var op = new AsyncOperation(); Engine.LoadLevel(name, op); return op; }
		public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(index >= 0 && index < Engine.scenes.Count ? Engine.scenes[index] : "#" + index); }

		/// <summary>
		/// Only logs the URL; Unity would open it with the system's handler.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void Quit() { Debug.Log("Application.Quit"); }

		public static event LogCallback logMessageReceived;
		internal static void Log(string text, string stack, LogType type)
		{
			if (EngineHost.LogToConsole) {
				string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[warning] " : type == LogType.Exception ? "[exception] " : "[error] ";
				Console.WriteLine(prefix + text + (string.IsNullOrEmpty(stack) ? "" : "\n" + stack));
			}
			if (logMessageReceived != null) logMessageReceived(text, stack ?? "", type);
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Advances only by the dt passed to each Step, so it stays equal to unscaledTime instead
		/// of tracking wall-clock time as it does in Unity.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		static float scale = 1f;
		public static float timeScale
		{
			get { return scale; }
			// Only negative values are rejected here. Unity also rejects values above 100, but
			// this setter stores them.
			set { if (value < 0f) Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); else scale = value; }
		}

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			deltaTime = dt * scale;
			time += deltaTime;
		}
		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
			frameCount = 0; scale = 1f; fixedDeltaTime = 0.02f;
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 720;
		public static int height { get; set; } = 1280;
	}

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get {
				byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(h).ToLowerInvariant();
			}
		}
		public static string deviceModel { get { return "Stand-in Device"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string operatingSystem { get { return "Android OS (stand-in)"; } }
	}

	public static class QualitySettings
	{
		/// <summary>
		/// Does nothing; Unity would switch to the given quality level.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
	}
}
