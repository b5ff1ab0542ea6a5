/*
 * Places the pause button, the energy button and the booster buttons in one row scaled to the
 * screen width, and decides which of them accept input. Booster types fill empty slots in list
 * order. Counts and refill timers follow OnInGameItemChanged. A booster press and release on the
 * same type goes to BoosterController. The confirm popup is created on demand and destroyed each
 * time it reports being invisible. The tutorial start and complete events switch tutorial mode,
 * and booster tutorial actions set boosterTutorialType. Both of these change how SetButtonsActive
 * applies states. A booster action can also raise a zero count to 1 and listen to popup-layer
 * events until it ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameBoard : MonoBehaviour {
	
	[Header("Linked Objects")]
	public BoosterController boosterCtrl;
	public GameBoardButton pauseButton;
	public EnergyButton energyButton;
	public List<BoosterButton> boosterButtons;
	public SpriteRenderer boardBg;
	
	[Header("Prefabs")]
	public GameObject confirmPopupPrefab;
	
	GameController gameController;
	DataManager dataManager;
	
	BoosterType pressedBoosterButton;
	
	BoosterConfirmPopup confirmPopup;
	
	/// <summary>
	/// Set by InitBoard, and passed as the width to the confirm popup's Init.
	/// </summary>
	Vector2 _size = Vector2.zero;
	public BoosterButton extraBoosterButton {
		// Returns the fifth list entry, so the list needs at least five buttons.
		get { return boosterButtons[4]; }
	}
	
	public Vector2 size { get{ return _size; } }
	
	bool isTutorialModeEnabled;
	BoosterType boosterTutorialType;
	bool boosterCountIncreasedForTutorial;
	
	static Dictionary<string, int> sn;
	
	#region Init
	
	void Awake() {
		
		dataManager = DataManager.Instance;
	}
	
	/// <summary>
	/// Must run before the pause button is handled, because On_ButtonUp sends its message to
	/// gameController.
	/// </summary>
	public void Init(GameController controller) {
		
		gameController = controller;
		
		InitBoard ();
	}
	
	void InitBoard() {
		
		float screenWidth = Device.orthoScreenWidth;
		float screenHeight = Device.orthoScreenHeight;
		
		// Widths here are in hundredths of a world unit. For example, an ortho width of 5.625
		// gives 562.5, and 562.5 × 0.140625 / 95 gives a scale of about 0.833, below the 1.075
		// cap.
		float boardWidth = screenWidth * 100f;
		float buttonWidth = 95f;
		float spacingExtra = 45f;
		float maxScaleFactor = 1.075f;
		float oneSlashButtonMarginFactor = 0.2f;
		
		float wideness = 0.140625f;
		
		float scaleFactor = Mathf.Min(boardWidth * wideness / buttonWidth, maxScaleFactor);
		
		// At scale 0.833, buttonSize is about 0.791 and spacingExtraSize is about 0.375.
		float buttonSize = (buttonWidth * scaleFactor) / 100f;
		float spacingExtraSize =  (spacingExtra * scaleFactor) / 100f;
		
		int numberOfButtons = boosterButtons.Count + 1;
		
		float buttonTotalWidth = buttonSize * numberOfButtons + spacingExtraSize;
		
		float buttonMargin = 0f;
		// Spreads the leftover width over numberOfButtons + 2 gaps. With 5 boosters and the
		// numbers above, the total is 6 × 0.791 + 0.375 = 5.121, so the margin is (5.625 - 5.121)
		// / 8 ≈ 0.063. A margin above 0.2 is capped, and the remaining width is split evenly
		// between the two ends.
		float maxMargin = (screenWidth - buttonTotalWidth) / (numberOfButtons + 2);
		
		if (oneSlashButtonMarginFactor > 0f && maxMargin > oneSlashButtonMarginFactor) {
			
			maxMargin = oneSlashButtonMarginFactor;
			buttonMargin = screenWidth - (buttonTotalWidth + maxMargin * numberOfButtons);
			buttonMargin *= 0.5f;
			
		} else {
			
			buttonMargin = maxMargin;
		}
		
		// Lifts the row by half the extra height a scale above 1 adds. For example, 1.075 gives
		// 0.075 × 95 / 200 ≈ 0.036, and a scale below 1 lowers it.
		float offsetY = (scaleFactor-1f) * buttonWidth / 200f;
		
		float position = 0f;
		position = -(screenWidth*0.5f) + buttonMargin + spacingExtraSize*0.5f;
		
		Vector3 buttonPos = pauseButton.transform.localPosition;
		buttonPos.x = position;
		buttonPos.y += offsetY;
		pauseButton.SetPostionAndScale(buttonPos, scaleFactor);
		
		// The step from the pause button to the energy button combines half the extra spacing,
		// half a button and one margin.
		position += (spacingExtraSize*0.5f + buttonSize*0.5f + maxMargin);
		
		buttonPos = energyButton.transform.localPosition;
		buttonPos.x = position;
		buttonPos.y += offsetY;
		energyButton.SetPostionAndScale(buttonPos, scaleFactor);
		
		foreach(BoosterButton button in boosterButtons) {
			
			// Each booster button sits one button width plus one margin to the right of the
			// previous button.
			position += (buttonSize + maxMargin);
			
			buttonPos = button.transform.localPosition;
			buttonPos.x = position;
			buttonPos.y += offsetY;
			button.SetPostionAndScale(buttonPos, scaleFactor);
		}
		
		Transform boardTransform = boardBg.transform;
		Vector2 size = boardBg.bounds.size;
		
		// The background is stretched horizontally when it is narrower than the screen, and never
		// shrunk.
		if (size.x < screenWidth) {
			boardTransform.localScale = new Vector3(screenWidth / size.x, 1f, 1f);
		}
		
		buttonPos = boardTransform.localPosition;
		buttonPos.y += offsetY;
		boardTransform.localPosition = buttonPos;
		
		// The width covers the buttons, the extra spacing and one margin per button. The height
		// adds half the screen height, the energy button's world y and half a button height
		// (0.475).
		_size.x = buttonTotalWidth + maxMargin * numberOfButtons;
		_size.y = screenHeight*0.5f + energyButton.transform.position.y + buttonWidth/200;
	}
	
	void On_ButtonUp(Button button) {
		
		switch (button.buttonName) {
			
			case "Pause": gameController.SendMessage("OnPauseButtonPressed");
				break;
		}
	}
	
	#endregion
	
	#region Booster buttons
	
	public void SetBoosterButtons(List<BoosterType> boosters, BoosterType unlockedBooster) {
		
		// The unlocked booster is left out, so this call does not place it.
		foreach(BoosterType type in boosters) {
			if (type != unlockedBooster) {
				AddBoosterButton(type, false);
			}
		}
	}
	
	public void AddBoosterButton(BoosterType type, bool withUnlockAnimation = false) {
		
		// Takes the first empty slot. When no slot is empty, the booster is not shown.
		foreach(BoosterButton button in boosterButtons) {
			if (button.boosterType == BoosterType.None) {
				SetBoosterButton(button, type);
				
				if (withUnlockAnimation) {
					button.ShowUnlockAnim();
				}
				
				return;
			}
		}
	}
	
	void SetBoosterButton(BoosterButton button, BoosterType type) {
		
		button.SetBoosterType(type);
		
		if (type != BoosterType.None) {
			
			InGameItem item = dataManager.GetInGameItem(InGameItemKeys.GetBoosterKey(type));
			
			int count = item.count;
			
			// When the count is zero or less, the amount FillInGameItem returns is added before
			// display.
			if (count <= 0) {
				count += dataManager.FillInGameItem(item);
			}
			
			button.SetCount(count);
			
			InGameItemTimeCost timeCost = item.settings.timeCost;
			
			// A timer starts only if the count is still empty after the fill and auto-fill is on.
			if (count <= 0 && timeCost.autoFillEnabled) {
				button.StartTimer(item.fillStartTime, timeCost.amount);
			}
		}
	}
	
	#endregion
	
	#region Interaction & Visibility
	
	BoosterButton GetBoosterButton(BoosterType type) {
		
		foreach(BoosterButton button in boosterButtons) {
			if (button.boosterType == type) {
				return button;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Outside tutorial mode, every button takes isActive. In tutorial mode, ignoreTutorialAction
	/// picks between popup-driven rules and tutorial start/end rules.
	/// </summary>
	void SetButtonsActive(bool isActive, bool ignoreTutorialAction) {
		
		if (!isTutorialModeEnabled) {
			
			foreach (BoosterButton button in boosterButtons) {
				button.isActive = isActive;
			}
			
			energyButton.isActive = isActive;
			
			SetPauseButtonActive(isActive);
			
		}
		else { //tutorial mode
			
			// isTutorialModeEnabled is always true here, so only the type decides.
			bool boosterTutorial = isTutorialModeEnabled && boosterTutorialType != BoosterType.None;
			
			foreach (BoosterButton button in boosterButtons) {
				
				if (!boosterTutorial) {
					button.isActive = isActive;
				}
				else {
					
					// Popup-driven calls enable just the tutorial's booster and can disable every
					// booster. Tutorial start/end calls can enable every booster, and when
					// disabling they keep only the tutorial's booster active.
					if (ignoreTutorialAction) {
						
						if (isActive) {
							
							button.isActive = boosterTutorialType == button.boosterType;
							
						} else {
							button.isActive = false;
						}
					}
					else {
						
						if (isActive) {
							button.isActive = true;
						}
						else {
							button.isActive = boosterTutorialType == button.boosterType;
						}
					}
				}
			}
			
			// For popup-driven calls, energy is kept off and pause follows isActive. For tutorial
			// start/end calls, energy follows isActive and pause stays on.
			if (ignoreTutorialAction) {
				energyButton.isActive = false;
			}
			else {
				energyButton.isActive = isActive;
			}
			
			if (ignoreTutorialAction) {
				SetPauseButtonActive(isActive);
			}
			else {
				SetPauseButtonActive(true);
			}
		}
	}
	
	public void SetInteractionEnabled(bool enabled) {
		SetInteractionEnabled(enabled, true);
	}
	
	void SetInteractionEnabled(bool enabled, bool ignoreTutorialAction) {
		
		SetButtonsActive(enabled, ignoreTutorialAction);
		
		if (confirmPopup != null) {
			confirmPopup.SetInputEnabled(enabled);
		}
	}
	
	public void SetBoosterButtonActive(BoosterType type, bool isActive) {
		
		BoosterButton button = GetBoosterButton(type);
		
		if (button != null) {
			button.isActive = isActive;
		}
	}
	
	public void SetBoosterButtonEnabled(BoosterType type, bool enabled) {
		
		BoosterButton button = GetBoosterButton(type);
		
		if (button != null) {
			button.SetBoosterEnabled(enabled);
		}
	}
	
	public bool isPauseButtonActive { get{ return pauseButton.isActive; } }
	
	public void SetPauseButtonActive(bool isActive) {
		
		pauseButton.isActive = isActive;
	}
	
	#endregion
	
	#region Booster confirm popup
	
	void OnInGameItemChanged(InGameItem item) {
		
		BoosterType boosterType = InGameItemKeys.GetBoosterType(item.settings.key);
		
		if (boosterType == BoosterType.None) {
			return;
		}
		
		BoosterButton button = GetBoosterButton(boosterType);
		
		if (button == null) {
			return;
		}
		
		int count = item.count;
		button.SetCount(count);
		
		InGameItemTimeCost timeCost = item.settings.timeCost;
		
		// The timer starts only at exactly zero. Any other count stops a running timer.
		if (count == 0 && timeCost.autoFillEnabled) {
			button.StartTimer(item.fillStartTime, timeCost.amount);
		} else if (button.isTimerRunning) {
			button.StopTimer();
		}
	}
	
	public void ShowConfirmPopup(BoosterType type) {
		
		if (confirmPopup == null) {
			
			// Created lazily, parented to the board at a fixed local offset, and given the board
			// width from InitBoard.
			confirmPopup = GameObject.Instantiate(confirmPopupPrefab).GetComponent<BoosterConfirmPopup>();
			confirmPopup.transform.parent = this.transform;
			confirmPopup.transform.localPosition = new Vector3(0f, -5.42f, 0f);
			
			confirmPopup.Init(this, _size.x);
		}
		
		confirmPopup.Show(type);
	}
	
	public void CloseConfirmPopup() {
		
		// Does nothing when no popup exists.
		if (confirmPopup == null) return;
		confirmPopup.Hide();
	}
	
	void OnConfirmPopupWillVisible() {
		
		SetButtonsActive(false, true);
	}
	
	void OnConfirmPopupInvisible() {
		
		SetButtonsActive(true, true);
		
		// The popup is destroyed every time it hides, and the next ShowConfirmPopup builds a fresh
		// one.
		Destroy(confirmPopup.gameObject);
		confirmPopup = null;
	}
	
	void OnBoosterButtonDown(BoosterButton button) {
		
		pressedBoosterButton = button.boosterType;
	}
	
	void OnBoosterButtonUp(BoosterButton button) {
		
		BoosterType type = button.boosterType;
		
		// A release counts only for the type that was pressed. Resetting to None stops a second
		// release from repeating the action.
		if (type == BoosterType.None || type != pressedBoosterButton) {
			return;
		}
		
		pressedBoosterButton = BoosterType.None;
		
		boosterCtrl.OnBoosterButtonPressed(button);
	}
	
	public void OnConfirmPopupOkButtonPressed(BoosterType boosterType) {
		
		boosterCtrl.OnConfirmPopupOkButtonPressed(boosterType);
	}
	
	public void OnConfirmPopupCancelButtonPressed(BoosterType boosterType) {
		
		boosterCtrl.OnConfirmPopupCancelButtonPressed(boosterType);
	}
	
	#endregion
	
	#region Tutorial
	
	void OnTutorialStart(TutorialType type) {
		
		isTutorialModeEnabled = true;
		
		// At tutorial start with no booster action, every booster and the energy button go off
		// while pause stays on.
		SetInteractionEnabled(false, false);
	}
	
	void OnTutorialComplete(TutorialType type) {
		
		isTutorialModeEnabled = false;
		
		SetInteractionEnabled(true, false);
	}
	
	void OnTutorialActionStart(TutorialAction action) {
		
		if (action.type == TutorialAction.TutorialActionType.Booster) {
			
			boosterTutorialType = ((TutorialBoosterAction)action).boosterType;
			
			SetBoosterButtonActive(boosterTutorialType, true);
			
			BoosterButton button = GetBoosterButton(boosterTutorialType);
			
			// A zero count is raised to 1, and the flag makes OnTutorialActionEnd subtract it
			// exactly once.
			if (button.count == 0) {
				button.count++;
				boosterCountIncreasedForTutorial = true;
			}
			
			// Subscribed only for the length of a booster action and removed in
			// OnTutorialActionEnd; UnregisterEvents also removes these two and OnEnable restores them.
			EventManager.OnPopupLayerVisible += OnPopupLayerVisible;
			EventManager.OnPopupLayerInvisible += OnPopupLayerInvisible;
			
		}
	}
	
	void OnTutorialActionEnd(TutorialAction action) {
		
		if (action.type == TutorialAction.TutorialActionType.Booster) {
			
			BoosterType boosterType = ((TutorialBoosterAction)action).boosterType;
			
			SetBoosterButtonActive(boosterType, false);
			
			BoosterButton button = GetBoosterButton(boosterType);
			
			if (boosterCountIncreasedForTutorial) {
				button.count--;
				boosterCountIncreasedForTutorial = false;
			}
			
			boosterTutorialType = BoosterType.None;
			
			EventManager.OnPopupLayerVisible -= OnPopupLayerVisible;
			EventManager.OnPopupLayerInvisible -= OnPopupLayerInvisible;
			
		}
	}
	
	public void OnBoosterTutorialStart(TutorialBoosterAction action) {
		
		BoosterButton button = GetBoosterButton(action.boosterType);
		
		if (button != null) {
			// Hands the action the button's world position as a 2D point, together with the value
			// 1.75.
			action.SetProperties((Vector2)button.transform.position, 1.75f);
		}
	}
	
	void OnPopupLayerVisible() {
		SetInteractionEnabled(false, true);
	}
	
	void OnPopupLayerInvisible() {
		SetInteractionEnabled(true, true);
	}
	
	#endregion
	
	#region Unregister Events
	
	void OnEnable() {
		
		EventManager.OnInGameItemChanged += OnInGameItemChanged;
		
		EventManager.OnTutorialStart += OnTutorialStart;
		EventManager.OnTutorialComplete += OnTutorialComplete;
		
		EventManager.OnTutorialActionStart += OnTutorialActionStart;
		EventManager.OnTutorialActionEnd += OnTutorialActionEnd;
		
		BoosterConfirmPopup.OnPopupWillVisible += OnConfirmPopupWillVisible;
		BoosterConfirmPopup.OnPopupInvisible += OnConfirmPopupInvisible;
		
		// Re-enabling during a booster action resubscribes the two popup-layer handlers that
		// UnregisterEvents removed.
		if (isTutorialModeEnabled && boosterTutorialType != BoosterType.None) {
			EventManager.OnPopupLayerVisible += OnPopupLayerVisible;
			EventManager.OnPopupLayerInvisible += OnPopupLayerInvisible;
		}
	}
	
	void OnDisable() {
		UnregisterEvents();
	}
	
	void OnDestroy() {
		UnregisterEvents();
	}
	
	void UnregisterEvents() {
		
		EventManager.OnInGameItemChanged -= OnInGameItemChanged;
		
		EventManager.OnTutorialStart -= OnTutorialStart;
		EventManager.OnTutorialComplete -= OnTutorialComplete;
		
		EventManager.OnTutorialActionStart -= OnTutorialActionStart;
		EventManager.OnTutorialActionEnd -= OnTutorialActionEnd;
		
		BoosterConfirmPopup.OnPopupWillVisible -= OnConfirmPopupWillVisible;
		BoosterConfirmPopup.OnPopupInvisible -= OnConfirmPopupInvisible;
		
		// Removing a handler that is not subscribed has no effect on a C# event, so this is
		// harmless outside booster actions.
		EventManager.OnPopupLayerVisible -= OnPopupLayerVisible;
		EventManager.OnPopupLayerInvisible -= OnPopupLayerInvisible;
	}
	
	#endregion
}
