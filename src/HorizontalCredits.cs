/*
 * Lays out a CSV list of names as colored rich-text rows split across two Text components, keeping
 * row widths roughly even. Populate measures each sample character once with topText's generator,
 * then estimates name widths from that table. It greedily drops each name into whichever of ten
 * rows is currently narrowest. The first five rows go to topText and the last five to bottomText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class HorizontalCredits : MonoBehaviour
{
	/// <summary>
	/// Accumulates one output row: its rich-text content, its estimated pixel width used for
	/// balancing, and how many names it holds, which drives color cycling.
	/// </summary>
	private class PreordersRow
	{
		public System.Text.StringBuilder sb = new System.Text.StringBuilder();
		public float width;
		public int names;
	}
	public string asset;
	public Text bottomText;
	public Text topText;
	public Color[] colors;
	public void Populate()
	{
		CSVReader reader = new CSVReader(Resources.Load<TextAsset>(asset));
		string[,] grid = reader.grid;
		string[] colorTags = new string[colors.Length];
		for (int i = 0; i < colors.Length; i++)
		{
			colorTags[i] = "<color=#" + ColorUtility.ToHtmlStringRGB(colors[i]) + ">";
		}
		string sampleChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_:().,!'\" ";
		Dictionary<char, float> charWidthLUT = new Dictionary<char, float>();
		TextGenerator textGenerator = topText.cachedTextGenerator;
		// Generating the sample string makes characters[j] line up with sampleChars[j], giving
		// per-glyph widths in topText's font, size and settings.
		textGenerator.Populate(sampleChars, topText.GetGenerationSettings(topText.rectTransform.rect.size));
		for (int j = 0; j < sampleChars.Length; j++)
		{
			float charWidth = textGenerator.characters[j].charWidth;
			charWidthLUT.Add(sampleChars[j], charWidth);
		}
		// Fallback width for any character outside the sample set, such as accented or CJK
		// letters.
		float aproxWidth = charWidthLUT['a'];
		float GetNameWidth(string name)
		{
			float width = 0f;
			foreach (char key in name)
			{
				if (charWidthLUT.TryGetValue(key, out var value))
				{
					width += value;
				}
				else
				{
					width += aproxWidth;
				}
			}
			return width;
		}
		// Ten rows, fixed; the two Join calls below depend on exactly this count.
		PreordersRow[] rows = new PreordersRow[10];
		for (int k = 0; k < 10; k++)
		{
			rows[k] = new PreordersRow();
		}
		int upperBound = grid.GetUpperBound(1);
		// Starts at index 1, so the grid entry at index 0 is never placed.
		for (int l = 1; l < upperBound - 1; l++)
		{
			string entry = grid[0, l];
			// Ties go to the lowest index through FindIndex, so with all rows at width 0 the first
			// names fill rows 0, 1, 2 in order.
			float smallestWidth = rows.Min((PreordersRow x) => x.width);
			int rowIndex = Array.FindIndex(rows, (PreordersRow x) => x.width == smallestWidth);
			PreordersRow preordersRow = rows[rowIndex];
			// The extra 15 stands in for the trailing spaces appended after each name.
			preordersRow.width += GetNameWidth(entry) + 15f;
			// Color index is (names in row + row index) mod color count, so neighbouring rows
			// start on different colors; with 3 colors, row 2 holding 4 names picks (4+2) mod 3 =
			// 0.
			preordersRow.sb.Append(colorTags[(int)Mathf.Repeat((float)preordersRow.names + (float)rowIndex, colorTags.Length)]);
			preordersRow.sb.Append(entry);
			preordersRow.sb.Append("</color>      ");
			preordersRow.names++;
		}
		// The trailing empty part leaves a blank-line gap after row 4, and the bottom text's
		// leading empty part does the same before row 5.
		topText.text = string.Join("\n\n", rows[0].sb, rows[1].sb, rows[2].sb, rows[3].sb, rows[4].sb, "");
		bottomText.text = string.Join("\n\n", "", rows[5].sb, rows[6].sb, rows[7].sb, rows[8].sb, rows[9].sb);
	}
}
