namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "UseTempVGood" event. Reports a used one-off good (SaveMe, ExtraSlash, EnergyRefill).
	/// </summary>
	public class LogEventRequest_UseTempVGood : LogEventRequest
	{
		public LogEventRequest_UseTempVGood()
		{
			SetEventKey("UseTempVGood");
		}

		public LogEventRequest_UseTempVGood Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_UseTempVGood Set_TName(string value)
		{
			SetEventAttribute("TName", value);
			return this;
		}
	}
}
