/*
 * Describes and draws a badge on an item icon. IconBadgeSettings pairs a badge type with a count.
 * SetBadge hides the badge for None, or for Number with a count of 1 or less. A larger count shows
 * the number sprite with an "x" label, and any other type shows the ok or failed sprite without a
 * label.
 */
using UnityEngine;
using TMPro;

public struct IconBadgeSettings
{
	public IconBadgeType type;
	public int number;
	
	/// <summary>
	/// Defaults to 1, which keeps a Number badge hidden unless a larger count is given.
	/// </summary>
	public IconBadgeSettings(IconBadgeType type, int number = 1)
	{
		this.type = type;
		this.number = number;
	}
}

public class ItemBuyPopupIcon : MonoBehaviour
{
	[Header("Sprites")]
	public Sprite numberBadgeSprite;
	public Sprite okBadgeSprite;
	public Sprite failedBadgeSprite;
	
	[Header("Linked Objects")]
	public SpriteRenderer iconSpriteRenderer;
	public GameObject badge;
	public TextMeshPro badgeLabel;
	
	/// <summary>
	/// Taken from the badge object in Awake.
	/// </summary>
	private SpriteRenderer badgeRenderer;
	
	private void Awake()
	{
		badgeRenderer = badge.GetComponent<SpriteRenderer>();
	}
	
	public void SetIcon(Sprite iconSprite)
	{
		iconSpriteRenderer.sprite = iconSprite;
	}
	
	public void SetBadge(IconBadgeSettings settings)
	{
		IconBadgeType type = settings.type;
		
		if (type == IconBadgeType.None)
		{
			badge.SetActive(false);
		}
		else if (type == IconBadgeType.Number)
		{
			if (settings.number > 1)
			{
				badge.SetActive(true);
				badgeRenderer.sprite = numberBadgeSprite;
				badgeLabel.gameObject.SetActive(true);
				// Example: a count of 3 shows "x3", fitted to a width of 0.52.
				badgeLabel.text = "x" + settings.number;
				
				Ixtefen.Utils.FitTextToWidth(badgeLabel, 0.52f);
			}
			else
			{
				badge.SetActive(false);
			}
		}
		else
		{
			badge.SetActive(true);
			badgeLabel.gameObject.SetActive(false);
			
			if (type == IconBadgeType.Ok)
			{
				badgeRenderer.sprite = okBadgeSprite;
			}
			else
			{
				badgeRenderer.sprite = failedBadgeSprite;
			}
		}
	}
}
