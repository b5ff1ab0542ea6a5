using UnityEngine;
using iSlash;
using Math = iSlash.Math;

/// <summary>
/// Builds the board's mesh from its outline: the front face (submesh 0), the cut walls (submesh 1,
/// inside material) and the bevelled edge of the outline's own edges (submesh 2), extruded from z 0
/// back to -(upperHeight + bevelHeight + baseHeight) in front, by MeshCreatorSettings. An edge is a
/// cut wall when the point it starts from has a positive cut. Front and bevel uvs map the outline's
/// bounds onto the texture: uv = totalTextureOffset + textureScale * (x, y).
/// </summary>
public class MeshCreator
{
	/// <summary>
	/// The outline and the mesh data it was built into.
	/// </summary>
	public class MeshSnapShot
	{
		public ShapePoint[] shapePoints;
		public Vector3[] vertices;
		public Vector2[] uv;
		public int[][] triangles;
	}

	private const int SUBMESH_COUNT = 3;

	public MeshCreatorSettings settings;
	public float textureScale;
	public Vector2 totalTextureOffset;

	private Mesh mesh;
	private MeshSnapShot current;

	public Mesh sharedMesh { get { return mesh; } }

	/// <summary>
	/// The texture mapping is taken from textureSource when given (pieces cut off a shape keep its
	/// texture), else fitted to the outline's bounds.
	/// </summary>
	public MeshCreator(MeshCreatorSettings settings, ShapePoint[] points, MeshCreator textureSource = null)
	{
		this.settings = settings;
		mesh = new Mesh();

		if (textureSource != null)
		{
			textureScale = textureSource.textureScale;
			totalTextureOffset = textureSource.totalTextureOffset;
		}
		else
		{
			Rect bounds = Math.GetBound(points);
			float size = Mathf.Max(bounds.width, bounds.height);
			textureScale = size > 0 ? 1f / size : 1f;
			totalTextureOffset = new Vector2((size - bounds.width) * 0.5f - bounds.xMin, (size - bounds.height) * 0.5f - bounds.yMin) * textureScale;
		}
	}

	/// <summary>
	/// Builds the mesh of the outline into the same Mesh object each time.
	/// </summary>
	public Mesh Create(ShapePoint[] points)
	{
		current = Build(points);
		Apply(current);
		return mesh;
	}

	/// <summary>
	/// A cut is allowed when it has a length and some of the outline lies on the side that stays.
	/// </summary>
	public bool DoesAllowCut(Vector3 slashPoint1, Vector3 slashPoint2, bool usingFirstShape, bool firstShapeIsToTheRightOfCut)
	{
		Vector2 cut = new Vector2(slashPoint2.x - slashPoint1.x, slashPoint2.y - slashPoint1.y);
		if (cut.sqrMagnitude == 0 || current == null)
		{
			return false;
		}

		bool keptIsRight = usingFirstShape == firstShapeIsToTheRightOfCut;
		foreach (ShapePoint point in current.shapePoints)
		{
			float side = cut.x * (point.y - slashPoint1.y) - cut.y * (point.x - slashPoint1.x);
			if (keptIsRight ? side < 0 : side > 0)
			{
				return true;
			}
		}
		return false;
	}

	public MeshSnapShot GetSnapShot()
	{
		return current;
	}

	/// <summary>
	/// Makes the snapshot current; apply also writes it into the mesh.
	/// </summary>
	public void LoadSnapShot(MeshSnapShot snapShot, bool apply)
	{
		if (snapShot == null)
		{
			return;
		}

		current = snapShot;
		if (apply)
		{
			Apply(snapShot);
		}
	}

	private void Apply(MeshSnapShot snapShot)
	{
		mesh.Clear();
		mesh.vertices = snapShot.vertices;
		mesh.uv = snapShot.uv;
		mesh.subMeshCount = SUBMESH_COUNT;
		for (int i = 0; i < SUBMESH_COUNT; i++)
		{
			mesh.SetTriangles(snapShot.triangles[i], i);
		}
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	private MeshSnapShot Build(ShapePoint[] points)
	{
		int count = points.Length;
		float total = settings.upperHeight + settings.bevelHeight + settings.baseHeight;
		// Ring r of the edge profile: inset from the outline and z (front is -total).
		float[] ringInset = { settings.upperInset + settings.cornerBevel, settings.upperInset, 0, 0 };
		float[] ringZ = { -total, -total + settings.bevelHeight, -settings.baseHeight, 0 };
		int ringCount = ringInset.Length;
		bool ccw = Math.SignedArea(points) > 0;

		Vector2[,] rings = new Vector2[ringCount, count];
		for (int k = 0; k < count; k++)
		{
			int prev = (k + count - 1) % count;
			Vector2 p0 = points[prev].ToVector2(), p1 = points[k].ToVector2(), p2 = points[(k + 1) % count].ToVector2();
			for (int r = 0; r < ringCount; r++)
			{
				rings[r, k] = OffsetVertex(p0, p1, p2, points[prev].cut > 0 ? 0 : ringInset[r], points[k].cut > 0 ? 0 : ringInset[r], ccw);
			}
		}

		MeshBuilder[] builders = { new MeshBuilder(), new MeshBuilder(), new MeshBuilder() };

		// Front face
		Vector2[] front = new Vector2[count];
		for (int k = 0; k < count; k++)
		{
			front[k] = rings[0, k];
			builders[0].vertices.Add(new Vector3(front[k].x, front[k].y, ringZ[0]));
			builders[0].uvs.Add(TextureUV(front[k]));
		}
		builders[0].triangles.AddRange(Math.Triangulate(front));

		// Edges
		for (int k = 0; k < count; k++)
		{
			int next = (k + 1) % count;
			bool isCut = points[k].cut > 0;
			MeshBuilder builder = builders[isCut ? 1 : 2];
			float length = Vector2.Distance(points[k].ToVector2(), points[next].ToVector2()) * textureScale;

			for (int r = 0; r < ringCount - 1; r++)
			{
				Vector3 a = new Vector3(rings[r, k].x, rings[r, k].y, ringZ[r]);
				Vector3 b = new Vector3(rings[r, next].x, rings[r, next].y, ringZ[r]);
				Vector3 c = new Vector3(rings[r + 1, next].x, rings[r + 1, next].y, ringZ[r + 1]);
				Vector3 d = new Vector3(rings[r + 1, k].x, rings[r + 1, k].y, ringZ[r + 1]);
				Vector2 uvA = isCut ? new Vector2(0, ringZ[r] * textureScale) : TextureUV(a);
				Vector2 uvB = isCut ? new Vector2(length, ringZ[r] * textureScale) : TextureUV(b);
				Vector2 uvC = isCut ? new Vector2(length, ringZ[r + 1] * textureScale) : TextureUV(c);
				Vector2 uvD = isCut ? new Vector2(0, ringZ[r + 1] * textureScale) : TextureUV(d);

				// Walls face outwards whichever way the outline runs.
				if (ccw)
				{
					MeshTools.BuildQuad(builder, a, b, c, d, uvA, uvB, uvC, uvD);
				}
				else
				{
					MeshTools.BuildQuad(builder, a, d, c, b, uvA, uvD, uvC, uvB);
				}
			}
		}

		MeshSnapShot snapShot = new MeshSnapShot();
		snapShot.shapePoints = (ShapePoint[])points.Clone();
		int vertexCount = builders[0].vertices.Count + builders[1].vertices.Count + builders[2].vertices.Count;
		snapShot.vertices = new Vector3[vertexCount];
		snapShot.uv = new Vector2[vertexCount];
		snapShot.triangles = new int[SUBMESH_COUNT][];

		int start = 0;
		for (int i = 0; i < SUBMESH_COUNT; i++)
		{
			builders[i].vertices.CopyTo(snapShot.vertices, start);
			builders[i].uvs.CopyTo(snapShot.uv, start);
			int[] triangles = builders[i].triangles.ToArray();
			for (int t = 0; t < triangles.Length; t++) triangles[t] += start;
			snapShot.triangles[i] = triangles;
			start += builders[i].vertices.Count;
		}

		return snapShot;
	}

	private Vector2 TextureUV(Vector3 point)
	{
		return new Vector2(totalTextureOffset.x + point.x * textureScale, totalTextureOffset.y + point.y * textureScale);
	}

	/// <summary>
	/// The corner p1 moved inwards: where the edge p0-p1 moved in by inset1 meets the edge p1-p2
	/// moved in by inset2.
	/// </summary>
	private static Vector2 OffsetVertex(Vector2 p0, Vector2 p1, Vector2 p2, float inset1, float inset2, bool ccw)
	{
		Vector2 d1 = (p1 - p0).normalized, d2 = (p2 - p1).normalized;
		Vector2 n1 = ccw ? new Vector2(-d1.y, d1.x) : new Vector2(d1.y, -d1.x);
		Vector2 n2 = ccw ? new Vector2(-d2.y, d2.x) : new Vector2(d2.y, -d2.x);
		Vector2 a = p1 + n1 * inset1, b = p1 + n2 * inset2;
		float cross = d1.x * d2.y - d1.y * d2.x;

		if (Mathf.Abs(cross) < 1e-4f)
		{
			return (a + b) * 0.5f;
		}

		Vector2 ab = b - a;
		float s = (ab.x * d2.y - ab.y * d2.x) / cross;
		return a + d1 * s;
	}
}
