// Stand-in for UnityEngine.Material, Shader and UnityEngine.Rendering (LocalKeyword, BlendMode): shader properties and keywords held by value; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
			return id;
		}

		// Shaders are engine assets; each name stands for one shader object.
		public static Shader Find(string name)
		{
			// Any name gives a shader here, created on first request and then reused; Unity's
			// Shader.Find returns null for a name that matches no shader.
			if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<int, object> props = new Dictionary<int, object>();
		readonly HashSet<string> keywords = new HashSet<string>();
		static readonly int colorID = Shader.PropertyToID("_Color"), mainTexID = Shader.PropertyToID("_MainTex");

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }

		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			foreach (var p in source.props) props[p.Key] = p.Value;
			keywords.UnionWith(source.keywords);
		}

		T Get<T>(int id, T fallback = default) => props.TryGetValue(id, out object v) && v is T t ? t : fallback;

		public Color color { get => GetColor(colorID); set => SetColor(colorID, value); }
		public Texture mainTexture { get => GetTexture(mainTexID); set => SetTexture(mainTexID, value); }
		public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
		public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => props[nameID] = value;
		public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
		public float GetFloat(int nameID) => Get<float>(nameID);
		public void SetInt(string name, int value) => SetFloat(name, value);
		public void SetInt(int nameID, int value) => SetFloat(nameID, value);
		public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
		public void SetColor(int nameID, Color value) => props[nameID] = value;
		public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
		public Color GetColor(int nameID) => props.TryGetValue(nameID, out object v) ? v is Vector4 w ? (Color)w : (Color)v : default;
		public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
		public void SetVector(int nameID, Vector4 value) => props[nameID] = value;
		public Vector4 GetVector(int nameID) => props.TryGetValue(nameID, out object v) ? v is Color c ? (Vector4)c : (Vector4)v : default;
		public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => props[nameID] = value;
		public Texture GetTexture(int nameID) => Get<Texture>(nameID);

		// A texture's scale and offset live in its "_ST" vector (scale.xy, offset.zw), as in Unity's shaders.
		Vector4 ST(string name) => Get(Shader.PropertyToID(name + "_ST"), new Vector4(1, 1, 0, 0));
		public Vector2 GetTextureOffset(string name) { var v = ST(name); return new Vector2(v.z, v.w); }
		Vector2 GetTextureScale(string name) { var v = ST(name); return new Vector2(v.x, v.y); }
		public void SetTextureOffset(string name, Vector2 value) { var v = ST(name); SetVector(name + "_ST", new Vector4(v.x, v.y, value.x, value.y)); }
		public void SetTextureScale(string name, Vector2 value) { var v = ST(name); SetVector(name + "_ST", new Vector4(value.x, value.y, v.z, v.w)); }

		public void SetKeyword(LocalKeyword keyword, bool value) { if (value) keywords.Add(keyword.name); else keywords.Remove(keyword.name); }
		public void SetKeyword(ref LocalKeyword keyword, bool value) => SetKeyword(keyword, value);
	}
}

namespace UnityEngine.Rendering
{
	public readonly struct LocalKeyword
	{
		public readonly string name;
		/// <summary>
		/// The shader argument is ignored, so a keyword is only its name; Unity's LocalKeyword
		/// belongs to the keyword space of the shader it is made with.
		/// </summary>
		public LocalKeyword(Shader shader, string name) => this.name = name;
	}

	public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
}
