/*
 * Holds one requirement entry, an icon plus a text. GetSize measures the world-space span from the
 * icon's left edge to the text's right edge, and the popup uses it for row layout.
 */
using UnityEngine;
using TMPro;
using Ixtefen;

public class LevelStartReqItem : MonoBehaviour {
	public SpriteRenderer icon;
	public TextMeshPro label;
	
	public void Init(Sprite iconSprite, string text) {
		icon.sprite = iconSprite;
		label.text = text;
	}
	
	public Vector3 GetSize() {
		Vector3 iconSize = icon.bounds.size;
		float textWidth = Utils.GetTextWidth(label, true);
		
		return new Vector3((label.transform.position.x + textWidth * 0.5f) - (icon.transform.position.x - iconSize.x * 0.5f), iconSize.y, 1);
	}
}
