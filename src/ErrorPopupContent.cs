/*
 * Generic error popup: Init fills the title, headline, description and button with localized error
 * texts, and releasing any button closes it.
 */
using UnityEngine;
using I2.Loc;

public class ErrorPopupContent : PopupContent {
    [Header("Linked Objects")]
    public TMPro.TextMeshPro titleLabel;
	public TMPro.TextMeshPro descLabel;
    public StandardButton button;

	public void Init() {
	    popup.SetTitleText(LocalizationManager.GetTermTranslation("ERROR/TITLE", false, 0));
	    titleLabel.text = LocalizationManager.GetTermTranslation("ERROR/OPS", false, 0);
        descLabel.text = LocalizationManager.GetTermTranslation("ERROR/UNEXPECTED", false, 0);
        button.text = LocalizationManager.GetTermTranslation("BUTTON/OK", false, 0);
    }

    void On_ButtonUp(Button button) {
        popup.Close(true, true);
    }
}
