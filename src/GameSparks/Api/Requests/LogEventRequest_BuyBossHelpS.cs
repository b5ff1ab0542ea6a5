namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "BuyBossHelpS" event. Reports boss help bought with soft coins.
	/// </summary>
	public class LogEventRequest_BuyBossHelpS : LogEventRequest
	{
		public LogEventRequest_BuyBossHelpS()
		{
			SetEventKey("BuyBossHelpS");
		}

		public LogEventRequest_BuyBossHelpS Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_BuyBossHelpS Set_HelpLevel(string value)
		{
			SetEventAttribute("HelpLevel", value);
			return this;
		}

		public LogEventRequest_BuyBossHelpS Set_SCost(long value)
		{
			SetEventAttribute("SCost", value);
			return this;
		}
	}
}
