/// <summary>
/// Keys of the in-game items, as the inGameItems section of the game settings names them. A
/// booster's key is its BoosterType name, so Booster.GetType reads a key back.
/// </summary>
public static class InGameItemKeys
{
	public static string GetEnergyKey()
	{
		return "Energy";
	}

	public static string GetExtraEnergySlotKey()
	{
		return "ExtraEnergySlot";
	}

	public static string GetSaveMeKey()
	{
		return "SaveMe";
	}

	/// <summary>
	/// One roadblock pass item per level mode, for example "RoadblockCasual".
	/// </summary>
	public static string GetRoadblockKey(LevelMode levelMode)
	{
		return "Roadblock" + levelMode;
	}

	public static string GetBoosterKey(BoosterType type)
	{
		return type.ToString();
	}

	public static BoosterType GetBoosterType(string key)
	{
		return Booster.GetType(key);
	}
}
