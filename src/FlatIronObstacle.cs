/*
 * Tags the obstacle as the FlatIron type before base Awake runs.
 */
using UnityEngine;

public class FlatIronObstacle : Obstacle 
{
	protected override void Awake()
	{
		_type = ObstacleType.FlatIron;
		
		base.Awake();
	}
}
