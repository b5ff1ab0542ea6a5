// Stand-in for the Adjust SDK (com.adjust.sdk): takes the configuration and events, sends nothing.
namespace com.adjust.sdk
{
	public enum AdjustEnvironment { Sandbox, Production }
	public enum AdjustLogLevel { Error }

	public class AdjustConfig
	{
		public AdjustConfig(string appToken, AdjustEnvironment environment) { }
		public void setLogLevel(AdjustLogLevel logLevel) { }
	}

	public class AdjustEvent
	{
		public AdjustEvent(string eventToken) { }
		/// <summary>
		/// Both setters discard their arguments, whereas the real AdjustEvent attaches the revenue
		/// and receipt to the event it tracks.
		/// </summary>
		public void setRevenue(double amount, string currency) { }
		public void setReceipt(string receipt, string transactionId) { }
	}

	public static class Adjust
	{
		public static void start(AdjustConfig config) { }
		public static void trackEvent(AdjustEvent adjustEvent) { }
	}
}
