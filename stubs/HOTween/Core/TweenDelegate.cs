// Stands in for HOTween's core (Holoville.HOTween.Core): the callback delegates, a callback as set
// in the parms (plain, with parameters, or a SendMessage to a GameObject), and the component whose
// Update drives all tweens each frame.
using UnityEngine;

namespace Holoville.HOTween.Core
{
	public static class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent e);
	}

	internal class Callback
	{
		internal TweenDelegate.TweenCallback plain;
		internal TweenDelegate.TweenCallbackWParms withParms;
		internal object[] parms;
		internal GameObject receiver;
		internal string method;
		internal object value;

		internal void Fire(Tween tween)
		{
			if (plain != null) plain();
			else if (withParms != null) withParms(new TweenEvent(tween, parms));
			else if (receiver != null)
			{
				if (value == null) receiver.SendMessage(method);
				else receiver.SendMessage(method, value);
			}
		}
	}

	/// <summary>Lives on the hidden "HOTween" object.</summary>
	internal class HOTweenUpdater : MonoBehaviour
	{
		private void Update() { HOTween.Update(); }
	}
}
