/*
 * Energy popup for a plain purchase and for running out of energy, either during a game
 * (gameController) or when opened from another popup (refererPopup). UpdateContent picks between a
 * refill button and a second button whose name, "Cancel" or "Continue", drives On_ButtonUp. With a
 * game controller, purchases and Continue set the closing popup's callback to RefreshLevel on it.
 * A successful coin purchase destroys this popup, and so does a cancelled one unless a game
 * controller is present.
 */
using UnityEngine;
using I2.Loc;
using System.Collections;
using Ixtefen;

public class EnergyBuyPopupContent : EnergyBuyBasePopupContent
{
	private GameController gameController;
	private Popup refererPopup;
	private Vector3 defaultDescPosition;

	/// <summary>
	/// Set once energy was bought in a game or referer context; OnButtonStatusChanged then ignores
	/// enable requests, so both hidden buttons stay off.
	/// </summary>
	private bool isAllButtonDisabled = false;

	[Header("Linked Objects")]
	public StandardButton secondButton;

    public void Init(string aRefererInfo, bool useSpecialOffer = false)
    {
        Init(LocalizationManager.GetTermTranslation("ENERGY/TITLE", false, 0), useSpecialOffer, false, aRefererInfo);
    }

    /// <summary>
    /// Passes neither a referer popup nor a game controller, so UpdateContent treats the popup as
    /// standalone.
    /// </summary>
    public void InitOutOfEnergy(string aRefererInfo)
    {
        InitOutOfEnergy(null, aRefererInfo);
    }
    
    /// <summary>
    /// The referer popup is stored here; UpdateContent checks it before the game controller.
    /// </summary>
    public void InitOutOfEnergy(Popup aRefererPopup, string aRefererInfo, GameController aGameController) {
		refererPopup = aRefererPopup;
        InitOutOfEnergy(aGameController, aRefererInfo);
	}

    /// <summary>
    /// With a game controller the close button is hidden; unlike plain Init, the third Init
    /// argument is true.
    /// </summary>
    public void InitOutOfEnergy(GameController aGameController, string aRefererInfo, bool useSpecialOffer = false) {
        gameController = aGameController;

        if (gameController != null)
        {
            popup.closeButtonVisible = false;
		}

        Init(LocalizationManager.GetTermTranslation("ENERGY/OUT_OF_ENERGY", false, 0), useSpecialOffer, true, aRefererInfo);
    }

	protected override void Awake() {
		base.Awake();

		// The original label position, which the timer show and hide overrides restore or offset.
		defaultDescPosition = descLabel.transform.localPosition;
	}

	/// <summary>
	/// With zero energy, the refill button is shown, plus a red "Cancel" button (labelled Cancel
	/// for a referer, Give Up in a game) or alone and centred when standalone. Otherwise, after a
	/// purchase in a game or referer context both buttons hide; else only a green Continue shows.
	/// </summary>
	protected override void UpdateContent(bool withAnimation) {
		base.UpdateContent(withAnimation);

		// Energy empty
		if (majorEnergyCount == 0) {
			descLabel.text = LocalizationManager.GetTermTranslation("ENERGY/REFILL_ENERGY_NOW", false, 0);
			descLabel.transform.localPosition = defaultDescPosition;

			if (refererPopup != null) {
				SetButtonVisibility(true, true);
				refillButton.SetText(LocalizationManager.GetTermTranslation("BUTTON/PLAY_ON", false, 0));
				SetSecondButton(StandardButton.ButtonType.Red, LocalizationManager.GetTermTranslation("BUTTON/CANCEL", false, 0), "Cancel");
			}
			else if (gameController != null) {
				SetButtonVisibility(true, true);
				refillButton.SetText(LocalizationManager.GetTermTranslation("BUTTON/PLAY_ON", false, 0));
				SetSecondButton(StandardButton.ButtonType.Red, LocalizationManager.GetTermTranslation("BUTTON/GIVE_UP", false, 0), "Cancel");
			}
			else {
				SetButtonVisibility(true, false);
				refillButton.SetText(null);
			}
		} else {
			if (gameController != null) {
				descLabel.text = LocalizationManager.GetTermTranslation(majorEnergyCount < maxAutoFillMajorEnergyCount ? "ENERGY/CONTINUE_TO_SLASH" : "ENERGY/ENERGY_IS_FULL", false, 0);	
			}
			else {
				descLabel.text = LocalizationManager.GetTermTranslation(majorEnergyCount < maxAutoFillMajorEnergyCount ? "ENERGY/READY_TO_GO" : "ENERGY/ENERGY_IS_FULL", false, 0);
			}

			if (energyPurchased && (gameController != null || refererPopup != null)) {
                refillButton.SetActive(false);
                secondButton.SetActive(false);
                isAllButtonDisabled = true;
			} 
			else {
				SetButtonVisibility(false, true);
				SetSecondButton(StandardButton.ButtonType.Green, LocalizationManager.GetTermTranslation("BUTTON/CONTINUE", false, 0),  "Continue");
			}
		}
	}

	protected override void ShowTimerLabel() {
		base.ShowTimerLabel();
		
		descLabel.transform.localPosition = defaultDescPosition;
	}

	protected override void HideTimerLabel() {
		base.HideTimerLabel();
		
		// Raised by 0.2 units when no timer is shown.
		descLabel.transform.localPosition = new Vector3(defaultDescPosition.x, defaultDescPosition.y + 0.2f, defaultDescPosition.z);
	}
	
	private void SetSecondButton(StandardButton.ButtonType buttonType, string text, string buttonName) {
		secondButton.SetButtonType(buttonType);
		secondButton.SetText(text);
		secondButton.buttonName = buttonName;
	}
	
	/// <summary>
	/// Sets world x positions: one visible button is centred at x 0, and two are placed at 1.25 and
	/// -1.23; with both false nothing moves and both hide.
	/// </summary>
	private void SetButtonVisibility(bool purchaseBtnVisible, bool secondBtnVisible)
	{
		if (purchaseBtnVisible && !secondBtnVisible)
		{
			var centerPos = refillButton.transform.position;
			centerPos.x = 0;
			refillButton.transform.position = centerPos;
		}
		else if (!purchaseBtnVisible && secondBtnVisible)
		{
			var centerPos = secondButton.transform.position;
			centerPos.x = 0;
			secondButton.transform.position = centerPos;
		}
        else if (purchaseBtnVisible && secondBtnVisible)
        {
            var purchasePos = refillButton.transform.position;
            purchasePos.x = 1.25f;
            refillButton.transform.position = purchasePos;

            var secondPos = secondButton.transform.position;
            secondPos.x = -1.23f;
            secondButton.transform.position = secondPos;
        }

		refillButton.gameObject.SetActive(purchaseBtnVisible);
		secondButton.gameObject.SetActive(secondBtnVisible);
	}

    protected override void On_ButtonUp(Button button) {
		base.On_ButtonUp(button);

		// Returns to the referer popup if there is one, otherwise the game controller goes back to
		// the map.
		if (button.buttonName == "Cancel") {
			if (refererPopup != null) {
				popup.SetNextPopup(refererPopup);
				popup.Close(true, true);
			}
			else if (gameController != null) {
				gameController.GoBackToMap();
			}
		} 
		else if (button.buttonName == "Continue") {
			// In a game, closing then runs RefreshLevel.
			if (gameController != null) {
                SetRefreshLevelAction(popup);
			}

            popup.Close(true, true);
        }
	}
	
	/// <summary>
	/// Disables buttons, then waits in unscaled time so the delay still passes when the time scale
	/// is zero.
	/// </summary>
	private IEnumerator ClosePopup(float delay) {
		popup.ChangeButtonStatus(false);

		yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(delay));

		popup.Close(true, true);
	}
	
	/// <summary>
	/// In a game, an immediate refill refreshes the level and closes this popup after 1.5 s.
	/// </summary>
	protected override void EnergyPurchasedOnThisPopup() {
		// Energy immediately refilled
        base.EnergyPurchasedOnThisPopup();

		if (gameController != null) {
			SetRefreshLevelAction(popup);
            
            StartCoroutine(ClosePopup(1.5f));
		}
	}

	/// <summary>
	/// In a game the info popup's close refreshes the level; otherwise the base helper prepares the
	/// info popup. Either way this popup is destroyed rather than reopened.
	/// </summary>
	protected override void EnergyPurchasedViaCoinPopup(CoinBuyPopupContent coinPopup, Popup infoPopup) {
        if (gameController != null) {
			SetRefreshLevelAction(infoPopup);
		}

		// Energy will be filled after returning previous popup
		// So, wait to show until previous popup is prepared to show
		else if (infoPopup != null) {
            SetEnergyPurchaseInfoPopup(infoPopup);
		}

		popup.Destroy();
	}

	protected override void OnCoinPurchaseFailed(Popup coinPopup, Popup infoPopup) {
		coinPopup.SetNextPopup(popup);

		base.OnCoinPurchaseFailed(coinPopup, infoPopup);
	}
	
	/// <summary>
	/// Only in a game does the popup come back after the cancel; otherwise it is destroyed.
	/// </summary>
	protected override void OnCoinPurchaseCanceled(Popup coinPopup) {
		// Show this popup again
		if (gameController != null) {
			coinPopup.SetNextPopup(popup);

            base.OnCoinPurchaseCanceled(coinPopup);
		}
		else {
			popup.Destroy();
		}
	}

    private void SetRefreshLevelAction(Popup popup) {
        popup.SetCloseCallBack(gameController.gameObject, "RefreshLevel");
    }

    public override void OnButtonStatusChanged(bool enabled) {
        // Keeps both buttons disabled after an in-game or referer purchase.
        if (isAllButtonDisabled) {
            return;
        }

        base.OnButtonStatusChanged(enabled);

        secondButton.isActive = enabled;
    }
}
