/*
 * Serializable pairing of a booster type with a sprite, plus a lookup over a list of such pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BoosterSpriteItem
{
	public BoosterType type;
	public Sprite     sprite;

	/// <summary>
	/// Linear scan that returns the first match, so later duplicates are ignored; returns null when
	/// nothing matches.
	/// </summary>
	public static Sprite GetSprite(List<BoosterSpriteItem> items, BoosterType type)
	{
		foreach (BoosterSpriteItem item in items)
		{
			if (item.type == type)
			{
				return item.sprite;
			}
		}
		return null;
	}
}
