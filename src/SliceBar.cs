using UnityEngine;
using Holoville.HOTween;
using TMPro;

/// <summary>
/// A bar across the top of the board showing a percentage: the board left (bamboo mode) or the
/// boss's life. The fill shrinks from the right, faster for a more powerful slice; the label shows
/// the percent. A game reset fills it again.
/// </summary>
public class SliceBar : MonoBehaviour
{
	/// <summary>
	/// The fill, a sprite one unit wide at scale 1, centred on the bar.
	/// </summary>
	public Transform fill;
	public TextMeshPro label;
	public float height = 0.4f;

	protected Vector2 _size;
	protected float percentage = 1f;

	public Vector2 size { get { return _size; } }

	public virtual void Init(float width)
	{
		_size = new Vector2(width, height);
		ShowPercentage(1f, 0f);
	}

	/// <summary>
	/// percentage is 0 to 1; slicePower (0 to 1) speeds up the fill's move.
	/// </summary>
	public void SetPercentage(float newPercentage, float slicePower)
	{
		ShowPercentage(newPercentage, Mathf.Lerp(0.6f, 0.2f, slicePower));
	}

	private void ShowPercentage(float newPercentage, float time)
	{
		percentage = Mathf.Clamp01(newPercentage);
		label.text = Mathf.CeilToInt(percentage * 100f) + "%";

		if (fill == null)
		{
			return;
		}

		Vector3 scale = fill.localScale;
		scale.x = _size.x * percentage;
		Vector3 position = fill.localPosition;
		position.x = (percentage - 1f) * _size.x * 0.5f;

		HOTween.Kill(fill);
		if (time > 0f)
		{
			HOTween.To(fill, time, new TweenParms().Prop("localScale", scale).Prop("localPosition", position).Ease(EaseType.EaseOutQuad));
		}
		else
		{
			fill.localScale = scale;
			fill.localPosition = position;
		}
	}

	/// <summary>
	/// Bar x (local) of a percentage, from -width/2 at 0 to width/2 at 1.
	/// </summary>
	protected float GetX(float value)
	{
		return (value - 0.5f) * _size.x;
	}

	private void OnGameReset()
	{
		ShowPercentage(1f, 0f);
	}

	protected virtual void OnEnable()
	{
		EventManager.OnGameReset += OnGameReset;
	}

	protected virtual void OnDisable()
	{
		EventManager.OnGameReset -= OnGameReset;
	}

	protected virtual void OnDestroy()
	{
		EventManager.OnGameReset -= OnGameReset;
	}
}
