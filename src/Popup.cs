/*
 * Drives a modal popup: a full-screen dimmed background, an optional title and close button, and
 * one PopupContent instantiated from a prefab. Show and Close move a status through WillVisible,
 * Visible, WillInvisible and Invisible. Non-transparent popups slide vertically and transparent
 * ones scale, with the content and controller notified at each step. Buttons are disabled during
 * transitions, while the screen is locked, and while any popup with a higher zIndex is open; the
 * last is counted from EventManager broadcasts. An attached LeaderboardPopup is shown, closed,
 * enabled and depth-placed in step with this popup. On exit it can chain to a next popup, send a
 * close message to a receiver, and then either destroy itself or reset for reuse.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using iSlash;

public class Popup : MonoBehaviour
{
    /// <summary>
    /// The Will* states are set when a transition starts and the plain ones when it ends. Show
    /// ignores calls while WillVisible or Visible, and Close ignores calls while WillInvisible or
    /// Invisible.
    /// </summary>
    private enum PopupStatus
    {
        WillVisible,
        Visible,
        WillInvisible,
        Invisible
    }

    // size per z of popup
    private const float popupStartZ = -2f;
    /// <summary>
    /// The z of a popup is popupStartZ - zIndex * popupBetweenSpace: zIndex 0 gives -2, 1 gives
    /// -2.75, 2 gives -3.5.
    /// </summary>
    private const float popupBetweenSpace = 0.75f;

    public PopupType type;
    public GameObject contentPrefab;

    // Content to show
    private PopupContent _content;

    private bool _titleVisible = false;
    private string _titleText = string.Empty;

    private bool _closeButtonVisible = true;
    
    private bool isButtonsEnabled = true;
    private bool isScreenLocked;

    /// <summary>
    /// When set, OnExitScreen shows this popup without animation, and Close skips fading the
    /// background so the dim carries over.
    /// </summary>
    private Popup nextPopupAfterClose;

    public float backgroundAlpha = 0.8f;

    private PopupStatus status = PopupStatus.Invisible;

    // Event Observer
    public PopupController controller;
    private bool destroyWhenClosed = true;
    
    private Vector3 defaultPopupDisappearPos;
    private Vector3 defaultPopupScale;

    /// <summary>
    /// This counts the currently open popups with a higher zIndex. Buttons come back only when it
    /// falls to zero and the screen is unlocked.
    /// </summary>
    private int _openedPopupCount = 0;

    public Transform popupContainer;
    public Button buttonClose;
    public PopupTitle title;
    public GameObject contentContainer;
    public Transform popupBg;
    private LeaderboardPopup leaderboardPopup;

    public GameObject background;
    SpriteRenderer backgroundRenderer;
    
    // Receiver when popup close with callback method
    private GameObject _closeReceiverObject;
    private string _closeCallBackMethodName;

    #region Properties
    /// <summary>
    /// The setters go through ShowTitle, SetTitleText and ShowCloseButton, which ignore Transparent
    /// popups. For that type the getters keep their old values whatever is assigned.
    /// </summary>
    public bool titleVisible
    {
        get
        {
            return _titleVisible;
        }
        set
        {
            ShowTitle(value);
        }
    }

    public string titleText
    {
        get
        {
            return _titleText;
        }
        set
        {
            SetTitleText(value);
        }
    }

    public bool closeButtonVisible
    {
        get
        {
            return _closeButtonVisible;
        }
        set
        {
            ShowCloseButton(value);
        }
    }

    /// <summary>
    /// -1 means no index yet, so assigning 0 the first time still moves the popup.
    /// </summary>
    private int _zIndex = -1;
    public int zIndex
    {
        get
        {
            return _zIndex;
        }
        set
        {
            SetZIndex(value);
        }
    }

    public PopupContent content
    {
        get
        {
            return _content;
        }
    }

    public GameObject closeReceiverObject
    {
        get
        {
            return _closeReceiverObject;
        }
    }

    public string closeCallBackMethodName
    {
        get
        {
            return _closeCallBackMethodName;
        }
    }
    #endregion

    #region Unity's methods
    private void Awake()
    {
        backgroundRenderer = background.GetComponent<SpriteRenderer>();
        var selfSize = backgroundRenderer.bounds.size;
        // The background is scaled so it covers the screen plus one extra sprite size on each
        // axis. For a 2×2 sprite on a 10×6 screen the scale is (6, 4), giving 12×8 world units. It
        // starts fully transparent so Show can fade it in.
        background.transform.localScale = new Vector3(Device.orthoScreenWidth / selfSize.x + 1f,
            Device.orthoScreenHeight / selfSize.y + 1f, 1f);
        backgroundRenderer.color = new Color(0, 0, 0, 0);
        defaultPopupScale = popupContainer.localScale;

        if (type != PopupType.Transparent)
        {
            // set popup back position
            defaultPopupDisappearPos = popupContainer.localPosition;
            var popupSize = popupBg.GetComponent<Renderer>().bounds.size.y;
            // The disappear y puts the container's bottom edge at the top of the screen. With
            // screen height 10 and popup height 4, y = 7, so the bottom edge sits at 5.
            // Transparent popups skip this because they scale in place.
            defaultPopupDisappearPos.y = (Device.orthoScreenHeight + popupSize) / 2f;
            popupContainer.localPosition = defaultPopupDisappearPos;
        }
    }
    #endregion

    #region Public Functions
    public void ShowTitle(bool show)
    {
        // don't show title for transparent popup
        if (type == PopupType.Transparent)
            return;
        if (_titleVisible == show)
            return;
        
        title.gameObject.SetActive(show);
        _titleVisible = show;
    }

    public void SetTitleText(string text)
    {
        // don't show title for transparent popup
        if (type == PopupType.Transparent)
            return;
        // Setting text also shows the title, so callers need not set titleVisible first.
        if (!_titleVisible)
        {
            ShowTitle(true);
        }
        _titleText = text;
        title.SetText(text);
    }

    /// <summary>
    /// A null prefab removes the current content. A prefab without a PopupContent is destroyed and
    /// logged, and the previous content stays. In every case the return value is whatever content
    /// is current afterwards, which may be null.
    /// </summary>
    public PopupContent SetContent(GameObject contentPrefab)
    {
        if (contentPrefab == null)
        {
            if (_content != null)
            {
                // In the editor the old object is removed at once with DestroyImmediate; in a
                // build, Destroy defers it to the end of the frame.
                if (Application.isEditor)
                {
                    DestroyImmediate(_content.gameObject);
                }
                else
                {
                    Destroy(_content.gameObject);
                }
                _content = null;
            }
        }
        else
        {
            var child = Instantiate(contentPrefab);
            var content = child.GetComponent<PopupContent>();
            if (content != null)
            {
                if (_content != null)
                {
                    if (Application.isEditor)
                    {
                        DestroyImmediate(_content.gameObject);
                    }
                    else
                    {
                        Destroy(_content.gameObject);
                    }
                }
                _content = content;
                // The back-reference lets the content call popup.Close, as PopupContent's default
                // close handler does.
                _content.popup = this;
                child.transform.parent = contentContainer.transform;
                // Only the root object's layer is set here; its children keep their prefab layers.
                child.layer = contentContainer.layer;
                child.transform.localPosition = Vector3.zero;
            }
            else
            {
                if (Application.isEditor)
                {
                    DestroyImmediate(child);
                }
                else
                {
                    Destroy(child);
                }
                Debug.LogError("Popup Content not found!");
            }
        }
        return _content;
    }

    public void ShowCloseButton(bool show)
    {
        // don't show close button for transparent popup
        if (type == PopupType.Transparent)
            return;
        if (_closeButtonVisible == show)
            return;

        buttonClose.gameObject.SetActive(show);
        _closeButtonVisible = show;
    }

    public void Show(bool withBackgroundAnimation = true, bool withShowAnimation = true)
    {
        if (status == PopupStatus.WillVisible || status == PopupStatus.Visible)
            return;

        OnWillEnterScreen();

        if (type != PopupType.Transparent)
        {
            var newPosition = popupContainer.localPosition;
            // The container is centred at y 0, or raised 0.32 when a leaderboard panel is attached
            // so there is room for it at the bottom. The panel must therefore be added before
            // Show.
            newPosition.y = leaderboardPopup == null ? 0 : 0.32f;

            // position animation
            if (withShowAnimation)
            {
                HOTween.To(popupContainer, 0.4f, new TweenParms()
                    .Prop("localPosition", newPosition)
                    .Ease(EaseType.EaseOutExpo)
                    .OnComplete(OnEnterScreen));
            }
            else
            {
                popupContainer.localPosition = newPosition;
                OnEnterScreen();
            }
        }
        else
        {
            // A kept transparent popup was deactivated by OnExitScreen, so it is re-enabled here.
            // HOTween.From grows it from 0.3 scale to its current scale.
            popupContainer.gameObject.SetActive(true);
            if (withShowAnimation)
            {
                HOTween.From(popupContainer, 0.2f, new TweenParms()
                    .Prop("localScale", new Vector3(0.3f, 0.3f, 1f))
                    .Ease(EaseType.EaseOutBack)
                    .OnComplete(OnEnterScreen));
            }
            else
            {
                OnEnterScreen();
            }
        }

        // background animation
        if (backgroundAlpha > 0f)
        {
            background.SetActive(true);
            if (withBackgroundAnimation)
            {
                HOTween.To(backgroundRenderer, 0.3f, new TweenParms()
                    .Prop("color", new Color(0f, 0f, 0f, backgroundAlpha)));
            }
            else
            {
                backgroundRenderer.color = new Color(0f, 0f, 0f, backgroundAlpha);
            }
        }
        else
        {
            background.SetActive(false);
        }

        if (leaderboardPopup != null)
        {
            leaderboardPopup.Show(withShowAnimation);
        }
    }

    public void Close(bool destroy = true, bool withAnimation = true)
    {
        if (status == PopupStatus.WillInvisible || status == PopupStatus.Invisible)
            return;

        // OnExitScreen reads this when the tween finishes, or immediately when there is no
        // animation.
        destroyWhenClosed = destroy;
        OnWillExitScreen();

        if (type != PopupType.Transparent)
        {
            if (withAnimation)
            {
                // The z is kept so the popup stays at the depth SetZIndex gave it while it slides
                // up off-screen.
                var newPosition = defaultPopupDisappearPos;
                newPosition.z = popupContainer.localPosition.z;
                HOTween.To(popupContainer, 0.5f, new TweenParms()
                    .Prop("localPosition", newPosition)
                    .Ease(EaseType.EaseInBack)
                    .OnComplete(OnExitScreen));
            }
            else
            {
                OnExitScreen();
            }
        }
        else
        {
            if (withAnimation)
            {
                HOTween.To(popupContainer, 0.3f, new TweenParms()
                    .Prop("localScale", new Vector3(0.5f, 0.5f, 1f))
                    .Ease(EaseType.EaseInBack)
                    .OnComplete(OnExitScreen));
            }
            else
            {
                OnExitScreen();
            }
        }

        // background animation
        if (withAnimation && backgroundAlpha > 0f)
        {
            // With a chained next popup the dim is not faded, because the next popup is shown
            // without background animation and sets its own alpha directly.
            if (nextPopupAfterClose == null)
            {
                HOTween.To(backgroundRenderer, 0.25f, new TweenParms()
                    .Prop("color", new Color(0f, 0f, 0f, 0f))
                    .Delay(0.2f));
            }
        }
        if (leaderboardPopup != null)
        {
            // The attached panel runs its own 0.25 s slide-out with the same destroy choice.
            leaderboardPopup.Close(destroy, withAnimation);
        }
    }

    public void Destroy()
    {
        // Destroy(gameObject) binds to UnityEngine.Object.Destroy, not to this parameterless
        // method, because it passes an argument.
        Destroy(gameObject);
        if (leaderboardPopup)
            Destroy(leaderboardPopup.gameObject);
    }

    public void SetNextPopup(Popup nextPopup)
    {
        nextPopupAfterClose = nextPopup;
    }

    /// <summary>
    /// On exit, methodName is invoked on the receiver with SendMessage, and only when both values
    /// are set.
    /// </summary>
    public void SetCloseCallBack(GameObject receiver, string methodName)
    {
        _closeReceiverObject = receiver;
        _closeCallBackMethodName = methodName;
    }

    public void ChangeButtonStatus(bool enable)
    {
        // The early return means this is the only place the flag should change. The state is
        // pushed to the content, to the close button (non-transparent only) and to the leaderboard
        // panel.
        if (isButtonsEnabled == enable)
            return;
        isButtonsEnabled = enable;

        // content buttons
        if (content != null)
            content.OnButtonStatusChanged(enable);

        // popup buttons
        if (type != PopupType.Transparent)
            buttonClose.isActive = enable;

        if (leaderboardPopup != null)
        {
            leaderboardPopup.ChangeButtonStatus(enable);
        }
    }

    public void Shake(float magnitude, float time, UpdateType updateType = UpdateType.TimeScaleIndependentUpdate)
    {
        var newPosition = transform.position;
        // Each axis is offset by 0.5 to 1 times magnitude with a random sign. With magnitude 0.2
        // the target lies 0.1 to 0.2 away on x and on y.
        newPosition.x += magnitude * Random.Range(0.5f, 1f) * (Random.Range(0, 2) == 0 ? 1f : -1f);
        newPosition.y += magnitude * Random.Range(0.5f, 1f) * (Random.Range(0, 2) == 0 ? 1f : -1f);
        // The tween uses the game tween id. The default update type ignores Time.timeScale, so the
        // shake still plays while the game is paused.
        HOTween.Shake(transform, time, new TweenParms().IntId(Config.tweenIdGame)
            .Prop("position", newPosition)
            .UpdateType(updateType), 0.1f, 0.12f);
    }
    #endregion

    public void AddLeaderboardPopup(LeaderboardPopup popup)
    {
        // Only the first panel is kept; later calls are ignored.
        if (leaderboardPopup != null)
        {
            return;
        }
        leaderboardPopup = popup;
        UpdateLeaderboardPopupZ();
    }

    private void UpdateLeaderboardPopupZ()
    {
        if (leaderboardPopup == null)
        {
            return;
        }
        var pos = leaderboardPopup.transform.position;
        // The panel takes the content container's world z so it draws at the same depth as this
        // popup's content.
        pos.z = contentContainer.transform.position.z;
        leaderboardPopup.transform.position = pos;
    }

    #region Private Functions
    private void SetZIndex(int z)
    {
        if (z == _zIndex)
            return;
        _zIndex = z;

        var newPos = transform.position;
        // Example: zIndex 3 gives z = -2 - 2.25 = -4.25. An attached leaderboard panel is
        // re-aligned to match.
        newPos.z = popupStartZ - z * popupBetweenSpace;
        transform.position = newPos;

        if (leaderboardPopup != null)
        {
            UpdateLeaderboardPopupZ();
        }
    }

    // *** Public Functions ***
    public void On_ButtonUp(Button button)
    {
        // Close
        if (button.buttonName == "Close")
        {
            // Content will influence close procedure
            if (_content != null)
            {
                // The content decides how the close proceeds; the base PopupContent simply calls
                // Close.
                _content.OnCloseButtonPressed();
            }
            // Close immediately
            else
            {
                Close();
            }
        }
    }

    // *** Base Events ***
    private void OnWillEnterScreen()
    {
        status = PopupStatus.WillVisible;
        // Buttons stay disabled for the whole enter animation. The controller is told at the start
        // of the animation, not at its end.
        ChangeButtonStatus(false);

        if (_content != null)
        {
            _content.OnWillEnterScreen();
        }
        if (controller != null)
        {
            controller.OnPopupVisible(this);
        }
    }

    private void OnEnterScreen()
    {
        status = PopupStatus.Visible;
        // If the screen was locked during the animation, buttons stay off until OnScreenUnlock.
        if (!isScreenLocked)
            ChangeButtonStatus(true);

        if (_content != null)
        {
            _content.OnEnterScreen();
        }
    }

    private void OnWillExitScreen()
    {
        status = PopupStatus.WillInvisible;
        ChangeButtonStatus(false);

        if (_content != null)
        {
            _content.OnWillExitScreen();
        }
    }

    private void OnExitScreen()
    {
        status = PopupStatus.Invisible;
        if (_content != null)
        {
            _content.OnExitScreen();

            // The next popup is shown only when this popup has content.
            if (nextPopupAfterClose != null)
            {
                nextPopupAfterClose.Show(false);
            }
        }

        // Sends close event to receiver
        if (_closeReceiverObject != null && _closeCallBackMethodName != null)
        {
           _closeReceiverObject.SendMessage(_closeCallBackMethodName);
        }

        if (controller != null)
        {
            controller.OnPopupInvisible(this);
        }

        if (destroyWhenClosed)
        {
            Destroy(gameObject);
        }
        else
        {
            // A kept popup hides its background. A transparent one also restores the container's
            // original scale, undone by the shrink tween, and deactivates it for the next Show.
            background.SetActive(false);
            if (type == PopupType.Transparent)
            {
                popupContainer.localScale = defaultPopupScale;
                popupContainer.gameObject.SetActive(false);
            }
        }
    }

    // *** Event Handlers
    private void OnNewPopupVisible(Popup popup)
    {
        // Only other popups with a higher zIndex count. Buttons are disabled on the first one, and
        // further ones just raise the count.
        if (popup != this && popup.zIndex > _zIndex)
        {
            _openedPopupCount++;
            if (_openedPopupCount == 1)
            {
                ChangeButtonStatus(false);
            }
        }
    }

    private void OnNewPopupInvisible(Popup popup)
    {
        if (popup != this && popup.zIndex > _zIndex)
        {
            _openedPopupCount--;
            // The <= 0 test still re-enables buttons if an invisible event arrives without a
            // matching visible event.
            if (_openedPopupCount <= 0 && !isScreenLocked)
            {
                    ChangeButtonStatus(true);
            }

        }
    }

    private void OnScreenLock()
    {
        isScreenLocked = true;
        ChangeButtonStatus(false);
    }

    private void OnScreenUnlock()
    {
        isScreenLocked = false;
        // Buttons return only when this popup is fully visible and no higher popup is open,
        // matching the other re-enable paths.
        if (status == PopupStatus.Visible && _openedPopupCount <= 0)
        {
            ChangeButtonStatus(true);
        }
    }

    private void OnAndroidBackButtonPressed()
    {
        // The back button follows the same path as tapping Close, but only when the close button
        // is shown and currently accepts input.
        if (isButtonsEnabled && buttonClose.isActive && closeButtonVisible)
        {
            On_ButtonUp(buttonClose);
        }
    }
    #endregion

    #region Mono Events: OnEnable , OnDisable , OnDestroy
    private void OnEnable()
    {
        EventManager.OnPopupVisible += OnNewPopupVisible;
        EventManager.OnPopupInvisible += OnNewPopupInvisible;

        EventManager.OnAndroidBackButtonPressed += OnAndroidBackButtonPressed;
        GSEventManager.OnScreenLock += OnScreenLock;
        GSEventManager.OnScreenUnlock += OnScreenUnlock;
    }

    private void OnDisable()
    {
        UnsubscribeEvent();
    }

    private void OnDestroy()
    {
        UnsubscribeEvent();

        if (controller != null)
        {
            // The controller is told even when the popup is destroyed without going through Close.
            controller.OnPopupDestroyed(this);
        }
    }

    private void UnsubscribeEvent()
    {
        EventManager.OnPopupVisible -= OnNewPopupVisible;
        EventManager.OnPopupInvisible -= OnNewPopupInvisible;

        EventManager.OnAndroidBackButtonPressed -= OnAndroidBackButtonPressed;
        GSEventManager.OnScreenLock -= OnScreenLock;
        GSEventManager.OnScreenUnlock -= OnScreenUnlock;
    }
    #endregion
}
