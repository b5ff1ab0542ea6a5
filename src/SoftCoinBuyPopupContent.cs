/*
 * Lets the player buy soft coins with hard coins from a list of packs. When hard coins fall short,
 * it hands off to a hard-coin buy popup and resumes the soft-coin purchase once that popup reports
 * success. A button press stores the chosen pack in willPurchaseSoftCoinSettings, and PurchaseItem
 * either sends the server request or reports NotEnoughCoin. Each of the three server outcomes
 * (succeed, fail, unsent) checks isWaitingCoinPurchase to decide whether to report here or through
 * the chained hard-coin popup, then resets the shared purchase state. The static
 * CoinBuyPopupContent events let a finished hard-coin purchase restart the stored one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Vectrosity;
using I2.Loc;

public class SoftCoinBuyPopupContent : CoinBuyPopupContent {

	/// <summary>
	/// Outcome of PurchaseItem. Only NotEnoughCoin triggers the hard-coin detour, and only Error
	/// stops OnCoinPurchaseCompleted from keeping the info popup.
	/// </summary>
	private enum PurchaseStatus
	{
		Purchased,
		WaitingForServer,
		NotEnoughCoin,
		Error
	}
	
	private GSManager gsManager;

	// Hold the info that user want to purchase
	private SoftCoinPurchaseSettings willPurchaseSoftCoinSettings;
	
	/// <summary>
	/// True from the moment the hard-coin popup opens until a purchase outcome or a cancel clears
	/// it; it decides which reporting branch the server callbacks take.
	/// </summary>
	private bool isWaitingCoinPurchase;
	private CoinBuyPopupContent coinBuyPopup;
	/// <summary>
	/// Result popup handed over by the hard-coin flow; after a detour, the soft-coin result is
	/// added to it instead of opening a new popup.
	/// </summary>
	private Popup coinBuyInfoPopup;
	

	#region PopupContent overrides.
	private void Awake () {
		gsManager = GSManager.Instance;
	}
	
	public void Init (string aRefererInfo, int neededCoin = 0) {
		Init(CoinType.Soft, aRefererInfo, neededCoin);
	}
	
	protected override void SetItemList(int neededCoin = 0) {
		items = new List<CoinBuyPopupItem>();
		SoftCoinPurchaseSettings[] coinSettigns = dataManager.softCoinSettings;
		for (int i = 0; i < coinSettigns.Length; i++) {
			SoftCoinPurchaseSettings currentCoinSettings = coinSettigns[i];
			// Only packs strictly larger than the shortfall are listed; with neededCoin 0, every
			// pack with a positive amount appears.
			if (currentCoinSettings.amount>neededCoin)
			{
				GameObject listItem = Instantiate(listItemPrefab);
				listItem.transform.parent = transform;
				// Rows stack downward 1.29 units apart from y 2.18, counted by rows already added,
				// so skipped packs leave no gap; the third listed row sits at 2.18 - 2 * 1.29 =
				// -0.40.
				listItem.transform.localPosition = new Vector3(0f, 2.18f - (items.Count) * 1.29f, -0.1f);
				
				CoinBuyPopupItem coinPopupItem = listItem.GetComponent<CoinBuyPopupItem>();
				coinPopupItem.SetAsSoftCoin(
							SpriteListItem.GetSprite(coinSprites, currentCoinSettings.spriteName),
							currentCoinSettings.amount,
							currentCoinSettings.cost,
							currentCoinSettings.id,
							gameObject);
				items.Add(coinPopupItem);
			}
		}
	}

	private void On_ButtonUp(Button button) {

		if (button == null) return;
		
		willPurchaseSoftCoinSettings = SoftCoinPurchaseSettings.GetCoinSettings(dataManager.softCoinSettings, button.buttonName);
		
		// Logged before PurchaseItem, whose synchronous error path clears
		// willPurchaseSoftCoinSettings.
		LogEvent("Select", willPurchaseSoftCoinSettings.id);
		
		PurchaseStatus purchaseStatus = PurchaseItem();
		if (purchaseStatus == PurchaseStatus.NotEnoughCoin) {
			PurchaseViaCoinPopup();
		} 
	}
	#endregion
	
	
	#region Private Methods.
	
	
	private PurchaseStatus PurchaseItem() {

		// With cost 50 and 30 hard coins the result is NotEnoughCoin and no request is sent.
		if (willPurchaseSoftCoinSettings.cost <= dataManager.hardCoin) {
			bool requestSent = gsManager.BuySoftCoinsWithHardCoins(willPurchaseSoftCoinSettings.cost,
											  willPurchaseSoftCoinSettings.amount,
											  willPurchaseSoftCoinSettings.id,
											  OnSoftCoinPurchaseSucceed,
											  OnSoftCoinPurchaseFailed);
			
			// A request that could not be sent goes straight through the error path, which also
			// clears the selected pack.
			if (!requestSent) {
				OnSoftCoinPurchaseError();
			}
			
			return requestSent ? PurchaseStatus.WaitingForServer : PurchaseStatus.Error;
		}
		
		return PurchaseStatus.NotEnoughCoin;
		
	}
	
	private void PurchaseViaCoinPopup() {
		// The hard-coin popup is asked only for the shortfall; for example, cost 50 with 30 held
		// requests 20.
		Popup newPopup = PopupManager.CreateHardCoinBuyPopup("SoftCoinPopup", willPurchaseSoftCoinSettings.cost - dataManager.hardCoin);
		coinBuyPopup = (CoinBuyPopupContent)newPopup.content;
		coinBuyPopup.ItemWaitingForCoinPurchase();
		// This popup hands over to the hard-coin popup and keeps its selection, so
		// OnCoinPurchaseCompleted can retry the same pack.
		popup.SetNextPopup(newPopup);
		popup.Close(false, true);

		isWaitingCoinPurchase = true;
	}

	private void OnSoftCoinPurchaseSucceed(GSManager.HTResult result) {
		// A direct purchase reports through the base completion. After a detour, the result is
		// added to the info popup from the hard-coin flow, the completed event is raised with it,
		// and this popup is destroyed.
		if (!isWaitingCoinPurchase) {
			PurchaseCompleted(true, string.Format (LocalizationManager.GetTermTranslation ("STORE/X_YING_YANGS" ), willPurchaseSoftCoinSettings.amount));
		}
		else {
			if (coinBuyPopup != null) {
				((ItemBuyInfoPopupContent)coinBuyInfoPopup.content).AddItem(string.Format(LocalizationManager.GetTermTranslation("STORE/X_YING_YANGS"), willPurchaseSoftCoinSettings.amount), purchasedCoinSprite, new IconBadgeSettings(IconBadgeType.Ok), true);
				coinBuyPopup.ItemPurchaseSuccessfuly();
			}
			
			RaisePurchaseCompletedEvent(coinBuyInfoPopup);
			popup.Destroy();
		}
		
		string id = willPurchaseSoftCoinSettings.id;
		LogEvent("PurchaseComplete", id);

		// Analytics
		AnalyticsManager.LoseResource(AnalyticsManager.ResourceCurrency.HardCoin, willPurchaseSoftCoinSettings.cost, AnalyticsManager.ResourceItemType.SoftCoin, id);
		
		// Reset only after logging and analytics, which still read the pack; the next callback
		// starts from an empty state.
		ClearPurchaseStatus();
		willPurchaseSoftCoinSettings = null;
	}
	
	private void OnSoftCoinPurchaseFailed(GSManager.HTResult result) {
		if (!isWaitingCoinPurchase) {
			ShowErrorPopup();
		}
		else { 
			if (coinBuyPopup != null) { 
				if (coinBuyInfoPopup != null) {
					// After a detour, the info popup is chained back to this popup before the
					// hard-coin popup is marked failed.
					coinBuyInfoPopup.SetNextPopup(popup);
				}
				coinBuyPopup.ItemPurchaseFailed();
			}
		}
		
		LogEvent("PurchaseFail", willPurchaseSoftCoinSettings.id);
		
		ClearPurchaseStatus();
		willPurchaseSoftCoinSettings = null;
	}
	
	private void OnSoftCoinPurchaseError() {
		if (!isWaitingCoinPurchase) {
			ShowErrorPopup();
		}
		else {
			// These checks use Unity's object truthiness, which also treats destroyed objects as
			// absent, and the info popup is chained back even without a hard-coin popup.
			if (coinBuyPopup) {
				coinBuyPopup.ItemPurchaseFailed();
			}
			if (coinBuyInfoPopup) {
				coinBuyInfoPopup.SetNextPopup(popup);
			}
		}

		LogEvent("Error", willPurchaseSoftCoinSettings.id);

		ClearPurchaseStatus();
		willPurchaseSoftCoinSettings = null;
	}
		
	private void ClearPurchaseStatus() {
		isWaitingCoinPurchase = false;
		coinBuyPopup = null;
		coinBuyInfoPopup = null;
	}

	public void OnCoinPurchaseCompleted(Popup coinPopup, Popup infoPopup) {
		// The events are static and this class raises them too, so events from this popup itself
		// are ignored; another coin popup's completion retries the stored pack.
		if (coinPopup != popup)  {
			PurchaseStatus purchaseStatus = PurchaseItem();
			if (purchaseStatus != PurchaseStatus.Error) {
				// The info popup is kept only when the retry did not fail outright, so the success
				// callback can add the soft-coin line to it.
				coinBuyInfoPopup = infoPopup;
			}
		}
	}

	public void OnCoinPurchaseFailed(Popup coinPopup, Popup infoPopup) {
	}

	public void OnCoinPurchaseCanceled(Popup coinPopup) {
		// A canceled hard-coin popup ends the detour and routes the player back to this popup.
		if (coinPopup != popup) {
			ClearPurchaseStatus();
			if (coinPopup != popup) {
				coinPopup.SetNextPopup(popup);
			}
		}

	}
	
	private void ShowErrorPopup() {
		Popup newPopup = PopupManager.CreateError();
		newPopup.Show();
	}
	#endregion
	
	#region IDUELLOEventListener implementations.
	
	protected override void SubscribeEvents () {
		base.SubscribeEvents ();
		
		// Static events reach every subscribed instance, which is why each handler compares the
		// sending popup with its own.
		CoinBuyPopupContent.OnPurchaseCompleted += OnCoinPurchaseCompleted;
		CoinBuyPopupContent.OnPurchaseFailed += OnCoinPurchaseFailed;
		CoinBuyPopupContent.OnPurchaseCanceled += OnCoinPurchaseCanceled;
	}
	
	protected override void UnsubscribeEvents() {
		base.UnsubscribeEvents();

		CoinBuyPopupContent.OnPurchaseCompleted -= OnCoinPurchaseCompleted;
		CoinBuyPopupContent.OnPurchaseFailed -= OnCoinPurchaseFailed;
		CoinBuyPopupContent.OnPurchaseCanceled -= OnCoinPurchaseCanceled;
	}
	#endregion
}
