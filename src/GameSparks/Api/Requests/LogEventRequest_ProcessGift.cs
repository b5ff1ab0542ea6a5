/*
 * Builds the "ProcessGift" log event. The constructor sets the key, and six chainable Set_ methods
 * each add one attribute. Most of them are scalars, but Goods and OtherActions take GSData, which
 * is why GameSparks.Core is imported.
 */
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
	/// <summary>
	/// The game's "ProcessGift" event. Reports a collected gift or reward: its code, coins, goods and other actions.
	/// </summary>
	public class LogEventRequest_ProcessGift : LogEventRequest
	{
		public LogEventRequest_ProcessGift()
		{
			SetEventKey("ProcessGift");
		}

		public LogEventRequest_ProcessGift Set_GiftCodePrefix(string value)
		{
			SetEventAttribute("GiftCodePrefix", value);
			return this;
		}

		/// <summary>
		/// The prefix is sent as a string and its parameter as a long, as two separate attributes.
		/// </summary>
		public LogEventRequest_ProcessGift Set_GiftCodeParameter(long value)
		{
			SetEventAttribute("GiftCodeParameter", value);
			return this;
		}

		public LogEventRequest_ProcessGift Set_HGain(long value)
		{
			SetEventAttribute("HGain", value);
			return this;
		}

		public LogEventRequest_ProcessGift Set_SGain(long value)
		{
			SetEventAttribute("SGain", value);
			return this;
		}

		/// <summary>
		/// Takes a whole GSData object, so several goods can travel in one attribute rather than as
		/// single values.
		/// </summary>
		public LogEventRequest_ProcessGift Set_Goods(GSData value)
		{
			SetEventAttribute("Goods", value);
			return this;
		}

		public LogEventRequest_ProcessGift Set_OtherActions(GSData value)
		{
			SetEventAttribute("OtherActions", value);
			return this;
		}
	}
}
