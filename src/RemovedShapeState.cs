using UnityEngine;
using iSlash;

/// <summary>
/// A piece cut off the board together with the cut line that removed it.
/// </summary>
public struct RemovedShapeState
{
	public ShapePoint[] shapePoints;
	public Vector2 slashPoint1;
	public Vector2 slashPoint2;
	public bool firstShapeRemaining;
	public bool firstShapeIsToTheRightOfCut;

	public RemovedShapeState(ShapePoint[] shapePoints, Vector2 slashPoint1, Vector2 slashPoint2, bool firstShapeRemaining, bool firstShapeIsToTheRightOfCut)
	{
		this.shapePoints = shapePoints != null ? (ShapePoint[])shapePoints.Clone() : null;
		this.slashPoint1 = slashPoint1;
		this.slashPoint2 = slashPoint2;
		this.firstShapeRemaining = firstShapeRemaining;
		this.firstShapeIsToTheRightOfCut = firstShapeIsToTheRightOfCut;
	}
}
