/*
 * Manages the power-ups used during a level and the small HUD icons that track them. Instant
 * power-ups (bomb, bamboo, ice) pick a random matching star from the lists shared with
 * gameController and hand it back to that controller. Timed ones (Buddha, PowerSlash) set an
 * active-type flag, add a HUD timer and clear the flag in the timer's callbacks. The shield count
 * and the Thunderbolt target selection are kept here. Shield, PowerSlash, ExtraSlash and
 * ExtraBamboo go through a shared show-animation controller, whose per-animation callback reveals
 * the HUD item or applies the effect. Game reset, pause, resume and tutorial events arrive through
 * EventManager subscriptions made in OnEnable.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using iSlash;
using UnityEngine;

public class PowerUpController : MonoBehaviour {

    [Header("Prefabs")]
    public GameObject timerPrefab;
    public GameObject counterPrefab;
    public GameObject powerupShowPrefab;

    /// <summary>
    /// Must be assigned before Start runs, since Start reads the asset manager, sound manager and
    /// object lists from it.
    /// </summary>
    public GameController gameController;
	private GameSoundManager soundManager;

	/// <summary>
	/// The logical number of shields. It rises at once in AddShieldPowerUp, while the HUD counter's
	/// number rises only after each shield's show animation ends, so the two can briefly differ.
	/// </summary>
	private int _shieldCount;
    /// <summary>
    /// Holds the Thunderbolt markers only between ShowObstacleSelectPoints and
    /// HideObstacleSelectPoints; it is null outside that window.
    /// </summary>
    private List<ObstacleSelectPoint> obstaclePoints;

    /// <summary>
    /// Guards UseBuddhaPowerUp so that only one bonus runs at a time; the Buddha timer callbacks
    /// set it back to None.
    /// </summary>
    private BonusType _activeBonus;
    public BonusType activeBonus{
		get { return _activeBonus;}
	}

    /// <summary>
    /// Guards UsePowerSlashPowerUp in the same way; the PowerSlash timer callbacks set it back to
    /// None.
    /// </summary>
    private BoosterType _activeBooster;
    public BoosterType activeBooster{
		get { return _activeBooster;}
	}

    private const string buddhaTimerName = "BuddhaTimer";
	public static float buddhaTimeFactor = 0.3f;

	private const string powerSlashTimerName = "PowerSlashTimer";

	private const string shieldCounterName = "ShieldCounter";
	public int shieldCount{
		get { return _shieldCount;}
	}

	/// <summary>
	/// Every timer and counter is also in hudIcons, whose order sets each icon's slot in the
	/// right-to-left HUD row.
	/// </summary>
	private List<PowerUpHudTimer> timers = new List<PowerUpHudTimer>();
    private List<PowerUpHudCounter> counters = new List<PowerUpHudCounter>();
    private List<PowerUpHudIcon> hudIcons = new List<PowerUpHudIcon>();
    
    /// <summary>
    /// The right edge of the HUD icon row. The icon in slot i is centred at iconPosition.x -
    /// i*(size*2 + iconOffset) - size.
    /// </summary>
    private Vector3 iconPosition = Vector3.zero;
    public float iconOffset;

    /// <summary>
    /// The obstacle currently chosen for Thunderbolt, or null when no selection is in progress.
    /// </summary>
    private BaseObstacle selectedObstacle;

	private PowerUpShowController _powerUpShowCtrl;
	
	private AssetManager assetManager;

	private float buddhaDuration = 3f;
	private float powerSlashDuration = 60f;

    private List<Star> stars;
    private List<IronEdge> ironEdges;
    private List<Obstacle> obstacles;

    private bool isTutorialModeEnabled;

    // Use this for initialization
    void Start () {
		assetManager = gameController.assetManager;
		soundManager = gameController.soundManager;

        // These are the same list instances the game controller holds, so stars or obstacles it
        // adds or removes are seen here without copying.
        stars = gameController.stars;
        ironEdges = gameController.ironEdges;
        obstacles = gameController.obstacles;
	}

    public void SetIconPosition(float x, float y) {
        iconPosition.x = x;
        iconPosition.y = y;
    }

    public bool UseBombPowerUp(bool isBonus) {
        
        bool used = false;

        // Bails out early on the controller's counter, and the scan below still checks each star's
        // own flag. The method returns true only when a star was actually exploded.
        if (gameController.explodableStarCount > 0) {

    		int stCount = stars.Count;

    		List<Star> explodableStars = new List<Star> ( stCount );
    		Star st = null;
    		for (int i=0; i<stCount; i++) {
    			st = stars [i];
    			if (st.explodable) {
    				explodableStars.Add (st);
    			}
    		}

    		stCount = explodableStars.Count;
    		if (stCount > 0) {

                System.Random rs = new System.Random();

                // The loop body runs exactly once, so one star chosen uniformly at random is
                // exploded.
                for (int i=1, l=0; l<i; l++) {
                    int index = rs.Next(0, stCount);
                    gameController.ExplodeStarByPowerUp(explodableStars[index], isBonus);
                }

                used = true;
    		}
        }

        return used;
    }

    public void UseBuddhaPowerUp() {

		// A second Buddha request, or any other active bonus, is ignored instead of restarting the
		// timer.
		if (activeBonus != BonusType.None) {
			return;
		}

        _activeBonus = BonusType.Buddha;

		// The callbacks are passed by name and later invoked through SendMessage, so renaming the
		// two handlers below breaks them silently. liveWholeLevel is false, so
		// StopImpermanentTimers and RemoveImpermanentHudIcons end this timer early.
		AddTimer (buddhaTimerName, buddhaDuration, assetManager.GetSprite ("Buddha Timer Icon"), "OnBuddhaPowerUpDidFinished", "OnBuddhaPowerUpInteruppted", false, false);

		gameController.OnBuddhaPowerUpStart ();	
		soundManager.Play("Booster Buddha");
    }

    /// <summary>
    /// Called by the timer when its full duration has elapsed.
    /// </summary>
    void OnBuddhaPowerUpDidFinished(PowerUpHudTimer timer) {
        _activeBonus = BonusType.None;
		gameController.OnBuddhaPowerUpDidFinish ();
    }

    /// <summary>
    /// Called when the timer is stopped, or destroyed while still running, before its duration
    /// ends.
    /// </summary>
    void OnBuddhaPowerUpInteruppted(PowerUpHudTimer timer) {
        _activeBonus = BonusType.None;
		gameController.OnBuddhaPowerUpInterrupted ();
    }

    public bool AddShieldPowerUp(bool isBonus, bool shortAnimation = false) {

		// On the first shield the counter is created hidden at HUD slot 0 with count 0. It is
		// shown, and its number rises, only in OnPowerUpShowAnimDidFinish.
		PowerUpHudCounter counter = FindCounter (shieldCounterName);
		if (counter == null) {
			// This calls the overload that takes an index, so the counter is inserted at slot 0
			// and the other icons shift left.
			counter = AddCounter (shieldCounterName, 0, 0, assetManager.GetSprite ("Shield Counter Icon"), false, true);
			counter.gameObject.SetActive (false);
		} 

		PowerUpShowController controller = CreatePowerUpShowController ();
		// The animation flies to the counter's position, which is why the counter has to exist,
		// even while hidden, before the animation starts.
		controller.PlayAnimation (BoosterType.Shield, counter.transform.position, shortAnimation);

		_shieldCount ++;
		soundManager.Play("Booster Shield Intro");

		EventManager.ShieldCountChanged (shieldCount);

		return true;
    }

	public void UseShieldPowerUp() {

		// Does nothing when there is no shield counter or no shield left to use.
		if (CountersCountains (shieldCounterName) == false || shieldCount <= 0) {
			return;
		}

		_shieldCount--;
		// If the counter already shows at least one shield, its number drops by one; at 1 to 0 it
		// disappears through ChangeCounterNumber. If it shows 0, this shield is still waiting on
		// its show animation, so that queued animation is removed instead.
		int count = CountOnCounter (shieldCounterName);
		if (count > 0) {
			ChangeCounterNumber (shieldCounterName, count - 1);
		} else if (_powerUpShowCtrl != null) {
			_powerUpShowCtrl.RemoveAnimation (BoosterType.Shield);
		}

		UnityEngine.Object.Instantiate (assetManager.GetGameObject ("Shield Use Animation"));
		soundManager.Play("Booster Shield Break");

		EventManager.ShieldCountChanged (shieldCount);
	}

    public void UseBambooPowerUp() {
        int stCount = stars.Count;
        if (stCount > 0) {

            // sokare star ha ro peida kon
            List<Star> changableToBambooStars = new List<Star> ( stCount );
            Star st = null;
            for (int i=0; i<stCount; i++) {
                st = stars [i];
                // A star qualifies only if it can become bamboo, is in Normal status and is not
                // bamboo already.
                if (st.changableToBamboo 
				    && st.coreStatus == StarStatus.Normal
                    && st.type != StarType.Bamboo) {
                    changableToBambooStars.Add (st);
                }
            }

            stCount = changableToBambooStars.Count;
            if (stCount > 0) {

                System.Random rs = new System.Random();

                // Runs once and converts a single randomly chosen candidate.
                for (int i=1, l=0; l<i; l++) {
                    int index = rs.Next(0, stCount);
                    gameController.ChageStarToBambooByPowerUp(changableToBambooStars[index]);
                }
            }
        }
    }

    public void UseIcePowerUp() {
        int stCount = stars.Count;
        if (stCount > 0) {

            // sokare star ha ro peida kon
            List<Star> freezableStars = new List<Star> ( stCount );
            Star st = null;
            for (int i=0; i<stCount; i++) {
                st = stars [i];
				if (st.freezable && st.coreStatus == StarStatus.Normal) {
                    freezableStars.Add (st);
                }
            }

            stCount = freezableStars.Count;
            if (stCount > 0) {
                // During the IceBonus tutorial the first freezable star is always frozen rather
                // than a random one. In any other tutorial, or outside tutorials, the choice is
                // random.
                if (isTutorialModeEnabled == false || (isTutorialModeEnabled == true && gameController.tutorialManager.currentTutorialType != TutorialType.IceBonus)) {
				    System.Random rs = new System.Random();

				    for (int i=1, l=0; l<i; l++) {
					    int index = rs.Next(0, stCount);
					    gameController.FreezeStarByPowerUp(freezableStars[index]);
				    }
                } else {
                    gameController.FreezeStarByPowerUp(freezableStars[0]);
                }
            }
        }
    }

    public bool UseThunderboltPowerUp () {

        // Returns false and shows nothing when the game controller reports no iron objects.
        if (gameController.ironObjectCount == 0) {
            return false;
        }

        // The longest iron edge is preferred as the initial target, and the largest iron obstacle
        // is used only when no iron edge exists.
        BaseObstacle selected = GetLongestIronEdge();
        if (selected == null) {
            selected = GetBiggestObstacle();
        }

        // The markers must exist before SelectObstacle, which looks up the marker of the chosen
        // obstacle to highlight it.
        ShowObstacleSelectPoints();
        SelectObstacle(selected);
        
        return true;
    }

    /// <summary>
    /// Call only after UseThunderboltPowerUp returned true; HideObstacleSelectPoints needs the
    /// marker list that was built then.
    /// </summary>
    public void ConfirmThunderboltPowerUpSelection() {
        gameController.RemoveObstacleByThunderbolt(selectedObstacle);

        HideObstacleSelectPoints();
        selectedObstacle = null;
    }

    public void CancelThunderboltPowerUp() {
        // Stops the blink, and DeselectObstacle clears selectedObstacle itself; the assignment
        // below leaves it null either way.
        DeselectObstacle();
        HideObstacleSelectPoints();
        selectedObstacle = null;
    }

    private void ShowObstacleSelectPoints() {

        GameObject selectPointPrefab = assetManager.GetGameObject("Obstacle Select Point");

        // This size is an upper bound for the capacity, since non-iron obstacles are skipped
        // below.
        int size = ironEdges.Count + obstacles.Count;

        obstaclePoints = new List<ObstacleSelectPoint>(size);

        int i = 0;

        // iron edges
        foreach(IronEdge edge in ironEdges) {

            GameObject point = Instantiate(selectPointPrefab);
            point.transform.position = edge.GetShapeWorldCenterPoint();
            point.transform.parent = edge.transform;
            ObstacleSelectPoint controller = point.GetComponent<ObstacleSelectPoint>();
            
            // Every marker reports touches through the same handler name, OnIronEdgeTouched, for
            // edges and for obstacles alike.
            controller.Init(edge, gameObject, 0f, "OnIronEdgeTouched");
            
            obstaclePoints.Add(controller);
            i++;
        }
        
        // iron obstacles
        foreach(Obstacle obstacle in obstacles) {

            // Only Iron and FlatIron obstacles can be targeted; these are the same two types
            // GetBiggestObstacle accepts.
            if (obstacle.type != ObstacleType.Iron && obstacle.type != ObstacleType.FlatIron) {
                continue;
            }
            
            GameObject point = Instantiate(selectPointPrefab);
            point.transform.position = obstacle.GetShapeWorldCenterPoint();
            point.transform.parent = obstacle.transform;
            ObstacleSelectPoint controller = point.GetComponent<ObstacleSelectPoint>();
            
            controller.Init(obstacle, gameObject, 0f, "OnIronEdgeTouched");
            
            obstaclePoints.Add(controller);
            i++;
        }

        
    }

    /// <summary>
    /// Needs a marker list from ShowObstacleSelectPoints; after the list is set to null, a second
    /// call would fail in the foreach.
    /// </summary>
    private void HideObstacleSelectPoints() {
        foreach (ObstacleSelectPoint point in obstaclePoints) {
            point.Dissapear();
        }
        obstaclePoints = null;
    }

    private ObstacleSelectPoint GetObstacleSelectPoint(BaseObstacle obstacle) {
        // The match is by reference, so a marker is found only for an obstacle that was passed to
        // its Init.
        foreach (ObstacleSelectPoint point in obstaclePoints) {
            if (point.obstacle == obstacle) return point;
        }
        return null;
    }

    private IronEdge GetLongestIronEdge() {
        if (ironEdges.Count == 0) {
            return null;
        }

        IronEdge longestEdge = ironEdges[0];
        IronEdge edge = null;

        // Compares squared lengths, which gives the same order as the lengths themselves without a
        // square root. On a tie the earlier edge is kept, because the test is strict.
        for (int i = 1; i < ironEdges.Count; i++) {
            edge = ironEdges[i];
            if (longestEdge.lengthSqr < edge.lengthSqr) {
                longestEdge = edge;
            }
        }

        return longestEdge;
    }

    private BaseObstacle GetBiggestObstacle() {

        int size = obstacles.Count;

        if (size == 0) {
            return null;
        }

        List<Obstacle> irons = new List<Obstacle>(size);
        
        foreach (Obstacle obstacle in obstacles) {
            if (obstacle.type == ObstacleType.Iron || obstacle.type == ObstacleType.FlatIron) {
                irons.Add(obstacle);
            }
        }

        if (irons.Count == 0) {
            return null;
        }

        Obstacle biggestIron = irons[0];
        // Picks the largest current shape area among the iron obstacles. For example, areas 2, 5
        // and 5 give the first obstacle with area 5, because a later equal area does not replace
        // it.
        float biggestArea = biggestIron.shape.currentArea;

        for (int i = 1; i < irons.Count; i++) {
            float area = irons[i].shape.currentArea;
            if (biggestArea < area) {
                biggestIron = irons[i];
                biggestArea = area;
            }
        }

        return biggestIron;
    }

    private void SelectObstacle(BaseObstacle obstacle) {

        // Selecting the current target again does nothing, so the blink is not restarted.
        if (obstacle == selectedObstacle) {
            return;
        }

        if (selectedObstacle != null) {
            // The previous target fades its blink out over 0.5 and loses its marker highlight
            // before the new one starts.
            selectedObstacle.StopBlink(0.5f);
            ObstacleSelectPoint prevPoint = GetObstacleSelectPoint(selectedObstacle);
            if (prevPoint != null) {
                prevPoint.Deselected();
            }
        }

        obstacle.StartBlink();

        ObstacleSelectPoint point = GetObstacleSelectPoint(obstacle);
        if (point != null) {
            point.Selected();
        }

        selectedObstacle = obstacle;
    }

    private void DeselectObstacle() {

        if (selectedObstacle == null) {
            return;
        }

        selectedObstacle.StopBlink(0.5f);
        selectedObstacle = null;
    }

    public bool UsePowerSlashPowerUp () {
		if (activeBooster != BoosterType.None) {
			return false;
		}

        _activeBooster = BoosterType.PowerSlash;

		// liveWholeLevel is true, so this timer survives StopImpermanentTimers and
		// RemoveImpermanentHudIcons. It starts hidden and is shown when its show animation ends,
		// in OnPowerUpShowAnimDidFinish.
		PowerUpHudTimer timer = AddTimer (powerSlashTimerName, powerSlashDuration, assetManager.GetSprite ("PowerSlash Timer Icon"), "OnPowerSlashBoosterDidFinish", "OnPowerSlashBoosterInterrupted", true, true);
		timer.gameObject.SetActive (false);

		PowerUpShowController controller = CreatePowerUpShowController ();
		controller.PlayAnimation (BoosterType.PowerSlash, timer.transform.position);

		gameController.OnPowerSlashPowerUpStart ();
		
		return true;
    }

	void OnPowerSlashBoosterDidFinish(PowerUpHudTimer timer) {
        _activeBooster = BoosterType.None;
		gameController.OnPowerSlashPowerUpDidFinished ();
    }

	void OnPowerSlashBoosterInterrupted(PowerUpHudTimer timer) {
        _activeBooster = BoosterType.None;
		gameController.OnPowerSlashPowerUpInterrupted ();
	}

    public bool UseDragonBreathPowerUp () {
		gameController.OnDragonBreathPowerUpUsed ();
		return true;
    }

	public bool UseExtraSlashPowerUp(bool showAnimation, Vector3 slashCounterPosition) {

		// With the animation, the slash is granted later by OnPowerUpShowAnimDidFinish with true;
		// without it, it is granted at once with false.
		if (showAnimation) {
			PowerUpShowController controller = CreatePowerUpShowController ();
			controller.PlayAnimation (BoosterType.ExtraSlash, slashCounterPosition);
		} else {
			gameController.OnExtraSlashPowerUpUsed (false);
		}

		return true;
	}

	public bool UseExtraBambooPowerUp (Vector3 ribbonPisition) {

		PowerUpShowController controller = CreatePowerUpShowController ();
		controller.PlayAnimation (BoosterType.ExtraBamboo, ribbonPisition);
        return true;
	}

	/// <summary>
	/// Creates one shared show controller on demand. OnPowerUpShowStart fires only when a new one
	/// is created, so several power-ups queued together form a single show session that ends in
	/// OnPowerUpShowAllAnimDidFinish.
	/// </summary>
	PowerUpShowController CreatePowerUpShowController () {
		if (_powerUpShowCtrl == null) {
			GameObject powerUpShowObj = Instantiate (powerupShowPrefab, Vector3.zero, Quaternion.identity);
			_powerUpShowCtrl = powerUpShowObj.GetComponent<PowerUpShowController> ();
			_powerUpShowCtrl.controller = this;

			gameController.OnPowerUpShowStart ();
		}

		return _powerUpShowCtrl;
	}

	/// <summary>
	/// Called by the show controller as each animation completes; this is where the delayed part of
	/// each power-up takes effect.
	/// </summary>
	public void OnPowerUpShowAnimDidFinish (PowerUpShowAnimation animation) {

		BoosterType boosterType = animation.boosterType;
        
		if (boosterType == BoosterType.Shield) {
			// show counter
			if (_shieldCount > 0) {
				PowerUpHudCounter counter = FindCounter (shieldCounterName);
				if (counter != null) {
					// show counter
					GameObject counterObj = counter.gameObject;
					// Each reveal raises the count by one; the first also shows the counter.
					if (!counterObj.activeSelf) {
						counterObj.SetActive (true);
					}
					ChangeCounterNumber (shieldCounterName, CountOnCounter (shieldCounterName) + 1);
				}
			}
		} else if (boosterType == BoosterType.PowerSlash) {
			PowerUpHudTimer timer = FindTimer (powerSlashTimerName);
			if (timer != null) {
				timer.gameObject.SetActive (true);
			}
		} else if (boosterType == BoosterType.ExtraBamboo) {
			gameController.OnExtraBambooPowerUpUsed ();
		} else if (boosterType == BoosterType.ExtraSlash) {
			gameController.OnExtraSlashPowerUpUsed (true);
		}
	}

	public void OnPowerUpShowAllAnimDidFinish () {
		// Clearing the reference lets the next power-up create a new controller and fire
		// OnPowerUpShowStart again.
		_powerUpShowCtrl = null;
		gameController.OnPowerUpShowEnd ();
    }

    private PowerUpHudTimer AddTimer(string name, float duration, Sprite iconSprite, string onTimerEndMethod, string onTimerInterruptedMethod, bool liveWholeLevel, bool afterPowerUpShowAnim) {

        GameObject timerObj = Instantiate(timerPrefab);
        PowerUpHudTimer timer = timerObj.GetComponent<PowerUpHudTimer>();
        // The callback names are stored by the timer and invoked on this object by name.
        timer.Init(name, duration, iconSprite, this, onTimerEndMethod, onTimerInterruptedMethod, afterPowerUpShowAnim);
        timer.liveWholeLevel = liveWholeLevel;

        float radius = timer.size.x;
        // The slot index is the icon count before the add, so the new timer takes the next free
        // slot to the left. For example, with iconPosition.x 5, size 0.3, offset 0.1 and two icons
        // already in the row, x = 5 - 2*0.7 - 0.3 = 3.4.
        timerObj.transform.position = new Vector3(iconPosition.x - (hudIcons.Count) * (radius*2 + iconOffset) - radius, iconPosition.y, iconPosition.z);

        timers.Add(timer);
        hudIcons.Add(timer);

        return timer;
    }

    /// <summary>
    /// Reached from the timer when its Disappear animation ends; ReorderHudIcons then slides the
    /// remaining icons into the gap.
    /// </summary>
    public void RemoveTimer(PowerUpHudTimer timer) {
        timers.Remove(timer);
        hudIcons.Remove(timer);
        timer.DestroyGameObject();
        ReorderHudIcons();
    }

    public void StopImpermanentTimers() {
        for (int i = 0; i < timers.Count; i++) {
            PowerUpHudTimer timer = timers[i];
            if (timer.liveWholeLevel == false) {
                // StopTimer sends the timer's interrupted callback, which for example sets
                // activeBonus back to None for Buddha.
                timer.StopTimer();
            }
        }
    }

    /// <summary>
    /// Matches on the GameObject name that PowerUpHudIcon.Init sets to the name given here.
    /// </summary>
    private PowerUpHudTimer FindTimer(string name) {
        foreach (PowerUpHudTimer timer in timers) {
            if (timer.name == name) return timer;
        }
        return null;
    }

    private PowerUpHudCounter AddCounter(string name, int count, Sprite icon, bool liveWholeLevel, bool afterPowerUpShowAnim) {
        // Index -1 means append at the end of the row.
        return AddCounter(name, -1, count, icon, liveWholeLevel, afterPowerUpShowAnim);
    }

    private PowerUpHudCounter AddCounter(string name, int index, int count, Sprite icon, bool liveWholeLevel, bool afterPowerUpShowAnim) {

        GameObject counterObj = Instantiate(counterPrefab);
        PowerUpHudCounter counter = counterObj.GetComponent<PowerUpHudCounter>();
        counter.Init(name, count, icon, this, afterPowerUpShowAnim);
        counter.liveWholeLevel = liveWholeLevel;

        int position = 0;
        // On append, position is taken after the add; on insert, the given index is the slot, and
        // the icons after it are shifted by ReorderHudIcons.
        if (index == -1) {
            hudIcons.Add(counter);
            position = hudIcons.Count;
        } else {
            hudIcons.Insert(index, counter);
            position = index;
        }

        float diameter = counter.size.x;
        counterObj.transform.position = new Vector3(iconPosition.x - position * (diameter*2 + iconOffset) - diameter, iconPosition.y, iconPosition.z);

        counters.Add(counter);

        if (index != -1) {
            ReorderHudIcons();
        }
        
        return counter;
    }

    public void RemoveCounter(PowerUpHudCounter counter) {
        counters.Remove(counter);
        hudIcons.Remove(counter);
        counter.DestroyGameObject();
        ReorderHudIcons();
    }

	/// <summary>
	/// Setting count goes through the counter's animated setter. A count of 0 or less also starts
	/// the counter's removal.
	/// </summary>
	private PowerUpHudCounter ChangeCounterNumber(string name, int count) {
        PowerUpHudCounter counter = FindCounter(name);
        if (counter != null) { 
            counter.count = count;
            if (count <= 0) {
                counter.Disapear();
            }
        }

		return counter;
    }

    private bool CountersCountains(string name) {
        foreach (PowerUpHudCounter counter in counters) {
            if (counter.name == name) return true;
        }
        return false;
    }

    private PowerUpHudCounter FindCounter(string name) {
        foreach (PowerUpHudCounter counter in counters) {
			if (counter.name == name) return counter;
        }
        return null;
    }

	/// <summary>
	/// Returns 0 when no counter has this name, which UseShieldPowerUp treats like an empty
	/// counter.
	/// </summary>
	private int CountOnCounter(string name) {
		foreach (PowerUpHudCounter counter in counters) {
			if (counter.name == name) return counter.count;
		}
		return 0;
	}

    /// <summary>
    /// Destroying a timer that is still running sends its interrupted callback, so any active bonus
    /// or booster state is cleared through those handlers.
    /// </summary>
    public void RemoveAllHudIcons() {

        foreach (PowerUpHudTimer timer in timers) {
            timer.DestroyGameObject();
        }

        foreach (PowerUpHudCounter counter in counters) {
            counter.DestroyGameObject();
        }

        timers.Clear();
        counters.Clear();
        // The lists are cleared after the loops rather than inside them, because removing from a
        // list during foreach throws.
        hudIcons.Clear();
    }

    public void RemoveImpermanentHudIcons () {
        if (timers.Count == 0 && counters.Count == 0) {
            return;
        }

        for (int i = 0; i < timers.Count; i++) {
            PowerUpHudTimer timer = timers[i];
            if (timer.liveWholeLevel == false) {
                timers.Remove(timer);
                hudIcons.Remove(timer);
                timer.DestroyGameObject();
                // Steps back after each removal so the element that moved into index i is also
                // checked.
                i--;
            }
        }

        for (int i = 0; i < counters.Count; i++) {
            PowerUpHudCounter counter = counters[i];
            if (counter.liveWholeLevel == false) {
                counters.Remove(counter);
                hudIcons.Remove(counter);
                counter.DestroyGameObject();
                i--;
            }
        }

        ReorderHudIcons();
    }

    void ReorderHudIcons() {

        int animIndex = 0;

        for (int i = 0; i < hudIcons.Count; i++) {

            PowerUpHudIcon hudIcon = hudIcons[i];

            Vector3 position = hudIcon.transform.position;
            float radius = hudIcon.size.x;
            // Each icon's slot is its current index in hudIcons, using the same formula as
            // AddTimer.
            float newX = iconPosition.x - (i) * (radius*2 + iconOffset) - radius;

            // Only icons that have to move are tweened. Each moved icon starts 0.05 later than the
            // one before it, and unmoved icons do not add to the delay.
            if (position.x != newX) {
                position.x = newX;
                HOTween.To(hudIcon.transform, 0.4f, new TweenParms().IntId(Config.tweenIdGame).Prop ("position", position).Delay(animIndex * 0.05f).Ease(EaseType.EaseInOutSine));
                animIndex ++;
            }
        }
    }

    /// <summary>
    /// Runs on the game reset event: it drops the shields, removes the icons that do not live for
    /// the whole level, and resumes paused timers.
    /// </summary>
    private void Reset () {
        _shieldCount = 0;
		RemoveImpermanentHudIcons();
        Resume();
        selectedObstacle = null;
    }

	public void Clear () {
		RemoveAllHudIcons ();
	}

	private void Pause () {
		foreach (PowerUpHudTimer timer in timers) {
			timer.PauseTimer();
		}
	}

	private void Resume () {
		foreach (PowerUpHudTimer timer in timers) {
			timer.ResumeTimer();
		}
	}

    /// <summary>
    /// Invoked by name from ObstacleSelectPoint, for edges and obstacles alike, and moves the
    /// Thunderbolt selection to the touched object.
    /// </summary>
    private void OnIronEdgeTouched(ObstacleSelectPoint point) {
        SelectObstacle(point.obstacle);
    }

    private void OnTutorialStart(TutorialType type) {
        isTutorialModeEnabled = true;
    }

    private void OnTutorialComplete(TutorialType type) {
        isTutorialModeEnabled = false;
    }

    /// <summary>
    /// Subscriptions made here are removed in both OnDisable and OnDestroy. In C#, removing a
    /// delegate that is not subscribed does nothing, so calling UnregisterEvents twice does no
    /// harm.
    /// </summary>
    private void OnEnable () {
        EventManager.OnGameReset += Reset;
        EventManager.OnGamePause += Pause;
        EventManager.OnGameResume += Resume;
        EventManager.OnTutorialStart += OnTutorialStart;
        EventManager.OnTutorialComplete += OnTutorialComplete;
    }

    void OnDisable() {
        UnregisterEvents();
    }

    void OnDestroy() {
        UnregisterEvents();
    }

    void UnregisterEvents() {
        EventManager.OnGameReset -= Reset;
        EventManager.OnGamePause -= Pause;
        EventManager.OnGameResume -= Resume;
        EventManager.OnTutorialStart -= OnTutorialStart;
        EventManager.OnTutorialComplete -= OnTutorialComplete;
    }
}
