/// <summary>
/// The messages friends send each other through Facebook requests: energy (lives) and roadblock
/// passes, sent as gifts or asked for. A message travels as the request's data, "Type" or
/// "Type:extra" where extra is the roadblock id with its level mode prefix.
/// </summary>
public static class ISMessages {

	public enum MessageType {
		Unknown,
		LifeSent,
		LifeRequest,
		RoadBlockSent,
		RoadBlockRequest
	}

	public class Message {
		public MessageType type;
		/// <summary>Roadblock id with its level mode prefix, for the roadblock messages.</summary>
		public string roadBlockId;
		/// <summary>Sender, for a received message.</summary>
		public string fromFacebookId;
		public string displayName;
		/// <summary>The Facebook request that carried a received message.</summary>
		public string requestId;
		public bool messageStartedProcessing;
		public bool messageCompletedProcessing;

		public Message(MessageType type, string extra) {
			this.type = type;
			if (type == MessageType.RoadBlockSent || type == MessageType.RoadBlockRequest) {
				roadBlockId = extra;
			}
		}

		/// <summary>The request data this message is sent as.</summary>
		public string data {
			get { return roadBlockId == null ? type.ToString() : type + ":" + roadBlockId; }
		}

		/// <summary>Reads request data written by data; anything else is an Unknown message.</summary>
		public static Message FromData(string data) {
			string[] parts = (data ?? string.Empty).Split(new char[] {':'}, 2);
			MessageType type;
			if (!System.Enum.TryParse(parts[0], out type) || !System.Enum.IsDefined(typeof(MessageType), type)) {
				type = MessageType.Unknown;
			}
			return new Message(type, parts.Length > 1 ? parts[1] : null);
		}
	}
}
