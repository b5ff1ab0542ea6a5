// Stands in for UnityEngine.Animator: holds the speed; no controller runs. The clips' end events that the
// scene names (events) are sent when a trigger's clip would end, unless a trigger that cuts the clip (cuts)
// comes first.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public float speed { get; set; } = 1f;

		/// <summary>The clips' end events: a trigger (or a bool turned on) → after the clip's seconds, the
		/// methods called in order, each on the object's script that has it.</summary>
		public Dictionary<string, (float seconds, string[] methods)> events = new Dictionary<string, (float, string[])>();

		/// <summary>Triggers that cut a clip short: trigger → the clip's end events, no longer sent.</summary>
		public Dictionary<string, string[]> cuts = new Dictionary<string, string[]>();

		void Set(string name, float v)
		{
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
	}
}
