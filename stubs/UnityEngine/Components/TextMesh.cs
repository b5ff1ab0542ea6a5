// Stands in for UnityEngine.TextMesh and UnityEngine.Font: a text component that holds its text and style.
namespace UnityEngine
{
	public class Font : Object
	{
		public Font() { }
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "Hello World";
		public Color color { get; set; } = Color.white;
		public int fontSize { get; set; }
		public Font font { get; set; }
	}
}
