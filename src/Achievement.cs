/// <summary>
/// Achievement ids as the achievement service knows them. They are also used as XML element names
/// in the saved achievement data, so each must be a valid XML name.
/// </summary>
public static class Achievement
{
	/// <summary>
	/// Each value is "achievement_" followed by the constant's name in lower case, so
	/// ARMORED_WARRIOR gives achievement_armored_warrior; the prefix makes every id start with a
	/// letter, as an XML name must, and lower-case letters and underscores are valid in one.
	/// </summary>
	public const string ARMORED_WARRIOR = "achievement_armored_warrior";
	public const string ASSASSIN = "achievement_assassin";
	public const string BLACKSMITH = "achievement_blacksmith";
	public const string BLIND_WARRIOR = "achievement_blind_warrior";
	public const string BOMB_SQUAD = "achievement_bomb_squad";
	public const string CLEAN_SLASHER = "achievement_clean_slasher";
	public const string CLOUD_SWEEPER = "achievement_cloud_sweeper";
	public const string CRAZY_SLASHER = "achievement_crazy_slasher";
	public const string ENERGIZER = "achievement_energizer";
	public const string GHOST_HUNTER = "achievement_ghost_hunter";
	public const string IRON_SLASHER = "achievement_iron_slasher";
	public const string IRON_STRIKER = "achievement_iron_striker";
	/// <summary>
	/// Changing a value also renames its element in the saved data, so progress stored under the
	/// old id no longer matches it; C# consts are copied into code that uses them.
	/// </summary>
	public const string LEGEND = "achievement_legend";
	public const string NAMELESS_HERO = "achievement_nameless_hero";
	public const string NEED_NO_TOYS = "achievement_need_no_toys";
	public const string NEW_MASTER = "achievement_new_master";
	public const string NIGHT_HUNTER = "achievement_night_hunter";
	public const string NINJA = "achievement_ninja";
	public const string OVER_SLASHER = "achievement_over_slasher";
	public const string PSYCHO_SLASHER = "achievement_psycho_slasher";
	public const string QUICK_DRAW = "achievement_quick_draw";
	public const string SAW_KILLER = "achievement_saw_killer";
	public const string SUPER_SLASH = "achievement_super_slash";
	/// <summary>
	/// The constants run in ordinal order of their names, so TIMELESS comes before TIME_BENDER
	/// because 'L' sorts before '_'.
	/// </summary>
	public const string TIMELESS = "achievement_timeless";
	public const string TIME_BENDER = "achievement_time_bender";
	public const string TIME_STOPPER = "achievement_time_stopper";
	public const string WINDMAKER = "achievement_windmaker";
}
