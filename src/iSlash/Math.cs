using UnityEngine;
using System.Collections.Generic;

namespace iSlash
{
	/// <summary>
	/// 2D geometry on shape outlines (closed polygons of ShapePoints) and the level score.
	/// </summary>
	public static class Math
	{
		public static bool CircleCollidesSegment(Vector2 center, float radius, Vector2 point1, Vector2 point2)
		{
			Vector2 ip;
			return CircleCollidesSegment(center, radius, point1, point2, out ip);
		}

		/// <summary>
		/// intersectionPoint is the first point of the segment (from point1) inside the circle.
		/// </summary>
		public static bool CircleCollidesSegment(Vector2 center, float radius, Vector2 point1, Vector2 point2, out Vector2 intersectionPoint)
		{
			Vector2 d = point2 - point1;
			Vector2 f = point1 - center;
			float a = Vector2.Dot(d, d);
			float c = Vector2.Dot(f, f) - radius * radius;
			intersectionPoint = point1;

			if (c <= 0)
			{
				return true;
			}

			if (a == 0)
			{
				return false;
			}

			float b = 2 * Vector2.Dot(f, d);
			float discriminant = b * b - 4 * a * c;
			if (discriminant < 0)
			{
				return false;
			}

			float t = (-b - Mathf.Sqrt(discriminant)) / (2 * a);
			if (t < 0 || t > 1)
			{
				return false;
			}

			intersectionPoint = point1 + d * t;
			return true;
		}

		public static bool CircleCollidesSegments(ShapePoint[] points, Vector2 center, float radius)
		{
			int count = points.Length;
			for (int i = 0; i < count; i++)
			{
				if (CircleCollidesSegment(center, radius, points[i].ToVector2(), points[(i + 1) % count].ToVector2()))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Finds the outline edge that reaches deepest into the circle. t is the position on that edge
		/// (0 to 1) and vector points from the edge to the centre, as long as the overlap, so moving
		/// the centre by it clears the edge. An open outline (closed false) skips the last edge.
		/// </summary>
		public static bool CircleSegmentIntersectionVector(ShapePoint[] points, bool closed, Vector2 center, float radius, ref float t, ref Vector2 vector)
		{
			int count = points.Length;
			int edgeCount = closed ? count : count - 1;
			float bestDepth = 0;
			bool found = false;

			for (int i = 0; i < edgeCount; i++)
			{
				Vector2 p1 = points[i].ToVector2();
				Vector2 d = points[(i + 1) % count].ToVector2() - p1;
				float lengthSqr = d.sqrMagnitude;
				float edgeT = lengthSqr > 0 ? Mathf.Clamp01(Vector2.Dot(center - p1, d) / lengthSqr) : 0;
				Vector2 away = center - (p1 + d * edgeT);
				float distance = away.magnitude;
				float depth = radius - distance;

				if (depth > bestDepth)
				{
					bestDepth = depth;
					t = edgeT;
					// A centre right on the edge is pushed along the edge's normal.
					vector = (distance > 0 ? away / distance : new Vector2(-d.y, d.x).normalized) * depth;
					found = true;
				}
			}

			return found;
		}

		public static bool PointInPolygon(Vector2 point, ShapePoint[] points)
		{
			bool inside = false;
			int count = points.Length;

			for (int i = 0, j = count - 1; i < count; j = i++)
			{
				if (((points[i].y > point.y) != (points[j].y > point.y)) &&
					(point.x < (points[j].x - points[i].x) * (point.y - points[i].y) / (points[j].y - points[i].y) + points[i].x))
				{
					inside = !inside;
				}
			}

			return inside;
		}

		/// <summary>
		/// Positive for a counterclockwise outline.
		/// </summary>
		public static float SignedArea(ShapePoint[] points)
		{
			float area = 0;
			int count = points.Length;
			for (int i = 0, j = count - 1; i < count; j = i++)
			{
				area += points[j].x * points[i].y - points[i].x * points[j].y;
			}
			return area * 0.5f;
		}

		public static float ShapeArea(ShapePoint[] points)
		{
			return Mathf.Abs(SignedArea(points));
		}

		public static Rect GetBound(ShapePoint[] points)
		{
			float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
			foreach (ShapePoint point in points)
			{
				minX = Mathf.Min(minX, point.x);
				minY = Mathf.Min(minY, point.y);
				maxX = Mathf.Max(maxX, point.x);
				maxY = Mathf.Max(maxY, point.y);
			}
			return new Rect(minX, minY, maxX - minX, maxY - minY);
		}

		/// <summary>
		/// The centroid of the outline's area (the mean of the points for a flat outline).
		/// </summary>
		public static Vector2 GetShapeCenter(ShapePoint[] points)
		{
			float area = 0, cx = 0, cy = 0;
			int count = points.Length;
			for (int i = 0, j = count - 1; i < count; j = i++)
			{
				float cross = points[j].x * points[i].y - points[i].x * points[j].y;
				area += cross;
				cx += (points[j].x + points[i].x) * cross;
				cy += (points[j].y + points[i].y) * cross;
			}

			if (Mathf.Abs(area) < 1e-6f)
			{
				Vector2 sum = Vector2.zero;
				foreach (ShapePoint point in points) sum += point.ToVector2();
				return count > 0 ? sum / count : sum;
			}

			return new Vector2(cx / (3 * area), cy / (3 * area));
		}

		/// <summary>
		/// The plane through the camera (on the z axis at distance from the board) and the cut line.
		/// </summary>
		public static Plane MakeSlicePlane(Vector2 point1, Vector2 point2, float distance)
		{
			return new Plane(new Vector3(0, 0, -distance), new Vector3(point1.x, point1.y, 0), new Vector3(point2.x, point2.y, 0));
		}

		/// <summary>
		/// Angle in degrees from vector (x1, y1) to vector (x2, y2), counterclockwise, -180 to 180.
		/// </summary>
		public static float Angle2D(float x1, float y1, float x2, float y2)
		{
			float angle = (Mathf.Atan2(y2, x2) - Mathf.Atan2(y1, x1)) * Mathf.Rad2Deg;
			while (angle > 180) angle -= 360;
			while (angle <= -180) angle += 360;
			return angle;
		}

		/// <summary>
		/// Angle in degrees at point2 from the line to point1 round counterclockwise to the line to
		/// point3, 0 to 360: the inner angle of a clockwise outline.
		/// </summary>
		public static float AngleBetweenTwoLines(Vector2 point1, Vector2 point2, Vector2 point3)
		{
			float angle = (Mathf.Atan2(point3.y - point2.y, point3.x - point2.x) - Mathf.Atan2(point1.y - point2.y, point1.x - point2.x)) * Mathf.Rad2Deg;
			while (angle < 0) angle += 360;
			while (angle >= 360) angle -= 360;
			return angle;
		}

		/// <summary>
		/// Vertices are the outline points (z 0), triangles (Shatter Toolkit's ear clipping) clockwise
		/// as seen from the front (-z).
		/// </summary>
		public static void Triangulate(ShapePoint[] points, out Vector3[] vertices, out int[] triangles)
		{
			int count = points.Length;
			vertices = new Vector3[count];
			Vector2[] polygon = new Vector2[count];
			for (int i = 0; i < count; i++)
			{
				vertices[i] = new Vector3(points[i].x, points[i].y, 0);
				polygon[i] = points[i].ToVector2();
			}
			triangles = Triangulate(polygon);
		}

		public static int[] Triangulate(Vector2[] polygon)
		{
			List<Vector3> points = new List<Vector3>(polygon.Length);
			List<int> edges = new List<int>(polygon.Length * 2);
			for (int i = 0; i < polygon.Length; i++)
			{
				points.Add(polygon[i]);
				edges.Add(i);
				edges.Add((i + 1) % polygon.Length);
			}
			// Clockwise as seen from the front (-z) is clockwise in the xy plane.
			int[] newEdges, triangles, triangleEdges;
			new Triangulator(points, edges, new Vector3(0, 0, -1)).Fill(out newEdges, out triangles, out triangleEdges);
			return triangles;
		}

		/// <summary>
		/// A random point in a triangulated polygon, each triangle picked by its area.
		/// </summary>
		public static Vector3 GetRandomPointInPolygon(int[] triangles, Vector3[] vertices)
		{
			int triangleCount = triangles.Length / 3;
			if (triangleCount == 0)
			{
				return vertices.Length > 0 ? vertices[0] : Vector3.zero;
			}

			float[] areas = new float[triangleCount];
			float total = 0;
			for (int i = 0; i < triangleCount; i++)
			{
				total += Vector3.Cross(vertices[triangles[i * 3 + 1]] - vertices[triangles[i * 3]], vertices[triangles[i * 3 + 2]] - vertices[triangles[i * 3]]).magnitude;
				areas[i] = total;
			}

			float pick = Random.Range(0f, total);
			int t = 0;
			while (t < triangleCount - 1 && areas[t] < pick) t++;

			float r1 = Random.Range(0f, 1f), r2 = Random.Range(0f, 1f);
			if (r1 + r2 > 1)
			{
				r1 = 1 - r1;
				r2 = 1 - r2;
			}

			Vector3 a = vertices[triangles[t * 3]];
			return a + (vertices[triangles[t * 3 + 1]] - a) * r1 + (vertices[triangles[t * 3 + 2]] - a) * r2;
		}

		public static float LineLength(Vector3[] points)
		{
			float length = 0;
			for (int i = 1; i < points.Length; i++)
			{
				length += Vector3.Distance(points[i - 1], points[i]);
			}
			return length;
		}

		/// <summary>
		/// The level score out of Config.maxScore: 40% for the slashes left of the level's target
		/// (the target of the level mode), 30% for how far the shape went below the target
		/// percentage (all of it on a boss level, which has no target and is won by beating the
		/// boss), 20% for the time (full under 2 s a target slash, none at 10 s) and 10% for the
		/// best combo (full at 10).
		/// </summary>
		public static void CalculateScore(int slashCount, float levelTime, float shapePercentage, int maxCombo, LevelSettings settings, LevelMode levelMode,
			out int score, out int timeScore, out int bambooScore, out int comboScore)
		{
			float maxScore = Config.maxScore;
			float targetSlash = Mathf.Max(1, levelMode == LevelMode.Casual ? settings.targetSlash : settings.targetSlashInNinjaMode);
			float targetPercent = settings.targetPercent;

			score = Mathf.RoundToInt(maxScore * 0.4f * Mathf.Clamp01((targetSlash - slashCount + 1) / targetSlash));
			bambooScore = Mathf.RoundToInt(maxScore * 0.3f * (targetPercent > 0 ? Mathf.Clamp01((targetPercent - shapePercentage) / targetPercent) : 1f));
			timeScore = Mathf.RoundToInt(maxScore * 0.2f * Mathf.Clamp01((targetSlash * 10f - levelTime) / (targetSlash * 8f)));
			comboScore = Mathf.RoundToInt(maxScore * 0.1f * Mathf.Clamp01(maxCombo / 10f));
		}

		/// <summary>
		/// 3 stars from 60% of Config.maxScore, 2 from 30%, else 1.
		/// </summary>
		public static int CalculateLevelStar(int score)
		{
			if (score * 10 >= Config.maxScore * 6) return 3;
			if (score * 10 >= Config.maxScore * 3) return 2;
			return 1;
		}
	}
}
