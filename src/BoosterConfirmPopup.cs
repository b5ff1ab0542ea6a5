/*
 * Shows a confirmation panel at the bottom of the screen for a chosen booster, sliding it up with
 * a small overshoot and back down with HOTween tweens. A four-state status records which phase the
 * panel is in, so Show and Hide calls made during or after the matching move are ignored. Button
 * presses reach the board only while the panel is fully Visible, and they pass along the booster
 * type that Show stored. Init must run first: it stores the board that receives Ok and Cancel,
 * stretches the background to the given width and spreads the two buttons around the icon. The two
 * static events are shared by every instance and fire when showing starts and when hiding
 * finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class BoosterConfirmPopup : MonoBehaviour
{	
	#region Event Handler Definitions
	public delegate void ConfirmPopupAction();
	#endregion
	
	#region Events
	public static event ConfirmPopupAction OnPopupWillVisible;
	public static event ConfirmPopupAction OnPopupInvisible;
	#endregion
	
	public enum ConfirmPopupStatus
	{
		WillVisible,
		Visible,
		WillInvisible,
		Invisible
	}
	
	private const float bgHeight = 1.69f;
	
	private GameBoard gameBoard;
	
	#region Class Members
	
	#region Linked Objects
	#region Basic Popup
	[Header("Linked Objects")]
	public GameObject popup;
	public SpriteRenderer icon;
	#endregion
	
	#region Buttons
	public StandardButton buttonOk;
	public StandardButton buttonCancel;
	#endregion
	
	#region BG
	public GameObject bg;
	#endregion
	
	#endregion
	
	#region Popup Attributes
	private static Dictionary<string, int> so;
	private ConfirmPopupStatus _status = ConfirmPopupStatus.Invisible;
	private BoosterType _boosterType;
	private Vector3 visiblePos;
	private Vector3 invisiblePos;
	#endregion
	
	#region Other Attributes
	private bool _isInputEnabled = true;
	/// <summary>
	/// Extra downward shift, applied only to the visible resting position.
	/// </summary>
	private float bottomOffset = 0.3f;
	#endregion
	
	#endregion
	
	#region Properties
	public ConfirmPopupStatus status
	{
		get
		{
			return _status;
		}
	}
	
	public BoosterType boosterType
	{
		get
		{
			return _boosterType;
		}
	}	
	#endregion
	
	#region Functions
	
	#region Unity Lifecycle Events
	void Awake()
	{	
		// With orthoScreenHeight 10 this gives y = -(5 - 0.7605) - 0.3 = -4.5395, just above the
		// bottom edge.
		visiblePos = new Vector3(transform.position.x, -(Device.orthoScreenHeight * 0.5f - 0.7605f) - bottomOffset, transform.position.z);
		// With orthoScreenHeight 10 this gives y = -5.845, below the bottom edge, so the panel
		// starts hidden.
		invisiblePos = new Vector3(transform.position.x, -(Device.orthoScreenHeight * 0.5f + 0.845f), transform.position.z);
		
		_status = ConfirmPopupStatus.Invisible;
		transform.position = invisiblePos;
		// The panel stays inactive until OnWillVisible turns it on.
		popup.SetActive(false);
		
		buttonOk.text = I2.Loc.LocalizationManager.GetTermTranslation("BUTTON/OK");
		buttonCancel.text = I2.Loc.LocalizationManager.GetTermTranslation("BUTTON/CANCEL");
	}
	#endregion
	
	#region ConfirmPopup Functions	
	// Popup Initializer
	public void Init(GameBoard aGameBoard, float width)
	{
		gameBoard = aGameBoard;
		
		SetWidth(width);
	}

	// Show Popup
	public void Show(BoosterType type)
	{
		// Guard against a second Show during the slide-up or while the panel is already shown.
		if (_status == ConfirmPopupStatus.WillVisible || _status == ConfirmPopupStatus.Visible)
		{
			return;
		}
		
		_boosterType = type;
		
		// fire event
		OnWillVisible();
		
		// The panel rises 0.1 above its resting point in 0.2s and then settles back in 0.15s; the
		// sequence's OnComplete sets Visible, and only then do the buttons respond.
		Tweener tweenUp = HOTween.To(popup.transform, 0.2f, new TweenParms().Prop("position", new Vector3(visiblePos.x, visiblePos.y + 0.1f, visiblePos.z)).Ease(EaseType.EaseOutSine));
		Tweener tweenDown = HOTween.To(popup.transform, 0.15f, new TweenParms().Prop("position", visiblePos).Ease(EaseType.EaseInOutSine));
		
		Sequence s = new Sequence(new SequenceParms().OnComplete(OnVisible));
        s.Append(tweenUp);
        s.Append(tweenDown);
        s.Play();		
	}
	
	public void Hide()
	{
		// A Hide may interrupt a show that is still in WillVisible.
		if ((_status == ConfirmPopupStatus.WillInvisible) || (_status == ConfirmPopupStatus.Invisible))
		{
			return;
		}
		
		// fire event
		OnWillInvisible();
		
		// Stops the tweens on popup.transform so an unfinished slide-up does not keep pushing the
		// panel upward during the slide-down.
		HOTween.Kill(popup.transform);
				
		HOTween.To(popup.transform, 0.3f, new TweenParms().Prop("position", invisiblePos).Ease(EaseType.EaseInBack).OnComplete(OnInvisible));
	}
	
	public void SetInputEnabled(bool enabled)
	{
		// Button states are only written when the value actually changes.
		if (_isInputEnabled != enabled)
		{
			_isInputEnabled = enabled;
			
			buttonOk.isActive = enabled;
			buttonCancel.isActive = enabled;
		}
	}
	
	private void SetWidth(float width)
	{
		float edgeOffset = 0.2f;
		float buttonOffset = 2.2f;
		Transform t = null;
				
		// BG
		t = bg.transform;
		Vector3 s = t.localScale;
		// Scales the background so its sprite spans the full width; a sprite 2 units wide and a
		// width of 8 give a scale of 4.
		s.x = width / (bg.GetComponent<SpriteRenderer>().sprite.bounds.size.x);		
		t.localScale = s;
		
		// Buttons
		float iconWidth = icon.sprite.bounds.size.x * icon.transform.localScale.x;
		// Worked example: width 8, s.x 4, iconWidth 1 gives centerOffset (4 - 0.8 - 0.5 - 2.2) *
		// 0.4 = 0.2 and buttonPosX 0.2 + 0.5 + 1.1 = 1.8, so Cancel sits at -1.8 and Ok at +1.8.
		float centerOffset = ((width * 0.5f) - (edgeOffset * s.x) - (iconWidth * 0.5f) - buttonOffset) * 0.4f;
		float buttonPosX = centerOffset + (iconWidth * 0.5f) + (buttonOffset * 0.5f);
		
		t = buttonCancel.transform;
		Vector3 newPos = t.localPosition;
		newPos.x = -buttonPosX;
		t.localPosition = newPos;
		
		t = buttonOk.transform;
		newPos = t.localPosition;
		newPos.x = buttonPosX;
		t.localPosition = newPos;
	}

	#endregion
	#region Custom Events
	private void OnWillVisible()
	{		
		_status = ConfirmPopupStatus.WillVisible;
		
		// The panel is turned on before the tween starts, so the slide-up is visible.
		popup.SetActive(true);
		
		if (OnPopupWillVisible != null)
		{
			OnPopupWillVisible();
		}
	}
	
	private void OnVisible()
	{
        _status = ConfirmPopupStatus.Visible;
    }
	
	private void OnWillInvisible()
	{
		_status = ConfirmPopupStatus.WillInvisible;
	}
	
	private void OnInvisible()
	{
		_status = ConfirmPopupStatus.Invisible;
		
		// The panel is turned off only after the slide-down finishes.
		popup.SetActive(false);
		
		if (OnPopupInvisible != null)
		{
			OnPopupInvisible();
		}
	}
	#endregion
	
	#region Button Events
	private void On_ButtonUp(Button button)
	{
		// Presses are ignored while the panel is moving or hidden, so a half-shown panel cannot
		// confirm or cancel.
		if (_status != ConfirmPopupStatus.Visible)
		{
			return;
		}
		
		// Button names other than Ok and Cancel are ignored.
		switch (button.buttonName)
		{
			case "Ok":
				gameBoard.OnConfirmPopupOkButtonPressed(boosterType);
				
				break;
			case "Cancel":
				gameBoard.OnConfirmPopupCancelButtonPressed(boosterType);
				
				break;
		}
	}
	#endregion
	#endregion
}
