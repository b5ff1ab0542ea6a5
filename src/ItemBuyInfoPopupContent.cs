/*
 * Shows queued purchase results one at a time. AddItem appends entries, OnWillEnterScreen shows
 * the first, and each Continue press advances to the next, closing the popup after the last one.
 * Each entry sets the title, the icon, the badge and a description, falling back to a generic
 * completed or failed text when none was given.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class ItemBuyInfoPopupContent : PopupContent
{
	[Header("Linked Objects")]
	public TextMeshPro descLabel;
	public ItemBuyPopupIcon icon;
	public StandardButton continueButton;

	private class ItemBuyInfoItem
	{
		public string title;
		public Sprite sprite;
		public IconBadgeSettings badgeSettings;
		public string description;
		public bool successfully = true;
		
		public ItemBuyInfoItem(string popupTitle, Sprite itemSprite, IconBadgeSettings iconBadgeSettings, bool purchasedSuccessfully, string purchaseDescription = null)
		{
			title = popupTitle;
			sprite = itemSprite;
			badgeSettings = iconBadgeSettings;
			successfully = purchasedSuccessfully;
			description = purchaseDescription;
		}
	}

	private List<ItemBuyInfoItem> items = new List<ItemBuyInfoItem>();
	/// <summary>
	/// Position of the entry being shown. OnWillEnterScreen resets it to 0.
	/// </summary>
	private int index;

	private void Start()
	{
		continueButton.text = I2.Loc.LocalizationManager.GetTermTranslation("BUTTON/OK");
	}
	
	public void AddItem(string title, Sprite iconSprite, IconBadgeSettings badgeSettings, bool purchasedSuccessfully, string purchaseDescription = null)
	{
		items.Add(new ItemBuyInfoItem(title, iconSprite, badgeSettings, purchasedSuccessfully, purchaseDescription));
	}

	/// <summary>
	/// AddItem must run at least once before the popup enters the screen, since the List indexer
	/// throws on an index out of range.
	/// </summary>
	private void ShowItem(int number)
	{
		ItemBuyInfoItem item = items[number];

		popup.SetTitleText(item.title);
		icon.SetIcon(item.sprite);
		icon.SetBadge(item.badgeSettings);
		
		// A null or empty description falls back to the completed or failed text, chosen by the
		// entry's success flag.
		if (item.description != null && item.description != string.Empty)
		{
			SetDescription(item.description);
		}
		else
		{
			if (item.successfully)
			{
				SetDescription(I2.Loc.LocalizationManager.GetTermTranslation("STORE/PURCHASE_COMPLETE"));
			}
			else
			{
				SetDescription(I2.Loc.LocalizationManager.GetTermTranslation("STORE/PURCHASE_FAILED"));
			}
		}
	}
	
	private void SetDescription(string text)
	{
		descLabel.text = text;
	}

	public virtual void On_ButtonUp(Button button)
	{
		if (button.buttonName == "Continue")
		{
			// Example with two entries: the first press shows the second entry, and the second
			// press closes the popup.
			index ++;
			if (index < items.Count)
			{
				ShowItem(index);
			}
			else
			{
				popup.Close();
			}
		}
	}

	public override void OnButtonStatusChanged(bool enabled)
	{
		continueButton.isActive = enabled;
	}

	public override void OnWillEnterScreen()
	{
		base.OnWillEnterScreen();
		
		index = 0;
		ShowItem(0);
	}
}
