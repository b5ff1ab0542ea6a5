/*
 * Connects the booster buttons on the board to the power-up effects and to the player's inventory.
 * A press opens a purchase popup when none are owned outside tutorial mode; otherwise UseBooster
 * runs the effect and takes one from the inventory only if the effect started. A booster bought
 * from that popup is remembered, marked when its inventory item changes, and used once the popup
 * layer hides. Thunderbolt works in two steps: selection opens the confirm popup and listens for a
 * slice, level complete or game over to cancel it, and the inventory is charged only on Ok. Button
 * enabled states are recomputed from game events under limits read from basicSettings, and the
 * handlers are added in OnEnable and removed on disable or destroy.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class BoosterController : MonoBehaviour {

	// Settings
    public static int extraSlashCount = 3;
    public static float extraBambooPercent = 0.05f; 	
	
    // References
    private DataManager dataManager;
    private GSManager gsManager;
    
    private LevelStats levelStats;
    
    // Controller attributes
    private bool willBoosterPurchaseOk;
    /// <summary>
    /// Booster chosen in the purchase popup, waiting to be used once it has been bought; None when
    /// nothing is pending.
    /// </summary>
    private BoosterType willBoosterPurchase;
	private bool isCloundOnScreen;
	
	// tutorial attributes
	private bool isTutorialModeEnabled;                     // true if tutorial has startted and currently waiting tutorial action
    private bool isWindTutorialCompleted;					// dragon breath tutorial completed at least for one
    private bool isSmokeBombTutorialCompleted;				// dragon breath tutorial completed for boss level
    
    // bomb booster settings
    private int bombUseCountInLevel;        // how many times game player use bomb booster in current level
    
    // linked objects
    public GameController gameController;
    public PowerUpController powerUpController;
    public GameBoard gameBoard;
    
    // settings from GS
    private int settingsMaxBombUseCountInLevel = 0;             // how many times bomb booster can be used in a level (0 for unlimited)
    private int settingsBombNeededMinStarCount = 0;             // how many star should be available on the screen to use bomb booster
    private int settingsMaxShieldUseCountSameTime = 0;				// how many times shield booster can be used at same time (0 for unlimited)


    #region Unity Lifecycle
    private void Awake()
    {
        dataManager = DataManager.Instance;
        gsManager = GSManager.Instance;

        // gameController must already be assigned in the inspector, because Awake reads levelStats
        // from it.
        levelStats = gameController.levelStats;
        
        // get booster settings from GS        
        settingsMaxBombUseCountInLevel = dataManager.basicSettings.bombBoosterMaxUseCountInLevel;
        settingsBombNeededMinStarCount = dataManager.basicSettings.bombBoosterNeededMinStarCount;
        settingsMaxShieldUseCountSameTime = dataManager.basicSettings.shieldBoosterMaxUseCountSameTime;
        
		// tutorial status
		isWindTutorialCompleted = dataManager.IsTutorialCompleted(TutorialType.Cloud);
		isSmokeBombTutorialCompleted = dataManager.IsTutorialCompleted(TutorialType.SmokeBomb);
    }
    #endregion

    /// <summary>
    /// Selected booster will be started to use.
    /// </summary>
    private bool UseBooster(BoosterType type, bool isTutorialMode = false)
    {
        // Types without a case here, such as ExtraSlash and ExtraBamboo, leave result false, so
        // nothing is charged or announced.
        bool result = false;

        switch (type)
        {
            case BoosterType.Shield:
				result = ShieldBoosterButtonPressed();
                break;
            case BoosterType.Bomb:
                result = BombBoosterButtonPressed();
                break;
            case BoosterType.Thunderbolt:
                result = ThunderboltBoosterButtonPressed();
                break;
            case BoosterType.PowerSlash:
                result = PowerSlashBoosterButtonPressed();
                break;
			case BoosterType.DragonBreath:
                result = DragonBreathBoosterButtonPressed();
                break;
        }

        if (result)
        {
			// In tutorial mode the effect runs and the event still fires, but no inventory is
			// used.
			if (!isTutorialMode)
			{
				BoosterUsed(type, 1);
			}

            EventManager.BoosterUsed(type);
        }

        return result;
    }

	public bool ShieldBoosterButtonPressed()
	{	
		return powerUpController.AddShieldPowerUp(false);
	}

	public bool BombBoosterButtonPressed()
	{
		bool result = powerUpController.UseBombPowerUp(false);

		if (result)
		{
			bombUseCountInLevel++;
		}

		return result;
	}

	public bool ThunderboltBoosterButtonPressed()
	{
		bool result = powerUpController.UseThunderboltPowerUp();

		if (result)
		{
			ShowThunderboltConfirmPopup();
		}

		// Always false, so UseBooster charges nothing here; the Thunderbolt is charged only in
		// OnConfirmPopupOkButtonPressed after the player confirms.
		return false;
	}

	private void CancelThunderbolt()
	{
		// Undoes the pending selection and closes the popup; it runs on Cancel, on a slice, at
		// level complete or at game over.
		powerUpController.CancelThunderboltPowerUp();
		CloseThunderboltConfirmPopup();
	}

	public bool PowerSlashBoosterButtonPressed()
	{
		return powerUpController.UsePowerSlashPowerUp();
	}

	public bool DragonBreathBoosterButtonPressed()
    {
        bool result = powerUpController.UseDragonBreathPowerUp();
		
        if (result)
        {
			// The button stays off until a cloud or boss smoke event turns it on again.
			gameBoard.SetBoosterButtonEnabled(BoosterType.DragonBreath, false);
        }

        return result;
	}
	
	public bool UseExtraSlashBooster()
	{
		return UseExtraSlashBooster(false, Vector3.zero);
	}
	
	public bool UseExtraSlashPreBooster(Vector3 slashCounterPosition)
	{
		return UseExtraSlashBooster(true, slashCounterPosition);
	}
	
	private bool UseExtraSlashBooster(bool isPreBooster, Vector3 slashCounterPosition)
	{
		bool result = powerUpController.UseExtraSlashPowerUp(isPreBooster, slashCounterPosition);
		
		if (result)
		{
			BoosterUsed(BoosterType.ExtraSlash, 1);
		}
		
		return result;
	}	

	public bool UseExtraBambooPreBooster(Vector3 ribbonPosition)
	{
		bool result = powerUpController.UseExtraBambooPowerUp(ribbonPosition);
		
		if (result)
		{
			BoosterUsed(BoosterType.ExtraBamboo, 1);
		}
		
		return result;
	}

	private void ShowThunderboltConfirmPopup()
	{
		gameBoard.ShowConfirmPopup(BoosterType.Thunderbolt);

		// These subscriptions exist only while the popup is open; CloseThunderboltConfirmPopup
		// removes them on both the confirm and cancel paths.
		EventManager.OnShapeSliced += OnShapeSliced;
		EventManager.OnLevelComplete += CancelThunderbolt;
		EventManager.OnGameOver += CancelThunderbolt;
	}

	private void CloseThunderboltConfirmPopup()
	{
		gameBoard.CloseConfirmPopup();

		EventManager.OnShapeSliced -= OnShapeSliced;
		EventManager.OnLevelComplete -= CancelThunderbolt;
		EventManager.OnGameOver -= CancelThunderbolt;
	}

    private void ShowPurchasePopup(BoosterType type)
    {
		Popup popup = PopupManager.CreateBoosterBuyPopup(type, false, false);
		
		popup.Show();
    }

	/// <summary>
	/// Before boosters used, the inventory should be updated.
	/// </summary>
	private void BoosterUsed(BoosterType type, int amount)
    {
		// An amount of 0 skips the inventory, the server report and the level stats.
		if (amount == 0)
        {
            return;
		}

        InGameItem booster = dataManager.GetInGameItem(InGameItemKeys.GetBoosterKey(type));
        int value = booster.count;

        // decrese item amount
        value -= amount;
        // The count never goes below zero; a count of 0 minus 1 is stored as 0.
        if (value < 0)
        {
            value = 0;
        }

        dataManager.ChangeInGameItemCount(booster, value, true);
        gsManager.BoosterUsed(type.ToString(), amount);

		// log the data for level stats
		levelStats.BoosterUsed(type);
    }
	
	private void UpdateBombButton()
	{
		bool isBombEnabled = true;
		
		// A limit of 0 means unlimited; with a limit of 2 and 2 uses, the button turns off.
		// Otherwise the bomb also needs at least settingsBombNeededMinStarCount explodable stars.
		if((settingsMaxBombUseCountInLevel > 0) && (bombUseCountInLevel >= settingsMaxBombUseCountInLevel))
		{
			isBombEnabled = false;
		}
		else if(gameController.explodableStarCount < settingsBombNeededMinStarCount)
		{
			isBombEnabled = false;
		}
		
		gameBoard.SetBoosterButtonEnabled(BoosterType.Bomb, isBombEnabled);
	}
	
	private void UpdateThunderboltButton()
	{
		if(gameController.ironObjectCount > 0)
		{
			gameBoard.SetBoosterButtonEnabled(BoosterType.Thunderbolt, true);
		}
		else
		{
			gameBoard.SetBoosterButtonEnabled(BoosterType.Thunderbolt, false);
		}
	}
	
	private void UpdatePowerSlashButton()
	{
		// Power Slash stays off while it is the active booster, even if iron objects remain.
		if((gameController.ironObjectCount > 0) && (powerUpController.activeBooster != BoosterType.PowerSlash))
		{
			gameBoard.SetBoosterButtonEnabled(BoosterType.PowerSlash, true);
		}
		else
		{
			gameBoard.SetBoosterButtonEnabled(BoosterType.PowerSlash, false);
		}
	}
	
	private void UpdateShieldButton()
	{
		bool isShieldEnabled = true;

		// A limit of 0 means unlimited; with a limit of 1, one active shield turns the button off.
		if((settingsMaxShieldUseCountSameTime > 0) && (powerUpController.shieldCount >= settingsMaxShieldUseCountSameTime))
		{
			isShieldEnabled = false;
		}		
		
		gameBoard.SetBoosterButtonEnabled(BoosterType.Shield, isShieldEnabled);		
	}

    private void UpdateButtonsStatus()
    {
		//  set boosters enabled or disabled by rules.
		
        // bomb
        UpdateBombButton();

        // thunderbolt
		UpdateThunderboltButton();

		// power slash
		UpdatePowerSlashButton();

        // shield
		UpdateShieldButton();
		
		// wind booster should be available if user earned to use it.
		// this status should be set after gamecontroller initialized
		BoosterButton button = gameBoard.extraBoosterButton;
		
		// The extra slot is driven by the current cloud state only when it holds Dragon Breath.
		if(button.boosterType == BoosterType.DragonBreath)
		{
			button.SetBoosterEnabled(isCloundOnScreen);
		}
    }
	
	private void SetDragonBreathEnabled(bool enabled)
	{
		gameBoard.SetBoosterButtonEnabled(BoosterType.DragonBreath, enabled);		
	}

	#region Button Events
	public void OnBoosterButtonPressed(BoosterButton button)
	{
		BoosterType type = button.boosterType;

		InGameItem booster = dataManager.GetInGameItem(InGameItemKeys.GetBoosterKey(type));
		int value = booster.count;

		// Inventory is not checked in tutorial mode, so a tutorial booster works with a count of
		// 0.
		if ((value <= 0) && !isTutorialModeEnabled)
		{
			ShowPurchasePopup(type);
			// A purchase is remembered only if the button was enabled, so buying a booster that is
			// currently off does not trigger it later.
			willBoosterPurchase = (button.isBoosterEnabled) ? type: BoosterType.None;
		}
		else if (button.isBoosterEnabled)
		{
			// A disabled button with stock left does nothing.
			UseBooster(type, isTutorialModeEnabled);
		}
	}

	public void OnConfirmPopupOkButtonPressed(BoosterType boosterType)
	{
		if (boosterType == BoosterType.Thunderbolt)
		{
			powerUpController.ConfirmThunderboltPowerUpSelection();
			// The inventory is charged here and not in UseBooster, because the thunderbolt press
			// returns false.
			BoosterUsed(BoosterType.Thunderbolt, 1);
			CloseThunderboltConfirmPopup();			
		}
	}

	public void OnConfirmPopupCancelButtonPressed(BoosterType type)
	{
		if (type == BoosterType.Thunderbolt)
		{
			CancelThunderbolt();
		}
	}
	#endregion

	#region Event Handlers
	private void OnGameReady()
	{
		UpdateButtonsStatus();
	}
	
	private void OnExplodableStarCountChanged()
	{
		UpdateBombButton();
	}
	
	private void OnIronObjectCountChanged()
	{
		UpdateThunderboltButton();
		UpdatePowerSlashButton();
	}
	
	private void OnCloudEnterScreen()
	{
		// The cloud state is recorded even before the wind tutorial is done, so
		// UpdateButtonsStatus can use it later.
		isCloundOnScreen = true;

        // booster status changed only if wind tutorial completed
		if (isWindTutorialCompleted)
		{
			SetDragonBreathEnabled(true);
		}
	}
	
	private void OnCloudExitScreen()
	{
		isCloundOnScreen = false;
		
		// disable wind booster because all clouds will exit screen
		SetDragonBreathEnabled(false);
	}
	
	private void OnBossSmokeStart()
	{
		if(isSmokeBombTutorialCompleted)
		{
			SetDragonBreathEnabled(true);
		}
	}
	
	private void OnBossSmokeEnd()
	{
		SetDragonBreathEnabled(false);
	}
	
	public void OnPowerSlashPowerUpStart()
	{
		gameBoard.SetBoosterButtonEnabled(BoosterType.PowerSlash, false);		
	}

	public void OnPowerSlashPowerUpDidFinished()
	{
		gameBoard.SetBoosterButtonEnabled(BoosterType.PowerSlash, true);		
	}

	private void OnShapeSliced(float slicePercentage)
	{
		CancelThunderbolt();
	}

	private void OnInGameItemChanged(InGameItem item)
	{
		if(willBoosterPurchase != BoosterType.None)
		{
			// Only a change to the item of the pending booster marks the purchase as completed.
			if(InGameItemKeys.GetBoosterKey(willBoosterPurchase) == item.settings.key)
			{
				willBoosterPurchaseOk = true;
			}
		}
    }
	
	private void OnShieldCountChanged(int count)
	{
		UpdateShieldButton();
	}
    
	private void OnPopupLayerInvisible()
	{
		// The bought booster is used once the purchase popup layer is gone, and the pending state
		// is then cleared so it runs a single time.
		if (willBoosterPurchaseOk && willBoosterPurchase != BoosterType.None)
		{
        	UseBooster(willBoosterPurchase, isTutorialModeEnabled);

        	willBoosterPurchaseOk = false;
        	willBoosterPurchase = BoosterType.None;
		}
	}

	private void OnTutorialStart(TutorialType tutorialType)
	{
	}
	
	private void OnTutorialComplete(TutorialType tutorialType)
	{
		if(tutorialType == TutorialType.Cloud)
		{
			isWindTutorialCompleted = true;
		}
		else if (tutorialType == TutorialType.SmokeBomb)
		{
			isSmokeBombTutorialCompleted = true;
		}
	}
	
	private void OnTutorialActionStart(TutorialAction action)
	{		
		if(action.type == TutorialAction.TutorialActionType.Booster)
		{
			TutorialBoosterAction boosterAction = (TutorialBoosterAction)action;
			
			// Lets OnBoosterButtonPressed skip the stock check and UseBooster skip the charge
			// until the tutorial action ends.
			isTutorialModeEnabled = true;
			
			// enabled here is this component's own Behaviour.enabled flag.
			gameBoard.SetBoosterButtonEnabled(boosterAction.boosterType, enabled);
		}
	}
	
	private void OnTutorialActionEnd(TutorialAction action)
	{
		isTutorialModeEnabled = false;
    }
	#endregion
	#region Basic Events
    private void OnReset()
    {
        // The bomb limit applies per level, so the count starts again from 0 on each reset.
        bombUseCountInLevel = 0;
		
		// remove invisible popup from screen
		gameBoard.CloseConfirmPopup();
		
        UpdateButtonsStatus();

        willBoosterPurchase = BoosterType.None;
        willBoosterPurchaseOk = false;
    }
	#endregion

	#region Mono Behaviour
    private void OnEnable()
    {
        // register events
        EventManager.OnGameReady += OnGameReady;
        EventManager.OnGameLateReset += OnReset;
		
		EventManager.OnExplodableStarCountChanged += OnExplodableStarCountChanged;
		EventManager.OnIronObjectCountChanged += OnIronObjectCountChanged;
		
		EventManager.OnCloudEnterScreen += OnCloudEnterScreen;
		EventManager.OnCloudExitScreen += OnCloudExitScreen;
		
		EventManager.OnBossSmokeStart += OnBossSmokeStart;
		EventManager.OnBossSmokeEnd += OnBossSmokeEnd;

        EventManager.OnInGameItemChanged += OnInGameItemChanged;
		
		EventManager.OnShieldCountChanged += OnShieldCountChanged;
		
		EventManager.OnPopupLayerInvisible += OnPopupLayerInvisible;
		
		EventManager.OnTutorialStart += OnTutorialStart;
		EventManager.OnTutorialComplete += OnTutorialComplete;
		EventManager.OnTutorialActionStart += OnTutorialActionStart;
		EventManager.OnTutorialActionEnd += OnTutorialActionEnd;
    }

    private void OnDisable()
    {
        // Both OnDisable and OnDestroy unregister; removing a handler that is not subscribed has
        // no effect on a C# event.
        UnregisterEvents();
    }

    private void OnDestroy()
    {
        UnregisterEvents();
	}

    private void UnregisterEvents()
    {
        // unregister events
        EventManager.OnGameReady -= OnGameReady;
		
        EventManager.OnGameLateReset -= OnReset;
		
		EventManager.OnExplodableStarCountChanged -= OnExplodableStarCountChanged;
		EventManager.OnIronObjectCountChanged -= OnIronObjectCountChanged;
		
		EventManager.OnCloudEnterScreen -= OnCloudEnterScreen;
		EventManager.OnCloudExitScreen -= OnCloudExitScreen;

		EventManager.OnBossSmokeStart -= OnBossSmokeStart;
		EventManager.OnBossSmokeEnd -= OnBossSmokeEnd;
		
		EventManager.OnInGameItemChanged -= OnInGameItemChanged;

		EventManager.OnShieldCountChanged -= OnShieldCountChanged;
		
		EventManager.OnPopupLayerInvisible -= OnPopupLayerInvisible;

		EventManager.OnTutorialStart -= OnTutorialStart;
		EventManager.OnTutorialComplete -= OnTutorialComplete;
		EventManager.OnTutorialActionStart -= OnTutorialActionStart;
		EventManager.OnTutorialActionEnd -= OnTutorialActionEnd;
    }
	#endregion
}
