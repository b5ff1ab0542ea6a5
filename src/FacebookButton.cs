using UnityEngine;

/// <summary>
/// The Facebook button; it shows either its connect or its disconnect face. Its taps go to the
/// receiver under the button's name ("Facebook").
/// </summary>
public class FacebookButton : Button {

	public GameObject connectFace;
	public GameObject disconnectFace;

	public void SetAsConnectButton() {
		connectFace.SetActive(true);
		disconnectFace.SetActive(false);
	}

	public void SetAsDisconnectButton() {
		connectFace.SetActive(false);
		disconnectFace.SetActive(true);
	}
}
