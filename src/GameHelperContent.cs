/*
 * Shows a prompt to buy an in-game helper item with hard coins, along with progress toward a
 * target percent. Subclasses call Init with the item key and texts, and override
 * OnItemSuccesfulyPurchased and OnItemPurchaseDismissed. Pressing Purchase locks the buttons and
 * checks the balance. With enough coins it sends a server request for the save-me or extra-slash
 * item, whose callbacks close the popup or show an error. With too few coins it opens a hard-coin
 * buy popup and sets isWaitingCoinPurchase; when that purchase completes, PurchaseItem is tried
 * again and the results are routed through the coin popups. ClearPurchaseStatus resets this
 * waiting state after every outcome.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class GameHelperContent : PopupContent
{
	/// <summary>
	/// Assigned by Init, not by the inspector.
	/// </summary>
	[System.NonSerialized]
	public GameController gameController;
	
	private DataManager dataManager;
	private GSManager gsManager;
	
	[Header("Sprites")]
	public Sprite bambooSprite;
	public Sprite energySprite;
	
	[Header("Linked Objects")]
	public TextMeshPro titleLabel;
	public TargetPercentShowcase percentShowcase;
	public PurchaseButton purchaseButton;
	public StandardButton skipButton;
	
	protected InGameItem inGameItem;
	/// <summary>
	/// Init picks either the item's special cost or its regular cost.
	/// </summary>
	protected InGameItemCost inGameItemCost;
	protected bool useSpecialCost;
	
	protected string itemKey;
	/// <summary>
	/// True from the opening of the coin buy popup until ClearPurchaseStatus. It decides whether
	/// results are shown here or passed to the coin buy popups.
	/// </summary>
	private bool isWaitingCoinPurchase;
	/// <summary>
	/// Mirrors the button state and gates On_TouchDown.
	/// </summary>
	private bool interactionEnabled = true;
	
	/// <summary>
	/// Only NotEnoughCoin makes the caller open a coin popup. Error means the error path already
	/// ran or the cost is in soft coins.
	/// </summary>
	private enum PurchaseStatus
	{
		Purchased,
		WaitingForServer,
		NotEnoughCoin,
		Error
	}

	/// <summary>
	/// coinBuyPopup is set only when a hard-coin buy popup is opened. coinBuyInfoPopup is set by
	/// OnCoinPurchaseCompleted.
	/// </summary>
	private CoinBuyPopupContent coinBuyPopup;
	private Popup coinBuyInfoPopup;
	
	private void Awake()
	{
		dataManager = DataManager.Instance;
		gsManager = GSManager.Instance;
	}
	
	protected void Init(GameController gameCtrl, float currentPercent, float targetPercent, bool showBamboo,
	                    string title, string purchaseButtonText, string skipButtonText, string inGameItemKey, bool useSpecialOffer = false)
	{
		gameController = gameCtrl;
	
		itemKey = inGameItemKey;
		
		useSpecialCost = useSpecialOffer;
		
		inGameItem = dataManager.GetInGameItem(inGameItemKey);
		inGameItemCost = useSpecialOffer ? inGameItem.settings.specialCost : inGameItem.settings.cost; 
		
		if (inGameItem == null)
		{
			Debug.LogError("In Game Item has not set!");
		}
		
		titleLabel.text = title;
			
		percentShowcase.Init(currentPercent, targetPercent, showBamboo);
		
		purchaseButton.SetPrice(inGameItemCost);
		purchaseButton.SetText(purchaseButtonText);
	
		// The skip button starts hidden, and is shown with its text only when the settings do not
		// force a purchase.
		skipButton.gameObject.SetActive(false);
		
		if (dataManager.basicSettings.forceUserToPurchase)
		{
			skipButton.gameObject.SetActive(false);
		}
		else
		{
			skipButton.gameObject.SetActive(true);
			skipButton.SetText(skipButtonText);
		}
		
		popup.backgroundAlpha = .5f;
		
		LogEvent("Open");
	}
	
	/// <summary>
	/// The subclass hook runs before the popup closes.
	/// </summary>
	private void Dismissed()
	{
		OnItemPurchaseDismissed();
		
		popup.Close();
	}
	
	private void SetInterractions(bool enabled)
	{
		interactionEnabled = enabled;
		purchaseButton.isActive = enabled;
		skipButton.isActive = enabled;
	}
	
	// used with dismiss callback
	private void ClosePopup()
	{
		popup.Close();
	}
	
	/// <summary>
	/// Uses a wait that ignores the time scale, so the delay still passes when Time.timeScale is
	/// zero.
	/// </summary>
	private IEnumerator ClosePopup(float delay)
	{
		yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));
		
		ClosePopup();
	}
	
	private void OnPurchaseButtonPressed()
	{
		SetInterractions(false);

		// WaitingForServer and Error need nothing more here, because the server callbacks or
		// OnPurchaseError handle them.
		PurchaseStatus result = PurchaseItem();

		if (result == PurchaseStatus.NotEnoughCoin)
		{
			PurchaseViaCoinPopup();
		}

		LogEvent("Select");
	}

	private PurchaseStatus PurchaseItem()
	{
		if (inGameItemCost.coinType == CoinType.Hard)
		{
			// check enough hard coin
			if (inGameItemCost.cost <= dataManager.hardCoin)
			{
				// use server
				bool successInGSRequest = false;
				
				// Only the save-me and extra-slash keys have a server request. Any other key
				// leaves the flag false and goes to the error path.
				if (itemKey == InGameItemKeys.GetSaveMeKey())
				{
					successInGSRequest = gsManager.BuySaveMeWithHardCoins(inGameItemCost.cost, OnPurchaseSucceed, OnPurchaseFailed);
				}
				else if (itemKey == InGameItemKeys.GetBoosterKey(BoosterType.ExtraSlash))
				{
					successInGSRequest = gsManager.BuyExtraSlashWithHardCoins(inGameItemCost.cost, OnPurchaseSucceed, OnPurchaseFailed);
				}
				
				if (!successInGSRequest)
				{
					OnPurchaseError();
				}
				
				return successInGSRequest ? PurchaseStatus.WaitingForServer : PurchaseStatus.Error;
			}
			else
			{
				return PurchaseStatus.NotEnoughCoin;
			}
		}
		else
		{
			Debug.LogWarning("User trying purchase Game Helper via Soft Coin!");

			return PurchaseStatus.Error;
		}
	}

	/// <summary>
	/// Asks for only the shortfall: a cost of 30 with 12 held requests 18.
	/// </summary>
	private void PurchaseViaCoinPopup()
	{
		if (inGameItemCost.coinType == CoinType.Hard)
		{
			Popup popup = PopupManager.CreateHardCoinBuyPopup(itemKey, inGameItemCost.cost - dataManager.hardCoin);
			coinBuyPopup = (CoinBuyPopupContent)popup.content;
			// Tells the coin popup that an item purchase will follow the coin purchase.
			coinBuyPopup.ItemWaitingForCoinPurchase();
			popup.Show();
			
			isWaitingCoinPurchase = true;
		}
		else
		{
			Popup popup = PopupManager.CreateSoftCoinBuyPopup(itemKey, inGameItemCost.cost - dataManager.softCoin);
			popup.Show();
			
			isWaitingCoinPurchase = true;
		}
	}
	
	/// <summary>
	/// A direct purchase closes this popup after 0.3 s. Inside the coin flow, the info popup
	/// instead gets this object and the method name ClosePopup as its close callback.
	/// </summary>
	private void OnPurchaseSucceed(GSManager.HTResult result)
	{
		OnItemSuccesfulyPurchased();
		
		if (!isWaitingCoinPurchase)
		{
			StartCoroutine(ClosePopup(0.3f));
		}
		else if (coinBuyPopup != null)
		{
			coinBuyInfoPopup.SetCloseCallBack(gameObject, "ClosePopup");
			coinBuyPopup.ItemPurchaseSuccessfuly();
		}
		
		ClearPurchaseStatus();
		
		LogEvent("PurchaseComplete");
	}
	
	/// <summary>
	/// Inside the coin flow, this popup is set as the info popup's next popup, and the coin popup
	/// is told the item purchase failed.
	/// </summary>
	private void OnPurchaseFailed(GSManager.HTResult result)
	{
		if (!isWaitingCoinPurchase)
		{
			ShowErrorPopup();
		}
		else if (coinBuyPopup != null)
		{
			if (coinBuyInfoPopup != null)
			{
				coinBuyInfoPopup.SetNextPopup(popup);
			}
			
			coinBuyPopup.ItemPurchaseFailed();
		}
		
		ClearPurchaseStatus();
		
		LogEvent("PurchaseFail");
	}
	
	/// <summary>
	/// Runs synchronously inside PurchaseItem when no request could start. Unity's bool conversion
	/// treats destroyed objects as absent here.
	/// </summary>
	private void OnPurchaseError()
	{
		if (!isWaitingCoinPurchase)
		{
			ShowErrorPopup();
		}
		else
		{
			if (coinBuyPopup)
			{
				coinBuyPopup.ItemPurchaseFailed();
			}
			
			if (coinBuyInfoPopup)
			{
				coinBuyInfoPopup.SetNextPopup(popup);
			}
		}
		
		ClearPurchaseStatus();
		
		LogEvent("PurchaseError");
	}
	
	/// <summary>
	/// Runs after every outcome, so a later direct purchase is not handled as part of the coin
	/// flow.
	/// </summary>
	private void ClearPurchaseStatus()
	{
		isWaitingCoinPurchase = false;

		coinBuyPopup = null;
		coinBuyInfoPopup = null;
	}
	
	/// <summary>
	/// A static event that every enabled helper receives. It retries the item purchase now that the
	/// balance has grown, and keeps the info popup unless the retry returned Error, in which case
	/// ClearPurchaseStatus has already run.
	/// </summary>
	private void OnCoinPurchaseCompleted(Popup coinPopup, Popup infoPopup)
	{
		PurchaseStatus result = PurchaseItem();
		
		if (result != PurchaseStatus.Error)
		{
			coinBuyInfoPopup = infoPopup;
		}
	}

	private void OnCoinPurchaseFailed(Popup coinPopup, Popup infoPopup)
	{
	}
	
	private void OnCoinPurchaseCanceled(Popup coinPopup)
	{
	}
	
	/// <summary>
	/// Example: "Purchase:" followed by the item key and ":Open".
	/// </summary>
	private void LogEvent(string eventName)
	{
		AnalyticsManager.LogEvent("Purchase:" + itemKey + ":" + eventName);
	}
	
	public override void OnButtonStatusChanged(bool enabled)
	{
		SetInterractions(enabled);
	}
	
	public override void OnCloseButtonPressed()
	{
		base.OnCloseButtonPressed();
		
		LogEvent("Close");
	}
	
	protected virtual void OnItemSuccesfulyPurchased()
	{
	}
	
	protected virtual void OnItemPurchaseDismissed()
	{	
	}

	private void ShowErrorPopup()
	{
		Popup errorPopup = PopupManager.CreateError();
		errorPopup.Show();
	}
	
	/// <summary>
	/// A global touch handler that acts only when a purchase is forced, and so the skip button is
	/// hidden. A touch on anything other than the two buttons dismisses the popup.
	/// </summary>
	private void On_TouchDown(Gesture gesture)
	{
		if (!interactionEnabled || !dataManager.basicSettings.forceUserToPurchase)
		{
			return;
		}

		GameObject picked = gesture.GetCurrentPickedObject();
		// make sure its interactable to prevent occuring buttons to pickup double click
		bool wasInteractable = picked != null && (picked == purchaseButton.gameObject || picked == skipButton.gameObject);

		if (!wasInteractable)
		{
			Dismissed();
		}
	}
	
	protected virtual void On_ButtonUp(Button button)
	{
		string buttonName = button.buttonName;
		
		if (buttonName == "Purchase")
		{
			OnPurchaseButtonPressed();
		}
		else if (buttonName == "Skip")
		{
			Dismissed();
		}
	}
	
	/// <summary>
	/// Handlers are added in OnEnable and removed in OnDisable and in OnDestroy, so a disabled
	/// popup reacts to no coin purchase or touch.
	/// </summary>
	private void OnEnable()
	{
		CoinBuyPopupContent.OnPurchaseCompleted += OnCoinPurchaseCompleted;
		CoinBuyPopupContent.OnPurchaseFailed += OnCoinPurchaseFailed;
		CoinBuyPopupContent.OnPurchaseCanceled += OnCoinPurchaseCanceled;
		
		EasyTouch.On_TouchDown += On_TouchDown;
	}
	
	private void OnDisable()
	{
		UnsubscribeEvent();
	}
	
	private void OnDestroy()
	{
		UnsubscribeEvent();
	}
	
	private void UnsubscribeEvent()
	{
		CoinBuyPopupContent.OnPurchaseCompleted -= OnCoinPurchaseCompleted;
		CoinBuyPopupContent.OnPurchaseFailed -= OnCoinPurchaseFailed;
		CoinBuyPopupContent.OnPurchaseCanceled -= OnCoinPurchaseCanceled;
		
		EasyTouch.On_TouchDown -= On_TouchDown;
	}
}
