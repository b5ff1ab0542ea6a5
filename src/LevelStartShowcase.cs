/*
 * Builds the level preview in the start popup. Standard levels get the boundary shape with its
 * path-less obstacles and its iron edges, all on the GUI sorting layer. The shape is shrunk and
 * swings between -15 and 15 degrees. Other modes hide the shape and shadow and show the boss
 * avatar sprite instead.
 */
using UnityEngine;
using Holoville.HOTween;
using iSlash;
using System.Collections.Generic;

public class LevelStartShowcase : MonoBehaviour {
	[Header("Linked Objects")]
	public BoundaryShape shape;
	public SpriteRenderer avatar;
	public GameObject shadow;
	
	public void Init(LevelData levelData, AssetManager assetManager) {
		if (levelData.settings.gameMode == GameMode.Standard) {
			avatar.gameObject.SetActive(false);
			
			shape.gameObject.SetActive(true);
			shape.Init(null, assetManager, levelData, true);
			shape.shape.GetComponent<MeshRenderer>().sortingLayerName = Config.sortingLayerNameGUI;
			
			List<LevelObstacleData> obstacles = levelData.obstacles;
			if (obstacles != null) {
				for (int i = 0; i < obstacles.Count; i++) {
					LevelObstacleData obstacle = obstacles[i];
					// Only obstacles without movement path points are previewed.
					if (obstacle.pathData == null || obstacle.pathData.points == null || obstacle.pathData.points.Count == 0) {
						GameObject obstaclePrefab = assetManager.GetObstaclePrefab(obstacle.type);
						// Obstacle types with no prefab are left out of the preview.
						if (obstaclePrefab == null) {
							continue;
						}
						
						GameObject obj = GameObject.Instantiate(obstaclePrefab);
						
						Obstacle obsScript = obj.GetComponent<Obstacle>();
						obsScript.Init(null, shape, shape.obstacleContainer, obstacle.points.ToArray(), obstacle.position, obstacle.angle, MoveableRotateType.DoNotRotate, null, -1, -1);
						obsScript.shape.shape.GetComponent<MeshRenderer>().sortingLayerName = Config.sortingLayerNameGUI;
					}
				}
			}
			
			List<LevelShapePointData> shapePoints = levelData.shape.points;
			int shapeLength = shapePoints.Count;
			
			for (int i = 0; i < shapeLength; i++) {
				// Each iron point gets an edge object, told its index in the shape's point list.
				if (shapePoints[i].type == ShapePointType.Iron) {
					GameObject ironObj = assetManager.GetGameObject("Iron Edge");
					GameObject newObj = GameObject.Instantiate(ironObj);
					IronEdge ie = newObj.GetComponent<IronEdge>();
					ie.Init(null, shape, shape.ironEdgeContainer, i);
				}
			}
			
			// Scaled to a fifth; the rotation starts at -15, and the yoyo tween swings it to 15
			// and back, 3 s each way, without end.
			shape.transform.localScale *= 0.2f;
			shape.transform.localRotation = Quaternion.Euler(0, -15, 0);
			
			HOTween.To(shape.transform, 3, new TweenParms().Prop("localRotation", Quaternion.Euler(0, 15, 0)).Ease(EaseType.EaseInOutSine).Loops(-1, LoopType.Yoyo));
			 
			shadow.SetActive(true);
		}
		else {
			avatar.gameObject.SetActive(true);
			// The sprite name is built from the boss type, so each boss type needs a matching
			// sprite.
			avatar.sprite = assetManager.GetSprite("Boss Avatar - " + levelData.boss.type);

			shape.gameObject.SetActive(false);

			shadow.SetActive(false);
		}
	}
}
