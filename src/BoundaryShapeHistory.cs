using UnityEngine;
using System.Collections.Generic;
using iSlash;

/// <summary>
/// Undo stack of the cuts made on the board: each outline after a cut with its mesh snapshot, and
/// each removed piece with its cut line. The first outline is the level's starting shape.
/// </summary>
public class BoundaryShapeHistory
{
	private List<BoundaryShapeState> shapeStates = new List<BoundaryShapeState>();
	private List<RemovedShapeState> removedStates = new List<RemovedShapeState>();

	/// <summary>
	/// Number of outlines the board can go back to (the starting shape is not counted).
	/// </summary>
	public int shapeHistoryCount { get { return shapeStates.Count - 1; } }
	public int removedShapeHistoryCount { get { return removedStates.Count; } }

	public BoundaryShapeHistory(ShapePoint[] shapePoints, MeshCreator.MeshSnapShot snapShot)
	{
		shapeStates.Add(new BoundaryShapeState(shapePoints, snapShot));
	}

	public void AddBoundaryShapeHistory(ShapePoint[] shapePoints, MeshCreator.MeshSnapShot snapShot)
	{
		shapeStates.Add(new BoundaryShapeState(shapePoints, snapShot));
	}

	public void AddRemovedShapeHistory(ShapePoint[] shapePoints, Vector2 slashPoint1, Vector2 slashPoint2, bool firstShapeRemaining, bool firstShapeIsToTheRightOfCut)
	{
		removedStates.Add(new RemovedShapeState(shapePoints, slashPoint1, slashPoint2, firstShapeRemaining, firstShapeIsToTheRightOfCut));
	}

	/// <summary>
	/// Drops the current outline and gives the one before it, which becomes the current one.
	/// </summary>
	public bool BackInShapeHistory(out BoundaryShapeState state)
	{
		if (shapeStates.Count < 2)
		{
			state = default(BoundaryShapeState);
			return false;
		}

		shapeStates.RemoveAt(shapeStates.Count - 1);
		state = shapeStates[shapeStates.Count - 1];
		return true;
	}

	public bool BackInRemovedShapeHistory(out RemovedShapeState state)
	{
		if (removedStates.Count == 0)
		{
			state = default(RemovedShapeState);
			return false;
		}

		state = removedStates[removedStates.Count - 1];
		removedStates.RemoveAt(removedStates.Count - 1);
		return true;
	}

	/// <summary>
	/// Goes back to the starting shape only.
	/// </summary>
	public void Reset()
	{
		shapeStates.RemoveRange(1, shapeStates.Count - 1);
		removedStates.Clear();
	}
}
