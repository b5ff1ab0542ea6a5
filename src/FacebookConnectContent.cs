/*
 * Popup asking the player to connect Facebook. Init stores the reason used in every analytics
 * event and shows either the connect button or a Connected button based on login state. Pressing
 * the Facebook button asks GSManager to log in and marks the press; Facebook status events then
 * refresh the button and close the popup once logged in. The handlers are subscribed while enabled
 * and removed on disable and destroy.
 */
using UnityEngine;
using I2.Loc;

public class FacebookConnectContent : PopupContent {
	[Header("Linked Objects")]
	public TMPro.TextMeshPro descLabel;
	public FacebookButton btnFacebook;
	public StandardButton btnConnected;

	private GSManager gsManager;
	private bool isConnected = false;
	private bool isButtonPressed = false;
	private string reasonInfo;

	void Awake()
	{
		gsManager = GSManager.Instance;
	}

	public void Init(string aReasonInfo) {
		reasonInfo = aReasonInfo;
		popup.SetTitleText(LocalizationManager.GetTermTranslation("SOCIAL/CONNECT_FACEBOOK_TITLE", false, 0));
		descLabel.text = LocalizationManager.GetTermTranslation("SOCIAL/CONNECT_FACEBOOK_TO_HELP", false, 0);
		btnFacebook.SetAsConnectButton();

		UpdateButton();

		LogEvent("Open");
	}

	void UpdateButton() {
		if (!gsManager.IsFacebookLoggedIn())
		{
			btnFacebook.gameObject.SetActive(true);
			btnConnected.gameObject.SetActive(false);

			isConnected = false;
		}
		else
		{
			btnFacebook.gameObject.SetActive(false);
			btnConnected.gameObject.SetActive(true);
			btnConnected.text = LocalizationManager.GetTermTranslation("BUTTON/CONNECTED", false, 0);

			isConnected = true;
		}
	}

	/// <summary>
	/// Any button not named "Facebook", such as the Connected button, closes the popup.
	/// </summary>
	void On_ButtonUp(Button button) {
		string btnName = button.buttonName;

		// FACEBOOK CONNECT
		if (btnName == "Facebook") {
			isButtonPressed = true;

			gsManager.UserPressedFacebookLogInButton();

			LogEvent("Connect");
		}
		// OK
		else {
			popup.Close(true, true);
		}
	}

    public override void OnCloseButtonPressed()
    {
        base.OnCloseButtonPressed();

        LogEvent("Close");
    }
	
	void LogEvent(string eventName) {
		AnalyticsManager.LogEvent("Social:FacebookConnectWarning:" + eventName + ":" + reasonInfo);
	}
	
	void OnFacebookStatusChange(bool status) {
		UpdateButton();

		// Closes only for a login that follows a press here; isConnected was just refreshed by
		// UpdateButton, and the flag is reset so a later event won't close again.
		if (isButtonPressed) {
			if (gsManager.IsFacebookLoggedIn() || isConnected) {
				popup.Close(true, true);
				isButtonPressed = false;
			}
		}
	}

	void OnEnable() {
		GSEventManager.OnFacebookAuthChange += OnFacebookStatusChange;
		GSEventManager.OnFacebookLoginPossibleChanged += OnFacebookStatusChange;
	}

	void OnDisable() {
		UnregisterEvents();
	}

	void OnDestroy() {
		UnregisterEvents();
	}

	void UnregisterEvents() {
		GSEventManager.OnFacebookAuthChange -= OnFacebookStatusChange;
		GSEventManager.OnFacebookLoginPossibleChanged -= OnFacebookStatusChange;
	}
}
