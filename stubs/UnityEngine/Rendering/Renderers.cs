// Stand-in for UnityEngine's renderers (Renderer, SpriteRenderer, MeshRenderer, LineRenderer, SpriteMask), MeshFilter, Mesh, TextMesh, Font and Animation: they hold their values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public class Renderer : Component
	{
		static readonly List<string> sortingLayers = new List<string> { "Default" };
		Material _material, _sharedMaterial;

		public bool enabled { get; set; } = true;
		internal override bool IsEnabled => enabled;
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }

		// Layer names get ids in the order they are first used ("Default" is 0).
		public string sortingLayerName
		{
			get => sortingLayerID < sortingLayers.Count ? sortingLayers[sortingLayerID] : "";
			set
			{
				int i = sortingLayers.IndexOf(value);
				if (i < 0) { sortingLayers.Add(value); i = sortingLayers.Count - 1; }
				sortingLayerID = i;
			}
		}

		public Material sharedMaterial { get => _sharedMaterial; set { _sharedMaterial = value; _material = null; } }

		// As in Unity, reading material gives this renderer its own copy of the shared one.
		public Material material
		{
			get
			{
				if (_material == null && _sharedMaterial != null) _sharedMaterial = _material = new Material(_sharedMaterial) { name = _sharedMaterial.name + " (Instance)" };
				return _material;
			}
			set => sharedMaterial = _material = value;
		}

		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
		public Sprite sprite { get; set; }
		public Vector2 size { get; set; }

		// The sprite's extent in world units (its pixels over pixelsPerUnit), scaled like the object.
		public override Bounds bounds
		{
			get
			{
				Vector2 size = sprite != null ? sprite.rect.size / sprite.pixelsPerUnit : this.size;
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(size.x * Mathf.Abs(s.x), size.y * Mathf.Abs(s.y), 0));
			}
		}
	}

	public class SpriteMask : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position) => positions[index] = position;

		public void SetPositions(Vector3[] positions)
		{
			System.Array.Copy(positions, this.positions, System.Math.Min(positions.Length, this.positions.Length));
		}
	}

	public class MeshFilter : Component
	{
		Mesh _mesh;
		public Mesh mesh { get => _mesh ??= new Mesh(); set => _mesh = value; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Color[] colors { get; set; } = new Color[0];
		public int[] triangles { get; set; } = new int[0];
		internal readonly Dictionary<int, Vector2[]> uvs = new Dictionary<int, Vector2[]>();
		internal MeshTopology topology;

		public void Clear(bool keepVertexLayout = true)
		{
			vertices = new Vector3[0];
			colors = new Color[0];
			triangles = new int[0];
			uvs.Clear();
		}

		public void RecalculateBounds() { }
		public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
		public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
		public void SetTriangles(List<int> triangles, int submesh) => this.triangles = triangles.ToArray();
		public void SetUVs(int channel, List<Vector2> uvs) => this.uvs[channel] = uvs.ToArray();
		public void SetUVs(int channel, Vector2[] uvs) => this.uvs[channel] = (Vector2[])uvs.Clone();

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			triangles = (int[])indices.Clone();
			this.topology = topology;
		}
	}

	public class Font : Object
	{
		public bool dynamic { get; set; } = true;
		public int fontSize { get; set; }
		public int lineHeight { get; set; }
		public Material material { get; set; }
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
		public float characterSize { get; set; } = 1f;
		public TextAnchor anchor { get; set; }
		public Color color { get; set; } = Color.white;
	}

	// Animation clips are engine assets the stand-in lacks: Play has no clip to play (false, as Unity answers without one).
	public class Animation : Behaviour
	{
		public bool Play() => false;
	}
}
