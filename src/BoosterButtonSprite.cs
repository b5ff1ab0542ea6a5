/*
 * Inspector-editable active and passive button sprites for one booster type.
 */
using System;
using UnityEngine;

[Serializable]
public class BoosterButtonSprite
{
	public BoosterType boosterType;
	public Sprite      activeSprite;
	public Sprite      passiveSprite;
}
