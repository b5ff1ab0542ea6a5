/*
 * Sets a badge's text and, optionally, its label colour, badge tint and uniform x/y scale.
 */
using UnityEngine;
using TMPro;

public class PriceBadge : MonoBehaviour
{
	[Header("Linked Objects")]
	public TextMeshPro label;
	public SpriteRenderer badgeRenderer;
	
	// Use this for initialization
	public void Init (string text) 
	{
		label.text = text;
	}

	public void Init(string text, float scale, Color badgeColor, Color labelColor)
	{
		label.text = text;
        label.faceColor = labelColor;
		badgeRenderer.color = badgeColor;

		// Only x and y take the scale; z stays 1.
		transform.localScale = new Vector3(scale , scale, 1f);
	}
}
