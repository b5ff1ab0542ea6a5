/*
 * Builds the "BuyBoosterS" log event, the soft-coin twin of BuyBoosterH. The constructor sets the
 * key, and each of the four Set_ methods adds one attribute and returns this request so the calls
 * chain.
 */
namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "BuyBoosterS" event. Reports boosters bought with soft coins.
	/// </summary>
	public class LogEventRequest_BuyBoosterS : LogEventRequest
	{
		public LogEventRequest_BuyBoosterS()
		{
			SetEventKey("BuyBoosterS");
		}

		public LogEventRequest_BuyBoosterS Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_BuyBoosterS Set_BName(string value)
		{
			SetEventAttribute("BName", value);
			return this;
		}

		public LogEventRequest_BuyBoosterS Set_BAmount(long value)
		{
			SetEventAttribute("BAmount", value);
			return this;
		}

		/// <summary>
		/// The only attribute that differs from BuyBoosterH: the cost goes under "SCost" instead of
		/// "HCost".
		/// </summary>
		public LogEventRequest_BuyBoosterS Set_SCost(long value)
		{
			SetEventAttribute("SCost", value);
			return this;
		}
	}
}
