namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "UnlockBooster" event. Reports an unlocked booster and the boosters awarded with it.
	/// </summary>
	public class LogEventRequest_UnlockBooster : LogEventRequest
	{
		public LogEventRequest_UnlockBooster()
		{
			SetEventKey("UnlockBooster");
		}

		public LogEventRequest_UnlockBooster Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_UnlockBooster Set_BName(string value)
		{
			SetEventAttribute("BName", value);
			return this;
		}

		public LogEventRequest_UnlockBooster Set_BAmount(long value)
		{
			SetEventAttribute("BAmount", value);
			return this;
		}
	}
}
