using UnityEngine;
using Holoville.HOTween;
using TMPro;

/// <summary>
/// Shows the slashes left.
/// </summary>
public class SlashCounter : MonoBehaviour
{
	public TextMeshPro label;

	private Vector3 baseScale;

	void Awake()
	{
		baseScale = transform.localScale;
	}

	public void SetSlash(int count, bool withAnimation)
	{
		label.text = count.ToString();

		if (withAnimation)
		{
			Pop(1.2f);
		}
	}

	/// <summary>
	/// A booster added slashes: the new count pops bigger.
	/// </summary>
	public void ChangeSlashWithBooster(int count)
	{
		label.text = count.ToString();
		Pop(1.4f);
	}

	private void Pop(float factor)
	{
		HOTween.Kill(transform);
		transform.localScale = baseScale;
		HOTween.To(transform, 0.15f, new TweenParms().Prop("localScale", baseScale * factor).Loops(2, LoopType.Yoyo));
	}
}
