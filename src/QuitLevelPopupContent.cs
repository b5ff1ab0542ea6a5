/*
 * Confirms giving up the current level. Init sets localized texts, picks the artwork by level
 * mode, titles the popup and logs "Open". Ok lowers energy by Config.levelExitEnergyLose and
 * returns to the map. Cancel closes the popup and play goes on. Events are logged under the
 * "UI:Quit:" prefix.
 */
using UnityEngine;
using I2.Loc;

public class QuitLevelPopupContent : PopupContent {
	
	[Header("Linked Objects")]
	public TMPro.TextMeshPro titleLabel;
	public TMPro.TextMeshPro descLabel;
	public SpriteRenderer master;
	public StandardButton buttonOk;
	public StandardButton buttonCancel;
	
	/// <summary>
	/// Set by Init, which has to run before a button press, since Ok calls GoBackToMap on it.
	/// </summary>
	GameController gameController;
	
	public void Init (GameController controller) {
		gameController = controller;

		DataManager dataManager = DataManager.Instance;
		AssetManager assetManager = gameController.assetManager;
		titleLabel.text = LocalizationManager.GetTermTranslation("QUIT_LEVEL/TITLE");
		descLabel.text = LocalizationManager.GetTermTranslation("QUIT_LEVEL/TEXT");
		// The artwork depends on whether the current level mode is Ninja.
		master.sprite =  (dataManager.currentLevelMode == LevelMode.Ninja) ? assetManager.GetSprite("Master Quit") : assetManager.GetSprite("Ninja Quit");
		buttonOk.text = LocalizationManager.GetTermTranslation("BUTTON/GIVE_UP");
		buttonCancel.text = LocalizationManager.GetTermTranslation("BUTTON/PLAY_ON");
		// The title term goes on both titleLabel and the popup's own title.
		popup.SetTitleText(LocalizationManager.GetTermTranslation("QUIT_LEVEL/TITLE"));

		LogEvent("Open");
	}

	/// <summary>
	/// Any button name other than "Ok" and "Cancel" is ignored.
	/// </summary>
	void On_ButtonUp (StandardButton button) {
		string name = button.buttonName;
		
		if (name == "Ok") {
			DataManager dataManager = DataManager.Instance;
			InGameItem energyItem = dataManager.energyItem;
			// The energy charge for leaving happens only here, after the player confirms.
			dataManager.ChangeInGameItemCount(energyItem, energyItem.count - iSlash.Config.levelExitEnergyLose, true);
			gameController.GoBackToMap();

			LogEvent("Ok");
		} else if (name == "Cancel") {
			popup.Close(true, true);
			
			LogEvent("Cancel");
		}
	}

	/// <summary>
	/// Both buttons are enabled or disabled together.
	/// </summary>
	public override void OnButtonStatusChanged (bool enabled) {
		buttonOk.isActive = enabled;
		buttonCancel.isActive = enabled;
	}

	public override void OnCloseButtonPressed () {
		base.OnCloseButtonPressed();
		LogEvent("Close");
	}

	void LogEvent (string eventName) {
		AnalyticsManager.LogEvent("UI:Quit:"+eventName);
	}
}
