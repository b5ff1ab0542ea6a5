using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Helpers built on HOTween.
/// </summary>
public static class HOTweenTools
{
	/// <summary>
	/// Holds the value a delayed call tweens; nothing reads it.
	/// </summary>
	private class DelayTimer
	{
		public float time;
	}

	/// <summary>
	/// Calls callback once, delay seconds from now, counted on the given update type's time (so a
	/// TimeScaleIndependentUpdate call still comes while the game is paused).
	/// </summary>
	public static void Invoke(TweenDelegate.TweenCallback callback, float delay, UpdateType updateType)
	{
		HOTween.To(new DelayTimer(), delay, new TweenParms().Prop("time", 1f).UpdateType(updateType).OnComplete(callback));
	}
}
