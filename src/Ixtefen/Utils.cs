/*
 * Static helpers for Unity gameplay code that copy values, arrays and meshes, walk object
 * hierarchies, shuffle lists, read Unix-epoch time, size TextMeshPro text to a width, wait in
 * unscaled time, and convert between comma-separated text and colors, vectors and arrays. The only
 * shared state is the epoch start field used by the timestamp methods. The parsers split on commas
 * and read fixed positions, so too few fields or malformed numbers make them throw. The
 * ConvertToString overloads write the same comma format that ConvertToIntArray and
 * ConvertToBoolArray read back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using UnityEngine;
using TMPro;
using Random = UnityEngine.Random;

namespace Ixtefen {
	public static class Utils
	{
		/// <summary>
		/// The Unix epoch in UTC, which the timestamp helpers subtract from the current UTC time.
		/// </summary>
		private static DateTime timeStampStartTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		
		public static void Swap<T>(ref T a, ref T b)
		{
			T temp = a;
			a = b;
			b = temp;
		}

		/// <summary>
		/// Copies element by element into a new array of the same length, so the elements
		/// themselves are not cloned. An empty source yields null rather than an empty array.
		/// </summary>
		public static T[] CopyArray<T>(ref T[] source)
		{
			int length = source.Length;
			if (length == 0)
				return null;
			
			T[] newArray = new T[length];
			for(int i = 0; i < length; i++)
			{
				newArray[i] = source[i];
			}
			return newArray;
		}

        /// <summary>
        /// `to` is passed by ref so that a new Mesh can be created and handed back when the
        /// caller's is null. Only vertices, triangles, uv and normals are copied, so other channels
        /// stay empty after Clear.
        /// </summary>
        public static void CopyMesh(ref Mesh from, ref Mesh to)
        {
            if (from == null)
            {
                Debug.LogWarning("From Mesh is null!");
                return;
            }
            if (to == null)
                to = new Mesh();

            to.Clear();
            to.vertices = from.vertices;
            to.triangles = from.triangles;
            to.uv = from.uv;
            to.normals = from.normals;
        }

        public static void SetLayerRecursively(GameObject obj, int newLayer)
        {
            obj.layer = newLayer;
            foreach (Transform child in obj.transform)
            {
                Utils.SetLayerRecursively(child.gameObject, newLayer);
            }
        }

        /// <summary>
        /// Extension method for shuffling lists.
        /// </summary>
        /// <typeparam name="T">Generic type.</typeparam>
        /// <param name="list">List to shuffle.</param>
        public static void Shuffle<T>(this List<T> list)
        {
            // A Fisher–Yates shuffle from the end, where each step swaps index n with a random
            // index in [0, n]. The upper bound is n + 1 because Unity's integer Random.Range
            // excludes its maximum, and lists of 0 or 1 items stay unchanged.
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = Random.Range(0, n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

		public static long GetGMTInSeconds()
		{
			// Local time is converted to UTC before subtracting the epoch, and the cast drops
			// fractional seconds.
			TimeSpan t = DateTime.Now.ToUniversalTime() - timeStampStartTime;
            return (long)t.TotalSeconds;
		}

		public static long GetGMTInMilliseconds()
		{
			var t = DateTime.Now.ToUniversalTime() - timeStampStartTime;
			return (long)t.TotalMilliseconds;
		}

		public static float GetTextWidth(TextMeshPro text, bool hasBorder = true)
		{
            var bounds = 0f;
			// ForceMeshUpdate rebuilds textInfo so the line lengths match the current text. The
			// result is the widest line, plus a fixed 0.07 margin when hasBorder is set.
			text.ForceMeshUpdate();
			TMP_TextInfo txtInfo = text.textInfo;

			TMP_LineInfo[] lineInfo = txtInfo.lineInfo;
			foreach(TMP_LineInfo t in lineInfo)
            {
				float tw = t.lineLength;

				if (tw > bounds)
				{
					bounds = tw;
				}
			}
            if (hasBorder) bounds += 0.07f;
			return bounds;
		}

		public static float GetTextScale(TextMeshPro text, float maxWidth)
		{
			float bounds = GetTextWidth(text);
			// The width always includes the border margin. A width of 5 against maxWidth 4 gives
			// 0.8, while widths within the limit give 1, so text is only ever shrunk.
			return bounds > maxWidth ? maxWidth / bounds : 1f;
		}

		public static void FitTextToWidth(TextMeshPro text, float maxWidth)
		{
			float scale = GetTextScale(text, maxWidth);
            // X and Y share the scale and Z stays at 1.
            text.transform.localScale = new Vector3(scale, scale, 1f);
		}
		
		
		public static IEnumerator WaitForSecondsIgnoreTimeScale(float time)
		{
			// realtimeSinceStartup keeps advancing while Time.timeScale is 0, and the check runs
			// once per frame, so the wait can overrun by up to a frame.
			float targetTime = Time.realtimeSinceStartup + time;
			while (Time.realtimeSinceStartup < targetTime)
			{
				yield return new WaitForEndOfFrame();	
			}
		}

        public static Color ParseColor(string color, bool max255 = false)
        {
            // Expects "r,g,b,a" with invariant-culture decimals, and an empty string yields a zero
            // Color. With max255, "255,128,0,255" becomes roughly (1, 0.502, 0, 1).
            if (string.IsNullOrEmpty(color)) return new Color();

            var rgba = color.Split(',');
            var r = float.Parse(rgba[0], CultureInfo.InvariantCulture);
            var g = float.Parse(rgba[1], CultureInfo.InvariantCulture);
            var b = float.Parse(rgba[2], CultureInfo.InvariantCulture);
            var a = float.Parse(rgba[3], CultureInfo.InvariantCulture);
            if (max255)
            {
                r /= 255f;
                g /= 255f;
                b /= 255f;
                a /= 255f;
            }
            return new Color(r, g, b, a);
        }

        public static Color32 ParseColor32(string color32)
        {
            if (string.IsNullOrEmpty(color32)) return new Color32();

            var rgba = color32.Split(',');
            // Each field must be an integer from 0 to 255, or byte.Parse throws.
            var r = byte.Parse(rgba[0]);
            var g = byte.Parse(rgba[1]);
            var b = byte.Parse(rgba[2]);
            var a = byte.Parse(rgba[3]);
            return new Color32(r, g, b, a);
        }

        public static Vector2 ParseVector2(string vector2)
        {
            if (string.IsNullOrEmpty(vector2)) return Vector2.zero;

            var pos = vector2.Split(',');
            var x = float.Parse(pos[0], CultureInfo.InvariantCulture);
            var y = float.Parse(pos[1], CultureInfo.InvariantCulture);
            return new Vector2(x, y); 
        }

        public static string ConvertToString(int[] arr)
        {
            var str = string.Empty;
            for (int i = 0; i < arr.Length; ++i)
            {
                // For example, {3,5,8} becomes "3,5,8", and an empty array yields an empty string.
                if (i > 0) str += ",";
                str += arr[i].ToString();
            }
            return str;
        }

        public static string ConvertToString(bool[] arr)
        {
            var str = string.Empty;
            for (int i = 0; i < arr.Length; ++i)
            {
                if (i > 0) str += ",";
                // Booleans are written as 1 or 0 so that ConvertToBoolArray can read them back.
                str += arr[i] ? "1" : "0";
            }
            return str;
        }

        public static int[] ConvertToIntArray(string str)
        {
            // Null or empty input yields null, and any non-integer field makes int.Parse throw.
            if (string.IsNullOrEmpty(str)) return null;

            var values = str.Split(',');
            if (values.Length == 0) return null;

            var numbers = new int[values.Length];
            for (int i = 0; i < values.Length; ++i)
            {
                numbers[i] = int.Parse(values[i]);
            }

            return numbers;
        }

        public static float[] ConvertToFloatArray(string str)
        {
            var values = str.Split(',');
            if (values.Length == 0) return null;

            var numbers = new float[values.Length];
            for (int i = 0; i < values.Length; ++i)
            {
                numbers[i] = float.Parse(values[i], CultureInfo.InvariantCulture);
            }

            return numbers;
        }

        public static bool[] ConvertToBoolArray(string str)
        {
            var values = str.Split(',');
            if (values.Length == 0) return null;

            var array = new bool[values.Length];
            for (int i = 0; i < values.Length; ++i)
            {
                // Only the exact text "1" counts as true, so "true" or " 1" become false.
                array[i] = values[i] == "1" ? true : false;
            }
            return array;
        }

        public static string RandomUserName()
        {
            string userName = null;
            try
            {
                // Joins a fresh GUID to the device identifier. If creating the GUID throws, a
                // Random.Range integer takes its place and the exception is logged.
                userName = Guid.NewGuid().ToString() + "-" + SystemInfo.deviceUniqueIdentifier;
            }
            catch (Exception e)
            {
                userName = Random.Range(0, Int32.MaxValue) + "-" + SystemInfo.deviceUniqueIdentifier;
                Debug.LogException(e);
            }
            return userName;
        }

        public static string RandomPassword()
        {
            string password = null;
            try
            {
                password = Guid.NewGuid().ToString();
            }
            catch (Exception e)
            {
                // This fallback runs when creating the GUID throws, and hex-encodes 16 random
                // bytes from the crypto provider into 32 characters with the dashes removed.
                using (var rng = new RNGCryptoServiceProvider())
                {
                    var bytes = new byte[16];
                    rng.GetBytes(bytes);
                    password = BitConverter.ToString(bytes).Replace("-", string.Empty);
                }
                Debug.LogException(e);
            }
            return password;
        }
	}
}
