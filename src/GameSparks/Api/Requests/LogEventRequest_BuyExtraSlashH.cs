namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "BuyExtraSlashH" event. Buys extra slashes with hard coins.
	/// </summary>
	public class LogEventRequest_BuyExtraSlashH : LogEventRequest
	{
		public LogEventRequest_BuyExtraSlashH()
		{
			SetEventKey("BuyExtraSlashH");
		}

		public LogEventRequest_BuyExtraSlashH Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_BuyExtraSlashH Set_HCost(long value)
		{
			SetEventAttribute("HCost", value);
			return this;
		}
	}
}
