// Stand-in for TextMesh Pro (TMPro): a text graphic holding its text, font asset, size, alignment and material; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions
	{
		TopLeft, Top, TopRight, TopJustified, Left, Center, Right, Justified, BottomLeft, Bottom, BottomRight, BottomJustified,
		BaselineLeft, Baseline, BaselineRight, MidlineLeft, Midline, MidlineRight, CaplineLeft, Capline, CaplineRight,
	}

	public class TMP_FontAsset : ScriptableObject
	{
		public Material material;
	}

	public class TMP_Text : MaskableGraphic
	{
		[SerializeField] string m_text = "";
		[SerializeField] TMP_FontAsset m_fontAsset;
		[SerializeField] Material m_sharedMaterial;

		public virtual string text { get => m_text; set { m_text = value ?? ""; SetVerticesDirty(); } }
		public TMP_FontAsset font { get => m_fontAsset; set { m_fontAsset = value; m_sharedMaterial = null; SetAllDirty(); } }
		public float fontSize { get; set; } = 36f;
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

		// Until set, the font asset's own material.
		public virtual Material fontSharedMaterial
		{
			get => m_sharedMaterial != null ? m_sharedMaterial : m_fontAsset?.material;
			set { m_sharedMaterial = value; SetMaterialDirty(); }
		}
	}
}
