/*
 * Fixed build identifiers: product name, version, build number and built-in level data and game
 * settings versions.
 */
using UnityEngine;

public static class BundleInfo
{
	public static readonly string productName = "iSlash 2";
	public static readonly string version = "1.0.7";
	public static readonly int buildNumber = 45;
	public static readonly int builtInLevelDataVersion = 11;
	public static readonly int builtInGameSettingsVersion = 13;
}
