namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "GetGameProgress" event. Asks the server for the player's whole game progress (after a client error).
	/// </summary>
	public class LogEventRequest_GetGameProgress : LogEventRequest
	{
		public LogEventRequest_GetGameProgress()
		{
			SetEventKey("GetGameProgress");
		}
	}
}
