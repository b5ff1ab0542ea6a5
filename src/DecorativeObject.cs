using UnityEngine;
using iSlash;
using Math = iSlash.Math;

/// <summary>
/// An ornament standing on the board. A slash through it cuts it off the board (its second part,
/// when it has one, is the iron piece that flies off on its own); it can be kicked away or ride on
/// a falling piece.
/// </summary>
public class DecorativeObject : ObjectOnShape
{
	private DecorativeObjectStatus status;

	/// <summary>
	/// True when the slash crosses the object; it then leaves the board. ironPart is its second
	/// part, taken off it, or null.
	/// </summary>
	public bool Slice(Vector2 point1, Vector2 point2, Plane[] slicePlanes, out GameObject ironPart)
	{
		ironPart = null;
		Vector3 localPosition = transform.localPosition;
		float radius = Mathf.Max(_size.x, _size.y) * 0.5f;

		if (status != DecorativeObjectStatus.Normal || !Math.CircleCollidesSegment(new Vector2(localPosition.x, localPosition.y), radius, point1, point2))
		{
			return false;
		}

		if (_parts != null && _parts.Length > 1 && _parts[1] != null)
		{
			ironPart = _parts[1];
			ironPart.transform.parent = transform.parent;
		}

		Detach();
		return true;
	}

	public void Kick(Vector3 force, Vector3 torque)
	{
		if (status == DecorativeObjectStatus.Kicked)
		{
			return;
		}

		status = DecorativeObjectStatus.Kicked;
		Detach();
		transform.parent = null;

		Rigidbody body = gameObject.AddComponent<Rigidbody>();
		body.AddForce(force, ForceMode.Impulse);
		body.AddTorque(torque, ForceMode.Impulse);
		gameObject.AddComponent<ShapeRemover>();
	}

	/// <summary>
	/// Takes the object off the board's list; it stays where it is.
	/// </summary>
	public void Detach()
	{
		_boundaryShape.DetachObject(this);
	}
}
