/*
 * Runs the purchase flow for a booster priced in soft or hard coins. Init loads the item and
 * chooses between its normal and special cost. Pressing Purchase calls PurchaseItem, which either
 * spends soft coins at once, sends a hard-coin transaction to the server, or hands off to a
 * coin-buy popup for the shortfall when the balance is too low. During that hand-off,
 * isWaitingCoinPurchase and the stored coin popups let the static CoinBuyPopupContent events route
 * back here and retry PurchaseItem. Each success, failure and error handler ends by clearing that
 * state and logging an analytics event.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public class BoosterBuyPopupContent : PopupContent {
	/// <summary>
	/// Result of PurchaseItem. Purchased means soft coins were spent synchronously.
	/// WaitingForServer means a hard-coin transaction was sent and its callbacks will finish it.
	/// NotEnoughCoin starts the coin-buy hand-off. Error means the transaction could not be sent.
	/// </summary>
	enum PurchaseStatus {
		Purchased,
		WaitingForServer,
		NotEnoughCoin,
		Error
	}

	[Header("Sprites")]
	public List<BoosterSpriteItem> boosterSprites;
	
	[Header("Linked Objects")]
	public TMPro.TextMeshPro descLabel;
	public ItemBuyPopupIcon icon;
	public PurchaseButton purchaseButton;
	public StandardButton standardButton;


    /// <summary>
    /// Cached in Awake; Init reads dataManager, so Awake must have run before Init is called.
    /// </summary>
    private DataManager dataManager;
    private GSManager gsManager;

	private BoosterType boosterType;
	private InGameItem inGameItem;
	private InGameItemCost inGameItemCost;

	/// <summary>
	/// True from the coin-buy hand-off until a success, failure, error or cancel clears it. It
	/// decides whether a success shows completion content here or destroys this popup.
	/// </summary>
	private bool isWaitingCoinPurchase;
	/// <summary>
	/// Set only by the hard-coin hand-off, so a soft-coin purchase finished after a hand-off skips
	/// the info-popup update in OnPurchaseSucceed.
	/// </summary>
	private CoinBuyPopupContent coinBuyPopup;
    /// <summary>
    /// Info popup of a finished coin purchase. It is stored only when the retried PurchaseItem did
    /// not return Error, and the hard-coin success callback adds the booster row to it.
    /// </summary>
    private Popup coinBuyInfoPopup;
    private bool isPreBooster;


	protected virtual void Awake() {
		this.dataManager = DataManager.Instance;
        this.gsManager = GSManager.Instance;
	}

	public void Init(BoosterType type, bool anIsPreBooster, bool useSpecialOffer = false){
        this.boosterType = type;
        this.isPreBooster = anIsPreBooster;
        this.inGameItem = dataManager.GetInGameItem(InGameItemKeys.GetBoosterKey(type));
        InGameItemSettings inGameItemSettings = this.inGameItem.settings;
        // The cost chosen here drives every later balance check, deduction, badge, shortfall and
        // analytics amount.
        this.inGameItemCost = useSpecialOffer ? inGameItemSettings.specialCost : inGameItemSettings.cost;

        this.popup.SetTitleText(Booster.GetLocalizedName(type));
        this.SetDescription(Booster.GetLocalizedInfo(type));

        this.icon.SetIcon(BoosterSpriteItem.GetSprite(boosterSprites, type));
        // The badge shows how many boosters the chosen cost grants, not the price.
        this.icon.SetBadge(new IconBadgeSettings(IconBadgeType.Number, this.inGameItemCost.itemCount));

        // Starts with only the purchase button, centered at x = 0.
        this.SetButtonVisibility(true, false);
        this.SetPurchaseButton(this.inGameItemCost, null);

		this.LogEvent("Open");
   }

	public void OnCoinPurchaseCompleted(Popup coinPopup, Popup infoPopup) {
		// Retries with the balance raised by the coin purchase; a short balance again would return
		// NotEnoughCoin without reopening a coin popup.
		PurchaseStatus purchaseStatus = PurchaseItem();
		if (purchaseStatus != PurchaseStatus.Error) {
			// Assigned only after PurchaseItem returns. The hard-coin success callback reads it
			// later, but on the soft path OnPurchaseSucceed has already run and cleared the state
			// by this point.
			coinBuyInfoPopup = infoPopup;
		}
	}
	
	public void OnCoinPurchaseFailed(Popup coinPopup, Popup infoPopup) {
		// Chains this booster popup as the coin popup's next popup; the waiting flags are not
		// cleared here.
		coinPopup.SetNextPopup(popup);
	}
	
	public void OnCoinPurchaseCanceled(Popup coinPopup) {
		ClearPurchaseStatus();
		// Skipped when the canceled popup is this one, so a popup is never chained to itself.
		if (coinPopup != popup) {
			coinPopup.SetNextPopup(popup);
		}
	}

    /// <summary>
    /// Reuses this popup in place: the description becomes the completion text, and the purchase
    /// button is hidden. The centered standard button is renamed Purchase_Complete so that
    /// On_ButtonUp closes the popup.
    /// </summary>
    private void ShowPurchaseCompleteContent() {
        popup.SetTitleText(Booster.GetLocalizedName(this.boosterType));
        this.SetDescription(LocalizationManager.GetTermTranslation("STORE/PURCHASE_COMPLETE"));
        this.SetButtonVisibility(false, true);
        this.SetStandardButton(StandardButton.ButtonType.Green, LocalizationManager.GetTermTranslation("BUTTON/CONTINUE"), "Purchase_Complete");
    }

    private void SetDescription(string text) {
        this.descLabel.text = text;
    }

    private void SetPurchaseButton(InGameItemCost cost, string text) {
        purchaseButton.SetPrice(cost);
        purchaseButton.SetText(text);
    }

    private void SetStandardButton(StandardButton.ButtonType buttonType, string text, string buttonName) {
        standardButton.SetButtonType(buttonType);
        standardButton.SetText(text);
        standardButton.buttonName = buttonName;
    }

    private void SetButtonVisibility(bool purchaseBtnVisible, bool standardBtnVisible) {
        // Uses world x. A single visible button is centered at 0, while two visible buttons are
        // split, purchase at 1.25 and standard at -1.23. With neither visible, nothing moves and
        // both are hidden.
        if (purchaseBtnVisible && !standardBtnVisible) {
            Vector3 pos = this.purchaseButton.transform.position;
            pos.x = 0f;
            this.purchaseButton.transform.position = pos;
        }
        else if(!purchaseBtnVisible && standardBtnVisible){
            Vector3 pos = this.standardButton.transform.position;
            pos.x = 0f;
            this.standardButton.transform.position = pos;
        }
        else if(purchaseBtnVisible && standardBtnVisible){
            Vector3 pos = this.purchaseButton.transform.position;
            pos.x = 1.25f;
            this.purchaseButton.transform.position = pos;
            
            pos = this.standardButton.transform.position;
            pos.x = -1.23f;
            this.standardButton.transform.position = pos;
        }
        this.purchaseButton.gameObject.SetActive(purchaseBtnVisible);
        this.standardButton.gameObject.SetActive(standardBtnVisible);
    }

	private void PurchaseButtonPressed() {
		PurchaseStatus status = PurchaseItem();
		if (status == PurchaseStatus.NotEnoughCoin) {
			PurchaseViaCoinPopup();
		}
		// Logged after every press, whatever status PurchaseItem returned.
		LogEvent("Select");
	}

	// Coin buy
	private PurchaseStatus PurchaseItem(){
		// Hard coins: the balance is only compared here and nothing is deducted locally; the
		// outcome arrives through OnPurchaseSucceed or OnPurchaseFailed.
		if (inGameItemCost.coinType == CoinType.Hard) {
			if (this.inGameItemCost.cost <= dataManager.hardCoin) {
                bool purchaseSent = gsManager.BuyBoosterWithHardCoins(this.boosterType.ToString(), this.inGameItemCost.itemCount, inGameItemCost.cost, new GSManager.HardTransactionCB(OnPurchaseSucceed), new GSManager.HardTransactionCB(OnPurchaseFailed));
				// A transaction that could not be sent is reported at once through
				// OnPurchaseError, and the method returns Error.
				if (!purchaseSent) {
					OnPurchaseError();
				}
                return purchaseSent ? PurchaseStatus.WaitingForServer : PurchaseStatus.Error;

            } else {
                return PurchaseStatus.NotEnoughCoin;
            }
        } else {
            // Soft coins are settled synchronously: the server is told, the balance drops, the
            // item count grows by itemCount and success runs before returning. For example, cost
            // 100 with softCoin 250 leaves 150.
            if (this.inGameItemCost.cost <= dataManager.softCoin) {
                gsManager.BoughtBoosterWithSoftCoins(boosterType.ToString(), this.inGameItemCost.itemCount, this.inGameItemCost.cost);
                dataManager.softCoin -= this.inGameItemCost.cost;
                dataManager.ChangeInGameItemCount(this.inGameItem, this.inGameItemCost.itemCount, true);
				OnPurchaseSucceed();
                
                return PurchaseStatus.Purchased;
            } else {
                return PurchaseStatus.NotEnoughCoin;
            }
        }
    }

	private void PurchaseViaCoinPopup() {
		if (inGameItemCost.coinType == CoinType.Hard) {
			// Asks only for the shortfall: cost 50 with hardCoin 30 opens the popup needing 20.
			Popup coinBuyPopup = PopupManager.CreateHardCoinBuyPopup("BoosterPopup", this.inGameItemCost.cost - dataManager.hardCoin);
			this.coinBuyPopup = (CoinBuyPopupContent) coinBuyPopup.content;
			this.coinBuyPopup.ItemWaitingForCoinPurchase();
			
			// This popup is chained after the coin popup and closed, and the waiting flag makes
			// the later coin events retry the purchase.
			popup.SetNextPopup(coinBuyPopup);
			popup.Close(false, true);
			isWaitingCoinPurchase = true;
		} else {
			Popup coinBuyPopup = PopupManager.CreateSoftCoinBuyPopup("BoosterPopup", this.inGameItemCost.cost - dataManager.softCoin);
			
			popup.SetNextPopup(coinBuyPopup);
			popup.Close(false, true);
			isWaitingCoinPurchase = true;
		}
	}

    /// <summary>
    /// Adapter that lets the server callback, which passes a result, share the parameterless
    /// success handler.
    /// </summary>
    private void OnPurchaseSucceed(GSManager.HTResult result) {
		OnPurchaseSucceed();
	}

	private void OnPurchaseSucceed() {
		// A direct purchase keeps this popup open with completion content.
		if (!isWaitingCoinPurchase) {
			ShowPurchaseCompleteContent();
		} else {
			if (this.coinBuyPopup != null) {
				// Only the hard-coin hand-off reaches this line. The info popup's content is cast
				// to ItemBuyInfoPopupContent so the bought booster is listed with its count badge.
				IconBadgeSettings iconBadgeSettings = new IconBadgeSettings(IconBadgeType.Number, this.inGameItemCost.itemCount);
                ((ItemBuyInfoPopupContent) this.coinBuyInfoPopup.content).AddItem(Booster.GetLocalizedName(this.boosterType), BoosterSpriteItem.GetSprite(boosterSprites, this.boosterType), iconBadgeSettings, true, null);
				this.coinBuyPopup.ItemPurchaseSuccessfuly();
			}
			// After a hand-off, this popup is destroyed instead of being shown again.
			this.popup.Destroy();
		}
		ClearPurchaseStatus();

        this.LogEvent("PurchaseComplete");
        // Analytics records the chosen cost in its currency, tagged as booster or pre-booster
        // together with the booster type name.
        AnalyticsManager.ResourceCurrency resCurrency = this.inGameItemCost.coinType == CoinType.Hard ? AnalyticsManager.ResourceCurrency.HardCoin : AnalyticsManager.ResourceCurrency.SoftCoin;
        AnalyticsManager.ResourceItemType resType = this.isPreBooster ? AnalyticsManager.ResourceItemType.PreBooster : AnalyticsManager.ResourceItemType.Booster;
        AnalyticsManager.LoseResource(resCurrency, this.inGameItemCost.cost, resType, this.boosterType.ToString());
    }

	private void OnPurchaseFailed(GSManager.HTResult result) {
		// A direct purchase shows an error popup. After a hand-off, this popup is chained behind
		// the info popup and the coin popup is told the item failed.
		if (!isWaitingCoinPurchase) {
			ShowErrorPopup();
		} else {
			if (this.coinBuyPopup != null) {
                if(this.coinBuyInfoPopup != null){
                    this.coinBuyInfoPopup.SetNextPopup(this.popup);
                }
                this.coinBuyPopup.ItemPurchaseFailed();
			}
		}
		ClearPurchaseStatus();

        this.LogEvent("PurchaseFail");
    }

	private void OnPurchaseError() {
		if (!isWaitingCoinPurchase) {
			ShowErrorPopup();
		} else {
            if(this.coinBuyPopup){
				this.coinBuyPopup.ItemPurchaseFailed();
			}
            if (this.coinBuyInfoPopup){
                this.coinBuyInfoPopup.SetNextPopup(this.popup);
			}
		}
		ClearPurchaseStatus();

        this.LogEvent("PurchaseError");
	}

    /// <summary>
    /// After this, a later success or failure is handled as a direct purchase rather than as a
    /// hand-off.
    /// </summary>
    private void ClearPurchaseStatus(){
        isWaitingCoinPurchase = false;
        coinBuyPopup = null;
        coinBuyInfoPopup = null;
    }

    /// <summary>
    /// The coin-buy events are static, so handlers are added while enabled and removed on both
    /// disable and destroy. Removing a handler that is not subscribed has no effect.
    /// </summary>
    void OnEnable() {
        CoinBuyPopupContent.OnPurchaseCompleted += OnCoinPurchaseCompleted;
        CoinBuyPopupContent.OnPurchaseFailed += OnCoinPurchaseFailed;
        CoinBuyPopupContent.OnPurchaseCanceled += OnCoinPurchaseCanceled;
    }

    void OnDisable() {
        UnregisterEvents();
    }
    
    void OnDestroy() {
        UnregisterEvents();
    }
    
    private void UnregisterEvents() {
        CoinBuyPopupContent.OnPurchaseCompleted -= OnCoinPurchaseCompleted;
        CoinBuyPopupContent.OnPurchaseFailed -= OnCoinPurchaseFailed;
        CoinBuyPopupContent.OnPurchaseCanceled -= OnCoinPurchaseCanceled;
    }

    private void ShowErrorPopup(){
        Popup errorPopup = PopupManager.CreateError();
		errorPopup.Show(true, true);
	}

	public void On_ButtonUp(Button button) {
		string buttonName = button.buttonName;
		if (buttonName == "Purchase") {
			PurchaseButtonPressed();
		} else if(buttonName == "Purchase_Complete"){
            popup.Close();
		}
	}

    public override void OnButtonStatusChanged(bool enabled) {
        standardButton.isActive = enabled;
        purchaseButton.isActive = enabled;
	}

	public override void OnCloseButtonPressed () {
		base.OnCloseButtonPressed ();
		LogEvent("Close");
	}

    private void LogEvent(string eventName) {
        // For example, opening a pre-booster popup logs Purchase:PreBooster:<type name>:Open.
        AnalyticsManager.LogEvent("Purchase:" + (isPreBooster ? "PreBooster" : "Booster") + ":" + boosterType.ToString() + ":" + eventName);
    }
}
