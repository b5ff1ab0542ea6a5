/*
 * Helper popup shown when slashes run out: Init offers BoosterController.extraSlashCount extra
 * slashes and passes the current shape percentage and the extra slash booster key to the base.
 * Purchase and dismissal both hand this popup to the matching handler on the game controller.
 */
using UnityEngine;
using I2.Loc;

public class ExtraSlashBuyContent : GameHelperContent {
	public void Init(GameController gameCtrl, float targetPercent, bool showBamboo) {
		string desc = LocalizationManager.GetTermTranslation("GAME_HELPER/EXTRA_SLASH/NO_MORE_SLASH", false, 0);
		string buyButtonText = string.Format(LocalizationManager.GetTermTranslation("GAME_HELPER/EXTRA_SLASH/PLUS_X_SLASHES", false, 0), BoosterController.extraSlashCount);
		string dismissButtonText = LocalizationManager.GetTermTranslation("BUTTON/GIVE_UP", false, 0);

        Init(gameCtrl, gameCtrl.levelStats.shapePercentage, targetPercent, showBamboo, desc, buyButtonText, dismissButtonText, InGameItemKeys.GetBoosterKey(BoosterType.ExtraSlash));
	}
	
	protected override void OnItemSuccesfulyPurchased() {
		base.OnItemSuccesfulyPurchased();

		// Continue the game
		gameController.OnExtraSlashPurchasedOnHelperPopup(popup);
	}
	
	protected override void OnItemPurchaseDismissed() {
		base.OnItemPurchaseDismissed();
		
		// Called after the base dismissal handling, as purchase is.
		gameController.OnExtraSlashDismissedOnHelperPopup(popup);
	}
}
