/*
 * Wraps one kind of message pushed by the server scripts. The static constructor registers Create
 * as the builder for this message key, and NotifyListeners passes each built instance to one
 * shared static callback.
 */
using System;

namespace GameSparks.Api.Messages {
	public class ScriptMessage_LifeRequestMessage : ScriptMessage {
		public static Action<GameSparks.Api.Messages.ScriptMessage_LifeRequestMessage> Listener;

		public ScriptMessage_LifeRequestMessage(GameSparks.Core.GSData data) : base(data){
		}
		/// <summary>
		/// Runs once, just before the class is first used, so the handler is registered only after
		/// code touches this type, for example by setting Listener.
		/// </summary>
		static ScriptMessage_LifeRequestMessage()
		{
			GameSparks.Api.Messages.GSMessage.handlers.Add(".ScriptMessage_LifeRequestMessage", Create);
		}

		private new static ScriptMessage_LifeRequestMessage Create(GameSparks.Core.GSData data)
		{
			GameSparks.Api.Messages.ScriptMessage_LifeRequestMessage _message = new GameSparks.Api.Messages.ScriptMessage_LifeRequestMessage(data);
			
			return _message;
		}

		public override void NotifyListeners() 
		{
			if(ScriptMessage_LifeRequestMessage.Listener != null)
			{
				GameSparks.Api.Messages.ScriptMessage_LifeRequestMessage.Listener(this);
			}
		}

	}

}
