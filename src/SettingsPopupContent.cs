/*
 * Runs the settings popup. It loads the current sound, music, language and quality choices into
 * the buttons, arranges the button rows, and applies each toggle immediately through DataManager,
 * LocalizationManager or QualityManager. The starting values are kept so OnExitScreen logs only
 * the settings that changed and sends a changed language to the server once. Login-state and
 * language events re-run UpdateFacebookButton, which also moves the layout depending on whether
 * the login button is shown.
 */
using UnityEngine;
using System;

using I2.Loc;
using GameSparks.Core;
using GameSparks.Api.Responses;
using Facebook.Unity;
using Prime31;
using TMPro;

public class SettingsPopupContent : PopupContent
{
    private DataManager dataManager;
    private GSManager gsManager;

    // Since we use Hover Button Changes On Selected or Unselcted States, this is for optimization...
    private bool firstSoundSet;
    /// <summary>
    /// Snapshots taken in Init; OnExitScreen compares them with the current values to log changes.
    /// </summary>
    private bool firstMusicSet;
    private string firstLangCodeSet;
    private QualityManager.QualityPreset firstQualityPresetSet;

    // Button Containers
    [Header("Button Container")]
    public Transform soundButtonContainer;
    public Transform musicButtonContainer;
    public Transform qualityButtonContainer;
    public Transform languageButtonContainer;
    public Transform achievementButtonContainer;
    public Transform faqButtonContainer;
    public Transform aboutButtonContainer;

    // Buttons
    [Header("Buttons")]
    public CircleButton buttonSound;
    public CircleButton buttonMusic;
    public CircleButton buttonLangugage;
    public CircleButton buttonAchievements;
    public CircleButton buttonFAQ;
    public CircleButton buttonAbout;
    public CircleButton buttonQuality;
    public FacebookButton buttonFacebook;

    // Labels
    [Header("Labels")]
    public TextMeshPro labelSound;
    public TextMeshPro labelMusic;
    public TextMeshPro labelLanguage;
    public TextMeshPro labelAchievements;
    public TextMeshPro labelFAQ;
    public TextMeshPro labelAbout;
    public TextMeshPro labelQuality;
    public TextMeshPro labelUserID;

    // Others
    [Header("Others")]
    public Transform settingsConatiner;

    /// <summary>
    /// dataManager and gsManager are assigned here, not in Awake, so the event handlers that use
    /// them rely on Init having run.
    /// </summary>
    public void Init(string refererInfo)
    {
        dataManager = DataManager.Instance;
        gsManager = GSManager.Instance;

        UpdateUserLabel();

        // Both the buttons and the snapshots take the stored flags in one assignment.
        firstSoundSet = buttonSound.isOn = dataManager.isSoundEnabled;
        firstMusicSet = buttonMusic.isOn = dataManager.isMusicEnabled;

        firstLangCodeSet = LocalizationManager.CurrentLanguageCode;
        buttonLangugage.SetSelectedItem(firstLangCodeSet);

        firstQualityPresetSet = QualityManager.selectedQualityPreset;

        // Places sound, music and quality side by side at x -1.5, 0 and 1.5 at 90% scale, and
        // makes the quality container visible.
        Vector3 pos = soundButtonContainer.localPosition;
        pos.x = -1.5f;
        soundButtonContainer.localPosition = pos;
        soundButtonContainer.localScale = new Vector3(0.9f, 0.9f, 1);

        pos = musicButtonContainer.localPosition;
        pos.x = 0f;
        musicButtonContainer.localPosition = pos;
        musicButtonContainer.localScale = new Vector3(0.9f, 0.9f, 1);

        pos = qualityButtonContainer.localPosition;
        pos.x = 1.5f;
        qualityButtonContainer.localPosition = pos;
        qualityButtonContainer.localScale = new Vector3(0.9f, 0.9f, 1);

        qualityButtonContainer.gameObject.SetActive(true);

        buttonQuality.SetSelectedItem(firstQualityPresetSet.ToString());

        // The lower row is moved up by 0.125 relative to its current position rather than set to a
        // fixed value.
        pos = languageButtonContainer.localPosition;
        pos.y += 0.125f;
        languageButtonContainer.localPosition = pos;

        pos = achievementButtonContainer.localPosition;
        pos.y += 0.125f;
        achievementButtonContainer.localPosition = pos;

        pos = faqButtonContainer.localPosition;
        pos.y += 0.125f;
        faqButtonContainer.localPosition = pos;

        pos = aboutButtonContainer.localPosition;
        pos.y += 0.125f;
        aboutButtonContainer.localPosition = pos;

        UpdateTexts();
        UpdateFacebookButton();

        AnalyticsManager.LogEvent("UI:Settings:Open:" + refererInfo);
    }

    private void UpdateTexts()
    {
        popup.titleText = LocalizationManager.GetTermTranslation("SETTINGS/TITLE");

        labelSound.text = LocalizationManager.GetTermTranslation("SETTINGS/SOUND");
        labelMusic.text = LocalizationManager.GetTermTranslation("SETTINGS/MUSIC");
        labelLanguage.text = LocalizationManager.GetTermTranslation("SETTINGS/LANGUAGE");
        labelAchievements.text = LocalizationManager.GetTermTranslation("SETTINGS/ACHIEVEMENTS");
        labelFAQ.text = LocalizationManager.GetTermTranslation("SETTINGS/CONTACT_US");
        labelAbout.text = LocalizationManager.GetTermTranslation("SETTINGS/ABOUT");
        labelQuality.text = LocalizationManager.GetTermTranslation("SETTINGS/QUALITY");
    }

    void UpdateUserLabel()
    {
        // For example, version 1.2, build 45, settings 3 and level data 7 give version 1.2.45
        // (3,7), followed by the player id.
        labelUserID.text = String.Format("version {0}.{1} ({2},{3})\\n{4}",
            BundleInfo.version, BundleInfo.buildNumber,
            dataManager.settingsVersion, dataManager.levelDataVersion,
            dataManager.currentPlayerId
            );
    }

    private void On_ButtonUp(Button button)
    {
        if (button == null)
            return;

        var name = button.buttonName;
        if (name == "Sound")
        {
            // Sound and music flip the stored flag directly; the snapshot from Init is left
            // untouched for OnExitScreen.
            dataManager.isSoundEnabled = !dataManager.isSoundEnabled;
        }
        else if (name == "Music")
        {
            dataManager.isMusicEnabled = !dataManager.isMusicEnabled;
        }
        else if (name == "Language")
        {
            // The new language code comes from the circle button's current item name.
            ChangeLanguage(((CircleButton)button).currentItemName);
        }
        else if (name == "Achievements")
        {
            AchievementManager.ShowAchievementsViewController();
            AnalyticsManager.LogEvent("UI:Settings:Achievements");
        }
        else if (name == "FAQ")
        {
            ContactUs();
            AnalyticsManager.LogEvent("UI:Settings:FAQ");
        }
        else if (name == "About")
        {
            Popup itemPopup = PopupManager.CreateAbout();
            itemPopup.Show(true, true);

            AnalyticsManager.LogEvent("UI:Settings:About");
        }
        else if (name == "Facebook")
        {
            // Mirrors UpdateFacebookButton's conditions: logout only when logged in and allowed,
            // login only when logged out and allowed. Any other state does nothing.
            if(gsManager.IsFacebookLoggedIn() && gsManager.IsFacebookLogoutPossible())
            {
                gsManager.UserPressedFacebookLogOutButton();
                AnalyticsManager.LogEvent("Social:Facebook:Disconnect:Settings");
            }
            else if(!gsManager.IsFacebookLoggedIn() && gsManager.IsFacebookLoginPossible())
            {
                gsManager.UserPressedFacebookLogInButton();
                AnalyticsManager.LogEvent("Social:Facebook:Connect:Settings");
            }
        }
        else if (name == "Quality")
        {
            QualityButtonPressed();
        }
    }

    /// <summary>
    /// Raising LanguageChanged also reaches this popup's OnLanguageChanged, which relabels it; the
    /// server is only told on exit.
    /// </summary>
    void ChangeLanguage(string languageCode)
    {
        LocalizationManager.CurrentLanguageCode = languageCode;
        EventManager.LanguageChanged();
    }

    void OnFacebookStatusChange(bool status)
    {
        UpdateFacebookButton();
    }

    /// <summary>
    /// Shows a disconnect or connect button, or hides it when neither action is possible. With the
    /// button hidden, the settings block moves to y -0.381 and the user label to -3.539, instead of
    /// 0 and -3.655.
    /// </summary>
    private void UpdateFacebookButton()
    {
        bool showFacebookButton = true;
        if (gsManager.IsFacebookLoggedIn() && gsManager.IsFacebookLogoutPossible())
        {
            buttonFacebook.gameObject.SetActive(true);
            buttonFacebook.SetAsDisconnectButton();
        }
        else if(!gsManager.IsFacebookLoggedIn() && gsManager.IsFacebookLoginPossible())
        {
            buttonFacebook.gameObject.SetActive(true);
            buttonFacebook.SetAsConnectButton();
        }
        else
        {
            buttonFacebook.gameObject.SetActive(false);
            showFacebookButton = false;
        }

        float settingsContainerLocalY;
        float userIDLabelLocalY;
        if(showFacebookButton)
        {
            // Show Disconnect Button
            settingsContainerLocalY = 0f;
            userIDLabelLocalY = -3.655f;
        }
        else
        {
            // Don't operate with Facebook yet, hide Facebook button
            settingsContainerLocalY = -0.381f;
            userIDLabelLocalY = -3.539f;
        }

        Vector3 settingsContainerPosition = settingsConatiner.localPosition;
        settingsContainerPosition.y = settingsContainerLocalY;
        settingsConatiner.localPosition = settingsContainerPosition;

        Vector3 userIDLabelPosition = labelUserID.transform.localPosition;
        userIDLabelPosition.y = userIDLabelLocalY;
        labelUserID.transform.localPosition = userIDLabelPosition;
    }

    void ContactUs()
    {
        string recipient = "support@mail.example";
        // The subject carries the player id and version numbers, for example Inquiry [id][1.2.45 -
        // (3,7)].
        string subject = string.Format("Inquiry [{0}][{1}.{2} - ({3},{4})]",
            dataManager.currentPlayerId,
            BundleInfo.version, BundleInfo.buildNumber,
            dataManager.settingsVersion, dataManager.levelDataVersion);

        // The body is HTML with line breaks, and all known player ids are appended when there are
        // any.
        string htmlBody = "<br><br>Please describe your issue above this line.";

        string allIds = dataManager.GetAllPlayerIds();
        if (!String.IsNullOrEmpty(allIds))
        {
            htmlBody += "<br>" + allIds;
        }

        EtceteraAndroid.showEmailComposer(recipient, subject, htmlBody, true);

        AnalyticsManager.LogEvent("UI:Settings:Contact Us");
    }
    
    private void QualityButtonPressed()
    {
        // The preset is applied as soon as the button is pressed; selecting High also shows a
        // reminder dialog.
        string qualityPresetString = buttonQuality.currentItemName;
        QualityManager.SetQualityPreset(qualityPresetString);

        // Special dialog here
        if (qualityPresetString == QualityManager.QualityPreset.High.ToString())
        {
            ShowTextInfoPopup(
                null,
                LocalizationManager.GetTermTranslation("SETTINGS/QUALITY/ANDROID_HIGH/REMINDER_TITLE"), 
                LocalizationManager.GetTermTranslation("SETTINGS/QUALITY/ANDROID_HIGH/REMINDER_TEXT"),
                LocalizationManager.GetTermTranslation("BUTTON/OK")
            );
        }
    }

    /// <summary>
    /// Keeps the player id in the version label current when the user switches.
    /// </summary>
    void OnUserChanged(string playerId, UserData userData)
    {
        UpdateUserLabel();
    }

    /// <summary>
    /// Texts and the login button layout are both rebuilt after a language change.
    /// </summary>
    private void OnLanguageChanged()
    {
        UpdateTexts();
        UpdateFacebookButton();
    }

    private void ShowTextInfoPopup(string popupTitle, string textTitle, string text, string buttonText)
    {
        Popup itemPopup = PopupManager.CreateTextInfo(popupTitle, textTitle, text, buttonText);
        itemPopup.Show(true, true);
    }

    public override void OnButtonStatusChanged(bool enabled)
    {
        buttonSound.isActive = enabled;
        buttonMusic.isActive = enabled;
        buttonLangugage.isActive = enabled;
        buttonAchievements.isActive = enabled;
        buttonFAQ.isActive = enabled;
        buttonAbout.isActive = enabled;
        buttonFacebook.isActive = enabled;
        buttonQuality.isActive = enabled;
    }

    /// <summary>
    /// Each setting is compared with its snapshot from Init and logged only if it differs, so
    /// toggling sound twice logs nothing. A changed language is also sent to the server here, once
    /// per exit.
    /// </summary>
    public override void OnExitScreen()
    {
        base.OnExitScreen();

        bool currentSoundSet = dataManager.isSoundEnabled;
        if (firstSoundSet != currentSoundSet)
        {
            AnalyticsManager.LogEvent("UI:Settings:Sound:" + (currentSoundSet ? "On" : "Off"));
        }

        bool currentMusicSet = dataManager.isMusicEnabled;
        if (firstMusicSet != currentMusicSet)
        {
            AnalyticsManager.LogEvent("UI:Settings:Music:" + (currentMusicSet ? "On" : "Off"));
        }

        string currentLangCodeSet = LocalizationManager.CurrentLanguageCode;
        if (firstLangCodeSet != currentLangCodeSet)
        {
            AnalyticsManager.LogEvent("UI:Settings:Language:" + currentLangCodeSet);
            gsManager.ChangeLanguageCode(currentLangCodeSet);
        }

        QualityManager.QualityPreset currentQualityPresetSet = QualityManager.selectedQualityPreset;
        if (firstQualityPresetSet != currentQualityPresetSet)
        {
            AnalyticsManager.LogEvent("UI:Settings:Quality:" + currentQualityPresetSet.ToString());
        }
    }

    public override void OnCloseButtonPressed()
    {
        base.OnCloseButtonPressed();

        AnalyticsManager.LogEvent("UI:Settings:Close");
    }
    
    /// <summary>
    /// Subscribes to login and language events. UnregisterEvents removes them in both OnDisable and
    /// OnDestroy, and removing a handler that is not present is a no-op.
    /// </summary>
    void OnEnable()
    {
        GSEventManager.OnFacebookAuthChange += OnFacebookStatusChange;
        GSEventManager.OnFacebookLoginPossibleChanged += OnFacebookStatusChange; // Required for LoginPossible-LoginNotPossible cases

        EventManager.OnUserChanged += OnUserChanged;
        EventManager.OnLanguageChanged += OnLanguageChanged;
    }

    void OnDisable()
    {
        UnregisterEvents();
    }

    void OnDestroy()
    {
        UnregisterEvents();
    }

    void UnregisterEvents()
    {
        GSEventManager.OnFacebookAuthChange -= OnFacebookStatusChange;
        GSEventManager.OnFacebookLoginPossibleChanged -= OnFacebookStatusChange; // Required for LoginPossible-LoginNotPossible cases

        EventManager.OnUserChanged -= OnUserChanged;
        EventManager.OnLanguageChanged -= OnLanguageChanged;
    }
}
