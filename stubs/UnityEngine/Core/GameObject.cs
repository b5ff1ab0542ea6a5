// Stands in for UnityEngine.GameObject (and SendMessageOptions): components, activation raising
// Awake/OnEnable/OnDisable, layer and tag, GetComponent(s)/InChildren/InParent, Find,
// SendMessage/BroadcastMessage/SendMessageUpwards by method name through reflection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool activeSelfField = true;
		internal bool isAsset;   // a prefab or loaded asset: not in the scene, gets no messages
		internal bool keep;      // DontDestroyOnLoad (on a root)
		readonly Transform _transform;
		/// <summary>
		/// Any int is stored as given, while Unity accepts only layers 0 to 31 and logs an error
		/// for any other value.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string can be assigned here, while Unity throws a UnityException when the tag is not
		/// defined in the tag manager.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { isAsset = Engine.assetMode; if (!isAsset) Engine.Register(this); }
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool raw)
		{
			this.name = name;
			_transform = new Transform();
			_transform.go = this;
			comps.Add(_transform);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfField; } }
		public bool activeInHierarchy { get { return activeSelfField && ((object)_transform.parentField == null || _transform.parentField.gameObject.activeInHierarchy); } }
		public void SetActive(bool value)
		{
			if (activeSelfField == value || destroyed) return;
			activeSelfField = value;
			Engine.Refresh(this);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (destroyed) return null;
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (req != null && GetComponent(req) == null) AddComponent(req);
			var c = (Component)NewOf(type);
			c.go = this;
			comps.Add(c);
			if (c is MonoBehaviour && !isAsset) {
				Engine.behaviours.Add((MonoBehaviour)c);
				Engine.RefreshOne((MonoBehaviour)c);
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in comps) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component[] GetComponents(Type type)
		{
			var r = new List<Component>();
			foreach (Component c in comps) if (!c.destroyed && type.IsInstanceOfType(c)) r.Add(c);
			return r.ToArray();
		}
		public T[] GetComponents<T>() { return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var r = new List<Component>();
			CollectInChildren(this, type, includeInactive, r);
			return r.ToArray();
		}
		static void CollectInChildren(GameObject g, Type type, bool includeInactive, List<Component> r)
		{
			if (!includeInactive && !g.activeInHierarchy) return;
			r.AddRange(g.GetComponents(type));
			foreach (Transform c in g._transform.children.ToArray()) CollectInChildren(c.gameObject, type, includeInactive, r);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c); }

		public Component GetComponentInParent(Type type)
		{
			Component[] all = GetComponentsInParent(type, false);
			return all.Length > 0 ? all[0] : null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive)
		{
			var r = new List<Component>();
			for (Transform t = _transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy) r.AddRange(t.gameObject.GetComponents(type));
			return r.ToArray();
		}

		// ---- messages ----
		public void SendMessage(string methodName) { Send(methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { Send(methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { Send(methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, value, true, options); }
		public void BroadcastMessage(string methodName) { Broadcast(methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { Broadcast(methodName, parameter, true, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Broadcast(methodName, null, false, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Broadcast(methodName, parameter, true, options); }
		public void SendMessageUpwards(string methodName) { Upwards(methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { Upwards(methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { Upwards(methodName, null, false, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Upwards(methodName, value, true, options); }

		bool SendHere(string method, object value, bool hasValue)
		{
			bool found = false;
			if (destroyed || !activeInHierarchy) return false;
			foreach (Component c in comps.ToArray())
				if (c is MonoBehaviour && !c.destroyed) found |= Engine.Call((MonoBehaviour)c, method, value, hasValue);
			return found;
		}
		void Send(string method, object value, bool hasValue, SendMessageOptions options)
		{
			if (!SendHere(method, value, hasValue) && options == SendMessageOptions.RequireReceiver) NoReceiver(method);
		}
		void Broadcast(string method, object value, bool hasValue, SendMessageOptions options)
		{
			var all = new List<GameObject>();
			CollectActive(this, all);
			bool found = false;
			foreach (GameObject g in all) found |= g.SendHere(method, value, hasValue);
			if (!found && options == SendMessageOptions.RequireReceiver) NoReceiver(method);
		}
		static void CollectActive(GameObject g, List<GameObject> all)
		{
			if (!g.activeInHierarchy) return;
			all.Add(g);
			foreach (Transform c in g._transform.children) CollectActive(c.gameObject, all);
		}
		void Upwards(string method, object value, bool hasValue, SendMessageOptions options)
		{
			bool found = false;
			for (Transform t = _transform; t != null; t = t.parent) found |= t.gameObject.SendHere(method, value, hasValue);
			if (!found && options == SendMessageOptions.RequireReceiver) NoReceiver(method);
		}
		void NoReceiver(string method) { Debug.LogError("SendMessage " + method + " has no receiver! (" + name + ")"); }

		// ---- find ----
		public static GameObject Find(string name)
		{
			if (name.Contains("/")) {
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject r in Engine.Roots())
					if (r.name == parts[0] && r.activeInHierarchy) {
						if (parts.Length == 1) return r;
						Transform t = r._transform.Find(parts[1]);
						if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			foreach (GameObject g in Engine.objects.ToArray()) if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
			return null;
		}
	}
}
