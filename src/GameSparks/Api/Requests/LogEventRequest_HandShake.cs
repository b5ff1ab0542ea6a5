/*
 * Builds the handshake log event request. The constructor fixes the event key, and each setter
 * stores one named attribute and returns the same request, so the calls chain in any order before
 * sending. The using directive brings in GSData for the device attribute.
 */
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "HandShake" event. First call after sign-in: tells the server about the app, data versions and device; the answer holds the player's state and data versions to use.
	/// </summary>
	public class LogEventRequest_HandShake : LogEventRequest
	{
		public LogEventRequest_HandShake()
		{
			SetEventKey("HandShake");
		}

		public LogEventRequest_HandShake Set_Region(string value)
		{
			SetEventAttribute("Region", value);
			return this;
		}

		public LogEventRequest_HandShake Set_Platform(string value)
		{
			SetEventAttribute("Platform", value);
			return this;
		}

		/// <summary>
		/// The three data version attributes are sent as numbers, while the app version below is a
		/// string with the build number beside it as a number.
		/// </summary>
		public LogEventRequest_HandShake Set_CurrentDataVersionInt(long value)
		{
			SetEventAttribute("CurrentDataVersionInt", value);
			return this;
		}

		public LogEventRequest_HandShake Set_SettingsVersionInt(long value)
		{
			SetEventAttribute("SettingsVersionInt", value);
			return this;
		}

		public LogEventRequest_HandShake Set_LevelsVersionInt(long value)
		{
			SetEventAttribute("LevelsVersionInt", value);
			return this;
		}

		public LogEventRequest_HandShake Set_AppVersion(string value)
		{
			SetEventAttribute("AppVersion", value);
			return this;
		}

		public LogEventRequest_HandShake Set_BuildNumber(long value)
		{
			SetEventAttribute("BuildNumber", value);
			return this;
		}

		/// <summary>
		/// The device details go as one nested GSData object rather than as separate attributes.
		/// </summary>
		public LogEventRequest_HandShake Set_DeviceData(GSData value)
		{
			SetEventAttribute("DeviceData", value);
			return this;
		}

		public LogEventRequest_HandShake Set_PlayerId(string value)
		{
			SetEventAttribute("PlayerId", value);
			return this;
		}

		public LogEventRequest_HandShake Set_LanguageCode(string value)
		{
			SetEventAttribute("LanguageCode", value);
			return this;
		}
	}
}
