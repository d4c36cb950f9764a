/*
 * Parses a character's JSON description into a sprite size, named animation clips and portrait and
 * row-preview settings. Problems are collected as error codes instead of being thrown. Setup
 * stores the textures, using Unity's built-in black or white texture for any that are missing, and
 * then calls LoadFromJson. LoadFromJson reads the top-level defaults before the clip array so that
 * each clip can inherit them. Later, CheckSize can add size errors against a texture's dimensions,
 * GetJsonErrorsString turns the codes into a localized message, and GetUVsForSheetFrame maps a
 * sheet frame index to texture coordinates using spriteSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public struct CustomAnimationData
{
	/// <summary>
	/// Several members have explicit values, so the numeric order does not follow the declaration
	/// order.
	/// </summary>
	public enum JsonError
	{
		FailedDeserializing,
		NoSizeKey,
		WrongSizeLength,
		WrongSizeX = 13,
		WrongSizeY = 14,
		NoClipsKey = 12,
		WrongClipsLength = 3,
		NoHappyAnim = 4,
		NoMissedAnim = 5,
		NoBarelyAnim = 6,
		NoNeutralAnim = 7,
		NoNameKey = 8,
		NoFramesKey = 9,
		NoLoopKey = 10,
		NoFpsKey = 11
	}

	public Texture2D mainTexture;

	public Texture2D outlineTexture;

	public Texture2D glowTexture;

	public Texture2D freezeTexture;

	public string name;

	public Vector2Int spriteSize;

	public Dictionary<string, CustomAnimationClip> clips;

	/// <summary>
	/// This list is replaced with a new one at the start of each LoadFromJson call. If it is empty
	/// after loading, no problem was found, although CheckSize may append more later.
	/// </summary>
	public List<JsonError> jsonErrors;

	/// <summary>
	/// This flag is set once any portrait key appears at the top level or in a clip. LoadFromJson
	/// never clears it, so a value left from an earlier load carries over.
	/// </summary>
	public bool hasPortraitData;

	/// <summary>
	/// The sheet frame used for row previews. During loading, -1 means "not given", and it is later
	/// replaced by the last neutral frame or by 0.
	/// </summary>
	public int rowPreviewFrame;

	/// <summary>
	/// The absolute value of the JSON scale. When the key is absent, it is 1 if a row preview
	/// offset was read and 0 otherwise.
	/// </summary>
	public float rowPreviewScale;

	public Vector2 rowPreviewOffset;

	public string voice;

	private int frameCount;

	/// <summary>
	/// The textures must be stored before LoadFromJson runs, because a zero in the size key falls
	/// back to mainTexture's dimensions.
	/// </summary>
	public void Setup(string jsonText, Texture2D mainTexture, Texture2D outlineTexture, Texture2D glowTexture, Texture2D freezeTexture)
	{
		this.mainTexture = mainTexture;
		DateTime startTime = DateTime.UtcNow;
		// A missing outline or glow texture becomes black, and a missing freeze texture becomes
		// white.
		if (outlineTexture is null)
		{
			outlineTexture = Texture2D.blackTexture;
		}
		if (glowTexture is null)
		{
			glowTexture = Texture2D.blackTexture;
		}
		if (freezeTexture is null)
		{
			freezeTexture = Texture2D.whiteTexture;
		}
		DateTime endTime = DateTime.UtcNow;
		_ = (endTime - startTime).TotalSeconds;
		this.outlineTexture = outlineTexture;
		this.glowTexture = glowTexture;
		// Point filtering keeps the sprite pixels sharp instead of blended when they are scaled.
		outlineTexture.filterMode = FilterMode.Point;
		this.freezeTexture = freezeTexture;
		this.freezeTexture.filterMode = FilterMode.Point;
		LoadFromJson(jsonText);
	}

	/// <summary>
	/// Reads the keys in a fixed order: name, voice and size, then the row preview settings and the
	/// default pivot, reflection and portrait values, then each clip. If deserializing fails or the
	/// root is not an object, the method returns before clips is recreated. If the clips key is
	/// missing, it returns with clips empty.
	/// </summary>
	public void LoadFromJson(string text)
	{
		jsonErrors = new List<JsonError>();
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		try
		{
			// If the root is valid JSON but not an object, the as cast yields null, which is
			// handled below.
			dictionary = Json.Deserialize(text) as Dictionary<string, object>;
		}
		catch (Exception ex)
		{
			jsonErrors.Add(JsonError.FailedDeserializing);
			RDBaseDllDummy.printem("Error deserializing json: " + ex.Message);
			return;
		}
		if (dictionary == null)
		{
			jsonErrors.Add(JsonError.FailedDeserializing);
			return;
		}
		// A missing name or voice becomes an empty string. A value that is present but not a
		// string becomes null through the as cast.
		if (dictionary.ContainsKey("name"))
		{
			name = dictionary["name"] as string;
		}
		else
		{
			name = "";
		}
		if (dictionary.ContainsKey("voice"))
		{
			voice = dictionary["voice"] as string;
		}
		else
		{
			voice = "";
		}
		if (dictionary.ContainsKey("size"))
		{
			List<object> sizeList = dictionary["size"] as List<object>;
			if (sizeList.Count != 2)
			{
				jsonErrors.Add(JsonError.WrongSizeLength);
			}
			else
			{
				int width = (int)sizeList[0];
				int height = (int)sizeList[1];
				// A zero entry means "use the main texture's dimension". For example, [0, 64] on a
				// 512-wide texture gives 512x64. When mainTexture is null, the zero is kept.
				int x = ((width == 0 && mainTexture != null) ? mainTexture.width : width);
				int y = ((height == 0 && mainTexture != null) ? mainTexture.height : height);
				spriteSize = new Vector2Int(x, y);
			}
		}
		else
		{
			jsonErrors.Add(JsonError.NoSizeKey);
		}
		// Clip names are matched case-insensitively, so "Happy" and "happy" count as the same clip
		// and only the first one is kept.
		clips = new Dictionary<string, CustomAnimationClip>(StringComparer.OrdinalIgnoreCase);
		if (!dictionary.ContainsKey("clips"))
		{
			jsonErrors.Add(JsonError.NoClipsKey);
			return;
		}
		bool hasNeutral = false;
		List<object> clipList = dictionary["clips"] as List<object>;
		bool hasRowPreviewOffset = false;
		if (dictionary.ContainsKey("rowPreviewOffset"))
		{
			List<object> rowOffsetList = dictionary["rowPreviewOffset"] as List<object>;
			// An offset that does not have exactly two entries is ignored without recording an
			// error, and the scale default then stays 0.
			if (rowOffsetList.Count == 2)
			{
				rowPreviewOffset = new Vector2(Convert.ToSingle(rowOffsetList[0]), Convert.ToSingle(rowOffsetList[1]));
				hasRowPreviewOffset = true;
			}
		}
		if (dictionary.ContainsKey("rowPreviewFrame"))
		{
			rowPreviewFrame = Convert.ToInt32(dictionary["rowPreviewFrame"]);
		}
		else
		{
			rowPreviewFrame = -1;
		}
		if (dictionary.ContainsKey("rowPreviewScale"))
		{
			rowPreviewScale = Mathf.Abs(Convert.ToSingle(dictionary["rowPreviewScale"]));
		}
		else
		{
			rowPreviewScale = (hasRowPreviewOffset ? 1 : 0);
		}
		// These are the top-level defaults that clips fall back to. Reflection defaults to half
		// the sprite height, so 32 for a 64-pixel-high sprite, which is why size has to be read
		// first.
		Vector2 pivotOffset = default(Vector2);
		float reflectionOffset = (float)spriteSize.y * 0.5f;
		Vector2 portraitOffset = default(Vector2);
		Vector2Int portraitSize = default(Vector2Int);
		float portraitScale = 0f;
		if (dictionary.ContainsKey("pivotOffset"))
		{
			List<object> pivotList = dictionary["pivotOffset"] as List<object>;
			// A pivot list of the wrong length records WrongSizeLength, and the default pivot
			// stays at zero.
			if (pivotList.Count != 2)
			{
				jsonErrors.Add(JsonError.WrongSizeLength);
			}
			else
			{
				pivotOffset = new Vector2(Convert.ToSingle(pivotList[0]), Convert.ToSingle(pivotList[1]));
			}
		}
		if (dictionary.ContainsKey("reflectionOffset"))
		{
			reflectionOffset = Convert.ToSingle(dictionary["reflectionOffset"]);
		}
		if (dictionary.ContainsKey("portraitOffset"))
		{
			List<object> portraitOffsetList = dictionary["portraitOffset"] as List<object>;
			if (portraitOffsetList.Count != 2)
			{
				jsonErrors.Add(JsonError.WrongSizeLength);
			}
			else
			{
				portraitOffset = new Vector2(Convert.ToSingle(portraitOffsetList[0]), Convert.ToSingle(portraitOffsetList[1]));
			}
			// Any portrait key, even a malformed one, turns on hasPortraitData.
			hasPortraitData = true;
		}
		if (dictionary.ContainsKey("portraitSize"))
		{
			List<object> portraitSizeList = dictionary["portraitSize"] as List<object>;
			if (portraitSizeList.Count == 2)
			{
				// The values pass through float before being cast to int, so 25.7 is truncated to
				// 25.
				portraitSize = new Vector2Int((int)Convert.ToSingle(portraitSizeList[0]), (int)Convert.ToSingle(portraitSizeList[1]));
			}
			hasPortraitData = true;
		}
		if (dictionary.ContainsKey("portraitScale"))
		{
			portraitScale = Convert.ToSingle(dictionary["portraitScale"]);
			hasPortraitData = true;
		}
		// Each clip is built from its own keys and falls back to the defaults above. A missing
		// required key records an error, but the clip is still built and may still be added.
		foreach (object clipItem in clipList)
		{
			Dictionary<string, object> clipJson = clipItem as Dictionary<string, object>;
			CustomAnimationClip customAnimationClip = new CustomAnimationClip();
			if (clipJson.ContainsKey("name"))
			{
				customAnimationClip.name = clipJson["name"] as string;
				if (customAnimationClip.name == "neutral")
				{
					hasNeutral = true;
				}
			}
			else
			{
				jsonErrors.Add(JsonError.NoNameKey);
			}
			if (clipJson.ContainsKey("frames"))
			{
				List<object> frameList = clipJson["frames"] as List<object>;
				customAnimationClip.frames = new int[frameList.Count];
				int frameIndex = 0;
				foreach (object frame in frameList)
				{
					customAnimationClip.frames[frameIndex] = (int)frame;
					frameIndex++;
				}
			}
			else
			{
				jsonErrors.Add(JsonError.NoFramesKey);
			}
			customAnimationClip.frameEvents = new Dictionary<int, string>();
			// Event keys are frame numbers written as strings. Keys that do not parse as ints, and
			// values that are not strings, are skipped silently.
			if (clipJson.TryGetValueAs("events", out Dictionary<string, object> events))
			{
				foreach (KeyValuePair<string, object> frameEvent in events)
				{
					if (int.TryParse(frameEvent.Key, out var eventFrame))
					{
						if (frameEvent.Value is string eventName)
						{
							customAnimationClip.frameEvents.Add(eventFrame, eventName);
						}
					}
				}
			}
			if (clipJson.TryGetValueAs("endEvent", out string endEvent))
			{
				customAnimationClip.endEvent = endEvent;
			}
			if (clipJson.ContainsKey("loopStart"))
			{
				// A negative loopStart counts back from the end. With 8 frames, -2 becomes 6, and
				// the result is then clamped to the range 0 to 7.
				int loopStart = (int)clipJson["loopStart"];
				if (loopStart < 0)
				{
					loopStart = customAnimationClip.frames.Length + loopStart;
				}
				customAnimationClip.loopStart = Mathf.Clamp(loopStart, 0, customAnimationClip.frames.Length - 1);
			}
			// An unrecognised value falls back to Once with a warning. A missing key leaves type
			// at its default value and records NoLoopKey.
			if (clipJson.ContainsKey("loop"))
			{
				string loopType = clipJson["loop"] as string;
				if (loopType == "yes")
				{
					customAnimationClip.type = AnimationType.Loop;
				}
				else if (loopType == "onBeat")
				{
					customAnimationClip.type = AnimationType.LoopOnBeat;
				}
				else if (loopType == "no")
				{
					customAnimationClip.type = AnimationType.Once;
				}
				else
				{
					Debug.LogWarning("Unknown loop type '" + loopType + "' in " + name + " clip '" + customAnimationClip.name + "', defaulting to 'no'");
					customAnimationClip.type = AnimationType.Once;
				}
			}
			else
			{
				jsonErrors.Add(JsonError.NoLoopKey);
			}
			if (clipJson.ContainsKey("fps"))
			{
				customAnimationClip.fps = Convert.ToSingle(clipJson["fps"]);
			}
			else
			{
				jsonErrors.Add(JsonError.NoFpsKey);
			}
			if (clipJson.ContainsKey("pivotOffset"))
			{
				List<object> clipPivotList = clipJson["pivotOffset"] as List<object>;
				if (clipPivotList.Count != 2)
				{
					jsonErrors.Add(JsonError.WrongSizeLength);
				}
				else
				{
					customAnimationClip.pivotOffset = new Vector2(Convert.ToSingle(clipPivotList[0]), Convert.ToSingle(clipPivotList[1]));
				}
			}
			else
			{
				// A clip without its own pivot inherits the top-level pivot, which is zero when
				// none was given.
				customAnimationClip.pivotOffset = pivotOffset;
			}
			if (clipJson.ContainsKey("reflectionOffset"))
			{
				customAnimationClip.reflectionOffset = Convert.ToSingle(clipJson["reflectionOffset"]);
			}
			else
			{
				customAnimationClip.reflectionOffset = reflectionOffset;
			}
			// The portrait defaults are copied only once hasPortraitData is true, whether that was
			// caused by a top-level key, an earlier clip or this clip. Otherwise the clip keeps
			// zero values and the fallbacks below apply.
			if (clipJson.ContainsKey("portraitOffset"))
			{
				List<object> clipPortraitOffsetList = clipJson["portraitOffset"] as List<object>;
				if (clipPortraitOffsetList.Count != 2)
				{
					jsonErrors.Add(JsonError.WrongSizeLength);
				}
				else
				{
					customAnimationClip.portraitOffset = new Vector2(Convert.ToSingle(clipPortraitOffsetList[0]), Convert.ToSingle(clipPortraitOffsetList[1]));
				}
				hasPortraitData = true;
			}
			else if (hasPortraitData)
			{
				customAnimationClip.portraitOffset = portraitOffset;
			}
			if (clipJson.ContainsKey("portraitSize"))
			{
				List<object> clipPortraitSizeList = clipJson["portraitSize"] as List<object>;
				if (clipPortraitSizeList.Count == 2)
				{
					customAnimationClip.portraitSize = new Vector2Int((int)Convert.ToSingle(clipPortraitSizeList[0]), (int)Convert.ToSingle(clipPortraitSizeList[1]));
				}
				hasPortraitData = true;
			}
			else if (hasPortraitData)
			{
				customAnimationClip.portraitSize = portraitSize;
			}
			// A width or height below 1 resets the whole portrait size to 25x30.
			if (customAnimationClip.portraitSize.x < 1 || customAnimationClip.portraitSize.y < 1)
			{
				customAnimationClip.portraitSize = new Vector2Int(25, 30);
			}
			if (clipJson.ContainsKey("portraitScale"))
			{
				customAnimationClip.portraitScale = Convert.ToSingle(clipJson["portraitScale"]);
				hasPortraitData = true;
			}
			else if (hasPortraitData)
			{
				customAnimationClip.portraitScale = portraitScale;
			}
			// A zero or negative scale becomes 2, so a clip with no portrait settings gets 50x60
			// from GetPortraitTransformSize.
			if (customAnimationClip.portraitScale <= 0f)
			{
				customAnimationClip.portraitScale = 2f;
			}
			// Clips without a name and later duplicates are dropped, but any errors they recorded
			// stay in the list.
			if (customAnimationClip.name != null && !clips.ContainsKey(customAnimationClip.name))
			{
				clips.Add(customAnimationClip.name, customAnimationClip);
				// If no rowPreviewFrame was given, the last frame of the first neutral clip that
				// is added becomes the preview. For example, frames [0, 1, 2] give 2.
				if (rowPreviewFrame == -1 && customAnimationClip.name == "neutral" && customAnimationClip.frames.Length != 0)
				{
					rowPreviewFrame = customAnimationClip.frames.Last();
				}
			}
		}
		if (!hasNeutral)
		{
			jsonErrors.Add(JsonError.NoNeutralAnim);
		}
		// A negative explicit value, or a neutral clip that supplied no frame, leaves the preview
		// at frame 0.
		if (rowPreviewFrame < 0)
		{
			rowPreviewFrame = 0;
		}
	}

	/// <summary>
	/// Records at most one error. Width is checked first, so a bad height goes unreported while the
	/// width is also out of range.
	/// </summary>
	public void CheckSize(int width, int height)
	{
		if (spriteSize.x < 0 || spriteSize.x > width)
		{
			jsonErrors.Add(JsonError.WrongSizeX);
		}
		else if (spriteSize.y < 0 || spriteSize.y > height)
		{
			jsonErrors.Add(JsonError.WrongSizeY);
		}
	}

	/// <summary>
	/// Builds one line per recorded code under a localized header, filling key names, lengths or
	/// sizes into the localized templates. The texture width and height are used only by the two
	/// size messages that CheckSize produces.
	/// </summary>
	public string GetJsonErrorsString(int textureWidth = 0, int textureHeight = 0)
	{
		string str = RDString.Get("editor.MakeRow.customCharacter.failedLoading") + ":";
		foreach (JsonError jsonError in jsonErrors)
		{
			str += "\n";
			switch (jsonError)
			{
			case JsonError.FailedDeserializing:
				str += RDString.Get("editor.MakeRow.customCharacter.failedDeserializing");
				break;
			case JsonError.NoSizeKey:
				str += RDString.Get("editor.MakeRow.customCharacter.missingKey").Replace("[key]", "size");
				break;
			case JsonError.NoClipsKey:
				str += RDString.Get("editor.MakeRow.customCharacter.missingKey").Replace("[key]", "clips");
				break;
			case JsonError.NoNameKey:
				str += RDString.Get("editor.MakeRow.customCharacter.missingKey").Replace("[key]", "name");
				break;
			case JsonError.NoFramesKey:
				str += RDString.Get("editor.MakeRow.customCharacter.missingKey").Replace("[key]", "frames");
				break;
			case JsonError.NoLoopKey:
				str += RDString.Get("editor.MakeRow.customCharacter.missingKey").Replace("[key]", "loop");
				break;
			case JsonError.NoFpsKey:
				str += RDString.Get("editor.MakeRow.customCharacter.missingKey").Replace("[key]", "fps");
				break;
			case JsonError.WrongSizeLength:
				str += RDString.Get("editor.MakeRow.customCharacter.wrongKeyLength").Replace("[key]", "size").Replace("[length]", "2");
				break;
			case JsonError.WrongClipsLength:
				str += RDString.Get("editor.MakeRow.customCharacter.wrongKeyLength").Replace("[key]", "clips").Replace("[length]", "4");
				break;
			case JsonError.WrongSizeX:
				str += RDString.Get("editor.MakeRow.customCharacter.wrongSizeWidth").Replace("[size]", spriteSize.x.ToString()).Replace("[textureSize]", textureWidth.ToString());
				break;
			case JsonError.WrongSizeY:
				str += RDString.Get("editor.MakeRow.customCharacter.wrongSizeHeight").Replace("[size]", spriteSize.y.ToString()).Replace("[textureSize]", textureHeight.ToString());
				break;
			case JsonError.NoHappyAnim:
				str += RDString.Get("editor.MakeRow.customCharacter.missingAnim").Replace("[name]", "happy");
				break;
			case JsonError.NoMissedAnim:
				str += RDString.Get("editor.MakeRow.customCharacter.missingAnim").Replace("[name]", "missed");
				break;
			case JsonError.NoNeutralAnim:
				str += RDString.Get("editor.MakeRow.customCharacter.missingAnim").Replace("[name]", "neutral");
				break;
			case JsonError.NoBarelyAnim:
				str += RDString.Get("editor.MakeRow.customCharacter.missingAnim").Replace("[name]", "barely");
				break;
			}
		}
		return str;
	}

	/// <summary>
	/// Sheet frames are numbered left to right and top to bottom, but UVs start at the bottom, so
	/// the row is flipped. For example, a 256x128 texture with 64x64 sprites has 4 columns, a frame
	/// width of 0.25 and a frame height of 0.5. Frame 5 is then in column 1, row 1, giving left
	/// 0.25 and bottom 1 - 0.5 - 0.5 = 0. The corners are returned in the order bottom-left,
	/// bottom-right, top-left, top-right.
	/// </summary>
	public List<Vector2> GetUVsForSheetFrame(int sheetFrame)
	{
		// Logs an error and returns null when there is no usable texture to divide by.
		if (mainTexture == null || mainTexture.width == 0 || mainTexture.height == 0)
		{
			Debug.LogError("UVs warning: " + $"{mainTexture == null}, {mainTexture?.width == 0} || {mainTexture?.height == 0}");
			return null;
		}
		Texture2D texture = mainTexture;
		int columns = texture.width / spriteSize.x;
		float frameWidth = (float)spriteSize.x * 1f / (float)texture.width;
		float frameHeight = (float)spriteSize.y * 1f / (float)texture.height;
		int column = sheetFrame % columns;
		int row = sheetFrame / columns;
		float left = frameWidth * (float)column;
		float top = frameHeight * (float)row;
		float x = left;
		float bottom = 1f - top - frameHeight;
		return new List<Vector2>(4)
		{
			new Vector2(x, bottom),
			new Vector2(x + frameWidth, bottom),
			new Vector2(x, bottom + frameHeight),
			new Vector2(x + frameWidth, bottom + frameHeight)
		};
	}

	/// <summary>
	/// Returns zero when the JSON cannot be read, has no size key, or the size does not have two
	/// entries. Exceptions are logged and not rethrown. Unlike LoadFromJson, a zero entry is kept
	/// rather than replaced by a texture dimension.
	/// </summary>
	public static Vector2Int GetSpriteSizeFromJson(string jsonText)
	{
		Vector2Int result = Vector2Int.zero;
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		try
		{
			dictionary = Json.Deserialize(jsonText) as Dictionary<string, object>;
			if (dictionary != null && dictionary.ContainsKey("size"))
			{
				List<object> sizeList = dictionary["size"] as List<object>;
				if (sizeList.Count == 2)
				{
					result = new Vector2Int((int)sizeList[0], (int)sizeList[1]);
				}
			}
		}
		catch (Exception ex)
		{
			RDBaseDllDummy.printem("Error getting sprite size: " + ex.Message);
		}
		return result;
	}
}
