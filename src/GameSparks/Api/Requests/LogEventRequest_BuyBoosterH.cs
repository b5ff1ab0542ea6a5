/*
 * Builds the "BuyBoosterH" log event. The constructor sets the event key, and each of the four
 * Set_ methods adds one attribute and returns the same request, so calls chain, as in new
 * LogEventRequest_BuyBoosterH().Set_BName(name).Set_BAmount(3).
 */
namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "BuyBoosterH" event. Buys boosters with hard coins.
	/// </summary>
	public class LogEventRequest_BuyBoosterH : LogEventRequest
	{
		public LogEventRequest_BuyBoosterH()
		{
			SetEventKey("BuyBoosterH");
		}

		public LogEventRequest_BuyBoosterH Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_BuyBoosterH Set_BName(string value)
		{
			SetEventAttribute("BName", value);
			return this;
		}

		public LogEventRequest_BuyBoosterH Set_BAmount(long value)
		{
			SetEventAttribute("BAmount", value);
			return this;
		}

		/// <summary>
		/// The cost is a long, so it goes out as a whole number.
		/// </summary>
		public LogEventRequest_BuyBoosterH Set_HCost(long value)
		{
			SetEventAttribute("HCost", value);
			return this;
		}
	}
}
