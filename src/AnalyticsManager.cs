/*
 * Forwards game analytics to the GameAnalytics SDK, and sends purchases and the Facebook connect
 * event to Adjust. Init must run first: it turns off GameAnalytics info and verbose logs and
 * starts Adjust. Each later method builds one SDK event from game values. All of them except
 * LogFacebookConnectEvent return early when iSlash.Config.SEND_ANALYTICS_DATA is false. Enum
 * members are sent as their ToString names, so renaming a member changes the strings that reach
 * the dashboards.
 */
using UnityEngine;
using com.adjust.sdk;

public class AnalyticsManager
{
	public AnalyticsManager ()
	{
	}
	
	/// <summary>
	/// Each member name becomes the currency string of the resource events sent by GainResource and
	/// LoseResource.
	/// </summary>
	public enum ResourceCurrency {
		HardCoin,
		SoftCoin,
		Energy,
		RoadblockPass,
	}
	
	/// <summary>
	/// Each member name becomes the item type string of resource events.
	/// </summary>
	public enum ResourceItemType {
		IAP,
		Continuity,
		Gift,
		Reward,
		Booster,
		PreBooster,
		BossBooster,
		Energy,
		RoadblockUnlock,
		SoftCoin,
	}
	
	public static void Init() {
		// Disable all these logs
		GameAnalyticsSDK.GA_Setup.SetInfoLog(false);
        GameAnalyticsSDK.GA_Setup.SetVerboseLog(false);
		
	    // Adjust reports to production only for App Store builds; every other user type goes to
	    // the sandbox environment, and only errors are logged.
	    AdjustConfig adjustConfig = new AdjustConfig("ADJUST_APP_TOKEN",
			iSlash.Config.USER_TYPE == iSlash.Config.UserType.AppStore ? AdjustEnvironment.Production : AdjustEnvironment.Sandbox
        );
        adjustConfig.setLogLevel(AdjustLogLevel.Error);
        Adjust.start(adjustConfig);
	}
	
	public static void Transaction(string currency, decimal amount, string itemType, string itemId, string cartType, DLPurchase purchase, string signature) {
		if (!iSlash.Config.SEND_ANALYTICS_DATA) {
			return;
		}
		
		// GameAnalytics takes the amount in cents as an integer, so 4.99 becomes 499. The cast
		// truncates, so 4.999 also gives 499.
		int logAmount = (int) (amount * 100);
		// The receipt is read from purchase here without a check, so purchase must not be null.
		GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(
			currency, logAmount, itemType, itemId, cartType, purchase.receipt, signature
		);
		
		AdjustEvent adjustEvent = new AdjustEvent("ADJUST_PURCHASE_EVENT_TOKEN");
		// Adjust gets the original decimal amount as a double revenue, not the cent value,
		// together with the receipt and transaction id.
		adjustEvent.setRevenue((double) amount, currency);
		adjustEvent.setReceipt(purchase.receipt, purchase.transactionId);
		Adjust.trackEvent(adjustEvent);
	}
	
	public static void GainResource(ResourceCurrency currency, int amount, ResourceItemType itemType, string itemId) {
		if (!iSlash.Config.SEND_ANALYTICS_DATA) {
			return;
		}
		
        // Source flow records the amount as added to the player's balance.
        GameAnalyticsSDK.GA_Resource.GAResourceFlowType flowType = GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource;
		
		GameAnalyticsSDK.GameAnalytics.NewResourceEvent(flowType, currency.ToString(), amount, itemType.ToString(), itemId);
	}
	
	public static void LoseResource(ResourceCurrency currency, int amount, ResourceItemType itemType, string itemId) {
		if (!iSlash.Config.SEND_ANALYTICS_DATA) {
			return;
		}
		
        // Sink flow records the amount as leaving the player's balance.
        GameAnalyticsSDK.GA_Resource.GAResourceFlowType flowType = GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink;
		
		GameAnalyticsSDK.GameAnalytics.NewResourceEvent(flowType, currency.ToString(), amount, itemType.ToString(), itemId);
	}
	
	public static void StartLevel(LevelMode levelMode, int level) {
		if (!iSlash.Config.SEND_ANALYTICS_DATA) {
			return;
		}
		
        GameAnalyticsSDK.GA_Progression.GAProgressionStatus status = GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusStart;
		
		// The level number is zero-padded to four digits, so level 7 is reported as "Level 0007"
		// under the level mode name.
		GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(status, levelMode.ToString(), "Level " + level.ToString("D4"));
	}
	
	public static void LevelCompleted(LevelMode levelMode, int level, int score) {
		if (!iSlash.Config.SEND_ANALYTICS_DATA) {
			return;
		}
		
        GameAnalyticsSDK.GA_Progression.GAProgressionStatus status = GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete;
		
		// Unlike the start and fail events, the completion event carries the score as its value.
		GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(status, levelMode.ToString(), "Level " + level.ToString("D4"), score);
	}
	
	public static void LevelFailed(LevelMode levelMode, int level) {
		if (!iSlash.Config.SEND_ANALYTICS_DATA) {
			return;
		}
		
        GameAnalyticsSDK.GA_Progression.GAProgressionStatus status = GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusFail;
		
		GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(status, levelMode.ToString(), "Level " + level.ToString("D4"));
	}
	
	public static void LevelFailCountBeforeComplete(LevelMode levelMode, int level, int failCount) {
		// Sent as a design event; level 12 gives Gameplay:LevelFailCountBeforeFinish:Level_0012
		// with failCount as its value. The analytics flag is checked inside LogEvent.
		LogEvent("Gameplay:LevelFailCountBeforeFinish:Level_" + level.ToString("D4"), failCount);
	}
	
	public static void LogEvent(string eventName) {
		if (!iSlash.Config.SEND_ANALYTICS_DATA) {
			return;
		}
		
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName);
	}

	public static void LogEvent(string eventName, float eventValue) {
		if (!iSlash.Config.SEND_ANALYTICS_DATA) {
			return;
		}
		
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName, eventValue);
	}
	
	public static void LogFacebookConnectEvent() {
		// Goes only to Adjust and is sent whatever SEND_ANALYTICS_DATA holds.
		AdjustEvent adjustEvent = new AdjustEvent("ADJUST_FACEBOOK_CONNECT_EVENT_TOKEN");
		Adjust.trackEvent(adjustEvent);
	}

	/// <summary>
	/// LogWarning, LogError and LogCriticalError differ only in the severity passed to
	/// GameAnalytics: warning, error or critical.
	/// </summary>
	public static void LogWarning(string message) {
		if (!iSlash.Config.SEND_ANALYTICS_DATA) {
			return;
		}
		
        GameAnalyticsSDK.GA_Error.GAErrorSeverity severity = GameAnalyticsSDK.GA_Error.GAErrorSeverity.GAErrorSeverityWarning;
		
		GameAnalyticsSDK.GameAnalytics.NewErrorEvent(severity, message);
	}

    public static void LogError(string message)
    {
		if (!iSlash.Config.SEND_ANALYTICS_DATA) {
			return;
		}
		
        GameAnalyticsSDK.GA_Error.GAErrorSeverity severity = GameAnalyticsSDK.GA_Error.GAErrorSeverity.GAErrorSeverityError;
		
		GameAnalyticsSDK.GameAnalytics.NewErrorEvent(severity, message);
    }

    public static void LogCriticalError(string message)
    {
		if (!iSlash.Config.SEND_ANALYTICS_DATA) {
			return;
		}
		
        GameAnalyticsSDK.GA_Error.GAErrorSeverity severity = GameAnalyticsSDK.GA_Error.GAErrorSeverity.GAErrorSeverityCritical;
		
		GameAnalyticsSDK.GameAnalytics.NewErrorEvent(severity, message);
    }
}
