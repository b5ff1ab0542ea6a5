namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "UnlockBonus" event. Reports an unlocked bonus.
	/// </summary>
	public class LogEventRequest_UnlockBonus : LogEventRequest
	{
		public LogEventRequest_UnlockBonus()
		{
			SetEventKey("UnlockBonus");
		}

		public LogEventRequest_UnlockBonus Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_UnlockBonus Set_BonusName(string value)
		{
			SetEventAttribute("BonusName", value);
			return this;
		}
	}
}
