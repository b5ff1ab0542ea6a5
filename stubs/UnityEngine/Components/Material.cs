// Stands in for UnityEngine.Material and UnityEngine.Shader: a material holds its shader and its named colour,
// float and texture properties ("_Color" is color, "_MainTex" is mainTexture). Renders nothing.
using System.Collections.Immutable;

namespace UnityEngine
{
	public class Shader : Object
	{
		public Shader() { }
		Shader(string n) { name = n; }

		// Shaders are not compiled here: any name gives a shader of that name.
		public static Shader Find(string name) { return new Shader(name); }
	}

	public class Material : Object
	{
		// Immutable maps: a copy made by Instantiate never shares later changes with its source.
		ImmutableDictionary<string, Color> _colors = ImmutableDictionary<string, Color>.Empty;
		ImmutableDictionary<string, float> _floats = ImmutableDictionary<string, float>.Empty;
		ImmutableDictionary<string, Texture> _textures = ImmutableDictionary<string, Texture>.Empty;

		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			_colors = source._colors; _floats = source._floats; _textures = source._textures;
			name = source.name;
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string n, Color c) { _colors = _colors.SetItem(n, c); }
		public Color GetColor(string n) { Color c; return _colors.TryGetValue(n, out c) ? c : (n == "_Color" ? Color.white : Color.clear); }
		public void SetFloat(string n, float v) { _floats = _floats.SetItem(n, v); }
		public float GetFloat(string n) { float v; return _floats.TryGetValue(n, out v) ? v : 0f; }
		public void SetInt(string n, int v) { SetFloat(n, v); }
		public int GetInt(string n) { return (int)GetFloat(n); }
		public void SetTexture(string n, Texture t) { _textures = _textures.SetItem(n, t); }
		public Texture GetTexture(string n) { Texture t; return _textures.TryGetValue(n, out t) ? t : null; }

		// Nothing is drawn; the pass is always "ready".
		public bool SetPass(int pass) { return true; }
	}
}
