/*
 * Shows the starter pack offer and runs its real-money purchase. The display has a title and
 * description built from the configured coins and boosters, the store price with a struck-through
 * old price, a discount badge, and a countdown. Init fills everything once and starts the
 * countdown coroutine; the purchase button sends an in-app purchase through GSManager. The receipt
 * event records which purchase is in flight, and only validation results carrying that receipt
 * finish it, opening a result popup and clearing the item so later results are ignored. Each step
 * is logged with the pack name and the referer given to Init.
 */
using UnityEngine;
using System;
using System.Collections;
using I2.Loc;
using Vectrosity;
using TMPro;
using Ixtefen;

public class StarterPackContent : PopupContent
{
	[Header("LinkedObjects")]
	public TextMeshPro oldPriceLabel;
	public TextMeshPro newPriceLabel;
	public TextMeshPro titleLabel;
	public TextMeshPro descLabel;
	public TextMeshPro timerLabel;
	public StandardButton purchaseButton;
	public PriceBadge discountBadge;

	[Header("Sprite")]
	public Sprite spriteStaterPackSprite;
	
	[Header("Materials")]
	public Material priceOverLineMaterial;
	
	private DataManager dataManager;
	private GSManager gsManager;
	private OfferManager offerManager;
	private StarterPackTimer timer;
	private string timerText;

	/// <summary>
	/// Store item for the current offer. It is null before the store is ready and after a purchase
	/// finishes, which blocks further purchases and result handling.
	/// </summary>
	private PurchasableItem starterPackPurchaseItem;
	/// <summary>
	/// Receipt of the purchase in flight; validation results carrying any other receipt are
	/// ignored.
	/// </summary>
	private string currentPurchaseReceipt;
	/// <summary>
	/// Index into StarterPack.purchaseKeys; it stays -1 until Init runs with the store initialised.
	/// </summary>
	private int starterPackId = -1;
	private bool isTimerRunning;
	
	private string refererInfo;

	#region PopupContent overrides.
	private void Awake () {
		dataManager = DataManager.Instance;
		gsManager = GSManager.Instance;
		offerManager = OfferManager.Instance;
	}

	public void Init (string aRefererInfo) {
		refererInfo = aRefererInfo;

		StarterPackSettings starterPackSettings = dataManager.starterPackSettings;
		
		popup.SetTitleText(LocalizationManager.GetTermTranslation("STARTERPACK/TITLE"));
		
		BoosterType[] boosters = starterPackSettings.boosters;
		int[] boosterCounts = starterPackSettings.boosterCounts;
		int coinCount = starterPackSettings.coinCount;
		
		int boosterCount = 0;
		foreach (int bc in boosterCounts) {
			boosterCount += bc;
		}
		
		// The title joins the coin and power-up phrases with " + ", picking singular or plural
		// terms; 1 coin with booster counts 2 and 1 gives the X_COIN text, " + ", then X_POWER_UPS
		// with 3.
		string title = String.Empty;
		if (coinCount > 1) {
			title += string.Format(LocalizationManager.GetTermTranslation("STARTERPACK/X_COINS"), coinCount);
		}
		else if (coinCount > 0) {
			title += string.Format(LocalizationManager.GetTermTranslation("STARTERPACK/X_COIN"), coinCount);
		}
		
		if (coinCount > 0 && boosterCount > 0) {
			title += " + ";		
		}
		
		if (boosterCount > 1) {
			title += string.Format(LocalizationManager.GetTermTranslation("STARTERPACK/X_POWER_UPS"), boosterCount);
		}
		else if (boosterCount > 0) {
			title += string.Format(LocalizationManager.GetTermTranslation("STARTERPACK/X_POWER_UP"), boosterCount);
		}
		
		titleLabel.text = title;
		
		// The description starts with the coin phrase, then lists each booster type with a
		// positive count.
		string desc = string.Empty;
		if (coinCount > 1) {
			title += desc += String.Format(LocalizationManager.GetTermTranslation("CURRENCY/X_COINS"), coinCount);
		}
		else if (coinCount > 0) {
			title += desc += String.Format(LocalizationManager.GetTermTranslation("CURRENCY/X_COIN"), coinCount);
		}

		for (int i = 0; i < boosters.Length; i++) {
			// boosterCounts is read in step with boosters, so it needs at least as many entries.
			int boosterItemCount = boosterCounts[i];

			if (boosterItemCount <= 0) {
				continue;
			}

			// The plural name is used for counts above one. Boosters whose name comes back empty
			// are left out, and ", " is only inserted when text already precedes.
			string boosterName = boosterItemCount > 1 ? Booster.GetLocalizedPluralName(boosters[i]) : Booster.GetLocalizedName(boosters[i], true);

			if (!string.IsNullOrEmpty(boosterName)) {
				if (desc != string.Empty) {
					desc += ", ";
				}				
				desc += boosterItemCount + " " + boosterName;
			}
		}
		
		descLabel.text = desc;
		timerText = LocalizationManager.GetTermTranslation("STARTERPACK/EXPIRE_IN_XX_YY_ZZ");
		purchaseButton.text = LocalizationManager.GetTermTranslation ("STARTERPACK/BUY_NOW");

		if (Unibiller.Initialised) {
			// Offer ids above zero are clamped to the last purchase key, so with 3 keys an offer
			// id of 5 gives index 2; zero or negative ids give 0.
			starterPackId = dataManager.starterPackCurrentOfferId > 0 ? Mathf.Min(dataManager.starterPackCurrentOfferId, StarterPack.purchaseKeys.Length - 1) : 0;
			starterPackPurchaseItem = Unibiller.GetPurchasableItemById(StarterPack.purchaseKeys[starterPackId]);

			
			newPriceLabel.text = starterPackPurchaseItem.localizedPriceString;
			
			// The old price is read from its own store item, and the strike line is drawn only
			// when that price has text.
			PurchasableItem oldPriceItem = Unibiller.GetPurchasableItemById(StarterPack.oldPricePurchaseKey);
			string oldPriceString = oldPriceItem.localizedPriceString;
			
			if (oldPriceString != null && oldPriceString != string.Empty) {
				oldPriceLabel.text = oldPriceString;

				float oldPriceWidth = Utils.GetTextWidth(oldPriceLabel, true);
				float oldPriceHeight = oldPriceLabel.textContainer.size.y;
				Vector3 oldPricePosition = oldPriceLabel.transform.position;

				Vector3[] points = new Vector3[2];

				// The strike line runs diagonally from lower left to upper right, across 1.1 times
				// the text width and 0.8 times its height, 0.01 in front of the label.
				points[0] = new Vector3(oldPricePosition.x - oldPriceWidth * 0.55f,
				                        oldPricePosition.y - oldPriceHeight * 0.4f,
				                        oldPricePosition.z - 0.01f);

				points[1] = new Vector3(oldPricePosition.x + oldPriceWidth * 0.55f,
				                        oldPricePosition.y + oldPriceHeight * 0.4f,
				                        oldPricePosition.z - 0.01f);

				VectorLine line = new VectorLine("Old Price Line", points, priceOverLineMaterial, 2.0f, LineType.Continuous, Joins.Weld);
				// Layer, sorting and parent follow the label, so the line draws with the price and
				// is destroyed along with this popup.
				line.layer = gameObject.layer;
				line.vectorObject.transform.parent = transform;
				line.sortingOrder = oldPriceLabel.sortingOrder;
				line.sortingLayerID = oldPriceLabel.sortingLayerID;
				line.Draw3D();
			}

			StartTimer();
		}
		else {
			// Without an initialised store, no price, strike line or timer is set, and the button
			// is disabled.
			purchaseButton.isActive = false;
		}

		// The badge is shown only when discountPercents has an entry at starterPackId.
		if (starterPackSettings.discountPercents != null && starterPackSettings.discountPercents.Length - 1 >= starterPackId) {
			discountBadge.gameObject.SetActive(true);
			discountBadge.Init(string.Format(LocalizationManager.GetTermTranslation("STARTERPACK/X_PERCENT_DISCOUNT"), 
											 starterPackSettings.discountPercents[starterPackId]));
		}
		else {
			discountBadge.gameObject.SetActive(false);
		}
		
		LogEvent("Open");
	}
	
	/// <summary>
	/// Refreshes the label from the offer timer about every 0.1 seconds and stops its own coroutine
	/// once the timer reports time up.
	/// </summary>
	private IEnumerator CheckTimer() {
		
		while (true) {
			int hour;
			int min;
			int sec;
			
			timer.GetTime(out hour, out min, out sec);
			SetTimerLabel(hour, min, sec);
			
			if (timer.isTimeUp) {
				StopTimer();
			}
			
			yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(0.1f));
		}
		
	}
	
	/// <summary>
	/// The guard keeps a second call from starting a second coroutine; with no offer timer, the
	/// label just shows 00:00:00.
	/// </summary>
	private void StartTimer() {
		if (isTimerRunning) {
			return;
		}
		
		timer = offerManager.starterPackTimer;
		
		if (timer != null) {
			isTimerRunning = true;
			// Started by name because StopTimer stops it by name, and Unity's
			// StopCoroutine(string) only stops coroutines started with the string overload.
			StartCoroutine("CheckTimer");
		}
		else {
			SetTimerLabel(0, 0, 0);
		}
	}
	
	private void StopTimer() {
		if (!isTimerRunning) {
			return;
		}
		
		timer = null;
		isTimerRunning = false;
		StopCoroutine("CheckTimer");
	}
	
	private void SetTimerLabel(int hours, int minutes, int seconds){
		// D2 pads each part to two digits, so 5 becomes "05".
		timerLabel.text = string.Format(timerText, hours.ToString("D2"), minutes.ToString("D2"), seconds.ToString("D2"));
	}
	
	private void PurchaseStarterPack() {
		if (starterPackPurchaseItem == null) // item may already purchased
			return;
		
		// Only sends the request; the outcome arrives later through the GSEventManager validation
		// events.
		gsManager.MakeIAP(starterPackPurchaseItem.Id);
		
		LogEvent("Select");
	}
	
	/// <summary>
	/// Opens a result popup in place of this one; on failure, the result popup's next popup is this
	/// one again.
	/// </summary>
	private void PurchaseCompleted(bool succesfully) {
		Popup newPopup = PopupManager.CreateItemBuyInfoPopup();
		ItemBuyInfoPopupContent resultContent = (ItemBuyInfoPopupContent)newPopup.content;
		resultContent.AddItem("Stater Pack", spriteStaterPackSprite, new IconBadgeSettings(succesfully ? IconBadgeType.Ok : IconBadgeType.Failed), succesfully);
		if (!succesfully) {
			newPopup.SetNextPopup(popup);
		}
		popup.SetNextPopup(newPopup);
		popup.Close(succesfully);
	}
	
	private void LogEvent(string eventName) {
		// Event names take the form Purchase:<pack name>:<event>:<referer>, with the pack name
		// looked up from starterPackId.
		AnalyticsManager.LogEvent("Purchase" + ":" + 
								  offerManager.GetStarterPackName(starterPackId) + ":" + 
								  eventName + ":" + refererInfo);
	}
	
	private void On_ButtonUp(Button button) {
		string buttonName = button.buttonName;
		if (buttonName == "Purchase") {
			// When the store cannot take a purchase, an error popup is shown and the refusal is
			// logged instead.
			if (gsManager.CanMakeIAP()) {
				PurchaseStarterPack();
			}
			else {
				ShowErrorPopup();
				LogEvent("PurchaseNotReadyError");
			}
		}
	}
	
	public override void OnButtonStatusChanged(bool enabled) {
		purchaseButton.isActive = enabled;
	}

	public override void OnCloseButtonPressed () {
		base.OnCloseButtonPressed ();

		LogEvent("Close");
	}
	
	private void ShowErrorPopup() {
		Popup newPopup = PopupManager.CreateError();
		newPopup.Show();
	}
	
	public override void OnExitScreen() {
		base.OnExitScreen();
		// Drops the timer reference and ends the countdown coroutine; a later StartTimer can run
		// it again.
		StopTimer();
	}
	#endregion
	
	#region IAP Callbacks/Events.
	private void OnIAPReceiptReceived(DLPurchase purchase) {
		// Records the receipt of the purchase now in flight, which both validation handlers match
		// against.
		currentPurchaseReceipt = purchase.receipt;
	}

	/// <summary>
	/// Results are ignored unless an item is pending and the receipt matches the recorded one, so
	/// validations for other purchases do nothing here.
	/// </summary>
	private void OnIAPPurchaseSucceed(DLPurchase purchase) {
		if (starterPackPurchaseItem == null || purchase.receipt != currentPurchaseReceipt) {// item may already purchased
			return;
		}
		PurchaseCompleted(true);
		
		// Clearing both the item and the receipt makes any repeated result for this purchase
		// return early.
		starterPackPurchaseItem = null;
		
		currentPurchaseReceipt = null;
		
		LogEvent("PurchaseComplete");
	}
	
	private void OnIAPPurchaseFailed(DLPurchase purchase) {
		if (starterPackPurchaseItem == null || purchase.receipt != currentPurchaseReceipt) {// item may already purchased
			return;
		}
		PurchaseCompleted(false);
		
		starterPackPurchaseItem = null;
		
		currentPurchaseReceipt = null;
		
		LogEvent("PurchaseFail");
	}
	
	/// <summary>
	/// Restarts the countdown so it picks up the offer manager's current timer, or leaves it
	/// stopped when the pack became inactive.
	/// </summary>
	private void OnStarterPackChanged(bool active) {
		StopTimer();
		
		if (active) {
			StartTimer();
		}
	}
	#endregion
	
	#region Unity Events.
	/// <summary>
	/// Subscribed only while enabled; OnDisable and OnDestroy both remove the handlers, and
	/// removing a handler that is not attached does nothing.
	/// </summary>
	private void OnEnable() {
		GSEventManager.OnIAPReceiptReceived += OnIAPReceiptReceived;
		GSEventManager.OnIAPValidationSuccess += OnIAPPurchaseSucceed;
		GSEventManager.OnIAPValidationFail += OnIAPPurchaseFailed;

		EventManager.OnStarterPackStatusChanged += OnStarterPackChanged;
	}
	
	private void OnDisable() {
		UnsubscribeEvent();
	}
	
	private void OnDestroy() {
		UnsubscribeEvent();
	}
	
	private void UnsubscribeEvent() {
		GSEventManager.OnIAPReceiptReceived -= OnIAPReceiptReceived;
		GSEventManager.OnIAPValidationSuccess -= OnIAPPurchaseSucceed;
		GSEventManager.OnIAPValidationFail -= OnIAPPurchaseFailed;
		
		EventManager.OnStarterPackStatusChanged -= OnStarterPackChanged;
	}
	#endregion
	

}
