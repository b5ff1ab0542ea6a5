// Stands in for UnityEngine.LineRenderer and TrailRenderer: hold their points, widths and colours; draw nothing.
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		Vector3[] _positions = new Vector3[0];

		public bool useWorldSpace { get; set; } = true;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public int positionCount
		{
			get { return _positions.Length; }
			set { Vector3[] p = new Vector3[System.Math.Max(value, 0)]; System.Array.Copy(_positions, p, System.Math.Min(p.Length, _positions.Length)); _positions = p; }
		}
		public void SetPosition(int index, Vector3 position) { Vector3[] p = (Vector3[])_positions.Clone(); p[index] = position; _positions = p; }
		public Vector3 GetPosition(int index) { return _positions[index]; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		/// <summary>
		/// Does nothing in this stub, which keeps no trail points; in Unity, Clear removes all the
		/// trail's points.
		/// </summary>
		public void Clear() { }
	}
}
