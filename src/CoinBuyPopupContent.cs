/*
 * Base for the coin store popups. Init records the coin type and referrer, sets the title, lets a
 * subclass build its rows through SetItemList, and logs an "Open" event. Once a coin purchase
 * finishes, PurchaseCompleted builds an info popup and raises static events, so whichever popup
 * sent the player here can continue its own purchase. If that caller has flagged
 * ItemWaitingForCoinPurchase, a successful coin purchase does not close the store. The store stays
 * open until the caller reports ItemPurchaseSuccessfuly or ItemPurchaseFailed.
 */
using UnityEngine;
using System.Collections.Generic;

public class CoinBuyPopupContent : PopupContent
{
    /// <summary>
    /// The static events carry this store popup and the info popup created for the result.
    /// Listeners use them to chain popups with SetNextPopup.
    /// </summary>
    public delegate void PurchaseAction(Popup coinPopup, Popup infoPopup);
    public delegate void PurchaseCancelAction(Popup coinPopup);
    public static event PurchaseAction OnPurchaseCompleted;
    public static event PurchaseAction OnPurchaseFailed;
    public static event PurchaseCancelAction OnPurchaseCanceled;

    protected DataManager dataManager;
    protected List<CoinBuyPopupItem> items;

    protected CoinType coinType;
    protected string refererInfo;

    private Popup infoPopup;
    /// <summary>
    /// Set by a caller that will spend the new coins right away. It keeps the store open after a
    /// successful coin purchase until the caller finishes.
    /// </summary>
    bool isOtherItemWaitingForPurchase;

    public GameObject listItemPrefab;

    public List<SpriteListItem> coinSprites;
    public Sprite purchasedCoinSprite;

    /// <summary>
    /// neededCoin is only passed on to SetItemList, for example as a shortfall such as 6 when an
    /// item costs 10 and the player holds 4.
    /// </summary>
    protected void Init(CoinType aCoinType, string aRefererInfo, int neededCoin = 0)
    {
        coinType = aCoinType;
        refererInfo = aRefererInfo;

        dataManager = DataManager.Instance;

        popup.SetTitleText(I2.Loc.LocalizationManager.GetTermTranslation("STORE/TITLE"));

        SetItemList(neededCoin);
        LogEvent("Open", null);
    }

    protected virtual void SetItemList(int neededCoin)
    {
    }

    /// <summary>
    /// Any earlier info popup is destroyed first, so only one exists at a time. The event is raised
    /// before this popup closes, so listeners can still change the info popup's next popup.
    /// </summary>
    protected void PurchaseCompleted(bool succesfully, string coinPopupTitle)
    {
        if (infoPopup != null)
        {
            infoPopup.Destroy();
        }

        infoPopup = PopupManager.CreateItemBuyInfoPopup();
        var content = (ItemBuyInfoPopupContent)infoPopup.content;
        content.AddItem(coinPopupTitle, purchasedCoinSprite, new IconBadgeSettings(
                                                                (succesfully ? IconBadgeType.Ok : IconBadgeType.Failed),
                                                                number: 1
                                                            ), succesfully);

        if (succesfully)
        {
            RaisePurchaseCompletedEvent(infoPopup);
        }
        else
        {
            // On failure the info popup leads back to this store so the player can retry.
            infoPopup.SetNextPopup(popup);
            RaisePurchaseFailedEvent(infoPopup);
        }

        // Closes when nothing is waiting, or whenever the purchase failed. A success with a
        // waiting item leaves the store open for the item's own result.
        if (!isOtherItemWaitingForPurchase || !succesfully)
        {
            popup.SetNextPopup(infoPopup);
            popup.Close(succesfully, true);
        }
    }

    public void ItemWaitingForCoinPurchase()
    {
        isOtherItemWaitingForPurchase = true;
    }

    public void ItemPurchaseSuccessfuly()
    {
        popup.SetNextPopup(infoPopup);
        popup.Close(true, true);
    }

    /// <summary>
    /// Closes in the same way as a success: the info popup is shown next.
    /// </summary>
    public void ItemPurchaseFailed()
    {
        popup.SetNextPopup(infoPopup);
        popup.Close(true, true);
    }

    /// <summary>
    /// The cancel event fires before the base close handling, so listeners can set this popup's
    /// next popup first.
    /// </summary>
    public override void OnCloseButtonPressed()
    {
        RaisePurchaseCanceledEvent();
        base.OnCloseButtonPressed();
        LogEvent("Close", null);
    }

    /// <summary>
    /// An empty itemName is left out. For example, a hard coin "Open" from referrer "EnergyPopup"
    /// logs "Purchase:HardCoin:Open:EnergyPopup".
    /// </summary>
    protected void LogEvent(string eventName, string itemName)
    {
        string logText = "Purchase:" + (coinType == CoinType.Hard ? "HardCoin" : "SoftCoin") + ":";

        if (!string.IsNullOrEmpty(itemName))
        {
            logText += itemName + ":";
        }

        logText += eventName + ":" + refererInfo;
        AnalyticsManager.LogEvent(logText);
    }

    public override void OnButtonStatusChanged(bool enabled)
    {
        foreach (CoinBuyPopupItem item in items)
        {
            item.SetActive(enabled);
        }
    }

    protected void RaisePurchaseCompletedEvent(Popup infoPopup)
    {
        if (OnPurchaseCompleted != null)
            OnPurchaseCompleted(popup, infoPopup);
    }

    protected void RaisePurchaseFailedEvent(Popup infoPopup)
    {
        if (OnPurchaseFailed != null)
            OnPurchaseFailed(popup, infoPopup);
    }

    protected void RaisePurchaseCanceledEvent()
    {
        if (OnPurchaseCanceled != null)
            OnPurchaseCanceled(popup);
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

    protected virtual void SubscribeEvents()
    {

    }

    protected virtual void UnsubscribeEvents()
    {

    }
}
