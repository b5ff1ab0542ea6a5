/*
 * Shows and hides a level-mode button and its optional text label, either at once or through
 * HOTween animations. Awake hides both objects until Show is called. Show applies the lock state
 * and resets the icon colour, then slides the button in and scales the label up, switching each on
 * when its tween starts. Hide shrinks and fades them, and switches their objects off when the
 * tweens finish.
 */
using UnityEngine;
using Holoville.HOTween;

public class LevelModeButton : MonoBehaviour {

	[Header("Linked Objects")]
	public Button button;
	public TMPro.TextMeshPro label;

	[Header("Sprites")]
	public Sprite iconSpriteOn;
	public Sprite iconSpriteOff;

	private SpriteRenderer iconRenderer;
	/// <summary>
	/// Starts true, so the icon keeps its initial sprite until Unlocked(false) is called.
	/// </summary>
	private bool _isUnlocked = true;

	public bool isUnlocked {
		get { return _isUnlocked; }
	}

	public bool isActive {
		get { return button.isActive; }
		set { button.SetActive(value); }
	}

	private void Awake () {
		iconRenderer = button.gameObject.GetComponent<SpriteRenderer>();
		button.gameObject.SetActive(false);
		label.gameObject.SetActive(false);
	}

	public void SetText (string text) {
		if (string.IsNullOrEmpty(text)) {
			label.text = null;
			label.gameObject.SetActive(false);
		}
		else {
			label.gameObject.SetActive(true);
			label.text = text;
		}
	}

	public void Unlocked (bool unlocked) {
		if (unlocked == _isUnlocked) {
			return;
		}

		_isUnlocked = unlocked;

		if (unlocked) {
			iconRenderer.sprite = iconSpriteOn;
		}
		else if (iconSpriteOff != null) {
			iconRenderer.sprite = iconSpriteOff;
		}
	}

	public void Show (string text, bool unlocked, bool withAnimation = true) {
		Unlocked(unlocked);
		// Hide fades the icon alpha to 0, so full white is restored before each show.
		iconRenderer.color = Color.white;

		if (withAnimation) {
			// A From tween runs from the given value back to the current one: after a 1 second
			// delay the button slides in from 1 unit to the right. It is only switched on in
			// OnStart.
			HOTween.From(button.transform, 0.2f, new TweenParms().Delay(1f).OnStart(OnButtonShowAnimDidStart).Prop("localPosition", new Vector3(1f, 0f, 0f)).Ease(EaseType.EaseOutSine));

			if (!string.IsNullOrEmpty(text)) {
				// The text travels in the tween's OnStart parameters and is read back as
				// data.parms[0]. The label therefore appears 0.2 seconds after the button starts.
				HOTween.From(label.transform, 0.2f, new TweenParms().Delay(1.2f).OnStart(OnLabelShowAnimDidStart, text).Prop("localScale", Vector3.zero));
			}
			else {
				label.gameObject.SetActive(false);
			}
		}
		else {
			button.SetActive(true);
			button.gameObject.SetActive(true);
			button.transform.localPosition = Vector3.zero;
			button.transform.localScale = Vector3.one;
			SetText(text);
		}
	}

	private void OnButtonShowAnimDidStart (TweenEvent data) {
		button.SetActive(true);
		button.gameObject.SetActive(true);
		button.transform.localScale = Vector3.one;
	}

	private void OnLabelShowAnimDidStart (TweenEvent data) {
		SetText((string)data.parms[0]);
	}

	public void Hide (bool withAnimation = true) {
		button.SetActive(false);

		if (withAnimation) {
			HOTween.To(button.transform, 0.2f, new TweenParms().Delay(0.1f).Prop("localScale", new Vector3(0.3f, 0.3f, 1f)).OnComplete(OnButtonHideAnimDidFinish).Ease(EaseType.EaseOutExpo));
			HOTween.To(iconRenderer, 0.2f, new TweenParms().Delay(0.1f).Prop("color", new Color(1f, 1f, 1f, 0f)));

			if (label.gameObject.activeSelf) {
				HOTween.To(label.transform, 0.2f, new TweenParms().Delay(0.1f).OnComplete(OnLabelShowAnimDidFinish).Prop("localScale", Vector3.zero));
			}
		}
		else {
			button.gameObject.SetActive(false);
			label.gameObject.SetActive(false);
		}
	}

	private void OnButtonHideAnimDidFinish () {
		button.gameObject.SetActive(false);
	}

	private void OnLabelShowAnimDidFinish () {
		label.gameObject.SetActive(false);
		// The scale is reset to one so that the next animated Show, which scales From zero, ends
		// at full size.
		label.transform.localScale = Vector3.one;
	}
}
