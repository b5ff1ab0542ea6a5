using UnityEngine;

/// <summary>
/// A bonus waiting to be thrown: its type, where from, with what force and after how long.
/// </summary>
public class BonusThrowData
{
	public BonusType type;
	public Vector3 position;
	public Vector3 force;
	public float delay;

	public BonusThrowData(BonusType type, Vector3 position, Vector3 force, float delay)
	{
		this.type = type;
		this.position = position;
		this.force = force;
		this.delay = delay;
	}
}
