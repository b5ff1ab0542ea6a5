/*
 * Fills a simple message popup with a heading, body text and one button label, and closes it when
 * any button is pressed.
 */
using UnityEngine;
using TMPro;

public class TextInfoPopupContent : PopupContent {
	
	[Header("Linked Objects")]
	public TextMeshPro titleLabel;
	public TextMeshPro descLabel;
	
	public StandardButton button;

	public void Init(string popupTitle, string textTitle, string text, string buttonText, bool isCloceButtonVisible = true) {
		// A null or empty popup title keeps the title the popup already has.
		if (!string.IsNullOrEmpty(popupTitle)) {
			popup.SetTitleText(popupTitle);
		}
		
		titleLabel.text = textTitle;
		descLabel.text = text;
		button.text = buttonText;
		popup.closeButtonVisible = isCloceButtonVisible;
	}
	
	private void On_ButtonUp(Button button) {
		popup.Close();
	}
}
