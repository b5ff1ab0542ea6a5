namespace GameSparks.Api.Responses
{
	/// <summary>
	/// One row of the game's "LevelProgress" leaderboards, as LeaderboardDataResponse_LevelProgress and
	/// AroundMeLeaderboardResponse_LevelProgress list them.
	/// </summary>
	public class _LeaderboardEntry_LevelProgress : LeaderboardDataResponse._LeaderboardData
	{
		public _LeaderboardEntry_LevelProgress(GameSparks.Core.GSData data) : base(data)
		{
		}

		public long? Score
		{
			get { return response.GetNumber("Score"); }
		}
	}
}
