// Stands in for HOTween's TweenParms and SequenceParms (Holoville.HOTween): the chained settings of a
// tween (properties to tween, ease, delay, loops, update type, int id, callbacks) and of a sequence.
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public abstract class BaseParms
	{
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal UpdateType? updateType;
		internal int intId = -1;
		internal float delay;
		internal Callback onStart, onUpdate, onComplete;

		internal void Apply(Tween t)
		{
			t.loops = loops;
			t.loopType = loopType;
			t.updateType = updateType ?? HOTween.defUpdateType;
			t.intId = intId;
			t.delay = delay;
			t.onStart = onStart;
			t.onUpdate = onUpdate;
			t.onComplete = onComplete;
		}

		internal static Callback Cb(TweenDelegate.TweenCallback c) { return new Callback { plain = c }; }
		internal static Callback Cb(TweenDelegate.TweenCallbackWParms c, object[] p) { return new Callback { withParms = c, parms = p }; }
	}

	public class TweenParms : BaseParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal EaseType? ease;

		/// <summary>A field or property of the target and the value to tween it to (or from).</summary>
		public TweenParms Prop(string name, object value) { props.Add(new KeyValuePair<string, object>(name, value)); return this; }
		public TweenParms Ease(EaseType easeType) { ease = easeType; return this; }
		public TweenParms Delay(float seconds) { delay = seconds; return this; }
		/// <summary>-1 loops forever.</summary>
		public TweenParms Loops(int count, LoopType type) { loops = count; loopType = type; return this; }
		public TweenParms UpdateType(UpdateType type) { updateType = type; return this; }
		public TweenParms IntId(int id) { intId = id; return this; }
		public TweenParms OnStart(TweenDelegate.TweenCallback c) { onStart = Cb(c); return this; }
		public TweenParms OnStart(TweenDelegate.TweenCallbackWParms c, params object[] p) { onStart = Cb(c, p); return this; }
		public TweenParms OnUpdate(TweenDelegate.TweenCallback c) { onUpdate = Cb(c); return this; }
		public TweenParms OnUpdate(TweenDelegate.TweenCallbackWParms c, params object[] p) { onUpdate = Cb(c, p); return this; }
		public TweenParms OnComplete(TweenDelegate.TweenCallback c) { onComplete = Cb(c); return this; }
		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms c, params object[] p) { onComplete = Cb(c, p); return this; }
		/// <summary>Sends the message to the GameObject on completion.</summary>
		public TweenParms OnComplete(GameObject receiver, string method, object value = null)
		{
			onComplete = new Callback { receiver = receiver, method = method, value = value };
			return this;
		}
	}

	public class SequenceParms : BaseParms
	{
		public SequenceParms IntId(int id) { intId = id; return this; }
		public SequenceParms OnComplete(TweenDelegate.TweenCallback c) { onComplete = Cb(c); return this; }
		public SequenceParms OnComplete(TweenDelegate.TweenCallbackWParms c, params object[] p) { onComplete = Cb(c, p); return this; }
	}
}
