/*
 * Typed wrapper for one server script message. The static constructor adds Create to
 * GSMessage.handlers under this message's key, so incoming data of that type is built here. Each
 * instance is delivered to the shared static Listener when one is set.
 */
using System;

namespace GameSparks.Api.Messages {
	public class ScriptMessage_RoadPassMessage : ScriptMessage {
		public static Action<GameSparks.Api.Messages.ScriptMessage_RoadPassMessage> Listener;

		public ScriptMessage_RoadPassMessage(GameSparks.Core.GSData data) : base(data){
		}
		static ScriptMessage_RoadPassMessage()
		{
			GameSparks.Api.Messages.GSMessage.handlers.Add(".ScriptMessage_RoadPassMessage", Create);
		}

		/// <summary>
		/// Only wraps the data in a new instance. Being private, it is reached solely through the
		/// delegate registered in the static constructor.
		/// </summary>
		private new static ScriptMessage_RoadPassMessage Create(GameSparks.Core.GSData data)
		{
			GameSparks.Api.Messages.ScriptMessage_RoadPassMessage _message = new GameSparks.Api.Messages.ScriptMessage_RoadPassMessage(data);
			
			return _message;
		}

		public override void NotifyListeners() 
		{
			if(ScriptMessage_RoadPassMessage.Listener != null)
			{
				GameSparks.Api.Messages.ScriptMessage_RoadPassMessage.Listener(this);
			}
		}

	}

}
