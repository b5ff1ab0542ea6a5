/*
 * Builds the "BuySoftCoinsH" log event for one exchange. The constructor sets the key, and each of
 * the four chainable Set_ methods adds one attribute: data version, package name, and both sides
 * of the trade.
 */
namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "BuySoftCoinsH" event. Exchanges hard coins for a soft coin package.
	/// </summary>
	public class LogEventRequest_BuySoftCoinsH : LogEventRequest
	{
		public LogEventRequest_BuySoftCoinsH()
		{
			SetEventKey("BuySoftCoinsH");
		}

		public LogEventRequest_BuySoftCoinsH Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_BuySoftCoinsH Set_ExchangePackageName(string value)
		{
			SetEventAttribute("ExchangePackageName", value);
			return this;
		}

		/// <summary>
		/// HCost is what is paid and SGain what is received; both go out as whole numbers.
		/// </summary>
		public LogEventRequest_BuySoftCoinsH Set_HCost(long value)
		{
			SetEventAttribute("HCost", value);
			return this;
		}

		public LogEventRequest_BuySoftCoinsH Set_SGain(long value)
		{
			SetEventAttribute("SGain", value);
			return this;
		}
	}
}
