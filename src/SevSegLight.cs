/*
 * Shows a character on a seven-segment display made of seven GameObjects. A static lookup maps
 * each supported character to a bitmask. Bit i switches lights[i] on or off. Characters without an
 * entry blank the display.
 */
using System.Collections.Generic;
using UnityEngine;

public class SevSegLight : MonoBehaviour
{
	/// <summary>
	/// Needs at least seven entries; the loops index 0 to 6.
	/// </summary>
	public GameObject[] lights;

	private static Dictionary<char, int> charTo7Seg = new Dictionary<char, int>
	{
		{ '0', 0x77 },
		{ '1', 0x24 },
		{ '2', 0x5d },
		{ '3', 0x6d },
		{ '4', 0x2e },
		{ '5', 0x6b },
		{ '6', 0x7b },
		{ '7', 0x25 },
		{ '8', 0x7f },
		{ '9', 0x2f },

		{ 'A', 0b111111 },
		{ 'a', 0b1111101 },
		{ 'B', 0b1111111 },
		{ 'b', 0b1111010 },
		{ 'C', 0b1010011 },
		{ 'c', 0b1011000 },
		{ 'D', 0b1111100 },
		{ 'd', 0b1111100 },
		{ 'E', 0b1011011 },
		{ 'e', 0b1011111 },
		{ 'F', 0b0011011 },
		{ 'f', 0b0011011 },
		{ 'G', 0b1110011 },
		{ 'g', 0b1101111 },
		{ 'h', 0b0111010 },
		{ 'H', 0b0111110 },
		{ 'I', 0b0100100 },
		{ 'i', 0b0100000 },
		{ 'J', 0b1100100 },
		{ 'j', 0b1100000 },
		{ 'K', 0b0111011 },
		{ 'k', 0b0111011 },
		{ 'L', 0b1010010 },
		{ 'l', 0b0100100 },
		{ 'N', 0b0110111 },
		{ 'n', 0b0111000 },
		{ 'O', 0b1110111 },
		{ 'o', 0b1111000 },
		{ 'P', 0b0011111 },
		{ 'p', 0b0011111 },
		{ 'Q', 0b0101111 },
		{ 'q', 0b0101111 },
		{ 'R', 0b0010011 },
		{ 'r', 0b0011000 },
		{ 'S', 0b1101011 },
		{ 's', 0b1101011 },
		{ 'T', 0b1011010 },
		{ 't', 0b1011010 },
		{ 'U', 0b1110110 },
		{ 'u', 0b1110000 },
		{ 'y', 0b1101110 },
		{ 'Z', 0b1011101 },
		{ 'z', 0b1011101 },
		{ '[', 0b1010011 },
		{ ']', 0b1100101 },
		{ '_', 0b1000000 },
		{ '-', 0b0001000 },
		{ '^', 0b0000001 },
		{ '=', 0b1001000 },
		{ '|', 0b0010010 },
		{ '"', 0b0010010 },
		{ '║', 0b110110 },
		{ '°', 0b0001111 }
	};

	public void SetLight(int segmentFlags)
	{
		for (int i = 0; i < 7; i++)
		{
			// Bit i drives lights[i]; a mask of 5 (binary 101) turns on lights 0 and 2 and off the
			// rest.
			lights[i].SetActive((segmentFlags & (1 << i)) != 0);
		}
	}

	public void ClearLight()
	{
		for (int i = 0; i < 7; i++)
		{
			lights[i].SetActive(false);
		}
	}

	/// <summary>
	/// Unmapped characters, including unlisted letters such as 'M', clear every segment instead of
	/// leaving the old glyph.
	/// </summary>
	public void SetLightWithChar(char value)
	{
		int flags;
		if (charTo7Seg.TryGetValue(value, out flags))
		{
			SetLight(flags);
		}
		else
		{
			ClearLight();
		}
	}
}
