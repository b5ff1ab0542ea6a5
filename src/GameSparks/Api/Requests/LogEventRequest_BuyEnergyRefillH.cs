namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "BuyEnergyRefillH" event. Buys an energy refill with hard coins.
	/// </summary>
	public class LogEventRequest_BuyEnergyRefillH : LogEventRequest
	{
		public LogEventRequest_BuyEnergyRefillH()
		{
			SetEventKey("BuyEnergyRefillH");
		}

		public LogEventRequest_BuyEnergyRefillH Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_BuyEnergyRefillH Set_HCost(long value)
		{
			SetEventAttribute("HCost", value);
			return this;
		}
	}
}
