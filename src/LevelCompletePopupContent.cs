/*
 * Drives the level-complete popup. Init works out the score parts, records the result and stars,
 * and queues one count-up step for each positive part. On entering the screen two chains run side
 * by side. Score steps count up one after another, then the total title fades in and the coin
 * reward counts up, ending with any level-reward popup. Meanwhile the earned stars drop in one at
 * a time and, after the last one, loop an idle pulse. A button press first snaps every running
 * chain to its end state, and may show the pending reward popup instead of leaving.
 */
using UnityEngine;
using iSlash;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using I2.Loc;
using Ixtefen;
using TMPro;

public class LevelCompletePopupContent : PopupContent 
{
	#region Variables

	/// <summary>
	/// Used as the popup shake duration when a star lands; the title fades use their own 0.15 s.
	/// </summary>
	private const float scoreTitleAnimTime = 0.1f;
	private const float scoreAnimTime = 0.5f;

	private GameController gameController;
	private DataManager dataManager;
	private SoundManager soundManager;

	private int level;
	private int totalScore;
	private int totalStar;
	private int totalRewards;

	/// <summary>
	/// Tweened by name through Prop("scoreAnimScore"), so renaming it breaks the count-up;
	/// NonSerialized keeps it out of the inspector.
	/// </summary>
	[System.NonSerialized]
	public int scoreAnimScore;
	/// <summary>
	/// Index into scoreAnimSteps of the step that is counting up now.
	/// </summary>
	private int scoreAnimStep;
	[System.NonSerialized]
	public int rewardAnimReward;
	[System.NonSerialized]
	public float starAnimRotation;

	private bool isStarAnimPlaying;
	private bool isScoreAnimPlaying;
	private bool isRewardAnimPlaying;

	private List<ScoreAnimItem> scoreAnimSteps = new List<ScoreAnimItem>();
	/// <summary>
	/// Index of the star whose drop tween is running, or -1 between drops; FinishAnimations uses it
	/// to play that star's sound when it cuts the drop short.
	/// </summary>
	private int playingStarAnimIndex = -1;
	/// <summary>
	/// Reward popup still waiting to be shown. It is cleared once shown, and while it is set,
	/// TryToLeavePage keeps the player on this page.
	/// </summary>
	private RewardData levelRewardDataToShow;

	#endregion
	
	#region Linked Objects

	[Header("Sounds")]
	public AudioClip[] soundStars;

	[Header("Linked Objects")]
	public GameObject[] stars;
	public GameObject[] starBgs;
	public ParticleSystem[] starParticles;
	public SpriteRenderer masterSpriteRenderer;
	public TextMeshPro scoreTitleLabel;
	public TextMeshPro scoreLabel;
	public TextMeshPro rewardTitleLabel;
	public TextMeshPro rewardLabel;
	public Transform rewardIcon;

	public StandardButton btnRestart;
	public StandardButton btnNext;

	#endregion

	#region Init

	public void Init(GameController controller)
	{
		#region Init

		gameController = controller;
		soundManager = controller.soundManager;

		dataManager = DataManager.Instance;

		level = gameController.level;
		var levelMode = dataManager.currentLevelMode;
		var assetManager = (AssetManager) FindObjectOfType(typeof(AssetManager));

		var levelSettings = dataManager.GetLevelData(level).settings;
		var levelProgressData = dataManager.GetUserLevelProgress(level);

		var levelStats = gameController.levelStats;

        popup.SetTitleText(string.Format(LocalizationManager.GetTermTranslation("GAMEPLAY/LEVEL_X"), level));
		rewardTitleLabel.text = LocalizationManager.GetTermTranslation("LEVEL_COMPLETE/REWARDS");
		btnNext.text = LocalizationManager.GetTermTranslation("BUTTON/NEXT").ToUpper();

        #endregion

        #region Add Score Animation

        // CalculateScore fills time before bamboo in its out order, and score here is the slash
        // part, not the total.
        int score, bambooScore, timeScore, comboScore;
		Math.CalculateScore(
			levelStats.slashCount, 
			levelStats.levelTime, 
			levelStats.shapePercentage, 
			levelStats.maxCombo, 
			levelSettings, 
			levelMode, 
			out score, 
			out timeScore, 
			out bambooScore, 
			out comboScore);

		// The order of these calls is the order the steps play. Parts of zero or less get no step,
		// so if only bamboo and slash are positive, two steps play.
		if (bambooScore > 0) AddScoreAnimation(LocalizationManager.GetTermTranslation("LEVEL_COMPLETE/BAMBOO"), bambooScore);
		if (timeScore > 0) AddScoreAnimation(LocalizationManager.GetTermTranslation("LEVEL_COMPLETE/TIME"), timeScore);
		if (score > 0) AddScoreAnimation(LocalizationManager.GetTermTranslation("LEVEL_COMPLETE/SLASH"), score);
		if (comboScore > 0) AddScoreAnimation(string.Format(LocalizationManager.GetTermTranslation("LEVEL_COMPLETE/X_COMBO"), levelStats.maxCombo), comboScore);

		#endregion

		#region Stars

		foreach (var obj in stars) obj.SetActive(false);

		totalScore = 0;
		// The total is the sum of the queued steps, which means the sum of the positive parts
		// only.
		foreach (var scoreAnimStepItem in scoreAnimSteps) totalScore += scoreAnimStepItem.score;

		totalStar = Math.CalculateLevelStar(totalScore);
		// Coins pay only for stars beyond the stored best. For example, a best of 1, a new result
		// of 3 and a setting of 10 give 2 × 10 = 20, while a result with no gain gives 0.
		int deltaStarCount = totalStar - levelProgressData.stars;
		totalRewards = deltaStarCount > 0 ? GetRewardAmount(deltaStarCount) : 0;
		// Shows 0 and centers the label and icon before the reward count-up starts.
		SetReward(0);

		// Ninja mode picks the "Master Success" sprite set and any other mode the "Ninja Success"
		// set, suffixed with the star count.
		string masterSpriteName = levelMode == LevelMode.Ninja ? "Master Success " + totalStar : "Ninja Success " + totalStar;
		masterSpriteRenderer.sprite = assetManager.GetSprite(masterSpriteName);

        // The progress used for the star delta was read above, before this call records the new
        // result.
        dataManager.LevelComplete(level, totalScore, totalStar, totalRewards);
		gameController.musicManager.Play("Level Complete");

		// Fetched now, but shown only when the reward count-up ends or when the player tries to
		// leave.
		levelRewardDataToShow = dataManager.GetLevelReward(level, levelMode);

        #endregion

        #region Achievement & Log

        AchievementManager.LevelCompleted(level, gameController);
		AnalyticsManager.LevelCompleted(levelMode, level, totalScore);

        #endregion

	}

	private void AddScoreAnimation(string title, int score)
	{
		if (score <= 0) return;

		scoreAnimSteps.Add(new ScoreAnimItem(title, score));
	}

	#endregion

	#region Score Animation

	/// <summary>
	/// Starts the score chain from a running total of 0 at step 0.
	/// </summary>
	private void PlayScoreAnimation()
	{
		isScoreAnimPlaying = true;

		scoreAnimScore = 0;

		PlayScoreAnim(0);
	}

	private void PlayScoreAnimNextStep()
	{
		PlayScoreAnim(scoreAnimStep + 1);
	}

	/// <summary>
	/// Step 0 starts counting at once. Later steps first fade the new title in from transparent,
	/// and the end of that fade starts the count.
	/// </summary>
	private void PlayScoreAnim(int step)
	{
		// set score title text
		scoreAnimStep = step;
		scoreTitleLabel.text = scoreAnimSteps[step].title;

		// animate fade in and play animation
		if (step > 0)
		{
			FadeScoreTitle(0f, 1f, "ShowScoreAnimation");
		}
		else
		{
			ShowScoreAnimation();
		}
	}

	/// <summary>
	/// Sets the alpha to from at once, then tweens it to to over 0.15 s. When done, it calls
	/// onCompleteFunction on this GameObject by name, so the strings passed must match the method
	/// names exactly. Fade-ins also shrink the title from 1.3× back to its current scale.
	/// </summary>
	private void FadeScoreTitle(float from, float to, string onCompleteFunction)
	{
		var color = scoreTitleLabel.color;
		color.a = from;
		scoreTitleLabel.color = color;

		var toColor = color;
		toColor.a = to;
		HOTween.To(scoreTitleLabel, 0.15f, new TweenParms().Prop("color", toColor)
			.OnComplete(gameObject, onCompleteFunction));

		if (from < to)
		{
			HOTween.From(scoreTitleLabel.transform, 0.15f,
				new TweenParms().Prop("localScale", new Vector3(1.3f, 1.3f, 1f)));
		}
	}

	/// <summary>
	/// Counts from the running total to the running total plus this step. For steps of 120 then 40,
	/// it counts 0→120, then 120→160.
	/// </summary>
	private void ShowScoreAnimation()
	{
		int score = scoreAnimSteps[scoreAnimStep].score,
			from = scoreAnimScore,
			to = scoreAnimScore + score;

		ShowScoreAnimation(from, to);
	}

	/// <summary>
	/// Sets the start value and label at once so the first frame shows from, then tweens
	/// scoreAnimScore over 0.75 s and refreshes the label on each update.
	/// </summary>
	private void ShowScoreAnimation(int from, int to)
	{
		#region Tween

		// init 
		scoreAnimScore = from;
		OnScreAnimationUpdate();

		// start tween
		HOTween.To(this, 0.75f,
			new TweenParms().Prop("scoreAnimScore", to)
				.OnUpdate(OnScreAnimationUpdate)
				.OnComplete(gameObject, "OnScoreAnimationDidFinish"));

		#endregion
	}

	private void OnScreAnimationUpdate()
	{
		// n0 adds group separators and drops decimals, so 12345 shows as 12,345 under an English
		// culture.
		scoreLabel.text = scoreAnimScore.ToString("n0");
	}

	/// <summary>
	/// Fades the step title out, then moves on to the next step or, after the last one, to the
	/// total title.
	/// </summary>
	private void OnScoreAnimationDidFinish()
	{
		FadeScoreTitle(1f, 0f, scoreAnimSteps.Count > scoreAnimStep + 1 ? "PlayScoreAnimNextStep" : "ShowScoreTotalTitle");
	}

	/// <summary>
	/// The reward count starts only once the total title has faded in.
	/// </summary>
	private void ShowScoreTotalTitle()
	{
		scoreTitleLabel.text = GetScoreTotalTitle();
		FadeScoreTitle(0f, 1f, "PlayRewardAnimation");
		isScoreAnimPlaying = false;
	}

	private string GetScoreTotalTitle()
	{
		return LocalizationManager.GetTermTranslation("LEVEL_COMPLETE/TOTAL");
	}

	#endregion

	#region Star Animation

	/// <summary>
	/// Starts only the first star; each ShowScoreStar then schedules the next one. With zero stars
	/// earned, no star is shown.
	/// </summary>
	private IEnumerator PlayScoreStarAnimation()
	{
		isStarAnimPlaying = true;

		// total score animation time
		// 1 animation is 0.7 sec
		float totalScoreAnimTime = scoreAnimSteps.Count * 0.7f;
		float delay = totalScoreAnimTime - 1.75f;

		delay = 0f;
		if (delay > 0f) yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));
		// play first star
		if (totalStar > 0)
		{
			StartCoroutine(ShowScoreStar(0, 0.65f));
		}
	}

	/// <summary>
	/// Drops a star in. It starts one unit nearer in z, scaled up, spinning and transparent, then
	/// settles onto its background's position, scale and rotation. This takes 0.3 s on High quality
	/// and 0.2 s otherwise. If more stars were earned, it waits delay (0.65 s) without time scale
	/// and starts the next one.
	/// </summary>
	private IEnumerator ShowScoreStar(int index, float delay)
	{
		// Ends the chain when FinishAnimations or OnWillExitScreen has cleared the flag during a
		// wait.
		if (!isStarAnimPlaying) yield break;
		playingStarAnimIndex = index;

		QualityManager.QualityLevel qualityLevel = QualityManager.qualitySettings.gameQuality;
		stars[index].SetActive(true);

		Transform t = stars[index].transform;
		Transform bgT = starBgs[index].transform;

		float animTime = 0f;
		Vector3 startScale;
		if (qualityLevel == QualityManager.QualityLevel.High)
		{
			animTime = 0.3f;
			startScale = new Vector3(7f, 7f, 1f);
		}
		else
		{
			animTime = 0.2f;
			startScale = new Vector3(2.5f, 2.5f, 1f);
		}

		Vector3 pos = t.localPosition;
		pos.z -= 1f;
		HOTween.From(t, animTime,
			new TweenParms().Prop("localPosition", pos).Ease(EaseType.EaseOutSine));

		t.localScale = startScale;
		HOTween.To(t, animTime, new TweenParms()
			.Prop("localScale", bgT.localScale).Ease(EaseType.EaseOutSine)
			.OnComplete(OnScoreStarAnimDidFinish, index));

		// starAnimRotation tweens from this value down to the background's z angle, and
		// OnScoreStarRotationAnimUpdate writes it into the star on each update.
		starAnimRotation = qualityLevel == QualityManager.QualityLevel.High ? 2000f : 70f;
		HOTween.To(this, animTime,
			new TweenParms().
				Prop("starAnimRotation", bgT.localRotation.eulerAngles.z).Ease(EaseType.EaseInOutSine).
				OnUpdate(OnScoreStarRotationAnimUpdate, t));

		t.localRotation = Quaternion.Euler(0f, 0f, Random.Range(4000f, 5000f));
		HOTween.To(t, animTime,
			new TweenParms().Prop("localRotation", bgT.localRotation).Ease(EaseType.EaseInOutSine));

		SpriteRenderer r = stars[index].GetComponent<SpriteRenderer>();
		HOTween.From(r, animTime * 0.5f,
			new TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f)).Ease(EaseType.EaseOutSine));

		// With 3 stars, indexes 0 and 1 wait and start the next star, and index 2 ends the chain.
		if (index < totalStar - 1)
		{
			yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));
			StartCoroutine(ShowScoreStar(index + 1, delay));
		}
	}

	private void OnScoreStarRotationAnimUpdate(TweenEvent data)
	{
		var tr = (Transform) data.parms[0];
		tr.localRotation = Quaternion.Euler(0f, 0f, starAnimRotation);
	}

	/// <summary>
	/// Runs when a star's scale tween completes, with the star's index passed in through the tween
	/// parameters. Reparenting the star to its background lets the background's idle pulse carry
	/// it.
	/// </summary>
	private void OnScoreStarAnimDidFinish(TweenEvent data)
	{
		int index = (int) data.parms[0];
		starParticles[index].gameObject.SetActive(true);
		stars[index].transform.parent = starBgs[index].transform;

		popup.Shake(scoreTitleAnimTime, 0.5f, UpdateType.TimeScaleIndependentUpdate);

		soundManager.Play(soundStars[index]);
		playingStarAnimIndex = -1;

		// Only the last earned star ends the star phase and starts the idle pulse.
		if (index == totalStar - 1)
		{
			isStarAnimPlaying = false;

			// play star idle animation
			PlayStarIdleAnimation();
		}
	}

	/// <summary>
	/// One cycle lasts 6.2 s for each background (2 + 0.3 + 0.2 + 0.3 + 3.4, and likewise with 2.2
	/// + 3.2 and 2.4 + 3). So the pulses stay 0.2 s apart indefinitely, on all three backgrounds
	/// whether or not their star was earned.
	/// </summary>
	private void PlayStarIdleAnimation()
	{
		PlayStarIdleAnimation(0, 2f, 3.4f);
		PlayStarIdleAnimation(1, 2.2f, 3.2f);
		PlayStarIdleAnimation(2, 2.4f, 3f);
	}

	/// <summary>
	/// Builds a sequence that restarts endlessly: wait, grow 3% over 0.3 s, hold 0.2 s, shrink back
	/// over 0.3 s, then wait.
	/// </summary>
	private void PlayStarIdleAnimation(int starIndex, float startDelay, float endDelay)
	{
		var starBgTr = starBgs[starIndex].transform;
		var starBgTrScale = starBgTr.localScale;

		var tweenA = HOTween.To(starBgTr, 0.3f, new TweenParms().Prop("localScale", starBgTrScale * 1.03f).Ease(EaseType.EaseInOutSine));
		var tweenB = HOTween.To(starBgTr, 0.3f, new TweenParms().Prop("localScale", starBgTrScale).Ease(EaseType.EaseInOutSine));

		var seq = new Sequence(new SequenceParms());
		seq.AppendInterval(startDelay);
		seq.Append(tweenA);
		seq.AppendInterval(0.2f);
		seq.Append(tweenB);
		seq.AppendInterval(endDelay);

		seq.loops = -1;
		seq.loopType = LoopType.Restart;
		seq.Play();
	}

	#endregion

	#region Reward Animation

	/// <summary>
	/// With no coins to give, the phase finishes at once, which still leads to the level reward
	/// popup.
	/// </summary>
	private void PlayRewardAnimation()
	{
		isRewardAnimPlaying = true;
		if (totalRewards <= 0)
		{
			OnRewardAnimationDidFinish();
		}
		else
		{
			// Counts rewardAnimReward up from its current value to totalRewards over 0.3 s,
			// re-centering the label on each update.
			HOTween.To(this, 0.3f,
				new TweenParms().Prop("rewardAnimReward", totalRewards)
					.OnUpdate(OnRewardAnimationUpdate)
					.OnComplete(gameObject, "OnRewardAnimationDidFinish"));
		}
	}

	private void OnRewardAnimationUpdate()
	{
		SetReward(rewardAnimReward);
	}

	private void OnRewardAnimationDidFinish()
	{
		isRewardAnimPlaying = false;

		if (levelRewardDataToShow != null)
		{
			ShowLevelRewardsPopup();
		}
	}

	#endregion

	#region Reward Animation / Helper Methods

	/// <summary>
	/// Centers the text and icon as one group. For a text width of 0.4 and an icon width of 0.2,
	/// the group width is 0.65, the label sits at x -0.125 and the icon at 0.225, leaving the 0.05
	/// gap between them.
	/// </summary>
	private void SetReward(int coinCount)
	{
		rewardLabel.text = coinCount.ToString();

		float gap = 0.05f;
		float coinTextWidth = Ixtefen.Utils.GetTextWidth(rewardLabel, true);
		float coinIconWidth = rewardIcon.GetComponent<Renderer>().bounds.size.x;
		float width = coinTextWidth + coinIconWidth + gap;

		Transform t = rewardLabel.transform;
		Vector3 pos = t.localPosition;
		pos.x = -(width * 0.5f) + (coinTextWidth * 0.5f);
		t.localPosition = pos;

		t = rewardIcon.transform;
		pos = t.localPosition;
		pos.x = (width * 0.5f) - (coinIconWidth * 0.5f);
		t.localPosition = pos;
	}

	private int GetRewardAmount(int starCount)
	{
		return dataManager.basicSettings.levelCompleteReward * starCount;
	}

	#endregion

	#region Force to finish animations

	/// <summary>
	/// Snaps whatever is still running to its final state and reports whether anything changed. A
	/// star phase cut short also forces the score and reward to their end states, and a cut score
	/// phase forces the reward. The final Kill(this) stops the count-up tweens, so their completion
	/// callbacks do not run; TryToLeavePage shows the level reward popup in their place.
	/// </summary>
	private bool FinishAnimations()
	{
		bool isChanged1 = false, isChanged2 = false, isChanged3 = false;

		// star anim
		if (isStarAnimPlaying)
		{
			// star anim
			for (int i = 0; i < totalStar; i++)
			{
				// Each earned star is placed straight onto its background at full size, upright
				// and opaque.
				Transform t = stars[i].transform;
				Transform bgT = starBgs[i].transform;
				SpriteRenderer r = stars[i].GetComponent<SpriteRenderer>();
				HOTween.Kill(t);
				HOTween.Kill(r);

				// Only the earned stars are shown.
				t.parent = bgT;
				t.localPosition = Vector3.zero;
				t.localScale = Vector3.one;
				t.localRotation = Quaternion.identity;
				r.color = Color.white;

				t.gameObject.SetActive(true);
			}

			// Plays the sound of the star that was mid-drop, since the kill above stops its
			// completion callback.
			if (playingStarAnimIndex >= 0) soundManager.Play(soundStars[playingStarAnimIndex]);
			isStarAnimPlaying = false;
			isChanged1 = true;
		}
		

		// score anim
		if (isChanged1 || isScoreAnimPlaying)
		{
			HOTween.Kill(scoreTitleLabel);
			HOTween.Kill(scoreTitleLabel.transform);
			var color = scoreTitleLabel.color;
			color.a = 1f;
			scoreTitleLabel.color = color;
			scoreTitleLabel.transform.localScale = Vector3.one;
			scoreTitleLabel.text = GetScoreTotalTitle();
			scoreLabel.text = totalScore.ToString("n0");
			isScoreAnimPlaying = false;
			isChanged2 = true;
		}

		if (isChanged1 || isChanged2 || isRewardAnimPlaying)
		{
			isRewardAnimPlaying = false;
			isChanged3 = true;
			SetReward(totalRewards);
		}

		if (isChanged1 || isChanged2 || isChanged3)
		{
			HOTween.Kill(this); // clear animation
	
			return true;
		}

		return false;
	}

	/// <summary>
	/// Waits without time scale so the snapped end state stays visible before the reward popup
	/// covers it.
	/// </summary>
	private IEnumerator ShowLevelRewardsPopup(float delay)
	{
		yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));
		ShowLevelRewardsPopup();
	}

	/// <summary>
	/// Clears the pending reward after showing it, so a second call does nothing.
	/// </summary>
	private void ShowLevelRewardsPopup()
	{
		if (levelRewardDataToShow == null)
			return;
	
		var levelRewardPopup = PopupManager.CreateLevelReward(levelRewardDataToShow);
		levelRewardPopup.Show();

		levelRewardDataToShow = null;
	}

	#endregion

	#region Stats

	private void LogEvent(string eventName)
	{
		AnalyticsManager.LogEvent("UI:LevelComplete:" + eventName);
	}

	#endregion

	#region UI Events

	/// <summary>
	/// If a reward popup is pending, the press only shows it. If animations were snapped, the
	/// action waits 0.5 s so the final state is briefly visible.
	/// </summary>
	void On_ButtonUp(Button button)
	{
		if (button == null) return;

		bool animationForceToFinish;
		if (!TryToLeavePage(out animationForceToFinish)) return;

		string name = button.buttonName;

		// buttons
		if (name == "Restart")
		{
			StartCoroutine(RestartGame(animationForceToFinish ? 0.5f : 0f));
			LogEvent("Restart");
		}
		else if (name == "Next")
		{
			StartCoroutine(GotoTheNextLevel(animationForceToFinish ? 0.5f : 0f));
			LogEvent("Next");
		}
	}

	private IEnumerator RestartGame(float delay)
	{
		yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));

		gameController.HardReset();

		popup.SetCloseCallBack(gameController.gameObject, "StartGame");
		popup.Close();
	}

	private IEnumerator GotoTheNextLevel(float delay)
	{
		// wait anim
		yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));

		// Clamped to the level count, so finishing level 50 of 50 goes back to level 50.
		int nextLevel = Mathf.Min(level + 1, dataManager.levels.Length);
		gameController.GoBackToMap(nextLevel, true);
	}

	public override void OnButtonStatusChanged(bool enabled)
	{
		btnRestart.isActive = enabled;
		btnNext.isActive = enabled;
	}

	public override void OnCloseButtonPressed()
	{
		bool animationForceToFinish;
		if (!TryToLeavePage(out animationForceToFinish)) return;

		gameController.GoBackToMap();
		LogEvent("Close");
	}

	/// <summary>
	/// Returns false while a level reward popup is pending. The popup is shown, after 0.25 s if
	/// animations were just snapped, and the caller stays on the page, so a later press leaves.
	/// </summary>
	private bool TryToLeavePage(out bool animationForceToFinish)
	{
		animationForceToFinish = FinishAnimations();
		
		if (levelRewardDataToShow != null)
		{
			if (animationForceToFinish)
			{
				StartCoroutine(ShowLevelRewardsPopup(0.25f));
			}
			else
			{
				ShowLevelRewardsPopup();
			}

			return false;
		}

		return true;
	}

	#endregion

	#region Popup Callbacks

	public override void OnEnterScreen()
	{
		base.OnEnterScreen();

		PlayScoreAnimation();
		StartCoroutine(PlayScoreStarAnimation());
	}

	/// <summary>
	/// Stops the tweens on this object and, if stars are still dropping, on each star, so no
	/// completion callback fires after the popup leaves.
	/// </summary>
	public override void OnWillExitScreen()
	{
		base.OnWillExitScreen();

		HOTween.Kill(this);

		if (isStarAnimPlaying)
		{
			// star anim
			foreach (var obj in stars)
			{
				HOTween.Kill(obj.transform);
				HOTween.Kill(obj.GetComponent<Renderer>());
			}

			isStarAnimPlaying = false;
		}
	}

	#endregion

}

/// <summary>
/// One queued count-up step: the title shown while it plays and the points it adds to the running
/// total.
/// </summary>
internal class ScoreAnimItem
{
	public string title;
	public int score;

	public ScoreAnimItem(string aTitle, int aScore)
	{
		title = aTitle;
		score = aScore;
	}
}
