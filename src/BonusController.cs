/*
 * Decides when a slice throws a bonus pickup, picks its type, launches it, and turns a touch on it
 * into the matching power-up. SetBonuses builds the per-level settings and a pool of inactive
 * Bonus objects. ThrowBonus filters and chooses a type, then starts the GenerateBonus coroutine,
 * which takes an instance from the pool after a delay and throws it. Bonus objects report back
 * through OnBonusTouched and OnBonusMissed, which feed a miss counter that can turn on a touch
 * reminder or restart the first-bonus tutorial. Start loads that counter and its thresholds, and
 * OnDestroy writes the counters back to DataManager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using iSlash;

public class BonusController : MonoBehaviour {
	[Header("Linked Objects")]
	
	public GameController gameController;
	public PowerUpController powerUpController;
	
	public AssetManager assetManager;
	public TutorialManager tutorialManager;
	
	private DataManager dataManager;
	private LevelStats levelStats;
	
	/// <summary>
	/// Same list as GameController's; ThrowBonus counts only stars whose core status is still
	/// Normal.
	/// </summary>
	private List<Star> stars;
	
	// settigs
	
	private List<BonusSettings> bonusSettings;
	
	/// <summary>
	/// Pool of every instantiated Bonus, active or not; an inactive entry is free for reuse by
	/// GetBonus.
	/// </summary>
	private List<Bonus> bonuses = new List<Bonus>(5);
	
	private Transform bonusContainer;
	
	/// <summary>
	/// Copied into Bonus.isActive on every pooled bonus and on each newly thrown one.
	/// </summary>
	private bool interactionEnable;
	private bool isTutorialEnabled;
	
	// --------------------------------------------------
	
	// Bonus Touch Tutorial
	
	private bool isBonusTouchTutorialEnabled;
	private bool isBonusTouchTutorialReminderEnabled;
	
	// --------------------------------------------------

	// Basic Settings
	
	private bool priorityBiggestPercentageBonus;
	private float bonusPriorityPercentageToleration;
	
	private bool bonusTouchReminderEnabled;
	
	/// <summary>
	/// Misses since the last touch. OnBonusTouched resets it to 0, and OnDestroy saves it so Start
	/// can restore it next time.
	/// </summary>
	private int _bonusMissCount;
	private int bonusTouchReminderShowCount;
	private int bonusTouchTutorialRestartCount;
	
	private int bonusMissCountForTouchReminderFirstTime;
	private int bonusMissCountForTouchReminder;
	private int bonusMissCountForResetTouchTutorial;
	
	// --------------------------------------------------
	
	[Header("Settings")]
	
	public float bonusGenerateDelay = 1.0f; 
	public float bonusGenerateZ = -0.5f; 
	public Vector3 bonusGenerateForceMin = new Vector3(25, 300, -5); 
	public Vector3 bonusGenerateForceMax = new Vector3(50, 350, -20); 
	
	/// <summary>
	/// Scratch lists reused by ThrowBonus and GetBigestPercentageBonus so no new list is allocated
	/// per throw; each is cleared after use.
	/// </summary>
	List<BonusSettings> tmpQuickList = new List<BonusSettings>(5);
	List<BonusSettings> tmpBiggestList = new List<BonusSettings>(5);
	List<BonusSettings> tmpBonuses = new List<BonusSettings>(5);
	
	// --------------------------------------------------
	
	void Awake() {
		dataManager = DataManager.Instance;
	}
	
	void Start() {
		stars = gameController.stars;
		levelStats = gameController.levelStats;
		
		// basic settings
		
		BasicGameSettings bgs = dataManager.basicSettings;
		priorityBiggestPercentageBonus = bgs.priorityBiggestPercentageBonus;
		bonusPriorityPercentageToleration = bgs.bonusPriorityPercentageToleration;
		
		bonusTouchReminderShowCount = dataManager.bonusTouchReminderShowCount;
		bonusTouchTutorialRestartCount = dataManager.bonusTouchTutorialRestartCount;
		
		bonusMissCountForResetTouchTutorial = bgs.bonusMissCountForResetTouchTutorial;
		bonusMissCountForTouchReminderFirstTime = bgs.bonusMissCountForTouchReminderFirstTime;
		bonusMissCountForTouchReminder = bgs.bonusMissCountForTouchReminder;
		
		// --
		
		int levelTouchReminderLimit = bgs.bonusTouchReminderLevelLimit;
		int touchReminderShowCountLimit = bgs.bonusTouchReminderShowCountLimit;
		
		int currentLevel = Mathf.Max(dataManager.GetLastFinishedLevel(LevelMode.Casual), dataManager.GetLastFinishedLevel(LevelMode.Ninja));
		
		// A limit of 0 or less means no limit. Example: level limit 5 with last finished level 7
		// gives 5 < 7, so the level check passes; the reminder is then on while the show count is
		// below its own limit.
		bonusTouchReminderEnabled = (levelTouchReminderLimit <= 0 || levelTouchReminderLimit < currentLevel) && (touchReminderShowCountLimit <= 0 || bonusTouchReminderShowCount < touchReminderShowCountLimit);
		
		// --
		
		SetBonusMissCount(dataManager.bonusMissCountForReminder);
	}
	
	// set bonuses
	
	public void SetBonuses(int level, List<LevelBonusData> data) {
		if (bonusSettings == null) {
			bonusSettings = new List<BonusSettings>();
		} else {
			bonusSettings.Clear();
		}
		
		// Destroys the previous level's instances so the pool holds only types set up for this
		// level.
		if(bonuses.Count > 0) {
			foreach(Bonus bonus in bonuses) {
				Destroy(bonus.gameObject);
			}
			bonuses.Clear();
		}
		
		if(bonusContainer == null) {
			// create container
			bonusContainer = new GameObject("- Bonuses").transform;
		}
		
		bool needSaveUserData = false;
		
		foreach(LevelBonusData levelBonusData in data) {
			if(levelBonusData.enabled) {
				BonusType bonusType = levelBonusData.type;
				bool isBonusUnlocked = dataManager.IsBonusUnlocked(bonusType);
				
				// A bonus whose unlock level has been reached is unlocked here; saving is deferred
				// so it happens once after the loop.
				if(!isBonusUnlocked && dataManager.GetBonusUnlockLevel(bonusType) <= level) {
					// unlock bonus
					dataManager.BonusUnlocked(bonusType, false);
					isBonusUnlocked = true;
					needSaveUserData = true;
				}
				
				if(isBonusUnlocked) {
					// create bonuses
					Bonus bonus = CreateBonus(bonusType);
					// Types without a prefab get no settings, so ThrowBonus can never select them.
					if(bonus != null) {
						bonus.gameObject.SetActive(false);
						bonuses.Add(bonus);
						
						// settings
						BonusSettings settings = new BonusSettings(bonusType, levelBonusData.percentage);
						bonusSettings.Add(settings);
					}
				}
			}
		}
		
		// Sets a flag only; the tutorial itself starts when the first bonus is thrown in
		// GenerateBonus.
		if(CanStartBonusTouchTutorial()) {
			isBonusTouchTutorialEnabled = true;
		}
		
		if(needSaveUserData) {
			dataManager.SaveUserData();
		}
	}
	
	Bonus CreateBonus(BonusType type) {
		// search prefab
		GameObject prefab = assetManager.GetBonusPrefab(type);
		if(prefab == null) {
			return null;
		}
		
		GameObject bonusObj = Object.Instantiate(prefab);
		bonusObj.transform.parent = bonusContainer;
		bonusObj.name = "Bonus - " + type.ToString();
		
		Bonus bonus = bonusObj.GetComponent<Bonus>();
		bonus.controller = this;
		
		return bonus;
	}
	
	/// <summary>
	/// Reuses the first inactive instance of the requested type, reactivating and resetting it, and
	/// only instantiates a new one when none is free.
	/// </summary>
	Bonus GetBonus(BonusType type) {
		foreach(Bonus b in bonuses) {
			GameObject obj = b.gameObject;
			if(!obj.activeSelf && b.type == type) {
				obj.SetActive(true);
				
				b.Reset();

				return b;
			}
		}
		
		// create new bonus
		Bonus bonus = CreateBonus(type);
		bonuses.Add(bonus);
		
		return bonus;
	}
	
	// bonus generate	
	
	public void ThrowBonus(float percantage, IntersectionPoint point1, IntersectionPoint point2, Vector3 shapeForce) {
		// No settings, an empty settings list or no stars means this level throws no bonus.
		if(bonusSettings == null || bonusSettings.Count == 0 || stars.Count == 0) {
			// no bonus for current level
			return;
		}
		
		// check bonus percentage
		foreach (var b in bonusSettings) {
			// A bonus qualifies when the slice percentage reaches its threshold, e.g. threshold 30
			// qualifies for a 45 slice. The type whose power-up is currently active is skipped.
			if (b.percentage <= percantage && powerUpController.activeBonus != b.type) {
				// stop adding bonus percentage to bonus list
				// because bonus for generate
				tmpQuickList.Add(b);
			}
		}
		
		if (tmpQuickList.Count > 0) {
			// some bonuses need for generate.
			// random and generate
			
			int explodableStarCount = 0;
			int freezableStarCount = 0;
			int changableStarCount = 0;
			
			foreach(Star s in stars) {
				if(s.coreStatus != StarStatus.Normal) {
					// core is destroyed
					continue;
				}
				
				if(s.explodable) {
					++explodableStarCount;
				}
				
				if(s.changableToBamboo) {
					++changableStarCount;
				}
				
				if(s.freezable) {
					++freezableStarCount;
				}
			}
			
			// Drops types that would have no target: Bomb needs an explodable star, Bamboo a
			// changeable one, Ice a freezable one.
			foreach(BonusSettings b in tmpQuickList) {
				if(b.type == BonusType.Bomb && explodableStarCount == 0) {
					// no explodable stars
					continue;
				}
				
				if(b.type == BonusType.Bamboo && changableStarCount == 0) {
					// no changable stars
					continue;
				}
				
				if(b.type == BonusType.Ice && freezableStarCount == 0) {
					// no freezable stars
					continue;
				}
				
				tmpBonuses.Add(b);
			}
			
			tmpQuickList.Clear();
		}
		
		if (tmpBonuses.Count > 0) {
			// some bonuses generated
			// random and throw
			
			BonusSettings selectedBonus;
			
			if(priorityBiggestPercentageBonus) {
				selectedBonus = GetBigestPercentageBonus(tmpBonuses);
			} else {
				// The integer overload of Random.Range excludes the upper bound, so the index
				// stays within the list.
				selectedBonus = tmpBonuses[ Random.Range(0, tmpBonuses.Count) ];
			}
			
			tmpBonuses.Clear();
			
			// generate position and force 
			shapeForce.Normalize();
			
			// The bonus spawns at the midpoint of the two cut points, at the fixed bonus depth.
			Vector3 position = new Vector3( (point1.x + point2.x) * 0.5f,  (point1.y + point2.y) * 0.5f, bonusGenerateZ);
			
			
			float screenHeight = Device.orthoScreenHeight;
			// Lower cuts get a stronger upward push. Example: screen height 10 and y = 0 give rate
			// 1 - 5/10 = 0.5, so forceY = 50 * 0.5 + 300 = 325 with the default forces; y = -5
			// gives 350 and y = 5 gives 300.
			float positionRate = 1 - (screenHeight * 0.5f + position.y) / screenHeight;	
			float forceY = (bonusGenerateForceMax.y - bonusGenerateForceMin.y) * positionRate + bonusGenerateForceMin.y;
			
			if(isBonusTouchTutorialEnabled) {
				// if bonus touch tutorial exist decrease y force  
				forceY *= 0.75f;
			}
			
			
			Vector3 force = new Vector3(shapeForce.x * Random.Range(bonusGenerateForceMin.x, bonusGenerateForceMax.x), forceY, Random.Range(bonusGenerateForceMin.z, bonusGenerateForceMax.z));
			
			// generate bonus data
			BonusThrowData data = new BonusThrowData(selectedBonus.type, position, force, isBonusTouchTutorialEnabled ? 0.2f : bonusGenerateDelay);
			
			// Started by name so StopNewGeneratedBonuses can cancel pending throws with
			// StopCoroutine on the same name.
			StartCoroutine("GenerateBonus", data);
		}
	}
	
	/// <summary>
	/// The caller passes a non-empty list. Example: percentages 40, 35 and 20 with toleration 10
	/// give a cutoff of 30, so 40 or 35 is picked at random.
	/// </summary>
	BonusSettings GetBigestPercentageBonus(List<BonusSettings> bonuses) {
		int count = bonuses.Count;
		float maxPercentage = bonuses[0].percentage;
		
		for (int i = 1; i < count; i++) {
			float p = bonuses[i].percentage;
			if (p > maxPercentage) {
				maxPercentage = p;	
			}
		}
		
		maxPercentage -= bonusPriorityPercentageToleration;
		tmpBiggestList.Clear();
		
		for (int i = 0; i < count; i++) {
			if (bonuses[i].percentage >= maxPercentage) {
				tmpBiggestList.Add(bonuses[i]);
			}
		}
		
		return tmpBiggestList[Random.Range(0, tmpBiggestList.Count)];
	}
	
	public void StopNewGeneratedBonuses() {
		StopCoroutine("GenerateBonus");
	}
	
	IEnumerator GenerateBonus(BonusThrowData data) {
		if (data.delay > 0) {
			yield return new WaitForSeconds(data.delay);	
		}		

		BonusType bonusType = data.type;		
		Bonus bonus = GetBonus(bonusType);
		// GetBonus may create an instance after SetInteractionEnabled last ran, so the current
		// state is applied here.
		bonus.isActive = interactionEnable;
		
		// The tutorial takes precedence over the reminder; at most one of the two is applied to a
		// bonus.
		if(isBonusTouchTutorialEnabled) {
			bonus.BonusTouchTutorialEnabled();
		} else if(isBonusTouchTutorialReminderEnabled) {
			bonus.RemindBonusTouch();
		}
		
		bonus.Throw(data.position, data.force);
				
		if(isBonusTouchTutorialEnabled) {			
			// start tutorial
			gameController.tutorialManager.StartTutorial(TutorialType.FirstBonus);
		}
		
		// log
		levelStats.BonusThrowed(bonusType);

		EventManager.BonusThrowed(bonus);
	}
	
	// Bonus Actions
	// --------------------------------
	void UseBombBonus() {
		powerUpController.UseBombPowerUp(true);
	}
	
	void UseBuddhaBonus() {
		powerUpController.UseBuddhaPowerUp();
	}
	
	void UseIceBonus() {
		powerUpController.UseIcePowerUp();
	}
	
	void UseBambooBonus() {
		powerUpController.UseBambooPowerUp();
	}
	
	void UseShieldBonus() {
		powerUpController.AddShieldPowerUp(true, true);
		
		if(!isTutorialEnabled) {
			AchievementManager.ShieldBonusUsed();
		}
	}
	// --------------------------------
	
	public void SetInteractionEnabled(bool enabled) {
		if(interactionEnable == enabled) {
			return;
		}
		
		interactionEnable = enabled;
		foreach(Bonus b in bonuses) {
			b.isActive = enabled;
		}
	}
	
	public void OnBonusTouched(Bonus bonus) {
		BonusType type = bonus.type;
		
		switch (type) {
		case BonusType.Bomb:
			UseBombBonus();
			break;
		case BonusType.Buddha:
			UseBuddhaBonus();
			break;
		case BonusType.Ice:
			UseIceBonus();
			break;
		case BonusType.Bamboo:
			UseBambooBonus();
			break;
		case BonusType.Shield:
			UseShieldBonus();
			break;
		}
		
		// Clears the miss streak; with nonzero thresholds this also turns the reminder off.
		SetBonusMissCount(0);
		
		// log
		levelStats.BonusUsed(type);
		
		EventManager.BonusUsed(bonus);
	}
	
	public void OnBonusMissed(Bonus bonus) {
		SetBonusMissCount(_bonusMissCount + 1);
		
		levelStats.BonusMissed(bonus.type);
	}
	
	void SetBonusMissCount(int count) {
		// Does nothing when the reminder feature is off or the count is unchanged; in that case
		// _bonusMissCount itself is not updated either.
		if(bonusTouchReminderEnabled && _bonusMissCount != count) {
			_bonusMissCount = count;
			
			// The tutorial reset is checked before the reminder, so a streak long enough for both
			// resets the tutorial. The count drops to 0 only if the tutorial can actually restart.
			if(bonusMissCountForResetTouchTutorial > 0 && _bonusMissCount >= bonusMissCountForResetTouchTutorial) {
				// reset bonus touch tutorial
				dataManager.ResetTutorial(TutorialType.FirstBonus, true);
				
				if(CanStartBonusTouchTutorial()) {
					// start bonus touch tutorial
					_bonusMissCount = 0;
					isBonusTouchTutorialEnabled = true;
					isBonusTouchTutorialReminderEnabled = false;
					
					// tutorial restart event
					++bonusTouchTutorialRestartCount;
					AnalyticsManager.LogEvent("Tutorial:BonusTouch:Restart", bonusTouchTutorialRestartCount);
				}
			} else if((bonusTouchReminderShowCount == 0 && bonusMissCountForTouchReminderFirstTime > 0 && _bonusMissCount >= bonusMissCountForTouchReminderFirstTime) || (bonusMissCountForTouchReminder > 0 && _bonusMissCount >= bonusMissCountForTouchReminder)) {
				// reminder
				isBonusTouchTutorialReminderEnabled = true;
				
				// The show counter and its analytics event advance only when the count equals
				// bonusMissCountForTouchReminder exactly, so further misses are not counted again.
				if(_bonusMissCount == bonusMissCountForTouchReminder) {
					// first time the reminder shows to player
					++bonusTouchReminderShowCount;
					AnalyticsManager.LogEvent("Tutorial:BonusTouch:Reminder", bonusTouchReminderShowCount);
				}
			} else {
				// don't remind
				isBonusTouchTutorialReminderEnabled = false;
			}
		}
	}
	
	bool CanStartBonusTouchTutorial() {
		// Needs at least one pooled bonus, no other running tutorial and an uncompleted
		// first-bonus tutorial.
		return bonuses.Count > 0 && !gameController.tutorialManager.hasActiveTutorial && !dataManager.IsTutorialCompleted(TutorialType.FirstBonus);
	}
	
	// Notifications
	
	void OnTutorialStart(TutorialType type) {
		// Any running tutorial suppresses the shield achievement; a tutorial other than the bonus
		// one cancels a pending bonus touch tutorial.
		isTutorialEnabled = true;
		
		if(type != TutorialType.FirstBonus) {
			isBonusTouchTutorialEnabled = false;
		}
	}
	
	void OnTutorialComplete(TutorialType type) {
		isTutorialEnabled = false;

		if(type == TutorialType.FirstBonus) {
			isBonusTouchTutorialEnabled = false;
		}
	}
	
	// --------------------------------
	// Events
	
	void OnEnable() {
		EventManager.OnTutorialStart += OnTutorialStart;
		EventManager.OnTutorialComplete += OnTutorialComplete;
	}
	
	void OnDisable() {
		UnregisterEvents();
	}
	
	/// <summary>
	/// Saves the counters before unregistering, so the miss streak and show counts carry over to
	/// the next instance.
	/// </summary>
	void OnDestroy() {
		dataManager.SetBonusMissCountForReminder(_bonusMissCount, true);
		dataManager.SetBonusTouchReminderShowCount(bonusTouchReminderShowCount, true);
		dataManager.SetBonusTouchTutorialRestartCount(bonusTouchTutorialRestartCount, true);
		
		UnregisterEvents();
	}
	
	void UnregisterEvents() {
		EventManager.OnTutorialStart -= OnTutorialStart;
		EventManager.OnTutorialComplete -= OnTutorialComplete;
	}
}
