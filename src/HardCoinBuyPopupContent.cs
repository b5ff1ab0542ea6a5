/*
 * Lists the hard-coin packs large enough to cover a shortfall and buys one through the store.
 * SetItemList builds rows from the settings and skips packs below neededCoin. UpdateItemList fills
 * in localized prices once Unibiller is initialised, and again when onBillerReady reports success.
 * A press checks readiness, remembers the chosen pack and starts MakeIAP. The receipt event
 * records this purchase's receipt, and the validation events act only on a matching receipt,
 * report through PurchaseCompleted and clear the state.
 */
using UnityEngine;
using System.Collections.Generic;

public class HardCoinBuyPopupContent : CoinBuyPopupContent
{
	/// <summary>
	/// The pack being bought. It is null when nothing is in progress, and the validation handlers
	/// ignore events while it is null.
	/// </summary>
	private HardCoinPurchaseSettings hardCoinToPurchase;
	private string currentPurchaseReceipt;

	/// <summary>
	/// A neededCoin of 0 lists every pack.
	/// </summary>
	public void Init(string aRefererInfo, int neededCoin = 0)
	{
		Init(CoinType.Hard, aRefererInfo, neededCoin);
	}
	
	protected override void SetItemList(int neededCoin)
	{
		items = new List<CoinBuyPopupItem>();
		
		HardCoinPurchaseSettings[] purchaseSettings = dataManager.hardCoinSettings;
		int index = 0;
		
		for (int i = 0; i < purchaseSettings.Length; i++)
		{
			HardCoinPurchaseSettings item = purchaseSettings[i];
			
			// Example with neededCoin 18: a pack of 10 is skipped, while packs of 20 and 50 are
			// listed.
			if (item.amount < neededCoin)
			{
				continue;
			}
			
			GameObject itemObj = Object.Instantiate(listItemPrefab);
			itemObj.transform.parent = transform;
			
			// Rows are placed by shown index, so skipped packs leave no gap: the third listed row
			// sits at 2.18 - 2.58 = -0.4.
			itemObj.transform.localPosition = new Vector3(0, 2.18f - (index * 1.29f), -0.1f);
			CoinBuyPopupItem coinPopupItem = itemObj.GetComponent<CoinBuyPopupItem>();
			
			coinPopupItem.SetAsHardCoin(SpriteListItem.GetSprite(coinSprites, item.spriteName), item.amount, null, item.id, gameObject);
			
			items.Add(coinPopupItem);
			
			index++;
		}

		UpdateItemList();
	}

	/// <summary>
	/// Linear search by key. Returns null for a pack that is not listed, such as one filtered out
	/// by neededCoin.
	/// </summary>
	private CoinBuyPopupItem GetItem(string coinKey)
	{
		foreach (CoinBuyPopupItem item in items)
		{
			if (item.coinKey == coinKey)
			{
				return item;
			}
		}

		return null;
	}
	
	private void UpdateItemList()
	{
		if (!Unibiller.Initialised)
		{
			return;
		}

		foreach (CoinBuyPopupItem item in items)
		{
			// Looks up the store item by the row's button name. Rows with no store item or an
			// empty price keep their current text.
			PurchasableItem purchasableItem = Unibiller.GetPurchasableItemById(item.standartButton.buttonName);

			if (purchasableItem != null)
			{
				string _priceString = purchasableItem.localizedPriceString;

				if (!string.IsNullOrEmpty(_priceString))
				{
					item.SetHardCoinCost(_priceString);
				}
			}
		}
	}
	
	private void On_ButtonUp(Button button)
	{
		if (button == null)
		{
			return;
		}
		
		string coinKey = button.buttonName; // e.g. diamond_01 
		
		// safety test
		GSManager gsManager = GSManager.Instance;
		CoinBuyPopupItem item = GetItem(coinKey);

		// Requires the store to be initialised, the server to allow purchases, the row to be
		// listed and a price to have been loaded.
		if (Unibiller.Initialised && gsManager.CanMakeIAP() && item != null && item.hardCoinCost != CoinBuyPopupItem.notAvailableString)
		{
			hardCoinToPurchase = HardCoinPurchaseSettings.GetCoinSettings(dataManager.hardCoinSettings, coinKey); // valid
			
			gsManager.MakeIAP(coinKey);
			
			LogEvent("Select", hardCoinToPurchase.id);
		}
		else
		{
			// show warning
			ShowErrorPopup();
			
			LogEvent("PurchaseNotReadyError", null);
			
			hardCoinToPurchase = null;
		}
	}
	
	private void OnBillerReady(UnibillState state)
	{
		// SUCCESS_WITH_ERRORS still counts, so whatever prices are available get filled in.
		if (state == UnibillState.SUCCESS || state == UnibillState.SUCCESS_WITH_ERRORS)
		{
			UpdateItemList();
		}
	}
	
	private void OnIAPReceiptReceived(DLPurchase purchase)
	{
		currentPurchaseReceipt = purchase.receipt;
	}

	private void OnIAPPurchaseSucceed(DLPurchase purchase)
	{
		// don't receieve others
		if (hardCoinToPurchase == null || purchase.receipt != currentPurchaseReceipt)
		{
			return;
		}

		// Formats the pack amount into the localized text passed to PurchaseCompleted.
		PurchaseCompleted(true, string.Format(I2.Loc.LocalizationManager.GetTermTranslation("STORE/X_GOLD_COIN"), hardCoinToPurchase.amount));
		
		LogEvent("PurchaseComplete", hardCoinToPurchase.id);
		
		hardCoinToPurchase = null;
		currentPurchaseReceipt = null;
	}

	private void OnIAPPurchaseFailed(DLPurchase purchase)
	{
		if (hardCoinToPurchase == null || purchase.receipt != currentPurchaseReceipt)
		{
			return;
		}

		PurchaseCompleted(false, string.Format(I2.Loc.LocalizationManager.GetTermTranslation("STORE/X_GOLD_COIN"), hardCoinToPurchase.amount));
		
		LogEvent("PurchaseFail", hardCoinToPurchase.id);
		
		hardCoinToPurchase = null;
		currentPurchaseReceipt = null;
	}

	private void ShowErrorPopup()
	{
		Popup errorPopup = PopupManager.CreateError();
		errorPopup.Show();
	}
	
	/// <summary>
	/// Adds the store and server handlers on top of the base subscriptions, and UnsubscribeEvents
	/// removes the same set.
	/// </summary>
	protected override void SubscribeEvents()
	{
		base.SubscribeEvents();
		
		Unibiller.onBillerReady += OnBillerReady;
		GSEventManager.OnIAPReceiptReceived += OnIAPReceiptReceived;
		GSEventManager.OnIAPValidationSuccess += OnIAPPurchaseSucceed;
		GSEventManager.OnIAPValidationFail += OnIAPPurchaseFailed;
	}
	
	protected override void UnsubscribeEvents()
	{
		base.UnsubscribeEvents();
		
		Unibiller.onBillerReady -= OnBillerReady;
		GSEventManager.OnIAPReceiptReceived -= OnIAPReceiptReceived;
		GSEventManager.OnIAPValidationSuccess -= OnIAPPurchaseSucceed;
		GSEventManager.OnIAPValidationFail -= OnIAPPurchaseFailed;
	}
}
