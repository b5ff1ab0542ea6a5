/*
 * Turns raw GSData for the ".ScriptMessage_LifeSentMessage" key into a typed message. The handler
 * table reaches Create through the static constructor's registration. NotifyListeners then hands
 * the result to whatever static Listener is attached.
 */
using System;

namespace GameSparks.Api.Messages {
	public class ScriptMessage_LifeSentMessage : ScriptMessage {
		public static Action<GameSparks.Api.Messages.ScriptMessage_LifeSentMessage> Listener;

		public ScriptMessage_LifeSentMessage(GameSparks.Core.GSData data) : base(data){
		}
		static ScriptMessage_LifeSentMessage()
		{
			GameSparks.Api.Messages.GSMessage.handlers.Add(".ScriptMessage_LifeSentMessage", Create);
		}

		private new static ScriptMessage_LifeSentMessage Create(GameSparks.Core.GSData data)
		{
			GameSparks.Api.Messages.ScriptMessage_LifeSentMessage _message = new GameSparks.Api.Messages.ScriptMessage_LifeSentMessage(data);
			
			return _message;
		}

		/// <summary>
		/// Listener is a single static delegate shared by all instances. Assigning it with =
		/// replaces earlier subscribers, while += combines them. With none attached, the message is
		/// dropped silently.
		/// </summary>
		public override void NotifyListeners() 
		{
			if(ScriptMessage_LifeSentMessage.Listener != null)
			{
				GameSparks.Api.Messages.ScriptMessage_LifeSentMessage.Listener(this);
			}
		}

	}

}
