/*
 * Gives two leaderboard response types typed access to their entry lists. Each property reads one
 * raw list from the inherited response data, under the key data, first or last. It wraps that list
 * in a GSEnumerable whose lambda turns each element into a _LeaderboardEntry_LevelProgress. The
 * two classes differ only in their base type; their properties are identical.
 */
namespace GameSparks.Api.Responses
{
	public class LeaderboardDataResponse_LevelProgress : LeaderboardDataResponse
	{
		public LeaderboardDataResponse_LevelProgress (GameSparks.Core.GSData data) : base(data){}
		/// <summary>
		/// Each read builds a new GSEnumerable and conversion lambda over the list stored under
		/// data. The cast throws InvalidCastException if GetObjectList returns an object that is
		/// not a List&lt;object&gt;; a null passes the cast unchanged.
		/// </summary>
		public GameSparks.Core.GSEnumerable<GameSparks.Api.Responses._LeaderboardEntry_LevelProgress> Data_LevelProgress { 
			get { return new GameSparks.Core.GSEnumerable<GameSparks.Api.Responses._LeaderboardEntry_LevelProgress>((System.Collections.Generic.List<object>)response.GetObjectList("data"), (data) => { return new GameSparks.Api.Responses._LeaderboardEntry_LevelProgress(data); }); }
		}
		/// <summary>
		/// Same pattern as Data_LevelProgress, reading the list stored under first.
		/// </summary>
		public GameSparks.Core.GSEnumerable<GameSparks.Api.Responses._LeaderboardEntry_LevelProgress> First_LevelProgress { 
			get { return new GameSparks.Core.GSEnumerable<GameSparks.Api.Responses._LeaderboardEntry_LevelProgress>((System.Collections.Generic.List<object>)response.GetObjectList("first"), (data) => { return new GameSparks.Api.Responses._LeaderboardEntry_LevelProgress(data); }); }
		}
		/// <summary>
		/// Reads the list stored under last in the same way.
		/// </summary>
		public GameSparks.Core.GSEnumerable<GameSparks.Api.Responses._LeaderboardEntry_LevelProgress> Last_LevelProgress { 
			get { return new GameSparks.Core.GSEnumerable<GameSparks.Api.Responses._LeaderboardEntry_LevelProgress>((System.Collections.Generic.List<object>)response.GetObjectList("last"), (data) => { return new GameSparks.Api.Responses._LeaderboardEntry_LevelProgress(data); }); }
		}

	}

	/// <summary>
	/// Mirrors LeaderboardDataResponse_LevelProgress on an AroundMeLeaderboardResponse base, with
	/// the same three keys and element type.
	/// </summary>
	public class AroundMeLeaderboardResponse_LevelProgress : AroundMeLeaderboardResponse
	{
		public AroundMeLeaderboardResponse_LevelProgress (GameSparks.Core.GSData data) : base(data){}
		public GameSparks.Core.GSEnumerable<GameSparks.Api.Responses._LeaderboardEntry_LevelProgress> Data_LevelProgress { 
			get { return new GameSparks.Core.GSEnumerable<GameSparks.Api.Responses._LeaderboardEntry_LevelProgress>((System.Collections.Generic.List<object>)response.GetObjectList("data"), (data) => { return new GameSparks.Api.Responses._LeaderboardEntry_LevelProgress(data); }); }
		}
		public GameSparks.Core.GSEnumerable<GameSparks.Api.Responses._LeaderboardEntry_LevelProgress> First_LevelProgress { 
			get { return new GameSparks.Core.GSEnumerable<GameSparks.Api.Responses._LeaderboardEntry_LevelProgress>((System.Collections.Generic.List<object>)response.GetObjectList("first"), (data) => { return new GameSparks.Api.Responses._LeaderboardEntry_LevelProgress(data); }); }
		}
		public GameSparks.Core.GSEnumerable<GameSparks.Api.Responses._LeaderboardEntry_LevelProgress> Last_LevelProgress { 
			get { return new GameSparks.Core.GSEnumerable<GameSparks.Api.Responses._LeaderboardEntry_LevelProgress>((System.Collections.Generic.List<object>)response.GetObjectList("last"), (data) => { return new GameSparks.Api.Responses._LeaderboardEntry_LevelProgress(data); }); }
		}

	}

}
