using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Localizes a UI Text: the component keeps the text's key; Apply gives a Text the font of its script.
public class RDStringToUIText : MonoBehaviour
{
	public string key;
	public bool changeFontForLanguage = true;
	public bool isStatusText;

	void Start() => Apply(GetComponent<Text>(), changeFontForLanguage, isStatusText, shouldOverrideLocalization: true);

	// shouldOverrideLocalization: the text is read again from the component's key. The font is the current font pack's one for
	// the script of the text (its flash font for status texts), with the font's line height plus extraLineSpacing.
	// persistNow: a text without the component gets one, so it counts as localized from then on. Applying is always
	// immediate here, so instant changes nothing.
	public static void Apply(Text text, bool changeFontForLanguage = true, bool isStatusText = false, float extraLineSpacing = 0f,
		bool instant = false, bool persistNow = false, bool shouldOverrideLocalization = false)
	{
		RDStringToUIText loc = text.GetComponent<RDStringToUIText>();
		if (loc == null && persistNow)
		{
			loc = text.gameObject.AddComponent<RDStringToUIText>();
			loc.changeFontForLanguage = changeFontForLanguage;
			loc.isStatusText = isStatusText;
		}
		if (shouldOverrideLocalization && !string.IsNullOrEmpty(loc?.key)) text.text = RDString.Get(loc.key);
		if (!changeFontForLanguage) return;
		FontPack pack = RDString.GetAppropiateFontPackForString(text.text);
		FontData data = isStatusText ? pack.flashFont : pack.usePixelFont ? pack.pixelFont : pack.vectorFont;
		if (data?.font == null) return;
		text.font = data.font;
		text.lineSpacing = data.lineHeight + extraLineSpacing;
	}
}

// Moves the letters of a dialogue text one by one (shake, wave, swirl), each with its own parameters.
// The letters are drawn by the renderer, which here only holds values; the movements are kept per letter.
public class LetterMovementController : MonoBehaviour
{
	struct LetterMovement
	{
		public int index;
		public LetterMovementType type;
		public float[] values;
	}

	readonly List<LetterMovement> letters = new List<LetterMovement>();

	public void AddCharIndex(int index, LetterMovementType type, float[] values) =>
		letters.Add(new LetterMovement { index = index, type = type, values = values });

	public void ClearAllChars() => letters.Clear();
}

// Waits a number of seconds on the dialogue clock (paused with the game, sped up with it), as the dialogue's letters do.
public class WaitForSecondsForDialogueCharacters : CustomYieldInstruction
{
	float left;
	int lastFrame = -1;

	public WaitForSecondsForDialogueCharacters(float seconds) => left = seconds;

	public override bool keepWaiting
	{
		get
		{
			if (lastFrame != Time.frameCount)
			{
				if (lastFrame >= 0) left -= RDInk.deltaTimeForDialogues;
				lastFrame = Time.frameCount;
			}
			return left > 0f;
		}
	}
}

// A text outline drawn as four shifted copies (left, right, up, down) of the text's mesh.
public class FourSidedOutline : Shadow { }

// A sprite for one language (the localized start button of the level detail).
[Serializable]
public class SpriteLocalization
{
	public SystemLanguage language;
	public Sprite sprite;
}

// Inspector data of the constants asset whose fields no script reads.
[Serializable]
public class ButtonInfo { }

[Serializable]
public class RDBool { }

[Serializable]
public class LevelSettingName { }
