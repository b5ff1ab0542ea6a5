namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "BuyEnergySlotH" event. Buys extra energy slots with hard coins.
	/// </summary>
	public class LogEventRequest_BuyEnergySlotH : LogEventRequest
	{
		public LogEventRequest_BuyEnergySlotH()
		{
			SetEventKey("BuyEnergySlotH");
		}

		public LogEventRequest_BuyEnergySlotH Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_BuyEnergySlotH Set_NumSlots(long value)
		{
			SetEventAttribute("NumSlots", value);
			return this;
		}

		public LogEventRequest_BuyEnergySlotH Set_HCost(long value)
		{
			SetEventAttribute("HCost", value);
			return this;
		}
	}
}
