// The stand-in's own frame loop (no Unity counterpart): Engine holds the scene and sends the Unity
// messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplication*)
// found by reflection; EngineHost is what the host and the tests drive: frames, scenes, input,
// application pause/quit, reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		// One frame: Start for behaviours not yet started, Update, coroutines, invokes, LateUpdate,
		// end-of-frame coroutines, destroys that are due, then a pending scene load.
		public static void Step(float dt = 1f / 60f)
		{
			Time.Advance(dt);
			Input.BeginFrame(dt);
			Engine.inStep = true;
			try {
				MonoBehaviour[] mbs = Engine.behaviours.ToArray();
				foreach (MonoBehaviour mb in mbs)
					if (!mb.destroyed && mb.isOn && !mb.started) { mb.started = true; Engine.Call(mb, "Start", null, false); }
				Engine.Each(mbs, "Update");
				Coroutines.RunFrame();
				Engine.RunInvokes();
				Engine.Each(mbs, "LateUpdate");
				Engine.UpdateVisibility();
				Coroutines.RunEndOfFrame();
				Engine.RunDestroys(false);
				if (Engine.pendingLoad != null) {
					string level = Engine.pendingLoad;
					Engine.pendingLoad = null;
					Engine.LoadNow(level);
				}
				Engine.objects.RemoveAll(g => g.destroyed);
				Engine.behaviours.RemoveAll(b => b.destroyed);
			}
			finally {
				Engine.inStep = false;
				Input.EndFrame();
			}
		}
		public static void Run(int frames, float dt = 1f / 60f) { for (int i = 0; i < frames; i++) Step(dt); }

		// Scenes: the set-up creates the scene's root objects; Application.LoadLevel runs it.
		public static void RegisterScene(string name, Action setup)
		{
			if (!Engine.scenes.Contains(name)) Engine.scenes.Add(name);
			Engine.setups[name] = setup;
		}
		public static void LoadScene(string name) { Engine.LoadNow(name); }

		public static void SendApplicationPause(bool paused) { Engine.SendAll("OnApplicationPause", paused); }
		public static void SendApplicationQuit() { Engine.SendAll("OnApplicationQuit", null); }

		// Prefabs: objects made inside build() are assets (not in the scene, no messages) until
		// they are instantiated.
		public static T Asset<T>(Func<T> build)
		{
			bool was = Engine.assetMode;
			Engine.assetMode = true;
			try { return build(); } finally { Engine.assetMode = was; }
		}
		public static GameObject Asset(string name, params Type[] components) { return Asset(() => new GameObject(name, components)); }

		// The live root objects of the scene, in creation order, and every live object.
		public static List<GameObject> Roots() { return Engine.Roots(); }
		public static List<GameObject> AllObjects() { return Engine.objects.FindAll(g => !g.destroyed); }

		// Input for the following frame(s).
		public static void Touch(int fingerId, Vector2 position, TouchPhase phase, int tapCount = 1) { Input.FeedTouch(fingerId, position, phase, tapCount); }
		public static void SetKey(KeyCode key, bool down) { if (down) Input.fedKeys.Add(key); else Input.fedKeys.Remove(key); }
		public static void SetAcceleration(Vector3 a) { Input.acceleration = a; }

		// Log output: printed to the console unless LogToConsole is false; Application.logMessageReceived
		// gets every line.
		public static bool LogToConsole = true;

		// Destroys every object and clears the stand-in's state (paths stay as set).
		public static event Action Resetting;
		public static void Reset()
		{
			foreach (GameObject g in Engine.Roots()) Engine.DestroyNow(g);
			Engine.objects.Clear(); Engine.behaviours.Clear(); Engine.invokes.Clear(); Engine.pendingDestroy.Clear();
			Coroutines.all.Clear(); Engine.seen.Clear();
			Engine.scenes.Clear(); Engine.setups.Clear(); Engine.pendingLoad = null; Engine.pendingOp = null; Engine.inStep = false; Engine.assetMode = false;
			Application.loadedLevelName = ""; Application.loadedLevel = -1;
			Time.Reset(); Input.Reset(); PlayerPrefs.Reset(); Resources.Reset(); LayerMask.Reset();
			Screen.width = 720; Screen.height = 1280;
			Application.platform = RuntimePlatform.Android;
			if (Resetting != null) Resetting();
		}
	}

	internal static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		internal static List<Invocation> invokes = new List<Invocation>();
		internal static List<string> scenes = new List<string>();
		internal static Dictionary<string, Action> setups = new Dictionary<string, Action>();
		internal static string pendingLoad;
		internal static AsyncOperation pendingOp;
		internal static bool inStep, assetMode;

		internal class Invocation { internal MonoBehaviour owner; internal string method; internal float due, rate; }

		internal static void Register(GameObject g)
		{
			objects.Add(g);
			foreach (Component c in g.comps) if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
		}

		internal static List<GameObject> Roots() { return objects.FindAll(g => !g.destroyed && g.transform.parent == null); }

		// ---- activation ----
		internal static void Refresh(GameObject g)
		{
			if (g.isAsset || g.destroyed) return;
			foreach (Component c in g.comps.ToArray()) if (c is MonoBehaviour) RefreshOne((MonoBehaviour)c);
			foreach (Transform t in g.transform.children.ToArray()) Refresh(t.gameObject);
		}

		internal static void RefreshOne(MonoBehaviour mb)
		{
			GameObject g = mb.go;
			if (mb.destroyed || g == null || g.destroyed || g.isAsset) return;
			bool active = g.activeInHierarchy;
			if (active && !mb.awoken) { mb.awoken = true; Call(mb, "Awake", null, false); }
			if (mb.destroyed) return;
			bool on = g.activeInHierarchy && mb.enabledField;
			if (on && !mb.isOn) { mb.isOn = true; Call(mb, "OnEnable", null, false); }
			else if (!on && mb.isOn) {
				mb.isOn = false;
				Call(mb, "OnDisable", null, false);
				}
			if (!g.activeInHierarchy) mb.StopAllCoroutines();
		}

		// ---- destroy ----
		internal static void DestroyNow(Object obj)
		{
			if (!Object.Alive(obj)) return;
			if (obj is GameObject) {
				var g = (GameObject)obj;
				var all = new List<GameObject>();
				Collect(g, all);
				foreach (GameObject x in all)
					foreach (Component c in x.comps.ToArray()) if (c is MonoBehaviour) Disable((MonoBehaviour)c);
				foreach (GameObject x in all)
					foreach (Component c in x.comps.ToArray()) if (c is MonoBehaviour && ((MonoBehaviour)c).awoken && !c.destroyed) Call((MonoBehaviour)c, "OnDestroy", null, false);
				g.transform.AttachCore(null);
				foreach (GameObject x in all) { x.destroyed = true; foreach (Component c in x.comps) c.destroyed = true; }
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component) {
				var c = (Component)obj;
				if (c is MonoBehaviour) {
					var mb = (MonoBehaviour)c;
					Disable(mb);
					if (mb.awoken) Call(mb, "OnDestroy", null, false);
				}
				if (c.go != null) c.go.comps.Remove(c);
				c.destroyed = true;
			}
			else obj.destroyed = true;
		}
		static void Collect(GameObject g, List<GameObject> all)
		{
			all.Add(g);
			foreach (Transform t in g.transform.children) Collect(t.gameObject, all);
		}
		static void Disable(MonoBehaviour mb)
		{
			if (mb.isOn) { mb.isOn = false; Call(mb, "OnDisable", null, false); }
			mb.StopAllCoroutines();
			mb.CancelInvoke();
		}
		internal static void RunDestroys(bool all)
		{
			var due = pendingDestroy.FindAll(p => all || p.Value <= Time.time);
			pendingDestroy.RemoveAll(p => all || p.Value <= Time.time);
			foreach (var p in due) DestroyNow(p.Key);
		}

		// ---- scenes ----
		internal static void LoadLevel(string name, AsyncOperation op)
		{
			if (!setups.ContainsKey(name)) {
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			pendingLoad = name;
			if (op != null) pendingOp = op;
			// Outside a Step the level loads at once, before LoadLevel returns; Unity would load
			// it at the end of the frame.
			if (!inStep) { pendingLoad = null; LoadNow(name); }
		}
		internal static void LoadNow(string name)
		{
			Action setup;
			if (!setups.TryGetValue(name, out setup)) { Debug.LogError("Level '" + name + "' couldn't be loaded."); return; }
			Application.isLoadingLevel = true;
			foreach (GameObject g in Roots()) if (!g.keep) DestroyNow(g);
			pendingDestroy.RemoveAll(p => !Object.Alive(p.Key));
			Application.loadedLevelName = name;
			Application.loadedLevel = scenes.IndexOf(name);
			try { setup(); }
			catch (Exception e) { Debug.LogException(e); }
			Application.isLoadingLevel = false;
			if (pendingOp != null) { pendingOp.progress = 1f; pendingOp.isDone = true; pendingOp = null; }
		}

		// ---- OnBecameVisible / OnBecameInvisible: a renderer is seen when its bounds fall in the
		// view of an enabled camera whose culling mask holds its layer ----
		internal static readonly Dictionary<Renderer, bool> seen = new Dictionary<Renderer, bool>(ReferenceEqualityComparer.Instance);
		internal static void UpdateVisibility()
		{
			Camera[] cams = Camera.allCameras;
			foreach (GameObject g in objects.ToArray())
				foreach (Component c in g.comps.ToArray()) {
					var r = c as Renderer;
					if (r == null) continue;
					bool now = r.enabled && g.activeInHierarchy && Array.Exists(cams, cam => Sees(cam, r));
					bool was;
					seen.TryGetValue(r, out was);
					if (now == was) continue;
					seen[r] = now;
					g.SendMessage(now ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
				}
			foreach (Renderer r in new List<Renderer>(seen.Keys)) if (r.destroyed) seen.Remove(r);
		}
		static bool Sees(Camera cam, Renderer r)
		{
			if ((cam.cullingMask & (1 << r.gameObject.layer)) == 0) return false;
			Bounds b = r.bounds;
			Vector3 lo = b.min, hi = b.max;
			float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue, z1 = float.MinValue;
			for (int i = 0; i < 8; i++) {
				Vector3 v = cam.WorldToViewportPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z));
				x0 = Math.Min(x0, v.x); x1 = Math.Max(x1, v.x); y0 = Math.Min(y0, v.y); y1 = Math.Max(y1, v.y); z1 = Math.Max(z1, v.z);
			}
			return x1 >= 0f && x0 <= 1f && y1 >= 0f && y0 <= 1f && z1 >= cam.nearClipPlane && z1 > 0f;
		}

		// ---- messages ----
		static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();

		static MethodInfo[] Methods(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo[] r;
			if (methodCache.TryGetValue(key, out r)) return r;
			var found = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
						&& !found.Exists(f => f.GetParameters().Length == m.GetParameters().Length)) found.Add(m);
			r = found.ToArray();
			methodCache[key] = r;
			return r;
		}

		internal static MethodInfo FindMethod(Type type, string name, bool withValue)
		{
			MethodInfo[] ms = Methods(type, name);
			foreach (MethodInfo m in ms) if (m.GetParameters().Length == (withValue ? 1 : 0)) return m;
			return ms.Length > 0 ? ms[0] : null;
		}

		// Calls the named method on the behaviour (the one-parameter form when a value is given and
		// it accepts it, else the parameterless one); an IEnumerator result starts a coroutine.
		internal static bool Call(MonoBehaviour mb, string name, object value, bool hasValue)
		{
			MethodInfo call = null;
			foreach (MethodInfo m in Methods(mb.GetType(), name)) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && hasValue && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) { call = m; break; }
				if (ps.Length == 0 && call == null) call = m;
			}
			if (call == null) return false;
			try {
				object r = call.Invoke(mb, call.GetParameters().Length == 1 ? new[] { value } : null);
				// Any message that returns an IEnumerator starts a coroutine here, including
				// Update and LateUpdate, which Unity refuses to run as coroutines.
				if (r is IEnumerator && mb.go != null && mb.go.activeInHierarchy) Coroutines.Start(mb, (IEnumerator)r, name);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		internal static void Each(MonoBehaviour[] mbs, string message)
		{
			foreach (MonoBehaviour mb in mbs)
				if (!mb.destroyed && mb.isOn && mb.started) Call(mb, message, null, false);
		}

		internal static void SendAll(string message, object value)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.go != null && mb.go.activeInHierarchy) Call(mb, message, value, value != null);
		}

		internal static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray()) {
				if (!invokes.Contains(i)) continue;
				if (!Object.Alive(i.owner)) { invokes.Remove(i); continue; }
				if (Time.time < i.due) continue;
				if (i.rate > 0f) i.due += i.rate; else invokes.Remove(i);
				if (!Call(i.owner, i.method, null, false)) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
			}
		}
	}
}
