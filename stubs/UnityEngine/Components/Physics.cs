// Stands in for the physics components: Collider (Box, Sphere, Mesh), Collider2D (Box, Circle), Rigidbody and
// ForceMode. Colliders hold their shape and give its world bounds (for picking); a Rigidbody holds its state, and forces only
// change its velocities. Nothing is simulated.
namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		internal virtual Bounds LocalBounds() { return new Bounds(); }
		public Bounds bounds { get { return Renderer.TransformBounds(transform.localToWorldMatrix, LocalBounds()); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds LocalBounds() { return new Bounds(center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Bounds LocalBounds() { return new Bounds(center, Vector3.one * radius * 2f); }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		internal override Bounds LocalBounds() { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); }
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }
		internal virtual Vector2 LocalSize() { return Vector2.zero; }
		// World box of the shape (flat: no depth).
		public Bounds bounds { get { return Renderer.TransformBounds(transform.localToWorldMatrix, new Bounds(offset, LocalSize())); } }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		internal override Vector2 LocalSize() { return size; }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
		internal override Vector2 LocalSize() { return Vector2.one * radius * 2f; }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public bool isKinematic { get; set; }

		const float FixedStep = 0.02f; // Unity's default physics step

		static Vector3 Change(Vector3 f, ForceMode mode, float mass)
		{
			switch (mode)
			{
				case ForceMode.Force: return f / mass * FixedStep;
				case ForceMode.Acceleration: return f * FixedStep;
				case ForceMode.Impulse: return f / mass;
				default: return f;
			}
		}
		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode) { if (!isKinematic) velocity += Change(force, mode, mass); }
		// Inertia is taken as the mass (a unit body).
		public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
		public void AddTorque(Vector3 torque, ForceMode mode) { if (!isKinematic) angularVelocity += Change(torque, mode, mass); }
	}
}
