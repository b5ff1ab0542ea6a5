/*
 * Pairs a name with a Sprite for serialized lists; GetSprite returns the first exact name match,
 * or null.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class SpriteListItem
{
	public string name;
	public Sprite sprite;

	public SpriteListItem()
	{
	}

	public static Sprite GetSprite(List<SpriteListItem> items, string name)
	{
		foreach (SpriteListItem item in items)
		{
			if(item.name == name)
			{
				return item.sprite;
			}
		}

		return null;
	}
}
