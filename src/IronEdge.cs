/*
 * Builds a fixed iron strip that covers one edge of the board boundary, from the chosen vertex to
 * the next one. Init works out the strip's four corners, width and optional tilt from the boundary
 * points and mesh settings, then passes them to the inherited obstacle setup with no path and no
 * rotation. UpdateSizes keeps a squared edge length, and Detach turns back on the shadow casting
 * that Init switched off.
 */
using UnityEngine;
using iSlash;

public class IronEdge : BaseObstacle
{
	private float _lengthSqr;
    private const float defaultWidth = 0.12f;

	[System.NonSerialized] public bool isDebugMode;

	public float lengthSqr { get { return _lengthSqr; } }
	
	public void Init(GameController controller, BoundaryShape boundaryShape, Transform parent, int pointIndex)
	{
        ObstacleShape shape = GetComponent<ObstacleShape>();

        ShapePoint[] points = boundaryShape.shapePoints;
        int count = points.Length;
        points[pointIndex].type = ShapePointType.Iron;

        // Indices wrap with modulo, so for pointIndex 0 edge1 is the last point, and near the end
        // p4 wraps to the start.
        ShapePoint edge1 = points[(pointIndex - 1 + count) % count];
        ShapePoint edge2 = points[(pointIndex + 1) % count];

        Vector2 p1 = edge1.ToVector2();
        Vector2 p2 = points[pointIndex].ToVector2();
        Vector2 p3 = edge2.ToVector2();
        Vector2 p4 = points[(pointIndex + 2) % count].ToVector2();

        MeshCreatorSettings meshSettings = shape.meshSettings;
        MeshCreatorSettings boundaryMeshSettings = boundaryShape.meshSettings;

        float tiltAngle = 0;
        float w = defaultWidth;
        float wallHeight = 0;
        float inset = 0;

        // On an uncut vertex whose upper wall has an inset, the strip lies on the sloped wall and
        // does not block objects. Its width is the slant length, and tiltAngle is the slope
        // measured from the board plane; an inset of 0.3 and a height of 0.4 give w 0.5 and a tilt
        // of about 53.13 degrees.
        if (points[pointIndex].cut == 0 || points[pointIndex].cut == -1)
        {
            inset = boundaryMeshSettings.upperInset;
            if (inset > 0)
            {
                wallHeight = boundaryMeshSettings.upperHeight;
                w = Mathf.Sqrt(wallHeight * wallHeight + inset * inset);
                tiltAngle = 90f - Mathf.Atan(inset / wallHeight) * Mathf.Rad2Deg;
                obstacleForObject = false;
            }
        }

        // With no inset the strip stays flat at the default width, blocks objects and gets a small
        // corner bevel.
        if (inset == 0)
        {
            obstacleForObject = true;
            meshSettings.cornerBevel = 0.025f;
        }

        // The half corner angles at both ends, shifted into 0..180, set how far inner corners 3
        // and 2 slide along the edge so that the strip's ends follow the neighbouring edges. For
        // two 90-degree corners, a12 is 135 and a23 is 45, and each inner corner moves w inward.
        float a12 = 180f - Math.AngleBetweenTwoLines(p1, p2, p3) * 0.5f;
        float a23 = Math.AngleBetweenTwoLines(p2, p3, p4) * 0.5f;

        if (a12 < 0)
        {
            a12 = 180 + a12;
        }

        if (a23 < 0)
        {
            a23 = 180 + a23;
        }

        float ar12 = a12 * Mathf.Deg2Rad;
        float ar23 = a23 * Mathf.Deg2Rad;

        float ax = p3.x - p2.x;
        float ay = p3.y - p2.y;

        // In local space the quad spans the edge length along x, centred on the origin, and the
        // width w across y.
        float e_angle = Mathf.Atan2(ay, ax) * Mathf.Rad2Deg;
        float e_width = Mathf.Sqrt(ax * ax + ay * ay);
        float e_height = shape.meshSettings.upperHeight + shape.meshSettings.bevelHeight + shape.meshSettings.baseHeight;
        var firstCorner = new Vector3()
        {
            x = -e_width * 0.5f,
            y = w * 0.5f,
            z = e_height * 0.5f
        };

        var shapePoints = new Vector3[]
        {
                firstCorner,   // 0: first point on edge1
                new Vector3(firstCorner.x + e_width, firstCorner.y, firstCorner.z),  // 1: 2nd boint on edge1
                new Vector3(firstCorner.x + e_width - 1.0f / Mathf.Tan(ar23) * w, firstCorner.y - w, firstCorner.z), // 2
                new Vector3(firstCorner.x - 1.0f / Mathf.Tan(ar12) * w, firstCorner.y - w, firstCorner.z) // 3
        };

        // The edge midpoint is moved half a width against the normal (edge angle plus 90 degrees),
        // so corners 0 and 1 land on the boundary edge.
        var angle = ((e_angle + 90.0f) * Mathf.Deg2Rad);
        var position = new Vector2(
            (p2.x + p3.x) * 0.5f - Mathf.Cos(angle) * w * 0.5f,
            (p2.y + p3.y) * 0.5f - Mathf.Sin(angle) * w * 0.5f);

		Init(controller, boundaryShape, parent, shapePoints, position, e_angle, MoveableRotateType.DoNotRotate);

        if (tiltAngle != 0)
        {
            // Lifts the mesh child and rotates it about x so the strip lies on the sloped wall.
            _shape.shape.transform.localPosition = new Vector3(0, w * 0.5f - inset * 0.5f, boundaryMeshSettings.bevelHeight + wallHeight * 0.5f);
            _shape.shape.transform.localRotation = Quaternion.Euler(tiltAngle, 0, 0);
        }

		this._shape.meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
	}
	

	protected override void Update()
	{
		base.Update();

        // Debug shape.
		if(isDebugMode)
		{
            int next = 0;
            int count = _shape.shapePoints.Length;
            for (int i = 0; i < count; i++)
            {
                next = (i + 1) % count;
                Debug.DrawLine(new Vector3(_shape.shapePoints[i].x, _shape.shapePoints[i].y, transform.position.z),
                    new Vector3(_shape.shapePoints[next].x, _shape.shapePoints[next].y, transform.position.z),
                    Color.red);
            }
		}
	}
	
	public override void UpdateSizes() 
	{
		base.UpdateSizes();

		if (_shape != null)
		{
			var points = _shape.shapePoints;
            if (points.Length > 3)
            {
                // For a quad this averages the squared lengths of the two long sides, 0-1 and 2-3.
                _lengthSqr = (ShapePoint.DistanceSquared(points[0], points[1])
                    + ShapePoint.DistanceSquared(points[2], points[3])) * 0.5f;
            }
            else
            {
                _lengthSqr = ShapePoint.DistanceSquared(points[0], points[1]);
            }
		}
	}

    public override void Detach()
    {
        // Turns back on the shadows that Init disabled.
        _shape.meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        base.Detach();
    }
}
