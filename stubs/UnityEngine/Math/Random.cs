// Stands in for UnityEngine.Random: a seedable generator (InitState), Range with an exclusive int max and inclusive float max.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random _rng = new System.Random();

		public static void InitState(int seed) { _rng = new System.Random(seed); }

		// 0..1, both ends included.
		public static float value { get { return (float)(_rng.Next(0, 0x1000001) / (double)0x1000000); } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) { return max > min ? _rng.Next(min, max) : min; }
	}
}
