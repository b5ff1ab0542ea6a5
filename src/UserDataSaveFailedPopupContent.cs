/*
 * Shows a popup, with its close button hidden, after user data failed to save; its button retries
 * the save, and the popup closes only when the saved event arrives.
 */
using UnityEngine;
using TMPro;

using I2.Loc;

public class UserDataSaveFailedPopupContent : PopupContent {
	
	[Header("Linked Objects")]
	public TextMeshPro descLabel;
	
	public StandardButton button;


	public void Init(string popupTitle, string text, string buttonText) {
		if (!string.IsNullOrEmpty(popupTitle)) {
			popup.SetTitleText(popupTitle);
		}
		
		descLabel.text = text;
		button.text = buttonText;
		popup.closeButtonVisible = false;
	}

	private void On_ButtonUp(Button button) {
		// If there is no user data object, the button does nothing and the popup stays open.
		UserData userData = DataManager.Instance.userData;
		if(userData != null)
			userData.Save();
	}

	public override void OnButtonStatusChanged(bool enabled) {
		button.isActive = enabled;
	}

	private void OnUserDataSaved() {
		popup.Close();
	}
	
	#region Unity Methods.
	/// <summary>
	/// Subscribed while enabled; OnDisable and OnDestroy both unsubscribe.
	/// </summary>
	private void OnEnable() {
		EventManager.OnUserDataSaved += OnUserDataSaved;
	}
	
	private void OnDisable() {
		UnsubscribeEvent();
	}
	
	private void OnDestroy() {
		UnsubscribeEvent();
	}
	
	private void UnsubscribeEvent() {
		EventManager.OnUserDataSaved -= OnUserDataSaved;
	}
	#endregion
}
