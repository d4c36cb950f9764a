/*
 * Holds the game's process-wide switches, view constants and lookup tables. The field initializers
 * and the static constructor run once, on the first use of GC: the two offset and margin flags are
 * read from Persistence at that moment, and levelMetadata is filled with the built-in levels.
 * levelEventsInfo and conditionalsInfo start as null caches; each is built by a reflection scan of
 * this assembly on its first read and kept for the rest of the run. Looking up a level that the
 * constructor did not register with the levelMetadata indexer throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RDLevelEditor;

// The game's global state and tables. (Its name shadows System.GC in the game's files, as they expect.)
public static class GC
{
	public static bool twoPlayerMode;
	public static bool gameHasFocus = true;
	public static readonly bool editorBuild = false;
	public static readonly bool onBetaBranch = false;
	public static bool allowDoubleSpeed = true;
	public static bool d_auto7th;
	public static readonly bool d_separateP2Calibration = true;
	/// <summary>
	/// Read once, at type initialization; a later Persistence.SetErrorMargins does not change this
	/// field by itself.
	/// </summary>
	public static bool d_showMarginsNumerically = Persistence.GetErrorMargins();
	/// <summary>
	/// Also read once, at type initialization, from the frameOffsets setting.
	/// </summary>
	public static bool showAbsoluteOffsets = Persistence.GetFrameOffsets();
	public static readonly bool customLevelSelect_streamMP3Loading = true;
	public static readonly bool levelEditor_streamMP3Loading = true;

	// Rooms render at this many texture pixels per game pixel.
	public const int RoomRenderTextureScale = 2;
	// Horizontal middle of the 352 pixel wide game view.
	public const float StripCenterX = 176f;
	/// <summary>
	/// Unity layer numbers (0 to 31) for the HUD and the infinite zoom.
	/// </summary>
	public const int GameHUDLayer = 5;
	public const int InfiniteZoomLayer = 8;

	// Stereo position of player 1 and 2 sounds in two-player mode, from the 2P panning setting.
	public static float PanP1 => -Persistence.GetPanningStrength2P() * 0.01f;
	/// <summary>
	/// Both read the setting on every access, so a change applies at once: with the default 80,
	/// PanP1 is -0.8 (left) and PanP2 is 0.8.
	/// </summary>
	public static float PanP2 => Persistence.GetPanningStrength2P() * 0.01f;

	/// <summary>
	/// Extensions without the dot, in lower case; sprite files accept a json description or an
	/// image.
	/// </summary>
	public static readonly string[] SupportedImageFiles = { "png", "jpg", "jpeg" };
	public static readonly string[] SupportedAudioFiles = { "ogg", "mp3", "wav", "aiff", "aif" };
	public static readonly string[] SupportedJSONFiles = { "json" };
	public static readonly string[] SupportedSpriteFiles = { "json", "png", "jpg", "jpeg" };

	public static string GetCountingSoundFilename(CountingVoiceSource source, bool oneshotRow)
	{
		// On a oneshot row the JyiCount source is swapped for JyiCountEnglish; every other source
		// passes through unchanged.
		if (oneshotRow && source == CountingVoiceSource.JyiCount) source = CountingVoiceSource.JyiCountEnglish;
		// The file name is the enum name with snd in front, e.g. sndJyiCountEnglish.
		return "snd" + source;
	}

	/// <summary>
	/// Only these five characters have a default; reading any other character with the indexer
	/// throws KeyNotFoundException.
	/// </summary>
	public static readonly Dictionary<Character, string> defaultCharacterPulseSounds = new Dictionary<Character, string>
	{
		[Character.Samurai] = "sndShaker", [Character.SamuraiBoss] = "sndShaker", [Character.Paige] = "sndShakerHi",
		[Character.Ian] = "sndShaker", [Character.Otto] = "sndShakerHi",
	};

	// Level select expressions of a level's character: locked, not passed, passed, perfect.
	public static readonly Dictionary<Character, CharacterExpressionGroup> characterExpressions =
		((Character[])Enum.GetValues(typeof(Character))).Distinct().ToDictionary(c => c, c => new CharacterExpressionGroup());

	/// <summary>
	/// Null until the matching property is first read, then hold the built table.
	/// </summary>
	private static Dictionary<LevelEventType, LevelEventInfo> _levelEventsInfo;
	private static Dictionary<string, ConditionalInfo> _conditionalsInfo;

	// Every LevelEvent_* class carrying a LevelEventInfoAttribute, by its event type.
	public static Dictionary<LevelEventType, LevelEventInfo> levelEventsInfo
	{
		get
		{
			if (_levelEventsInfo != null) return _levelEventsInfo;
			var table = new Dictionary<LevelEventType, LevelEventInfo>();
			foreach (Type type in GameTypes("LevelEvent_", typeof(LevelEvent_Base)))
			{
				// inherit false: the attribute must sit on the class itself, not on a base class.
				var attribute = type.GetCustomAttribute<LevelEventInfoAttribute>(false);
				// The class name after the prefix must parse as a LevelEventType (LevelEvent_Foo
				// needs a member Foo); a class without the attribute or with no matching member is
				// left out, and a second class with the same type overwrites the first.
				if (attribute != null && Enum.TryParse(type.Name.Substring("LevelEvent_".Length), out LevelEventType eventType))
					table[eventType] = new LevelEventInfo(type, attribute);
			}
			// The cache is assigned as it is returned, so the scan runs once; an empty table is
			// cached too.
			return _levelEventsInfo = table;
		}
	}

	// Every Conditional_* class carrying a ConditionalInfoAttribute, by its name without the prefix.
	public static Dictionary<string, ConditionalInfo> conditionalsInfo
	{
		get
		{
			if (_conditionalsInfo != null) return _conditionalsInfo;
			var table = new Dictionary<string, ConditionalInfo>();
			foreach (Type type in GameTypes("Conditional_", typeof(Conditional)))
			{
				var attribute = type.GetCustomAttribute<ConditionalInfoAttribute>(false);
				// The key is the bare suffix, with no enum check; a second class with the same
				// suffix overwrites the first.
				if (attribute != null) table[type.Name.Substring("Conditional_".Length)] = new ConditionalInfo(type, attribute);
			}
			return _conditionalsInfo = table;
		}
	}

	/// <summary>
	/// Only this assembly is scanned; a type qualifies when its name starts with the prefix, it is
	/// not abstract and it is or derives from the base type.
	/// </summary>
	private static IEnumerable<Type> GameTypes(string prefix, Type baseType) =>
		typeof(GC).Assembly.GetTypes().Where(t => t.Name.StartsWith(prefix) && !t.IsAbstract && baseType.IsAssignableFrom(t));

	// What level select, the rank screen and the booth menu know of each built-in level.
	public static readonly Dictionary<Level, LevelMetadata> levelMetadata = new Dictionary<Level, LevelMetadata>();

	static GC()
	{
		// Registers one level; calling it twice for the same level keeps the later entry.
		void Add(Level level, string id, LevelType type, params Character[] characters)
		{
			// A level listed without characters gets the single entry None.
			if (characters.Length == 0) characters = new[] { Character.None };
			// portraits and characters are the same array, so changing an element through one also
			// changes the other.
			levelMetadata[level] = new LevelMetadata { id = id, type = type, characters = characters, portraits = characters };
		}
		// Short names keep each registration on one line.
		const LevelType R = LevelType.Regular, B = LevelType.Boss, I = LevelType.Intermission;
		Add(Level.Intro, "0-0", LevelType.Intro, Character.Ian);
		Add(Level.OrientalTechno, "1-1", R, Character.Samurai);
		Add(Level.Intimate, "1-2", R, Character.Paige);
		Add(Level.OrientalInsomniac, "1-X", B, Character.SamuraiBoss);
		Add(Level.Lofi, "2-1", R);
		Add(Level.SVT, "2-2", R);
		Add(Level.Smokin, "2-3", R, Character.SmokinBarista);
		Add(Level.SongOfTheSea, "2-4", R);
		Add(Level.Boss2, "2-X", B);
		// Registration order does not matter for lookups: BeansHopper sits among chapter 2 here
		// though the enum numbers it with the bonus levels.
		Add(Level.BeansHopper, "2-B1", R, Character.Beans);
		Add(Level.Garden, "3-1", R, Character.DancingCouple);
		Add(Level.Classy, "3-2", R);
		Add(Level.DistantDuet, "3-3", R);
		Add(Level.Lesmis, "3-X", B, Character.MrStevenson, Character.MrsStevenson);
		Add(Level.Heldbeats, "4-1", R);
		Add(Level.Invisible, "4-2", R);
		Add(Level.Steinway, "4-3", R);
		Add(Level.KnowYou, "4-4", R);
		Add(Level.InsomniacHard, "4-X", B, Character.SamuraiBoss);
		Add(Level.IntermissionFlare, "X-F", I);
		Add(Level.LuckyBreak, "5-1", R);
		Add(Level.Freezeshot, "5-2", R);
		Add(Level.AthleteTherapy, "5-3", R, Character.Athlete);
		Add(Level.AthleteFinale, "5-X", B, Character.Athlete);
		Add(Level.RhythmWeightlifter, "5-B1", R, Character.Weightlifter);
		Add(Level.HaileyDuet, "6-1", R);
		Add(Level.EdegaRave, "6-2", R, Character.Edega);
		Add(Level.PaigesReckoning, "6-X", B, Character.Paige);
		Add(Level.Blurred, "7-1", R);
		Add(Level.Bitterness, "7-2", R);
		Add(Level.Montage, "7-X", B);
		Add(Level.Montage2, "7-X2", B);
		Add(Level.CareLess, "2-1N", R);
		Add(Level.Murmurs, "2-4N", R);
		// A night-shift id typed as an intermission.
		Add(Level.StevensonsTango, "5-3N", I, Character.MrStevensonTango);
		Add(Level.FreezeshotH, "5-2N", R);
		Add(Level.HelpingHands, "X-0", I);
		Add(Level.ArtExercise, "X-1", I);
		Add(Level.Unreachable, "X-2", R);
		Add(Level.MeetAndTweet, "X-MAT", R);
		Add(Level.SparkLine, "X-KOB", R);
		Add(Level.Unbeatable, "X-WOT", R);
		Add(Level.VividStasis, "X-FTS", R);
		Add(Level.Beatblock, "X-PBC", R);
		Add(Level.BlackestLuxuryCar, "MD-1", R);
		Add(Level.TapeStopNight, "MD-2", R);
		Add(Level.The90sDecision, "MD-3", R);
		Add(Level.GongXi, "B-1", R);
		Add(Level.Halloween, "B-2", R);
		// Custom and the variants after it in the enum are not registered and so have no entry.
		Add(Level.OpeningCreds, "0-C", LevelType.Cutscene);
	}
}
