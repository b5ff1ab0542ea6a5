/*
 * Builds a log event request whose constructor fixes the event key; each setter stores one named
 * attribute and returns the same request, so the setters chain in one expression.
 */
namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "BuyRoadBlockPassH" event. Buys a roadblock pass with hard coins.
	/// </summary>
	public class LogEventRequest_BuyRoadBlockPassH : LogEventRequest
	{
		public LogEventRequest_BuyRoadBlockPassH()
		{
			SetEventKey("BuyRoadBlockPassH");
		}

		public LogEventRequest_BuyRoadBlockPassH Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_BuyRoadBlockPassH Set_RoadBlockID(string value)
		{
			SetEventAttribute("RoadBlockID", value);
			return this;
		}

		/// <summary>
		/// Unlike the two string attributes, the cost is sent as a number.
		/// </summary>
		public LogEventRequest_BuyRoadBlockPassH Set_HCost(long value)
		{
			SetEventAttribute("HCost", value);
			return this;
		}
	}
}
