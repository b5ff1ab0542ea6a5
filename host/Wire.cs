// Builds scene objects the way a Unity scene file would hold them: objects made inactive, their
// inspector fields given Unity's serialized defaults (empty strings, lists, arrays, [Serializable]
// classes) and, for references the code cannot run without, a blank placeholder: a child object (or,
// for a field named ...Prefab, an asset) holding the component the field asks for. No game rule here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Wire
{
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	const int MaxDepth = 4;

	/// <summary>The scene's own objects: a field of one of these types gets it instead of a placeholder.</summary>
	public static readonly List<Component> shared = new List<Component>();

	/// <summary>Button names where the field name does not say it: "Type.field" → name.</summary>
	public static readonly Dictionary<string, string> buttonNames = new Dictionary<string, string>();

	/// <summary>Prefab fields typed GameObject: "Type.field" → the components their instances hold.</summary>
	public static readonly Dictionary<string, Type[]> prefabs = new Dictionary<string, Type[]>();

	/// <summary>Lists and arrays the code indexes: "Type.field" → how many entries.</summary>
	public static readonly Dictionary<string, int> sizes = new Dictionary<string, int>();

	/// <summary>Lists of items keyed by an enum ("Type.field" → the component of their prefabs): one
	/// item for each value of the key, its GameObject fields prefabs holding that component.</summary>
	public static readonly Dictionary<string, Type> keyed = new Dictionary<string, Type>();

	/// <summary>Placeholders the scene holds hidden ("Type.field"; an array's entries too).</summary>
	public static readonly HashSet<string> hidden = new HashSet<string>();

	static int slot;

	/// <summary>A new scene: no shared objects yet, and the button places start again, so a scene is
	/// laid out the same way every time.</summary>
	public static void NewScene() { shared.Clear(); slot = 0; }

	/// <summary>A place of its own for the next button, so buttons shown together don't cover each other, a little in front of what the code lays out.</summary>
	public static Vector3 NextSlot()
	{
		int k = slot++;
		return new Vector3((k % 4 - 1.5f) * 1.3f, 2.5f - (k / 4 % 6) * 1.1f, -0.5f);
	}

	/// <summary>A new inactive object (under parent when given) holding the components.</summary>
	public static GameObject Obj(string name, Transform parent, params Type[] components)
	{
		var g = new GameObject(name);
		g.SetActive(false);
		if (parent != null) { g.transform.parent = parent; g.transform.localPosition = Vector3.zero; g.layer = parent.gameObject.layer; }
		foreach (Type t in components) if (g.GetComponent(t) == null) g.AddComponent(t);
		if (parent != null) g.SetActive(true);   // stays inactive in the hierarchy until the root is activated
		return g;
	}

	/// <summary>A component on a new inactive object, its fields filled.</summary>
	public static T Make<T>(string name, Transform parent = null, params Type[] more) where T : Component
	{
		T c = Bare<T>(name, parent, more);
		FillAll(c.gameObject, 0);
		return c;
	}

	/// <summary>A component on a new inactive object, its fields not yet filled (see FillAll).</summary>
	public static T Bare<T>(string name, Transform parent = null, params Type[] more) where T : Component
	{
		var types = new List<Type> { typeof(T) };
		types.AddRange(more);
		return Obj(name, parent, types.ToArray()).GetComponent<T>();
	}

	/// <summary>A prefab: an asset object with the components, its fields filled.</summary>
	public static GameObject Prefab(string name, params Type[] components)
	{
		return EngineHost.Asset(() => {
			GameObject g = Obj(name, null, components);
			Dress(g);
			FillAll(g, 0);
			g.SetActive(true);
			return g;
		});
	}

	/// <summary>Turns the root on: Awake/OnEnable run now, Start on the next frame.</summary>
	public static GameObject On(GameObject root) { root.SetActive(true); return root; }

	/// <summary>Sets a field (private ones too) by name.</summary>
	public static void Set(object target, string field, object value)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(field, Fields);
			if (f != null) { f.SetValue(target, value); return; }
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	public static object Get(object target, string field)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(field, Fields);
			if (f != null) return f.GetValue(target);
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	/// <summary>Makes a Button report taps to the receiver under the name.</summary>
	public static void Tap(Button b, string name, GameObject receiver)
	{
		b.buttonName = name;
		b.useBroadcast = true;
		b.receiverGameObject = receiver;
		b.gameObject.name = name;
	}

	/// <summary>A button child named for taps.</summary>
	public static Button AddButton(string name, Transform parent, GameObject receiver, Type type)
	{
		GameObject g = Obj(name, parent, type);
		Dress(g);
		var b = (Button)g.GetComponent(type);
		Tap(b, name, receiver);
		g.transform.localPosition = NextSlot();
		FillAll(g, 1);
		return b;
	}

	public static void FillAll(GameObject g, int depth)
	{
		foreach (Component c in g.GetComponents<Component>()) Fill(c, depth);
	}

	/// <summary>Gives the object what a scene object of its kind has: a sprite to show (so it has a
	/// size), a mesh renderer under a text, a collider under a button.</summary>
	static void Dress(GameObject g)
	{
		if (g.GetComponent<TextMeshPro>() != null) { if (g.GetComponent<Renderer>() == null) g.AddComponent<MeshRenderer>(); }
		else if (g.GetComponent<Renderer>() == null) g.AddComponent<SpriteRenderer>();
		var sr = g.GetComponent<SpriteRenderer>();
		if (sr != null && sr.sprite == null) sr.sprite = BlankSprite("");
		if (g.GetComponent<Button>() != null && g.GetComponent<Collider2D>() == null && g.GetComponent<Collider>() == null) g.AddComponent<BoxCollider2D>();
	}

	/// <summary>Fields the scenes leave empty: a button's receiver is set where it reports taps; a plain
	/// button has no icon; a tutorial hand reports to no one.</summary>
	static readonly HashSet<string> leaveEmpty = new HashSet<string> { "Button.receiverGameObject", "StandardButton._iconSprite", "TutorialHand.receiverObject" };

	static bool Serialized(FieldInfo f)
	{
		if (leaveEmpty.Contains(f.DeclaringType.Name + "." + f.Name)) return false;
		if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), false)) return false;
		return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
	}

	/// <summary>Fills the component's inspector fields that hold nothing.</summary>
	public static void Fill(object c, int depth)
	{
		var owner = c as Component;
		for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
			if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) break;
			foreach (FieldInfo f in t.GetFields(Fields)) {
				if (!Serialized(f)) continue;
				object v = f.GetValue(c);
				Type ft = f.FieldType;
				if (ft.IsArray && v != null && ((Array)v).Length > 0 && owner != null) {
					var a = (Array)v;
					for (int i = 0; i < a.Length; i++)
						// Unity keeps an array's entries; the scene had them set.
						if (a.GetValue(i) == null || (a.GetValue(i) is Object && !(Object)a.GetValue(i)))
							a.SetValue(Placeholder(owner, ft.GetElementType(), f.Name + i, depth), i);
					continue;
				}
				Type kc;
				if (owner != null && (v == null || v is IList && ((IList)v).Count == 0) && ft.IsGenericType && Lookup(keyed, owner.GetType(), f.Name, out kc)) {
					f.SetValue(c, Keyed(ft, kc));
					continue;
				}
				int n;
				if (owner != null && (v == null || v is IList && ((IList)v).Count == 0) && Lookup(sizes, owner.GetType(), f.Name, out n)) {
					Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
					IList list = ft.IsArray ? (IList)Array.CreateInstance(et, n) : (IList)Activator.CreateInstance(ft);
					for (int i = 0; i < n; i++) {
						object e = Placeholder(owner, et, f.Name + i, depth);
						if (ft.IsArray) list[i] = e; else list.Add(e);
					}
					f.SetValue(c, list);
					continue;
				}
				if (v != null && !(v is Object && !(Object)v)) continue;
				f.SetValue(c, Default(owner, f, ft, depth));
			}
		}
	}

	static IList Keyed(Type listType, Type component)
	{
		var list = (IList)Activator.CreateInstance(listType);
		Type it = listType.GetGenericArguments()[0];
		FieldInfo key = Array.Find(it.GetFields(), x => x.FieldType.IsEnum);
		foreach (object k in Enum.GetValues(key.FieldType)) {
			object item = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(it);   // as the serializer makes it
			key.SetValue(item, k);
			foreach (FieldInfo x in it.GetFields())
				if (x.FieldType == typeof(GameObject)) x.SetValue(item, Prefab(k + " " + x.Name, component));
				else if (x.FieldType == typeof(Sprite)) x.SetValue(item, BlankSprite(k + " " + x.Name));
			Fill(item, MaxDepth);
			list.Add(item);
		}
		return list;
	}

	static object Default(Component owner, FieldInfo f, Type ft, int depth)
	{
		if (ft == typeof(string)) return "";
		if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
		if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
		if (typeof(Object).IsAssignableFrom(ft)) return owner != null ? Placeholder(owner, ft, f.Name, depth) : null;
		if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(ft)) {
			object o = Activator.CreateInstance(ft);
			Fill(o, MaxDepth);
			return o;
		}
		return null;
	}

	static object Placeholder(Component owner, Type ft, string field, int depth)
	{
		foreach (Component s in shared) if (s && ft.IsInstanceOfType(s)) return s;
		if (depth >= MaxDepth || ft.IsAbstract && ft != typeof(Object)) return null;
		bool component = typeof(Component).IsAssignableFrom(ft);
		if (ft == typeof(GameObject) || component) {
			bool asset = field.EndsWith("Prefab");
			string name = field;
			Type[] comps = component && ft != typeof(Transform) ? new[] { ft } : new Type[0];
			Type[] pt;
			if (ft == typeof(GameObject) && Lookup(prefabs, owner.GetType(), field, out pt)) comps = pt;
			if (typeof(Button).IsAssignableFrom(ft)) name = ButtonName(owner.GetType(), field);
			Func<GameObject> build = () => {
				GameObject g = Obj(name, asset ? null : owner.transform, comps);
				Dress(g);
				Button b = g.GetComponent<Button>();
				if (b != null) { Tap(b, name, owner.gameObject); g.transform.localPosition = NextSlot(); }
				FillAll(g, depth + 1);
				if (asset) g.SetActive(true);
				else if (hidden.Contains(owner.GetType().Name + "." + field.TrimEnd("0123456789".ToCharArray()))) g.SetActive(false);
				return g;
			};
			GameObject made = asset ? EngineHost.Asset(build) : build();
			if (ft == typeof(GameObject)) return made;
			return ft == typeof(Transform) ? (object)made.transform : made.GetComponent(ft);
		}
		if (ft == typeof(Sprite)) return BlankSprite(field);
		if (typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) {
			var o = (Object)Activator.CreateInstance(ft);
			o.name = field;
			return o;
		}
		return null;
	}

	/// <summary>A blank 100 x 100 pixel sprite on a blank texture (one unit at 100 pixels a unit).</summary>
	public static Sprite BlankSprite(string name)
	{
		Sprite s = Sprite.Create(new Texture2D(100, 100) { name = name }, new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f));
		s.name = name;
		return s;
	}

	static bool Lookup<V>(Dictionary<string, V> table, Type owner, string field, out V value)
	{
		for (Type t = owner; t != null; t = t.BaseType)
			if (table.TryGetValue(t.Name + "." + field, out value)) return true;
		value = default(V);
		return false;
	}

	static string ButtonName(Type owner, string field)
	{
		string n;
		if (Lookup(buttonNames, owner, field, out n)) return n;
		string s = field;
		foreach (string p in new[] { "button", "btn" })
			if (s.StartsWith(p, StringComparison.OrdinalIgnoreCase) && s.Length > p.Length) { s = s.Substring(p.Length); break; }
		foreach (string p in new[] { "Button", "Btn", "Cell" })
			if (s.EndsWith(p) && s.Length > p.Length) { s = s.Substring(0, s.Length - p.Length); break; }
		return char.ToUpperInvariant(s[0]) + s.Substring(1);
	}
}
