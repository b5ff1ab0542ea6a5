using UnityEngine;

/// <summary>
/// A row of a Scroller's content. The scroller tells it when it comes into or leaves the view and
/// when a scroll starts and stops, so rows can switch their buttons off while hidden or dragged.
/// </summary>
public class ScrollerItem : MonoBehaviour {

	private Vector2 _size;
	private Scroller scroller;
	/// <summary>Unknown (null) until the scroller first looks at the item.</summary>
	private bool? isVisible;

	/// <summary>Size of the row; the scroller uses the part along its direction.</summary>
	public Vector2 size {
		get { return _size; }
	}

	/// <summary>Centre of the row in the content.</summary>
	public Vector3 position {
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	public void Init(Vector2 aSize, Scroller aScroller) {
		_size = aSize;
		scroller = aScroller;
		scroller.AddItem(this);
	}

	protected virtual void Update() {
		if (scroller == null) {
			return;
		}
		bool visible = scroller.IsInView(this);
		if (isVisible != visible) {
			isVisible = visible;
			if (visible) {
				OnVisible();
			} else {
				OnInvisible();
			}
		}
	}

	protected virtual void OnVisible() {
	}

	protected virtual void OnInvisible() {
	}

	protected virtual void OnScrollStart(Scroller aScroller) {
	}

	protected virtual void OnScrollStop(Scroller aScroller) {
	}

	/// <summary>Called by the scroller.</summary>
	internal void ScrollStarted() {
		OnScrollStart(scroller);
	}

	internal void ScrollStopped() {
		OnScrollStop(scroller);
	}
}
