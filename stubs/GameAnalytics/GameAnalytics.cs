// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): takes the events, sends nothing; the design
// events are kept in a list (designEvents).
namespace GameAnalyticsSDK
{
	public class GA_Setup
	{
		public static void SetInfoLog(bool enabled) { }
		public static void SetVerboseLog(bool enabled) { }
	}

	public class GA_Resource { public enum GAResourceFlowType { GAResourceFlowTypeSource, GAResourceFlowTypeSink } }
	public class GA_Progression { public enum GAProgressionStatus { GAProgressionStatusStart, GAProgressionStatusComplete, GAProgressionStatusFail } }
	public class GA_Error { public enum GAErrorSeverity { GAErrorSeverityWarning, GAErrorSeverityError, GAErrorSeverityCritical } }

	public class GameAnalytics
	{
		public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature) { }
		public static void NewResourceEvent(GA_Resource.GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) { }
		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01, string progression02) { }
		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01, string progression02, int score) { }
		public static readonly System.Collections.Generic.List<string> designEvents = new System.Collections.Generic.List<string>();
		/// <summary>
		/// Only appends the name to designEvents, a list the GameAnalytics SDK does not have; the
		/// SDK queues the event to send to its servers.
		/// </summary>
		public static void NewDesignEvent(string eventName) { designEvents.Add(eventName); }
		public static void NewDesignEvent(string eventName, float eventValue) { }
		public static void NewErrorEvent(GA_Error.GAErrorSeverity severity, string message) { }
	}
}
