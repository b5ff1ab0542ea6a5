/*
 * Edit-mode component that holds level data and, while selected in the editor, draws the selected
 * level as gizmos: its outline edges colored by point type, the paths of saw stars and the paths
 * of every obstacle. selectedLevel, selectedStar and selectedObstacle are indices into these
 * lists, with -1 for none; the selected star or obstacle path is drawn in cyan, others in
 * translucent white.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class LevelEditor : MonoBehaviour {
	[System.NonSerialized] public int version;
	
	/// <summary>
	/// Excluded from Unity serialization, so the list is not saved with the scene.
	/// </summary>
	[System.NonSerialized] public List<LevelData> levels = new List<LevelData>();
	[System.NonSerialized] public int selectedLevel = -1;
	
	[System.NonSerialized] public int selectedStar = -1;
	[System.NonSerialized] public int selectedObstacle = -1;
	
	// Gizmo settings
	private Color defaultStarPathColorActive = Color.cyan;
	private Color defaultStarPathColorPassive = new Color(1, 1, 1, .5f);
	
	private Color defaultObstaclePathColorActive = Color.cyan;
	private Color defaultObstaclePathColorPassive = new Color(1, 1, 1, .5f);
	
	/// <summary>
	/// Unity calls this only while the object is selected; nothing is drawn until selectedLevel is
	/// set.
	/// </summary>
	void OnDrawGizmosSelected() {
		if (selectedLevel != -1) {
			// draw shape
			LevelShapeData shape = levels[selectedLevel].shape;
			List<LevelShapePointData> shapePoints = shape.points;
			
			int lastIndex = 0;
			int pointsCount = shapePoints.Count;
			int ironEdgesControlyIndex = 0;	// caution: must exclude normal points(not iron)
			for (int i=0; i<pointsCount; i++) {
				// Wraps the last point back to the first to close the outline; with 4 points, i=3
				// connects to 0.
				lastIndex = (i+1) % pointsCount;
				
				if (shapePoints[i].type == ShapePointType.Normal) {
					Gizmos.color = Color.green;
				}
				else {
					// ironEdgeSettings is indexed by the count of non-Normal points seen so far,
					// so it needs one entry per such point in outline order; points Normal, Iron,
					// Normal, Iron use entries 0 and 1.
					Gizmos.color = shape.ironEdgeSettings[ironEdgesControlyIndex++].fireModeEnabled ? Color.magenta : Color.red;
				}
				
				Gizmos.DrawLine(shapePoints[i].point, shapePoints[lastIndex].point);
			}
			
			// draw star path
			List<LevelStarData> stars = levels[selectedLevel].stars;
			for (int i=0; i<stars.Count; i++) {
				LevelStarData star = stars[i];
				// Only saw stars have their paths drawn.
				if (star.type == StarType.Saw) {
					PathData pathData = star.pathData;
					List<Vector3> pathPoints = pathData.points;
					Color pathColor = (i == selectedStar) ? defaultStarPathColorActive : defaultStarPathColorPassive;
					// A path needs at least two points; spline paths are drawn as a curve through
					// them, others as straight segments.
					if (pathPoints.Count > 1) {
						if (pathData.spline) {
							iTween.DrawPath(pathPoints.ToArray(), pathColor);
						}
						else {
							iTween.DrawLine(pathPoints.ToArray(), pathColor);
						}
					}
				}
			}
			
			// draw obstacle path
			List<LevelObstacleData> obstacles = levels[selectedLevel].obstacles;
			for (int i=0; i<obstacles.Count; i++) {
				LevelObstacleData obstacle = obstacles[i];
				PathData pathData = obstacle.pathData;
				List<Vector3> pathPoints = pathData.points;
				Color pathColor = (i == selectedObstacle) ? defaultObstaclePathColorActive : defaultObstaclePathColorPassive;
				if (pathPoints.Count > 1) {
					if (pathData.spline) {
						iTween.DrawPath(pathPoints.ToArray(), pathColor);
					}
					else {
						iTween.DrawLine(pathPoints.ToArray(), pathColor);
					}
				}
			}
		}
	}
}
