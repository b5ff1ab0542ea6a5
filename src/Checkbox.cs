using UnityEngine;

/// <summary>
/// A button that flips its check mark on each tap, then reports the tap (On_ButtonUp) to its
/// receiver, so the receiver reads the new isChecked.
/// </summary>
public class Checkbox : Button {

	public GameObject checkMark;

	private bool _isChecked;

	public bool isChecked {
		get { return _isChecked; }
		set {
			_isChecked = value;
			checkMark.SetActive(value);
		}
	}

	protected override void OnButtonUp(bool byTouch) {
		if (byTouch) {
			isChecked = !_isChecked;
		}
		base.OnButtonUp(byTouch);
	}
}
