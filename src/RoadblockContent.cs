/*
 * Drives the roadblock popup that blocks further levels until a countdown ends, enough friends
 * send passes, or the player pays hard coins. Init fills in localized text, starts a once-a-second
 * coroutine if the shared item timer is running, and calls UpdateContent, which picks one of four
 * states for the description, buttons and timer labels. A purchase first checks the coin balance,
 * then sends a server request whose success or failure callback updates the UI. If coins are
 * short, it hands off to a coin-buy popup, whose static events later re-enter PurchaseItem.
 * isPurchased, isWaitingCoinPurchase and the coin popup references hold the in-flight purchase
 * state until ClearPurchaseStatus resets them.
 */
using UnityEngine;
using System;
using System.Collections;
using I2.Loc;
using TMPro;
using Ixtefen;

public class RoadblockContent : PopupContent
{
    /// <summary>
    /// Result of PurchaseItem. Only NotEnoughCoin makes the button handler open the coin-buy popup,
    /// and only Error is excluded in OnCoinPurchaseCompleted.
    /// </summary>
    private enum PurchaseStatus
    {
        Purchased,
        WaitingForServer,
        NotEnoughCoin,
        Error
    }

    private DataManager dataManager;
    private GSManager gsManager;

    private string roadblockId;
    /// <summary>
    /// Prefixed with the current level mode and sent to the server purchase call; the plain
    /// roadblockId is used for local pass data, event filtering and analytics.
    /// </summary>
    private string roadblockIdWithPrefix;
    private LevelMode currentLevelMode;

    private InGameItem item;
    private InGameItemSettings itemSettings;
    private InGameItemCost itemCost;
    private InGameItemTimer timer;

    // State
    private bool isTimerRunning;
    /// <summary>
    /// Set while the coroutine is stopped by OnDisable or OnDestroy. isTimerRunning stays true
    /// during a pause, so ResumeTimer knows to restart it.
    /// </summary>
    private bool isTimerPaused;

    /// <summary>
    /// Set before the server answers so UpdateContent disables the purchase and ask buttons; the
    /// failure and error handlers reset it.
    /// </summary>
    private bool isPurchased;
    /// <summary>
    /// True once the player is sent to a coin-buy popup, so the purchase callbacks report through
    /// that popup instead of this one.
    /// </summary>
    private bool isWaitingCoinPurchase;

    // Coin Popups
    private CoinBuyPopupContent coinBuyPopup;
    /// <summary>
    /// Info popup handed over by OnCoinPurchaseCompleted. The success handler adds the roadblock
    /// item to its content, and the failure paths chain this popup after it.
    /// </summary>
    private Popup coinBuyInfoPopup;

    [Header("Linked Objects")]
    public TextMeshPro labelTitle;
    public TextMeshPro labelDesc;

    [Space(10)]
    public RoadblockAvatar[] avatars;

    [Space(10)]
    public TextMeshPro labelTimerTitle;

    [Space(10)]
    public TextMeshPro labelTimerDay;
    public TextMeshPro labelTimerHour;
    public TextMeshPro labelTimerMin;

    [Space(10)]
    public TextMeshPro labelTimerDayText;
    public TextMeshPro labelTimerHourText;
    public TextMeshPro labelTimerMinText;

    [Space(10)]
    public StandardButton buttonAskFriends;
    public StandardButton buttonAskFriendsOff;
    public PurchaseButton buttonPurchase;

    public StandardButton buttonUnlock;

    [Header("Sprites")]
    public Sprite roadblockIconSprite;

    /// <summary>
    /// Caches the managers, the roadblock item's settings and its shared timer before Init runs.
    /// The timer is looked up by the item's settings key and may be null, which Init and
    /// UpdateContent check for.
    /// </summary>
    void Awake()
    {
        dataManager = DataManager.Instance;
        gsManager = GSManager.Instance;

        item = dataManager.roadblockItem;
        itemSettings = item.settings;
        itemCost = itemSettings.cost;

        timer = (InGameItemTimer)MainTimer.Instance.GetTimer(itemSettings.key);
        currentLevelMode = dataManager.currentLevelMode;
    }

    public void Init(string aRoadblockId)
    {
        roadblockId = aRoadblockId;
        roadblockIdWithPrefix = Roadblock.GetRoadblockIdWithPrefix(dataManager.currentLevelMode, aRoadblockId);

        popup.SetTitleText(LocalizationManager.GetTermTranslation("ROADBLOCK/TITLE"));

        labelTitle.text = LocalizationManager.GetTermTranslation("ROADBLOCK/UNLOCK_MORE_LEVELS");
        labelTimerTitle.text = LocalizationManager.GetTermTranslation("ROADBLOCK/UNLOCKS_IN");

        labelTimerDayText.text = LocalizationManager.GetTermTranslation("ROADBLOCK/DAYS");
        labelTimerHourText.text = LocalizationManager.GetTermTranslation("ROADBLOCK/HOURS");
        labelTimerMinText.text = LocalizationManager.GetTermTranslation("ROADBLOCK/MINUTES");

        buttonAskFriends.text = LocalizationManager.GetTermTranslation("ROADBLOCK/ASK_FRIENDS");

        // The once-a-second refresh only starts for a running countdown; a stopped timer leaves
        // the labels as UpdateContent sets them.
        if (timer != null && timer.isRunning)
        {
            StartTimer();
        }

        UpdateContent();

        LogEvent("Open");
    }

    /// <summary>
    /// Refreshes the day, hour and minute labels from the timer once per loop. When the countdown
    /// ends, it stops itself and switches the popup to its time-up state.
    /// </summary>
    IEnumerator CheckTimer()
    {
        while (true)
        {
            int day;
            int hour;
            int min;

            timer.GetTimeWithDay(out day, out hour, out min);

            SetTimerLabel(day, hour, min);

            // StopTimer comes before OnTimeIsUp so the running flag is already cleared when the
            // content is rebuilt for the time-up state.
            if (timer.isTimeUp)
            {
                StopTimer();
                OnTimeIsUp();
            }

            yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(1f));
        }
    }

    /// <summary>
    /// Chooses the view in priority order: full friend passes, then an expired or missing timer,
    /// then an in-flight purchase, then the default offer. The first two show a free unlock button
    /// and zero the timer; the default shows the cost, the purchase button and the ask-friends
    /// button. Called on open, on time-up and whenever the user, pass, unlock or login state
    /// changes.
    /// </summary>
    private void UpdateContent()
    {
        UpdateAvatars();

        if(dataManager.IsRoadblockPassFull(roadblockId))
        {
            labelDesc.text = String.Format("<#ffd800>" + LocalizationManager.GetTermTranslation("ROADBLOCK/YOUR_FRIEND_HELPED") + "</color>\\n\\n" + LocalizationManager.GetTermTranslation("ROADBLOCK/UNLOCK_FREE_TEXT"));
            labelDesc.lineSpacing = 0;

            buttonPurchase.gameObject.SetActive(false);
            buttonAskFriends.gameObject.SetActive(false);
            buttonUnlock.gameObject.SetActive(true);
            buttonUnlock.text = LocalizationManager.GetTermTranslation("ROADBLOCK/FREE_PASS");

            SetTimerLabel(0, 0, 0);
        }
        else if (timer == null || timer.isTimeUp)
        {
            labelDesc.text = String.Format("<#ffd800>" + LocalizationManager.GetTermTranslation("ROADBLOCK/TIME_IS_UP") + "</color>\\n\\n" + LocalizationManager.GetTermTranslation("ROADBLOCK/UNLOCK_FREE_TEXT"));
            labelDesc.lineSpacing = 0;

            buttonPurchase.gameObject.SetActive(false);
            buttonAskFriends.gameObject.SetActive(false);
            buttonUnlock.gameObject.SetActive(true);
            buttonUnlock.text = LocalizationManager.GetTermTranslation("ROADBLOCK/FREE_PASS");

            SetTimerLabel(0, 0, 0);
        }
        else if (isPurchased)
        {
            // Only disables the buttons; the text and price from the previous default view are
            // left as they were.
            buttonPurchase.isActive = false;
            buttonAskFriends.isActive = false;

            SetTimerLabel(0, 0, 0);
        }
        else
        {
            InGameItemCost cost = item.settings.cost;

            // The localized text receives the item cost as its first format argument, so a cost of
            // 30 fills {0} with 30.
            labelDesc.text = String.Format(LocalizationManager.GetTermTranslation("ROADBLOCK/GET_HELP_FROM_FRIEND_TEXT"), cost.cost);
            labelDesc.lineSpacing = 22;

            // The ask-friends button stays usable while a login can still be started; otherwise
            // the off variant is shown with a not-available label.
            if (gsManager.IsFacebookLoggedIn() || gsManager.IsFacebookLoginPossible())
            {
                SetFriendButtonEnabled(true);
            }
            else
            {
                SetFriendButtonEnabled(false, LocalizationManager.GetTermTranslation("GENERAL/NA"));
            }

            buttonPurchase.text = LocalizationManager.GetTermTranslation("BUTTON/UNLOCK");
            buttonPurchase.SetPrice(cost);
        }
    }

    /// <summary>
    /// Fills avatar slots in order with non-empty friend ids and clears the rest. For passes a,
    /// empty, b and three slots, slot 0 gets a, slot 1 gets b and slot 2 is cleared. Ids beyond the
    /// slot count are ignored.
    /// </summary>
    void UpdateAvatars()
    {
        var friendPasses = dataManager.GetRoadblockFriendPasses(roadblockId);

        int count = 0;
        int avatarsLength = avatars.Length;
        if (friendPasses != null)
        {
            for (int i = 0; i < friendPasses.Count; ++i)
            {
                string id = friendPasses[i];
                if (!String.IsNullOrEmpty(id))
                {
                    avatars[count++].Init(id, 115, 115);
                }

                // Stops once every slot is filled, so count never indexes past the array.
                if (count >= avatarsLength)
                {
                    break;
                }
            }
        }

        for (int i = count; i < avatarsLength; ++i)
        {
            avatars[i].Clear();
        }
    }

    // Timing
    void StartTimer()
    {
        // Starting and stopping by the string name is required, because StopCoroutine with a
        // string only stops coroutines started with that same string.
        isTimerRunning = true;
        StartCoroutine("CheckTimer");
    }

    void StopTimer()
    {
        isTimerRunning = false;
        StopCoroutine("CheckTimer");
    }

    void PauseTimer()
    {
        if (!isTimerRunning || isTimerPaused)
        {
            return;
        }

        isTimerPaused = true;
        StopCoroutine("CheckTimer");
    }

    void ResumeTimer()
    {
        // Only a countdown paused by PauseTimer is restarted; a stopped one stays stopped.
        if (!isTimerRunning || !isTimerPaused)
        {
            return;
        }

        isTimerPaused = false;
        StartCoroutine("CheckTimer");
    }

    void SetTimerLabel(int day, int hour, int min)
    {
        // D2 pads to two digits, so 5 days shows as 05; values of 100 or more print in full.
        labelTimerDay.text = day.ToString("D2");
        labelTimerHour.text = hour.ToString("D2");
        labelTimerMin.text = min.ToString("D2");
    }

    void OnTimeIsUp()
    {
        UpdateContent();
    }

    /// <summary>
    /// Only the not-enough-coin case is handled here. Success and failure are reported later
    /// through the server callbacks, and an immediate error is already handled inside PurchaseItem.
    /// </summary>
    private void PurchaseButtonPressed()
    {
        // Try to purchase item
        PurchaseStatus purchaseStatus = PurchaseItem();

        // Not enough coin, show popup to buy coin
        if (purchaseStatus == PurchaseStatus.NotEnoughCoin)
        {
            PurchaseViaCoinPopup();
        }

        LogEvent("Select");
    }

    private PurchaseStatus PurchaseItem()
    {
        // Check if user has enough coin
        if (itemCost.coinType == CoinType.Hard)
        {
            // With a cost of 50 and 30 hard coins, the check fails and nothing is sent; equal
            // amounts pass.
            if (itemCost.cost > dataManager.hardCoin)
            {
                // Item is not purchased, user does not have enough coin
                return PurchaseStatus.NotEnoughCoin;
            }

            // Optimistically mark is as purchased
            isPurchased = true;

            // User has enough coin, try to purchase
            bool success = gsManager.BuyRoadBlockPassWithHardCoins(roadblockIdWithPrefix, itemCost.cost, OnPurchaseSucceed, OnPurchaseFailed);
            // A false return goes straight to the error path, which resets isPurchased and the
            // coin popup state before Error is returned.
            if (!success)
            {
                OnPurchaseError();
            }

            return success ? PurchaseStatus.WaitingForServer : PurchaseStatus.Error;
        }
        else
        {
            // Only hard-coin costs can be bought here; a soft-coin cost is logged and reported as
            // Error.
            Debug.LogWarning("User trying purchase Roadblock by Soft Coin!");
            return PurchaseStatus.Error;
        }
    }

    /// <summary>
    /// Opens a coin-buy popup for the shortfall and closes this popup behind it; for example, a
    /// cost of 50 with 30 coins asks for 20. For hard coins, the coin popup is kept and flagged
    /// with ItemWaitingForCoinPurchase so the purchase callbacks can report through it.
    /// </summary>
    private void PurchaseViaCoinPopup()
    {
        if (itemCost.coinType == CoinType.Hard)
        {
            Popup buyHardCoinsPopup = PopupManager.CreateHardCoinBuyPopup("RoadblockPopup", itemCost.cost - dataManager.hardCoin);
            coinBuyPopup = (CoinBuyPopupContent)buyHardCoinsPopup.content;
            coinBuyPopup.ItemWaitingForCoinPurchase();

            // Link popups
            popup.SetNextPopup(buyHardCoinsPopup);
            popup.Close(false, true);

            isWaitingCoinPurchase = true;
        }
        else
        {
            Popup buySoftCoinsPopup = PopupManager.CreateSoftCoinBuyPopup("RoadblockPopup", itemCost.cost - dataManager.softCoin);
            popup.SetNextPopup(buySoftCoinsPopup);
            popup.Close(false, true);

            isWaitingCoinPurchase = true;
        }
    }

    /// <summary>
    /// Without a coin popup in the flow, the timer is stopped and this popup closes after half a
    /// second. With one, the item is added to the coin info popup and this popup is destroyed. In
    /// both cases the cost is then logged as a spent resource against this roadblock.
    /// </summary>
    private void OnPurchaseSucceed(GSManager.HTResult result)
    {
        // Communicate to user (via popups)
        if(isWaitingCoinPurchase == false)
        {
            StopTimer();
            StartCoroutine(ClosePopup(0.5f));
        }
        else
        {
            // Check if coin buy popup is opened (coinPopup)
            if(coinBuyPopup != null)
            {
                // The badge shows the count 1 for the single roadblock pass added to the info
                // list.
                IconBadgeSettings badgeSettings = new IconBadgeSettings(IconBadgeType.Number, 1);
                ((ItemBuyInfoPopupContent)coinBuyInfoPopup.content).AddItem(LocalizationManager.GetTermTranslation("ROADBLOCK/NAME"), roadblockIconSprite, badgeSettings, true, null);
                coinBuyPopup.ItemPurchaseSuccessfuly();
            }

            // Destroy this Popup
            popup.Destroy();
        }

        // Communicate to other systems (mostly inner part of the game, no UI)
        // Send Succeed Analytics!
        ClearPurchaseStatus();

        LogEvent("PurchaseComplete");
        AnalyticsManager.ResourceCurrency currency = itemCost.coinType == CoinType.Hard ? AnalyticsManager.ResourceCurrency.HardCoin : AnalyticsManager.ResourceCurrency.SoftCoin;
        AnalyticsManager.LoseResource(currency, itemCost.cost, AnalyticsManager.ResourceItemType.RoadblockUnlock, roadblockId);
    }

    /// <summary>
    /// Reports the failure through this popup's error dialog or through the coin popup, then undoes
    /// the optimistic isPurchased mark set in PurchaseItem.
    /// </summary>
    private void OnPurchaseFailed(GSManager.HTResult result)
    {
        // Communicate to user (via popups)
        if(isWaitingCoinPurchase == false)
        {
            ShowErrorPopup();
        }
        else
        {
            if (coinBuyPopup != null)
            {
                if (coinBuyInfoPopup != null)
                {
                    coinBuyInfoPopup.SetNextPopup(popup);
                }

                coinBuyPopup.ItemPurchaseFailed();
            }
        }
        
        // Send Failed Analytics!
        ClearPurchaseStatus();
        isPurchased = false;

        LogEvent("PurchaseFail");
    }

    /// <summary>
    /// Reports the same way as OnPurchaseFailed, but is reached from PurchaseItem when the purchase
    /// call returns false.
    /// </summary>
    private void OnPurchaseError()
    {
        // Communicate to user (via popups)
        if(isWaitingCoinPurchase == false)
        {
            ShowErrorPopup();
        }
        else
        {
            if (coinBuyPopup)
            {
                coinBuyPopup.ItemPurchaseFailed();
            }

            if(coinBuyInfoPopup)
            {
                coinBuyInfoPopup.SetNextPopup(popup);
            }
        }

        // Communicate to other systems (mostly inner part of the game, no UI)
        // Send Failed Analytics!
        ClearPurchaseStatus();
        isPurchased = false;

        LogEvent("PurchaseError");
    }

    /// <summary>
    /// Each callback calls this only after its UI steps, because those steps still read
    /// coinBuyPopup and coinBuyInfoPopup.
    /// </summary>
    private void ClearPurchaseStatus()
    {
        isWaitingCoinPurchase = false;
        coinBuyPopup = null;
        coinBuyInfoPopup = null;
    }

    // Called from popup actions
    // Coin Buy Popup Calls When Coin Purchase Is Completed!
    public void OnCoinPurchaseCompleted(Popup coinPopup, Popup infoPopup)
    {
        // Raised after the player bought coins; retries the purchase with the new balance and
        // keeps the info popup for the success or failure handlers. The info popup is stored for
        // NotEnoughCoin too, since only Error is excluded.
        PurchaseStatus status = PurchaseItem();
        if (status != PurchaseStatus.Error)
        {
            coinBuyInfoPopup = infoPopup;
        }
    }

    // Coin Buy Popup Calls When Coin Purchase Is Failed!
    public void OnCoinPurchaseFailed(Popup coinPopup, Popup infoPopup)
    {
        // Chains this popup after the coin popup when the coin purchase fails.
        coinPopup.SetNextPopup(popup);
    }

    // Coin Buy Popup Calls When Coin Buy Popup Is Canceled!
    public void OnCoinPurchaseCanceled(Popup coinPopup)
    {
        ClearPurchaseStatus();

        // Skips linking when the cancelled popup is this one, which would chain the popup to
        // itself.
        if (coinPopup != popup)
        {
            coinPopup.SetNextPopup(popup);
        }
    }

    /// <summary>
    /// Shows the friend list when logged in, otherwise the login prompt, and chains it with this
    /// popup in both directions before closing this one.
    /// </summary>
    private void ShowFriendPopup()
    {
        // Ask Friend Item
        // Request ROADBLOCK_PASS
        Popup itemPopup = null;
        
        if (gsManager.IsFacebookLoggedIn())
        {
            itemPopup = PopupManager.CreateFriendList(FriendListContent.ActionType.RequestPass, roadblockId);
        }
        else
        {
            itemPopup = PopupManager.CreateFacebookConnect("RequestPass");
        }

        itemPopup.SetNextPopup(popup);
        popup.SetNextPopup(itemPopup);
        popup.Close(false, true);
    }
    
    /// <summary>
    /// Shows exactly one of the two ask-friends buttons; offString is only applied to the off
    /// button.
    /// </summary>
    void SetFriendButtonEnabled(bool enabled, string offString = null)
    {
        buttonAskFriends.gameObject.SetActive(enabled);
        buttonAskFriendsOff.gameObject.SetActive(!enabled);
        if (!enabled)
        {
            buttonAskFriendsOff.SetText(offString);
        }
    }

    private void ShowErrorPopup()
    {
        Popup stdPopup = PopupManager.CreateError();
        stdPopup.Show(true, true);
    }

    /// <summary>
    /// Dispatches on the button's name string, so Purchase, AskFriends and Unlock must match the
    /// buttons' configured names. The free unlock just closes the popup.
    /// </summary>
    void On_ButtonUp(Button button)
    {
        var name = button.buttonName;
        if (name == "Purchase")
        {
            PurchaseButtonPressed();
        }
        else if (name == "AskFriends")
        {
            ShowFriendPopup();
        }
        else if (name == "Unlock")
        {
            popup.Close(true, true);
        }
    }

    /// <summary>
    /// Disables all popup buttons first, so nothing can be pressed during the delay before closing.
    /// </summary>
    IEnumerator ClosePopup(float delay)
    {
        popup.ChangeButtonStatus(false);

        yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(delay));

        popup.Close(true, true);
    }

    /// <summary>
    /// Builds names such as Purchase:Roadblock:R3:Open for roadblock id R3.
    /// </summary>
    void LogEvent(string eventName)
    {
        // Log Analytics event!
        AnalyticsManager.LogEvent("Purchase:Roadblock:" + roadblockId + ":" + eventName);
    }

    public override void OnButtonStatusChanged(bool enabled)
    {
        buttonAskFriends.isActive = enabled;
        buttonPurchase.isActive = enabled;

        buttonUnlock.isActive = enabled;
    }

    public override void OnCloseButtonPressed()
    {
        base.OnCloseButtonPressed();

        // Log Analytics event!
        LogEvent("Close");
    }

    /// <summary>
    /// Re-reads the shared timer for the new user. A running coroutine is stopped and restarted; if
    /// the popup is paused, only isTimerRunning is set, so ResumeTimer starts it on the next
    /// enable.
    /// </summary>
    void OnUserChanged(string playerId, UserData userData)
    {
        // In any case, go back to beginning!
        if (!isTimerPaused && isTimerRunning)
        {
            StopTimer();
        }

        timer = (InGameItemTimer)MainTimer.Instance.GetTimer(itemSettings.key);
        if (timer != null && timer.isRunning)
        {
            if (!isTimerPaused)
            {
                StartTimer();
            }
            else
            {
                // Update timer running status so that will start again when popup is activated.
                isTimerRunning = true;
            }
        }

        UpdateContent();
    }

    /// <summary>
    /// Events from other level modes or roadblocks are ignored; the id is compared together with
    /// the mode captured in Awake.
    /// </summary>
    void OnRoadblockUnlocked(LevelMode levelMode, string aRoadblockId)
    {
        if (currentLevelMode == levelMode && roadblockId == aRoadblockId)
        {
            UpdateContent();
        }
    }

    void OnRoadblockFriendPassReceived(LevelMode levelMode, string aRoadblockId)
    {
        if (currentLevelMode == levelMode && roadblockId == aRoadblockId)
        {
            UpdateContent();
        }
    }

    void OnFacebookStatusChange(bool status)
    {
        UpdateContent();
    }

    /// <summary>
    /// Resumes a countdown paused by OnDisable and subscribes to static events. Each handler is
    /// removed again in both OnDisable and OnDestroy, and removing a handler that is absent is a
    /// no-op in C#, so running both raises no error.
    /// </summary>
    void OnEnable()
    {
        ResumeTimer();
        EventManager.OnUserChanged += OnUserChanged;
        EventManager.OnRoadblockUnlocked += OnRoadblockUnlocked;
        EventManager.OnRoadblockFriendPassReceived += OnRoadblockFriendPassReceived;

        CoinBuyPopupContent.OnPurchaseCompleted += OnCoinPurchaseCompleted;
        CoinBuyPopupContent.OnPurchaseFailed += OnCoinPurchaseFailed;
        CoinBuyPopupContent.OnPurchaseCanceled += OnCoinPurchaseCanceled;

        GSEventManager.OnFacebookAuthChange += OnFacebookStatusChange;
        GSEventManager.OnFacebookLoginPossibleChanged += OnFacebookStatusChange; // Required for LoginPossible-LoginNotPossible cases
    }
    
    void OnDisable()
    {
        PauseTimer();
        UnsubscribeEvent();
    }

    void OnDestroy()
    {
        PauseTimer();
        UnsubscribeEvent();
    }

    void UnsubscribeEvent()
    {
        EventManager.OnUserChanged -= OnUserChanged;
        EventManager.OnRoadblockUnlocked -= OnRoadblockUnlocked;
        EventManager.OnRoadblockFriendPassReceived -= OnRoadblockFriendPassReceived;

        CoinBuyPopupContent.OnPurchaseCompleted -= OnCoinPurchaseCompleted;
        CoinBuyPopupContent.OnPurchaseFailed -= OnCoinPurchaseFailed;
        CoinBuyPopupContent.OnPurchaseCanceled -= OnCoinPurchaseCanceled;

        GSEventManager.OnFacebookAuthChange -= OnFacebookStatusChange;
        GSEventManager.OnFacebookLoginPossibleChanged -= OnFacebookStatusChange; // Required for LoginPossible-LoginNotPossible cases
    }
}
