/*
 * Holds one player's arm look (sleeve, skin and nail colors, palm lightness and a drawing texture)
 * and keeps it in a PNG file per player and slot. The colors travel inside the PNG itself: Save
 * writes them into four pixels of the rightmost column, and Load reads them back from there. Load
 * runs once per instance until Reload clears its flag. If no file exists yet, Load writes one from
 * the current colors, so the next load finds it.
 */
using System;
using System.IO;
using MEC;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class ArmSkin : RDClass
{
	public const int width = 262;
	public const int height = 20;
	/// <summary>
	/// With width 262 and height 20, a blank save canvas is 524 by 40 pixels.
	/// </summary>
	public const int textureWidth = width * 2;
	public const int textureHeight = height * 2;
	private const int factor = 2;

	private int slot;
	private RDPlayer player;
	public Color sleeveColor;
	public Color skinColor;
	public Color nailsColor;
	public float palmLightness;
	public Texture2D drawing;
	private bool loaded;
	/// <summary>
	/// Sentinel slot: GetDrawingPath swaps it for Persistence.currentSlotIndex each time a path is
	/// built, so the file follows whichever save slot is current.
	/// </summary>
	private const int currentLoadedSlot = -1;

	/// <summary>
	/// Takes colors only. The slot becomes the sentinel, the player keeps its default value, and
	/// drawing stays null until Load or Save sets it.
	/// </summary>
	public ArmSkin(Color sleeveColor, Color skinColor, Color nailsColor, float palmLightness)
	{
		slot = currentLoadedSlot;
		this.sleeveColor = sleeveColor;
		this.skinColor = skinColor;
		this.nailsColor = nailsColor;
		this.palmLightness = palmLightness;
	}

	/// <summary>
	/// Starting colors come from the gc tables indexed by slot. Any player other than P1 reads the
	/// P2 tables.
	/// </summary>
	public ArmSkin(int slot, RDPlayer player)
	{
		this.slot = slot;
		this.player = player;
		if (player == RDPlayer.P1)
		{
			skinColor = gc.skinColors[gc.defaultP1SkinColor[slot]];
			sleeveColor = gc.sleeveColors[gc.defaultP1SleeveColor[slot]];
			nailsColor = gc.nailColors[gc.defaultP1NailColor[slot]];
			palmLightness = gc.defaultP1PalmLightness[slot];
			drawing = gc.emptyTexture;
		}
		else
		{
			skinColor = gc.skinColors[gc.defaultP2SkinColor[slot]];
			sleeveColor = gc.sleeveColors[gc.defaultP2SleeveColor[slot]];
			nailsColor = gc.nailColors[gc.defaultP2NailColor[slot]];
			palmLightness = gc.defaultP2PalmLightness[slot];
			drawing = gc.emptyTexture;
		}
	}

	public void Reload()
	{
		loaded = false;
		Load();
	}

	public void Load()
	{
		// The flag is set before the file is read, so a second call does nothing even if the first
		// found no file.
		if(loaded) return;
		loaded = true;
		string drawingPath = GetDrawingPath(player, slot);
		if (RDFile.Exists(drawingPath))
		{
			byte[] bytes = RDFile.ReadAllBytes(drawingPath);
			// The 2x2 size is a placeholder, since LoadImage resizes the texture to the PNG's own
			// dimensions.
			var tex = new Texture2D(2, 2);
			tex.LoadImage(bytes);
			drawing = tex;
			// Pixel layout, counting down from the top of the last column: sleeve, skin, nails,
			// then palm lightness kept in the fourth pixel's alpha.
			sleeveColor = tex.GetPixel(tex.width - 1, tex.height - 1);
			skinColor = tex.GetPixel(tex.width - 1, tex.height - 2);
			palmLightness = tex.GetPixel(tex.width - 1, tex.height - 4).a;
			Color nails = tex.GetPixel(tex.width - 1, tex.height - 3);
			// A fully transparent nail pixel leaves the current nail color in place.
			if (nails.a > 0)
				nailsColor = nails;
		}
		else
		{
			Save(null, sleeveColor, skinColor, nailsColor, palmLightness);
		}
	}

	public void Save(Texture2D texture, Color sleeveColor, Color skinColor, Color nailsColor, float palmLightness)
	{
		// With no drawing given, a fully transparent canvas is built so that only the four color
		// pixels carry data.
		if (texture == null)
		{
			texture = new Texture2D(textureWidth, textureHeight);
			Color[] pixels = new Color[textureWidth * textureHeight];
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = Color.clear;
			}
			texture.SetPixels(pixels);
		}
		// These writes overwrite whatever the drawing had in those four corner pixels.
		texture.SetPixel(texture.width - 1, texture.height - 1, sleeveColor);
		texture.SetPixel(texture.width - 1, texture.height - 2, skinColor);
		texture.SetPixel(texture.width - 1, texture.height - 3, nailsColor);
		texture.SetPixel(texture.width - 1, texture.height - 4, Color.white.WithAlpha(palmLightness));
		texture.Apply();

		byte[] bytes = texture.EncodeToPNG();
		RDFile.WriteAllBytes(GetDrawingPath(player, slot), bytes);
		
		// Fields change only after the PNG has been written.
		this.sleeveColor = sleeveColor;
		this.skinColor = skinColor;
		this.nailsColor = nailsColor;
		this.palmLightness = palmLightness;
		this.drawing = texture;
	}

	public static string GetDrawingPath(RDPlayer player, int slot)
	{
		int useSlot = slot == currentLoadedSlot ? Persistence.currentSlotIndex : slot;
		// Example: for player P1 and slot 2 the file name is "scribble" plus the player's string
		// form plus "_2.png", inside the prefs folder.
		return PlayerPrefsJson.GetFileFolderPath() + Path.DirectorySeparatorChar + "scribble" + player + "_" + useSlot + ".png";
	}

	public override string ToString()
	{
		return string.Format("skin: {0}, sleeve: {1}, texture {2}", skinColor, sleeveColor, drawing != null);
	}
}
