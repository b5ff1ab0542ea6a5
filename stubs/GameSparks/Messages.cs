// Stand-in for the GameSparks SDK messages (GameSparks.Api.Messages): the server's pushed messages.
// Offline, none arrive; the game's message types register their creators in GSMessage.handlers.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
	public class GSMessage : GSTypedResponse
	{
		public static Dictionary<string, Func<GSData, GSMessage>> handlers = new Dictionary<string, Func<GSData, GSMessage>>();

		public GSMessage(GSData data) : base(data) { }
		public virtual void NotifyListeners() { }
	}

	public class ScriptMessage : GSMessage
	{
		public ScriptMessage(GSData data) : base(data) { }
	}
}
