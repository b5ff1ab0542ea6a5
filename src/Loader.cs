using UnityEngine;
using System.Collections;

/// <summary>
/// The Loader scene's script: it loads the scene SceneManager.LoadSceneWithLoader asked for, one
/// frame after the loading screen came up. Receipts left unvalidated are retried on the way.
/// </summary>
public class Loader : MonoBehaviour {

	void Start() {
		GSManager.Instance.OnLoadingScene();
		StartCoroutine(LoadScene());
	}

	private IEnumerator LoadScene() {
		yield return null;
		SceneManager.LoadSceneAsync(SceneManager.GetSceneNameToLoad());
	}
}
