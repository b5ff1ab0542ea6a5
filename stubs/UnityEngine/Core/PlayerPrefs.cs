// Stands in for UnityEngine.PlayerPrefs: int, float and string values kept in a JSON file
// (PlayerPrefs.json) under Application.persistentDataPath, written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string[]> values;   // key -> [type (i, f, s), value]
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, string[]> Values
		{
			get {
				if (values == null || loadedFrom != FilePath) {
					loadedFrom = FilePath;
					values = File.Exists(loadedFrom) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(loadedFrom)) : new Dictionary<string, string[]>();
				}
				return values;
			}
		}

		static string Get(string key, string type)
		{
			string[] v;
			return Values.TryGetValue(key, out v) && v[0] == type ? v[1] : null;
		}
		/// <summary>
		/// Each Set rewrites the whole file at once, while Unity keeps changes in memory until Save
		/// is called or the application quits.
		/// </summary>
		static void Set(string key, string type, string value) { Values[key] = new[] { type, value }; Save(); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { string v = Get(key, "i"); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { string v = Get(key, "f"); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, "s") ?? defaultValue; }
		public static void SetInt(string key, int value) { Set(key, "i", value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, "f", value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "s", value ?? ""); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
		internal static void Reset() { values = null; loadedFrom = null; }
	}
}
