/*
 * Turns a sprite into a touch button driven by EasyTouch gestures. A touch starting on the object
 * presses it, a held finger can swipe in or out, and lifting the finger releases it. Press and
 * release are reported either through static events shared by every instance, or as Unity messages
 * sent to receiverGameObject, optionally under custom method names. buttonFingerIndex ties a press
 * to one finger, and _buttonState moves Down, then Up, then back to None on the next Update.
 * isActive swaps the sprite or halves its alpha, and changeSprite shows activeSprite while
 * pressed. Gesture handlers are subscribed in OnEnable and removed in OnDisable and OnDestroy.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteButton : MonoBehaviour {
	
	/// <summary>
	/// The button name.
	/// </summary>
	public string buttonName = "Button";

	/// <summary>
	/// isSwipeIn lets a finger already on screen press the button by sliding onto it. isSwipeOut
	/// cancels a press, without an up event, when the finger slides off.
	/// </summary>
	public bool isSwipeIn;
	public bool isSwipeOut;
	/// <summary>
	/// Only Event makes RaiseEvent report anything. With Include, presses change state and sprites
	/// but notify nobody.
	/// </summary>
	public InteractionType interaction;
	/// <summary>
	/// true : broadcast message to the receiver object
	/// false : handle events by delegates
	/// </summary>
	public bool useBroadcast;
	public GameObject receiverGameObject;
	public Broadcast messageMode;

	/// <summary>
	/// The custom method names apply only in broadcast mode, and only when this flag is set and the
	/// name is not empty.
	/// </summary>
	public bool useSpecificalMethod;
	public string downMethodName;
	public string upMethodName;
	
	private enum MessageName {
		On_ButtonDown,
		On_ButtonUp
	}

	public enum ButtonState {Down, Up, None};
	
	private ButtonState _buttonState = ButtonState.None;

	/// <summary>
	/// The active.
	/// </summary>
	[SerializeField]
	private bool _isActive = true;

	/// <summary>
	/// Intercation mode for raising the event (send message to receiver or through delegate)
	/// </summary>
	public enum InteractionType {Event, Include};

	/// <summary>
	/// Broadcast message type for raising the event.
	/// </summary>
	public enum Broadcast{SendMessage, SendMessageUpwards, BroadcastMessage};
	
	/// <summary>
	/// Button down/up events
	/// Callback : void On_ButtonDown(SpriteButton) and void On_ButtonUp(SpriteButton)
	/// </summary>
	public delegate void ButtonDownHandler (SpriteButton button);
	/// <summary>
	/// Static, so handlers receive presses from every SpriteButton and must check the button
	/// argument.
	/// </summary>
	public static event ButtonDownHandler On_ButtonDown;
	
	public delegate void ButtonUpHandler (SpriteButton button);
	public static event ButtonUpHandler On_ButtonUp;

	#region transparent version settings	
	
	/// <summary>
	/// Consulted only when useSpriteForDeactive is false.
	/// </summary>
	public bool transparentWhenDeactive = true;
	
	[SerializeField]
	public bool changeSprite;

	[SerializeField]
	private Sprite _normalSprite;

	public Sprite activeSprite;


	[SerializeField]
	private Sprite _deactiveSprite;

	public bool useSpriteForDeactive;

	/// <summary>
	/// Together with currentSpriteColor, caches what ChangeSprite last applied, so unchanged values
	/// are not rewritten. Start seeds it from the renderer.
	/// </summary>
	private Sprite currentSprite;

	private SpriteRenderer spriteRenderer;
	
	[SerializeField]
	private Color _normalSpriteColor = Color.white;

	public Color activeSpriteColor = Color.white;

	[SerializeField]
	private Color _deactiveSpriteColor = Color.white;

	/// <summary> Index of the finger pressing the button, -1 if none </summary>
	private int buttonFingerIndex = -1;

	private Color currentSpriteColor = Color.white;

	#endregion

	#region properties
	
	/// <summary>
	/// Deactivating either shows deactiveSprite or, with transparency, halves normalSpriteColor's
	/// alpha (1 becomes 0.5). Reactivating restores normalSprite or normalSpriteColor. With neither
	/// option set, only the flag changes.
	/// </summary>
	public bool isActive {
		get { return _isActive; }
		set {
			// is changed
			if (value != _isActive) {
				_isActive = value;
				
				if(useSpriteForDeactive) {
					GetComponent<SpriteRenderer>().sprite = value ? _normalSprite : deactiveSprite;
				}
				else{
					if( transparentWhenDeactive ){
						GetComponent<SpriteRenderer>().color = value ? normalSpriteColor : new Color(normalSpriteColor.r, normalSpriteColor.g, normalSpriteColor.b, normalSpriteColor.a * 0.5f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Read-only. Up remains visible until this component's next Update.
	/// </summary>
	public ButtonState buttonState {
		get { return _buttonState; }
	}

	/// <summary>
	/// Applied to the renderer at once only while active. Otherwise it takes effect on the next
	/// activation or release.
	/// </summary>
	public Sprite normalSprite {
		get { return _normalSprite; }
		set {
			if (_normalSprite != value) {
				_normalSprite = value;
				if (_isActive) {
					// update normal sprite
					GetComponent<SpriteRenderer>().sprite = value;
				}
			}
			
		}
	}

	public Sprite deactiveSprite {
		get { return _deactiveSprite; }
		set {
			if (_deactiveSprite != value) {
				_deactiveSprite = value;
				if (!_isActive) {
					// update deactive sprite
					GetComponent<SpriteRenderer>().sprite = value;
				}
			}
			
		}
	}

	public Color normalSpriteColor {
		get { return _normalSpriteColor; }
		set { 
			if (_normalSpriteColor != value) {
				_normalSpriteColor = value;
				if (_isActive) {
					// update normal sprite
					GetComponent<SpriteRenderer>().color = value;
				}
			}
		}
	}

	public Color deactiveSpriteColor {
		get { return _deactiveSpriteColor; }
		set { 
			if (_deactiveSpriteColor != value) {
				_deactiveSpriteColor = value;
				if (!_isActive) {
					// update deactive sprite
					GetComponent<SpriteRenderer>().color = value;
				}
			}
		}
	}

	#endregion

	#region unity functions 

	private void Awake() {
		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	/// <summary>
	/// Relies on Awake having cached spriteRenderer.
	/// </summary>
	void Start () {
		currentSprite = spriteRenderer.sprite;
		currentSpriteColor = spriteRenderer.color;

		_buttonState = ButtonState.None;
		buttonFingerIndex = -1;
	}
	
	/// <summary>
	/// Turns the one-off Up state back into idle.
	/// </summary>
	void Update () {
		if (_buttonState == ButtonState.Up) {
			_buttonState = ButtonState.None;
		}
	}

	/// <summary>
	/// Default method names come from the enum names, so receivers implement On_ButtonDown or
	/// On_ButtonUp.
	/// </summary>
	private void RaiseEvent(MessageName msg){
		if(this.interaction == InteractionType.Event){
			if(useBroadcast == false){
				switch( msg ){
				case MessageName.On_ButtonDown:
					if(On_ButtonDown != null) On_ButtonDown(this);
					break;
					
				case MessageName.On_ButtonUp:
					if(On_ButtonUp != null) On_ButtonUp(this);
					break;
				}
			}
			else{
				string methodName = msg.ToString();

				if(msg == MessageName.On_ButtonDown && downMethodName != string.Empty  && useSpecificalMethod){
					methodName = downMethodName;
				}

				if(msg == MessageName.On_ButtonUp && upMethodName != string.Empty && useSpecificalMethod){
					methodName = upMethodName;
				}

				if(receiverGameObject != null){
					switch( messageMode ){
					case Broadcast.BroadcastMessage:
						// DontRequireReceiver makes a missing method silently ignored rather than
						// logged.
						receiverGameObject.BroadcastMessage(methodName , this, SendMessageOptions.DontRequireReceiver);
						break;
						
					case Broadcast.SendMessage:
						receiverGameObject.SendMessage(methodName , this, SendMessageOptions.DontRequireReceiver);
						break;
						
					case Broadcast.SendMessageUpwards:
						receiverGameObject.SendMessageUpwards(methodName , this, SendMessageOptions.DontRequireReceiver);
						break;
					}
				}
				else{
					Debug.LogError("Button : " + this.buttonName + " : you must setup receiver gameobject");
				}
			}
		}
	}
	
	#region private functions

	/// <summary>
	/// A null sprite skips the whole change, color included.
	/// </summary>
	private void ChangeSprite(Sprite sprite, Color color) {
		if (sprite == null) {
			return;
		}
		if (currentSprite != sprite) {
			spriteRenderer.sprite = currentSprite = sprite;
		}
		if (currentSpriteColor != color) {
			spriteRenderer.color = currentSpriteColor = color;
		}
	}
	
	#endregion

	#region easytouch events
	private void OnEnable() {
		// Registered only while enabled, so disabled buttons ignore all gestures.
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchDown += On_TouchDown;
		EasyTouch.On_TouchUp += On_TouchUp;
	}
	
	private void OnDisable() {
		UnsubscribeEvent();
	}

	private void OnDestroy() {
		UnsubscribeEvent();
	}

	/// <summary>
	/// Called from both OnDisable and OnDestroy. Removing a handler that is not registered has no
	/// effect on a C# event.
	/// </summary>
	private void UnsubscribeEvent() {
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;
	}

	/// <summary>
	/// Inactive buttons ignore presses. Otherwise the finger is recorded only when it starts on
	/// this object.
	/// </summary>
	private void On_TouchStart(Gesture gesture) {
		if (!_isActive) {
			return;
		}
		if (gesture.GetCurrentPickedObject() == gameObject) {
			buttonFingerIndex = gesture.fingerIndex;
			_buttonState = ButtonState.Down;

			if(changeSprite){
				ChangeSprite(activeSprite, activeSpriteColor);	
			}

			RaiseEvent(MessageName.On_ButtonDown);
		}

	}

	private void On_TouchDown(Gesture gesture) {

		if (!_isActive) {
			return;
		}

		// Handles the finger that pressed this button, or any finger while swipe-in is enabled and
		// the button is idle.
		if (gesture.fingerIndex == buttonFingerIndex || (this.isSwipeIn && this._buttonState == ButtonState.None)) {

			if (isSwipeIn || isSwipeOut) {

				GameObject currentObject = EasyTouch.GetCurrentPickedObject(gesture.fingerIndex);

				// Swiping off clears the finger, so the later touch up no longer matches and no up
				// event is raised.
				if (isSwipeOut && currentObject != gameObject){
					buttonFingerIndex = -1;
					_buttonState = ButtonState.None;
					if(changeSprite){
						ChangeSprite(_normalSprite, normalSpriteColor);
					}
				}
				else if (isSwipeIn && currentObject == gameObject) {
					// A finger sliding onto the button adopts it exactly like a fresh press.
					buttonFingerIndex = gesture.fingerIndex;
					_buttonState = ButtonState.Down;

					if(changeSprite){
						ChangeSprite(activeSprite, activeSpriteColor);	
					}
					
					RaiseEvent(MessageName.On_ButtonDown);
				}
			}
		}
	}
	
	private void On_TouchUp(Gesture gesture) {
		if (gesture.fingerIndex == buttonFingerIndex) {
			// The up event fires only for an active button whose finger is still over it. The
			// state still becomes Up either way.
			if (_isActive && gesture.GetCurrentPickedObject() == gameObject) {
				RaiseEvent(MessageName.On_ButtonUp);
			}

			_buttonState = ButtonState.Up;
			buttonFingerIndex = -1;

			if(changeSprite){
				// An active button, or one with no inactive styling, gets the normal sprite and
				// color back. An inactive transparent one gets the normal sprite but keeps its
				// current dimmed color. An inactive one using deactiveSprite is left unchanged.
				if(_isActive || !(useSpriteForDeactive || transparentWhenDeactive)){
					ChangeSprite(_normalSprite, normalSpriteColor);
				}
				else if(!useSpriteForDeactive){
					// Keep the inactive tint while showing the normal sprite.
					ChangeSprite(_normalSprite, spriteRenderer.color);
				}
			}
		}
	}
	#endregion

	#endregion
}
