/*
 * Tags the obstacle as the Iron type before base Awake runs.
 */
using UnityEngine;

public class IronObstacle : Obstacle 
{
	protected override void Awake()
	{
		_type = ObstacleType.Iron;
		
		base.Awake();
	}
}
