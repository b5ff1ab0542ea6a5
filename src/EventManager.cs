/*
 * Acts as a global publish-subscribe hub. Each static event has a matching static raiser method
 * that invokes it only when at least one handler is attached, so callers can fire an event without
 * checking for listeners. Other classes attach their own handlers, as MusicManager does for music
 * status and OfferManager does for user and starter pack changes. Static events keep their
 * handlers for the life of the application, so those classes must detach when they go away.
 * Handlers run synchronously on the raiser's thread, in the order they were added, and an
 * exception from one skips the rest and reaches the raiser.
 */
using UnityEngine;

/// <summary>
/// Every event and raiser is static, so code reaches them through the class name and no instance
/// has to exist for events to flow.
/// </summary>
public class EventManager : MonoBehaviour {

	/// <summary>
	/// Signature for notifications that carry no data, so a handler that needs the new value must
	/// fetch it from its owner.
	/// </summary>
	public delegate void SimpleAction();
	/// <summary>
	/// Carries the value given to ShapeSliced unchanged; its range is set by the caller and is not
	/// checked here.
	/// </summary>
	public delegate void ShapeSliceAction(float slicePercentage);
	public delegate void BonusAction(Bonus bonus);
	public delegate void BoosterAction(BoosterType boosterType);
	public delegate void ShieldAction(int count);
	public delegate void DragonBreathBoosterAction(iSlash.Direction windDirection);
	/// <summary>
	/// These two are separate parameterless delegates from SimpleAction. Handlers for app version
	/// and game data events are therefore typed by these names, although all three signatures are
	/// identical.
	/// </summary>
	public delegate void AppVersionAction();
	public delegate void GameDataAction();
	
	public delegate void AudioAction(bool enabled);
	public delegate void PopupAction(Popup popup);
	/// <summary>
	/// Takes the target amount, the duration and a start delay; only the delay has a default in
	/// FadeToBlack.
	/// </summary>
	public delegate void FadeToBlackAction(float amount, float time, float delay);
	/// <summary>
	/// Unlike the black fade, the white fade takes no amount, only a duration and a delay.
	/// </summary>
	public delegate void FadeToWhiteAction(float time, float delay);
	public delegate void AndroidButtonAction();
	
	/// <summary>
	/// Passes both the new player identifier and that player's data, so a handler can rebuild its
	/// state without a second lookup.
	/// </summary>
	public delegate void UserChangeAction(string playerId, UserData userData);
	public delegate void UserDataAction(UserData userData);
	public delegate void LevelDataAction(LevelMode levelMode, UserData userData);
	/// <summary>
	/// A roadblock is identified by its level mode plus a string id; the unlock event and the
	/// friend-pass event share this pair.
	/// </summary>
	public delegate void RoadblockAction(LevelMode levelMode, string roadblockId);
	public delegate void TimerAction(Timer timer);
	public delegate void InGameItemAction(InGameItem item);
	public delegate void StarterPackAction(bool active);
	public delegate void StarterExpirePackAction(int id);
	public delegate void TutorialEventAction(TutorialType type);
	public delegate void TutorialActionAction(TutorialAction action);
	public delegate void EnergyReceivedAction(int count);
	/// <summary>
	/// Uses the nested struct of QualityManager, which raises the event after every settings
	/// change, including the first one applied by Init.
	/// </summary>
	public delegate void QualitySettingsAction(QualityManager.QualityLevelSettings settings);
	public delegate void SceneAction(string sceneName);
	
	/// <summary>
	/// An event field starts null and becomes non-null when its first handler is attached.
	/// Detaching the last handler makes it null again, and that null is what every raiser tests.
	/// </summary>
	public static event SimpleAction OnGameReady;
	public static event SimpleAction OnGameStart;
	public static event SimpleAction OnGameReset;
	/// <summary>
	/// This is a second reset notification, distinct from OnGameReset. Which of the two runs first
	/// depends only on when callers invoke GameReset and GameLateReset.
	/// </summary>
	public static event SimpleAction OnGameLateReset;
	public static event SimpleAction OnGameOver;
	public static event SimpleAction OnLevelComplete;
	/// <summary>
	/// Raised by GamePaused, and OnGameResume below by GameResumed; the raiser names differ from
	/// the event names.
	/// </summary>
	public static event SimpleAction OnGamePause;
	public static event SimpleAction OnGameResume;
	public static event SimpleAction OnPlayerGetDamage;
	public static event SimpleAction OnExplodableStarCountChanged;
	public static event SimpleAction OnIronObjectCountChanged;
	public static event ShapeSliceAction OnShapeSliced;
	public static event BonusAction OnBonusThrowed;
	public static event BonusAction OnBonusUsed;
	public static event BoosterAction OnBoosterUsed;
	public static event ShieldAction OnShieldCountChanged;
	public static event DragonBreathBoosterAction OnDragonBreathPowerUpUsed;
	public static event SimpleAction OnCloudEnterScreen;
	public static event SimpleAction OnCloudExitScreen;
	public static event SimpleAction OnBossSmokeStart;
	public static event SimpleAction OnBossSmokeEnd;
	public static event SimpleAction OnPowerComboStart;
	public static event SimpleAction OnPowerComboEnd;
	public static event SimpleAction OnHardCoinCountChanged;
	public static event SimpleAction OnSoftCoinCountChanged;
	public static event InGameItemAction OnInGameItemChanged;
	public static event StarterPackAction OnStarterPackStatusChanged;
	/// <summary>
	/// Raised with a starter pack id; OfferManager's handler drops its timer reference whatever id
	/// it receives.
	/// </summary>
	public static event StarterExpirePackAction OnStarterPackExpired;
	/// <summary>
	/// These are per-popup notifications, separate from the layer-wide OnPopupLayerVisible and
	/// OnPopupLayerInvisible pair below.
	/// </summary>
	public static event PopupAction OnPopupVisible;
	public static event PopupAction OnPopupInvisible;
	public static event SimpleAction OnPopupLayerVisible;
	public static event SimpleAction OnPopupLayerInvisible;
	public static event FadeToBlackAction OnFadeToBlack;
	public static event FadeToWhiteAction OnFadeToWhite;
	/// <summary>
	/// MusicManager subscribes to the music flag to start or stop its current track; the sound flag
	/// is a separate event.
	/// </summary>
	public static event AudioAction OnMusicStatusChanged;
	public static event AudioAction OnSoundStatusChanged;
	public static event TutorialEventAction OnTutorialStart;
	public static event TutorialEventAction OnTutorialComplete;
	public static event TutorialActionAction OnTutorialActionStart;
	public static event TutorialActionAction OnTutorialActionEnd;
	public static event EnergyReceivedAction OnEnergyReceivedFromFriend;
	public static event RoadblockAction OnRoadblockUnlocked;
	public static event RoadblockAction OnRoadblockFriendPassReceived;
	/// <summary>
	/// Both of these drive OfferManager's starter pack state. Raising either can add, replace or
	/// remove its timer and raise OnStarterPackStatusChanged from inside the handler.
	/// </summary>
	public static event UserChangeAction OnUserChanged;
	public static event UserDataAction OnUserDataChanged;
	public static event SimpleAction OnUserDataSaved;
	public static event SimpleAction OnUserDataSaveFailed;
	public static event LevelDataAction OnUserLevelStatusChanged;
	public static event SimpleAction OnUserRewardsChanged;
	public static event SimpleAction OnUserSegmentChanged;
	public static event TimerAction OnTimerIsUp;
	public static event AppVersionAction OnAppUpdateRequired;
	public static event AppVersionAction OnAppUpdateRecommended;
	public static event GameDataAction OnNewLevelDataReady;
	public static event GameDataAction OnNewGameSettingsReady;
	public static event GameDataAction OnLevelDataChanged;
	public static event GameDataAction OnGameSettingsChanged;
	/// <summary>
	/// Raised by QualityManager.SetQualitySettings with the full settings value, including changes
	/// made from its debug buttons.
	/// </summary>
	public static event QualitySettingsAction OnQualitySettingsChanged;
	public static event SceneAction OnSceneChanged;
	public static event SimpleAction OnLanguageChanged;
	public static event AndroidButtonAction OnAndroidBackButtonPressed;

	/// <summary>
	/// Every raiser has this shape: test the event for null, then invoke it. Raising an event with
	/// no listeners is therefore a no-op rather than a NullReferenceException.
	/// </summary>
	public static void GameReady () {
	    if (OnGameReady != null) {
		    OnGameReady();
	    }
	}
	
	public static void GameStart () {
		if (OnGameStart != null) {
			OnGameStart();
		}
	}
	
	public static void GameLateReset () {
		if (OnGameLateReset != null) {
			OnGameLateReset();
		}
	}

	public static void GameReset () {
		if (OnGameReset != null) {
			OnGameReset();
		}
	}

	public static void GameOver () {
		if (OnGameOver != null) {
			OnGameOver();
		}
	}

	public static void PlayerGetDamage () {
		if (OnPlayerGetDamage != null) {
			OnPlayerGetDamage();
		}
	}

	public static void LevelComplete () {
		if (OnLevelComplete != null) {
			OnLevelComplete();
		}
	}

	/// <summary>
	/// The raiser is named GamePaused, but the event it fires is OnGamePause.
	/// </summary>
	public static void GamePaused () {
		if (OnGamePause != null) {
			OnGamePause();
		}
	}

	public static void GameResumed () {
		if (OnGameResume != null) {
			OnGameResume();
		}
	}

	public static void ExplodableStarCountChanged () {
		if (OnExplodableStarCountChanged != null) {
			OnExplodableStarCountChanged();
		}
	}

	public static void IronObjectCountChanged () {
		if (OnIronObjectCountChanged != null) {
			OnIronObjectCountChanged();
		}
	}

	/// <summary>
	/// Forwards the percentage as given; no clamping or validation happens here.
	/// </summary>
	public static void ShapeSliced (float slicePercentage) {
		if (OnShapeSliced != null) {
			OnShapeSliced(slicePercentage);
		}
	}

	public static void BonusThrowed (Bonus bonus) {
		if (OnBonusThrowed != null) {
			OnBonusThrowed(bonus);
		}
	}

	public static void BonusUsed (Bonus bonus) {
		if (OnBonusUsed != null) {
			OnBonusUsed(bonus);
		}
	}
	
	public static void BoosterUsed (BoosterType boosterType) {
		if (OnBoosterUsed != null) {
			OnBoosterUsed(boosterType);
		}
	}

	public static void ShieldCountChanged (int count) {
		if (OnShieldCountChanged != null) {
			OnShieldCountChanged(count);
		}
	}
	
	public static void DragonBreathPowerUpUsed (iSlash.Direction windDirection) {
		if (OnDragonBreathPowerUpUsed != null) {
			OnDragonBreathPowerUpUsed(windDirection);
		}
	}

	public static void CloudEnterScreen () {
		if (OnCloudEnterScreen != null) {
			OnCloudEnterScreen();
		}
	}

	public static void CloudExitScreen () {
		if (OnCloudExitScreen != null) {
			OnCloudExitScreen();
		}
	}

	public static void BossSmokeStart () {
		if (OnBossSmokeStart != null) {
			OnBossSmokeStart();
		}
	}

	public static void BossSmokeEnd () {
		if (OnBossSmokeEnd != null) {
			OnBossSmokeEnd();
		}
	}

	public static void PowerComboStart () {
		if (OnPowerComboStart != null) {
			OnPowerComboStart();
		}
	}

	public static void PowerComboEnd () {
		if (OnPowerComboEnd != null) {
			OnPowerComboEnd();
		}
	}

	public static void HardCoinCountChanged () {
		if (OnHardCoinCountChanged != null) {
			OnHardCoinCountChanged();
		}
	}

	public static void SoftCoinCountChanged () {
		if (OnSoftCoinCountChanged != null) {
			OnSoftCoinCountChanged();
		}
	}

	public static void InGameItemChanged (InGameItem item) {
		if (OnInGameItemChanged != null) {
			OnInGameItemChanged(item);
		}
	}

	/// <summary>
	/// OfferManager raises this with false when a pack is bought or its timer is dropped. It raises
	/// it with true when it sets up a timer for a current or newly chosen offer.
	/// </summary>
	public static void StarterPackStatusChanged (bool active)
	{
		if (OnStarterPackStatusChanged != null) {
			OnStarterPackStatusChanged(active);
		}
	}

	/// <summary>
	/// Only notifies listeners; it does not touch DataManager or MainTimer itself.
	/// </summary>
	public static void StarterPackExpired (int id)
	{
		if (OnStarterPackExpired != null) {
			OnStarterPackExpired(id);
		}
	}

	public static void PopupVisible (Popup popup) {
		if (OnPopupVisible != null) {
			OnPopupVisible(popup);
		}
	}

	public static void PopupInvisible (Popup popup) {
		if (OnPopupInvisible != null) {
			OnPopupInvisible(popup);
		}
	}

	public static void PopupLayerVisible ()
	{
		if (OnPopupLayerVisible != null) {
			OnPopupLayerVisible();
		}
	}
	
	public static void PopupLayerInvisible ()
	{
		if (OnPopupLayerInvisible != null) {
			OnPopupLayerInvisible();
		}
	}
	
	/// <summary>
	/// The delay defaults to 0 so a caller can fade at once; amount and time pass through
	/// untouched.
	/// </summary>
	public static void FadeToBlack (float amount, float time, float delay = 0) {
		if (OnFadeToBlack != null) {
			OnFadeToBlack(amount, time, delay);
		}
	}

	public static void FadeToWhite (float time, float delay = 0) {
		if (OnFadeToWhite != null) {
			OnFadeToWhite(time, delay);
		}
	}

	public static void MusicStatusChanged (bool enabled) {
		if (OnMusicStatusChanged != null) {
			OnMusicStatusChanged(enabled);
		}
	}
	
	public static void SoundStatusChanged (bool enabled) {
		if (OnSoundStatusChanged != null) {
			OnSoundStatusChanged(enabled);
		}
	}

	public static void TutorialStart (TutorialType type)
	{
		if (OnTutorialStart != null) {
			OnTutorialStart(type);
		}
	}

	public static void TutorialComplete (TutorialType type)
	{
		if (OnTutorialComplete != null) {
			OnTutorialComplete(type);
		}
	}

	public static void TutorialActionStart (TutorialAction action)
	{
		if (OnTutorialActionStart != null) {
			OnTutorialActionStart(action);
		}
	}

	public static void TutorialActionEnd (TutorialAction action)
	{
		if (OnTutorialActionEnd != null) {
			OnTutorialActionEnd(action);
		}
	}

	public static void EnergyReceivedFromFriend (int count)
	{
		if (OnEnergyReceivedFromFriend != null) {
			OnEnergyReceivedFromFriend(count);
		}
	}

	public static void RoadblockUnlocked (LevelMode levelMode, string roadblockId)
	{
		if (OnRoadblockUnlocked != null) {
			OnRoadblockUnlocked(levelMode, roadblockId);
		}
	}

	public static void RoadblockFriendPassReceived (LevelMode levelMode, string roadblockId)
	{
		if (OnRoadblockFriendPassReceived != null) {
			OnRoadblockFriendPassReceived(levelMode, roadblockId);
		}
	}

	/// <summary>
	/// Handlers run before this returns, so state they change, such as OfferManager's starter pack
	/// timer, is already updated when the caller continues.
	/// </summary>
	public static void UserChanged (string playerId, UserData userData)
	{
		if (OnUserChanged != null) {
			OnUserChanged(playerId, userData);
		}
	}

	public static void UserDataChanged (UserData userData)
	{
		if (OnUserDataChanged != null) {
			OnUserDataChanged(userData);
		}
	}

	public static void UserDataSaved ()
	{
		if (OnUserDataSaved != null) {
			OnUserDataSaved();
		}
	}

	public static void UserDataSaveFailed ()
	{
		if (OnUserDataSaveFailed != null) {
			OnUserDataSaveFailed();
		}
	}

	public static void UserLevelStatusChanged (LevelMode levelMode, UserData userData)
	{
		if (OnUserLevelStatusChanged != null) {
			OnUserLevelStatusChanged(levelMode, userData);
		}
	}

	public static void UserRewardsChanged ()
	{
		if (OnUserRewardsChanged != null) {
			OnUserRewardsChanged();
		}
	}


	public static void UserSegmentChanged ()
	{
		if (OnUserSegmentChanged != null) {
			OnUserSegmentChanged();
		}
	}

    /// <summary>
    /// Passes the timer whose time is up; which timers arrive here depends on the timer code that
    /// calls it.
    /// </summary>
    public static void TimerIsUp (Timer timer)
    {
        if (OnTimerIsUp != null) {
            OnTimerIsUp(timer);
        }
    }

	public static void AppUpdateRequired ()
	{
		if (OnAppUpdateRequired != null) {
			OnAppUpdateRequired();
		}
	}

	public static void AppUpdateRecommended ()
	{
		if (OnAppUpdateRecommended != null) {
			OnAppUpdateRecommended();
		}
	}

	public static void NewLevelDataReady ()
	{
		if (OnNewLevelDataReady != null) {
			OnNewLevelDataReady();
		}
	}

	public static void NewGameSettingsReady ()
	{
		if (OnNewGameSettingsReady != null) {
			OnNewGameSettingsReady();
		}
	}

    public static void LevelDataChanged ()
	{
		if (OnLevelDataChanged != null) {
			OnLevelDataChanged();
		}
	}

    public static void GameSettingsChanged ()
	{
		if (OnGameSettingsChanged != null) {
			OnGameSettingsChanged();
		}
	}

    public static void QualitySettingsChanged (QualityManager.QualityLevelSettings settings)
    {
        if (OnQualitySettingsChanged != null) {
            OnQualitySettingsChanged(settings);
        }
    }

	public static void SceneChanged (string sceneName)
	{
		if (OnSceneChanged != null) {
			OnSceneChanged(sceneName);
		}
	}

	public static void LanguageChanged () {
		if (OnLanguageChanged != null) {
			OnLanguageChanged();
		}
	}

	/// <summary>
	/// Every subscribed handler runs on each press, in subscription order, so several listeners all
	/// react to one press.
	/// </summary>
	public static void AndroidBackButtonPressed () {
		if (OnAndroidBackButtonPressed != null) {
			OnAndroidBackButtonPressed();
		}
	}
}
