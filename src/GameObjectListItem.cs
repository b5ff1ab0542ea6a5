/*
 * Pairs a name with a GameObject for serialized lists; GetGameObject scans in list order and
 * returns the first exact name match, or null.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class GameObjectListItem
{
	public string name;
	public GameObject gameObject;

	public GameObjectListItem()
	{
	}

	public static GameObject GetGameObject(List<GameObjectListItem> items, string name)
	{
		foreach (GameObjectListItem item in items)
		{
			if(item.name == name)
			{
				return item.gameObject;
			}
		}

		return null;
	}
}
