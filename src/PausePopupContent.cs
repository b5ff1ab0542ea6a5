/*
 * Runs the in-game pause popup. Init sets the localized texts, keeps the DataManager and
 * GameController for later calls, and records the sound and music settings as they were on
 * opening. Button presses are told apart by buttonName. Restart may cost energy or lead to an
 * out-of-energy popup. End Game opens a quit confirmation, or goes straight back to the map in the
 * tutorial. Sound and Music flip their settings at once. On exit, a setting is logged only if it
 * ended up different from its starting value, so turning it off and on again logs nothing. All
 * analytics events carry the "UI:Pause:" prefix.
 */
using UnityEngine;
using iSlash;
using I2.Loc;

public class PausePopupContent : PopupContent {
	
	GameController gameController;
	DataManager dataManager;
	bool firstSoundSet = false;
	bool firstMusicSet = false;

	public CircleButton btnMusic;
	public CircleButton btnSound;
	public StandardButton btnRestart;
	public StandardButton btnResume;
	public StandardButton btnEndGame;
	public TMPro.TextMeshPro scoreLabel;
	
	public void Init (int level, GameController controller) {
		gameController = controller;
		dataManager = DataManager.Instance;
		
		popup.titleText = string.Format(LocalizationManager.GetTermTranslation("GAMEPLAY/LEVEL_X"), level);
		btnRestart.text = LocalizationManager.GetTermTranslation("BUTTON/RESTART");
		btnResume.text = LocalizationManager.GetTermTranslation("BUTTON/RESUME");
		btnEndGame.text = LocalizationManager.GetTermTranslation("BUTTON/GIVE_UP");
		
		// The chained assignment sets the button state and the baseline that OnExitScreen compares
		// against.
		firstSoundSet = btnSound.isOn = dataManager.isSoundEnabled;
		firstMusicSet = btnMusic.isOn = dataManager.isMusicEnabled;
	}

	void On_ButtonUp (Button button) {
		if (button == null) return;

		string name = button.buttonName;
		if (name == "Restart") {
			RestartLevel();
		} else if (name == "Resume") {
			popup.Close(true, true);
			LogEvent("Resume");
		} else if (name == "End Game") {
			EndGame();
		} else if (name == "Sound") {
			dataManager.isSoundEnabled = !dataManager.isSoundEnabled;
		} else if (name == "Music") {
			dataManager.isMusicEnabled = !dataManager.isMusicEnabled;
		}
	}

	/// <summary>
	/// All five buttons are enabled or disabled together.
	/// </summary>
	public override void OnButtonStatusChanged (bool enabled) {
		btnMusic.isActive = enabled;
		btnSound.isActive = enabled;
		btnRestart.isActive = enabled;
		btnResume.isActive = enabled;
		btnEndGame.isActive = enabled;
	}

	public override void OnExitScreen () {
		base.OnExitScreen();

		bool sound = dataManager.isSoundEnabled;
		if (firstSoundSet != sound) {
			LogEvent ("Sound:"+(sound?"On":"Off"));
		}
		bool music = dataManager.isMusicEnabled;
		if (firstMusicSet != music) {
			LogEvent ("Music:"+(music?"On":"Off"));
		}
	}

	/// <summary>
	/// The tutorial is free. Otherwise an energy count of exactly zero sends the player to the
	/// out-of-energy popup. Any other count is lowered by Config.levelExitEnergyLose before the
	/// level restarts.
	/// </summary>
	void RestartLevel () {
		bool openPopup = true;
		
		if (!gameController.isTutorialEnabled) {
			InGameItem energyItem = dataManager.energyItem;
			if (energyItem.count == 0) {
				openPopup = false;
			} else {
				dataManager.ChangeInGameItemCount(energyItem, energyItem.count - Config.levelExitEnergyLose, true);
				AnalyticsManager.LoseResource(AnalyticsManager.ResourceCurrency.Energy, Config.levelExitEnergyLose, AnalyticsManager.ResourceItemType.Continuity, "RestartGame");
			}
		}
		
		if (openPopup) {
			gameController.Reset();
			// The controller is reset first, and StartGame is then invoked on its object by the
			// popup's close callback.
			popup.SetCloseCallBack(gameController.gameObject, "StartGame");
			popup.Close(true, true);
			LogEvent("Restart");
		} else {
			// This local popup hides the field, which is why the following lines use this.popup.
			Popup popup = PopupManager.CreateOutOfEnergyPopup(this.popup, "PauseRestart", gameController);
			this.popup.SetNextPopup(popup);
			this.popup.Close(false, true);
		}
	}
	
	void EndGame () {
		// Outside the tutorial, the energy-costing exit is confirmed by QuitLevelPopupContent, not
		// done here.
		if (!gameController.isTutorialEnabled) {
			Popup popup = PopupManager.CreateQuitLevelPopup(gameController);
			this.popup.SetNextPopup(popup);
			this.popup.Close(true, true);
		} else {
			gameController.GoBackToMap();
			LogEvent("EndGame");
		}
	}

	public override void OnCloseButtonPressed () {
		base.OnCloseButtonPressed();
		LogEvent("Close");
	}

	void LogEvent (string eventName) {
		AnalyticsManager.LogEvent("UI:Pause:"+eventName);
	}
}
