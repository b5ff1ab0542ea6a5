namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "SettingsChange" event. Tells the server the player's language.
	/// </summary>
	public class LogEventRequest_SettingsChange : LogEventRequest
	{
		public LogEventRequest_SettingsChange()
		{
			SetEventKey("SettingsChange");
		}

		public LogEventRequest_SettingsChange Set_LanguageCode(string value)
		{
			SetEventAttribute("LanguageCode", value);
			return this;
		}
	}
}
