// Stands in for HOTween (Holoville.HOTween): the static tween manager. Tweens change their target's
// fields or properties on the engine's frame loop (a hidden "HOTween" object kept across scenes),
// on scaled (Update) or unscaled (TimeScaleIndependentUpdate) time. A tween whose target is
// destroyed is killed. With the overwrite manager on, a tween that starts takes its properties away
// from the running tweens on the same target (a tween left with none is killed).
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public enum EaseType { Linear, EaseInSine, EaseOutSine, EaseInOutSine, EaseOutQuad, EaseOutExpo, EaseInBack, EaseOutBack }

	public enum LoopType { Restart, Yoyo }

	public enum UpdateType { Update, TimeScaleIndependentUpdate }

	/// <summary>What a callback with parameters receives.</summary>
	public class TweenEvent
	{
		public Tween tween { get; private set; }
		public object[] parms { get; private set; }
		internal TweenEvent(Tween tween, object[] parms) { this.tween = tween; this.parms = parms; }
	}

	public static class HOTween
	{
		public static UpdateType defUpdateType = UpdateType.Update;
		internal static EaseType defEaseType = EaseType.EaseOutQuad;
		internal static bool overwriteManager;
		internal static readonly List<Tween> tweens = new List<Tween>();
		private static HOTweenUpdater updater;

		public static void Init(bool permanentInstance, bool renameInstance, bool allowOverwriteManager) { EnsureUpdater(); }

		public static void EnableOverwriteManager(bool logWarnings) { overwriteManager = true; }

		public static Tweener To(object target, float duration, TweenParms parms) { return Add(new Tweener(target, duration, parms, false)); }

		/// <summary>Puts the target at the given values at once and tweens it back to its current ones.</summary>
		public static Tweener From(object target, float duration, TweenParms parms) { return Add(new Tweener(target, duration, parms, true)); }

		/// <summary>A From tween that shakes around the current values (elastic ease of the given amplitude and period in seconds).</summary>
		public static Tweener Shake(object target, float duration, TweenParms parms, float amplitude, float period)
		{
			Tweener t = new Tweener(target, duration, parms, true);
			float p = duration > 0f ? period / duration : 1f;
			float a = amplitude, s;
			if (a < 1f) { a = 1f; s = p / 4f; } else s = p / (2f * MathF.PI) * MathF.Asin(1f / a);
			t.ease = x => x <= 0f ? 0f : x >= 1f ? 1f : a * MathF.Pow(2f, -10f * x) * MathF.Sin((x - s) * 2f * MathF.PI / p) + 1f;
			return Add(t);
		}

		/// <summary>Kills a tween given itself, else every tween on the target (sequences holding one too). No callbacks.</summary>
		public static void Kill(object target)
		{
			if (target is Tween tween) { tween.Kill(); return; }
			foreach (Tween t in tweens.ToArray()) if (t.Uses(target)) t.Kill();
		}

		public static void Kill(int intId) { foreach (Tween t in tweens.ToArray()) if (t.intId == intId) t.Kill(); }

		public static void Pause(int intId) { foreach (Tween t in tweens) if (t.intId == intId) t.paused = true; }

		public static void Play(int intId) { foreach (Tween t in tweens) if (t.intId == intId) t.paused = false; }

		internal static T Add<T>(T t) where T : Tween
		{
			EnsureUpdater();
			tweens.Add(t);
			return t;
		}

		private static void EnsureUpdater()
		{
			if (updater != null) return;
			GameObject go = new GameObject("HOTween");
			go.hideFlags = HideFlags.HideInHierarchy;
			UnityEngine.Object.DontDestroyOnLoad(go);
			updater = go.AddComponent<HOTweenUpdater>();
		}

		/// <summary>One frame: every running tween moves on by its update type's time step.</summary>
		internal static void Update()
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (t.killed) continue;
				if (t.TargetDestroyed()) { t.Kill(); continue; }
				if (t.paused) continue;
				try
				{
					t.Advance(t.updateType == UpdateType.TimeScaleIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
				}
				catch (Exception e) { Debug.LogException(e); }
				if (t.complete) t.Kill();
			}
		}

		internal static float Ease(EaseType type, float t)
		{
			const float s = 1.70158f;
			switch (type)
			{
				case EaseType.Linear: return t;
				case EaseType.EaseInSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
				case EaseType.EaseOutSine: return MathF.Sin(t * MathF.PI / 2f);
				case EaseType.EaseInOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
				case EaseType.EaseOutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
				case EaseType.EaseInBack: return t * t * ((s + 1f) * t - s);
				case EaseType.EaseOutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
				default: return t * (2f - t);
			}
		}
	}
}
