// Stands in for UnityEngine.Texture, Texture2D, RenderTexture, Sprite and GUITexture: images as data (size and
// pixels), sprites as a rectangle of a texture with its pivot and pixels per unit. Nothing is drawn.
namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		protected int _width = 100, _height = 100; // a blank placeholder is 100 x 100 pixels
		public virtual int width { get { return _width; } set { _width = value; } }
		public virtual int height { get { return _height; } set { _height = value; } }
	}

	public class Texture2D : Texture
	{
		Color[] _pixels;

		public Texture2D() { }
		public Texture2D(int width, int height) { _width = width; _height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { this.format = format; }

		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

		Color[] Pixels()
		{
			if (_pixels == null || _pixels.Length != _width * _height) _pixels = new Color[_width * _height];
			return _pixels;
		}
		public void SetPixel(int x, int y, Color c)
		{
			if (x < 0 || y < 0 || x >= _width || y >= _height) return;
			Color[] p = (Color[])Pixels().Clone();
			p[y * _width + x] = c;
			_pixels = p;
		}
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		// Takes the size from a PNG or JPEG file's header (pixels are not decoded: nothing is drawn here).
		public bool LoadImage(byte[] data)
		{
			int w = 0, h = 0;
			if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				w = BE(data, 16, 4); h = BE(data, 20, 4);
			}
			else if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 9 < data.Length && data[i] == 0xFF; i += 2 + BE(data, i + 2, 2))
					if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3) { h = BE(data, i + 5, 2); w = BE(data, i + 7, 2); break; }
			}
			if (w <= 0 || h <= 0) return false;
			_width = w; _height = h; _pixels = null;
			return true;
		}
		static int BE(byte[] d, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = (v << 8) | d[at + i]; return v; }

		// Reads back from RenderTexture.active; nothing is rendered here, so the area reads as cleared (black).
		public void ReadPixels(Rect source, int destX, int destY)
		{
			Color[] p = (Color[])Pixels().Clone();
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
				{
					int tx = destX + x, ty = destY + y;
					if (tx >= 0 && ty >= 0 && tx < _width && ty < _height) p[ty * _width + tx] = Color.black;
				}
			_pixels = p;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { _width = width; _height = height; this.depth = depth; }

		public int depth { get; set; }
		public static RenderTexture active { get; set; }

		public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
		public bool Create() { return true; }
		public void Release() { }
	}

	public class Sprite : Object
	{
		Texture2D _texture;
		Rect _rect = new Rect(0f, 0f, 100f, 100f);
		Vector2 _pivot = new Vector2(50f, 50f);
		float _ppu = 100f;

		// A blank placeholder sprite: 100 x 100 pixels at 100 pixels per unit, pivot in the middle.
		public Sprite() { }

		// pivot is relative to the rectangle (0..1).
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			Sprite s = new Sprite();
			s._texture = texture;
			s._rect = rect;
			s._pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s._ppu = pixelsPerUnit;
			if (texture != null) s.name = texture.name;
			return s;
		}

		public Texture2D texture { get { return _texture; } }
		public Rect rect { get { return _rect; } }
		public Vector2 pivot { get { return _pivot; } }
		public float pixelsPerUnit { get { return _ppu; } }
		public Vector4 border { get { return Vector4.zero; } }

		// Local box in units around the pivot.
		public Bounds bounds
		{
			get
			{
				Vector2 size = _rect.size / _ppu;
				Vector2 center = (_rect.size * 0.5f - _pivot) / _ppu;
				return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0.2f));
			}
		}
	}

	public class GUITexture : Behaviour
	{
		public Texture texture { get; set; }
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	}
}
