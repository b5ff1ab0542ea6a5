using UnityEngine;
using System.Collections;
using iSlash;

/// <summary>
/// The piece cut off the board: it takes the board's place, materials and texture mapping, falls
/// with a rigidbody and is destroyed once it leaves the screen.
/// </summary>
public class RemovedShape : DynamicShape
{
	private Rigidbody _rigidbody;

	public Rigidbody rigidbody { get { return _rigidbody; } }

	public void Init(ShapePoint[] points, BoundaryShape boundaryShape, MeshCreatorSettings settings, MeshCreator meshCreator, ShapeColliderType colliderType)
	{
		Transform boundaryTransform = boundaryShape.transform;
		gameObject.layer = boundaryShape.gameObject.layer;
		transform.position = boundaryTransform.position;
		transform.rotation = boundaryTransform.rotation;
		transform.localScale = boundaryTransform.localScale;

		Init(points, boundaryShape.shape.GetComponent<MeshRenderer>().materials, settings, meshCreator);
		AddCollider(colliderType, _meshFilter.sharedMesh);

		_rigidbody = gameObject.AddComponent<Rigidbody>();
		_shape.AddComponent<ShapeRemover>().gameObjectWillDestroy = gameObject;
	}

	/// <summary>
	/// Sets the collider on or off; with a duration it is switched back after that many seconds.
	/// </summary>
	public void EnableCollider(bool enabled, float duration)
	{
		if (_collider == null)
		{
			return;
		}

		_collider.enabled = enabled;

		if (duration > 0)
		{
			StartCoroutine(SwitchColliderBack(!enabled, duration));
		}
	}

	private IEnumerator SwitchColliderBack(bool enabled, float delay)
	{
		yield return new WaitForSeconds(delay);
		_collider.enabled = enabled;
	}
}
