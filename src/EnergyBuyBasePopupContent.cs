/*
 * Base for popups that show the player's energy and sell a full refill for hard coins. Init sets
 * the cost, normal or special, and draws the counts. A coroutine polls the energy timer while
 * energy is below the auto-fill limit. Pressing the refill button sends a server request. If coins
 * are short, a hard coin store is opened for the shortfall, and its static completion event
 * retries the purchase. The server callbacks then either finish on this popup or tell the waiting
 * store to close. The isWaitingCoinPurchase, coinBuyPopup and coinBuyInfoPopup fields hold that
 * shared state until ClearPurchaseStatus resets them. Subclasses react through the virtual hooks
 * and content updates.
 */
using UnityEngine;
using System.Collections;

public class EnergyBuyBasePopupContent : PopupContent
{
    /// <summary>
    /// The result of PurchaseEnergy. WaitingForServer means the request was sent and a server
    /// callback will follow.
    /// </summary>
    protected enum PurchaseStatus
    {
        Purchased,
        WaitingForServer,
        NotEnoughCoin,
        Error
    }

    protected DataManager dataManager;
    protected GSManager gsManager;
    protected InGameItem energy;
    protected InGameItemSettings energySettings;
    protected InGameItemCost energyCost;
    protected InGameItemTimer energyTimer;

    protected bool useSpecialCost;
    CoinType energyCurrency;

    protected bool isTimerRunning;
    protected bool isTimerPaused;

    Animator animator;
    /// <summary>
    /// Set when a refill request is sent. The next animated content update then plays the purchase
    /// effect instead of the plain count change.
    /// </summary>
    protected bool willPlayPurchaseAnimation;
    protected bool energyPurchased;
    /// <summary>
    /// Set when energy changed while this popup was hidden and updateInBackground was false.
    /// OnEnterScreen then refreshes everything once.
    /// </summary>
    protected bool willContentUpdateAfterEnterScreen;
    /// <summary>
    /// True between opening the coin store for a shortfall and the end of the purchase. It decides
    /// whether the server callbacks report to this popup or to the store.
    /// </summary>
    protected bool isWaitingCoinPurchase;

    protected CoinBuyPopupContent coinBuyPopup;
    protected Popup coinBuyInfoPopup;

    protected bool outOfEnergy;
    protected string refererInfo;

    [Header("Base - Linked Objects")]
    public GameObject energyIcon;
    public TMPro.TextMeshPro energyCountLabel;
    public TMPro.TextMeshPro timeCounterLabel;
    public TMPro.TextMeshPro descLabel;
    public PurchaseButton refillButton;
    public StandardButton refillOffButton;

    [Header("Base - Sprites")]
    public Sprite energyIconSprite;

    [Header("Base - Prefabs")]
    public GameObject purchaseAnimPrefab;

    /// <summary>
    /// The -1 values differ from any real count, so the first UpdateContent after counts are read
    /// always refreshes the label.
    /// </summary>
    protected int majorEnergyCount = -1;
    protected int maxMajorEnergyCount = -1;
    protected int maxAutoFillMajorEnergyCount = -1;

    int oldMajorEnergyCount = -1;
    int oldMaxMajorEnergyCount = -1;
    string timerText;

    /// <summary>
    /// When true, energy changes refresh the popup even while it is not on screen.
    /// </summary>
    protected bool updateInBackground = true;

    protected virtual void Awake()
    {
        dataManager = DataManager.Instance;
        gsManager = GSManager.Instance;
        energy = dataManager.energyItem;
        energySettings = energy.settings;
        energyTimer = dataManager.userData.GetCoreTimer(energy);
        animator = GetComponent<Animator>();

        timerText = I2.Loc.LocalizationManager.GetTermTranslation("ENERGY/MORE_IN_XX_YY");
    }

    /// <summary>
    /// Awake must already have run, because this uses energySettings and energyTimer. The timer
    /// coroutine starts only if the energy timer is already running.
    /// </summary>
    protected void Init(string title, bool useSpecialOffer, bool anOutOfEnergy, string aRefererInfo)
    {
        outOfEnergy = anOutOfEnergy;
        refererInfo = aRefererInfo;
        popup.SetTitleText(title);
        UpdateEnergyCount();
        useSpecialCost = useSpecialOffer;
        energyCost = useSpecialOffer ? energySettings.specialCost : energySettings.cost;
        refillButton.SetPrice(energyCost);

        UpdateContent(false);

        if (energyTimer.isRunning)
            StartTimer();
    }

    /// <summary>
    /// Polls roughly every 0.1 seconds of real time, so a paused time scale does not freeze the
    /// countdown. It stops itself once the timer is up. Hours are read but not shown.
    /// </summary>
    IEnumerator CheckTimer()
    {

        while (true)
        {
            int hour;
            int min;
            int sec;
            energyTimer.GetTime(out hour, out min, out sec);
            SetTimerLabel(min, sec);

            if (energyTimer.isTimeUp)
                StopTimer();

            yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(0.1f));
        }
    }

    /// <summary>
    /// Energy is counted in units of energyUnit, and maximums are divided with integer division.
    /// For example, a maxAmount of 27 with an energyUnit of 5 gives maxMajorEnergyCount 5.
    /// </summary>
    protected void UpdateEnergyCount()
    {
        int minorEnergyCount;
        int energyUnit = dataManager.basicSettings.energyUnit;
        Energy.GetEnergyCounts(energy.count, out majorEnergyCount, out minorEnergyCount);

        maxMajorEnergyCount = energySettings.maxAmount / energyUnit;
        maxAutoFillMajorEnergyCount = energySettings.timeCost.maxAutoFillCount / energyUnit;
    }

    /// <summary>
    /// The coroutine is started by name because Unity can stop a coroutine by name only if it was
    /// started that way.
    /// </summary>
    protected void StartTimer()
    {
        isTimerRunning = true;
        StartCoroutine("CheckTimer");
    }

    protected void StopTimer()
    {
        isTimerRunning = false;
        StopCoroutine("CheckTimer");
    }

    /// <summary>
    /// The timer stops on disable but stays marked as running. ResumeTimer restarts it on the next
    /// enable only in that paused state.
    /// </summary>
    void PauseTimer()
    {
        if (isTimerRunning && !isTimerPaused)
        {
            isTimerPaused = true;
            StopCoroutine("CheckTimer");
        }
    }

    void ResumeTimer()
    {
        if (isTimerRunning && isTimerPaused)
        {
            isTimerPaused = false;
            StartCoroutine("CheckTimer");
        }
    }

    /// <summary>
    /// The label or animation changes only when the count or maximum changed. With animation, the
    /// label text is not set here; only an animator trigger fires. The timer label shows while
    /// energy is below the auto-fill limit, for example 3 below 5.
    /// </summary>
    protected virtual void UpdateContent(bool withAnimation)
    {
        if (majorEnergyCount != oldMajorEnergyCount || maxMajorEnergyCount != oldMaxMajorEnergyCount)
        {
            if (withAnimation)
            {
                if (willPlayPurchaseAnimation)
                    PlayPurchaseAnimation();
                else
                    PlayEnergyCountChangeAnimation();
            }
            else
            {
                UpdateEnergyCountLabel();
            }

            oldMajorEnergyCount = majorEnergyCount;
            oldMaxMajorEnergyCount = maxMajorEnergyCount;
        }

        if (majorEnergyCount < maxAutoFillMajorEnergyCount)
            ShowTimerLabel();
        else
            HideTimerLabel();
    }

    void UpdateEnergyCountLabel()
    {
        // Rich text colours only the slash. For example, 3 of 5 shows "3/5" with a tinted slash.
        energyCountLabel.text = majorEnergyCount + "<#ff9572>/</color>" + maxMajorEnergyCount;
    }

    void SetTimerLabel(int min, int sec)
    {
        // The localized template receives minutes and seconds padded to two digits. For example, 7
        // and 5 become "07" and "05".
        timeCounterLabel.text = string.Format(timerText, min.ToString("D2"), sec.ToString("D2"));
    }

    protected virtual void ShowTimerLabel()
    {
        timeCounterLabel.gameObject.SetActive(true);
    }

    protected virtual void HideTimerLabel()
    {
        timeCounterLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Re-reads counts and redraws with animation. The timer runs only while energy is below the
    /// auto-fill limit, the same condition that shows its label.
    /// </summary>
    protected void UpdateAll()
    {
        UpdateEnergyCount();
        UpdateContent(true);

        if (majorEnergyCount < maxAutoFillMajorEnergyCount)
            StartTimer();
        else
            StopTimer();
    }

    /// <summary>
    /// Only NotEnoughCoin leads to the coin store. The "Select" event is logged whatever the
    /// result.
    /// </summary>
    void EnergyPurchaseButtonPressed()
    {
        PurchaseStatus status = PurchaseEnergy();

        if (status == PurchaseStatus.NotEnoughCoin)
            PurchaseEnergyViaCoinPopup();

        LogEnergyEvent("Select");
    }

    /// <summary>
    /// Flags are set before the request so that the energy change arriving with success plays the
    /// purchase animation. They are reset by the failure and error handlers. If the request is not
    /// sent, the error handler runs at once and Error is returned.
    /// </summary>
    protected PurchaseStatus PurchaseEnergy()
    {
        if (energyCost.coinType == CoinType.Hard) // Hard coin
        {
            if (energyCost.cost <= dataManager.hardCoin)
            {
                energyPurchased = true;
                willPlayPurchaseAnimation = true;
                bool requestSent = gsManager.BuyEnergyRefillWithHardCoins(energyCost.cost,
                                                            new GSManager.HardTransactionCB(OnEnergyPurchaseSucceed),
                                                            new GSManager.HardTransactionCB(OnEnergyPurhcaseFailed));
                if (!requestSent)
                    OnEnergyPurhcaseError();

                return requestSent ? PurchaseStatus.WaitingForServer : PurchaseStatus.Error;
            }
            else
            {
                return PurchaseStatus.NotEnoughCoin;
            }
        }
        else // Soft coin
        {
            Debug.LogWarning("User trying purchase Energy by Soft Coin!");
            return PurchaseStatus.Error;
        }
    }

    /// <summary>
    /// Opens the hard coin store for the shortfall. For example, a cost of 10 with 4 coins held
    /// asks for 6. The store is marked as waiting, so it stays open after buying coins until this
    /// popup reports the refill result.
    /// </summary>
    void PurchaseEnergyViaCoinPopup()
    {
        if (energyCost.coinType == CoinType.Hard)
        {
            Popup coinPopup = PopupManager.CreateHardCoinBuyPopup("EnergyPopup", energyCost.cost - dataManager.hardCoin);
            coinBuyPopup = (CoinBuyPopupContent)coinPopup.content;
            coinBuyPopup.ItemWaitingForCoinPurchase();

            popup.SetNextPopup(coinPopup);
            popup.Close(false, true);

            isWaitingCoinPurchase = true;
        }
        else
        {
            Debug.LogWarning("User trying purchase Energy by Soft Coin!");
        }
    }

    /// <summary>
    /// The store references are used before ClearPurchaseStatus resets them. Spending is sent to
    /// analytics only when ChangeInGameItemCount reports a positive charged amount.
    /// </summary>
    void OnEnergyPurchaseSucceed(GSManager.HTResult result)
    {
        gsManager.EnergyRefillUsed();

        int chargedAmount = dataManager.ChangeInGameItemCount(energy, energyCost.itemCount, true);

        if (!isWaitingCoinPurchase)
        {
            EnergyPurchasedOnThisPopup();
        }
        else
        {
            EnergyPurchasedViaCoinPopup(coinBuyPopup, coinBuyInfoPopup);
            coinBuyPopup.ItemPurchaseSuccessfuly();
        }

        ClearPurchaseStatus();

        LogEnergyEvent("PurchaseComplete");

        if (chargedAmount > 0)
        {
            AnalyticsManager.ResourceCurrency currency = energyCost.coinType == CoinType.Hard ? AnalyticsManager.ResourceCurrency.HardCoin : AnalyticsManager.ResourceCurrency.SoftCoin;
            AnalyticsManager.LoseResource(currency, chargedAmount, AnalyticsManager.ResourceItemType.Energy, "Refill");
        }
    }

    /// <summary>
    /// When the purchase went through the store, the store's info popup is pointed back to this
    /// popup before the store is told to close.
    /// </summary>
    void OnEnergyPurhcaseFailed(GSManager.HTResult result)
    {
        if (!isWaitingCoinPurchase)
        {
            ShowErrorPopup();
        }
        else
        {
            if (coinBuyPopup != null)
            {
                if (coinBuyInfoPopup != null)
                    coinBuyInfoPopup.SetNextPopup(popup);

                coinBuyPopup.ItemPurchaseFailed();
            }
        }

        ClearPurchaseStatus();
        energyPurchased = false;
        willPlayPurchaseAnimation = false;
        LogEnergyEvent("PurchaseFail");
    }

    /// <summary>
    /// Reached when the request could not be sent, including synchronously from inside
    /// PurchaseEnergy.
    /// </summary>
    void OnEnergyPurhcaseError()
    {
        if (!isWaitingCoinPurchase)
        {
            ShowErrorPopup();
        }
        else
        {
            if (coinBuyPopup)
                coinBuyPopup.ItemPurchaseFailed();

            if (coinBuyInfoPopup)
                coinBuyInfoPopup.SetNextPopup(popup);
        }

        ClearPurchaseStatus();
        energyPurchased = false;
        willPlayPurchaseAnimation = false;
        LogEnergyEvent("PurchaseError");
    }

    protected virtual void EnergyPurchasedOnThisPopup()
    {

    }

    protected virtual void EnergyPurchasedViaCoinPopup(CoinBuyPopupContent coinPopup, Popup infoPopup)
    {

    }

    /// <summary>
    /// Adds a single energy entry with a count badge of 1 to an info popup; a null popup is
    /// ignored.
    /// </summary>
    protected void SetEnergyPurchaseInfoPopup(Popup infoPopup)
    {
        if (infoPopup == null)
            return;

        var content = (ItemBuyInfoPopupContent)infoPopup.content;
        var badge = new IconBadgeSettings(IconBadgeType.Number, 1);
        content.AddItem(I2.Loc.LocalizationManager.GetTermTranslation("ENERGY/NAME"), energyIconSprite, badge, true);
    }

    protected virtual void ClearPurchaseStatus()
    {
        isWaitingCoinPurchase = false;
        coinBuyPopup = null;
        coinBuyInfoPopup = null;
    }

    /// <summary>
    /// Retries the refill once the store reports new coins. The store's info popup is kept unless
    /// the retry returned Error. The store and its static events are shared, so every enabled
    /// instance handles this event.
    /// </summary>
    protected virtual void OnCoinPurchaseCompleted(Popup coinPopup, Popup infoPopup)
    {
        PurchaseStatus status = PurchaseEnergy();

        if (status != PurchaseStatus.Error)
        {
            coinBuyInfoPopup = infoPopup;
        }
    }

    protected virtual void OnCoinPurchaseFailed(Popup coinPopup, Popup infoPopup)
    {

    }

    protected virtual void OnCoinPurchaseCanceled(Popup coinPopup)
    {
        ClearPurchaseStatus();
    }

    /// <summary>
    /// The local popup here shadows the field of the same name; this shows a separate error popup.
    /// </summary>
    protected void ShowErrorPopup()
    {
        Popup popup = PopupManager.CreateError();
        popup.Show(true, true);
    }

    /// <summary>
    /// The effect is parented to this popup and placed on the energy icon. It copies the icon's
    /// sorting layer and order so it draws at the same depth. Both objects need a Renderer, and the
    /// flag is cleared so only one effect plays per purchase.
    /// </summary>
    protected void PlayPurchaseAnimation()
    {
        if (purchaseAnimPrefab == null)
            return;

        GameObject go = Instantiate(purchaseAnimPrefab);
        go.transform.parent = this.transform;
        go.transform.position = energyIcon.transform.position;

        var rend = go.GetComponent<Renderer>();
        var rend2 = energyIcon.GetComponent<Renderer>();
        rend.sortingLayerID = rend2.sortingLayerID;
        rend.sortingOrder = rend2.sortingOrder;

        animator.SetTrigger("EnergyPurchased");
        willPlayPurchaseAnimation = false;
    }

    protected void PlayEnergyCountChangeAnimation()
    {
        animator.SetTrigger("EnergyCountChanged");
    }

    protected virtual void On_ButtonUp(Button button)
    {
        if (button.buttonName == "EnergyPurchase")
        {
            EnergyPurchaseButtonPressed();
        }
    }

    /// <summary>
    /// Shows either the active refill button or the disabled one with its text, never both.
    /// </summary>
    protected void SetRefillButtonEnabled(bool enabled, string offButtonText = null)
    {
        refillButton.gameObject.SetActive(enabled);
        refillOffButton.gameObject.SetActive(!enabled);

        if (!enabled)
            refillOffButton.SetText(offButtonText);
    }

    protected void LogEnergyEvent(string eventName)
    {
        AnalyticsManager.LogEvent("Purchase:Energy:" + (outOfEnergy ? "OutOfEnergy" : "Refill") + ":" + eventName + ":" + refererInfo);
    }

    public override void OnEnterScreen()
    {
        base.OnEnterScreen();

        if (willContentUpdateAfterEnterScreen)
        {
            willContentUpdateAfterEnterScreen = false;
            UpdateAll();
        }
    }

    public override void OnButtonStatusChanged(bool enabled)
    {
        refillButton.isActive = enabled;
    }

    /// <summary>
    /// A change of user replaces the timer reference, so any running coroutine is stopped before
    /// the new timer is read and the popup is redrawn.
    /// </summary>
    protected virtual void OnUserChanged(string playerId, UserData userData)
    {
        if (isTimerRunning)
            StopTimer();

        energyTimer = (InGameItemTimer)MainTimer.Instance.GetTimer(energySettings.key);
        UpdateAll();
    }

    /// <summary>
    /// Other items are ignored. Energy changes refresh now if the popup is entering the screen,
    /// visible, or allowed to update in the background; otherwise the refresh waits for
    /// OnEnterScreen.
    /// </summary>
    protected virtual void OnInGameItemChanged(InGameItem item)
    {
        if (item.settings.key == InGameItemKeys.GetEnergyKey())
        {
            if (_status == PopupContentStatus.WillEnterScreen || _status == PopupContentStatus.Visible || updateInBackground)
                UpdateAll();
            else
                willContentUpdateAfterEnterScreen = true;
        }
    }

    void OnEnable()
    {
        ResumeTimer();
        SubscribeEvents();
    }

    void OnDisable()
    {
        PauseTimer();
        UnsubscribeEvents();
    }

    void OnDestroy()
    {
        PauseTimer();
        UnsubscribeEvents();
    }

    /// <summary>
    /// Every subscription here has a matching removal in UnsubscribeEvents, which runs on both
    /// disable and destroy.
    /// </summary>
    protected virtual void SubscribeEvents()
    {
        EventManager.OnUserChanged += OnUserChanged;
        EventManager.OnInGameItemChanged += OnInGameItemChanged;

        // Coin buy popup events
        CoinBuyPopupContent.OnPurchaseCompleted += OnCoinPurchaseCompleted;
        CoinBuyPopupContent.OnPurchaseFailed += OnCoinPurchaseFailed;
        CoinBuyPopupContent.OnPurchaseCanceled += OnCoinPurchaseCanceled;
    }

    protected virtual void UnsubscribeEvents()
    {
        EventManager.OnUserChanged -= OnUserChanged;
        EventManager.OnInGameItemChanged -= OnInGameItemChanged;

        // Coin buy popup events
        CoinBuyPopupContent.OnPurchaseCompleted -= OnCoinPurchaseCompleted;
        CoinBuyPopupContent.OnPurchaseFailed -= OnCoinPurchaseFailed;
        CoinBuyPopupContent.OnPurchaseCanceled -= OnCoinPurchaseCanceled;
    }
}
