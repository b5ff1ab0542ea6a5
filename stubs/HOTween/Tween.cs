// Stands in for HOTween's Tween, Tweener and Sequence (Holoville.HOTween). A tween waits its delay,
// then runs its loops (Restart or Yoyo, -1 forever) over its duration: OnStart when the delay ends,
// OnUpdate each step, OnComplete at the end. A Tweener eases named fields or properties of its
// target (float, int, Vector3, Quaternion - also from Euler angles -, Color). A Sequence plays the
// tweens and intervals appended to it one after another; sequences start paused until Play.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public abstract class Tween
	{
		public int loops = 1;
		public LoopType loopType = LoopType.Restart;
		internal UpdateType updateType;
		internal int intId = -1;
		internal float delay, duration, delayDone, position;
		internal bool paused, killed, started, complete;
		internal Callback onStart, onUpdate, onComplete;

		public void Play() { paused = false; }

		/// <summary>Stops the tween where it is, without callbacks.</summary>
		public void Kill()
		{
			killed = true;
			HOTween.tweens.Remove(this);
		}

		internal float fullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * Math.Max(loops, 1); } }

		/// <summary>A frame's step of a tween run by the manager: the delay first, then the tween.</summary>
		internal void Advance(float dt)
		{
			if (delayDone < delay)
			{
				delayDone += dt;
				if (delayDone < delay) return;
				dt = delayDone - delay;
			}
			Goto(position + dt);
		}

		/// <summary>Puts the tween at a time (after its delay), firing its callbacks.</summary>
		internal void Goto(float pos)
		{
			if (!started)
			{
				started = true;
				Startup();
				if (onStart != null) onStart.Fire(this);
			}
			float full = fullDuration;
			position = Math.Max(0f, Math.Min(pos, full));
			int loop = 0;
			float t = duration;
			if (position < full)
			{
				loop = (int)(position / duration);
				t = position - loop * duration;
			}
			else if (loops > 1) loop = loops - 1;
			if (loopType == LoopType.Yoyo && loop % 2 == 1) t = duration - t;
			Render(t, loop);
			if (onUpdate != null) onUpdate.Fire(this);
			bool done = position >= full;
			if (done && !complete)
			{
				complete = true;
				if (onComplete != null) onComplete.Fire(this);
			}
			else if (!done) complete = false;
		}

		protected abstract void Startup();
		protected abstract void Render(float t, int loop);
		internal abstract bool Uses(object target);
		internal abstract bool TargetDestroyed();

		internal static bool IsDestroyed(object o) { return o == null || (o is UnityEngine.Object u && u == null); }
	}

	public class Tweener : Tween
	{
		private class Prop
		{
			internal string name;
			internal object value, from, to;
			internal PropertyInfo property;
			internal FieldInfo fieldInfo;
			internal Type type { get { return property != null ? property.PropertyType : fieldInfo.FieldType; } }
		}

		private readonly object target;
		private readonly bool isFrom;
		private readonly List<Prop> props = new List<Prop>();
		private bool initialized;
		internal Func<float, float> ease;

		internal Tweener(object target, float duration, TweenParms parms, bool isFrom)
		{
			this.target = target;
			this.duration = duration;
			this.isFrom = isFrom;
			parms.Apply(this);
			EaseType easeType = parms.ease ?? HOTween.defEaseType;
			ease = x => HOTween.Ease(easeType, x);
			foreach (KeyValuePair<string, object> p in parms.props) props.Add(new Prop { name = p.Key, value = p.Value });
			// A From tween shows its start values at once, even while it waits its delay.
			if (isFrom) Init();
		}

		protected override void Startup() { Init(); }

		/// <summary>Finds the members and takes their values: To runs from the current values, From back to them.</summary>
		private void Init()
		{
			if (initialized || IsDestroyed(target)) return;
			initialized = true;
			foreach (Prop p in props.ToArray())
			{
				for (Type type = target.GetType(); type != null && p.property == null && p.fieldInfo == null; type = type.BaseType)
				{
					const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
					p.property = type.GetProperty(p.name, flags);
					if (p.property != null && !p.property.CanWrite) p.property = null;
					if (p.property == null) p.fieldInfo = type.GetField(p.name, flags);
				}
				if (p.property == null && p.fieldInfo == null)
				{
					Debug.LogWarning("HOTween: " + target.GetType().Name + " has no field or property " + p.name);
					props.Remove(p);
					continue;
				}
				object current = Get(p), given = Convert(p.value, p.type);
				p.from = isFrom ? given : current;
				p.to = isFrom ? current : given;
				if (isFrom) Set(p, given);
			}
			if (HOTween.overwriteManager) Overwrite();
		}

		/// <summary>Running tweens on the same target lose the properties this one tweens; one still in its delay keeps them.</summary>
		private void Overwrite()
		{
			foreach (Tween t in HOTween.tweens.ToArray())
			{
				Tweener other = t as Tweener;
				if (other == null || other == this || other.killed || !other.initialized || !ReferenceEquals(other.target, target)) continue;
				other.props.RemoveAll(o => props.Exists(p => p.name == o.name));
				if (other.props.Count == 0) other.Kill();
			}
		}

		protected override void Render(float t, int loop)
		{
			if (IsDestroyed(target)) return;
			float e = ease(duration > 0f ? t / duration : 1f);
			foreach (Prop p in props) Set(p, Lerp(p.from, p.to, e));
		}

		internal override bool Uses(object o) { return ReferenceEquals(target, o); }

		internal override bool TargetDestroyed() { return IsDestroyed(target); }

		private object Get(Prop p) { return p.property != null ? p.property.GetValue(target, null) : p.fieldInfo.GetValue(target); }

		private void Set(Prop p, object v)
		{
			if (p.property != null) p.property.SetValue(target, v, null);
			else p.fieldInfo.SetValue(target, v);
		}

		private static object Convert(object v, Type type)
		{
			if (type.IsInstanceOfType(v)) return v;
			if (type == typeof(Quaternion) && v is Vector3) return Quaternion.Euler((Vector3)v);
			return System.Convert.ChangeType(v, type);
		}

		private static object Lerp(object a, object b, float t)
		{
			if (a is float) return (float)a + ((float)b - (float)a) * t;
			if (a is int) return (int)Math.Round((int)a + ((int)b - (int)a) * (double)t);
			if (a is Vector3) return Vector3.LerpUnclamped((Vector3)a, (Vector3)b, t);
			if (a is Quaternion) return Quaternion.SlerpUnclamped((Quaternion)a, (Quaternion)b, t);
			if (a is Color)
			{
				Color c = (Color)a, d = (Color)b;
				return new Color(c.r + (d.r - c.r) * t, c.g + (d.g - c.g) * t, c.b + (d.b - c.b) * t, c.a + (d.a - c.a) * t);
			}
			throw new NotSupportedException("HOTween: cannot tween a " + a.GetType().Name);
		}
	}

	public class Sequence : Tween
	{
		private class Item
		{
			internal float start;
			internal Tween tween;
		}

		private readonly List<Item> items = new List<Item>();
		private int renderedLoop = -1;
		private float renderedTime;

		public Sequence() : this(new SequenceParms()) { }

		public Sequence(SequenceParms parms)
		{
			parms.Apply(this);
			paused = true;
			HOTween.Add(this);
		}

		/// <summary>The tween leaves the manager and plays here after what was appended before.</summary>
		public void Append(Tween tween)
		{
			HOTween.tweens.Remove(tween);
			items.Add(new Item { start = duration + tween.delay, tween = tween });
			duration += tween.delay + tween.fullDuration;
		}

		public void AppendInterval(float seconds) { duration += seconds; }

		protected override void Startup() { }

		protected override void Render(float t, int loop)
		{
			if (renderedLoop >= 0 && loop != renderedLoop && loopType == LoopType.Restart)
			{
				// A new pass: the last one ends (its callbacks fire), then each tween goes back to its start.
				RenderItems(duration);
				for (int i = items.Count - 1; i >= 0; i--) if (items[i].tween.started) items[i].tween.Goto(0f);
				renderedTime = 0f;
			}
			renderedLoop = loop;
			RenderItems(t);
		}

		/// <summary>Moves each tween reached to its own time: in order going forward, in reverse going back.</summary>
		private void RenderItems(float t)
		{
			bool forward = t >= renderedTime;
			for (int n = 0; n < items.Count; n++)
			{
				Item item = items[forward ? n : items.Count - 1 - n];
				float local = Math.Max(0f, Math.Min(t - item.start, item.tween.fullDuration));
				if (item.tween.started ? local != item.tween.position : t >= item.start) item.tween.Goto(local);
			}
			renderedTime = t;
		}

		internal override bool Uses(object target)
		{
			return items.Exists(i => i.tween.Uses(target));
		}

		internal override bool TargetDestroyed() { return items.Exists(i => i.tween.TargetDestroyed()); }
	}
}
