using UnityEngine;

/// <summary>
/// Throws a piece (a shattered part) on its first frame: force and torque, each with an optional
/// random part of up to the given size on every axis.
/// </summary>
public class SlicePiece : MonoBehaviour
{
	public Vector3 force;
	public Vector3 torque;

	private Vector3 randomForce;
	private Vector3 randomTorque;

	public void EnableRandomForce(Vector3 range)
	{
		randomForce = range;
	}

	public void EnableRandomTorque(Vector3 range)
	{
		randomTorque = range;
	}

	void Start()
	{
		Rigidbody body = GetComponent<Rigidbody>();
		if (body == null)
		{
			body = gameObject.AddComponent<Rigidbody>();
		}

		body.AddForce(force + RandomIn(randomForce), ForceMode.Impulse);
		body.AddTorque(torque + RandomIn(randomTorque), ForceMode.Impulse);
	}

	private static Vector3 RandomIn(Vector3 range)
	{
		return new Vector3(Random.Range(-range.x, range.x), Random.Range(-range.y, range.y), Random.Range(-range.z, range.z));
	}
}
