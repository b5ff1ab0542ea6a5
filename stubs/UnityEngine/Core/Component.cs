// Stands in for UnityEngine.Component, Behaviour and MonoBehaviour: the link to the GameObject,
// the GetComponent and SendMessage families, enabled raising OnEnable/OnDisable, coroutines
// (StartCoroutine/StopCoroutine) and Invoke/InvokeRepeating/CancelInvoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return (object)go == null ? null : go.transform; } }
		public override string name { get { return (object)go == null ? base.name : go.name; } set { if ((object)go != null) go.name = value; else base.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool enabledField = true;
		internal bool isOn;   // OnEnable sent and OnDisable not yet

		public bool enabled
		{
			get { return enabledField; }
			set {
				if (enabledField == value) return;
				enabledField = value;
				if (this is MonoBehaviour && go != null && !go.isAsset && !destroyed) Engine.RefreshOne((MonoBehaviour)this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public static void print(object message) { Debug.Log(message); }

		// ---- coroutines ----
		public Coroutine StartCoroutine(IEnumerator routine) { return StartNamed(routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName, value != null);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			object r;
			try { r = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
			return StartNamed(r as IEnumerator, methodName);
		}
		Coroutine StartNamed(IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (go == null || destroyed || !go.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine, methodName);
		}
		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.routine == routine); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(this, c => c == routine); }
		public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.method == methodName); }
		public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

		// ---- invokes (scaled time) ----
		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
		/// <summary>
		/// This stub treats a repeat rate of zero or less as a single call, while Unity throws an
		/// exception when InvokeRepeating gets a rate that is not above zero.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.time + time, rate = repeatRate });
		}
		public void CancelInvoke() { Engine.invokes.RemoveAll(i => ReferenceEquals(i.owner, this)); }
		public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => ReferenceEquals(i.owner, this) && i.method == methodName); }
	}
}
