using UnityEngine;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// Round settings button. An on/off button (isToggle) flips isOn on each tap; a button with items
/// (language codes, quality presets) steps to the next item. Either way the change is made before
/// the tap is reported, so the receiver reads the new state.
/// </summary>
public class CircleButton : Button {

	[Header("On/Off")]
	public bool isToggle;
	/// <summary>Shown while the button is off.</summary>
	public GameObject offMark;

	[Header("Items")]
	public List<string> itemNames = new List<string>();
	public TextMeshPro itemLabel;

	private bool _isOn = true;
	private int selectedIndex;

	public bool isOn {
		get { return _isOn; }
		set {
			_isOn = value;
			offMark.SetActive(!value);
		}
	}

	public string currentItemName {
		get { return itemNames.Count > 0 ? itemNames[selectedIndex] : null; }
	}

	/// <summary>An item name that is not in the list leaves the selection as it is.</summary>
	public void SetSelectedItem(string itemName) {
		int index = itemNames.IndexOf(itemName);
		if (index >= 0) {
			selectedIndex = index;
			itemLabel.text = itemName;
		}
	}

	protected override void OnButtonUp(bool byTouch) {
		if (byTouch) {
			if (isToggle) {
				isOn = !_isOn;
			} else if (itemNames.Count > 0) {
				SetSelectedItem(itemNames[(selectedIndex + 1) % itemNames.Count]);
			}
		}
		base.OnButtonUp(byTouch);
	}
}
