using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The scene's popup layer. It builds the popups PopupManager asks for by name from the popup
/// prefabs in its list (a prefab's name is its popup name, such as "Level Start"), stacks each new
/// one above the others, and counts the visible ones: PopupLayerVisible is raised when the first
/// one shows and PopupLayerInvisible when the last one is gone.
/// </summary>
public class PopupController : MonoBehaviour {

	public List<GameObject> popupPrefabs = new List<GameObject>();
	public GameObject leaderboardPopupPrefab;

	private List<Popup> popups = new List<Popup>();
	private List<Popup> visiblePopups = new List<Popup>();

	public int visiblePopupCount {
		get { return visiblePopups.Count; }
	}

	void Awake() {
		PopupManager.SetController(this);
	}

	public Popup CreatePopup(string popupName) {
		GameObject prefab = popupPrefabs.Find(p => p != null && p.name == popupName);
		if (prefab == null) {
			Debug.LogError("PopupController : no popup named " + popupName);
			return null;
		}
		Popup popup = Instantiate(prefab).GetComponent<Popup>();
		popup.name = popupName;
		popup.transform.parent = transform;
		popup.controller = this;

		// A new popup goes above every popup still alive.
		int z = 0;
		foreach (Popup p in popups) {
			z = Mathf.Max(z, p.zIndex + 1);
		}
		popup.zIndex = z;
		popups.Add(popup);

		popup.SetContent(popup.contentPrefab);
		return popup;
	}

	public LeaderboardPopup CreateLeaderboardPopup(int level) {
		LeaderboardPopup leaderboardPopup = Instantiate(leaderboardPopupPrefab).GetComponent<LeaderboardPopup>();
		leaderboardPopup.transform.parent = transform;
		leaderboardPopup.Init(level);
		return leaderboardPopup;
	}

	public void OnPopupVisible(Popup popup) {
		if (visiblePopups.Contains(popup)) {
			return;
		}
		visiblePopups.Add(popup);
		if (visiblePopups.Count == 1) {
			EventManager.PopupLayerVisible();
		}
		EventManager.PopupVisible(popup);
	}

	public void OnPopupInvisible(Popup popup) {
		if (!visiblePopups.Remove(popup)) {
			return;
		}
		EventManager.PopupInvisible(popup);
		if (visiblePopups.Count == 0) {
			EventManager.PopupLayerInvisible();
		}
	}

	/// <summary>A popup destroyed while shown counts as closed.</summary>
	public void OnPopupDestroyed(Popup popup) {
		popups.Remove(popup);
		OnPopupInvisible(popup);
	}
}
