using UnityEngine;
using System.Collections;
using Ixtefen;

/// <summary>
/// The loading sign shown while a server request holds the screen. After Hide it removes itself and
/// sends OnWaitIndicatorInvisible to the object given to Init.
/// </summary>
public class WaitIndicator : MonoBehaviour {

	public LoaderAnimation loader;
	/// <summary>Waits shorter than this show nothing.</summary>
	public float showDelay = 0.5f;

	private GameObject receiver;
	private Coroutine hideCoroutine;

	public void Init(GameObject aReceiver) {
		receiver = aReceiver;
	}

	public void Show() {
		if (hideCoroutine != null) {
			StopCoroutine(hideCoroutine);
			hideCoroutine = null;
		}
		loader.Show(showDelay);
	}

	public void Hide() {
		if (hideCoroutine != null) {
			return;
		}
		loader.Hide(true);
		hideCoroutine = StartCoroutine(RemoveAfterHide());
	}

	private IEnumerator RemoveAfterHide() {
		yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(0.2f));
		receiver.SendMessage("OnWaitIndicatorInvisible");
		Destroy(gameObject);
	}
}
