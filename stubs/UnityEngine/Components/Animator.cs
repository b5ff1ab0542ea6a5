// Stands in for UnityEngine.Animator: holds the parameters (triggers, bools, floats, ints) and the speed.
// No controller runs; the clips' end events that the scene names (events) are sent when a clip would end,
// unless a trigger that cuts the clip (cuts) comes first.
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		ImmutableDictionary<string, float> _params = ImmutableDictionary<string, float>.Empty;

		public float speed { get; set; } = 1f;

		/// <summary>The clips' end events: a trigger (or a bool turned on) → after the clip's seconds, the
		/// methods called in order, each on the object's script that has it.</summary>
		public Dictionary<string, (float seconds, string[] methods)> events = new Dictionary<string, (float, string[])>();

		/// <summary>Triggers that cut a clip short: trigger → the clip's end events, no longer sent.</summary>
		public Dictionary<string, string[]> cuts = new Dictionary<string, string[]>();

		float Get(string name) { float v; return _params.TryGetValue(name, out v) ? v : 0f; }
		void Set(string name, float v)
		{
			_params = _params.SetItem(name, v);
			string[] cut;
			if (v != 0f && cuts.TryGetValue(name, out cut))
				foreach (MonoBehaviour m in GetComponents<MonoBehaviour>()) foreach (string method in cut) m.CancelInvoke(method);
			(float seconds, string[] methods) e;
			if (v == 0f || !events.TryGetValue(name, out e) || !gameObject.activeInHierarchy) return;
			foreach (string method in e.methods)
				foreach (MonoBehaviour m in GetComponents<MonoBehaviour>())
					if (Engine.FindMethod(m.GetType(), method, false) != null) { m.Invoke(method, e.seconds); break; }
		}

		public void SetTrigger(string name) { Set(name, 1f); }
		public void ResetTrigger(string name) { Set(name, 0f); }
		public void SetBool(string name, bool value) { Set(name, value ? 1f : 0f); }
		public void SetFloat(string name, float value) { Set(name, value); }
		public float GetFloat(string name) { return Get(name); }
		public void Play(string stateName) { }
	}
}
