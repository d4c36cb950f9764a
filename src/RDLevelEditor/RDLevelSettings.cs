/*
 * Holds a level's metadata and converts it between a parsed key/value dictionary and indented text
 * lines. The constructor fills every field with editor defaults, Decode overwrites them from a
 * dictionary, and Encode builds the text through RDEditorUtils helpers. Those helpers share the
 * static RDEditorUtils.IndentationLevel, which Encode sets and resets as it goes. The cache fields
 * are written only when Encode is asked for them, and Decode reads them only if their keys are
 * present.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace RDLevelEditor
{
	public struct RDLevelSettings
	{
		private const string versionKey = "version";

		private const string artistKey = "artist";

		private const string specialArtistTypeKey = "specialArtistType";

		private const string artistPermissionKey = "artistPermission";

		private const string artistLinksKey = "artistLinks";

		private const string songKey = "song";

		private const string authorKey = "author";

		private const string difficultyKey = "difficulty";

		private const string seizureWarningKey = "seizureWarning";

		private const string previewImageNameKey = "previewImage";

		private const string syringeIconNameKey = "syringeIcon";

		private const string previewSongNameKey = "previewSong";

		private const string previewSongStartTimeKey = "previewSongStartTime";

		private const string previewSongDurationKey = "previewSongDuration";

		private const string descriptionKey = "description";

		private const string tagsKey = "tags";

		private const string canBePlayedOnKey = "canBePlayedOn";

		private const string separate2PLevelFilenameKey = "separate2PLevelFilename";

		private const string rankMaxMistakesKey = "rankMaxMistakes";

		private const string rankDescriptionKey = "rankDescription";

		private const string customClassKey = "customClass";

		private const string multiplayerAppearanceKey = "multiplayerAppearance";

		private const string firstBeatBehaviorKey = "firstBeatBehavior";

		private const string modsKey = "mods";

		private const string songLabelHueKey = "songNameHue";

		private const string songLabelGrayscaleKey = "songLabelGrayscale";

		private const string inkFileKey = "inkFile";

		private const string levelVolumeKey = "levelVolume";

		// cache keys
		private const string lastModifiedTimeKey = "lastModifiedTime";

		private const string firstSongKey = "firstSong";

		private const string bpmKey = "bpm";

		/// <summary>
		/// This key is public, unlike the others; Decode and Encode use the same text as a literal.
		/// </summary>
		public const string firstSongOffsetKey = "firstSongOffset";

		private const string separate2PLevelLastModifiedTimeKey = "separate2PLevelLastModifiedTime";

		private const string mainRDLevelRelativePathKey = "mainRDLevelRelativePath";

		public int version;

		public string author;

		public string artist;

		public string song;

		public SpecialArtistType specialArtistType;

		public string artistPermissionFileName;

		public string artistLinks;

		public LevelDifficulty difficulty;

		public bool seizureWarning;

		public string previewImageName;

		public string syringeIconName;

		public string previewSongName;

		public float previewSongStartTime;

		public float previewSongDuration;

		public string description;

		public string tags;

		public float songLabelHue;

		public bool songLabelGrayscale;

		public LevelPlayMode canBePlayedOn;

		public string separate2PLevelFilename;

		/// <summary>
		/// Decode fills exactly four thresholds, and rankLowerBounds reads indices 0 to 3.
		/// </summary>
		public int[] rankMaxMistakes;

		/// <summary>
		/// Decode fills exactly six entries, and Encode writes every entry in order.
		/// </summary>
		public string[] rankDescription;

		public string customClass;

		public MultiplayerAppearance multiplayerAppearance;

		public FirstBeatBehavior firstBeatBehavior;

		public string[] mods;

		public string inkFile;

		public float levelVolume;

		public bool createRowsManually;
		// cache
		public string lastModifiedTime;
		/// <summary>
		/// These cache values are written only by Encode(true), and Decode changes them only when
		/// their keys are present.
		/// </summary>
		public string firstSongFileName;
		public float firstSongoffset;
		public float bpm;
		public string mainRDLevelRelativePath;

		public string levelName
		{
			get
			{
				// Both parts are joined even when empty, so an unset level gives " - ".
				return artist + " - " + song;
			}
		}

		public RDLevelSettings() : this(67) { } // scnEditor makes its settings with new RDLevelSettings()

		public RDLevelSettings(int version)
		{
			// The stored version is 67 whatever argument is passed.
			this.version = 67;
			author = string.Empty;
			artist = string.Empty;
			song = string.Empty;
			specialArtistType = SpecialArtistType.None;
			artistPermissionFileName = string.Empty;
			artistLinks = string.Empty;
			author = string.Empty;
			difficulty = LevelDifficulty.Medium;
			seizureWarning = false;
			inkFile = string.Empty;
			previewImageName = string.Empty;
			syringeIconName = string.Empty;
			previewSongName = string.Empty;
			previewSongStartTime = 0f;
			previewSongDuration = 10f;
			description = string.Empty;
			// Range(0, 100) divided by 100 gives a hue from 0 to 1; a roll of 37.5 becomes 0.375.
			songLabelHue = UnityEngine.Random.Range(0f, 100f) / 100f;
			songLabelGrayscale = false;
			tags = string.Empty;
			separate2PLevelFilename = string.Empty;
			canBePlayedOn = LevelPlayMode.OnePlayerOnly;
			multiplayerAppearance = MultiplayerAppearance.HorizontalStrips;
			rankMaxMistakes = LevelValidation.DefaultRankMaxMistakes;
			// Six descriptions, one per rank from F up to S, matching the six slots of
			// rankLowerBounds.
			string[] array = new string[6]
			{
				RDString.Get("editor.LevelSettings.defaultF"),
				RDString.Get("editor.LevelSettings.defaultD"),
				RDString.Get("editor.LevelSettings.defaultC"),
				RDString.Get("editor.LevelSettings.defaultB"),
				RDString.Get("editor.LevelSettings.defaultA"),
				RDString.Get("editor.LevelSettings.defaultS")
			};
			rankDescription = array;
			firstBeatBehavior = FirstBeatBehavior.RunEventsOnPrebar;
			levelVolume = 1f;
			customClass = null;
			mods = null;
			createRowsManually = false;
			lastModifiedTime = string.Empty;
			firstSongFileName = string.Empty;
			bpm = 0f;
			firstSongoffset = 0f;
			mainRDLevelRelativePath = string.Empty;
		}

		public void Decode(Dictionary<string, object> dict)
		{
			// The version key is indexed directly, so a dictionary without it throws
			// KeyNotFoundException.
			version = System.Convert.ToInt32(dict["version"]);
			// Keys read through GetStringValue reset to an empty string when absent, not to the
			// constructor default. Over-long values are cut: a 300-character artist keeps its
			// first 256 characters.
			artist = GetStringValue(dict, "artist", 256);
			song = GetStringValue(dict, "song", 256);
			// Keys checked with ContainsKey keep their current value, usually the constructor
			// default, when absent.
			if (dict.ContainsKey("specialArtistType"))
			{
				specialArtistType = RDEditorUtils.DecodeEnum<SpecialArtistType>(dict["specialArtistType"]);
			}
			artistPermissionFileName = GetStringValue(dict, "artistPermission");
			artistLinks = GetStringValue(dict, "artistLinks");
			description = GetStringValue(dict, "description", 1000);
			author = GetStringValue(dict, "author", 256);
			previewImageName = GetStringValue(dict, "previewImage");
			syringeIconName = GetStringValue(dict, "syringeIcon");
			previewSongName = GetStringValue(dict, "previewSong");
			tags = GetStringValue(dict, "tags");
			separate2PLevelFilename = GetStringValue(dict, "separate2PLevelFilename");
			if (dict.ContainsKey("canBePlayedOn"))
			{
				canBePlayedOn = RDEditorUtils.DecodeEnum<LevelPlayMode>(dict["canBePlayedOn"]);
			}
			// GetFloatValue returns 0 for a missing key, so a level without previewSongDuration
			// gets 0 here rather than the default 10.
			previewSongStartTime = GetFloatValue(dict, "previewSongStartTime");
			previewSongDuration = GetFloatValue(dict, "previewSongDuration");
			if (dict.ContainsKey("songNameHue"))
			{
				songLabelHue = GetFloatValue(dict, "songNameHue");
			}
			if (dict.ContainsKey("songLabelGrayscale"))
			{
				songLabelGrayscale = RDEditorUtils.DecodeBool(dict["songLabelGrayscale"]);
			}
			if (dict.ContainsKey("levelVolume"))
			{
				levelVolume = GetFloatValue(dict, "levelVolume");
			}
			// rankMaxMistakes and rankDescription are required. The lists must hold at least 4 and
			// 6 items, and any extra items are ignored.
			List<object> list = dict["rankMaxMistakes"] as List<object>;
			rankMaxMistakes = new int[4];
			for (int i = 0; i < rankMaxMistakes.Length; i++)
			{
				rankMaxMistakes[i] = System.Convert.ToInt32(list[i]);
			}
			List<object> list2 = dict["rankDescription"] as List<object>;
			rankDescription = new string[6];
			for (int j = 0; j < rankDescription.Length; j++)
			{
				// An item that is not a string becomes null through the as cast.
				rankDescription[j] = list2[j] as string;
			}
			if (dict.ContainsKey("customClass"))
			{
				customClass = dict["customClass"] as string;
			}
			if (dict.ContainsKey("multiplayerAppearance"))
			{
				multiplayerAppearance = RDEditorUtils.DecodeEnum<MultiplayerAppearance>(dict["multiplayerAppearance"]);
			}
			if (dict.ContainsKey("firstBeatBehavior"))
			{
				firstBeatBehavior = RDEditorUtils.DecodeEnum<FirstBeatBehavior>(dict["firstBeatBehavior"]);
			}
			if (dict.ContainsKey("difficulty"))
			{
				difficulty = RDEditorUtils.DecodeEnum<LevelDifficulty>(dict["difficulty"]);
			}
			if (dict.ContainsKey("seizureWarning"))
			{
				seizureWarning = RDEditorUtils.DecodeBool(dict["seizureWarning"]);
			}
			if (dict.ContainsKey("inkFile"))
			{
				inkFile = RDEditorUtils.DecodeString(dict["inkFile"]);
			}
			if (dict.ContainsKey("mods"))
			{
				// mods may come as one comma-separated string or as a list. For example, "a, b"
				// splits and trims to ["a","b"], and any other type clears mods to null.
				object obj = dict["mods"];
				string str = obj as string;
				if (str != null)
				{
					mods = str.Split(',').Select(mod => mod.Trim()).ToArray();
				}
				else if (obj is List<object> list3)
				{
					// Cast<string> throws InvalidCastException if any list item is not a string.
					mods = list3.Cast<string>().ToArray();
				}
				else
				{
					mods = null;
				}
			}
			else
			{
				mods = null;
			}
			// cache
			if (dict.ContainsKey("lastModifiedTime"))
			{
				lastModifiedTime = GetStringValue(dict, "lastModifiedTime");
			}
			if (dict.ContainsKey("firstSong"))
			{
				firstSongFileName = GetStringValue(dict, "firstSong");
			}
			if (dict.ContainsKey("firstSongOffset"))
			{
				firstSongoffset = GetFloatValue(dict, "firstSongOffset");
			}
			if(dict.ContainsKey("bpm"))
			{
				bpm = GetFloatValue(dict, "bpm");
			}
			if(dict.ContainsKey("mainRDLevelRelativePath"))
			{
				mainRDLevelRelativePath = GetStringValue(dict, "mainRDLevelRelativePath");
			}
		}

		/// <summary>
		/// A missing key gives an empty string. A maxLength of 0 or less turns truncation off.
		/// </summary>
		private string GetStringValue(Dictionary<string, object> dict, string key, int maxLength = 0)
		{
			string result = string.Empty;
			if (dict.ContainsKey(key))
			{
				// A value of another type becomes null through the as cast.
				result = dict[key] as string;
				if (maxLength > 0 && result.Length > maxLength)
				{
					result = result.Substring(0, maxLength);
				}
			}
			return result;
		}

		private float GetFloatValue(Dictionary<string, object> dict, string key)
		{
			// A missing key is converted from 0. A present value goes through Convert.ToSingle, so
			// numeric boxes and numeric strings are both accepted.
			return Convert.ToSingle((dict.TryGetValue(key, out var value)) ? value : 0f);
		}

		private int GetIntValue(Dictionary<string, object> dict, string key)
		{
			return Convert.ToInt32((dict.TryGetValue(key, out var value)) ? value : 0);
		}

		public string Encode(bool includeCacheData = false)
		{
			string newLine = Environment.NewLine;
			// Each field line takes its indent from this shared static level, so it must be set
			// before any Encode helper runs.
			RDEditorUtils.IndentationLevel = 2;
			// Without cache data the version is always written as 67. With cache data the stored,
			// decoded version is kept.
			string text = RDEditorUtils.EncodeInt("version", includeCacheData ? version : 67, false) + newLine
				+ RDEditorUtils.EncodeUnicodeString("artist", artist, false) + newLine
				+ RDEditorUtils.EncodeUnicodeString("song", song, false) + newLine
				+ RDEditorUtils.EncodeString("specialArtistType", specialArtistType.ToString(), false) + newLine
				+ RDEditorUtils.EncodeUnicodeString("artistPermission", artistPermissionFileName, false) + newLine
				+ RDEditorUtils.EncodeUnicodeString("artistLinks", artistLinks, false) + newLine
				+ RDEditorUtils.EncodeUnicodeString("author", author, false) + newLine
				+ RDEditorUtils.EncodeString("difficulty", difficulty.ToString(), false) + newLine
				+ RDEditorUtils.EncodeBool("seizureWarning", seizureWarning, false) + newLine
				+ RDEditorUtils.EncodeUnicodeString("previewImage", previewImageName, false) + newLine
				+ RDEditorUtils.EncodeUnicodeString("syringeIcon", syringeIconName, false) + newLine
				+ RDEditorUtils.EncodeUnicodeString("previewSong", previewSongName, false) + newLine
				+ RDEditorUtils.EncodeFloat("previewSongStartTime", previewSongStartTime, false) + newLine
				+ RDEditorUtils.EncodeFloat("previewSongDuration", previewSongDuration, false) + newLine
				+ RDEditorUtils.EncodeFloat("songNameHue", songLabelHue, false) + newLine
				+ RDEditorUtils.EncodeBool("songLabelGrayscale", songLabelGrayscale, false) + newLine
				+ RDEditorUtils.EncodeUnicodeString("description", description, false) + newLine
				+ RDEditorUtils.EncodeUnicodeString("tags", tags, false) + newLine
				+ RDEditorUtils.EncodeUnicodeString("separate2PLevelFilename", separate2PLevelFilename, false) + newLine
				+ RDEditorUtils.EncodeString("canBePlayedOn", canBePlayedOn.ToString(), false) + newLine
				+ RDEditorUtils.EncodeString("firstBeatBehavior", firstBeatBehavior.ToString(), false) + newLine;
			// cache
			if (includeCacheData)
			{
				text	+= RDEditorUtils.EncodeUnicodeString("mainRDLevelRelativePath", mainRDLevelRelativePath, false) + newLine
					+ RDEditorUtils.EncodeString("lastModifiedTime", lastModifiedTime, false) + newLine
					+ RDEditorUtils.EncodeString("firstSong", firstSongFileName, false) + newLine
					+ RDEditorUtils.EncodeFloat("firstSongOffset", firstSongoffset, false) + newLine
					+ RDEditorUtils.EncodeFloat("bpm", bpm, false) + newLine;
			}
			// customClass and inkFile are written only when non-empty. The other fields are always
			// written.
			string empty = string.Empty;
			if (!string.IsNullOrEmpty(customClass))
			{
				empty = RDEditorUtils.EncodeString("customClass", customClass, false) + newLine;
			}
			string empty2 = string.Empty;
			if (!string.IsNullOrEmpty(inkFile))
			{
				empty2 = RDEditorUtils.EncodeString("inkFile", inkFile, false) + newLine;
			}
			string text2 = RDEditorUtils.EncodeString("multiplayerAppearance", multiplayerAppearance.ToString(), false) + newLine;
			string text3 = RDEditorUtils.EncodeFloat("levelVolume", levelVolume, false) + newLine;
			string text4 = RDEditorUtils.EncodeIntArray("rankMaxMistakes", rankMaxMistakes, false) + newLine;
			// When mods is null or empty this still adds a newline, which leaves a blank line in
			// the output.
			string text5 = ((mods != null && mods.Length != 0) ? RDEditorUtils.EncodeStringArrayForMods("mods", mods, false) : string.Empty) + newLine;
			// The rankDescription array is built by hand. Each entry is JSON-escaped, quoted and
			// placed on its own line at indent level 3.
			string text6 = RDEditorUtils.OpenArray("rankDescription", false);
			RDEditorUtils.IndentationLevel = 3;
			for (int i = 0; i < rankDescription.Length; i++)
			{
				// Every entry except the last gets a trailing comma.
				string text7 = ((i != rankDescription.Length - 1) ? "," : "");
				text6 = text6 + RDEditorUtils.Indentation + "\"" + RDEditorUtils.EscapeTextForJSON(rankDescription[i]) + "\"" + text7 + newLine;
			}
			// The level goes back to 2 before CloseArray so the closing bracket lines up with the
			// array key. It then drops to 1 for whatever is encoded after these settings.
			RDEditorUtils.IndentationLevel = 2;
			text6 += RDEditorUtils.CloseArray(true);
			RDEditorUtils.IndentationLevel = 1;
			// Fields are written in this order: the main block, then customClass, inkFile,
			// multiplayerAppearance, levelVolume, rankMaxMistakes, mods and rankDescription.
			return text + empty + empty2 + text2 + text3 + text4 + text5 + text6;
		}

		public float[] rankLowerBounds
		{
			get
			{
				// Builds six bounds, one per rankDescription entry. The first slot is
				// float.MaxValue, the four mistake thresholds follow in order, and the last slot
				// is 0. For rankMaxMistakes {20,15,10,5} this gives {MaxValue,20,15,10,5,0}. It
				// needs at least four thresholds, or it throws IndexOutOfRangeException.
				return new float[6]
				{
					float.MaxValue,
					rankMaxMistakes[0],
					rankMaxMistakes[1],
					rankMaxMistakes[2],
					rankMaxMistakes[3],
					0f
				};
			}
		}
	}
}
