/*
 * Static factory that builds each named popup through one shared PopupController. Each Create
 * method asks the controller for a popup by name, casts its content to the expected type,
 * initialises that content with the arguments and returns the popup. SetController must run first,
 * because popupController starts null and every Create method uses it. None of these methods calls
 * Show; callers such as BoosterBuyPopupContent call Show on the result or chain it with
 * SetNextPopup. Level start and level complete popups also get a leaderboard when the Facebook
 * check passes.
 */
using UnityEngine;

/// <summary>
/// Creates popups for user from given specifications.
/// </summary>
public static class PopupManager {
	/// <summary>
	/// Null until SetController runs; every Create call goes through it.
	/// </summary>
	private static PopupController popupController = null;

	public static void SetController(PopupController controller){
		popupController = controller;
	}

	/// <summary>
	/// neededCoin goes to the coin popup's Init. BoosterBuyPopupContent passes the shortfall, so
	/// cost 50 with 30 owned gives 20, while callers that omit it pass 0.
	/// </summary>
	public static Popup CreateHardCoinBuyPopup(string refererInfo, int neededCoin = 0){
		// The name must select a popup whose content is a HardCoinBuyPopupContent, or the cast
		// below fails; the same rule holds for each factory and its content type.
		Popup popup = popupController.CreatePopup("Hard Coin Buy");		
		((HardCoinBuyPopupContent) popup.content).Init(refererInfo, neededCoin);

		return popup;
	}

	public static Popup CreateSoftCoinBuyPopup(string refererInfo, int neededCoun = 0) {
		Popup popup = popupController.CreatePopup("Soft Coin Buy");
		((SoftCoinBuyPopupContent)popup.content).Init(refererInfo, neededCoun);

        return popup;
	}
	
	/// <summary>
	/// useSpecialCost makes the content use the booster's special cost instead of its regular one.
	/// </summary>
	public static Popup CreateBoosterBuyPopup(BoosterType boosterType, bool isPreBooster, bool useSpecialCost){
		Popup popup = popupController.CreatePopup("Booster Buy");		
		((BoosterBuyPopupContent) popup.content).Init(boosterType, isPreBooster, useSpecialCost);

		return popup;
	}

	public static Popup CreateBoosterUnlockPopup(BoosterType boosterType){
		Popup popup = popupController.CreatePopup("Booster Unlock");		
		((BoosterUnlockPopupContent) popup.content).Init(boosterType);

		return popup;
	}

	/// <summary>
	/// Uses the same Energy Buy popup as the three CreateOutOfEnergyPopup overloads; only the Init
	/// call differs.
	/// </summary>
	public static Popup CreateEnergyBuyPopup(string refererInfo, GameController gameController = null) {
		Popup popup = popupController.CreatePopup("Energy Buy");		
		((EnergyBuyPopupContent) popup.content).Init(refererInfo, false);

		return popup;
	}

	/// <summary>
	/// The out-of-energy overloads differ only in what they forward: the referer text alone, the
	/// text with a GameController, or the text with the referring popup and a controller.
	/// </summary>
	public static Popup CreateOutOfEnergyPopup(string refererInfo) {
		Popup popup = popupController.CreatePopup("Energy Buy");		
		((EnergyBuyPopupContent) popup.content).InitOutOfEnergy(refererInfo);

		return popup;
	}

	public static Popup CreateOutOfEnergyPopup(GameController gameController, string refererInfo) {
		Popup popup = popupController.CreatePopup("Energy Buy");		
		((EnergyBuyPopupContent) popup.content).InitOutOfEnergy(gameController, refererInfo, false);

		return popup;
	}

	public static Popup CreateOutOfEnergyPopup(Popup refererPopup, string refererInfo, GameController gameController) {
		Popup popup = popupController.CreatePopup("Energy Buy");
		((EnergyBuyPopupContent) popup.content).InitOutOfEnergy(refererPopup, refererInfo, gameController);
		
		return popup;
	}

	public static Popup CreateEnergyBuyBigPopup(string refererInfo) {
		Popup popup = popupController.CreatePopup("Energy Buy Big");		
		((EnergyBuyBigPopupContent) popup.content).Init(refererInfo, false);

		return popup;
	}

	public static Popup CreateExtraSlashBuyPopup(GameController gameController, float targetPercent, bool showBamboo) {
		Popup popup = popupController.CreatePopup("Extra Slash Buy");		
		((ExtraSlashBuyContent) popup.content).Init(gameController, targetPercent, showBamboo);
		
		return popup;
	}

	/// <summary>
	/// Unlike the other factories, this one calls no content Init.
	/// </summary>
	public static Popup CreateItemBuyInfoPopup() {
		Popup popup = popupController.CreatePopup("Item Buy Info");
		
		return popup;
	}

	public static Popup CreateLevelStartPopup(int level){
		Popup popup = popupController.CreatePopup("Level Start");
		((LevelStartPopupContent) popup.content).Init(level);
		// The leaderboard is attached after Init, and only when AddLeaderboardPopup's login check
		// passes.
		AddLeaderboardPopup(popup, level);

		return popup;
	}
	
	/// <summary>
	/// Builds the Level Boss popup, separate from the Boss Booster Helper popup built for a
	/// GameController below.
	/// </summary>
	public static Popup CreateBossBoosterPopup(int level) {
		Popup popup = popupController.CreatePopup("Level Boss");
		((BossBoosterPopupContent) popup.content).Init(level);
		
		return popup;
	}

	public static Popup CreateBossBoosterHelperPopup(GameController gameController) {
		Popup popup = popupController.CreatePopup("Boss Booster Helper");		
		((BossBoosterHelperPopupContent) popup.content).Init(gameController);
		
		return popup;
	}

	public static Popup CreatePausePopup(int level, GameController gameController){
		Popup popup = popupController.CreatePopup("Pause");
		((PausePopupContent) popup.content).Init(level, gameController);

		return popup;
	}
	
	public static Popup CreateQuitLevelPopup(GameController gameController) {
		Popup popup = popupController.CreatePopup("Quit Level");
		((QuitLevelPopupContent) popup.content).Init(gameController);
		
		return popup;
	}

	public static Popup CreateLevelCompletePopup(GameController gameController){
		Popup popup = popupController.CreatePopup("Level Complete");
		((LevelCompletePopupContent) popup.content).Init(gameController);
		// gameController must not be null, because its level selects the leaderboard.
		AddLeaderboardPopup(popup, gameController.level);

		return popup;
	}

	public static Popup CreateSaveMePopup(GameController gameController, float targetPercent, bool showBamboo){
		Popup popup = popupController.CreatePopup("Save Me");
		((SaveMeContent) popup.content).Init(gameController, targetPercent, showBamboo);
		
		return popup;
	}

	public static Popup CreateLevelModeRequiretments(LevelMode mode) {
		Popup popup = popupController.CreatePopup("Level Mode Req");
		((LevelModeReqContent) popup.content).Init(mode);
		
		return popup;
	}
	
	public static Popup CreateLevelModeUnlocked(MapMenu mapMenu, LevelMode mode) {
		Popup popup = popupController.CreatePopup("Level Mode Unlocked");
		((LevelModeUnlockedContent) popup.content).Init(mapMenu, mode);
		
		return popup;
	}
	
	/// <summary>
	/// BoosterBuyPopupContent shows this popup with Show(true, true) right after creating it.
	/// </summary>
	public static Popup CreateError(){
		Popup popup = popupController.CreatePopup("Error");
		((ErrorPopupContent) popup.content).Init();
		
		return popup;
	}
	public static Popup CreateMessages(){
		Popup popup = popupController.CreatePopup("Messages");
		((MessagesContent) popup.content).Init();
		
		return popup;
	}

	public static Popup CreateFriendList(FriendListContent.ActionType actionType, string roadblockId = null, string refererInfo = null) {
		Popup popup = popupController.CreatePopup("Friend List");
		((FriendListContent) popup.content).Init(actionType, roadblockId, refererInfo);
		
		return popup;
	}

	public static Popup CreateRoadblock(string roadblockId) {
		Popup popup = popupController.CreatePopup("Roadblock");
		((RoadblockContent) popup.content).Init(roadblockId);
		
		return popup;
	}

	public static Popup CreateStarterPack(string refererInfo) {
		Popup popup = popupController.CreatePopup("Starter Pack");
		((StarterPackContent) popup.content).Init(refererInfo);
		
		return popup;
	}

	public static Popup CreateSettings(string refererInfo) {
		Popup popup = popupController.CreatePopup("Settings");
		((SettingsPopupContent) popup.content).Init(refererInfo);
		
		return popup;
	}

    public static Popup CreateAppUpdate(bool isMajorUpdate) {
        Popup popup = popupController.CreatePopup("App Update");
        ((AppUpdatePopupContent)popup.content).Init(isMajorUpdate);

        return popup;
    }

	public static Popup CreateFacebookConnect(string reasonInfo) {
		Popup popup = popupController.CreatePopup("Facebook Connect");
		((FacebookConnectContent) popup.content).Init(reasonInfo);
		
		return popup;
	}
	/// <summary>
	/// isCloseButtonVisible defaults to true and is forwarded unchanged to the content's Init.
	/// </summary>
	public static Popup CreateTextInfo(string popupTitle, string textTitle, string text, string buttonText, bool isCloseButtonVisible = true) {
		Popup popup = popupController.CreatePopup("Text Info");
		((TextInfoPopupContent) popup.content).Init(popupTitle, textTitle, text, buttonText, isCloseButtonVisible);
		
		return popup;
	}

	public static Popup CreateUserDataSaveFailed(string popupTitle, string text, string buttonText) {
		Popup popup = popupController.CreatePopup("User Data Save Failed");
		((UserDataSaveFailedPopupContent) popup.content).Init(popupTitle, text, buttonText);
		
		return popup;
	}

	public static Popup CreateLevelReward(RewardData rewardData) {
		Popup popup = popupController.CreatePopup("Level Reward");
		((LevelRewardContent) popup.content).Init(rewardData);
		
		return popup;
	}

	public static Popup CreateAbout() {
        Popup popup = popupController.CreatePopup("About");
        ((AboutContent)popup.content).Init();

        return popup;
    }

	private static void AddLeaderboardPopup(Popup popup, int level) {
		GSManager gsManager = GSManager.Instance;
		// The leaderboard is attached when the user is logged in to Facebook or a login is
		// possible; otherwise the popup gets none.
		if(gsManager.IsFacebookLoggedIn() || gsManager.IsFacebookLoginPossible()) {
			popup.AddLeaderboardPopup(popupController.CreateLeaderboardPopup(level));
		}
	}
}
