/*
 * Builds and dispatches one server message type. The type registers its own factory in the shared
 * handler table the first time the class is touched. Each message then goes to the single static
 * Listener, if any.
 */
using System;

namespace GameSparks.Api.Messages {
	public class ScriptMessage_RoadPassRequestMessage : ScriptMessage {
		public static Action<GameSparks.Api.Messages.ScriptMessage_RoadPassRequestMessage> Listener;

		public ScriptMessage_RoadPassRequestMessage(GameSparks.Core.GSData data) : base(data){
		}
		static ScriptMessage_RoadPassRequestMessage()
		{
			// The key includes its leading dot and must match the message type name the handler
			// table is looked up with.
			GameSparks.Api.Messages.GSMessage.handlers.Add(".ScriptMessage_RoadPassRequestMessage", Create);
		}

		private new static ScriptMessage_RoadPassRequestMessage Create(GameSparks.Core.GSData data)
		{
			GameSparks.Api.Messages.ScriptMessage_RoadPassRequestMessage _message = new GameSparks.Api.Messages.ScriptMessage_RoadPassRequestMessage(data);
			
			return _message;
		}

		public override void NotifyListeners() 
		{
			if(ScriptMessage_RoadPassRequestMessage.Listener != null)
			{
				// Receives this instance directly; subscribers read the payload through the
				// inherited ScriptMessage members.
				GameSparks.Api.Messages.ScriptMessage_RoadPassRequestMessage.Listener(this);
			}
		}

	}

}
