// Stands in for UnityEngine.Object (and HideFlags): identity, "== null" once destroyed,
// Instantiate (cloning a GameObject hierarchy with its components, references inside the clone
// pointed at the clones), Destroy at the end of the frame, DestroyImmediate, DontDestroyOnLoad,
// FindObjectOfType(s).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int lastId;
		int id;
		string _name = "";
		internal bool destroyed;
		public HideFlags hideFlags;

		public Object() { id = ++lastId; }

		/// <summary>
		/// Reading or setting the name of a destroyed object still works here, while Unity throws a
		/// MissingReferenceException.
		/// </summary>
		public virtual string name { get { return _name; } set { _name = value; } }
		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b) || (!Alive(a) && !Alive(b)); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return Alive(o); }

		// ---- Instantiate ----
		public static Object Instantiate(Object original) { return Clone(original, null, false, false, default(Vector3), default(Quaternion)); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, true, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, true, true, position, rotation); }
		public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, false, default(Vector3), default(Quaternion)); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, false, default(Vector3), default(Quaternion)); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }

		static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject src = original as GameObject;
			if (src == null && original is Component) src = ((Component)original).gameObject;
			if (src == null) {
				Object copy = (Object)NewOf(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				copy.hideFlags = original.hideFlags;
				return copy;
			}
			var list = new List<GameObject>();
			Collect(src, list);
			foreach (GameObject g in list) {
				var c = new GameObject(g.name, true);
				c.isAsset = Engine.assetMode;
				c.layer = g.layer; c.tag = g.tag; c.hideFlags = g.hideFlags; c.activeSelfField = g.activeSelfField;
				map[g] = c; map[g.transform] = c.transform;
				foreach (Component comp in g.comps) {
					if (comp is Transform || comp.destroyed) continue;
					var nc = (Component)NewOf(comp.GetType());
					nc.go = c;
					if (nc is Behaviour) ((Behaviour)nc).enabledField = ((Behaviour)comp).enabledField;
					c.comps.Add(nc);
					map[comp] = nc;
				}
			}
			foreach (GameObject g in list) {
				Transform t = g.transform, ct = ((GameObject)map[g]).transform;
				ct.localPositionField = t.localPositionField; ct.localRotationField = t.localRotationField; ct.localScaleField = t.localScaleField;
				if (g != src) ct.AttachCore((Transform)map[t.parent]);
				foreach (Component comp in g.comps)
					if (!(comp is Transform) && map.ContainsKey(comp)) CopyFields(comp, map[comp], map);
			}
			GameObject root = (GameObject)map[src];
			root.name = src.name + "(Clone)";
			if (src.transform.parent != null) { root.transform.localPositionField = src.transform.position; root.transform.localRotationField = src.transform.rotation; }
			if (!root.isAsset) foreach (GameObject g in list) Engine.Register((GameObject)map[g]);
			if (parent != null) root.transform.SetParentCore(parent, worldStays);
			if (setPose) { root.transform.position = pos; root.transform.rotation = rot; }
			Engine.Refresh(root);
			return (Object)map[original];
		}

		static void Collect(GameObject g, List<GameObject> list)
		{
			list.Add(g);
			foreach (Transform c in g.transform.children) Collect(c.gameObject, list);
		}

		internal static object NewOf(Type t)
		{
			if (!t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			object o = RuntimeHelpers.GetUninitializedObject(t);
			if (o is Object) { ((Object)o).id = ++lastId; ((Object)o)._name = ""; }
			if (o is Behaviour) ((Behaviour)o).enabledField = true;
			return o;
		}

		// Copies the fields Unity would carry over: every field of the stand-in's own types; for the
		// game's types the serialized ones (public or [SerializeField], not [NonSerialized]).
		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
		{
			for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType) {
				bool own = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!own && (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !Serializable(f.FieldType))) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
				}
			}
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly) return false;
			return t.IsValueType ? (t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false)) : t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			object m;
			if (v is Object) return map.TryGetValue(v, out m) ? m : v;
			if (depth > 8) return v;
			if (v is Array) {
				var a = (Array)v;
				if (a.GetType().GetElementType().IsValueType) return a.Clone();
				var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var nl = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
				return nl;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly) {
				object n = NewOf(t);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return v;
		}

		// ---- Destroy ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (Alive(obj)) Engine.pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		/// <summary>
		/// allowDestroyingAssets is ignored, so an asset is destroyed either way. Unity refuses to
		/// destroy an asset unless the argument is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target as GameObject;
			if (g == null && target is Component) g = ((Component)target).gameObject;
			if (Alive(g)) g.transform.root.gameObject.keep = true;
		}

		// ---- Find ----
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject g in Engine.objects.ToArray()) {
				if (g.destroyed || !g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) return g;
				foreach (Component c in g.comps) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var r = new List<Object>();
			foreach (GameObject g in Engine.objects.ToArray()) {
				if (g.destroyed || !g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) r.Add(g);
				foreach (Component c in g.comps) if (!c.destroyed && type.IsInstanceOfType(c)) r.Add(c);
			}
			return r.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// The instance comes from NewOf, and nothing here calls Awake or OnEnable on it, while
		/// Unity runs both on a new ScriptableObject.
		/// </summary>
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)NewOf(type); }
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
