namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "BuySaveMeH" event. Buys a save-me with hard coins.
	/// </summary>
	public class LogEventRequest_BuySaveMeH : LogEventRequest
	{
		public LogEventRequest_BuySaveMeH()
		{
			SetEventKey("BuySaveMeH");
		}

		public LogEventRequest_BuySaveMeH Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_BuySaveMeH Set_HCost(long value)
		{
			SetEventAttribute("HCost", value);
			return this;
		}
	}
}
