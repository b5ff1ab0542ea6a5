/*
 * Displays a booster as a button: an icon sprite looked up by type, plus a badge holding a count.
 * Changing the type swaps the sprite and its scale, resets the badge and clears the stored count.
 * SetCount writes to the badge only when the value differs.
 */
using UnityEngine;
using System.Collections.Generic;
using iSlash;

public class PreBoosterButton : Button {

	public SpriteRenderer icon;
	public BoosterButtonBadge badge;

	public List<BoosterSpriteItem> sprites = new List<BoosterSpriteItem>();

	BoosterType _boosterType;
	/// <summary>
	/// -1 means no count set yet, so the first SetCount, even with 0, always updates the badge.
	/// </summary>
	int _count = -1;

	public BoosterType boosterType {
		get {
			return _boosterType;
		}
	}

	public int count {
		get {
			return _count;
		}
		set {
			SetCount(value);
		}
	}

	public void SetBoosterType (BoosterType type) {
		if (_boosterType != type) {
			_boosterType = type;

			icon.sprite = BoosterSpriteItem.GetSprite(sprites, type);
			if (type != BoosterType.None) {
				icon.transform.localScale = new Vector3(0.5f, 0.5f, 1);
			} else {
				icon.transform.localScale = new Vector3(1.11f, 1.11f, 1);
			}
			badge.Reset();
			_count = -1;
		}

		// Outside the change check, so setting None hides the badge on every call.
		if (type == BoosterType.None) {
			badge.Hide();
		}
	}

	public void UseSoftCoin (bool use) {
		badge.UseSoftCoin(use);
	}

	public void SetCount (int count) {
		if (count == _count) return;

		_count = count;

		badge.number = count;
	}
	
	/// <summary>
	/// The hit size follows the icon's rendered bounds, including the scale set by SetBoosterType.
	/// </summary>
	public override Vector3 size {
		get {
			return icon.bounds.size;
		}
	}
}
