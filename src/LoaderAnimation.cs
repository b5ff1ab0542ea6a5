using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// A spinning loading sign that pops in (after a delay, so short waits show nothing) and shrinks
/// away. It runs on unscaled time, so it also turns while the game is paused.
/// </summary>
public class LoaderAnimation : MonoBehaviour {

	/// <summary>Degrees per second; negative turns clockwise.</summary>
	public float rotationSpeed = -360f;

	private Vector3 scale;

	void Awake() {
		scale = transform.localScale;
	}

	void Update() {
		transform.Rotate(0f, 0f, rotationSpeed * Time.unscaledDeltaTime);
	}

	public void Show(float delay) {
		HOTween.Kill(transform);
		gameObject.SetActive(true);
		transform.localScale = Vector3.zero;
		HOTween.To(transform, 0.2f, new TweenParms()
			.Prop("localScale", scale)
			.Delay(delay)
			.Ease(EaseType.EaseOutBack)
			.UpdateType(UpdateType.TimeScaleIndependentUpdate));
	}

	public void Hide(bool withAnimation) {
		HOTween.Kill(transform);
		if (withAnimation) {
			HOTween.To(transform, 0.2f, new TweenParms()
				.Prop("localScale", Vector3.zero)
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				.OnComplete(OnHideAnimDidFinish));
		} else {
			OnHideAnimDidFinish();
		}
	}

	private void OnHideAnimDidFinish() {
		gameObject.SetActive(false);
	}
}
