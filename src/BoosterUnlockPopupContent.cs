/*
 * Announces a newly unlocked booster with its localized name, icon and starting-amount badge, and
 * closes when Collect is pressed.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public class BoosterUnlockPopupContent : PopupContent {
	[Header("Linked Objects")]
	public TMPro.TextMeshPro descLabel;
	public ItemBuyPopupIcon icon;
	public StandardButton buttonCollect; 
	public List<BoosterSpriteItem> boosterSprites;

	public void Init(BoosterType type){
        DataManager dataManager = DataManager.Instance;
        InGameItem inGameItem = dataManager.GetInGameItem(InGameItemKeys.GetBoosterKey(type));

		popup.SetTitleText(LocalizationManager.GetTermTranslation("POWERUP/NEW_POWER_UP"));
		// The localized booster name fills the placeholder in the UNLOCKED_TEXT term.
		descLabel.text = string.Format(LocalizationManager.GetTermTranslation("POWERUP/UNLOCKED_TEXT"), Booster.GetLocalizedName(type));
		icon.SetIcon(BoosterSpriteItem.GetSprite(boosterSprites, type));
		// The badge shows the item's firstStartAmount from its settings, not any purchase count.
		icon.SetBadge(new IconBadgeSettings(IconBadgeType.Number, inGameItem.settings.firstStartAmount));
		buttonCollect.text = LocalizationManager.GetTermTranslation("BUTTON/COLLECT");
	}

	public virtual void On_ButtonUp(Button button) {
		string buttonName = button.buttonName;
		if(buttonName == "Collect"){
			popup.Close();
		}
	}

    public override void OnButtonStatusChanged(bool enabled) {
        buttonCollect.isActive = enabled;
	}
}
