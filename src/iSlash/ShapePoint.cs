/*
 * Value types for 2D points used in shape geometry. ShapePoint carries a coordinate plus a point
 * type, an index and a cut count, and its operators and Rotate change only x and y, copying the
 * other fields through. IntersectionPoint holds two coordinate pairs, x,y and ox,oy, with a type
 * and an index; its comparison and distance helpers read only x and y.
 */
using UnityEngine;

namespace iSlash
{
	public struct ShapePoint
	{
		public float x, y;
		public ShapePointType type;
		public int index, cut;
		
		public ShapePoint(float x, float y, ShapePointType type, int index, int cut = 0)
		{
			this.x = x;
			this.y = y;
			this.type = type;
			this.index = index;
			this.cut = cut;
		}
		
		/// <summary>
		/// Returns a new origin point with index -1 and Normal type on each access.
		/// </summary>
		public static ShapePoint zero
		{
			get { return new ShapePoint(0f, 0f, ShapePointType.Normal, -1, 0); }
		}
		
		public static ShapePoint Rotate(ShapePoint point, float angle)
		{
			// Rotates counter-clockwise by angle degrees (as Quaternion.Euler(0, 0, angle)), so rotating
			// (1,0) by 90 gives about (0,1).
			float radians = -angle * Mathf.Deg2Rad;
			float cos = Mathf.Cos(radians);
			float sin = Mathf.Sin(radians);
			
			return new ShapePoint(point.x * cos + point.y * sin, -point.x * sin + point.y * cos, point.type, point.index, point.cut);
		}
		
		/// <summary>
		/// Takes the square root of DistanceSquared: points (0,0) and (3,4) give 25, then 5.
		/// Comparing squared values avoids the root when only the order of distances matters.
		/// </summary>
		public static float Distance(ShapePoint point1, ShapePoint point2)
		{
			return Mathf.Sqrt(DistanceSquared(point1, point2));
		}
		
		public static float DistanceSquared(ShapePoint point1, ShapePoint point2)
		{
			float deltax = point2.x - point1.x;
			float deltay = point2.y - point1.y;
			
			return (deltax * deltax) + (deltay * deltay);
		}
		
		/// <summary>
		/// Overload for a Unity Vector2, so positions need no conversion to ShapePoint.
		/// </summary>
		public static float DistanceSquared(ShapePoint point1, Vector2 point2)
		{
			float deltax = point2.x - point1.x;
			float deltay = point2.y - point1.y;
			
			return (deltax * deltax) + (deltay * deltay);
		}
		
		public override string ToString()
		{
			return "x: " + x + " y: " + y + " - index: " + index + " - cut: " + cut + " - type: " + type;
		}
		
		public Vector2 ToVector2()
		{
			return new Vector2(x, y);
		}

		/// <summary>
		/// Operators work on x and y only; type, index and cut pass through from the ShapePoint
		/// operand.
		/// </summary>
		public static ShapePoint operator+(ShapePoint a, Vector2 b)
		{
			return new ShapePoint(a.x + b.x, a.y + b.y, a.type, a.index, a.cut);
		}

		/// <summary>
		/// Dividing by zero follows float rules and yields infinity or NaN rather than throwing.
		/// </summary>
		public static ShapePoint operator/(ShapePoint a, float d)
		{
			return new ShapePoint(a.x / d, a.y / d, a.type, a.index, a.cut);
		}

		public static ShapePoint operator*(float d, ShapePoint a)
		{
			return new ShapePoint(a.x * d, a.y * d, a.type, a.index, a.cut);
		}

		public static ShapePoint operator*(ShapePoint a, float d)
		{
			return new ShapePoint(a.x * d, a.y * d, a.type, a.index, a.cut);
		}

		public static ShapePoint operator-(ShapePoint a, Vector2 b)
		{
			return new ShapePoint(a.x - b.x, a.y - b.y, a.type, a.index, a.cut);
		}
		
		/// <summary>
		/// Mirrors the point through the origin.
		/// </summary>
		public static ShapePoint operator-(ShapePoint a)
		{
			return new ShapePoint(-a.x, -a.y, a.type, a.index, a.cut);
		}
	}
	
	public struct IntersectionPoint
	{
		public float x, y, ox, oy;
		public ShapePointType type;
		public int index;
		
		public IntersectionPoint(float x, float y, float ox, float oy, ShapePointType type, int index)
		{
			this.x = x;
			this.y = y;
			this.ox = ox;
			this.oy = oy;
			this.type = type;
			this.index = index;
		}
		
		/// <summary>
		/// Returns a new origin point with index -1 and Normal type on each access.
		/// </summary>
		public static IntersectionPoint zero
		{
			get { return new IntersectionPoint(0f, 0f, 0f, 0f, ShapePointType.Normal, -1); }
		}
		
		/// <summary>
		/// Uses exact float equality on x and y and ignores ox, oy, type and index, so values
		/// reached by different arithmetic may compare unequal.
		/// </summary>
		public static bool EqualToPoint(IntersectionPoint point1, IntersectionPoint point2)
		{
			return point1.x == point2.x && point1.y == point2.y;
		}
		
		public static float Distance(IntersectionPoint point1, IntersectionPoint point2)
		{
			return Mathf.Sqrt(DistanceSquared(point1, point2));
		}
		
		/// <summary>
		/// Measured on x and y alone; ox and oy take no part.
		/// </summary>
		public static float DistanceSquared(IntersectionPoint point1, IntersectionPoint point2)
		{
			float deltax = point2.x - point1.x;
			float deltay = point2.y - point1.y;
			
			return (deltax * deltax) + (deltay * deltay);
		}
		
		public override string ToString()
		{
			return "x: " + x + " y: " + y + " - ox: " + ox + " oy: " + oy + " - index: " + index + " - type: " + type;
		}
	}
}
