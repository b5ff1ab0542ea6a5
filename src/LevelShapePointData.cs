using UnityEngine;
using iSlash;

/// <summary>
/// One corner of a level's shape outline; the edge from it to the next corner has its type.
/// </summary>
[System.Serializable]
public class LevelShapePointData
{
	public Vector2 point;
	public ShapePointType type;

	public LevelShapePointData(Vector2 aPoint, ShapePointType aType)
	{
		point = aPoint;
		type = aType;
	}
}
