/*
 * Named preset colors kept as uint values, plus one Unity Color for white with zero alpha.
 */
using UnityEngine;

/// <summary>
/// The fields are public static but neither readonly nor const, so any code can reassign them at
/// runtime and every later reader sees the new value.
/// </summary>
public static class RDPresetColors
{
    /// <summary>
    /// Each uint here is written as eight hex digits beginning with FF; how those bytes map to
    /// color channels is left to the code that reads them.
    /// </summary>
    public static uint Black = 0xFF000000;
    public static uint White = 0xFFFFFFFF;
    public static uint Red = 0xFFFF0000;
    public static uint Green = 0xFF00FF00;
    public static uint Blue = 0xFF0000FF;
    public static uint Brown = 0xFF543612;
    public static uint Yellow = 0xFFF7FF04;
    public static uint Purple = 0xFF9300D2;
    public static uint Pink = 0xFFFF00EE;
    public static uint Orange = 0xFFFF5500;
    public static uint Teal = 0xFF05EDFF;
    public static uint NavyBlue = 0xFF23238E;
    public static uint Cobalt = 0xFF6666FF;
    public static uint MidnightBlue = 0xFF000033;
    public static uint Indigo = 0xFF2E0854;
    public static uint Grape = 0xFFCC00FF;
    public static uint Violet = 0xFFEE82EE;
    public static uint DarkPurple = 0xFF871F78;
    public static uint Maroon = 0xFFCD2990;
    public static uint Fuchsia = 0xFFFF00AA;
    public static uint Gray = 0xFF858585;
    public static uint DarkGray = 0xFF404040;
    public static uint LightGray = 0xFFD1D1D1;
    public static uint OffWhite = 0xFFF7F7F7;
    public static uint Nectarine = 0xFFFF3300;
    public static uint Salmon = 0xFF8B5742;
    public static uint Peach = 0xFFFF9955;
    public static uint Chocolate = 0xFFCD661D;
    public static uint Coffee = 0xFFAA5303;
    public static uint Cinnamon = 0xFFAA6600;
    public static uint Pear = 0xFFD1E231;
    public static uint Avacado = 0xFFA2C257;
    public static uint Olive = 0xFF6B8E23;
    public static uint GreenYellow = 0xFFADFF2F;
    public static uint FireBrick = 0xFFB22222;
    public static uint Snow = 0xFFEEE9E9;
    public static uint LimeGreen = 0xFF66FF00;
    public static uint Magenta = 0xFFEE00EE;
    public static uint RoyalBlue = 0xFF4876FF;
    public static uint CornflowerBlue = 0xFF6495ED;
    /// <summary>
    /// Unlike the others this is a Color, built from r, g, b, a as 1, 1, 1, 0, so a tween from
    /// opaque white toward it changes only alpha.
    /// </summary>
    public static Color WhiteZeroAlpha = new(1, 1, 1, 0);
}
