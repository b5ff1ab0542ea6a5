using UnityEngine;
using Holoville.HOTween;
using TMPro;

/// <summary>
/// The bamboo-mode bar: besides the board left, a ribbon marks the target percent the board must
/// be cut down to.
/// </summary>
public class BambooBar : SliceBar
{
	public Transform ribbon;
	public TextMeshPro targetLabel;

	private float targetPercentage;

	public Vector3 ribbonPosition
	{
		get { return ribbon != null ? ribbon.position : transform.TransformPoint(new Vector3(GetX(targetPercentage), 0f, 0f)); }
	}

	public void SetTargetPercentage(float target)
	{
		targetPercentage = target;
		targetLabel.text = Mathf.RoundToInt(target * 100f) + "%";

		if (ribbon != null)
		{
			Vector3 position = ribbon.localPosition;
			position.x = GetX(target);
			ribbon.localPosition = position;
		}
	}

	/// <summary>
	/// A booster raised the target: the ribbon slides to it and pops.
	/// </summary>
	public void ChangeTargetPercentageWithBooster(float target)
	{
		targetPercentage = target;
		targetLabel.text = Mathf.RoundToInt(target * 100f) + "%";

		if (ribbon != null)
		{
			Vector3 position = ribbon.localPosition;
			position.x = GetX(target);
			Vector3 scale = ribbon.localScale;

			HOTween.To(ribbon, 0.4f, new TweenParms().Prop("localPosition", position).Ease(EaseType.EaseOutBack));
			HOTween.To(ribbon, 0.15f, new TweenParms().Prop("localScale", scale * 1.3f).Loops(2, LoopType.Yoyo).Delay(0.4f));
		}
	}
}
