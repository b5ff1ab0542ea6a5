/*
 * Builds the server's "UseBooster" log event: the constructor fixes the event key, and each setter
 * stores one named attribute and returns the same request, so calls can be chained.
 */
namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "UseBooster" event. Reports boosters used.
	/// </summary>
	public class LogEventRequest_UseBooster : LogEventRequest
	{
		public LogEventRequest_UseBooster()
		{
			SetEventKey("UseBooster");
		}

		public LogEventRequest_UseBooster Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_UseBooster Set_BName(string value)
		{
			SetEventAttribute("BName", value);
			return this;
		}

		public LogEventRequest_UseBooster Set_BAmount(long value)
		{
			// BAmount is stored as a number, unlike the other attributes, which are strings.
			SetEventAttribute("BAmount", value);
			return this;
		}
	}
}
