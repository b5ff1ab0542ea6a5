/*
 * Splits an energy count into units of energyUnit, rounding a partial unit up.
 */
using iSlash;
using UnityEngine;

public class Energy
{
	public static void GetEnergyCounts(int energyCount, out int majorCount, out int minorCount)
	{
		var energyUnit = DataManager.Instance.basicSettings.energyUnit;
		majorCount = energyCount/energyUnit;
		minorCount = energyCount % energyUnit;
		// With a unit of 5: 12 gives 3 and 2, 10 gives 2 and 5, 0 gives 0 and 0.
		if (minorCount > 0)
		{
			majorCount++;
		}
		else if (majorCount > 0 && minorCount == 0)
		{
			minorCount = energyUnit;
		}
	}
}
