using UnityEngine;
using TMPro;

/// <summary>
/// A round badge with a number on it, such as the count of new messages.
/// </summary>
public class NumberBadge : MonoBehaviour {

	public SpriteRenderer bg;
	public TextMeshPro label;

	private int _number;

	public Color color {
		get { return bg.color; }
		set { bg.color = value; }
	}

	public int number {
		get { return _number; }
		set {
			_number = value;
			label.text = value.ToString();
		}
	}
}
