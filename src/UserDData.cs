/// <summary>
/// Keys of the encrypted files. GP11 writes and GP12 reads the player's own files (user data,
/// achievements); GP21 writes and GP22 reads the game data files (level data, game settings). Each
/// write key equals its read key.
/// </summary>
public static class UserDData
{
	private static readonly string playerFileKey = "player-files-key";
	private static readonly string gameDataKey = "game-data-key";

	public static string GP11()
	{
		return playerFileKey;
	}

	public static string GP12()
	{
		return playerFileKey;
	}

	public static string GP21()
	{
		return gameDataKey;
	}

	public static string GP22()
	{
		return gameDataKey;
	}
}
