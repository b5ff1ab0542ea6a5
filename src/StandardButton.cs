/*
 * Builds a themed button from a color type, a size, label text, a font size and an optional icon,
 * keeping the background sprite, collider, label material and layout in step. Each setter stores
 * its value, returns early if nothing changed, then calls refresh helpers. UpdateSprite picks the
 * background by name, UpdateIconAndTextPosition places the icon and label, and UpdateFontWidth
 * shrinks the text to fit the remaining width. Changing the type can force a size, since some
 * types have fewer sprites. Sprites and materials come from an AssetManager located the first time
 * one is needed. SetActive fades everything to half alpha, directly or by tween.
 */
using UnityEngine;
using TMPro;
using Holoville.HOTween;
using Holoville.HOTween.Core;

[ExecuteInEditMode]
public class StandardButton : Button {

	#region properties

	/// <summary>Big/Normal/Small/Mini</summary>
	[SerializeField]
	private ButtonSize _buttonSize = ButtonSize.Normal;
	
	/// <summary>Green/Blue/Red/Pruple/Off</summary>
	[SerializeField]
	private ButtonType _buttonType;

	[SerializeField]
	private string _text = string.Empty;

	[SerializeField]
	private float _fontSize = 3.2f;

	[SerializeField]
	private Sprite _iconSprite;

	[SerializeField]
	private float _iconScale = 1f;
	
	/// <summary>
	/// Not serialized. It starts white at every load, and SetActive compares against its alpha.
	/// </summary>
	private Color _color = Color.white;

	[SerializeField]
	private bool _useStencilBuffer = false;

	public enum ButtonType {
		Green,
		Blue,
		Red,
		Purple,
		Off
	}

	public enum ButtonSize {
		Big,
		Normal,
		Small,
		Mini
	}


	public ButtonType buttonType {
		get { return _buttonType; }
		set { SetButtonType(value); }
	}
	
	public ButtonSize buttonSize {
		get { return _buttonSize; }
		set { SetButtonSize(value); }
	}

	public string text {
		get { return _text; }
		set { SetText(value); }
	}

	public float fontSize {
		get { return _fontSize; }
		set { SetFontSize(value); }
	}

	public Sprite iconSprite {
		get { return _iconSprite; }
		set { SetIcon(value); }
	}

	public float iconScale {
		get { return _iconScale; }
		set { SetIconScale(value); }
	}


	public Color color {
		get { return _color; }
		set {
			_color = value;
			SetColor(value);
		}
	}

	public bool useStencilBuffer {
		get { return _useStencilBuffer; }
		set { SetUseStencilBuffer(value); }
	}

	#endregion

	#region resources

	Renderer labelRenderer;

	SpriteRenderer iconRenderer;

	private AssetManager assetManager;

	public SpriteRenderer bg;
	public TextMeshPro label;
	public GameObject icon;

	#endregion

	#region unity functions

	protected override void Awake() {
		base.Awake();
		// Setters that touch labelRenderer or iconRenderer rely on these cached references from
		// Awake.
		labelRenderer = label.GetComponent<Renderer>();
		iconRenderer = icon.GetComponent<SpriteRenderer>();
	}

	#endregion

	#region properties get/set functions 

	public void SetButtonType(ButtonType buttonType) {
		if (_buttonType == buttonType) {
			// no change
			return;
		}
		_buttonType = buttonType;
		
		if (assetManager == null) {
			assetManager = FindObjectOfType(typeof(AssetManager)) as AssetManager;
		}
		// For example, Green gives "ButtonFontGreen". GetLabelMaterialName adds "Stencil" when the
		// stencil buffer is in use.
		labelRenderer.material = assetManager.GetMaterial(GetLabelMaterialName());
		
		// The forced size change already refreshes the sprite and layout, but the refresh below
		// runs anyway to cover the cases where no size was forced.
		if (_buttonType == ButtonType.Purple) {
			// purple has the only small size so change to small size
			SetButtonSize(ButtonSize.Small);
		} else if (_buttonType == ButtonType.Blue && _buttonSize != ButtonSize.Normal && _buttonSize != ButtonSize.Small) {
			// blue has the only small and normal size so change to normal size
			SetButtonSize(ButtonSize.Normal);
		} else if (_buttonType == ButtonType.Off && _buttonSize != ButtonSize.Normal && _buttonSize != ButtonSize.Small) {
			// off has the only small and normal size so change to normal size
			SetButtonSize(ButtonSize.Normal);
		}

		// update sprite
		UpdateSprite();
		
		// check icon position
		UpdateIconAndTextPosition();
		UpdateFontWidth();
	}
	
	public void SetButtonSize(ButtonSize buttonSize) {
		if (_buttonSize == buttonSize) {
			// no change
			return;
		}
		
		_buttonSize = buttonSize;

		Vector2 size;
		// Collider sizes: Big 2.5 by 0.8, Normal 2.3, Small 1.6 and Mini 1.0, the last three all
		// 0.67 high.
		if (_buttonSize == ButtonSize.Big) {
			size = new Vector2(2.5f, 0.8f);
		} else if (_buttonSize == ButtonSize.Normal) {
			size = new Vector2(2.3f, 0.67f);
		} else if (_buttonSize == ButtonSize.Small) {
			size = new Vector2(1.6f, 0.67f);
		} else {
			// ButtonSize.Mini
			size = new Vector2(1f, 0.67f);
		}
		GetComponent<BoxCollider2D>().size = size;
		
		UpdateSprite();
		
		UpdateIconAndTextPosition();
		
		UpdateFontWidth();
	}
	
	public void SetText(string text) {
		if (_text == text) {
			// no change
			return;
		}
		
		_text = text;
		
		label.text = text;
		
		// The text is fitted before positioning, because position depends on the icon and button
		// width, not on the text size.
		UpdateFontWidth();
		
		UpdateIconAndTextPosition();
	}

	public void SetFontSize(float size) {
		if (_fontSize == size) {
			return;
		}
		
		_fontSize = size;
		
		// Font size is applied first, and UpdateFontWidth may then shrink it to fit.
		label.fontSize = size;

		UpdateFontWidth();
	}

	public void SetIcon(Sprite sprite) {
		if (_iconSprite == sprite) {
			return;
		}
		
		_iconSprite = sprite;
		
		// With an icon, the label is left-aligned and left-anchored, so its position marks where
		// the text starts beside the icon. Without one, the label is centered.
		if (sprite != null) {
			icon.SetActive(true);
			iconRenderer.sprite = sprite;
			label.alignment = TextAlignmentOptions.Left;
			label.textContainer.anchorPosition = TextContainerAnchors.Left;
		} else {
			icon.SetActive(false);
			iconRenderer.sprite = null;
			label.alignment = TextAlignmentOptions.Center;
			label.textContainer.anchorPosition = TextContainerAnchors.Middle;
		}
		
		UpdateIconAndTextPosition();
		
		UpdateFontWidth();
	}

	public void SetIconScale(float scale) {
		if (_iconScale == scale) {
			return;
		}
		
		_iconScale = scale;
		
		// Scaling changes the icon's bounds, which both layout helpers measure.
		icon.transform.localScale = new Vector3(scale, scale, 1f);

		UpdateIconAndTextPosition();
		
		UpdateFontWidth();
	}

	#endregion

	#region UI techniques functions

	/// <summary>
	/// Reviews the sprite asset by type and size
	/// </summary>
	private void UpdateSprite() {
		if (assetManager == null) {
			assetManager = FindObjectOfType(typeof(AssetManager)) as AssetManager;
		}
		string spriteName = null;
		Vector3 localScale = Vector3.one;
		// Green Normal reuses the big sprite at 0.9 scale. Other names are built from enum names,
		// for example Blue Small gives "ButtonBlueSmall".
		if (_buttonType == ButtonType.Green && _buttonSize == ButtonSize.Normal) {
			// special case
			spriteName = "ButtonGreenBig";
			localScale = new Vector3(0.9f, 0.9f, 1f);
		} else {
			spriteName = "Button" + _buttonType + _buttonSize;
		}
		Sprite sprite = assetManager.GetSprite(spriteName);
		// A missing sprite leaves the previous one in place, but the scale is still applied.
		if (sprite != null) {
			bg.sprite = sprite;
		}
		bg.transform.localScale = localScale;
	}

	/// <summary>
	/// Adjust text to fit the button bg space.
	/// </summary>
	private void UpdateFontWidth() {

		// Empty text has nothing to fit, so fitting is skipped.
		if (string.IsNullOrEmpty(this.text)) {
			return;
		}
		
		// calcurate text space width
		float horizontalWidth = 0f;

		// The padding kept on each side of the text, in local units.
		if (_buttonSize == ButtonSize.Big) {
			horizontalWidth = 0.3f;
		} else if (_buttonSize == ButtonSize.Normal) {
			horizontalWidth = 0.3f;
		} else if (_buttonSize == ButtonSize.Small) {
			horizontalWidth = 0.32f;
		} else if (_buttonSize == ButtonSize.Mini) {
			horizontalWidth = 0.32f;
		}

		float itemScale = transform.localScale.x;
		
		float buttonWidth = bg.bounds.size.x / itemScale;
		
		float maxWidth = 0f;
		if (_iconSprite == null) {
			// For example, a Normal button 2.3 wide with no icon allows 2.3 - 0.6 = 1.7.
			maxWidth = buttonWidth - horizontalWidth * 2f;
		} else {
			float iconWidth = iconRenderer.bounds.size.x / itemScale;
			// Only the right padding applies here, because the left is taken by the icon spacing.
			// For example, with width 2.3 and an icon 0.5 wide: 2.3 - 0.5 - 0.322 - 0.1 - 0.3 =
			// 1.078.
			maxWidth = buttonWidth - iconWidth - buttonWidth * defaultIconLeftSpaceRatio - defaultIconTextSpace - horizontalWidth;
		}

		Ixtefen.Utils.FitTextToWidth(label, maxWidth);
	}

	private const float defaultTextLabelX = 0.01f;

	private const float defaultTextLabelY = -0.01f;
	
	private const float defaultIconY = 0f;

	private const float defaultIconTextSpace = 0.1f;
	
	private const float defaultIconLeftSpaceRatio = 0.14f;
	
	/// <summary>
	/// If the button has an icon and text, the icon goes left with the text beside it; otherwise the content is centered.
	/// </summary>
	private void UpdateIconAndTextPosition() {
		
		// An icon with text goes to the left of the text. An icon alone is centered. Text alone
		// uses the default offsets.
		if (_iconSprite != null) {
			if(!string.IsNullOrEmpty(this.text)) {
				float itemScale = transform.localScale.x;
				float buttonWidth = bg.bounds.size.x / itemScale;
				float iconWidth = iconRenderer.bounds.size.x / itemScale;

				// icon position
				float iconPositionX = -(buttonWidth * 0.5f - buttonWidth * defaultIconLeftSpaceRatio - iconWidth * 0.5f);
				// For example, with width 2.3 and an icon 0.5 wide, the icon sits at x -0.578 and
				// the left-anchored label starts at -0.228.
				icon.transform.localPosition = new Vector3(iconPositionX, defaultIconY, -0.1f);
				// text position
				label.transform.localPosition = new Vector3(iconPositionX + iconWidth * 0.5f + defaultIconTextSpace, defaultTextLabelY, -0.1f);
			} else {
				// icon position
				icon.transform.localPosition = new Vector3(0f, defaultIconY, -0.1f);
			}
		} else {
			// text position
			label.transform.localPosition = new Vector3(defaultTextLabelX, defaultTextLabelY, -0.1f);
		}
	}

	#endregion

	#region fade and color functions

	public override Vector3 size {
		get {
			// Reports the background's world-space bounds.
			return bg.GetComponent<SpriteRenderer>().bounds.size;
		}
	}

	public void SetActive(bool active, bool changeAlpha, bool withAnimation) {
		// handle button state
		SetActive(active);
		// Does nothing further when the alpha already matches the active state.
		if (_color.a != (active ? 1f : 0.5f)) {
			float alpha = active ? 1f : 0.5f;
			if (withAnimation) {
				// The tween drives the color property, whose setter applies each step. OnUpdate
				// also re-applies _color to the label, background and icon.
				HOTween.To(this, 0.35f, new TweenParms().Prop("color", new Color(_color.r, _color.g, _color.b, alpha)).OnUpdate(UpdateColor));
			} else {
				_color.a = alpha;
				SetColor(_color);
			}
		}
	}

	void UpdateColor() {
		SetColor(_color);
	}

	public void SetColor(Color c) {	
		// Label, background and icon always share one color.
		label.color = bg.color = iconRenderer.color = c;
	}

	#endregion

	#region other functions

	/// <summary>
	/// Switches the label, icon and background between stencil and default materials.
	/// </summary>
	private void SetUseStencilBuffer(bool use) {
		if (_useStencilBuffer == use) {
			// no change
			return;
		}
		_useStencilBuffer = use;

		// reapply material
		if (assetManager == null) {
			assetManager = FindObjectOfType(typeof(AssetManager)) as AssetManager;
		}
		labelRenderer.material = assetManager.GetMaterial(GetLabelMaterialName());
		
		Material iconMaterial = _useStencilBuffer ? assetManager.GetMaterial("SpriteStencil") : assetManager.GetMaterial("SpriteDefault");
		iconRenderer.material = bg.material = iconMaterial;
	}

	private string GetLabelMaterialName() {
		string materialName = "ButtonFont" + _buttonType;
		if (_useStencilBuffer) {
			materialName += "Stencil";
		}
		return materialName;
	}

	#endregion
}
