// Stands in for UnityEngine.Resources and TextAsset. The Resources folder is
// Application.dataPath + "/Resources". A TextAsset (or an untyped load) is read from a file of
// that path with any extension, else null; any other asset type (Sprite, Texture, Material,
// AudioClip, a prefab GameObject...) is a blank placeholder of that type named after the path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public byte[] bytes { get { return data; } }
		public string text
		{
			get {
				int bom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, bom, data.Length - bom);
			}
		}
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			string key = type.FullName + ":" + path;
			Object o;
			if (cache.TryGetValue(key, out o) && o) return o;
			o = Make(path, type);
			if (o != null) cache[key] = o;
			return o;
		}

		static Object Make(string path, Type type)
		{
			string name = Path.GetFileName(path);
			if (type == typeof(Object) || typeof(TextAsset).IsAssignableFrom(type)) {
				string file = FindFile(path);
				if (file == null) return null;
				return new TextAsset(File.ReadAllBytes(file)) { name = name };
			}
			// A GameObject or Component load always gets a fresh blank object, even when no such
			// prefab exists, while Unity returns null for a path it cannot find.
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				GameObject g = EngineHost.Asset(name, type == typeof(GameObject) ? new Type[0] : new[] { type });
				return type == typeof(GameObject) ? (Object)g : g.GetComponent(type);
			}
			if (type.IsAbstract) {
				Type concrete = Array.Find(typeof(Object).Assembly.GetTypes(), t => !t.IsAbstract && type.IsAssignableFrom(t));
				if (concrete == null) return null;
				type = concrete;
			}
			var a = (Object)Object.NewOf(type);
			a.name = name;
			return a;
		}

		static string FindFile(string path)
		{
			string full = Path.Combine(Application.dataPath, "Resources", path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string exact = File.Exists(full) ? full : null;
			if (exact != null) return exact;
			foreach (string f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
				if (!f.EndsWith(".meta") && Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)) return f;
			return null;
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		/// <summary>
		/// The load finishes before the request is returned, so isDone is already true. Unity's
		/// ResourceRequest loads in the background and completes later.
		/// </summary>
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { asset = Load(path, type), isDone = true, progress = 1f }; }

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var p in new List<KeyValuePair<string, Object>>(cache)) if (ReferenceEquals(p.Value, assetToUnload)) cache.Remove(p.Key);
		}
		internal static void Reset() { cache.Clear(); }
	}
}
