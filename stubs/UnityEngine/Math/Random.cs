// Stands in for UnityEngine.Random: a seedable generator (InitState/seed), Range with an exclusive int max and inclusive float max.
namespace UnityEngine
{
	public static class Random
	{
		static int _seed = System.Environment.TickCount;
		static System.Random _rng = new System.Random(_seed);

		public static void InitState(int seed) { _seed = seed; _rng = new System.Random(seed); }
		public static int seed { get { return _seed; } set { InitState(value); } }

		// 0..1, both ends included.
		public static float value { get { return (float)(_rng.Next(0, 0x1000001) / (double)0x1000000); } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) { return max > min ? _rng.Next(min, max) : min; }

		public static Vector3 onUnitSphere
		{
			get
			{
				double z = _rng.NextDouble() * 2.0 - 1.0, a = _rng.NextDouble() * 2.0 * System.Math.PI, r = System.Math.Sqrt(1.0 - z * z);
				return new Vector3((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)), (float)z);
			}
		}
		public static Quaternion rotation { get { return Quaternion.AngleAxis(Range(0f, 360f), onUnitSphere); } }
	}
}
