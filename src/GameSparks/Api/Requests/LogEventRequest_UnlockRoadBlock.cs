namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "UnlockRoadBlock" event. Reports an unlocked roadblock and why it opened.
	/// </summary>
	public class LogEventRequest_UnlockRoadBlock : LogEventRequest
	{
		public LogEventRequest_UnlockRoadBlock()
		{
			SetEventKey("UnlockRoadBlock");
		}

		public LogEventRequest_UnlockRoadBlock Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		public LogEventRequest_UnlockRoadBlock Set_RoadBlockID(string value)
		{
			SetEventAttribute("RoadBlockID", value);
			return this;
		}

		public LogEventRequest_UnlockRoadBlock Set_UnlockReason(string value)
		{
			SetEventAttribute("UnlockReason", value);
			return this;
		}
	}
}
