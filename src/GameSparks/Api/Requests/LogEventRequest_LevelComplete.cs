/*
 * Builds the "LevelComplete" log event. The constructor sets the key, and six chainable Set_
 * methods each add one attribute of the finished level, then return this request.
 */
namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "LevelComplete" event. Reports a finished level: mode, number, stars, score and soft coins gained.
	/// </summary>
	public class LogEventRequest_LevelComplete : LogEventRequest
	{
		public LogEventRequest_LevelComplete()
		{
			SetEventKey("LevelComplete");
		}

		/// <summary>
		/// The data version is sent as a string, while the other numeric results go out as longs.
		/// </summary>
		public LogEventRequest_LevelComplete Set_DataVersion(string value)
		{
			SetEventAttribute("DataVersion", value);
			return this;
		}

		/// <summary>
		/// The mode is free text, so any mode string the caller passes is sent unchanged.
		/// </summary>
		public LogEventRequest_LevelComplete Set_Mode(string value)
		{
			SetEventAttribute("Mode", value);
			return this;
		}

		public LogEventRequest_LevelComplete Set_LevelNumber(long value)
		{
			SetEventAttribute("LevelNumber", value);
			return this;
		}

		public LogEventRequest_LevelComplete Set_Stars(long value)
		{
			SetEventAttribute("Stars", value);
			return this;
		}

		/// <summary>
		/// Score and coin gain are longs, so large totals fit without overflowing an int.
		/// </summary>
		public LogEventRequest_LevelComplete Set_Score(long value)
		{
			SetEventAttribute("Score", value);
			return this;
		}

		public LogEventRequest_LevelComplete Set_SGain(long value)
		{
			SetEventAttribute("SGain", value);
			return this;
		}
	}
}
