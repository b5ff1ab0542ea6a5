/*
 * Configures the shared game-helper popup as a revive offer using the level's shape percentage and
 * the target, then forwards the purchase or the dismissal to the game controller that opened it.
 */
using UnityEngine;

using I2.Loc;
using GameSparks.Core;

public class SaveMeContent : GameHelperContent
{
    public void Init(GameController gameCtrl, float targetPercent, bool showBamboo)
    {
        string descText = LocalizationManager.GetTermTranslation("GAME_HELPER/SAVE_ME/SO_CLOSE");
        string nameText = LocalizationManager.GetTermTranslation("GAME_HELPER/SAVE_ME/NAME");
        string skipText = LocalizationManager.GetTermTranslation("BUTTON/SKIP");

        LevelStats stats = gameCtrl.levelStats;
        // The helper is keyed by the save-me item key and fed the shape percentage from the
        // controller's level stats.
        Init(gameCtrl, stats.shapePercentage, targetPercent, showBamboo, descText, nameText, skipText, 
            InGameItemKeys.GetSaveMeKey());
    }

    protected override void OnItemSuccesfulyPurchased()
    {
        base.OnItemSuccesfulyPurchased();

        // Revive user on referer game controller!
        gameController.OnSaveMePurchasedOnHelperPopup(popup);
    }

    protected override void OnItemPurchaseDismissed()
    {
        base.OnItemPurchaseDismissed();

        // Didn't want to revive, continue with level failed on referer game controller!
        gameController.OnSaveMeDismissedOnHelperPopup(popup);
    }
}
