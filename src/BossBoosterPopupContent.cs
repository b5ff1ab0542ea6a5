/*
 * Shows the boss for a level together with three pre-level boosters, and lets the player buy one
 * before starting. Init fills the labels and prices from the level data and from
 * DataManager.bossBoosters. A button release is routed to On_ButtonUp, which picks the booster
 * from the button name. It then either charges soft coins, sends the player to the soft coin
 * store, or treats the booster as free, and it loads the level only when the purchase succeeded.
 * While the component is enabled it listens to the static coin store events, so that the store's
 * popups hand control back to this popup.
 */
using UnityEngine;

public class BossBoosterPopupContent : PopupContent
{
    DataManager dataManager;
    GSManager gsManager;
    AssetManager assetManager;
    /// <summary>
    /// Level number kept from Init and passed to SceneManager.LoadGame when a booster is taken.
    /// </summary>
    int level;

    [Header("Boss")]
    public SpriteRenderer avatar;
    public TMPro.TextMeshPro titleLabel;
    public TMPro.TextMeshPro descLabel;
    public TMPro.TextMeshPro descLabel2;

    [Header("Booster 1")]
    public TMPro.TextMeshPro boosterLabel1_1;
    public TMPro.TextMeshPro boosterLabel1_2;
    public PurchaseButton boosterButton1;

    [Header("Booster 2")]
    public TMPro.TextMeshPro boosterLabel2_1;
    public TMPro.TextMeshPro boosterLabel2_2;
    public PurchaseButton boosterButton2;

    [Header("Booster 3")]
    public TMPro.TextMeshPro boosterLabel3_1;
    public TMPro.TextMeshPro boosterLabel3_2;
    public PurchaseButton boosterButton3;

    void Awake()
    {
        dataManager = DataManager.Instance;
        gsManager = GSManager.Instance;

        assetManager = (AssetManager)FindObjectOfType(typeof(AssetManager));
    }

    /// <summary>
    /// Must run after Awake, because it uses dataManager and assetManager. Indexes 0 to 2 of
    /// bossBoosters are read directly, so that array needs at least three entries or this throws.
    /// </summary>
    public void Init(int levelNumber)
    {
        level = levelNumber;
        LevelData levelData = dataManager.GetLevelData(levelNumber);
        BossBoosterData[] boosterDataSet = dataManager.bossBoosters;
        BossType type = levelData.boss.type;
        popup.SetTitleText(I2.Loc.LocalizationManager.GetTermTranslation("BOSS/TITLE"));

        // The sprite key is built from the enum name of the boss type, so a sprite must exist
        // under "Boss Avatar - " followed by that name.
        avatar.sprite = assetManager.GetSprite("Boss Avatar - " + type);
        titleLabel.text = Boss.GetLocalizedName(type);
        descLabel.text = Boss.GetLocalizedInfo(type);
        descLabel2.text = I2.Loc.LocalizationManager.GetTermTranslation("BOSS/BOOST/NEED_EXTRA");

        boosterButton1.SetPrice(boosterDataSet[0].cost, boosterDataSet[0].coinType);
        boosterButton2.SetPrice(boosterDataSet[1].cost, boosterDataSet[1].coinType);
        boosterButton3.SetPrice(boosterDataSet[2].cost, boosterDataSet[2].coinType);
    }

    /// <summary>
    /// Only buttons whose name contains "BoosterPurchase" are handled here; any other button
    /// release is ignored.
    /// </summary>
    void On_ButtonUp(PurchaseButton button)
    {
        string buttonName = button.buttonName;
        if (buttonName.Contains("BoosterPurchase"))
        {
            bool purchaseSuccesfully = false;
            // The booster index is the last character of the button name. For example,
            // "BoosterPurchase2" gives 2, which selects bossBoosters[2]. A non-digit last
            // character makes int.Parse throw a FormatException.
            int boosterLevel = int.Parse(buttonName[buttonName.Length - 1].ToString());
            BossBoosterData data = dataManager.bossBoosters[boosterLevel];
            int cost = data.cost;
            CoinType coinType = data.coinType;
            string boosterName = data.key;
            // A cost of zero or less skips payment entirely and is treated as a free booster.
            if (cost > 0)
            {
                if (coinType == CoinType.Soft)
                {
                    if (cost <= dataManager.softCoin)
                    {
                        // The server is told about the purchase before the local soft coin balance
                        // is reduced and the spend is reported to analytics.
                        gsManager.BoughtBossHelpWithSoftCoins(boosterName, cost);
                        dataManager.softCoin -= cost;
                        LogEvents("PurchaseComplete", boosterName);
                        AnalyticsManager.LoseResource(AnalyticsManager.ResourceCurrency.SoftCoin, cost, AnalyticsManager.ResourceItemType.BossBooster, boosterName);

                        purchaseSuccesfully = true;
                    }
                    else
                    {
                        // When coins are short, the soft coin store becomes the next popup and
                        // this one closes. The level is not loaded on this path.
                        Popup buyCoinPopup = PopupManager.CreateSoftCoinBuyPopup("BossBoosterPopup");
                        popup.SetNextPopup(buyCoinPopup);
                        popup.Close(false, true);

                        LogEvents("CoinPopupOpen", boosterName);
                    }
                }
                else if (coinType == CoinType.Hard) // Hard coin
                {
                    // Hard coin boosters are not sold here: a warning is logged,
                    // purchaseSuccesfully stays false and the level does not load.
                    Debug.LogWarning("User trying purchase Boss Bosster by Hard Coin!");
                }
            }
            else
            {
                purchaseSuccesfully = true;
                LogEvents("Free", boosterName);
            }

            if (purchaseSuccesfully)
                LoadLevel(boosterLevel);
        }
    }

    void LoadLevel(int boosterLevel)
    {
        SceneManager.LoadGame(level, boosterLevel);
    }

    /// <summary>
    /// After a coin purchase the store's info popup chains back to this popup, so the player
    /// returns here. The booster is not bought automatically.
    /// </summary>
    void OnCoinPurchaseCompleted(Popup coinPopup, Popup infoPopup)
    {
        infoPopup.SetNextPopup(popup);
    }

    void OnCoinPurchaseFailed(Popup coinPopup, Popup infoPopup)
    {
        infoPopup.SetNextPopup(popup);
    }

    /// <summary>
    /// On cancel the store popup itself chains back to this popup.
    /// </summary>
    void OnCoinPurchaseCanceled(Popup coinPopup)
    {
        coinPopup.SetNextPopup(popup);
    }

    public override void OnButtonStatusChanged(bool enabled)
    {
        boosterButton1.isActive = enabled;
        boosterButton2.isActive = enabled;
        boosterButton3.isActive = enabled;
    }

    /// <summary>
    /// A null boosterName concatenates as empty. For example, eventName "Free" with key "x" logs
    /// "Purchase:BossBooster:LevelStart:Free:x".
    /// </summary>
    void LogEvents(string eventName, string boosterName = null)
    {
        AnalyticsManager.LogEvent("Purchase:BossBooster:LevelStart:" + eventName + ":" + boosterName);
    }

    void OnEnable()
    {
        CoinBuyPopupContent.OnPurchaseCompleted += OnCoinPurchaseCompleted;
        CoinBuyPopupContent.OnPurchaseFailed += OnCoinPurchaseFailed;
        CoinBuyPopupContent.OnPurchaseCanceled += OnCoinPurchaseCanceled;
    }

    /// <summary>
    /// Handlers are removed on both disable and destroy. Removing a handler that is not attached is
    /// a no-op for C# events, so running both is harmless.
    /// </summary>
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
        CoinBuyPopupContent.OnPurchaseCompleted -= OnCoinPurchaseCompleted;
        CoinBuyPopupContent.OnPurchaseFailed -= OnCoinPurchaseFailed;
        CoinBuyPopupContent.OnPurchaseCanceled -= OnCoinPurchaseCanceled;
    }
}
