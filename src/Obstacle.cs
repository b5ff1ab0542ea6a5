/*
 * Adds an obstacle type tag and optional speed overrides, applied before the shared obstacle setup
 * runs.
 */
using UnityEngine;

public class Obstacle : BaseObstacle
{
	#region fields
	
	protected ObstacleType _type;
	
	#endregion

	#region public fields
	#endregion
	
	#region properties
	
	/// <summary>
	/// Type of obstacle.
	/// </summary>
	/// <value>Type of the obstacle.</value>
	public ObstacleType type { get { return _type; } }
	
	#endregion
	
	#region public methods
	
	/// <summary>
	/// Initialize components of obstacle.
	/// </summary>
	public void Init(GameController controller, BoundaryShape shape, Transform parent, Vector3[] points, Vector2 position, float angle, MoveableRotateType rotationType, PathData pathData = null, float speed = -1, float rotationSpeed = -1)
	{
		// A speed of zero or below, such as the default -1, leaves the current value unchanged.
		if(speed > 0)
		{
			_speed = speed;
		}
		
		if(rotationSpeed > 0)
		{
			_rotationSpeed = rotationSpeed;
		}
		
		// The overrides must be set first, because the base Init reads _rotationSpeed to decide
		// whether the obstacle moves.
		base.Init(controller, shape, parent, points, position, angle, rotationType, pathData);
	}
	#endregion
}
