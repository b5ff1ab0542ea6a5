/*
 * Draws the badge on a booster button. A positive count is shown as a number; zero or a negative
 * count shows either a "+" purchase badge or a blank soft-coin badge, depending on the soft-coin
 * flag. Both properties route through their setter methods, and changing the flag redraws the
 * badge from the stored count.
 */
using TMPro;
using UnityEngine;

public class BoosterButtonBadge : MonoBehaviour
{
	[Header("Linked Objects")]
	public SpriteRenderer bgRenderer;

	public TextMeshPro    label;

	[Header("Sprites")]
	public Sprite         numberBgSprite;

	public Sprite         purchaseBgSprite;

	public Sprite         softCoinBgSprite;

	private int           _number         = 0;
	private bool          _usesSoftCoin   = false;

	public int number
	{
		get
		{
			return _number;
		}
		set
		{
			SetNumber(value);
		}
	}

	public bool usesSoftCoin
	{
		get
		{
			return _usesSoftCoin;
		}
		set
		{
			UseSoftCoin(value);
		}
	}

	public void UseSoftCoin(bool use)
	{
		// An unchanged flag skips the redraw.
		if (use != _usesSoftCoin)
		{
			_usesSoftCoin = use;

			UpdateNumber();
		}
	}

	public void SetNumber(int number)
	{
		_number = number;

		// Every SetNumber call reactivates the badge, even after Hide.
		gameObject.SetActive(true);

		if (number > 0)
		{
			label.text = number.ToString();
			label.fontSize = 4.6f;
			label.transform.localPosition = new Vector3(0f, -0.022f, -0.1f);
			bgRenderer.sprite = numberBgSprite;

			return;
		}

		if (!_usesSoftCoin)
		{
			label.text = "+";
			label.fontSize = 9f;
			label.transform.localPosition = new Vector3(0.015f, 0.038f, -0.1f);
			bgRenderer.sprite = purchaseBgSprite;
		}
		else
		{
			label.text = string.Empty;
			bgRenderer.sprite = softCoinBgSprite;
		}
	}

	private void UpdateNumber()
	{
		SetNumber(_number);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Reset()
	{
		// Clearing the flag first means SetNumber(0) ends on the "+" purchase badge.
		UseSoftCoin(false);
		SetNumber(0);
	}
}
