/*
 * Fills the level-start popup for one level. Init reads the level's data and the player's progress
 * from DataManager, sets the localized texts and hands the level to the showcase. It then lights
 * the earned stars, lays out the requirement items and the pre-booster buttons, and starts looping
 * star pulses. Requirement items and booster buttons are created under their containers and
 * centred in a row by the same width-plus-gap layout. The preBoosterButtons list is the shared
 * state: SetPreBoosters fills it, and item-change events, button-status changes and lookups by
 * booster type all read it.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using iSlash;
using TMPro;

public class LevelStartPopupContent : PopupContent {
    private DataManager dataManager;
	private AssetManager assetManager;
	private int level;
	private GameMode gameMode;
    [Header("Linked Objects")]
    public GameObject[] stars;
    public GameObject[] starContainers;
	
	[Space(5)]
	public LevelStartShowcase showcase;
    public Transform reqContainer;
    public Transform boosterContainer;
    public TextMeshPro boosterLabel;
    public StandardButton btnPlay;

    [Header("Prefabs")]
	public GameObject reqItemPrefab;
	public GameObject reqTextPrefab;
	public GameObject boosterBtnPrefab;
	public GameObject boosterBtnBgPrefab;
	
	[Header("Sprites")]
	public Sprite reqSpriteBamboo;
	public Sprite reqSpriteBlade;

    private List<PreBoosterButton> preBoosterButtons = new List<PreBoosterButton>();
    /// <summary>
    /// Total slots in the booster row. Shield plus at most two extras plus the capped regular
    /// boosters never pass 3, and None fillers pad up to it, so the row ends up with exactly three
    /// buttons.
    /// </summary>
    private int maxPreBoosterCount = 3;
    /// <summary>
    /// When true, buttons whose item has a soft-coin special cost switch to soft-coin display, and
    /// the buy popup is asked to use the special offer.
    /// </summary>
    private bool useSpecialOfferForPreBoosters = true;
    /// <summary>
    /// Regular boosters tried for the free slots, in this order, until the slots are used up.
    /// </summary>
    private static readonly BoosterType[] preBoosterDisplayOrder = new BoosterType[]{BoosterType.Bomb, BoosterType.Thunderbolt, BoosterType.PowerSlash};
    /// <summary>
    /// Extras that get slots before the regular boosters. ExtraSlash is skipped when the level has
    /// no slash target, and ExtraBamboo is skipped on boss levels.
    /// </summary>
    private static readonly BoosterType[] specialPreBoosterDisplayOrder = new BoosterType[]{BoosterType.ExtraSlash, BoosterType.ExtraBamboo};
    
	private void Awake() {
		// Looked up once per popup; the showcase needs it in Init, so Init relies on Awake having
		// run first.
		assetManager = (AssetManager) FindObjectOfType(typeof(AssetManager));
	}
	
	public void Init(int levelNumber) {
        dataManager = DataManager.Instance;
        LevelData levelData = dataManager.GetLevelData(levelNumber);
        LevelProgressData levelProgress = dataManager.GetUserLevelProgress(levelNumber);
        
		level = levelNumber;
		gameMode = levelData.settings.gameMode;
		
		// The LEVEL_X term is used as a format string, with the level number filling {0}.
		popup.SetTitleText(string.Format(I2.Loc.LocalizationManager.GetTermTranslation("GAMEPLAY/LEVEL_X"), levelNumber));
        boosterLabel.text = I2.Loc.LocalizationManager.GetTermTranslation("LEVEL_START/SELECT_BOOSTER");
        btnPlay.text = I2.Loc.LocalizationManager.GetTermTranslation("BUTTON/PLAY");

		showcase.Init(levelData, assetManager);
        
		// The stored star count must not exceed stars.Length, or SetLevelStars indexes past the
		// array.
		SetLevelStars(levelProgress.stars);
		SetRequirements(levelData);
		SetPreBoosters(levelData);

        PlayStarIdleAnimation();
	}
	
	/// <summary>
	/// Only switches stars on; entries from count upward keep whatever state the prefab gave them.
	/// </summary>
	private void SetLevelStars(int count) {
		for (int i = 0; i < count; i++) {
			stars[i].SetActive(true);
		}
	}
	
	/// <summary>
	/// Builds up to two requirement items: a bamboo share for Standard levels, and a slash target
	/// when one is set for the current LevelMode. If neither applies on a Boss level, a single
	/// beat-the-boss label is shown instead.
	/// </summary>
	private void SetRequirements(LevelData levelData) {
		LevelSettings levelSettings = levelData.settings;
		
		List<LevelStartReqItem> reqItems = new List<LevelStartReqItem>();
		
		if (levelSettings.gameMode == GameMode.Standard) {
			
			// The shown percentage is the complement of targetPercent: 0.25 gives (1 - 0.25) * 100
			// = 75, and the int cast truncates, so 0.125 gives 87 rather than 87.5.
			float percent = (1 - levelSettings.targetPercent) * 100;
			LevelStartReqItem item = AddRequirementItem(reqSpriteBamboo, string.Format(I2.Loc.LocalizationManager.GetTermTranslation("LEVEL_START/X_PERCENT_BAMBOO"), ((int) percent).ToString()));
			reqItems.Add(item);
		}
		
		// Casual mode reads targetSlash and every other LevelMode reads targetSlashInNinjaMode; a
		// value of 0 adds no blade item.
		int targetSlash = dataManager.currentLevelMode == LevelMode.Casual ? levelSettings.targetSlash : levelSettings.targetSlashInNinjaMode;
		if (targetSlash > 0) {
			// The leading size tag is TextMeshPro rich text that puts a smaller space between the
			// icon and the number.
			LevelStartReqItem item = AddRequirementItem(reqSpriteBlade, "<size=-1.5> </size>" + targetSlash);
			reqItems.Add(item);
		}
		
		int reqCount = reqItems.Count;
		if (reqCount > 0) {
			Vector3 position = Vector3.zero;
			if (reqCount == 1) {
				reqItems[0].transform.localPosition = position;
			}
			else {
				// Centres the row on the container. With widths 1.0 and 1.5 and a 0.4 gap, the
				// total is 2.9, so x starts at -1.45; the first centre lands at -0.95 and the
				// second at -1.45 + 1.0 + 0.4 + 0.75 = 0.7.
				float itemSpace = 0.4f;
				float totalWidth = 0;
				float[] widths = new float[reqCount];
				for (int i = 0; i < reqCount; i++) {
					float width = reqItems[i].GetSize().x;
					widths[i] = width;
					totalWidth += width;
				}
				
				totalWidth = totalWidth + (reqCount - 1) * itemSpace;
				position.x = -totalWidth * 0.5f;
				
				for (int i = 0; i < reqCount; i++) {
					float halfWidth = widths[i] * 0.5f;
					position.x += halfWidth;
					if (i > 0) position.x += itemSpace;
					reqItems[i].transform.localPosition = position;
					position.x += halfWidth;
				}
			}
		}
		else if (levelSettings.gameMode == GameMode.Boss) {
			GameObject obj = GameObject.Instantiate(reqTextPrefab);
			// Assigning parent keeps the world position, so localPosition is set afterwards to put
			// the label at the container's origin.
			obj.transform.parent = reqContainer;
			obj.transform.localPosition = Vector3.zero;
			TextMeshPro label = obj.GetComponent<TextMeshPro>();
			label.text = I2.Loc.LocalizationManager.GetTermTranslation("LEVEL_START/BEAT_THE_BOSS");
		}
	}
	
	/// <summary>
	/// Leaves the item where parenting put it; SetRequirements positions all items together because
	/// the layout needs every width first.
	/// </summary>
	private LevelStartReqItem AddRequirementItem(Sprite sprite, string text) {
		GameObject obj = GameObject.Instantiate(reqItemPrefab);
		obj.transform.parent = reqContainer;
		LevelStartReqItem item = obj.GetComponent<LevelStartReqItem>();
		
		item.Init(sprite, text);
		return item;
	}
	
	/// <summary>
	/// Slot order is Shield, then regular boosters, then extras, then None fillers. The extras are
	/// picked first only so their count can be taken off the free slots.
	/// </summary>
	private void SetPreBoosters(LevelData levelData) {
		LevelSettings levelSettings = levelData.settings;
        
        // Shield always on top
		AddPreBoosterButton(BoosterType.Shield);

        List<BoosterType> specialBoostersToBeAdded = new List<BoosterType>();
        foreach (BoosterType type in specialPreBoosterDisplayOrder)
        {
            if (type == BoosterType.ExtraSlash)
            {
                int targetSlash = dataManager.currentLevelMode == LevelMode.Casual ? levelSettings.targetSlash : levelSettings.targetSlashInNinjaMode;
                if (targetSlash == 0)
                {
                    continue;
                }
            }
            else if (type == BoosterType.ExtraBamboo && levelSettings.gameMode == GameMode.Boss)
            {
                continue;
            }

            if (dataManager.IsPreBoosterUnlocked(type))
            {
                specialBoostersToBeAdded.Add(type);
            }
        }
		
        // Free slots for regular boosters: one extra unlocked gives 3 - 1 - 1 = 1, and both give
        // 0, which skips the regular loop.
        int boostersLeftToBeDisplayed = maxPreBoosterCount - specialBoostersToBeAdded.Count - 1;
		if (boostersLeftToBeDisplayed > 0)
		{
	        foreach (BoosterType type in preBoosterDisplayOrder)
	        {
                if (dataManager.IsPreBoosterUnlocked(type))
                {
                    // A regular booster is offered only when it is unlocked and the player holds
                    // none of it; the count check after the add stops once the free slots are
                    // filled.
                    if (dataManager.GetInGameItem(InGameItemKeys.GetBoosterKey(type)).count == 0)
                    {
                        AddPreBoosterButton(type);
                        
                        // The Shield button is already in the list.
                        if (preBoosterButtons.Count - 1 == boostersLeftToBeDisplayed)
                        {
                            break;
                        }
                    }
                }
	        }
		}

        foreach (BoosterType type in specialBoostersToBeAdded)
        {
            AddPreBoosterButton(type);
        }

		// Fill remaining slots with dummy stuff
        for (int i = preBoosterButtons.Count; i < maxPreBoosterCount; i++)
		{
			// None fillers get no item data and no press callback, so they only fill the row.
			AddPreBoosterButton(BoosterType.None);
		}
		
		// Set positions
		Vector3 position = new Vector3(0, -1.0f, -0.2f);

		// Same centring as the requirement row but using each button's size; y -1.0 and z -0.2
		// apply to the whole row.
		int btnCount = preBoosterButtons.Count;
		if (btnCount == 1) {
			preBoosterButtons[0].transform.localPosition = position;
		}
		else if (btnCount > 1) {
			float itemSpace = 0.4f;
			float totalWidth = 0;
			float[] widths = new float[btnCount];
			for (int i = 0; i < btnCount; i++) {
				float width = preBoosterButtons[i].size.x;
				widths[i] = width;
				totalWidth += width;
			}
			
			totalWidth = totalWidth + (btnCount - 1) * itemSpace;
			position.x = -totalWidth * 0.5f;
			
			for (int i = 0; i < btnCount; i++) {
				float halfWidth = widths[i] * 0.5f;
				position.x += halfWidth;
				if (i > 0) position.x += itemSpace;
				preBoosterButtons[i].transform.localPosition = position;
				position.x += halfWidth;
			}
		}
		
		// Add booster button background
		for (int i = 0; i < btnCount; i++) {
			// One background per button, placed at the button's x and y but at z -0.1, between the
			// container plane and the buttons at -0.2.
			GameObject bgObj = GameObject.Instantiate(boosterBtnBgPrefab);
			bgObj.transform.parent = boosterContainer;
			
			Vector3 bgPosition = preBoosterButtons[i].transform.localPosition;
			bgPosition.z = -0.1f;
			bgObj.transform.localPosition = bgPosition;
		}
	}
	
    private PreBoosterButton AddPreBoosterButton(BoosterType type) {
		GameObject obj = GameObject.Instantiate(boosterBtnPrefab);
		obj.transform.parent = boosterContainer;
        // Temporary spot; SetPreBoosters moves every button once the row is laid out.
        obj.transform.localPosition = new Vector3(0, -0.8f, -0.1f);
        
        PreBoosterButton btn = obj.GetComponent<PreBoosterButton>();
        btn.SetBoosterType(type);

        // Skipped for None fillers, which have no InGameItem to look up.
        if (type != BoosterType.None)
        {
            InGameItem item = dataManager.GetInGameItem(InGameItemKeys.GetBoosterKey(type));
            if (useSpecialOfferForPreBoosters && item.settings.specialCost.coinType == CoinType.Soft)
            {
                btn.UseSoftCoin(true);
            }
            btn.count = item.count;
        
            // Presses are routed by method name to OnPreBoosterButtonUp on this object, so
            // renaming that method breaks the link.
            btn.useBroadcast = true;
            btn.useSpecificalMethod = true;
            btn.receiverGameObject = gameObject;
            btn.upMethodName = "OnPreBoosterButtonUp";
        }

        preBoosterButtons.Add(btn);
        return btn;
	}
    
    /// <summary>
    /// Keeps button counts in step with the inventory. Items that map to no booster, and boosters
    /// not in this row, are ignored; this also covers events that arrive before Init, when the list
    /// is still empty.
    /// </summary>
    private void OnInGameItemChanged(InGameItem item) {
        BoosterType type = InGameItemKeys.GetBoosterType(item.settings.key);
		if (type == BoosterType.None) {
			return;
		}
        
        PreBoosterButton btn = GetPreBoosterButton(type);
        if (btn == null) {
            return;
        }

        btn.SetCount(item.count);
    }
    
    /// <summary>
    /// Returns the first match; each real booster type appears at most once in the row, while None
    /// fillers may repeat.
    /// </summary>
    private PreBoosterButton GetPreBoosterButton(BoosterType type) {
        foreach (PreBoosterButton btn in preBoosterButtons) {
            if (btn.boosterType == type) {
                return btn;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Staggers the three pulses by 0.2 s. Each cycle totals start + 0.3 + 0.2 + 0.3 + end = 7.2 s
    /// for every star, so the offsets hold as they loop. This needs at least three starContainers.
    /// </summary>
    private void PlayStarIdleAnimation() {
        PlayStarIdleAnimation(0, 2.0f, 4.4f);
        PlayStarIdleAnimation(1, 2.2f, 4.2f);
        PlayStarIdleAnimation(2, 2.4f, 4.0f);
    }
    
    /// <summary>
    /// Scales the container up by 10% and back, with each step taking 0.3 s and a 0.2 s hold
    /// between them, in an endless Restart loop. defScale is read once, so the pulse is relative to
    /// the scale at Init time.
    /// </summary>
    private void PlayStarIdleAnimation(int starIndex, float startDelay, float endDelay) {
        Transform tform = starContainers[starIndex].transform;
        Vector3 defScale = tform.localScale;
        Tweener starTweener1 = HOTween.To(tform, 0.3f, new TweenParms().Prop("localScale", defScale * 1.1f).Ease(EaseType.EaseInOutSine));
        Tweener starTweener2 = HOTween.To(tform, 0.3f, new TweenParms().Prop("localScale", defScale).Ease(EaseType.EaseInOutSine));
        Sequence seq = new Sequence(new SequenceParms());
        seq.AppendInterval(startDelay);
        seq.Append(starTweener1);
        seq.AppendInterval(0.2f);
        seq.Append(starTweener2);
        seq.AppendInterval(endDelay);
        seq.loops = -1;
        seq.loopType = LoopType.Restart;
        seq.Play();
    }
    
	/// <summary>
	/// Only Play is handled here. With energy left, Boss levels chain to the boss booster popup as
	/// this one closes, and other levels load the game directly. With no energy, an out-of-energy
	/// popup opens on top of this one, passed the string LevelStart.
	/// </summary>
	private void On_ButtonUp(Button button) {
		if (button == null) {
			return;
		}
		
		string btnName = button.buttonName;
		switch (btnName) {
			case "Play":
				InGameItem energy = dataManager.energyItem;
				if (energy.count > 0) {
					if (gameMode == GameMode.Boss) {
						Popup bossBoosterPopup = PopupManager.CreateBossBoosterPopup(level);
						popup.SetNextPopup(bossBoosterPopup);
						popup.Close(true, true);
					}
					else {
						SceneManager.LoadGame(level);
					}
				}
				else {
					Popup outOfEnergyPopup = PopupManager.CreateOutOfEnergyPopup("LevelStart");
					outOfEnergyPopup.Show(true, true);
				}
			break;
		}	
	}
    
    /// <summary>
    /// Presses on a booster the player already holds do nothing here; only an empty booster opens
    /// the buy popup.
    /// </summary>
    private void OnPreBoosterButtonUp(PreBoosterButton button) {
        if (button.count > 0) {
            return;
        }
        
        Popup popup = PopupManager.CreateBoosterBuyPopup(button.boosterType, true, useSpecialOfferForPreBoosters);
        popup.Show(true, true);
    }
    
    /// <summary>
    /// Toggles input on every booster button, fillers included, and on Play.
    /// </summary>
    public override void OnButtonStatusChanged(bool enabled) {
        foreach (PreBoosterButton btn in preBoosterButtons) {
            btn.isActive = enabled;
        }
		btnPlay.isActive = enabled;
    }
    
    #region Event Subscription
    
    /// <summary>
    /// Unsubscribing in both OnDisable and OnDestroy is harmless, because removing a handler that
    /// is not attached leaves the event unchanged.
    /// </summary>
    private void OnEnable() {
        EventManager.OnInGameItemChanged += OnInGameItemChanged;
    }

    private void OnDisable() {
        UnregisterEvents();
    }
    
    private void OnDestroy() {
        UnregisterEvents();
    }
    
    private void UnregisterEvents() {
        EventManager.OnInGameItemChanged -= OnInGameItemChanged;
    }
    
    #endregion
}
