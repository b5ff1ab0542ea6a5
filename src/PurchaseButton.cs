/*
 * Shows a purchase button on a background sprite, with a price label, a coin icon and optional
 * text, and repositions these parts whenever a setting changes. Most public properties forward to
 * Set methods. These return early when the value is unchanged, otherwise update a label, sprite or
 * flag, and then call UpdatePositions. UpdatePositions recomputes local x positions from the
 * background width, the margins and the measured price width. The textVisible flag decides whether
 * the price block is pinned right beside the text or centered. SetActive dims every part to half
 * alpha, either directly or through HOTween tweens.
 */
using UnityEngine;
using TMPro;
using Holoville.HOTween;

[ExecuteInEditMode]
public class PurchaseButton : Button {

	#region properties

	[SerializeField]
	private ButtonSize _buttonSize;

	[SerializeField]
	private CoinType _coinType = CoinType.Hard;

	[SerializeField]
	private int _price;

	[SerializeField]
	private bool _useFreeText = true;

	[SerializeField]
	private string _text;

	[SerializeField]
	private float _contentLeftMargin;

	[SerializeField]
	private float _contentRightMargin;

	[SerializeField]
	private float _priceCoinSpace = 0.01f;

	[SerializeField]
	private float _textPriceSpace = 0.025f;

	[SerializeField]
	private bool _centerContent = true;

	/// <summary>
	/// Only the alpha of this value is used, by SetActive. It starts white, so a first
	/// SetActive(true) finds alpha already 1 and returns after the base call.
	/// </summary>
	private Color color = Color.white;

	/// <summary>
	/// Starts false whatever the label's actual state, and only SetText changes it. UpdatePositions
	/// therefore treats the text as hidden until SetText shows it.
	/// </summary>
	private bool textVisible;

	public enum ButtonSize {
		Normal,
		Small
	}
	
	public ButtonSize buttonSize {
		get { return _buttonSize; }
		set { SetButtonSize(value); }
	}

	public CoinType coinType {
		get { return _coinType; }
		set { SetCoinType(value); }
	}

	public int price {
		get { return _price; }
		set { SetPrice(value); }
	}

	public bool useFreeText {
		get { return _useFreeText; }
		set { SetUseFreeText(value); }
	}

	public string text {
		get { return _text; }
		set { SetText(value); }
	}

	public float contentLeftMargin {
		get { return _contentLeftMargin; }
		set {
			if (_contentLeftMargin != value) {
				_contentLeftMargin = value;
				UpdatePositions();
			}
		}
	}

	public float contentRightMargin {
		get { return _contentRightMargin; }
		set {
			if (_contentRightMargin != value) {
				_contentRightMargin = value;
				UpdatePositions();
			}
		}
	}

	public float priceCoinSpace {
		get { return _priceCoinSpace; }
		set {
			if (_priceCoinSpace != value) {
				_priceCoinSpace = value;
				UpdatePositions();
			}
		}
	}

	public float textPriceSpace {
		get { return _textPriceSpace; }
		set {
			if (_textPriceSpace != value) {
				_textPriceSpace = value;
				UpdatePositions();
			}
		}
	}

	public bool centerContent {
		get { return _centerContent; }
		set {
			if (_centerContent != value) {
				_centerContent = value;
				UpdatePositions();
			}
		}
	}

	#endregion

	#region resources

	public SpriteRenderer coinIcon;

	public TextMeshPro priceLabel;

	public TextMeshPro textLabel;

	public SpriteRenderer bg;

	private AssetManager _assetManager;
	
	/// <summary>
	/// Searches the scene on first access and caches the result. If no AssetManager exists, every
	/// access searches again and yields null.
	/// </summary>
	private AssetManager assetManager {
		get {
			if (_assetManager == null) {
				_assetManager = FindObjectOfType(typeof(AssetManager)) as AssetManager;
			}
			return _assetManager;
		}
	}
	
	#endregion

	#region set properties functions

	public void SetText(string text) {
		// Because of this check, setting text equal to the serialized _text never updates
		// textVisible or the label.
		if (text == _text) {
			// no change
			return;
		}

		// Null and empty both hide the label. Visibility and layout are recomputed only when the
		// visible state actually flips.
		if (text != null && text != string.Empty) {
			// display text label
			if (!textVisible) {
				textLabel.gameObject.SetActive(true);
				textVisible = true;
				UpdatePositions();
			}
		} else {
			//hide
			if (textVisible) {
				textLabel.gameObject.SetActive(false);
				textVisible = false;
				UpdatePositions();
			}
		}
		_text = text;
		// The text is wrapped in a TextMeshPro color tag. Null text yields just the tags.
		textLabel.text = "<#0c5d14>" + text + "</color>";		
	}

	public void SetPrice(int price) {
		if (price == _price) {
			// no change
			return;
		}
		_price = price;
		SetPriceLabel(price);
	}

	private void SetPriceLabel(int price) {
		// A price of 0 with useFreeText shows "FREE" with no coin, and UpdatePositions then
		// centers the label. Any other value, negatives included, is shown as a plain number with
		// the coin.
		if (price == 0 && _useFreeText) {
			coinIcon.gameObject.SetActive(false);
			priceLabel.text = "FREE";
		} else {
			coinIcon.gameObject.SetActive(true);
			priceLabel.text = price.ToString();
		}
		UpdatePositions();
	}

	public void SetUseFreeText(bool use) {
		if (_useFreeText == use) {
			return;
		}
		_useFreeText = use;
		// Re-renders the stored price, so toggling the flag immediately switches between "FREE"
		// and "0".
		SetPriceLabel(price);
	}

	public void SetPrice(int price, CoinType coinType) {
		SetPrice(price);
		SetCoinType(coinType);
	}

	public void SetPrice(InGameItemCost cost) {
		SetPrice(cost.cost);
		SetCoinType(cost.coinType);
	}

	public void SetCoinType(CoinType coinType) {
		if (_coinType == coinType) {
			// no change
			return;
		}
		_coinType = coinType;
		// Only the sprite changes, with no relayout, because the layout uses the constant
		// coinIconWidth rather than the sprite's size.
		coinIcon.sprite = coinType == CoinType.Soft ? assetManager.GetSprite("Soft Coin Icon") : assetManager.GetSprite("Hard Coin Icon");
	}

	public void SetButtonSize(ButtonSize buttonSize) {
		if (_buttonSize == buttonSize) {
			// no change
			return;
		}
		_buttonSize = buttonSize;
		// Normal reuses the big green sprite scaled to 0.9, while Small uses its own sprite at
		// scale 1.
		if (_buttonSize == ButtonSize.Normal) {
			bg.sprite = assetManager.GetSprite("ButtonGreenBig");
			bg.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
			priceLabel.fontSize = 4.3f;
		} else {
			bg.sprite = assetManager.GetSprite("ButtonGreenSmall");
			bg.transform.localScale = new Vector3(1f, 1f, 1f);
			priceLabel.fontSize = 4f;
		}

		Vector2 size;
		if (_buttonSize == ButtonSize.Normal) {
			size = new Vector2(2.3f, 0.67f);
		} else {
			size = new Vector2(1.6f, 0.67f);
		}
		// Keeps the touch area matched to the chosen background size.
		GetComponent<BoxCollider2D>().size = size;
		UpdatePositions();
	}

	#endregion

	private const float defaultIconY = 0f;

	private const float defaultPriceLabelY = -0.036f;

	private const float defaultTextLabelY = 0f;

	private const float coinIconWidth = 0.5f;

	private const float coinIconShadowWidth = 0.08f;

	void UpdatePositions() {
		// True unless "FREE" is displayed. For example, with a price width of 0.3 and
		// priceCoinSpace 0.01, the centered case gives totalPriceLabelWidth 0.73, coin x 0.195 and
		// price x -0.175.
		if (!_useFreeText || _price != 0) {
			// position price label and coin logo
			float priceLabelWidth = Ixtefen.Utils.GetTextWidth(priceLabel, true);
			float totalPriceLabelWidth = coinIconWidth - coinIconShadowWidth + priceLabelWidth + priceCoinSpace;
			// Renderer bounds are in world units, so dividing by the button's x scale converts the
			// width to this object's local units.
			float buttonWidth = bg.bounds.size.x / transform.localScale.x;
			float buttonLeft = -buttonWidth * 0.5f + _contentLeftMargin;
			float buttonRight = buttonWidth * 0.5f - _contentRightMargin;
			Vector3 coinIconPosition;
			// With text shown, or centering off, the coin sits against the right content edge and
			// the price extends left of it.
			if (textVisible || !centerContent) {
				coinIconPosition = new Vector3(buttonRight - 0.25f + coinIconShadowWidth, defaultIconY, -0.1f);
			} else {
				coinIconPosition = new Vector3(totalPriceLabelWidth * 0.5f - 0.25f + coinIconShadowWidth, defaultIconY, -0.1f);
			}
			coinIcon.transform.localPosition = coinIconPosition;
			// 0.21 is the offset from the coin's center to its left side, used before subtracting
			// half the price width and the gap.
			priceLabel.transform.localPosition = new Vector3(coinIconPosition.x - 0.21f - priceLabelWidth * 0.5f - priceCoinSpace, defaultPriceLabelY, -0.1f);

			if (textVisible) {
				// Whatever width remains after the margins, the price block and the gap goes to
				// the text. The text is then centered in that area, shifted half a gap left.
				float textLabelAreaWidth = buttonWidth - _contentLeftMargin - _contentRightMargin - totalPriceLabelWidth - textPriceSpace;
				Vector3 textLabelPosition = new Vector3(buttonLeft + textLabelAreaWidth * 0.5f - textPriceSpace * 0.5f, defaultTextLabelY, -0.1f);	
				textLabel.transform.localPosition = textLabelPosition;

				// The container width limits the text to the computed area. It is skipped when the
				// label has no container.
				if (textLabel.textContainer != null) {
					textLabel.textContainer.width = textLabelAreaWidth;
				}
			}
		} else {
			// center the price label
			priceLabel.transform.localPosition = new Vector3(0f, defaultPriceLabelY, -0.1f);
		}
	}

	#region fade and color functions

	/// <summary>
	/// The base SetActive always runs first. Colors are touched only when the target alpha, 1 or
	/// 0.5, differs from the stored one.
	/// </summary>
	public void SetActive(bool active, bool changeSprite, bool withAnimation) {
		// handle button state
		SetActive(active);

		float alpha = active ? 1f : 0.5f;
		if (color.a == alpha) {
			return;
		}
		color.a = alpha;
		if (withAnimation) {
			// Each part's color tweens over 0.35 seconds to the same target color.
			HOTween.To(bg, 0.35f, new TweenParms().Prop("color", color));
			HOTween.To(coinIcon, 0.35f, new TweenParms().Prop("color", color));
			HOTween.To(priceLabel, 0.35f, new TweenParms().Prop("color", color));
			HOTween.To(textLabel, 0.35f, new TweenParms().Prop("color", color));
		} else {
			bg.color = color;
			coinIcon.color = color;
			priceLabel.color = color;
			textLabel.color = color;
		}
	}

	#endregion

}
