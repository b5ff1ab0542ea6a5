/*
 * Displays one row of the coin store and configures it for one of two currencies. A hard coin row
 * shows a text price on a StandardButton. A soft coin row is priced in hard coins on a
 * PurchaseButton. Both kinds broadcast their button events to the container object, using coinKey
 * as the button name. A row's info badge comes from the session's store badges, and while the row
 * is enabled it is refreshed whenever GSEventManager reports a badge change.
 */
using UnityEngine;
using System.Collections.Generic;

public class CoinBuyPopupItem : MonoBehaviour
{
    public static readonly string notAvailableString = "N/A";

    [Header("Linked Objects")]
    public SpriteRenderer icon;
    public TMPro.TextMeshPro countLabel;
    public StandardButton standartButton;
    public PurchaseButton purchaseButton;
    public PriceBadge infoBadge;
    public PriceBadge discountBadge;

    private string _coinKey;
    /// <summary>
    /// Set by SetAsHardCoin or SetAsSoftCoin. It is the button name and the key used to match a
    /// store badge.
    /// </summary>
    public string coinKey { get { return _coinKey; } }

    /// <summary>
    /// Store hard coin cost to show in info popup. Real money requests to play services (show always on device language).
    /// </summary>
    private string _hardCoinCost;
    public string hardCoinCost { get { return _hardCoinCost; } }

    /// <summary>
    /// Enables only the standard button; the purchase button keeps whatever active state the prefab
    /// gives it. The label uses a larger font than soft coin rows.
    /// </summary>
    public void SetAsHardCoin(Sprite iconSprite, int amount, string costString, string coinKey, GameObject container)
    {
        _coinKey = coinKey;
        icon.sprite = iconSprite;
        countLabel.fontSize = 4.8f;
        countLabel.characterSpacing = 0.02f;
        countLabel.text = amount.ToString();

        standartButton.gameObject.SetActive(true);
        standartButton.buttonName = coinKey;
        SetHardCoinCost(costString);
        standartButton.useBroadcast = true;
        standartButton.receiverGameObject = container;

        UpdateBadges();
    }

    public void SetHardCoinCost(string costString)
    {
        // A missing price string is stored and shown as "N/A".
        if (string.IsNullOrEmpty(costString))
            costString = notAvailableString;

        _hardCoinCost = costString;
        standartButton.SetText(costString);
    }

    /// <summary>
    /// The soft coin amount is bought with hard coins, so the price is set with CoinType.Hard.
    /// </summary>
    public void SetAsSoftCoin(Sprite iconSprite, int amount, int cost, string coinKey, GameObject container)
    {
        _coinKey = coinKey;
        icon.sprite = iconSprite;
        countLabel.fontSize = 3.6f;
        countLabel.characterSpacing = 0.0f;
        countLabel.text = amount.ToString();

        purchaseButton.gameObject.SetActive(true);
        purchaseButton.SetPrice(cost, CoinType.Hard);
        purchaseButton.buttonName = coinKey;
        purchaseButton.useBroadcast = true;
        purchaseButton.receiverGameObject = container;

        UpdateBadges();
    }

    /// <summary>
    /// Both buttons are toggled, whichever one this row actually shows.
    /// </summary>
    public void SetActive(bool active)
    {
        standartButton.isActive = active;
        purchaseButton.isActive = active;
    }

    /// <summary>
    /// Shows the info badge when a session badge matches coinKey and hides it otherwise. A badge
    /// without a scale is drawn at scale 1. Its text is a localization term that is translated
    /// here.
    /// </summary>
    private void UpdateBadges()
    {
        SessionDataManager sessionDataManager = SessionDataManager.Instance;
        var infoBadgeData = FindBadgeData(coinKey, sessionDataManager.infoBadges);

        if (infoBadgeData != null)
        {
            infoBadge.gameObject.SetActive(true);

            float scale = infoBadgeData.scale ?? 1;
            infoBadge.Init(I2.Loc.LocalizationManager.GetTermTranslation(infoBadgeData.text), scale, infoBadgeData.bgColor, infoBadgeData.labelColor);
        }
        else
        {
            infoBadge.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A linear scan that returns the first badge whose uniformId equals coinKey, or null when no
    /// badge matches.
    /// </summary>
    private SessionDataManager.StoreBadge FindBadgeData(string id, List<SessionDataManager.StoreBadge> badges)
    {
        foreach (var badge in badges)
        {
            if (badge.uniformId == coinKey)
            {
                return badge;
            }
        }

        return null;
    }

    protected virtual void OnEnable()
    {
        SubscribeEvents();
    }

    protected virtual void OnDisable()
    {
        UnsubscribeEvents();
    }

    protected virtual void OnDestroy()
    {
        UnsubscribeEvents();
    }

    /// <summary>
    /// Badges are re-read whenever the store badges change while this row is enabled.
    /// </summary>
    protected virtual void SubscribeEvents()
    {
        GSEventManager.OnStoreBadgesChanged += UpdateBadges;
    }

    protected virtual void UnsubscribeEvents()
    {
        GSEventManager.OnStoreBadgesChanged -= UpdateBadges;
    }
}
