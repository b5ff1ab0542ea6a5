// Stands in for UnityEngine.Input (+ Touch, TouchPhase, KeyCode): the touches, keys and
// acceleration that the host feeds through EngineHost, as seen during one frame. As on a phone,
// the first touch also works the mouse (simulateMouseWithTouches).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public static class Input
	{
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static Vector3 acceleration { get; internal set; }

		// What the host has fed for the next frame, and what this frame sees.
		internal static List<Touch> fedTouches = new List<Touch>();
		internal static HashSet<KeyCode> fedKeys = new HashSet<KeyCode>();
		static Touch[] frameTouches = new Touch[0];
		static readonly Dictionary<int, Vector2> lastTouchPos = new Dictionary<int, Vector2>();
		static bool[] buttons = new bool[3];
		static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static Vector3 mouse;

		internal static void FeedTouch(int fingerId, Vector2 position, TouchPhase phase, int tapCount)
		{
			Vector2 last;
			Vector2 delta = phase != TouchPhase.Began && lastTouchPos.TryGetValue(fingerId, out last) ? position - last : Vector2.zero;
			lastTouchPos[fingerId] = position;
			if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) lastTouchPos.Remove(fingerId);
			fedTouches.Add(new Touch { fingerId = fingerId, position = position, rawPosition = position, deltaPosition = delta, phase = phase, tapCount = tapCount });
		}

		internal static void BeginFrame(float dt)
		{
			var list = new List<Touch>();
			foreach (Touch t in fedTouches) { Touch x = t; x.deltaTime = dt; list.Add(x); }
			if (!multiTouchEnabled && list.Count > 1) list.RemoveRange(1, list.Count - 1);
			frameTouches = list.ToArray();
			fedTouches.Clear();
			buttons = new bool[3];
			mouse = Vector3.zero;
			if (simulateMouseWithTouches && frameTouches.Length > 0) {
				mouse = frameTouches[0].position;
				buttons[0] = frameTouches[0].phase != TouchPhase.Ended && frameTouches[0].phase != TouchPhase.Canceled;
			}
			keys = new HashSet<KeyCode>(fedKeys);
		}
		internal static void EndFrame() { }
		internal static void Reset()
		{
			fedTouches.Clear(); fedKeys.Clear(); lastTouchPos.Clear();
			buttons = new bool[3];
			keys = new HashSet<KeyCode>();
			frameTouches = new Touch[0]; mouse = Vector3.zero;
			acceleration = Vector3.zero; multiTouchEnabled = true;
		}

		public static int touchCount { get { return frameTouches.Length; } }
		public static Touch[] touches { get { return (Touch[])frameTouches.Clone(); } }
		public static Touch GetTouch(int index) { return frameTouches[index]; }

		public static Vector3 mousePosition { get { return mouse; } }
		/// <summary>
		/// Only button 0 is ever set, and only from the frame's first touch while
		/// simulateMouseWithTouches is on, so a real mouse never reaches it as it does in Unity. An
		/// index above 2 throws IndexOutOfRangeException.
		/// </summary>
		public static bool GetMouseButton(int button) { return buttons[button]; }

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
	}
}
