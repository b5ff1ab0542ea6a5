// Stands in for UnityEngine.Animator: holds the parameters (triggers, bools, floats, ints) and the speed.
// No controller runs, so no state changes and no animation events are sent.
using System.Collections.Immutable;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		ImmutableDictionary<string, float> _params = ImmutableDictionary<string, float>.Empty;

		public float speed { get; set; } = 1f;

		float Get(string name) { float v; return _params.TryGetValue(name, out v) ? v : 0f; }
		void Set(string name, float v) { _params = _params.SetItem(name, v); }

		public void SetTrigger(string name) { Set(name, 1f); }
		public void ResetTrigger(string name) { Set(name, 0f); }
		public void SetBool(string name, bool value) { Set(name, value ? 1f : 0f); }
		public void SetFloat(string name, float value) { Set(name, value); }
		public float GetFloat(string name) { return Get(name); }
		public void Play(string stateName) { }
	}
}
