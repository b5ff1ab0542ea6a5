/*
 * Shows one booster on the game board: its icon (active or passive sprite), a count badge, a
 * circular refill timer and an unlock animation. StartTimer anchors a wall-clock time once, and
 * Update then advances it with unscaled game time to fill the progress ring. When the ring is
 * full, OnTimersUp asks DataManager to refill the item, updates the badge, and restarts the timer
 * while auto-fill is still below its maximum.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class BoosterButton : GameBoardButton {
	
	public Transform icon;
	
	public List<BoosterButtonSprite> sprites = new List<BoosterButtonSprite>();
	
	private BoosterType _boosterType;
	
	/// <summary>
	/// -1 marks an unknown count, so the first SetCount after a type change always updates the
	/// badge.
	/// </summary>
	private int _count = -1;

	private bool _isBoosterEnabled = true;

	private SpriteRenderer iconSpriteRenderer;
	
	public BoosterButtonBadge badge;
	
	public BuildCircleMesh progress;
	
	private bool _isTimerRunning;

	/// <summary>
	/// Wall-clock seconds and unscaled game time captured together in StartTimer; Update derives
	/// the current time from them instead of reading the clock each frame.
	/// </summary>
	private float timerStartGameTime;
	private double timerStartRealTime;

	private double progressStartTime;
	private float progressDuration;

	private DataManager dataManager;

	public BoosterType boosterType {
		get {
			return _boosterType;
		}
	}

	public bool isBoosterEnabled {
		get {
			return _isBoosterEnabled;	
		}
	}
	
	public bool isTimerRunning {
		get {
			return _isTimerRunning;
		}
	}
	
	public int count {
		get {
			return _count;
		}
		set {
			SetCount(value);
		}
	}
	
	public GameObject unlockAnimPrefab;
	
	protected override void Awake() {
		base.Awake();
		
		iconSpriteRenderer = icon.GetComponent<SpriteRenderer>();
		
		dataManager = DataManager.Instance;
	}
	
	protected override void Update() {
		base.Update();

		if (_isTimerRunning) {
			// Example: refill started at 100, duration 60 and a derived time of 130 give rate 0.5,
			// so the ring angle is 180.
			double currentTime = timerStartRealTime + (Time.unscaledTime - timerStartGameTime);

			float rate = (float) ((currentTime - progressStartTime) / progressDuration);

			if (rate > 1.0f) {
				rate = 1.0f;
			}
			
			progress.startAngle = 360f * rate;

			// The rate is clamped to exactly 1.0 above, so this equality fires once the duration
			// has fully elapsed.
			if (rate == 1.0f) {
				OnTimersUp();
			}
		}
	}
	
	void UpdateSprite() {
		
		// Expects the sprites list to hold an entry for the current booster type.
		int index = GetSpriteIndex(_boosterType);
		
		// set sprites
		iconSpriteRenderer.sprite = _isBoosterEnabled ? sprites[index].activeSprite : sprites[index].passiveSprite;
	}
	
	int GetSpriteIndex(BoosterType type) {
		for(int i=0; i<sprites.Count; ++i) {
			if(sprites[i].boosterType == type) {
				return i;
			}
		}
		
		return -1;
	}
	
	public void SetBoosterType(BoosterType type) {
		if(_boosterType != type) {
			_boosterType = type;
			_isBoosterEnabled = true;
			
			UpdateSprite();
			
			StopTimer();
			
			badge.Reset();
			// Cleared so the next SetCount pushes its value to the reset badge.
			_count = -1;
			
			if(type == BoosterType.None) {
				badge.Hide();
			}
		}
	}
	
	public void SetCount(int count) {
		if(count != _count) {
			_count = count;
			badge.number = count;
		}
	}
	
	public void UseSoftCoin(bool use) {
		badge.UseSoftCoin(use);
	}
	
	public void StartTimer(long startTime, float duration) {
		if(!_isTimerRunning) {
			progress.gameObject.SetActive(true);
		}
		
		_isTimerRunning = true;

		timerStartRealTime = Ixtefen.Utils.GetGMTInSeconds();
		timerStartGameTime = Time.unscaledTime;

		progressStartTime = startTime;
		progressDuration = duration;

		// A start time in the future is clamped to now, so the initial rate is never negative.
		if (progressStartTime > timerStartRealTime) {
			progressStartTime = timerStartRealTime;
		}

		float rate = (float) ((timerStartRealTime - progressStartTime) / progressDuration);

		if (rate > 1.0f) {
			rate = 1.0f;
		}

		progress.startAngle = 360f * rate;
	}
	
	public void StopTimer() {
		if(!_isTimerRunning) {
			return;
		}
		
		_isTimerRunning = false;
		progress.gameObject.SetActive(false);
	}
	
	void OnTimersUp() {
		StopTimer();
		
		// Refills the item through DataManager; a positive result means items were added and the
		// badge takes the item's new count.
		InGameItem inGameItem = dataManager.GetInGameItem(InGameItemKeys.GetBoosterKey(boosterType));
		InGameItemTimeCost timeCost = inGameItem.settings.timeCost;
		
		int count = dataManager.FillInGameItem(inGameItem);
		if(count > 0) {
			int newCount = inGameItem.count;
			SetCount(newCount);
			
			// Timing continues only while the count is below the auto-fill cap; at the cap the
			// ring stays hidden.
			if(newCount < timeCost.maxAutoFillCount) {
				StartTimer(inGameItem.fillStartTime, timeCost.amount);
			}
		} else {
			// Nothing was filled, so the timer restarts from the item's fill start time.
			StartTimer(inGameItem.fillStartTime, timeCost.amount);
		}
	}
	
	public void SetBoosterEnabled(bool enabled) {
		if(_isBoosterEnabled != enabled) {
			_isBoosterEnabled = enabled;

			UpdateSprite();		
		}
	}
	
	public void ShowUnlockAnim() {
		GameObject anim = GameObject.Instantiate(unlockAnimPrefab);
		anim.transform.parent = transform;
		anim.transform.localPosition = new Vector3(0, 0, -0.05f);		
		anim.transform.localScale = new Vector3(1.5f, 1.5f, 1.0f);
		
		SpriteRenderer sr = anim.GetComponent<SpriteRenderer>();
		sr.color = new Color(1.0f, 1.0f, 0.0f, 0.75f); 
		
		// The yellow overlay fades out over 0.6 s after a 0.25 s delay; the overlay object is
		// passed to the callback so it can be destroyed.
		HOTween.To(sr, 0.6f, new TweenParms().Delay(0.25f).Prop("color", new Color(1.0f, 1.0f, 0.0f, 0.0f)).OnComplete(OnUnlockAnimColorAnimDidFinish, anim));
		
		Tweener growAction = HOTween.To(transform, 0.4f, new TweenParms().Prop("localScale", new Vector3(1.14f, 1.14f, 1.0f)).Ease(EaseType.EaseOutSine));
		Tweener shrinkAction = HOTween.To(transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(0.93f, 0.93f, 1.0f)).Ease(EaseType.EaseInOutSine));
		Tweener idleAction = HOTween.To(transform, 0.1f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutSine));
		
		// Scale pulse: grow to 1.14 in 0.4 s, hold 0.25 s, dip to 0.93 in 0.15 s, then settle back
		// to 1 in 0.1 s.
		Sequence seq = new Sequence();
		seq.Append(growAction);
		seq.AppendInterval(0.25f);
		seq.Append(shrinkAction);
		seq.Append(idleAction);
		seq.Play();		
		
		soundManager.Play("Booster Unlock", 1f);
	}
	
	void OnUnlockAnimColorAnimDidFinish(TweenEvent e) {
		// The overlay object passed in OnComplete arrives as the first callback parameter.
		Destroy((GameObject) e.parms[0]);
	}
}
