/*
 * Colour conversions between hex strings, packed integers and Unity colours, plus small random and
 * interpolation helpers. HexToColor packs its text into an RGBA integer and decodes it through
 * RGBAToColor, further down. ToHex goes the other way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class RXUtils
{
	// "RRGGBB" or "RRGGBBAA", with or without a leading '#'. Anything else reads as white.
	public static Color HexToColor(this string hex)
	{
		// Null becomes empty and then falls through to white.
		hex = (hex ?? "").Trim().TrimStart('#');
		if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
			return Color.white;
		// Six digits get an opaque alpha byte, so "FF0000" becomes 0xFF0000FF, which is opaque
		// red.
		if (hex.Length == 6) value = (value << 8) | 0xFF;
		return RDTools.RDUtils.RGBAToColor(value);
	}
}

public static class RXRandom
{
	/// <summary>
	/// Only Int uses this generator; Range and Shuffle draw from Unity's global random state.
	/// </summary>
	static readonly System.Random random = new System.Random();

	public static int Int() => random.Next();

	public static float Range(float min, float max) => UnityEngine.Random.Range(min, max);

	public static void Shuffle<T>(List<T> list)
	{
		// Fisher–Yates in place: each slot from the end swaps with a random slot at or before it,
		// so every order is equally likely.
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			(list[i], list[j]) = (list[j], list[i]);
		}
	}
}

public static class RXMath
{
	/// <summary>
	/// Equal ends give 0 instead of dividing by zero. For example, 2..6 with value 3 gives 0.25,
	/// and values outside the range clamp to 0 or 1.
	/// </summary>
	public static float InverseLerp(double a, double b, double value) => a == b ? 0f : (float)Math.Clamp((value - a) / (b - a), 0.0, 1.0);
}

namespace RDTools
{
	public static class RXColorExtensions
	{
		public static Color WithAlpha(this Color color, float alpha) => new Color(color.r, color.g, color.b, alpha);

		// "#RRGGBB", or "#RRGGBBAA" when the colour is not opaque.
		public static string ToHex(this Color color)
		{
			string hex = "#" + Byte(color.r) + Byte(color.g) + Byte(color.b);
			// Alpha is written only below 1, so opaque colours give six digits.
			return color.a < 1f ? hex + Byte(color.a) : hex;
		}

		/// <summary>
		/// Clamped before rounding, so 0.5 gives 128 ("80") and values above 1 give "FF".
		/// </summary>
		static string Byte(float channel) => Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");

		// Perceived brightness below half.
		public static bool ColorIsDark(this Color color)
			=> Mathf.Sqrt(0.299f * color.r * color.r + 0.587f * color.g * color.g + 0.114f * color.b * color.b) < 0.5f;
	}

	public static partial class RDUtils
	{
		public static Color ARGBToColor(this uint argb)
			=> new Color(((argb >> 16) & 0xFF) / 255f, ((argb >> 8) & 0xFF) / 255f, (argb & 0xFF) / 255f, ((argb >> 24) & 0xFF) / 255f);

		public static Color RGBAToColor(uint rgba)
			=> new Color(((rgba >> 24) & 0xFF) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f);

		public static Color GrayColor(float value) => new Color(value, value, value, 1f);

		// Scales red, green and blue by brightness (0 = black, 1 = unchanged); alpha stays.
		public static Color WithBrightness(this Color color, float brightness)
			=> new Color(Mathf.Clamp01(color.r * brightness), Mathf.Clamp01(color.g * brightness), Mathf.Clamp01(color.b * brightness), color.a);

		// Moves the colour towards white by boost (0..1), away from it when negative.
		public static Color WithLightnessBoost(this Color color, float boost)
		{
			Color target = boost >= 0f ? Color.white : Color.black;
			// A negative boost blends towards black by its size, so -0.5 halves each channel.
			// Alpha is restored afterwards, so it is never blended.
			Color result = Color.Lerp(color, target, Mathf.Abs(boost));
			return result.WithAlpha(color.a);
		}
	}
}
