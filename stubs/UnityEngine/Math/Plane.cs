// Stands in for UnityEngine.Plane: a plane given by its unit normal and distance (Dot(normal, p) + distance = 0 on the plane).
namespace UnityEngine
{
	public struct Plane
	{
		Vector3 _normal;
		float _distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) { _normal = inNormal.normalized; _distance = -Vector3.Dot(_normal, inPoint); }
		public Plane(Vector3 inNormal, float d) { _normal = inNormal.normalized; _distance = d; }
		public Plane(Vector3 a, Vector3 b, Vector3 c) { _normal = Vector3.Cross(b - a, c - a).normalized; _distance = -Vector3.Dot(_normal, a); }

		public Vector3 normal { get { return _normal; } set { _normal = value; } }
		public float distance { get { return _distance; } set { _distance = value; } }

		public float GetDistanceToPoint(Vector3 p) { return Vector3.Dot(_normal, p) + _distance; }
		public bool GetSide(Vector3 p) { return GetDistanceToPoint(p) > 0f; }
		public Plane flipped { get { return new Plane(-_normal, -_distance); } }

		public override string ToString() { return "(normal:" + _normal + ", distance:" + _distance.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + ")"; }
	}
}
