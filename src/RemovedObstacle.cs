using UnityEngine;
using iSlash;

/// <summary>
/// The part cut off an obstacle: it stays in place (or rides on the falling board piece) until it
/// is kicked away.
/// </summary>
public class RemovedObstacle : DynamicShape
{
	public void Init(ShapePoint[] points, Material[] materials, MeshCreatorSettings settings, MeshCreator meshCreator, Transform shapeTransform)
	{
		Init(points, materials, settings, meshCreator);
		_shape.transform.localPosition = shapeTransform.localPosition;
		_shape.transform.localRotation = shapeTransform.localRotation;
	}

	public void Kick(Vector3 force, Vector3 torque)
	{
		transform.parent = null;
		AddCollider(ShapeColliderType.BoxCollider, _meshFilter.sharedMesh);

		Rigidbody body = gameObject.AddComponent<Rigidbody>();
		body.AddForce(force, ForceMode.Impulse);
		body.AddTorque(torque, ForceMode.Impulse);

		_shape.AddComponent<ShapeRemover>().gameObjectWillDestroy = gameObject;
	}
}
