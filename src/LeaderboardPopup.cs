/*
 * Shows a bottom-of-screen panel that holds either a horizontally scrolling row of friends' scores
 * for one level and mode, or a Facebook connect button, depending on login state. Init stores the
 * level and mode and calls UpdateContent, which picks one of three states. Showing the leaderboard
 * first tries SocialManager's cached scores; if there are none it shows a loader and requests a
 * download. The result comes back through GSEventManager events, matched by mode string and level
 * number, and an empty or failed result slides the panel out and destroys it. Slide-in and
 * slide-out are HOTween moves between two y positions computed in Awake, and input stays off until
 * the slide-in completes and while the screen is locked.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class LeaderboardPopup : MonoBehaviour
{
    private const float itemSpace = 0.3f;
    private const float contentOffset = 0.4f;
    private const float bgHeight = 1.69f;

    private GSManager gsManager;
    private SocialManager socialManager;

    private int _level;
    private LevelMode _levelMode;

    [Header("Linked Objects")]
    public Transform popupBg;
    public FacebookButton btnFacebook;
    public Scroller scroller;
    public LoaderAnimation loader;

    [Header("Prefabs")]
    public GameObject leaderboardItemPrefab;

    private bool buttonsEnabled = true;
    private bool destroyWhenClosed = true;

    private List<LeaderboardItem> items = new List<LeaderboardItem>();

    // Positions
    private Vector3 defaultAppearPos;
    private Vector3 defaultDisappearPos;
    private bool isLeaderboardVisible;

	private void Awake()
    {
        gsManager = GSManager.Instance;
        socialManager = SocialManager.Instance;

        // Position
        defaultAppearPos = transform.localPosition;
        // The appear y puts the panel's centre half of bgHeight above the screen bottom, less
        // 0.22; the disappear y puts it the same distance below. With orthoScreenHeight 10: appear
        // = -5 + 0.845 - 0.22 = -4.375, disappear = -5 - 0.845 - 0.22 = -6.065.
        defaultAppearPos.y = -Device.orthoScreenHeight * 0.5f + bgHeight * 0.5f - 0.22f;
        defaultDisappearPos = transform.localPosition;
        defaultDisappearPos.y = -Device.orthoScreenHeight * 0.5f - bgHeight * 0.5f - 0.22f;

        // Start off-screen so Show can slide the panel in.
        transform.localPosition = defaultDisappearPos;

        scroller.gameObject.SetActive(false);
        btnFacebook.SetAsConnectButton();
        // buttonsEnabled starts true, so this call really disables the Facebook button and
        // scroller input; OnEnterScreen turns them back on once the slide-in finishes.
        ChangeButtonStatus(false);
    }
    
	public void Init(int levelNumber, bool autoDownload = true)
    {
        _levelMode = DataManager.Instance.currentLevelMode;
        _level = levelNumber;

        UpdateContent();
    }

    /// <summary>
    /// Runs on Init and on every Facebook status event. If logged in, it shows the scores and hides
    /// the button. If login is possible, it hides the scores and shows the button. Otherwise both
    /// are hidden.
    /// </summary>
    private void UpdateContent()
    {
        if (gsManager.IsFacebookLoggedIn())
        {
            ShowLeaderboard();
            btnFacebook.gameObject.SetActive(false);
        }
        else if (gsManager.IsFacebookLoginPossible())
        {
            HideLeaderboard();
            btnFacebook.gameObject.SetActive(true);
        }
        else
        {
            HideLeaderboard();
            btnFacebook.gameObject.SetActive(false);
        }
    }
    
    private void ShowLeaderboard()
    {
        // The guard stops repeated UpdateContent calls from rebuilding the items or starting a
        // second download while the board is already shown.
        if (isLeaderboardVisible)
            return;
        isLeaderboardVisible = true;

        scroller.SetScrollCamera(Camera.main);
        scroller.gameObject.SetActive(true);

        // Check for existing of cached leaderboard
        var isSuccess = SetLeaderboard();

        // Download new one
        if (!isSuccess)
        {
            // Download leaderboard
            DownloadLeaderboard();
        }
    }

    /// <summary>
    /// The guard is the mirror of ShowLeaderboard's, so items are cleared only on a real
    /// visible-to-hidden change.
    /// </summary>
    private void HideLeaderboard()
    {
        if (!isLeaderboardVisible)
            return;
        isLeaderboardVisible = false;

        scroller.gameObject.SetActive(false);
        ClearItems();
    }

    private void DownloadLeaderboard()
    {
        ShowLoader();
        // The request is keyed by the mode's enum name, the same string OnLeaderboardUpdated
        // compares against.
        socialManager.DownloadLevelLeaderboard(_levelMode.ToString(), _level);
    }

    private bool SetLeaderboard()
    {
        // Casual reads the casual cache; every other LevelMode value reads the Ninja cache. A null
        // cache entry returns false, which makes ShowLeaderboard start a download.
        var leaderboard = _levelMode == LevelMode.Casual ? socialManager.CasualLeaderBoardForLevel(_level) : 
            socialManager.NinjaLeaderBoardForLevel(_level);
        if (leaderboard == null)
            return false;
        return SetLeaderboard(leaderboard);
    }

    /// <summary>
    /// This returns false when the panel is hidden or the score list is empty, and leaves the
    /// existing items alone in those cases.
    /// </summary>
    private bool SetLeaderboard(SocialManager.LevelLeaderboard leaderboard)
    {
        if (leaderboard == null || !isLeaderboardVisible)
            return false;
        
        var count = leaderboard.scores.Count;
        if (count == 0)
            return false;
        
        // Old items are destroyed before the rebuild so a refreshed board never stacks on the
        // previous one.
        ClearItems();

        float width = 0f;
        float offset = contentOffset;
        for (int i = 0; i < count; i++)
        {
            var child = Instantiate(leaderboardItemPrefab).transform;
            child.parent = scroller.content;

            var item = child.GetComponent<LeaderboardItem>();
            item.Init(leaderboard.scores[i], scroller);
            // Items go left to right starting at contentOffset, each advanced by its own width
            // plus itemSpace. With three items 1.0 wide, the x positions are 0.4, 1.7 and 3.0.
            item.position = new Vector3(offset, 0f, 0f);
            items.Add(item);

            var w = item.size.x;
            offset += (w + itemSpace);

            width += w;
        }

        // The scroll length is the sum of the widths, plus count-1 gaps, plus contentOffset
        // padding at both ends. For the three 1.0-wide items: 3 + 0.6 + 0.8 = 4.4.
        scroller.contentSize = width + itemSpace * (count - 1) + contentOffset * 2f;

        return true;
    }	

    /// <summary>
    /// Destroys the item GameObjects and empties the list. It is used before each rebuild and when
    /// the board is hidden.
    /// </summary>
    private void ClearItems()
    {
        for (int i = 0; i < items.Count; i++)
        {
            Destroy(items[i].gameObject);
        }
        items.Clear();
    }


    // *** Event Handler
    private void On_ButtonUp(Button button)
    {
        // Only the button named "Facebook" is handled. The login outcome arrives later through
        // OnFacebookAuthChange, which re-runs UpdateContent.
        if (button.buttonName == "Facebook")
        {
            gsManager.UserPressedFacebookLogInButton();
        }
    }

    // *** Public Functions
    public void ChangeButtonStatus(bool enable)
    {
        // The early return means the flag must always match the real input state, so change it
        // only through this method.
        if (buttonsEnabled == enable)
            return;
        buttonsEnabled = enable;

        btnFacebook.isActive = enable;
        scroller.inputEnabled = enable;
    }
    
    public void Show(bool withAnimation = true)
    {
        // Position
        var pos = defaultAppearPos;
        // The current z is kept so the depth that Popup.UpdateLeaderboardPopupZ assigned survives
        // the tween. OnEnterScreen enables input when the tween completes.
        pos.z = transform.localPosition.z;
        HOTween.To(transform, contentOffset, new TweenParms()
            .Prop("localPosition", pos)
            .Ease(EaseType.EaseOutExpo)
            .OnComplete(OnEnterScreen));
    }

    public void Close(bool destroy = true, bool withAnimation = true, float delay = 0f)
    {
        // This is read by OnExitScreen when the tween finishes, or right away when there is no
        // animation.
        destroyWhenClosed = destroy;

        if (withAnimation)
        {
            // Input is cut as soon as the close starts, so the button can't be pressed mid-slide.
            ChangeButtonStatus(false);

            // Position
            var pos = defaultDisappearPos;
            pos.z = transform.localPosition.z;
            HOTween.To(transform, 0.25f, new TweenParms()
                .Delay(delay)
                .Prop("localPosition", pos)
                .Ease(EaseType.EaseInSine)
                .OnComplete(OnExitScreen));
        }
        else
        {
            OnExitScreen();
        }
    }
    
    // *** Events ***
    private void OnEnterScreen()
    {
        ChangeButtonStatus(true);
    }

    private void OnExitScreen()
    {
        if (destroyWhenClosed)
            Destroy(gameObject);
    }

    /// <summary>
    /// Both the auth change and the login-possible change land here and re-evaluate which of the
    /// three states to show.
    /// </summary>
    private void OnFacebookStatusChange(bool status)
    {
        UpdateContent();
    }

    private void ShowLoader()
    {
        loader.Show(0f);
    }

    private void HideLoader(bool withAnimation = true)
    {
        loader.Hide(withAnimation);
    }

    private void OnScreenLock()
    {
        ChangeButtonStatus(false);
    }

    private void OnScreenUnlock()
    {
        ChangeButtonStatus(true);
    }

    /// <summary>
    /// The event is broadcast for any level, so only the level and mode this panel was initialised
    /// with are accepted. A false result from SetLeaderboard closes the panel after a 0.5 s delay
    /// and destroys it. That result covers an empty score list, a missing cache entry, or a hidden
    /// board.
    /// </summary>
    private void OnLeaderboardUpdated(string mode, int levelNumber)
    {
        // Recieve leaderboard and update
        if (mode == _levelMode.ToString() && _level == levelNumber)
        {
            HideLoader(false);
            var updated = SetLeaderboard();
            if (!updated)
            {
                Close(true, true, 0.5f);
            }
        }
    }

    /// <summary>
    /// A failed download for this level hides the loader with animation, then slides the panel out
    /// and destroys it after 0.5 s.
    /// </summary>
    private void OnLeaderboardUpdateFailed(string mode, int levelNumber)
    {
        if (mode == _levelMode.ToString() && _level == levelNumber)
        {
            HideLoader();
            Close(true, true, 0.5f);
        }
    }

    /// <summary>
    /// Handlers are attached on enable and removed on both disable and destroy. Removing a delegate
    /// that is not attached does nothing, so the double removal is harmless.
    /// </summary>
    private void OnEnable()
    {
        GSEventManager.OnFacebookAuthChange += OnFacebookStatusChange;
        GSEventManager.OnFacebookLoginPossibleChanged += OnFacebookStatusChange;
        GSEventManager.OnScreenLock += OnScreenLock;
        GSEventManager.OnScreenUnlock += OnScreenUnlock;
        GSEventManager.OnLeaderboardUpdated += OnLeaderboardUpdated;
        GSEventManager.OnLeaderboardUpdateFailed += OnLeaderboardUpdateFailed;
    }
    
    private void OnDisable()
    {
        UnregisterEvents();
    }

    private void OnDestroy()
    {
        UnregisterEvents();
    }

    private void UnregisterEvents()
    {
        GSEventManager.OnFacebookAuthChange -= OnFacebookStatusChange;
        GSEventManager.OnFacebookLoginPossibleChanged -= OnFacebookStatusChange;
        GSEventManager.OnScreenLock -= OnScreenLock;
        GSEventManager.OnScreenUnlock -= OnScreenUnlock;
        GSEventManager.OnLeaderboardUpdated -= OnLeaderboardUpdated;
        GSEventManager.OnLeaderboardUpdateFailed -= OnLeaderboardUpdateFailed;
    }
}
