/*
 * Pairs a name with a Material for serialized lists; GetMaterial scans in list order and returns
 * the first exact name match, or null.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class MaterialListItem
{
	public string name;
	public Material material;

	public MaterialListItem()
	{
	}

	public static Material GetMaterial(List<MaterialListItem> items, string name)
	{
		foreach (MaterialListItem item in items)
		{
			if(item.name == name)
			{
				return item.material;
			}
		}

		return null;
	}
}
