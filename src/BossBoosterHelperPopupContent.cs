/*
 * Offers two boss boosters, priced from entries 1 and 2 of dataManager.bossBoosters, and applies
 * the chosen one to the GameController. A press parses the level from the button name and tries
 * PurchaseBooster. If that fails, the level is remembered and a soft-coin popup replaces this one.
 * The static CoinBuyPopupContent events then retry the remembered level or chain this popup back,
 * and each of the three handlers resets the level to -1.
 */
using UnityEngine;
using System;

public class BossBoosterHelperPopupContent : PopupContent {
    [Header("Main")]
    public TMPro.TextMeshPro labelTitle;
    public TMPro.TextMeshPro labelDesc;
    public TMPro.TextMeshPro labelBoosterTitle;

    public StandardButton btnCancel;


    [Header("Booster 1")]
    public TMPro.TextMeshPro labelBooster_1_1;
    public TMPro.TextMeshPro labelBooster_1_2;
    public PurchaseButton buttonBooster_1;

    [Header("Booster 2")]
    public TMPro.TextMeshPro labelBooster_2_1;
    public TMPro.TextMeshPro labelBooster_2_2;
    public PurchaseButton buttonBooster_2;


    private DataManager dataManager;
    private GSManager gsManager;

    private GameController gameController;

    /// <summary>
    /// -1 means no purchase is pending; any other value is the bossBoosters index to retry after
    /// coins are bought.
    /// </summary>
    private int boosterLevelToPurchase = -1;

    void Awake() {
        this.dataManager = DataManager.Instance;
        this.gsManager = GSManager.Instance;
    }

    public void Init(GameController controller) {
        this.gameController = controller;

        // Needs dataManager from Awake, and the array must hold at least three entries, since
        // indices 1 and 2 are read.
        BossBoosterData[] bossBoosters = this.dataManager.bossBoosters;

        this.popup.SetTitleText(I2.Loc.LocalizationManager.GetTermTranslation("BOSS/BOOST/HELPER_TITLE"));

        this.labelTitle.text = I2.Loc.LocalizationManager.GetTermTranslation("BOSS/BOOST/HELPER_TITLE_2");
        this.labelDesc.text = I2.Loc.LocalizationManager.GetTermTranslation("BOSS/BOOST/HELPER_DESC");
        this.labelBoosterTitle.text = I2.Loc.LocalizationManager.GetTermTranslation("BOSS/BOOST/HELPER_SELECT_BOOSTER");

        this.buttonBooster_1.SetPrice(bossBoosters[1].cost, bossBoosters[1].coinType);
        this.buttonBooster_2.SetPrice(bossBoosters[2].cost, bossBoosters[2].coinType);

        this.btnCancel.text = I2.Loc.LocalizationManager.GetTermTranslation("BOSS/BOOST/HELPER_CANCEL_BUTTON");

        // Registers the controller's game object and the name RefreshLevel as this popup's close
        // callback.
        this.popup.SetCloseCallBack(this.gameController.gameObject, "RefreshLevel");
        this.LogEvents("Open");
    }

    private void On_ButtonUp(Button button) {
        string buttonName = button.buttonName;
        if (buttonName.Contains("BoosterPurchase")){
            // Only the last character is parsed, so a name such as BoosterPurchase2 selects index
            // 2; a name ending in a non-digit throws FormatException.
            int buyBoosterLevel = int.Parse(buttonName[buttonName.Length - 1].ToString());
            bool purchaseComplete = PurchaseBooster(buyBoosterLevel);

            // A false result covers both a soft-coin shortfall and a hard-coin price; either way
            // the soft-coin popup opens.
            if (purchaseComplete) {
                this.popup.Close();
            } else {
                boosterLevelToPurchase = buyBoosterLevel;
                PurchaseBoosterViaCoinPopup();
            }
        }else if(buttonName == "Cancel"){
            this.popup.Close();
            LogEvents("Cancel");
        }
    }

    private bool PurchaseBooster(int boosterLevel) {
        bool result = false;

        BossBoosterData bossBooster = this.dataManager.bossBoosters[boosterLevel];
        int cost = bossBooster.cost;
        CoinType coinType = bossBooster.coinType;
        string key = bossBooster.key;

        // A cost of 0 or less counts as free. For a soft price, cost 300 with softCoin 250 changes
        // nothing and returns false; with 400, the purchase is reported to the server and 100
        // remain.
        if (cost > 0) {
            if (coinType == CoinType.Soft) {               
                if (cost <= this.dataManager.softCoin) {
                    this.gsManager.BoughtBossHelpWithSoftCoins(key, cost);
                    this.dataManager.softCoin -= cost;

                    this.LogEvents("PurchaseComplete", key);

                    AnalyticsManager.LoseResource(AnalyticsManager.ResourceCurrency.SoftCoin, cost, AnalyticsManager.ResourceItemType.BossBooster, key);
                    
                    result = true;
                }
            } else if (coinType == CoinType.Hard) {
                // Hard-coin prices are not bought here: a warning is logged and result stays
                // false.
                Debug.LogWarning("User trying purchase Boss Bosster by Hard Coin!");
            }
        } else {
            result = true;
            LogEvents("Free", key);
        }

        // The booster is applied only on success and only when Init received a controller.
        if (result && this.gameController != null) {
            this.gameController.SetBossBooster(boosterLevel);
        }

        return result;
    }

    private void PurchaseBoosterViaCoinPopup() {
        Popup buySoftCoinsPopup = PopupManager.CreateSoftCoinBuyPopup("BossBoosterPopup");
        // This popup is chained after the coin popup and closed, while boosterLevelToPurchase
        // keeps the pending level.
        this.popup.SetNextPopup(buySoftCoinsPopup);
        this.popup.Close(false, true);
        this.LogEvents("CoinPopupOpen");
    }

    //Store Coin
    private void OnCoinPurchaseCompleted(Popup coinPopup, Popup infoPopup) {
        bool purchaseComplete = false;
        // Retries the pending level with the new balance. On success this popup is destroyed;
        // otherwise the info popup leads back to it.
        if (this.boosterLevelToPurchase > -1) {
            purchaseComplete = PurchaseBooster(this.boosterLevelToPurchase);
        }
        if (purchaseComplete) {
			this.popup.Destroy();
		} else {
			infoPopup.SetNextPopup(this.popup);
		}
		// Reset so that a later coin purchase made elsewhere does not buy a booster again.
		this.boosterLevelToPurchase = -1;
    }

    private void OnCoinPurchaseFailed(Popup coinPopup, Popup infoPopup) {
        infoPopup.SetNextPopup(this.popup);
        this.boosterLevelToPurchase = -1;
    }
    
    private void OnCoinPurchaseCanceled(Popup coinPopup) {
        coinPopup.SetNextPopup(this.popup);
        this.boosterLevelToPurchase = -1;
    }

    public override void OnButtonStatusChanged(bool enabled) {
        buttonBooster_1.isActive = enabled;
        buttonBooster_2.isActive = enabled;
        btnCancel.isActive = enabled;
    }

	public override void OnCloseButtonPressed () {
		base.OnCloseButtonPressed ();
		LogEvents("Close");
	}

    private void LogEvents(string eventName, string boosterName = null) {
        // A null boosterName concatenates as empty, so opening logs
        // Purchase:BossBooster:InGame:Open: with a trailing colon.
        AnalyticsManager.LogEvent("Purchase:BossBooster:InGame:" + eventName + ":" + boosterName);
    }

    /// <summary>
    /// The events are static, so handlers are added while enabled and removed on both disable and
    /// destroy.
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
}
