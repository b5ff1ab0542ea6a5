/*
 * Easing curves that map a progress value t, normally from 0 to 1, to an eased value that for most
 * curves is 0 at t=0 and 1 at t=1. Each family has an In form, an Out form that mirrors it, and an
 * InOut form that runs the In shape over the first half and the Out shape over the second, each
 * scaled to half height. Back and Elastic take tuning arguments where zero selects a built-in
 * default. The functions are pure and share only the PI_X2 constant.
 */
using UnityEngine;

namespace Ixtefen.Tweens
{
	public static class Tweens
	{
		private const float PI_X2 = Mathf.PI * 2;

		public static float Linear(float t)
		{
			return t;
		}

		public static float SineEaseIn(float t)
		{
			return -Mathf.Cos(t * Mathf.PI * 0.5f) + 1f;
		}

		public static float SineEaseOut(float t)
		{
			return Mathf.Sin(t * Mathf.PI * 0.5f);
		}

		public static float SineEaseInOut(float t)
		{
			return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
		}

		public static float BackEaseIn(float t, float custom1, float custom2)
		{
			float s = custom1;
			// A zero overshoot selects 1.70158, and custom2 sets the end value, since at t=1 the
			// result is (s+custom2)-s = custom2, so a zero custom2 becomes 1.
			if (s == 0f) s = 1.70158f;
			if (custom2 == 0f) custom2 = 1f;
			return t*t*((s + custom2)*t - s);
		}

		public static float BackEaseOut(float t, float custom1)
		{
			float s = custom1;
			if (s == 0f) s = 1.70158f;
			// Shifting t by -1 anchors both ends: t=0 gives (-(s+1)+s)+1 = 0 and t=1 gives 0+1 =
			// 1.
			t = t - 1f;
			return t*t*((s + 1f)*t + s) + 1f;
		}

		public static float BackEaseInOut(float t, float custom1)
		{
			float s = custom1;
			if (s == 0f) s = 1.70158f;
			// The in-out form scales the overshoot by 1.525, and doubling t makes the first branch
			// cover [0,1) and the second, after subtracting 2, cover [-1,0].
			s *= 1.525f;
			t *= 2f;
			if (t < 1f) {
				return 0.5f*(t*t*((s + 1f)*t - s));
			} else {
				t -= 2f;
				return 0.5f*(t*t*((s + 1f)*t + s) + 2f);
			}
		}

		public static float BounceEaseIn(float t)
		{
			// Mirrors BounceEaseOut in both time and value, so the bounces come at the start
			// instead of the end.
			return 1f - BounceEaseOut(1f - t);
		}

		public static float BounceEaseOut(float t)
		{
			// Four parabolic arcs share the curvature 121/16 = 7.5625, split at 4/11, 8/11 and
			// 10/11, and each later arc is centered on its own segment and lifted to 3/4, 15/16 or
			// 63/64. For example, t=4/11 gives 121*(16/121)/16 = 1, and t=1 gives 121*(1/484)/16 +
			// 63/64 = 1.
			if (t < 4f/11f) {
				return (121f*t*t)/16f;
			} else if (t < 8f/11f) {
				t -= 6f/11f;
				return (121f*t*t)/16f + 3f/4f;
			} else if (t < 10f/11f) {
				t -= 9f/11f;
				return (121f*t*t)/16f + 15f/16f;
			} else {
				t -= 21f/22f;
				return (121f*t*t)/16f + 63f/64f;
			}
		}

		public static float BounceEaseInOut(float t)
		{
			if (t < 0.5f) {
				return BounceEaseIn(t * 2f) * 0.5f;
			}
			return BounceEaseOut(t * 2f - 1f) * 0.5f + 0.5f;
		}

		public static float CircEaseIn(float t)
		{
			// A quarter circle from 0 to 1, where t outside [-1,1] makes the Sqrt argument
			// negative and the result NaN.
			return -(Mathf.Sqrt(1f - t*t) - 1f);
		}

		public static float CircEaseOut(float t)
		{
			t = t-1;
			return Mathf.Sqrt(1- t*t);
		}

		public static float CircEaseInOut(float t)
		{
			t *= 2f;
			if (t < 1f) {
				return -0.5f*(Mathf.Sqrt(1f - t*t) - 1);
			} else {
				t -= 2;
				return 0.5f*(Mathf.Sqrt(1f - t*t) + 1);
			}
		}

		public static float CubicEaseIn(float t)
		{
			return t*t*t;
		}

		public static float CubicEaseOut(float t)
		{
			t = t - 1f;
			return t*t*t + 1f;
		}

		public static float CubicEaseInOut(float t)
		{
			t *= 2;
			if (t < 1) {
				return 0.5f*t*t*t;
			} else {
				t = t - 2f;
				return 0.5f*(t*t*t + 2);
			}
		}

		public static float ElasticEaseIn(float t, float custom1, float custom2)
		{
			float cycles = custom1;
			float period = custom2;
			// The endpoints are returned exactly, and below that cycles multiplies the wave.
			// Values under 1 force it to 1 with phase shift period/4, while larger values take the
			// shift from asin(1/cycles), which also gives period/4 at cycles=1.
			if (t == 0 || t == 1f) return t;
			float s = 0f;
			if (period == 0f) period = 0.3f;
			if (cycles == 0f || cycles < 1) {
				cycles = 1f;
				s = period / 4f;
			} else {
				s = period / (PI_X2) * Mathf.Asin(1f / cycles);
			}
			t--;
			return -(cycles*Mathf.Pow(2,10*t)*Mathf.Sin((t-s)*(PI_X2)/period));
		}

		public static float ElasticEaseOut(float t, float custom1, float custom2)
		{
			float cycles = custom1;
			float period = custom2;
			if (t == 0 || t == 1f) return t;
			if (period == 0f) period = 0.3f;
			float s = 0f;
			if (cycles == 0f || cycles < 1) {
				cycles = 1f;
				s = period / 4f;
			} else {
				s = period / (PI_X2) * Mathf.Asin(1f / cycles);
			}
			return cycles*Mathf.Pow(2,-10*t)*Mathf.Sin((t-s)*(PI_X2)/period) + 1f;
		}

		public static float ElasticEaseInOut(float t, float custom1, float custom2)
		{
			float cycles = custom1;
			float period = custom2;
			if (t == 0 || t == 1f) return t;
			float s = 0f;
			t *= 2f;
			// The in-out form defaults to period 0.45 (0.3 * 1.5) rather than the 0.3 used by the
			// single-sided forms.
			if (period == 0f) period = 0.3f * 1.5f;
			if (cycles == 0f || cycles < 1) {
				cycles = 1f;
				s = period / 4f;
			} else {
				s = period / (PI_X2) * Mathf.Asin(1f / cycles);
			}
			if (t < 1) {
				t--;
				return -0.5f*(cycles*Mathf.Pow(2,10*t)*Mathf.Sin((t-s)*(PI_X2)/period));
			}
			t--;
			return cycles*Mathf.Pow(2,-10*t)*Mathf.Sin((t-s)*(PI_X2)/period)*0.5f + 1f;	
		}


		public static float ExpoEaseIn(float t)
		{
			if (t == 0f) return t;
			// t=0 returns 0 exactly through the early exit, while t=1 reaches this line and yields
			// 2^0 - 0.001 = 0.999.
			return Mathf.Pow(2f, 10f * (t - 1)) - 0.001f;
		}

		public static float ExpoEaseOut(float t)
		{
			if (t == 1f) return t;
			return -Mathf.Pow(2f, -10 * t) + 1f;
		}

		public static float ExpoEaseInOut(float t)
		{
			if (t == 0 || t == 1f) return t;
			t *= 2f;
			if (t < 1f) {
				return 0.5f*Mathf.Pow(2f, 10*(t - 1));
			}
			return 0.5f*(-Mathf.Pow(2, -10*(t-1)) + 2f);
		}

		public static float QuadEaseIn(float t)
		{
			return t*t;
		}

		public static float QuadEaseOut(float t)
		{
			// This is the expanded form of 1-(1-t)^2, so t=0.5 gives 0.75.
			return -(t*(t-2));
		}

		public static float QuadEaseInOut(float t)
		{
			t *= 2f;
			if (t < 1f)
				return 0.5f*t*t;
			t--;
			// After the shift t covers [0,1] here, and the expression runs from 0.5 at t=0 to 1 at
			// t=1, continuing from where the first half ended.
			return -0.5f*(t*(t-2)-1);
		}

		public static float QuartEaseIn(float t)
		{
			return t*t*t*t;
		}

		public static float QuartEaseOut(float t)
		{
			t--;
			return -(t*t*t*t-1);
		}

		public static float QuartEaseInOut(float t)
		{
			t *= 2f;
			if (t < 1f){
				return 0.5f*t*t*t*t;
			}
			t -= 2;
			return -0.5f*(t*t*t*t-2);
		}

		public static float QuintEaseIn(float t)
		{
			return t*t*t*t*t;
		}

		public static float QuintEaseOut(float t)
		{
			t--;
			return t*t*t*t*t+1;
		}

		public static float QuintEaseInOut(float t)
		{
			t *= 2f;
			if (t < 1f){
				return 0.5f*t*t*t*t*t;
			}
			t -= 2f;
			return 0.5f*(t*t*t*t*t+2);
		}
	}
}
