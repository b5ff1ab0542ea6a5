/*
 * Announces that ninja mode is unlocked. Init sets the texts and registers the map menu's
 * StartNinjaModeTutorial as the close callback, so pressing Ok closes the popup and the tutorial
 * runs next. Entering the screen reports the ninja achievement when the mode is Ninja.
 */
using UnityEngine;
using iSlash;
using I2.Loc;

public class LevelModeUnlockedContent : PopupContent 
{
	#region Variables

	private MapMenu mapMenu;
	private LevelMode levelMode;

	#endregion
	
	#region Linked Objects
	
	public TMPro.TextMeshPro textLabel;
	public StandardButton buttonOk;

	#endregion
	
	#region Init

	public void Init(MapMenu aMapMenu, LevelMode aLevelMode)
	{
		levelMode = aLevelMode;
		textLabel.text = LocalizationManager.GetTermTranslation("LEVEL_MODE/NINJA_MODE_UNLOCK_TEXT");
		buttonOk.text = LocalizationManager.GetTermTranslation("LEVEL_MODE/TRY_IT_NOW");
		popup.SetTitleText(LocalizationManager.GetTermTranslation("LEVEL_MODE/UNLOCKED_TITLE"));

		popup.SetCloseCallBack(aMapMenu.gameObject, "StartNinjaModeTutorial");
	}

	#endregion
	
	#region UI Events

	void On_ButtonUp(StandardButton button)
	{
		// buttons
		if (button.buttonName == "Ok") popup.Close();
	}

	#endregion

	#region Popup Callbacks

	public override void OnButtonStatusChanged(bool enabled)
	{
		buttonOk.isActive = enabled;
	}

	public override void OnEnterScreen()
	{
		base.OnEnterScreen();

		// Other modes show the popup without reporting any achievement.
		if (levelMode == LevelMode.Ninja)
		{
			AchievementManager.ReportAchievement(Achievement.NINJA);
		}
	}

	#endregion
}
