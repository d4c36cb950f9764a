/*
 * Holds at most one of a direct Unity Color or a palette slot number, chosen by which private
 * constructor ran. FromString builds one from its text form, ToColor turns it into a Color by
 * looking the slot up in the editor's or the current level's palette, and Encode writes it back as
 * hex digits or "pal" plus the slot. The struct is immutable, so WithAlpha returns a new value.
 */
using RDLevelEditor;
using UnityEngine;

/// <summary>
/// Class used to serialize decorations. Can either contain a color directly, or
/// palette index which will link to the level's color palette.
/// </summary>
public readonly struct ColorOrPalette
{
    /// <summary>
    /// Set only by the palette constructor, and isPalette is true exactly when it holds a value.
    /// </summary>
    readonly int? paletteIndex;
    readonly Color? color;

    /// <summary>
    /// Null for palette entries, because only a direct color stores its components in this struct.
    /// </summary>
    public float? alpha => color?.a;
    public bool isPalette => paletteIndex != null;

    private ColorOrPalette(int paletteIndex)
    {
        this.paletteIndex = paletteIndex;
        this.color = null;
    }

    private ColorOrPalette(Color color)
    {
        this.paletteIndex = null;
        this.color = color;
    }

    public static implicit operator ColorOrPalette(Color color)
    {
        return new ColorOrPalette(color);
    }

    /// <summary>
    /// A string not starting with "pal" goes to HexToColor; otherwise the rest after removing "pal"
    /// must be an integer from 0 to 21 inclusive, so "pal3" gives slot 3 while "pal22" and "palx"
    /// throw.
    /// </summary>
    public static ColorOrPalette FromString(string str)
    {
        if (!str.StartsWith("pal"))
        {
            return new ColorOrPalette(RXUtils.HexToColor(str));
        }

        if (!int.TryParse(str.Replace("pal", ""), out int parsedIndex))
        {
            throw new System.Exception($"Failed to parse Color in '{str}'.");
        }

        if (parsedIndex < 0 || parsedIndex > 21)
        {
            throw new System.Exception($"Palette index {parsedIndex} should be between 0 and {21}.");
        }

        return new ColorOrPalette(parsedIndex);
    }

    /// <summary>
    /// A direct color returns at once and ignores useEditorPalette; a palette entry reads a hex
    /// string from scnEditor.instance.colorPalette when useEditorPalette is true, else from
    /// RDLevelData.current.colorPalette, and throws if that source is null.
    /// </summary>
    public Color ToColor(bool useEditorPalette = false)
    {
        if (color != null)
        {
            return (Color)color;
        }

        int colorIndex = (int)paletteIndex;
        if (useEditorPalette && scnEditor.instance == null)
        {
            throw new System.Exception("ColorOrPalette.ToColor: Using editor palette but editor == null.");
        }

        if (!useEditorPalette && RDLevelData.current == null)
        {
            throw new System.Exception("ColorOrPalette.ToColor: Using level palette but RDLevelData.current == null.");
        }

        return RXUtils.HexToColor(useEditorPalette
            ? scnEditor.instance.colorPalette[colorIndex]
            : RDLevelData.current.colorPalette[colorIndex]);
    }

    /// <summary>
    /// Returns -1 for a direct color, which keeps it apart from the valid slots 0 to 21.
    /// </summary>
    public int GetIndex()
    {
        if (color != null)
        {
            return -1;
        }

        return (int)paletteIndex;
    }

    /// <summary>
    /// hasAlpha picks eight hex digits (RGBA) or six (RGB) for a direct color; a palette entry
    /// ignores it and gives "pal" plus the slot, such as "pal5".
    /// </summary>
    public string Encode(bool hasAlpha)
    {
        if (color != null)
        {
            return hasAlpha
            ? ColorUtility.ToHtmlStringRGBA((Color)color)
            : ColorUtility.ToHtmlStringRGB((Color)color);
        }

        return $"pal{paletteIndex}";
    }

    /// <summary>
    /// For a palette entry color?.WithAlpha yields null, so the same value comes back unchanged;
    /// only a direct color is rebuilt.
    /// </summary>
    public ColorOrPalette WithAlpha(float newAlpha)
    {
        Color? newColor = color?.WithAlpha(newAlpha);
        return newColor != null ? (ColorOrPalette)newColor : this;
    }
}
