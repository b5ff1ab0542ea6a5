// Stands in for UnityEngine.Animator: holds the parameters (triggers, bools) and the speed.
// No controller runs; the clips' end events that the scene names (events) are sent when a clip would end.
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		ImmutableDictionary<string, float> _params = ImmutableDictionary<string, float>.Empty;

		public float speed { get; set; } = 1f;

		/// <summary>The clips' end events: a trigger (or a bool turned on) → after the clip's seconds, the
		/// method called on the object's script that has it.</summary>
		public Dictionary<string, (float seconds, string method)> events = new Dictionary<string, (float, string)>();

		void Set(string name, float v)
		{
			_params = _params.SetItem(name, v);
			(float seconds, string method) e;
			if (v == 0f || !events.TryGetValue(name, out e) || !gameObject.activeInHierarchy) return;
			foreach (MonoBehaviour m in GetComponents<MonoBehaviour>())
				if (Engine.FindMethod(m.GetType(), e.method, false) != null) { m.Invoke(e.method, e.seconds); return; }
		}

		public void SetTrigger(string name) { Set(name, 1f); }
		public void ResetTrigger(string name) { Set(name, 0f); }
		public void SetBool(string name, bool value) { Set(name, value ? 1f : 0f); }
	}
}
