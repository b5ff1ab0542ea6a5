namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "AnalyticStatusChange" event. Tells the server whether the player has energy (1) or not (0).
	/// </summary>
	public class LogEventRequest_AnalyticStatusChange : LogEventRequest
	{
		public LogEventRequest_AnalyticStatusChange()
		{
			SetEventKey("AnalyticStatusChange");
		}

		public LogEventRequest_AnalyticStatusChange Set_EnergyStatus(long value)
		{
			SetEventAttribute("EnergyStatus", value);
			return this;
		}
	}
}
