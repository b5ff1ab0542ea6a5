using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using I2.Loc;
using Holoville.HOTween;
using iSlash;

/// <summary>
/// Runs the map screen's overlay UI. ShowMap turns input off, then picks at most one opening popup
/// in priority order: ninja-mode unlocked, then starter pack, then welcome social. Any popup it
/// picks stops the map from opening its own. It then lays out the corner buttons, sliding them in
/// when coming from the main menu, and asks the map to set itself up. When the map reports ready,
/// OnMapReady turns input back on unless a popup or tutorial still needs it off. Static events,
/// subscribed while enabled, keep button state in step with popups, map actions, offers, user data
/// and Facebook status.
/// </summary>
public class MapMenu : MonoBehaviour
{
    private DataManager dataManager;
    private OfferManager offerManager;
    private SocialManager socialManager;
    private GSManager gsManager;
    private TutorialMapNinjaMode ninjaModeTutorial;
    /// <summary>
    /// Set while the ninja-unlock popup or tutorial is pending. It keeps OnMapReady from turning
    /// input on and blocks the starter pack and social popups in ShowMap.
    /// </summary>
    private bool isTutorialModeEnabled;
    /// <summary>
    /// Stops a second collected-energy animation from starting while one is queued or playing.
    /// </summary>
    private bool isCollectedEnergyAnimPlaying;
    /// <summary>
    /// Set in ShowMap and cleared in OnMapReady, so the starter pack popup opens only once the map
    /// is ready.
    /// </summary>
    private bool willOpenStarterPackPopup;

    [Header("Linked Objects")]
    public AssetManager assetManager;
    public Dashboard dashboard;
    public MenuController menuController;
    public Map map;
    public Transform modeButtonsContainer;
    public Button btnHome;
    public Button btnSettings;
    public Button btnInvite;
    public MessagesButton btnMessages;
    public StarterPackButton btnStarterPack;
    public LevelModeButton btnNinjaMode;
    public LevelModeButton btnCasualMode;

    void Awake()
    {
        dataManager = DataManager.Instance;
        offerManager = OfferManager.Instance;
        socialManager = SocialManager.Instance;
        gsManager = GSManager.Instance;

        // Game data is reloaded only when the config flag is on and not running in the editor.
        if (Config.LOAD_DATA_FROM_DOCUMENTS && !Application.isEditor)
        {
            dataManager.UpdateGameData();
        }

        // The map calls back by method name on this GameObject, so renaming OnMapReady breaks the
        // callback.
        map.SetMapReadyCallback(gameObject, "OnMapReady");
        // The starter pack button's activeSelf serves as its shown/hidden flag, so it must start
        // inactive.
        btnStarterPack.gameObject.SetActive(false);
    }

    void Start()
    {
        // The first sync uses no animation, so the mode buttons appear already in place.
        UpdateMessageBadge();
        UpdateLevelModeButtons();
    }

    public void ShowMap(int levelToShow = -1, bool openPopup = false, bool fromMainMenu = false)
    {
        // Input stays off until OnMapReady, or until a popup or tutorial flow turns it back on.
        SetInputEnabled(false);

        if (dataManager.currentLevelMode == LevelMode.Casual &&
            dataManager.isLevelModeAvailable(LevelMode.Ninja) &&
            !dataManager.isNinjaLevelsTutorialShowed)
        {
            // Highest priority: a casual player who has newly unlocked ninja mode gets the
            // unlocked popup after 0.5 s. The map's own popup is suppressed.
            StartCoroutine(ShowLevelModeUnlockedPopup(LevelMode.Ninja, 0.5f));
            isTutorialModeEnabled = true;
            openPopup = false;
        }

        // Skipped when billing isn't initialised or the ninja popup is pending. An id of -1 means
        // no starter pack to suggest.
        if (!isTutorialModeEnabled && Unibiller.Initialised)
        {
            int starterPackId = offerManager.GetStarterPackOfferIdForSuggets();
            if (starterPackId != -1)
            {
                offerManager.SetCurrentStarterPackId(starterPackId);
                willOpenStarterPackPopup = true;
                openPopup = false;
            }
        }

        // Only when entering from the main menu and when neither higher-priority popup was chosen.
        if (fromMainMenu && !isTutorialModeEnabled && !willOpenStarterPackPopup && CanShowWelcomeSocialPopup())
        {
            ShowSendEnergyToFriendPopup("Game");
            // Stores the show time that CanShowWelcomeSocialPopup measures its cooldown from.
            dataManager.welcomeSocialPopupLastShowTime = Ixtefen.Utils.GetGMTInSeconds();
            openPopup = false;
        }

        // These calls run after the popup choice, because the openPopup value passed to the map
        // depends on it.
        CheckCollectedEnergy();
        ShowUI(fromMainMenu);
        map.SetMap(levelToShow, openPopup);

        // The map ad is for arriving from the main menu. Otherwise a level-complete ad can play if
        // the current level was just unlocked.
        if (fromMainMenu)
        {
            if (AdManager.ShouldShowAdInLocation(AdManager.AdLocation.Map))
            {
                AdManager.ShowAdInLocation(AdManager.AdLocation.Map);
            }
        }
        else if (dataManager.IsCurrentLevelJustUnlocked && AdManager.ShouldShowAdInLocation(AdManager.AdLocation.LevelComplete))
        {
            AdManager.ShowAdInLocation(AdManager.AdLocation.LevelComplete);
        }
    }

    /// <summary>
    /// Static, so the check happens at most once per app run, even across MapMenu instances.
    /// </summary>
    static bool welcomeSocialPopupCheckedAtThisSession = false;

    /// <summary>
    /// The session flag is set only after the Facebook login and friend-list checks pass, so those
    /// two can be retried later. The launch-count and cooldown checks can't. Example: 3 launches
    /// needed, 3 made, an 86400 s cooldown and 90000 s since the last show gives true.
    /// </summary>
    bool CanShowWelcomeSocialPopup()
    {
        if (welcomeSocialPopupCheckedAtThisSession || !gsManager.IsFacebookLoggedIn())
        {
            return false;
        }

        List<SocialManager.FriendProfile> friendProfiles = socialManager.friendProfiles;
        if (friendProfiles == null || friendProfiles.Count == 0)
        {
            return false;
        }

        welcomeSocialPopupCheckedAtThisSession = true;

        BasicGameSettings basicGameSettings = dataManager.basicSettings;
        if (dataManager.gameLaunchCount >= basicGameSettings.welcomeSocialPopupLaunchesUntilPrompt)
        {
            return (Ixtefen.Utils.GetGMTInSeconds() - dataManager.welcomeSocialPopupLastShowTime) >= basicGameSettings.welcomeSocialPopupSecondsBetweenPrompts;
        }
        return false;
    }

    void ShowSendEnergyToFriendPopup(string refererInfo)
    {
        // The null argument and refererInfo are passed to the popup factory unchanged.
        Popup popup = PopupManager.CreateFriendList(FriendListContent.ActionType.SendEnergy, null, refererInfo);
        popup.Show(true, true);
    }

    /* Callbacks */

    void OnMapReady()
    {
        // Called by name from the map. A pending starter pack popup opens after 0.5 s and its
        // coroutine keeps input off. A pending tutorial also leaves input off.
        if (willOpenStarterPackPopup)
        {
            willOpenStarterPackPopup = false;
            StartCoroutine(ShowStarterPackPopup(0.5f, "Game"));
        }
        else if (!isTutorialModeEnabled)
        {
            SetInputEnabled(true);
        }
    }

    // MARK: - UI

    private void ShowUI(bool fromMainMenu)
    {
        // Positions are in orthographic world units from the screen center. baseX is the right
        // content edge and -baseX the left one.
        float screenHalfWidth = Device.orthoScreenWidth * 0.5f;
        float screenHalfHeight = Device.orthoScreenHeight * 0.5f;
        float baseX = screenHalfWidth - Config.uiContentMargin;

        // Mode
        const float modeButtonWidth = 1.25f;

        // The mode container sits half a button width inside the right edge, 1.486 below the top.
        Vector3 position2 = new Vector3(baseX - modeButtonWidth * 0.5f, screenHalfHeight - 1.486f, 0);
        modeButtonsContainer.localPosition = position2;

        if (fromMainMenu)
        {
            // HOTween.From moves from the given value to the current one. Shifting x by one button
            // width slides the container in from the right.
            position2.x += modeButtonWidth;
            HOTween.From(modeButtonsContainer, 0.25f,
                new TweenParms().
                    Delay(0.05f).
                    Prop("localPosition", position2).
                    Ease(EaseType.EaseOutSine));
        }

        // Top Left
        Vector3 position = btnSettings.transform.position;
        // Only x changes: the settings button's right edge is aligned to baseX.
        position.x = baseX - btnSettings.size.x * 0.5f;
        btnSettings.transform.position = position;

        float homeButtonSize = btnHome.size.x * 0.5f;
        float messagesButtonSize = btnMessages.size.x * 0.5f;

        Vector3 startPosition = btnHome.transform.position;
        // One home half-width past the left screen edge, so the slide starts fully off screen.
        // Messages and invite start from this point too.
        startPosition.x = -(screenHalfWidth + homeButtonSize);

        Vector3 topLeftPosition1 = startPosition;
        topLeftPosition1.x = -baseX + homeButtonSize;
        btnHome.transform.position = topLeftPosition1;

        if (fromMainMenu)
        {
            HOTween.From(btnHome.transform, 0.25f,
                new TweenParms().
                    Delay(0.15f).
                    Prop("position", startPosition).
                    Ease(EaseType.EaseOutSine));
        }

        // Adds the 0.05 gap plus both half-widths. Half-widths of 0.5 and 0.5 put the messages
        // button 1.05 right of home.
        topLeftPosition1.x += 0.05f + homeButtonSize + messagesButtonSize;
        btnMessages.transform.position = topLeftPosition1;

        if (fromMainMenu)
        {
            // Messages starts 0.1 s before home. Both slide in from the same off-screen point.
            HOTween.From(btnMessages.transform, 0.25f,
                new TweenParms().
                    Delay(0.05f).
                    Prop("position", startPosition).
                    Ease(EaseType.EaseOutSine));
        }

        float appInviteButtonSize = btnInvite.size.x * 0.5f;

        Vector3 topLeftPosition3 = startPosition;
        // The invite button sits one row below the home button; this value is also the invite
        // button's start point for the slide-in.
        topLeftPosition3.y -= 0.05f + homeButtonSize + appInviteButtonSize;


        // Invite is left-aligned with its own half-width on the row set up above.
        Vector3 topLeftPosition2 = topLeftPosition3;
        topLeftPosition2.x = -baseX + appInviteButtonSize;
        btnInvite.transform.position = topLeftPosition2;

        if (fromMainMenu)
        {
            // The largest delay, so invite arrives last.
            HOTween.From(btnInvite.transform, 0.25f,
                new TweenParms().
                    Delay(0.25f).
                    Prop("position", topLeftPosition3).
                    Ease(EaseType.EaseOutSine));
        }

        // Top Middle
        if (Unibiller.Initialised && offerManager.isStarterPackOfferActive)
        {
            // The button appears only when billing is initialised and the offer is active. The
            // same check runs in OnStarterPackChanged.
            ShowStarterPackButton();
        }

        UpdateSocialButtons();
    }

    private void UpdateSocialButtons()
    {
        // Both buttons show whenever the user is logged in or can log in. The Messages button then
        // picks between the messages and connect popups.
        if (gsManager.IsFacebookLoggedIn() || gsManager.IsFacebookLoginPossible())
        {
            btnMessages.gameObject.SetActive(true);
            btnInvite.gameObject.SetActive(true);
        }
        else
        {
            btnMessages.gameObject.SetActive(false);
            btnInvite.gameObject.SetActive(false);
        }
    }

    // MARK: - Level Mode

    private void SwitchLevelMode(LevelMode mode)
    {
        // Logs the mode name, for example "UI:Map:LevelMode:Ninja".
        map.SwitchLevelMode(mode);
        ChangeLevelModeButton(mode);
        AnalyticsManager.LogEvent("UI:Map:LevelMode:" + mode.ToString());
    }

    /// <summary>
    /// Only the button that switches to the other mode is visible.
    /// </summary>
    private void ChangeLevelModeButton(LevelMode levelMode)
    {
        if (levelMode == LevelMode.Ninja)
        {
            HideNinjaModeButton();
            ShowCasualModeButton();
        }
        else
        {
            HideCasualModeButton();
            ShowNinjaModeButton();
        }
    }

    private void ShowNinjaModeButton(bool withAnimation = true)
    {
        bool isNinjaModeAvailable = dataManager.isLevelModeAvailable(LevelMode.Ninja);

        // A null title when ninja mode is available. When locked, the title is the translated text
        // with the minimum level filled in.
        string title = null;
        if (!isNinjaModeAvailable)
        {
            title = string.Format(LocalizationManager.GetTermTranslation("LEVEL_MODE/NINJA_MODE_BUTTON_TEXT"),
                                  dataManager.basicSettings.ninjaModeMinLevel);
        }

        btnNinjaMode.Show(title, isNinjaModeAvailable, withAnimation);
    }

    private void HideNinjaModeButton(bool withAnimation = true)
    {
        btnNinjaMode.Hide(withAnimation);
    }

    private void ShowCasualModeButton(bool withAnimation = true)
    {
        // Casual mode is always available, so it gets no title or lock.
        btnCasualMode.Show(null, true, withAnimation);
    }

    private void HideCasualModeButton(bool withAnimation = true)
    {
        btnCasualMode.Hide(withAnimation);
    }

    /// <summary>
    /// Unanimated sync from the stored mode. It runs on Start and whenever user data changes.
    /// </summary>
    private void UpdateLevelModeButtons()
    {
        if (dataManager.currentLevelMode == LevelMode.Casual)
        {
            HideCasualModeButton(false);
            ShowNinjaModeButton(false);
        }
        else
        {
            ShowCasualModeButton(false);
            HideNinjaModeButton(false);
        }
    }

    // MARK: - Tutorial Ninja Mode

    private void StartNinjaModeTutorial()
    {
        // The flag is set before the coroutine runs, so OnMapReady won't turn input back on in the
        // meantime.
        isTutorialModeEnabled = true;
        StartCoroutine(StartNinjaModeTutorial(0.0f));
    }

    private IEnumerator StartNinjaModeTutorial(float delay)
    {
        yield return new WaitForSeconds(delay);

        // The menu buttons, map and dashboard are all locked first. The ninja button is then
        // turned back on, so it is the only thing that responds.
        SetInputEnabled(false);
        map.SetInputEnabled(false);
        dashboard.SetActive(false);

        btnNinjaMode.isActive = true;
        btnNinjaMode.Unlocked(true);
        btnNinjaMode.SetText(null);

        // Marked as shown when the tutorial starts, not when it ends.
        dataManager.isNinjaLevelsTutorialShowed = true;

        ninjaModeTutorial = Object.Instantiate(assetManager.GetGameObject("Tutorial Ninja Mode")).GetComponent<TutorialMapNinjaMode>();
        // The tutorial is placed at the ninja button's world position, with the main camera passed
        // along.
        ninjaModeTutorial.Init(btnNinjaMode.transform.position, Camera.main);

        AnalyticsManager.LogEvent("Tutorial:NinjaMode:Start");
    }

    private void StopNinjaModeTutorial()
    {
        // Runs from On_ButtonUp when the ninja button is tapped during the tutorial, before the
        // mode switch.
        isTutorialModeEnabled = false;
        ninjaModeTutorial.Hide();
        ninjaModeTutorial = null;

        AnalyticsManager.LogEvent("Tutorial:NinjaMode:Complete");
    }

    // MARK: - Starter Pack

    private void ShowStarterPackButton()
    {
        // Already active means shown or still hiding, so a repeat call doesn't restart the
        // drop-in.
        if (btnStarterPack.gameObject.activeSelf)
            return;

        float screenHalfWidth = Device.orthoScreenWidth * 0.5f;
        float screenHalfHeight = Device.orthoScreenHeight * 0.5f;

        Transform transform = btnStarterPack.transform;
        // The rest point is top-left, 0.27 above the screen's top edge. The button starts 2.5
        // higher still.
        Vector3 position = new Vector3(-screenHalfWidth + Config.uiContentMargin + 0.632f, screenHalfHeight + 0.27f, 0);
        position.y += 2.5f;
        transform.localPosition = position;
        // The targets, relative to that rest point, are -0.2, 0, -0.1, -0.05, then -0.07. That
        // makes a shrinking bounce ending 0.2 above the top edge.
        position.y -= 2.7f;

        Tweener tweener1 = HOTween.To(transform, 0.15f, new TweenParms().Prop("localPosition", position));
        position.y += 0.2f;
        Tweener tweener2 = HOTween.To(transform, 0.15f, new TweenParms().Prop("localPosition", position));
        position.y -= 0.1f;
        Tweener tweener3 = HOTween.To(transform, 0.125f, new TweenParms().Prop("localPosition", position));
        position.y += 0.05f;
        Tweener tweener4 = HOTween.To(transform, 0.1f, new TweenParms().Prop("localPosition", position));
        position.y -= 0.02f;
        Tweener tweener5 = HOTween.To(transform, 0.1f, new TweenParms().Prop("localPosition", position));

        // A 0.25 s pause, then the five tweens back to back, about 0.625 s in all.
        Sequence sequence = new Sequence(new SequenceParms());
        sequence.AppendInterval(0.25f);
        sequence.Append(tweener1);
        sequence.Append(tweener2);
        sequence.Append(tweener3);
        sequence.Append(tweener4);
        sequence.Append(tweener5);
        sequence.Play();

        // Activated at once, so the drop-in can be seen and later calls return early.
        btnStarterPack.gameObject.SetActive(true);
    }

    private void HideStarterPackButton()
    {
        // While the 0.35 s hide runs the button is still active. So ShowStarterPackButton returns
        // early during that time.
        if (!btnStarterPack.gameObject.activeSelf)
            return;

        Transform transform = btnStarterPack.transform;
        Vector3 position = transform.localPosition;
        position.y += 2.5f;
        // EaseInBack dips slightly down before rising 2.5 units out of view. Deactivation waits
        // for the completion callback.
        HOTween.To(transform, 0.35f,
                   new TweenParms().
                    Prop("localPosition", position).
                    Ease(EaseType.EaseInBack).
                    OnComplete(OnStarterPackButtonHideAnimDidFinish));
    }

    private void OnStarterPackButtonHideAnimDidFinish()
    {
        btnStarterPack.gameObject.SetActive(false);
    }


    /// <summary>
    /// Registered by name as the starter pack popup's close callback. The button stays if the offer
    /// is still active.
    /// </summary>
    void OnStarterPackPopupClosed()
    {
        if (!offerManager.isStarterPackOfferActive)
        {
            HideStarterPackButton();
        }
    }

    // MARK: - Message

    private void UpdateMessageBadge()
    {
        // Counts messages neither started nor finished. An empty list gives a badge of 0.
        int badgeCount = 0;
        foreach (ISMessages.Message message in socialManager.messages)
        {
            if (!message.messageStartedProcessing && !message.messageCompletedProcessing)
            {
                badgeCount += 1;
            }
        }

        btnMessages.SetBadge(badgeCount);
    }

    private void OnMessagesUpdated()
    {
        UpdateMessageBadge();
    }

    private void OnMessageStatusUpdated()
    {
        UpdateMessageBadge();
    }

    void ShowLevelModeRequirementsPopup(LevelMode mode)
    {
        // The analytics event names ninja mode whatever mode is passed in.
        Popup popup = PopupManager.CreateLevelModeRequiretments(mode);
        popup.Show(true, true);

        AnalyticsManager.LogEvent("UI:Map:LevelMode:NinjaRequirementPopup");
    }

    IEnumerator ShowLevelModeUnlockedPopup(LevelMode mode, float delay)
    {
        // Input is turned off before the wait, so nothing can be tapped during the delay.
        SetInputEnabled(false);
        map.SetInputEnabled(false);

        yield return new WaitForSeconds(delay);

        ShowLevelModeUnlockedPopup(mode);
    }

    void ShowLevelModeUnlockedPopup(LevelMode mode)
    {
        // The popup gets this MapMenu as well as the mode.
        Popup popup = PopupManager.CreateLevelModeUnlocked(this, mode);
        popup.Show(true, true);
    }

    void ShowMessagesPopup()
    {
        Popup popup = null;
        // Without Facebook login, the connect popup opens instead, tagged "Messages".
        if (gsManager.IsFacebookLoggedIn())
        {
            popup = PopupManager.CreateMessages();
        }
        else
        {
            popup = PopupManager.CreateFacebookConnect("Messages");
        }

        popup.Show(true, true);
    }

    IEnumerator ShowStarterPackPopup(float delay, string refererInfo)
    {
        // Same pattern as the unlocked-popup coroutine: input is locked before the delay.
        SetInputEnabled(false);
        map.SetInputEnabled(false);

        yield return new WaitForSeconds(delay);

        ShowStarterPackPopup(refererInfo);
    }

    void ShowStarterPackPopup(string refererInfo)
    {
        Popup popup = PopupManager.CreateStarterPack(refererInfo);
        // The close callback is by method name, so renaming OnStarterPackPopupClosed breaks it.
        popup.SetCloseCallBack(gameObject, "OnStarterPackPopupClosed");
        popup.Show(true, true);
    }

    void ShowSettingsPopup()
    {
        Popup popup = PopupManager.CreateSettings("Map");
        popup.Show(true, true);
    }

    void ShowAppInvitePopup()
    {
        FBMessenger.AppInviteButtonPressed();
        AnalyticsManager.LogEvent("Social:Facebook:AppInvite");
    }

    void SetInputEnabled(bool enabled)
    {
        // One chained assignment gives all seven buttons the same flag. The map and dashboard are
        // locked separately where needed.
        btnNinjaMode.isActive = btnCasualMode.isActive = btnHome.isActive = btnStarterPack.isActive = btnMessages.isActive = btnInvite.isActive = btnSettings.isActive = enabled;
    }

    private void On_ButtonUp(Button button)
    {
        // Cases match each button's buttonName string. Unmatched names are ignored.
        switch (button.buttonName)
        {
            case "NinjaMode":
                // A locked ninja mode shows its requirements instead of switching.
                if (dataManager.isLevelModeAvailable(LevelMode.Ninja))
                {
                    if (isTutorialModeEnabled)
                    {
                        StopNinjaModeTutorial();
                    }

                    SwitchLevelMode(LevelMode.Ninja);
                }
                else
                {
                    ShowLevelModeRequirementsPopup(LevelMode.Ninja);
                }
                break;
            case "CasualMode":
                SwitchLevelMode(LevelMode.Casual);
                break;

            case "Home":
                ShowHomeMenu();
                break;

            case "Settings":
                ShowSettingsPopup();
                break;

            case "Messages":
                ShowMessagesPopup();
                break;

            case "StarterPack":
                ShowStarterPackPopup("User");
                break;

            case "AppInvite":
                ShowAppInvitePopup();
                break;
        }

    }

    void ShowHomeMenu()
    {
        menuController.ShowMainMenu();
        AnalyticsManager.LogEvent("UI:Map:Home");
    }

    #region Collected Energy

    void CheckCollectedEnergy()
    {
        // Runs only when the energy item count is exactly 0, some collected energy exists, and no
        // animation is pending.
        if (isCollectedEnergyAnimPlaying ||
            dataManager.energyItem.count != 0 ||
            dataManager.collectedEnergyCount == 0)
        {
            return;
        }

        StartCoroutine(UseCollectedEnergy(0.5f));
    }

    IEnumerator UseCollectedEnergy(float delay)
    {
        // Set before the wait, so calls during the 0.5 s delay are ignored.
        isCollectedEnergyAnimPlaying = true;

        yield return new WaitForSeconds(delay);

        CollectedEnergyUse collectedEnergyUse = GameObject.Instantiate(assetManager.GetGameObject("Collected Energy Use")).GetComponent<CollectedEnergyUse>();

        Vector3 startPosition = dashboard.energyCell.transform.position;
        // The effect starts 1.25 below the energy cell and ends at its icon.
        // OnCollectedEnergyAnimDidFinish is called by name when it ends.
        startPosition.y -= 1.25f;

        Vector3 endPosition = dashboard.energyCell.icon.transform.position;
        collectedEnergyUse.Init(startPosition, endPosition, 0.8f, 101, gameObject, null, "OnCollectedEnergyAnimDidFinish");
    }

    void OnCollectedEnergyAnimDidFinish()
    {
        isCollectedEnergyAnimPlaying = false;
    }

    #endregion

    // MARK: - Events

    void OnPopupLayerVisible()
    {
        // Any popup layer locks the menu buttons.
        SetInputEnabled(false);
    }

    void OnPopupLayerInvisible()
    {
        // Collected energy is rechecked after each popup closes, since a popup may have changed
        // the energy counts.
        SetInputEnabled(true);
        CheckCollectedEnergy();
    }

    void OnMapActionStart()
    {
        // Map actions lock both the menu buttons and the dashboard until they finish.
        SetInputEnabled(false);
        dashboard.isActive = false;
    }

    void OnMapActionDidFinish()
    {
        SetInputEnabled(true);
        dashboard.isActive = true;
    }

    void OnStarterPackChanged(bool active)
    {
        // Becoming active shows the button only if billing is initialised. Becoming inactive
        // always hides it.
        if (active)
        {
            if (Unibiller.Initialised)
            {
                ShowStarterPackButton();
            }
        }
        else
        {
            HideStarterPackButton();
        }
    }

    void OnStarterPackExpired(int starterPackId)
    {
        HideStarterPackButton();
    }

    void OnUserChanged(string playerId, UserData userData)
    {
        UpdateLevelModeButtons();
    }

    void OnUserLevelStatusChanged(LevelMode levelMode, UserData userData)
    {
        UpdateLevelModeButtons();
    }

    void OnFacebookStatusChange(bool status)
    {
        UpdateSocialButtons();
    }

    // MARK: - Input

    void OnAndroidBackButtonPressed()
    {
        // Back follows the home button's input state, so it does nothing while input is locked.
        if (btnHome.isActive)
        {
            ShowHomeMenu();
        }
    }

    // MARK: - Events

    void OnEnable()
    {
        SubscribeEvents();
    }

    void OnDisable()
    {
        UnsubscribeEvents();
    }

    /// <summary>
    /// Also unsubscribes here. Removing a handler that is no longer subscribed has no effect.
    /// </summary>
    void OnDestroy()
    {
        UnsubscribeEvents();
    }

    /// <summary>
    /// These are static events that hold a reference to this component, so every line here needs
    /// its match in UnsubscribeEvents.
    /// </summary>
    private void SubscribeEvents()
    {
        EventManager.OnPopupLayerVisible += OnPopupLayerVisible;
        EventManager.OnPopupLayerInvisible += OnPopupLayerInvisible;

        EventManager.OnStarterPackExpired += OnStarterPackExpired;
        EventManager.OnStarterPackStatusChanged += OnStarterPackChanged;

        EventManager.OnUserChanged += OnUserChanged;
        EventManager.OnUserLevelStatusChanged += OnUserLevelStatusChanged;

        EventManager.OnAndroidBackButtonPressed += OnAndroidBackButtonPressed;

        Map.OnMapActionStart += OnMapActionStart;
        Map.OnMapActionDidFinish += OnMapActionDidFinish;

        GSEventManager.OnMessagesUpdated += OnMessagesUpdated;
        GSEventManager.OnMessageStatusUpdated += OnMessageStatusUpdated;

        // Both Facebook events go to the same handler, since either one can change the social
        // buttons' visibility.
        GSEventManager.OnFacebookAuthChange += OnFacebookStatusChange;
        GSEventManager.OnFacebookLoginPossibleChanged += OnFacebookStatusChange;
    }

    private void UnsubscribeEvents()
    {
        EventManager.OnPopupLayerVisible -= OnPopupLayerVisible;
        EventManager.OnPopupLayerInvisible -= OnPopupLayerInvisible;

        EventManager.OnStarterPackExpired -= OnStarterPackExpired;
        EventManager.OnStarterPackStatusChanged -= OnStarterPackChanged;

        EventManager.OnUserChanged -= OnUserChanged;
        EventManager.OnUserLevelStatusChanged -= OnUserLevelStatusChanged;

        EventManager.OnAndroidBackButtonPressed -= OnAndroidBackButtonPressed;

        Map.OnMapActionStart -= OnMapActionStart;
        Map.OnMapActionDidFinish -= OnMapActionDidFinish;

        GSEventManager.OnMessagesUpdated -= OnMessagesUpdated;
        GSEventManager.OnMessageStatusUpdated -= OnMessageStatusUpdated;

        GSEventManager.OnFacebookAuthChange -= OnFacebookStatusChange;
        GSEventManager.OnFacebookLoginPossibleChanged -= OnFacebookStatusChange;
    }
}
