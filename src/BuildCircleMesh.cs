using UnityEngine;

/// <summary>
/// A ring (or part of one) from startAngle to endAngle, in degrees counterclockwise from the top,
/// inner radius innerRadius and width circleWidth, built into this object's MeshFilter whenever
/// one of them changes.
/// </summary>
public class BuildCircleMesh : MonoBehaviour
{
	private const float DEGREES_PER_SEGMENT = 6f;

	public float startAngle = 0f;
	public float endAngle = 360f;
	public float innerRadius = 0.5f;
	public float circleWidth = 0.1f;

	private MeshFilter meshFilter;
	private MeshBuilder meshBuilder = new MeshBuilder();
	private float builtStart, builtEnd, builtRadius, builtWidth = -1;

	void Awake()
	{
		meshFilter = GetComponent<MeshFilter>();
		if (meshFilter == null)
		{
			meshFilter = gameObject.AddComponent<MeshFilter>();
		}
	}

	void Update()
	{
		if (startAngle == builtStart && endAngle == builtEnd && innerRadius == builtRadius && circleWidth == builtWidth)
		{
			return;
		}

		builtStart = startAngle;
		builtEnd = endAngle;
		builtRadius = innerRadius;
		builtWidth = circleWidth;

		meshBuilder.Clear();
		float outerRadius = innerRadius + circleWidth;
		float sweep = Mathf.Clamp(endAngle - startAngle, 0, 360);
		int segments = Mathf.CeilToInt(sweep / DEGREES_PER_SEGMENT);

		for (int i = 0; i < segments; i++)
		{
			float a1 = (90 + startAngle + sweep * i / segments) * Mathf.Deg2Rad;
			float a2 = (90 + startAngle + sweep * (i + 1) / segments) * Mathf.Deg2Rad;
			Vector3 d1 = new Vector3(Mathf.Cos(a1), Mathf.Sin(a1), 0), d2 = new Vector3(Mathf.Cos(a2), Mathf.Sin(a2), 0);
			float u1 = (float)i / segments, u2 = (float)(i + 1) / segments;

			MeshTools.BuildQuad(meshBuilder, d1 * innerRadius, d1 * outerRadius, d2 * outerRadius, d2 * innerRadius,
				new Vector2(u1, 0), new Vector2(u1, 1), new Vector2(u2, 1), new Vector2(u2, 0));
		}

		meshFilter.mesh = meshBuilder.CreateMesh();
	}
}
