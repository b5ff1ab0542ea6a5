// Stands in for UnityEngine.Rect: an axis-aligned 2D rectangle given by x, y (its minimum corner), width and height.
namespace UnityEngine
{
	public struct Rect
	{
		float _x, _y, _w, _h;

		public Rect(float x, float y, float width, float height) { _x = x; _y = y; _w = width; _h = height; }
		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

		public static Rect zero { get { return new Rect(0f, 0f, 0f, 0f); } }

		public float x { get { return _x; } set { _x = value; } }
		public float y { get { return _y; } set { _y = value; } }
		public float width { get { return _w; } set { _w = value; } }
		public float height { get { return _h; } set { _h = value; } }
		public Vector2 position { get { return new Vector2(_x, _y); } set { _x = value.x; _y = value.y; } }
		public Vector2 size { get { return new Vector2(_w, _h); } set { _w = value.x; _h = value.y; } }
		public Vector2 center { get { return new Vector2(_x + _w / 2f, _y + _h / 2f); } set { _x = value.x - _w / 2f; _y = value.y - _h / 2f; } }
		public Vector2 min { get { return new Vector2(xMin, yMin); } set { xMin = value.x; yMin = value.y; } }
		public Vector2 max { get { return new Vector2(xMax, yMax); } set { xMax = value.x; yMax = value.y; } }
		/// <summary>
		/// With a negative width or height these give the smaller and larger edge, unlike Unity,
		/// where xMin is x and xMax is x + width: x 2, width -3 gives -1 and 2 here, but 2 and -1
		/// in Unity.
		/// </summary>
		public float xMin { get { return Mathf.Min(_x, _x + _w); } set { float m = xMax; _x = value; _w = m - _x; } }
		public float yMin { get { return Mathf.Min(_y, _y + _h); } set { float m = yMax; _y = value; _h = m - _y; } }
		public float xMax { get { return Mathf.Max(_x, _x + _w); } set { _w = value - _x; } }
		public float yMax { get { return Mathf.Max(_y, _y + _h); } set { _h = value - _y; } }

		public void Set(float x, float y, float width, float height) { _x = x; _y = y; _w = width; _h = height; }
		public bool Contains(Vector2 p) { return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax; }
		public bool Contains(Vector3 p) { return Contains((Vector2)p); }

		public static bool operator ==(Rect a, Rect b) { return a._x == b._x && a._y == b._y && a._w == b._w && a._h == b._h; }
		public static bool operator !=(Rect a, Rect b) { return !(a == b); }
		public override bool Equals(object o) { return o is Rect && this == (Rect)o; }
		public override int GetHashCode() { return _x.GetHashCode() ^ (_w.GetHashCode() << 2) ^ (_y.GetHashCode() >> 2) ^ (_h.GetHashCode() >> 1); }
		public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", _x, _y, _w, _h); }
	}
}
