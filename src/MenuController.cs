using UnityEngine;
using System.Collections;

/// <summary>
/// Runs the Menu scene: it shows the main menu or the level map, as the scene arguments written by
/// SceneManager.LoadMainMenu/LoadMap say ("show" is "main_menu" or "map"; the map also takes
/// "level_to_show" and "open_new_level"). The main menu's "Play" button opens the map. It also
/// brings up the App Update popup when the server asks for a newer version.
/// </summary>
public class MenuController : MonoBehaviour {

	public GameObject mainMenu;
	/// <summary>The map screen: the map, its menu and the dashboard.</summary>
	public GameObject mapScreen;
	public MapMenu mapMenu;

	void Start() {
		Hashtable arguments = SceneManager.GetSceneArguments();
		if (arguments != null && (string)arguments["show"] == "map") {
			ShowMap((int)arguments["level_to_show"], (bool)arguments["open_new_level"], false);
		} else {
			ShowMainMenu();
		}
		if (DataManager.Instance.appUpdateRequried) {
			OnAppUpdateRequired();
		}
	}

	public void ShowMainMenu() {
		mapScreen.SetActive(false);
		mainMenu.SetActive(true);
		AchievementManager.GameInittedToHomeScreen();
	}

	private void ShowMap(int levelToShow, bool openPopup, bool fromMainMenu) {
		mainMenu.SetActive(false);
		mapScreen.SetActive(true);
		mapMenu.ShowMap(levelToShow, openPopup, fromMainMenu);
	}

	private void On_ButtonUp(Button button) {
		if (button.buttonName == "Play") {
			ShowMap(-1, false, true);
		}
	}

	private void OnAppUpdateRequired() {
		PopupManager.CreateAppUpdate(true).Show(true, true);
	}

	private void OnAppUpdateRecommended() {
		PopupManager.CreateAppUpdate(false).Show(true, true);
	}

	void OnEnable() {
		EventManager.OnAppUpdateRequired += OnAppUpdateRequired;
		EventManager.OnAppUpdateRecommended += OnAppUpdateRecommended;
	}

	void OnDisable() {
		EventManager.OnAppUpdateRequired -= OnAppUpdateRequired;
		EventManager.OnAppUpdateRecommended -= OnAppUpdateRecommended;
	}
}
