// Stands in for TextMesh Pro (TMPro): the 3D text component with the members the game uses.
// It draws nothing; it holds text, colour, size and alignment, and measures the text plainly from
// its characters: each character is half an em wide (an em is fontSize / 10 world units; character
// spacing adds to it), rich-text tags (<...>) take no room, lines break at '\n' (also the two
// characters \n) and where a word would pass the text container's width (words wrap).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
	public enum TextAlignmentOptions { Left, Center }

	public enum TextContainerAnchors { Left, Middle }

	public struct TMP_LineInfo
	{
		public float lineLength;
	}

	public class TMP_TextInfo
	{
		public int lineCount;
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
	}

	/// <summary>The rectangle the text is laid out in (default 20 x 5 world units).</summary>
	public class TextContainer : MonoBehaviour
	{
		public Vector2 size = new Vector2(20f, 5f);
		public TextContainerAnchors anchorPosition = TextContainerAnchors.Middle;
		public float width { get { return size.x; } set { size = new Vector2(value, size.y); } }
	}

	public class TextMeshPro : MonoBehaviour
	{
		static readonly Regex tags = new Regex("<[^>]*>");

		string _text = "";
		TMP_TextInfo _textInfo;

		public string text { get { return _text; } set { _text = value ?? ""; _textInfo = null; } }
		public Color color { get; set; } = Color.white;
		public Color faceColor { get; set; } = Color.white;
		public float fontSize { get { return _fontSize; } set { _fontSize = value; _textInfo = null; } }
		float _fontSize = 36f;
		public float characterSpacing { get { return _spacing; } set { _spacing = value; _textInfo = null; } }
		float _spacing;
		public float lineSpacing;
		public TextAlignmentOptions alignment = TextAlignmentOptions.Left;
		public Material fontMaterial;
		public int sortingOrder;
		public int sortingLayerID;

		public TextContainer textContainer
		{
			get
			{
				TextContainer container = GetComponent<TextContainer>();
				return container != null ? container : gameObject.AddComponent<TextContainer>();
			}
		}

		public TMP_TextInfo textInfo { get { if (_textInfo == null) ForceMeshUpdate(); return _textInfo; } }

		/// <summary>Lays the text out again into lines.</summary>
		public void ForceMeshUpdate()
		{
			float em = _fontSize * 0.1f;
			float advance = em * (0.5f + _spacing * 0.01f);
			float maxWidth = textContainer.width;
			var lines = new List<TMP_LineInfo>();
			foreach (string raw in tags.Replace(_text, "").Replace("\\n", "\n").Split('\n'))
			{
				string line = "";
				foreach (string word in raw.Split(' '))
				{
					string next = line.Length == 0 ? word : line + " " + word;
					if (line.Length > 0 && next.Length * advance > maxWidth)
					{
						lines.Add(new TMP_LineInfo { lineLength = line.Length * advance });
						next = word;
					}
					line = next;
				}
				lines.Add(new TMP_LineInfo { lineLength = line.Length * advance });
			}
			_textInfo = new TMP_TextInfo { lineCount = lines.Count, lineInfo = lines.ToArray() };
		}
	}
}
