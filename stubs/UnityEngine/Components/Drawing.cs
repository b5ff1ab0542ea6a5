// Stands in for UnityEngine.GL, Graphics and GUI (immediate-mode drawing): nothing is drawn here, so the calls
// do nothing and GUI.Button is never pressed.
namespace UnityEngine
{
	public static class GL
	{
		public const int TRIANGLES = 4;

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadIdentity() { }
		public static void LoadOrtho() { }
		public static void LoadPixelMatrix() { }
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
		public static void MultMatrix(Matrix4x4 m) { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void TexCoord2(float x, float y) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public static class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
	}

	public static class GUI
	{
		public static bool Button(Rect position, string text) { return false; }
	}
}
