// Stand-in for the GameSparks SDK responses (GameSparks.Api.Responses): each wraps the raw
// response object (GSTypedResponse); the leaderboard ones give their entries.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
	public class LogEventResponse : GSTypedResponse { public LogEventResponse(GSData data) : base(data) { } }
	public class AuthenticationResponse : GSTypedResponse { public AuthenticationResponse(GSData data) : base(data) { } }
	public class RegistrationResponse : GSTypedResponse { public RegistrationResponse(GSData data) : base(data) { } }
	public class BuyVirtualGoodResponse : GSTypedResponse { public BuyVirtualGoodResponse(GSData data) : base(data) { } }
	public class PushRegistrationResponse : GSTypedResponse { public PushRegistrationResponse(GSData data) : base(data) { } }

	public class LeaderboardDataResponse : GSTypedResponse
	{
		public LeaderboardDataResponse(GSData data) : base(data) { }

		public GSEnumerable<_LeaderboardData> Data
		{
			get { return new GSEnumerable<_LeaderboardData>(response.GetObjectList("data"), d => new _LeaderboardData(d)); }
		}

		/// <summary>One leaderboard row: the raw entry and its standard fields.</summary>
		public class _LeaderboardData
		{
			protected GSData response;
			public _LeaderboardData(GSData data) { response = data ?? new GSData(); }
			public IDictionary<string, object> BaseData { get { return response.BaseData; } }
			public long? Rank { get { return response.GetNumber("rank"); } }
			public string UserId { get { return response.GetString("userId"); } }
			public string UserName { get { return response.GetString("userName"); } }
			public GSData ExternalIds { get { return response.GetGSData("externalIds"); } }
		}
	}

	public class AroundMeLeaderboardResponse : LeaderboardDataResponse { public AroundMeLeaderboardResponse(GSData data) : base(data) { } }
}
