using UnityEngine;

/// <summary>
/// The star a bamboo bonus makes: the blade may cross it, and a slash through it cuts it in two.
/// Its parts after the first (the main model) are the halves that fly apart.
/// </summary>
public class BambooStar : Star
{
	/// <summary>
	/// Extra throw of each half away from the cut.
	/// </summary>
	[SerializeField] protected float splitForce = 2f;

	public override bool sliceable { get { return true; } }

	/// <summary>
	/// Cuts the star along the slash plane; it leaves the game and its halves are thrown off, each
	/// to its own side of the cut.
	/// </summary>
	public void Slice(Plane[] slicePlanes, Vector3 force, Vector3 torque)
	{
		if (_coreStatus == StarStatus.Kicked)
		{
			return;
		}

		if (_parts == null || _parts.Length < 2)
		{
			Kick(force, torque);
			return;
		}

		Detach();

		Plane plane = slicePlanes[0];
		_parts[0].SetActive(false);

		for (int i = 1; i < _parts.Length; i++)
		{
			Transform half = _parts[i].transform;
			// The plane is in board space, as the star's local position is.
			Vector3 side = plane.GetSide(transform.localPosition + transform.localRotation * half.localPosition) ? plane.normal : -plane.normal;

			half.parent = null;
			SlicePiece piece = half.gameObject.AddComponent<SlicePiece>();
			piece.force = force + side * splitForce;
			piece.torque = torque;
			piece.EnableRandomTorque(torque * 0.25f);
			half.gameObject.AddComponent<ShapeRemover>();
		}

		Destroy(gameObject);
	}
}
