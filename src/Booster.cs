/*
 * Static helpers that decide which boosters a level offers and supply their display text.
 * GetBoosters walks a fixed display order, keeps boosters the DataManager already marks unlocked,
 * and grants at most one newly reachable booster per call, reporting it back to the DataManager. A
 * level-dependent special booster is considered after the regular ones. The remaining methods turn
 * a string into a BoosterType and return I2 Localization translations, some formatted with
 * BoosterController values.
 */
using I2.Loc;
using System;
using System.Collections.Generic;

public class Booster
{
	/// <summary>
	/// Sets both the order of the returned list and the order in which a locked booster is picked
	/// as the new unlock.
	/// </summary>
	private static BoosterType[] displayOrder = new BoosterType[]
	{
		BoosterType.Shield,
		BoosterType.Bomb,
		BoosterType.Thunderbolt,
		BoosterType.PowerSlash
	};

	/// <summary>
	/// DragonBreath is offered only when clouds are enabled or the boss is a Smoke boss; every
	/// other level returns None.
	/// </summary>
	public static BoosterType GetSpecialBooster(LevelData levelData)
	{
		if (levelData.settings.cloudEnabled || (levelData.boss != null && levelData.boss.type == BossType.Smoke))
		{
			return BoosterType.DragonBreath;
		}
		return BoosterType.None;
	}

	/// <summary>
	/// Example: level 10, Shield unlocked, Bomb locked with unlock level 8, Thunderbolt locked with
	/// unlock level 5, PowerSlash locked with unlock level 20. The list becomes Shield, Bomb and
	/// nowUnlocked is Bomb. Thunderbolt is left out because a new unlock was already chosen, and
	/// PowerSlash is left out because level 10 is below 20.
	/// </summary>
	public static void GetBoosters(int level, LevelData levelData, out List<BoosterType> boosters, out BoosterType nowUnlocked)
	{
		DataManager dataManager = DataManager.Instance;
		boosters    = new List<BoosterType>();
		nowUnlocked = BoosterType.None;

		foreach (BoosterType type in displayOrder)
		{
			if (dataManager.IsBoosterUnlocked(type))
			{
				boosters.Add(type);
			}
			else if (nowUnlocked == BoosterType.None && dataManager.GetBoosterUnlockLevel(type) <= level)
			{
				// Only the first reachable locked booster is granted here; any later one has to
				// wait for a later call.
				boosters.Add(type);
				nowUnlocked = type;
			}
		}

		BoosterType special = GetSpecialBooster(levelData);

		// The special booster is always appended after the four regular boosters.
		if (special != BoosterType.None && dataManager.IsBoosterUnlocked(special))
		{
			boosters.Add(special);
		}
		else if (nowUnlocked == BoosterType.None && dataManager.GetBoosterUnlockLevel(special) <= level)
		{
			boosters.Add(special);
			nowUnlocked = special;
		}

		if (nowUnlocked != BoosterType.None)
		{
			// Reporting the unlock here lets the next call see this booster as already unlocked,
			// so it is not granted again.
			dataManager.BoosterUnlocked(nowUnlocked, true);
		}
	}

	/// <summary>
	/// Enum.Parse matches the member name case-sensitively; any failure, such as a null or unknown
	/// name, is swallowed and None is returned.
	/// </summary>
	public static BoosterType GetType(string type)
	{
		BoosterType boosterType = BoosterType.None;

		try
		{
			boosterType = (BoosterType)Enum.Parse(typeof (BoosterType), type);
		}
		catch
		{
		}
		return boosterType;
	}

	/// <summary>
	/// shortName only affects ExtraSlash and ExtraBamboo; any type not listed, such as None, yields
	/// null.
	/// </summary>
	public static string GetLocalizedName(BoosterType boosterType, bool shortName = false)
	{
		if (boosterType == BoosterType.Bomb)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/BOMB");
		}
		if (boosterType == BoosterType.Shield)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/SHIELD");
		}
		if (boosterType == BoosterType.PowerSlash)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/POWER_SLASH");
		}
		if (boosterType == BoosterType.Thunderbolt)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/THUNDERBOLT");
		}
		if (boosterType == BoosterType.DragonBreath)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/DRAGON_BREATH");
		}
		if (boosterType == BoosterType.ExtraSlash)
		{
			if (!shortName)
			{
				return string.Format(LocalizationManager.GetTermTranslation("BOOSTER/PLUS_X_EXTRA_SLASH"), BoosterController.extraSlashCount);
			}
			return LocalizationManager.GetTermTranslation("BOOSTER/EXTRA_SLASH");
		}
		else
		{
			if (boosterType != BoosterType.ExtraBamboo)
			{
				return null;
			}
			if (!shortName)
			{
				// The fraction is scaled and truncated, so 0.255 becomes 25.
				return string.Format(LocalizationManager.GetTermTranslation("BOOSTER/X_PERCENT_EXTRA_BAMBOO"), (int)(BoosterController.extraBambooPercent * 100f));
			}
			return LocalizationManager.GetTermTranslation("BOOSTER/EXTRA_BAMBOO");
		}
	}

	/// <summary>
	/// ExtraBamboo reuses the singular term here; unknown types yield null.
	/// </summary>
	public static string GetLocalizedPluralName(BoosterType boosterType)
	{
		if (boosterType == BoosterType.Bomb)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/BOMBS");
		}
		if (boosterType == BoosterType.Shield)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/SHIELDS");
		}
		if (boosterType == BoosterType.PowerSlash)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/POWER_SLASHES");
		}
		if (boosterType == BoosterType.Thunderbolt)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/THUNDERBOLTS");
		}
		if (boosterType == BoosterType.DragonBreath)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/DRAGON_BREATHS");
		}
		if (boosterType == BoosterType.ExtraSlash)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/EXTRA_SLASHES");
		}
		if (boosterType == BoosterType.ExtraBamboo)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/EXTRA_BAMBOO");
		}
		return null;
	}

	public static string GetLocalizedInfo(BoosterType boosterType)
	{
		if (boosterType == BoosterType.Bomb)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/BOMB_TEXT");
		}
		if (boosterType == BoosterType.Shield)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/SHIELD_TEXT");
		}
		if (boosterType == BoosterType.PowerSlash)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/POWER_SLASH_TEXT");
		}
		if (boosterType == BoosterType.Thunderbolt)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/THUNDERBOLT_TEXT");
		}
		if (boosterType == BoosterType.DragonBreath)
		{
			return LocalizationManager.GetTermTranslation("BOOSTER/DRAGON_BREATH_TEXT");
		}
		if (boosterType == BoosterType.ExtraBamboo)
		{
			return string.Format(LocalizationManager.GetTermTranslation("BOOSTER/X_PERCENT_EXTRA_BAMBOO_TEXT"), (int)(BoosterController.extraBambooPercent * 100f));
		}
		if (boosterType != BoosterType.ExtraSlash)
		{
			return null;
		}
		// Only ExtraSlash reaches this line, because every other type has already returned.
		return string.Format(LocalizationManager.GetTermTranslation("BOOSTER/EXTRA_X_SLASH_TEXT"), BoosterController.extraSlashCount);
	}
}
