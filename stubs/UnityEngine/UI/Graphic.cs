// Stand-in for UnityEngine.UI's graphics (Graphic, Image, RawImage, Text, Shadow, Outline): they hold what they would draw; Text lays itself out with estimated metrics.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
		// With none set, a graphic uses the UI's default material, as in Unity.
		static Material defaultMaterial;
		public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial ??= new Material(Shader.Find("UI/Default")); set { m_Material = value; SetMaterialDirty(); } }
		public virtual Material materialForRendering => material;
		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
		public RectTransform rectTransform => transform as RectTransform;
		public Canvas canvas => GetComponentInParent<Canvas>();

		// Nothing is drawn, so there is no mesh or material to rebuild; Text re-lays itself out when its vertices are dirty.
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }
		public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); }
		public virtual void SetNativeSize() { }

		// Sizes the rect to the given size, as Unity's SetNativeSize does (anchors collapse to their minimum).
		protected void SetSize(Vector2 size)
		{
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = size;
		}
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetAllDirty(); } }
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
		public bool preserveAspect { get; set; }

		// The sprite's size in canvas units (a canvas has 100 reference pixels per unit).
		public override void SetNativeSize()
		{
			if (m_Sprite != null) SetSize(m_Sprite.rect.size * (m_Sprite.pixelsPerUnit > 0 ? 100f / m_Sprite.pixelsPerUnit : 1f));
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		[SerializeField] Rect m_UVRect = new Rect(0, 0, 1, 1);

		public Texture texture { get => m_Texture; set { m_Texture = value; SetAllDirty(); } }
		public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }

		public override void SetNativeSize()
		{
			if (texture != null) SetSize(new Vector2(texture.width * uvRect.width, texture.height * uvRect.height));
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] float m_LineSpacing = 1f;
		[SerializeField] TextAnchor m_Alignment;
		TextGenerator generator, layoutGenerator;
		bool dirty = true;
		Vector2 laidOutSize;

		public virtual string text { get => m_Text; set { if (m_Text != (value ?? "")) { m_Text = value ?? ""; SetVerticesDirty(); } } }
		public Font font { get => m_Font; set { m_Font = value; SetVerticesDirty(); } }
		public int fontSize { get => m_FontSize; set { m_FontSize = value; SetVerticesDirty(); } }
		public float lineSpacing { get => m_LineSpacing; set { m_LineSpacing = value; SetVerticesDirty(); } }
		public TextAnchor alignment { get => m_Alignment; set { m_Alignment = value; SetVerticesDirty(); } }
		public bool alignByGeometry { get; set; }

		public override void SetVerticesDirty() => dirty = true;

		// A dynamic font renders at the canvas scale.
		float PixelsPerUnit => font != null && !font.dynamic ? 1f : canvas?.scaleFactor ?? 1f;

		// The generator holding this text's layout for the current rect, laid out again when the text or the rect changed.
		public TextGenerator cachedTextGenerator
		{
			get
			{
				generator ??= new TextGenerator();
				Vector2 size = rectTransform.rect.size;
				if (dirty || size != laidOutSize)
				{
					generator.Populate(m_Text, GetGenerationSettings(size));
					dirty = false;
					laidOutSize = size;
				}
				return generator;
			}
		}

		// Preferred sizes are measured in canvas units: on one line for the width, wrapped at the rect's width for the height.
		public float preferredWidth => (layoutGenerator ??= new TextGenerator()).GetPreferredWidth(m_Text, LayoutSettings(Vector2.zero));
		public float preferredHeight => (layoutGenerator ??= new TextGenerator()).GetPreferredHeight(m_Text, LayoutSettings(new Vector2(rectTransform.rect.width, 0)));

		TextGenerationSettings LayoutSettings(Vector2 extents)
		{
			TextGenerationSettings s = GetGenerationSettings(extents);
			s.scaleFactor = 1f;
			return s;
		}

		public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
		{
			font = font, color = color, fontSize = fontSize, lineSpacing = lineSpacing, richText = true, scaleFactor = PixelsPerUnit,
			textAnchor = alignment, generationExtents = extents, pivot = rectTransform.pivot,
		};

		public static Vector2 GetTextAnchorPivot(TextAnchor anchor) => new Vector2((int)anchor % 3 * 0.5f, 1f - (int)anchor / 3 * 0.5f);
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
	}

	public class Shadow : BaseMeshEffect
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
		public bool useGraphicAlpha { get; set; } = true;
	}

	public class Outline : Shadow { }
}
