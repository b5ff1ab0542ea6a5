using System.Collections;
using UnityEngine;
using Holoville.HOTween;
using Ixtefen;

/// <summary>
/// The "level complete" banner: it pops up, stays, shrinks away and then tells the game
/// (OnLevelCompleteAnimationDidFinish). It runs on real time, as the game is in slow motion.
/// </summary>
public class LevelCompleteAnimation : MonoBehaviour
{
	public float showTime = 0.35f;
	public float hideTime = 0.25f;
	public AudioClip sound;

	private Vector3 baseScale;

	void Awake()
	{
		baseScale = transform.localScale;
		transform.localScale = Vector3.zero;
	}

	/// <summary>
	/// time is how long the banner stays up.
	/// </summary>
	public void Play(float time, GameController controller)
	{
		StartCoroutine(Animate(time, controller));
	}

	private IEnumerator Animate(float time, GameController controller)
	{
		SoundManager.Instance.Play(sound);

		HOTween.To(transform, showTime, new TweenParms().Prop("localScale", baseScale).Ease(EaseType.EaseOutBack).UpdateType(UpdateType.TimeScaleIndependentUpdate));
		yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(showTime + time));

		HOTween.To(transform, hideTime, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInBack).UpdateType(UpdateType.TimeScaleIndependentUpdate));
		yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(hideTime));

		controller.SendMessage("OnLevelCompleteAnimationDidFinish");
		Destroy(gameObject);
	}
}
