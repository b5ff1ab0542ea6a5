/*
 * Explains that a level mode is locked. The body shows a colored, enlarged mode heading and then
 * the unlock text, with the minimum level for ninja mode filled into its placeholder; Ok closes
 * the popup.
 */
using UnityEngine;
using iSlash;
using I2.Loc;

public class LevelModeReqContent : PopupContent 
{
	#region Linked Objects
	
	public TMPro.TextMeshPro textLabel;
	public StandardButton buttonOk;

	#endregion
	
	#region Init

	public void Init(LevelMode levelMode)
    {
        // string.Format runs over the whole joined string, so the heading translation is also
        // scanned for placeholders and braces.
        textLabel.text = string.Format("<#ffd800><size=+1>" + LocalizationManager.GetTermTranslation("LEVEL_MODE/NINJA_MODE") + "</size></color>\\n\\n" + LocalizationManager.GetTermTranslation("LEVEL_MODE/NINJA_MODE_TO_UNLOCK_TEXT"), DataManager.Instance.basicSettings.ninjaModeMinLevel);
        buttonOk.text = LocalizationManager.GetTermTranslation("BUTTON/OK");
		popup.SetTitleText(LocalizationManager.GetTermTranslation("LEVEL_MODE/LOCKED_TITLE"));
	}

	#endregion
	
	#region UI Events

	void On_ButtonUp(StandardButton button)
	{
		// A null button would throw here, unlike the level-complete popup, which checks for it.
		// buttons
		if (button.buttonName == "Ok") popup.Close();
	}

	#endregion

	#region Popup Callbacks

	public override void OnButtonStatusChanged(bool enabled)
	{
		buttonOk.isActive = enabled;
	}

	#endregion
}
