/*
 * Energy shop popup that adds three options to the base refill: buying an extra energy slot with
 * hard coins, watching a rewarded video ad for energy, and asking friends for energy through
 * Facebook. Init sets the labels and picks the regular or special slot cost, and UpdateContent
 * shows, for each option, either its active button or an off button labelled FULL, SOON or NA. A
 * slot purchase goes through gsManager; if coins are short it hands off to a coin purchase popup
 * and sets willEnergySlotPurchased, so OnCoinPurchaseCompleted retries the slot instead of a
 * refill. The success, failure and error callbacks then route back to this popup and clear the
 * purchase status. Video watches are rate-limited by a track time and count kept in dataManager.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using Ixtefen;
using UnityEngine.Advertisements;

public class EnergyBuyBigPopupContent : EnergyBuyBasePopupContent {

    /// <summary>
    /// Unity Ads placement id, used both for the readiness checks and for showing the rewarded
    /// video.
    /// </summary>
    private const string energyRefillVideoID = "rewardedVideo";
	/// <summary>
	/// Slots bought per server request; also the count shown in the success info popup, while the
	/// label in Init uses the cost's itemCount.
	/// </summary>
	private const int energySlotPurchaseAmount = 1;
    [Header("Linked Objects")]
    public TMPro.TextMeshPro refillLabel;
    public TMPro.TextMeshPro friendLabel;
    public TMPro.TextMeshPro watchLabel;
    public TMPro.TextMeshPro slotLabel;
    public StandardButton friendButton;
    public StandardButton friendOffButton;
    public StandardButton watchButton;
    public StandardButton watchOffButton;
    public PurchaseButton slotBuyButton;
    public StandardButton slotBuyOffButton;
    [Header("Sprites")]
    public Sprite slotIconSprite;

    /// <summary>
    /// Loaded in Awake through the extra energy slot key; its count is compared with
    /// settings.maxAmount to decide whether more slots can be bought.
    /// </summary>
    private InGameItem energySlot;
	private InGameItemSettings energySlotSettings;
	private InGameItemCost energySlotCost;
	/// <summary>
	/// Set when the slot button is pressed and cleared by ClearPurchaseStatus; after coins are
	/// bought, OnCoinPurchaseCompleted reads it to tell a slot purchase apart from an energy
	/// refill.
	/// </summary>
	private bool willEnergySlotPurchased = false;

    protected override void Awake()
    {
        base.Awake();
        
		energySlot = dataManager.GetInGameItem(InGameItemKeys.GetExtraEnergySlotKey());
		energySlotSettings = energySlot.settings;

        // With this false, OnInGameItemChanged defers a refresh while the popup is neither
        // entering nor visible.
        updateInBackground = false;
    }

    /// <summary>
    /// Reads energySlotSettings loaded in Awake; useSpecialOffer chooses specialCost over cost, and
    /// that choice sets both the shown price and the +X slot label.
    /// </summary>
    public void Init(string aRefererInfo, bool useSpecialOffer = false) {
        Init(LocalizationManager.GetTermTranslation("ENERGY/TITLE", false, 0), useSpecialOffer, false, aRefererInfo);

		energySlotCost = useSpecialOffer ? energySlotSettings.specialCost : energySlotSettings.cost;

		refillLabel.text = LocalizationManager.GetTermTranslation("ENERGY/FULL_CHARGE", false, 0);
        friendLabel.text = LocalizationManager.GetTermTranslation("ENERGY/REQUEST_ENERGY", false, 0);
        watchLabel.text = LocalizationManager.GetTermTranslation("ENERGY/FREE_ENERGY", false, 0);
        slotLabel.text = string.Format(LocalizationManager.GetTermTranslation("ENERGY/PLUS_X_ENERGY_SLOT", false, 0), energySlotCost.itemCount);
        friendButton.SetText(LocalizationManager.GetTermTranslation("BUTTON/ASK", false, 0));
        watchButton.SetText(LocalizationManager.GetTermTranslation("BUTTON/WATCH", false, 0));
		slotBuyButton.SetPrice(energySlotCost);
	}

    protected override void UpdateContent(bool withAnimation)
    {
        base.UpdateContent(withAnimation);
        
        // Energy refill button
        if (majorEnergyCount < maxAutoFillMajorEnergyCount)
        {
            descLabel.text = LocalizationManager.GetTermTranslation("ENERGY/REFILL_ENERGY_NOW", false, 0);
            SetRefillButtonEnabled(true);
        }
        else
        {
            descLabel.text = LocalizationManager.GetTermTranslation("ENERGY/ENERGY_IS_FULL", false, 0);
            SetRefillButtonEnabled(false, LocalizationManager.GetTermTranslation("BUTTON/FULL", false, 0).ToUpper());
        }
		
		// Energy slot button
		if (energySlot.count < energySlotSettings.maxAmount) {
			SetSlotPurchaseButtonEnabled(true);
		} else {
			SetSlotPurchaseButtonEnabled(false);
		}
		
		// Watching video button
		UpdateWatchButton();
		
		// Ask friend button
		UpdateAskFriendButton();
    }

    /// <summary>
    /// For a refill paid via the coin popup, the info popup is prepared by the base helper and
    /// chained to reopen this popup after it.
    /// </summary>
    protected override void EnergyPurchasedViaCoinPopup(CoinBuyPopupContent coinPopup, Popup infoPopup)
    {
        SetEnergyPurchaseInfoPopup(infoPopup);
        infoPopup.SetNextPopup(popup);
    }

	/// <summary>
	/// The flag is set before the attempt so that, when coins run short and the coin popup
	/// succeeds, the slot purchase is retried; "Select" is logged on every press whatever the
	/// outcome.
	/// </summary>
	private void EnergySlotPurchaseButtonPressed() {
		willEnergySlotPurchased = true;

		PurchaseStatus status = PurchaseEnergySlot();
		
		if (status == PurchaseStatus.NotEnoughCoin) {
			PurchaseEnergySlotViaCoinPopup();
		}

		LogEnergySlotEvent("Select");
	}

	/// <summary>
	/// With a hard-coin cost and enough coins it sends the request and returns WaitingForServer, or
	/// runs the error handler and returns Error when the request isn't sent; too few coins gives
	/// NotEnoughCoin, and a soft-coin cost logs a warning and returns Error.
	/// </summary>
	protected PurchaseStatus PurchaseEnergySlot() {
		// Hard Coin
		if (energySlotCost.coinType == CoinType.Hard) {
			if (energySlotCost.cost <= dataManager.hardCoin) {
				// Set before the request; the failure and error handlers reset it to false.
				willPlayPurchaseAnimation = true;

				bool requested = gsManager.BuyEnergySlotWithHardCoins(
					energySlotPurchaseAmount, energySlotCost.cost, OnEnergySlotPurchaseSucceed, OnEnergySlotPurhcaseFailed);
				if (!requested) {
					OnEnergySlotPurhcaseError();
				}
				
				return requested ? PurchaseStatus.WaitingForServer : PurchaseStatus.Error;
			}

			return PurchaseStatus.NotEnoughCoin;
		}
		
		// Soft Coin
		Debug.LogWarning("User trying purchase Energy Slot by Soft Coin!");

		return PurchaseStatus.Error;
	}
	
	private void PurchaseEnergySlotViaCoinPopup() {
		// Hard Coin
		if (energySlotCost.coinType == CoinType.Hard) {
			// Asks only for the shortfall: a cost of 50 with 30 hard coins opens the coin popup
			// for 20.
			Popup coinPopup = PopupManager.CreateHardCoinBuyPopup("EnergyPopup", energySlotCost.cost - dataManager.hardCoin);
			
			coinBuyPopup = (CoinBuyPopupContent)coinPopup.content;
			coinBuyPopup.ItemWaitingForCoinPurchase();
			
			// This popup closes with the coin popup queued next; isWaitingCoinPurchase then makes
			// the later slot callbacks report to the coin popup instead of showing an error popup.
			popup.SetNextPopup(coinPopup);
			popup.Close(false, true);
			
			isWaitingCoinPurchase = true;
		} 
		// Soft Coin
		else {
			Debug.LogWarning("User trying purchase Energy Slot by Soft Coin!");
		}
	}

	/// <summary>
	/// After a coin purchase, adds the slot line to coinBuyInfoPopup (kept in
	/// OnCoinPurchaseCompleted), chains it back to this popup, then tells the coin popup the item
	/// was bought; status is cleared on both paths.
	/// </summary>
	private void OnEnergySlotPurchaseSucceed(GSManager.HTResult result) {
		// Info popup
        if (isWaitingCoinPurchase)
        {
            string energySlotText = string.Format(LocalizationManager.GetTermTranslation("ENERGY/PLUS_X_ENERGY_SLOT", false, 0), energySlotPurchaseAmount);
            IconBadgeSettings badgeSettings = new IconBadgeSettings(IconBadgeType.Number, energySlotPurchaseAmount);
            ((ItemBuyInfoPopupContent)coinBuyInfoPopup.content).AddItem(energySlotText, slotIconSprite, badgeSettings, true);

            coinBuyInfoPopup.SetNextPopup(popup);
            coinBuyPopup.ItemPurchaseSuccessfuly();
		}

		ClearPurchaseStatus();
		LogEnergySlotEvent("PurchaseComplete");

		// The spend currency follows the cost's coinType.
		var currencyType = energySlotCost.coinType == CoinType.Hard ? AnalyticsManager.ResourceCurrency.HardCoin : AnalyticsManager.ResourceCurrency.SoftCoin;
		AnalyticsManager.LoseResource(currencyType, energySlotCost.cost, AnalyticsManager.ResourceItemType.Energy, "Slot");
	}

	/// <summary>
	/// Server failure: after a coin purchase it reports failure to the coin popup and, if present,
	/// chains the info popup back here, checking each for null; otherwise it shows the generic
	/// error popup.
	/// </summary>
	private void OnEnergySlotPurhcaseFailed(GSManager.HTResult result) {
		if (isWaitingCoinPurchase) 
		{
			if (coinBuyPopup != null) {
				if (coinBuyInfoPopup != null) {
					coinBuyInfoPopup.SetNextPopup(popup);
				}
				
				coinBuyPopup.ItemPurchaseFailed();
			}
		}
		else 
		{
			ShowErrorPopup();
		}

		ClearPurchaseStatus();
		willPlayPurchaseAnimation = false;
		LogEnergySlotEvent("PurchaseFail");
	}

	/// <summary>
	/// Runs when the request could not be sent; it routes the same way as the failure callback but
	/// logs "CompleteError".
	/// </summary>
	private void OnEnergySlotPurhcaseError() {
		if (isWaitingCoinPurchase) 
		{
			if (coinBuyPopup) {
				coinBuyPopup.ItemPurchaseFailed();
			}
			
			if (coinBuyInfoPopup) {
				coinBuyInfoPopup.SetNextPopup(popup);
			}
		} 
		else 
		{
			ShowErrorPopup();
		}

		ClearPurchaseStatus();
		willPlayPurchaseAnimation = false;
		LogEnergySlotEvent("CompleteError");
	}
	
	/// <summary>
	/// Also clears the slot flag, so a later coin purchase falls back to the refill path.
	/// </summary>
	protected override void ClearPurchaseStatus() {
		base.ClearPurchaseStatus();

		willEnergySlotPurchased = false;
	}

	/// <summary>
	/// Exactly one of the pair is active, and the off button gets the FULL text only when it is
	/// shown.
	/// </summary>
	private void SetSlotPurchaseButtonEnabled(bool enabled) {
		slotBuyButton.gameObject.SetActive(enabled);
		slotBuyOffButton.gameObject.SetActive(!enabled);

		if (!enabled) {
			slotBuyOffButton.SetText(LocalizationManager.GetTermTranslation("BUTTON/FULL", false, 0).ToUpper());
		}
	}

    /// <summary>
    /// If a slot purchase was pending, it retries it and keeps infoPopup for the success handler
    /// unless the retry returned Error; otherwise the base handles the refill.
    /// </summary>
    protected override void OnCoinPurchaseCompleted(Popup coinPopup, Popup infoPopup)
    {
        if (willEnergySlotPurchased) 
		{
			PurchaseStatus status = PurchaseEnergySlot();
			
			if (status != PurchaseStatus.Error) {
				coinBuyInfoPopup = infoPopup;
			}
		} 
		// Energy refill
		else 
		{
			base.OnCoinPurchaseCompleted(coinPopup, infoPopup);
		}
    }

    protected override void OnCoinPurchaseFailed(Popup coinPopup, Popup infoPopup)
    {
        // Reopens this popup after the failed coin purchase closes.
        coinPopup.SetNextPopup(popup);

        base.OnCoinPurchaseFailed(coinPopup, infoPopup);
    }

    protected override void OnCoinPurchaseCanceled(Popup coinPopup)
    {
        // Reopens this popup after the cancelled coin popup closes.
        coinPopup.SetNextPopup(popup);
        
        base.OnCoinPurchaseCanceled(coinPopup);
    }

    /// <summary>
    /// When logged in it opens the friend list for requesting energy, otherwise the connect popup
    /// with reason "RequestEnergy". Both are chained back here, and this popup closes so the friend
    /// popup shows next.
    /// </summary>
    private void ShowFriendPopup() {
		Popup friendPopup = null;
        
        if (gsManager.IsFacebookLoggedIn()) {
			friendPopup = PopupManager.CreateFriendList(FriendListContent.ActionType.RequestEnergy);
		} else {
            friendPopup = PopupManager.CreateFacebookConnect("RequestEnergy");
        }

        friendPopup.SetNextPopup(popup);
		popup.SetNextPopup(friendPopup);
		popup.Close(false, true);
	}

	private void SetFriendButtonEnabled(bool enabled, string offButtonText = null) {
	    friendButton.gameObject.SetActive(enabled);
	    friendOffButton.gameObject.SetActive(!enabled);
    
	    if (!enabled) {
	        friendOffButton.SetText(offButtonText);
        }
	}

	/// <summary>
	/// FULL only when majorEnergyCount equals the max; otherwise enabled if Facebook is logged in
	/// or login is possible, and disabled with the NA text if neither holds.
	/// </summary>
	private void UpdateAskFriendButton() {
		if (majorEnergyCount == maxAutoFillMajorEnergyCount) {
			SetFriendButtonEnabled(false, LocalizationManager.GetTermTranslation("BUTTON/FULL", false, 0).ToUpper());
        } 
        else if (gsManager.IsFacebookLoggedIn() || gsManager.IsFacebookLoginPossible()) {
			SetFriendButtonEnabled(true);
		} 
		else {
			SetFriendButtonEnabled(false, LocalizationManager.GetTermTranslation("GENERAL/NA", false, 0));
		}
	}

	/// <summary>
	/// Returns silently if the ad isn't ready; otherwise popup buttons are disabled while the ad
	/// plays and re-enabled in the finish callback.
	/// </summary>
	private void ShowEnergyRefillVideo() {
		if (!Advertisement.IsReady(energyRefillVideoID)) {
			return;
		}
		
		popup.ChangeButtonStatus(false);
		Advertisement.Show(energyRefillVideoID, new ShowOptions { resultCallback = (result) => { 
			OnEnergyRefillVideoDidFinish(result); 
		}});

		AnalyticsManager.LogEvent("Reward:Energy:WatchVideo:Start");
	}

	/// <summary>
	/// Buttons come back for every result, but energy is granted only on Finished; other results do
	/// nothing more.
	/// </summary>
	private void OnEnergyRefillVideoDidFinish(ShowResult result) {
		popup.ChangeButtonStatus(true);

		switch (result) {
		case ShowResult.Finished:
			int addedEnergyCount = EnergyRefillVideoWatched();

			AnalyticsManager.LogEvent("Reward:Energy:WatchVideo:Complete");

			// Gain is logged only when the energy change returned a positive count.
			if (addedEnergyCount > 0) {
				AnalyticsManager.GainResource(AnalyticsManager.ResourceCurrency.Energy, addedEnergyCount, AnalyticsManager.ResourceItemType.Reward, "VideoAd");
			}

			break;
		}
	}

	/// <summary>
	/// Checks in order: full energy shows FULL, an exhausted watch limit shows SOON, and an ad that
	/// isn't ready shows SOON and starts polling that calls this method again.
	/// </summary>
	private void UpdateWatchButton() {
		// There is no reason if the player has max energy
		if (majorEnergyCount < maxAutoFillMajorEnergyCount) {
			if (!IsAvailableEnergyRefillVideoForUser()) {
				SetWatchButtonDisabled(LocalizationManager.GetTermTranslation("BUTTON/SOON", false, 0).ToUpper());
			}
			else if (Advertisement.IsReady(energyRefillVideoID)) {
				SetWatchButtonEnabled();
			} else {
				SetWatchButtonDisabled(LocalizationManager.GetTermTranslation("BUTTON/SOON", false, 0).ToUpper());

				CheckAdvertisementStatus();
			}
		} else {
			SetWatchButtonDisabled(LocalizationManager.GetTermTranslation("BUTTON/FULL", false, 0).ToUpper());
		}
	}
	
	private void SetWatchButtonEnabled() {
		watchButton.gameObject.SetActive(true);
		watchOffButton.gameObject.SetActive(false);
	}
	
	private void SetWatchButtonDisabled(string offText) {
		watchButton.gameObject.SetActive(false);
		watchOffButton.gameObject.SetActive(true);
		watchOffButton.SetText(offText);
	}
	
	private void CheckAdvertisementStatus() {
		StartCoroutine(_CheckAdvertisementStatus());
	}
	
	/// <summary>
	/// Waits at least one 0.25 s step, then keeps polling with no timeout until the ad is ready,
	/// and refreshes the watch button.
	/// </summary>
	private IEnumerator _CheckAdvertisementStatus() {
		do {
			yield return new WaitForSeconds(0.25f);
		} while (!Advertisement.IsReady(energyRefillVideoID));
		
		OnAdvertisementDidReady();
	}
	
    private void OnAdvertisementDidReady() {
		StopCoroutine(_CheckAdvertisementStatus());
		
		UpdateWatchButton();
	}

    /// <summary>
    /// Available once more than energyRefillVideoSecondsBetweenWatch has passed since the tracked
    /// window start, else only while the window's count is below the max; with 3600 s and a max of
    /// 3, watches at 0, 100 and 200 s make the button show SOON until past 3600 s.
    /// </summary>
    private bool IsAvailableEnergyRefillVideoForUser() {
        BasicGameSettings basicSettings = dataManager.basicSettings;

		long totalSecs = Utils.GetGMTInSeconds();
        if (totalSecs - dataManager.energyRefillVideoTrackTime > basicSettings.energyRefillVideoSecondsBetweenWatch)
		{
			return true;
		}
		
		return dataManager.energyRefillVideoTrackCount < basicSettings.energyRefillVideoMaxWatchCount;
    }
	
	/// <summary>
	/// Adds energyUnit to energy and returns the data manager's result; it then starts a new window
	/// (time now, count 1) or increments the count, matching the availability test, before
	/// refreshing the button and reporting the achievement.
	/// </summary>
	private int EnergyRefillVideoWatched() {
		int energyCount = dataManager.ChangeInGameItemCount(energy, energy.count + dataManager.basicSettings.energyUnit, true);
		long totalSecs = Utils.GetGMTInSeconds();

		// Reset if it is different date
		if (totalSecs - dataManager.energyRefillVideoTrackTime > dataManager.basicSettings.energyRefillVideoSecondsBetweenWatch)
		{
			dataManager.energyRefillVideoTrackTime = totalSecs;
			dataManager.energyRefillVideoTrackCount = 1;
		}
		else
		{
			dataManager.energyRefillVideoTrackCount++;
		}

		UpdateWatchButton();

		AchievementManager.ReportAchievement(Achievement.ENERGIZER);

		return energyCount;
	}
	
	/// <summary>
	/// Events take the form Purchase:EnergySlot:&lt;event&gt;:&lt;refererInfo&gt;.
	/// </summary>
	protected void LogEnergySlotEvent(string eventName) {
		AnalyticsManager.LogEvent("Purchase:EnergySlot:" + eventName + ":" + refererInfo);
	}

	/// <summary>
	/// Keeps the slot purchase button in step with the popup's button state, such as while an ad
	/// plays.
	/// </summary>
	public override void OnButtonStatusChanged(bool enabled) {
		base.OnButtonStatusChanged(enabled);
		
		slotBuyButton.isActive = enabled;
	}
	
	/// <summary>
	/// Only slot changes refresh here; off screen, and with background updates off, the refresh
	/// waits until the popup enters the screen.
	/// </summary>
	protected override void OnInGameItemChanged(InGameItem item) {
		base.OnInGameItemChanged(item);
		
		if (item.settings.key == InGameItemKeys.GetExtraEnergySlotKey()) {
			if (_status == PopupContentStatus.WillEnterScreen || _status == PopupContentStatus.Visible || updateInBackground) {
				UpdateAll();
			} else {
				willContentUpdateAfterEnterScreen = true;
			}
		}
	}

	// FACEBOOK
	
	private void OnFacebookStatusChange(bool status) {
		UpdateAskFriendButton();
	}

	/// <summary>
	/// Dispatches by buttonName after base handling; other names do nothing here.
	/// </summary>
	protected override void On_ButtonUp(Button button) {
		base.On_ButtonUp(button);
		
		string btnName = button.buttonName;

		// SLOT PURCHASE
		if (btnName == "SlotPurchase") {
			EnergySlotPurchaseButtonPressed();
		}
		// WATCH
		else if (btnName == "Watch") {
			ShowEnergyRefillVideo();
		}
		// REQUEST ENERGY
		else if (btnName == "RequestEnergy") {
			ShowFriendPopup();
		}
	}

    /// <summary>
    /// Both Facebook events share one handler that only refreshes the ask-friend button;
    /// UnsubscribeEvents removes the same pair.
    /// </summary>
    protected override void SubscribeEvents()
    {
        base.SubscribeEvents();

        GSEventManager.OnFacebookAuthChange += OnFacebookStatusChange;
        GSEventManager.OnFacebookLoginPossibleChanged += OnFacebookStatusChange;
    }

    protected override void UnsubscribeEvents()
    {
        base.UnsubscribeEvents();

        GSEventManager.OnFacebookAuthChange -= OnFacebookStatusChange;
        GSEventManager.OnFacebookLoginPossibleChanged -= OnFacebookStatusChange;
    }
}
