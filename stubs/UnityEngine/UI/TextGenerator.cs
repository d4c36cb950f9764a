// Stand-in for UnityEngine.TextGenerator and its settings and results: lays text out with estimated glyph metrics (no font files are read).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum HorizontalWrapMode { Wrap, Overflow }

	public struct TextGenerationSettings
	{
		public Font font;
		public Color color;
		public int fontSize;
		public float lineSpacing;
		public bool richText;
		public float scaleFactor;
		public TextAnchor textAnchor;
		public HorizontalWrapMode horizontalOverflow;
		public Vector2 generationExtents;
		public Vector2 pivot;
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}

	public struct UILineInfo
	{
		public int startCharIdx;
		public int height;
	}

	public struct UICharInfo
	{
		public float charWidth;
	}

	[Serializable]
	public class TextGenerator
	{
		// Estimated metrics, as fractions of the font size: glyph advance and line height.
		const float Advance = 0.5f, LineHeight = 1.15f;
		static readonly Regex richTag = new Regex(@"\G</?(b|i|color|size|material|quad)\b[^<>]*>");

		List<UIVertex> vertList = new List<UIVertex>();
		List<UICharInfo> charList = new List<UICharInfo>();
		List<UILineInfo> lineList = new List<UILineInfo>();

		public IList<UIVertex> verts => vertList;
		public IList<UICharInfo> characters => charList;
		public IList<UILineInfo> lines => lineList;
		public int lineCount => lineList.Count;
		Rect rectExtents;

		// Breaks the text into lines (wrapping words at the extents' width when asked), then places every character by the anchor
		// inside the extents around the pivot, in pixels (font size times scaleFactor). Rich-text tags and line breaks take no room.
		public bool Populate(string str, TextGenerationSettings settings)
		{
			// The font in the settings is never read and the result is always true, while Unity
			// lays text out from the font's own glyphs and can return false.
			vertList.Clear(); charList.Clear(); lineList.Clear();
			str ??= "";
			float scale = settings.scaleFactor > 0 ? settings.scaleFactor : 1f;
			float size = (settings.fontSize > 0 ? settings.fontSize : 14) * scale;
			float lineH = size * LineHeight * (settings.lineSpacing != 0 ? settings.lineSpacing : 1f);
			Vector2 ext = settings.generationExtents * scale;
			float maxW = settings.horizontalOverflow == HorizontalWrapMode.Wrap && ext.x > 0 ? ext.x : float.MaxValue;

			var widths = new float[str.Length];
			var starts = new List<int> { 0 };
			float lineW = 0;
			for (int i = 0; i < str.Length; i++)
			{
				Match tag = settings.richText && str[i] == '<' ? richTag.Match(str, i) : null;
				if (tag != null && tag.Success) { i += tag.Length - 1; continue; }
				if (str[i] == '\n') { starts.Add(i + 1); lineW = 0; continue; }
				float w = size * Advance;
				if (lineW + w > maxW && lineW > 0 && str[i] != ' ')
				{
					int from = starts[starts.Count - 1], space = str.LastIndexOf(' ', i - 1, i - from);
					int next = space >= 0 ? space + 1 : i;
					starts.Add(next);
					lineW = 0;
					for (int j = next; j < i; j++) lineW += widths[j];
				}
				widths[i] = w;
				lineW += w;
			}

			// Every line is kept even when the block is taller than the extents, as these settings
			// have no vertical overflow mode; Unity's truncate mode drops lines that do not fit.
			float totalH = starts.Count * lineH;
			float xMin = -settings.pivot.x * ext.x, yMax = (1f - settings.pivot.y) * ext.y;
			int h = (int)settings.textAnchor % 3, v = (int)settings.textAnchor / 3;
			float top = yMax - (ext.y - totalH) * v * 0.5f, left = float.MaxValue, right = float.MinValue;
			var color = (Color32)settings.color;
			for (int l = 0; l < starts.Count; l++)
			{
				int from = starts[l], to = l + 1 < starts.Count ? starts[l + 1] : str.Length;
				float width = 0;
				for (int j = from; j < to; j++) width += widths[j];
				for (int j = to - 1; j >= from && (str[j] == ' ' || widths[j] == 0); j--) width -= widths[j];
				float x = xMin + (ext.x - width) * h * 0.5f, y = top - l * lineH;
				left = Math.Min(left, x); right = Math.Max(right, x + width);
				lineList.Add(new UILineInfo { startCharIdx = from, height = Mathf.RoundToInt(lineH) });
				for (int j = from; j < to; j++)
				{
					charList.Add(new UICharInfo { charWidth = widths[j] });
					if (widths[j] > 0 && !char.IsWhiteSpace(str[j]))
						foreach (Vector2 corner in new[] { new Vector2(0, 0), new Vector2(widths[j], 0), new Vector2(widths[j], -size), new Vector2(0, -size) })
							vertList.Add(new UIVertex { position = new Vector3(x + corner.x, y + corner.y), color = color });
					x += widths[j];
				}
			}
			rectExtents = new Rect(left, top - totalH, right - left, totalH);
			return true;
		}

		public float GetPreferredWidth(string str, TextGenerationSettings settings)
		{
			settings.horizontalOverflow = HorizontalWrapMode.Overflow;
			Populate(str, settings);
			return rectExtents.width;
		}

		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			Populate(str, settings);
			return rectExtents.height;
		}
	}
}
