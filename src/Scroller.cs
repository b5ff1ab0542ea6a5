using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Scrolls its content up and down (Vertical) or sideways (Horizontal) with the finger, and lets it
/// glide on after release. viewSize is the visible area, centred on this object; a drag starts on a
/// touch inside it. Rows placed in the content with ScrollerItem.Init hear when they come into view
/// and when a scroll starts and stops.
/// </summary>
public class Scroller : MonoBehaviour {

	public enum Direction {
		Vertical,
		Horizontal
	}

	public Direction direction;
	public Transform content;
	public Vector2 viewSize;
	/// <summary>How far, in world units, the finger moves before the touch becomes a scroll.</summary>
	public float dragThreshold = 0.1f;
	/// <summary>How fast the glide after release slows down.</summary>
	public float deceleration = 5f;

	private float _contentSize;
	private bool _inputEnabled = true;
	private Camera scrollCamera;
	private Vector3 contentStart;
	private float scrollPos;
	private float speed;
	private int fingerIndex = -1;
	private float touchStartPos;
	private float lastTouchPos;
	private bool isScrolling;
	private List<ScrollerItem> items = new List<ScrollerItem>();

	/// <summary>Length of the content along the scroll direction.</summary>
	public float contentSize {
		get { return _contentSize; }
		set {
			_contentSize = value;
			SetScrollPos(scrollPos);
		}
	}

	public bool inputEnabled {
		get { return _inputEnabled; }
		set {
			_inputEnabled = value;
			if (!value) {
				fingerIndex = -1;
			}
		}
	}

	private float viewLength {
		get { return direction == Direction.Vertical ? viewSize.y : viewSize.x; }
	}

	public void SetScrollCamera(Camera aCamera) {
		scrollCamera = aCamera;
	}

	public void AddItem(ScrollerItem item) {
		items.RemoveAll(i => i == null);
		items.Add(item);
	}

	/// <summary>True when any part of the item lies inside the view.</summary>
	public bool IsInView(ScrollerItem item) {
		Vector3 local = transform.InverseTransformPoint(item.transform.position);
		float center = direction == Direction.Vertical ? local.y : local.x;
		float half = (direction == Direction.Vertical ? item.size.y : item.size.x) * 0.5f;
		return center + half > -viewLength * 0.5f && center - half < viewLength * 0.5f;
	}

	void Awake() {
		contentStart = content.localPosition;
	}

	void Update() {
		// After release the content glides on until it slows down or reaches an end.
		if (isScrolling && fingerIndex == -1) {
			float oldPos = scrollPos;
			SetScrollPos(scrollPos + speed * Time.unscaledDeltaTime);
			speed = Mathf.Lerp(speed, 0f, deceleration * Time.unscaledDeltaTime);
			if (Mathf.Abs(speed) < 0.05f || scrollPos == oldPos) {
				StopScroll();
			}
		}
	}

	/// <summary>Keeps the content between its start and its end at the far edge of the view.</summary>
	private void SetScrollPos(float pos) {
		scrollPos = Mathf.Clamp(pos, 0f, Mathf.Max(0f, _contentSize - viewLength));
		// Scrolling on moves the content up (vertical) or left (horizontal).
		content.localPosition = contentStart + (direction == Direction.Vertical ? new Vector3(0f, scrollPos, 0f) : new Vector3(-scrollPos, 0f, 0f));
	}

	/// <summary>Touch position along the scroll direction, in this object's space; growing as the content scrolls on.</summary>
	private float TouchPos(Gesture gesture, out bool inView) {
		Camera cam = scrollCamera != null ? scrollCamera : Camera.main;
		Vector3 local = transform.InverseTransformPoint(cam.ScreenToWorldPoint(new Vector3(gesture.position.x, gesture.position.y, 0f)));
		inView = Mathf.Abs(local.x) <= viewSize.x * 0.5f && Mathf.Abs(local.y) <= viewSize.y * 0.5f;
		return direction == Direction.Vertical ? local.y : -local.x;
	}

	private void StartScroll() {
		isScrolling = true;
		foreach (ScrollerItem item in items) {
			if (item != null) {
				item.ScrollStarted();
			}
		}
	}

	private void StopScroll() {
		isScrolling = false;
		speed = 0f;
		foreach (ScrollerItem item in items) {
			if (item != null) {
				item.ScrollStopped();
			}
		}
	}

	#region easytouch events

	private void On_TouchStart(Gesture gesture) {
		if (!_inputEnabled || fingerIndex != -1) {
			return;
		}
		bool inView;
		float pos = TouchPos(gesture, out inView);
		if (inView) {
			fingerIndex = gesture.fingerIndex;
			touchStartPos = lastTouchPos = pos;
			speed = 0f;
		}
	}

	private void On_TouchDown(Gesture gesture) {
		if (gesture.fingerIndex != fingerIndex) {
			return;
		}
		bool inView;
		float pos = TouchPos(gesture, out inView);
		if (!isScrolling && Mathf.Abs(pos - touchStartPos) > dragThreshold) {
			StartScroll();
		}
		if (isScrolling) {
			float delta = pos - lastTouchPos;
			SetScrollPos(scrollPos + delta);
			if (Time.unscaledDeltaTime > 0f) {
				speed = delta / Time.unscaledDeltaTime;
			}
		}
		lastTouchPos = pos;
	}

	private void On_TouchUp(Gesture gesture) {
		if (gesture.fingerIndex == fingerIndex) {
			fingerIndex = -1;
		}
	}

	void OnEnable() {
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchDown += On_TouchDown;
		EasyTouch.On_TouchUp += On_TouchUp;
	}

	void OnDisable() {
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;
		fingerIndex = -1;
		if (isScrolling) {
			StopScroll();
		}
	}

	#endregion
}
