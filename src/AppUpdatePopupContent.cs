/*
 * Sets up the app-update popup as either a major or an optional update and handles its buttons.
 * The close button is hidden in both cases. Only the optional case sets the cancel button's text,
 * activates it and moves the update button off center. Pressing Update opens the store listing
 * built from the configured Google Play id, and Cancel closes the popup.
 */
using UnityEngine;
using I2.Loc;

public class AppUpdatePopupContent : PopupContent {
    [Header("Linked Objects")]
    public SpriteRenderer imageRenderer;
    public TMPro.TextMeshPro titleLabel;
    public TMPro.TextMeshPro descLabel;
    public StandardButton updateButton;
    public StandardButton cancelButton;

    [Header("Sprites Objects")]
    public Sprite spriteMaster;
    public Sprite spriteNinja;


    public void Init(bool isMajorUpdate) {
        popup.closeButtonVisible = false;
        // Only the Ninja mode gets the master art; every other level mode shows the ninja sprite.
        imageRenderer.sprite = DataManager.Instance.currentLevelMode == LevelMode.Ninja ? spriteMaster : spriteNinja;

        if(isMajorUpdate){
			 //Update Panel
			titleLabel.text = LocalizationManager.GetTermTranslation("UPDATE_APP/MAJOR_UPDATE");
			descLabel.text = LocalizationManager.GetTermTranslation("UPDATE_APP/MAJOR_UPDATE_TEXT");
		}
		else{
			titleLabel.text = LocalizationManager.GetTermTranslation("UPDATE_APP/NEW_UPDATE");
			descLabel.text = LocalizationManager.GetTermTranslation("UPDATE_APP/NEW_UPDATE_TEXT");
			 //Move the update button to its new position
        
			cancelButton.text = LocalizationManager.GetTermTranslation("UPDATE_APP/LATER");
			cancelButton.gameObject.SetActive(true);
        
			// Only x changes, to -1.18 in the parent's local space; y and z keep their prefab
			// values.
			Vector3 newPos = updateButton.gameObject.transform.localPosition;
			newPos.x = -1.18f;
			
			updateButton.gameObject.transform.localPosition = newPos;
		}

		//Update Button
		updateButton.text = LocalizationManager.GetTermTranslation("UPDATE_APP/UPDATE");
    }

	//When Buttons are pressed
    void On_ButtonUp(Button button) {
        // Button names decide the action; a name other than Update or Cancel does nothing.
        string buttonName = button.buttonName;
        switch (buttonName) {
            case "Update":
                Application.OpenURL("market://details?id=" + iSlash.Config.googlePlayId);
                break;
            case "Cancel":
                popup.Close();
                break;
        }
    }

    /// <summary>
    /// Copies the flag onto both buttons' isActive, including a cancel button that is still hidden.
    /// </summary>
    public override void OnButtonStatusChanged(bool enabled) {
        updateButton.isActive = enabled;
        cancelButton.isActive = enabled;
    }
}
