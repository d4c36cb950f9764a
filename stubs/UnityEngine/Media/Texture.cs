// Stand-in for UnityEngine.Texture, Texture2D (real pixels, in the bytes of their format), RenderTexture (sizes only: nothing renders), Sprite and ImageConversion (PNG/JPEG by StbImageSharp, PNG out by StbImageWriteSharp).
using System;
using System.IO;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

	public enum FilterMode { Point, Bilinear, Trilinear }

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		internal byte[] raw; // rows bottom to top, as Unity keeps them

		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// mipChain is ignored and only the base level is kept, while Unity allocates mip levels
		/// when it is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Init(width, height, textureFormat);

		/// <summary>
		/// Only the two 8-bit RGB graphics formats map to RGB24; every other format becomes RGBA32
		/// here, whereas Unity creates the texture in the format asked for.
		/// </summary>
		public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags)
			=> Init(width, height, format == GraphicsFormat.R8G8B8_SRGB || format == GraphicsFormat.R8G8B8_UNorm ? TextureFormat.RGB24 : TextureFormat.RGBA32);

		static Texture2D Filled(Color32 c)
		{
			var t = new Texture2D(4, 4);
			t.SetPixels32(Array.ConvertAll(new Color32[16], _ => c));
			return t;
		}

		static Texture2D black, white;
		public static Texture2D blackTexture => black ??= Filled(new Color32(0, 0, 0, 0));
		public static Texture2D whiteTexture => white ??= Filled(new Color32(255, 255, 255, 255));

		static int BytesPerPixel(TextureFormat f) => f == TextureFormat.Alpha8 ? 1 : f == TextureFormat.RGB24 ? 3 : 4;

		internal void Init(int width, int height, TextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			raw = new byte[width * height * BytesPerPixel(format)];
		}

		Color32 Get(int i)
		{
			byte[] r = raw;
			switch (format)
			{
				case TextureFormat.Alpha8: return new Color32(0, 0, 0, r[i]);
				case TextureFormat.RGB24: i *= 3; return new Color32(r[i], r[i + 1], r[i + 2], 255);
				case TextureFormat.ARGB32: i *= 4; return new Color32(r[i + 1], r[i + 2], r[i + 3], r[i]);
				default: i *= 4; return new Color32(r[i], r[i + 1], r[i + 2], r[i + 3]);
			}
		}

		void Set(int i, Color32 c)
		{
			byte[] r = raw;
			switch (format)
			{
				case TextureFormat.Alpha8: r[i] = c.a; break;
				case TextureFormat.RGB24: i *= 3; r[i] = c.r; r[i + 1] = c.g; r[i + 2] = c.b; break;
				case TextureFormat.ARGB32: i *= 4; r[i] = c.a; r[i + 1] = c.r; r[i + 2] = c.g; r[i + 3] = c.b; break;
				default: i *= 4; r[i] = c.r; r[i + 1] = c.g; r[i + 2] = c.b; r[i + 3] = c.a; break;
			}
		}

		// Out-of-range coordinates are clamped or repeated by the wrap mode, as in Unity.
		int Wrap(int v, int size) => wrapMode == TextureWrapMode.Clamp ? Math.Clamp(v, 0, size - 1) : (v % size + size) % size;

		public Color GetPixel(int x, int y) => Get(Wrap(y, height) * width + Wrap(x, width));

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height) Set(y * width + x, color);
		}

		public Color[] GetPixels()
		{
			var a = new Color[width * height];
			for (int i = 0; i < a.Length; i++) a[i] = Get(i);
			return a;
		}

		public Color32[] GetPixels32()
		{
			var a = new Color32[width * height];
			for (int i = 0; i < a.Length; i++) a[i] = Get(i);
			return a;
		}

		public void SetPixels(Color[] colors)
		{
			for (int i = 0; i < width * height; i++) Set(i, colors[i]);
		}

		public void SetPixels32(Color32[] colors)
		{
			for (int i = 0; i < width * height; i++) Set(i, colors[i]);
		}

		// Nothing is ever rendered, so what is read from the active render target is cleared pixels.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.clear);
		}

		/// <summary>
		/// Does nothing here; makeNoLongerReadable is ignored, so pixels stay readable, whereas
		/// Unity drops the CPU copy when it is true and later pixel reads fail.
		/// </summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

		// A view on the pixel bytes, in the texture's format; writes go to the texture.
		public NativeArray<T> GetRawTextureData<T>() where T : struct => new NativeArray<T>((T[])(object)raw);
	}

	public static class ImageConversion
	{
		// PNG comes in as ARGB32, JPEG as RGB24; the texture takes the image's size.
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
		{
			// markNonReadable is ignored, so the texture stays readable, unlike Unity, which frees
			// the CPU-side pixels when it is true.
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			bool jpeg = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8;
			tex.Init(img.Width, img.Height, jpeg ? TextureFormat.RGB24 : TextureFormat.ARGB32);
			var px = new Color32[img.Width * img.Height];
			for (int y = 0; y < img.Height; y++)
				for (int x = 0; x < img.Width; x++)
				{
					int s = ((img.Height - 1 - y) * img.Width + x) * 4;
					px[y * img.Width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
				}
			tex.SetPixels32(px);
			return true;
		}

		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			int w = tex.width, h = tex.height;
			Color32[] px = tex.GetPixels32();
			var rgba = new byte[w * h * 4];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color32 c = px[(h - 1 - y) * w + x];
					int d = (y * w + x) * 4;
					rgba[d] = c.r; rgba[d + 1] = c.g; rgba[d + 2] = c.b; rgba[d + 3] = c.a;
				}
			using var ms = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WritePng(rgba, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
			return ms.ToArray();
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public int antiAliasing { get; set; } = 1;
		/// <summary>
		/// A fixed value, whatever format was passed to the constructor; Unity reports the format
		/// the texture was created with.
		/// </summary>
		public GraphicsFormat graphicsFormat => GraphicsFormat.R8G8B8A8_UNorm;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		public void Release() { }
	}

	public class Sprite : Object
	{
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		// pivot is given relative to the rect (0..1) and kept in pixels, as Sprite.pivot reports it.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
			=> new Sprite { rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
	}
}
