using System.Collections.Generic;

/// <summary>
/// Roadblocks on the level map. A roadblock stands after the level it is listed with, and every
/// level above that one needs it unlocked. "R1" stands before level 1: it is unlocked for every new
/// player in Casual mode and gates Ninja mode. Server ids carry a level mode prefix ("C_R2").
/// </summary>
public static class Roadblock
{
	/// <summary>
	/// Roadblock ids in ascending level order; callers rely on this order.
	/// </summary>
	public static readonly Dictionary<string, int> unlockLevels = new Dictionary<string, int>
	{
		{ "R1", 0 },
		{ "R2", 20 },
		{ "R3", 40 },
		{ "R4", 60 },
		{ "R5", 80 },
	};

	private static readonly string casualPrefix = "C_";
	private static readonly string ninjaPrefix = "N_";

	/// <summary>
	/// The number of roadblocks standing before the given level. Example: level 21 needs R1 and R2.
	/// </summary>
	public static int NeededRoadblockPass(int level)
	{
		int count = 0;
		foreach (KeyValuePair<string, int> pair in unlockLevels)
		{
			if (pair.Value < level)
				count++;
		}
		return count;
	}

	/// <summary>
	/// The roadblock standing right after the given level, or null when there is none.
	/// </summary>
	public static string GetRoadblockId(int level)
	{
		foreach (KeyValuePair<string, int> pair in unlockLevels)
		{
			if (pair.Value == level)
				return pair.Key;
		}
		return null;
	}

	public static string GetRoadblockPrefix(LevelMode levelMode)
	{
		return levelMode == LevelMode.Casual ? casualPrefix : ninjaPrefix;
	}

	public static string GetRoadblockIdWithPrefix(LevelMode levelMode, string roadblockId)
	{
		return GetRoadblockPrefix(levelMode) + roadblockId;
	}

	/// <summary>
	/// An id without the Casual prefix is read as Ninja, as UserData reads server ids.
	/// </summary>
	public static void GetRoadblockIdAndLevelMode(string roadblockIdWithPrefix, out string roadblockId, out LevelMode levelMode)
	{
		levelMode = roadblockIdWithPrefix.StartsWith(casualPrefix) ? LevelMode.Casual : LevelMode.Ninja;
		roadblockId = roadblockIdWithPrefix.Substring(GetRoadblockPrefix(levelMode).Length);
	}
}
