using UnityEngine;
using System.Collections;

/// <summary>
/// The Loader scene's script: it loads the scene SceneManager.LoadSceneWithLoader asked for, one
/// frame after the loading screen came up. Receipts left unvalidated are retried on the way, and
/// downloaded game data and the server's progress are taken in while no scene uses them.
/// </summary>
public class Loader : MonoBehaviour {

	void Start() {
		GSManager.Instance.OnLoadingScene();
		DataManager.Instance.CheckAndUpdateGameData();
		DataManager.Instance.CheckAndUpdateUserData();
		StartCoroutine(LoadScene());
	}

	private IEnumerator LoadScene() {
		yield return null;
		SceneManager.LoadSceneAsync(SceneManager.GetSceneNameToLoad());
	}
}
