using UnityEngine;

/// <summary>
/// Base of the game's buttons, driven by EasyTouch touches as SpriteButton is. A touch that starts
/// and ends on the button is a tap: OnButtonUp(true), which sends On_ButtonUp(this), or upMethodName
/// when useSpecificalMethod is set, to the receiver object when useBroadcast is set. isActive is
/// the input lock the screens switch; isDisabled is the lasting lock of a button that cannot be
/// used, such as a locked map point.
/// </summary>
public class Button : MonoBehaviour {

	[SerializeField]
	private string _buttonName = "Button";

	/// <summary>
	/// true : send the up message to the receiver object
	/// false : only the subclass hooks run
	/// </summary>
	public bool useBroadcast;
	public GameObject receiverGameObject;

	public bool useSpecificalMethod;
	public string upMethodName;

	[SerializeField]
	private bool _isActive = true;

	private bool _isDisabled;

	/// <summary> Index of the finger pressing the button, -1 if none </summary>
	private int buttonFingerIndex = -1;

	#region properties

	public string buttonName {
		get { return _buttonName; }
		set { _buttonName = value; }
	}

	public bool isActive {
		get { return _isActive; }
		set { SetActive(value); }
	}

	public bool isDisabled {
		get { return _isDisabled; }
		set { _isDisabled = value; }
	}

	public virtual Vector3 size {
		get {
			Renderer r = GetComponent<Renderer>();
			return r != null ? r.bounds.size : Vector3.zero;
		}
	}

	protected SoundManager soundManager {
		get { return SoundManager.Instance; }
	}

	#endregion

	public void SetActive(bool active) {
		_isActive = active;
	}

	/// <summary>
	/// Lets go of a press without a tap, for example when the map starts scrolling under the finger.
	/// </summary>
	public void Release() {
		if (buttonFingerIndex == -1) {
			return;
		}
		buttonFingerIndex = -1;
		OnButtonUp(false);
	}

	#region hooks

	protected virtual void Awake() {
	}

	protected virtual void Update() {
	}

	protected virtual void OnButtonDown() {
	}

	/// <summary>byTouch is true for a tap, false when the press ends without one.</summary>
	protected virtual void OnButtonUp(bool byTouch) {
		if (!byTouch || !useBroadcast) {
			return;
		}
		string methodName = useSpecificalMethod && !string.IsNullOrEmpty(upMethodName) ? upMethodName : "On_ButtonUp";
		if (receiverGameObject != null) {
			receiverGameObject.SendMessage(methodName, this, SendMessageOptions.DontRequireReceiver);
		} else {
			Debug.LogError("Button : " + buttonName + " : you must setup receiver gameobject");
		}
	}

	protected virtual void SubscribeEvent() {
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchUp += On_TouchUp;
	}

	protected virtual void UnsubscribeEvent() {
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchUp -= On_TouchUp;
	}

	protected virtual void OnEnable() {
		SubscribeEvent();
	}

	private void OnDisable() {
		UnsubscribeEvent();
		buttonFingerIndex = -1;
	}

	protected virtual void OnDestroy() {
		UnsubscribeEvent();
	}

	#endregion

	#region easytouch events

	private void On_TouchStart(Gesture gesture) {
		// A press counts only when it starts on this button while it takes input.
		if (!_isActive || _isDisabled || buttonFingerIndex != -1) {
			return;
		}
		if (gesture.GetCurrentPickedObject() == gameObject) {
			buttonFingerIndex = gesture.fingerIndex;
			OnButtonDown();
		}
	}

	private void On_TouchUp(Gesture gesture) {
		// The owning finger always ends the press; it is a tap only if the button still takes input
		// and the finger ends over it.
		if (gesture.fingerIndex != buttonFingerIndex) {
			return;
		}
		buttonFingerIndex = -1;
		OnButtonUp(_isActive && !_isDisabled && gesture.GetCurrentPickedObject() == gameObject);
	}

	#endregion
}
