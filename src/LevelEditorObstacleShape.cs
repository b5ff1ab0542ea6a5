/*
 * Obstacle editor shape whose material tracks its ObstacleType; setting a different type reloads
 * the material.
 */
using UnityEngine;

public class LevelEditorObstacleShape : LevelEditorShape {
	private ObstacleType _type;

	public ObstacleType type {
		get { return _type; }
		set { if (_type != value) { _type = value; ChangeMaterial(GetMaterialName(value)); } }
	}

	public void Init(ObstacleType type, int sortingOrder) {
		_type = type;
		base.Init(sortingOrder, GetMaterialName(type));
	}
	
	private string GetMaterialName(ObstacleType aType) {
		string materialName = null;
		// Tests the _type field, not aType; both callers assign _type first. None gives a null
		// name.
		if (_type == ObstacleType.Iron) {
			materialName = "Obstacle_Iron";
		}
		else if (_type == ObstacleType.FlatIron) {
			materialName = "Obstacle_FlatIron";
		}
		else if (_type == ObstacleType.Wood) {
			materialName = "Obstacle_Wood";
		}
		return materialName;
		
	}
}
