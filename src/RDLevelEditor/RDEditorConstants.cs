/*
 * Collects the level editor's fixed data in one static class: the format version and its display
 * string, text keys and name prefixes, small integer limits, and tables of the themes, characters,
 * sounds, eases, narration categories, palette colours and event types the editor offers. Every
 * member is static and set by field initializers when the type is first touched, so no method or
 * call order is involved. Most tables are readonly fields, which stops the reference from being
 * replaced but not writes into the arrays or dictionaries. Several fields are plain static and can
 * be reassigned outright, and five dictionaries start empty and are never filled here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using DG.Tweening;
using RDTools;


namespace RDLevelEditor
{
    /// <summary>
    /// Has no instance state and no methods; the nested VFXInfo struct at the end is the only type
    /// defined inside, and it serves as the value type of VFXInfos.
    /// </summary>
    public static class RDEditorConstants
    {
        /// <summary>
        /// Being const, the value is fixed at build time in every place that names it;
        /// DisplayVersion below is built from it.
        /// </summary>
        public const int CurrentVersion = 67;
        /// <summary>
        /// string.Format puts the version after the letter r, so 67 gives "r67"; this runs once
        /// during static initialisation, and since CurrentVersion is const the two cannot disagree
        /// at run time.
        /// </summary>
        public static readonly string DisplayVersion = string.Format("r{0}", CurrentVersion);

        /// <summary>
        /// Encoding.UTF8 is a UTF8Encoding whose preamble is the byte order mark, so any writer
        /// that emits the encoding's preamble starts the file with those bytes.
        /// </summary>
        public static readonly Encoding DefaultLevelEncoding = Encoding.UTF8;

        /// <summary>
        /// Begins with InternalSoundPrefix ("snd"), so a prefix test against that constant matches
        /// this default name.
        /// </summary>
        public const string DefaultPlaySongFilename = "sndOrientalTechno";
        /// <summary>
        /// Key strings like this one are matched exactly as written, so changing a value, rather
        /// than the constant's name, changes what every caller reads or writes under it.
        /// </summary>
        public const string SettingsKey = "settings";

        /// <summary>
        /// The six collection keys that follow all hold distinct values; two equal values would
        /// make their collections collide under one key.
        /// </summary>
        public const string RowsKey = "rows";
        public const string DecorationsKey = "decorations";
        public const string EventsKey = "events";
        public const string ConditionalsKey = "conditionals";
        public const string BookmarksKey = "bookmarks";
        public const string ColorPaletteKey = "colorPalette";

        public const string EventsTypeKey = "type";

        public const string BorderKey = "border";
        public const string BorderColorKey = "borderColor";
        /// <summary>
        /// The Legacy-named opacity keys sit beside the colour keys for border and tint; only the
        /// constant names carry that prefix, the string values do not, so the values alone matter
        /// to any lookup.
        /// </summary>
        public const string LegacyBorderOpacityKey = "borderOpacity";
        public const string TintKey = "tint";
        public const string TintColorKey = "tintColor";
        public const string LegacyTintOpacityKey = "tintOpacity";

        /// <summary>
        /// Equals the namespace "RDLevelEditor." followed by LevelEventClassName, so the two must
        /// be edited together; appending PlaySong, for example, gives
        /// "RDLevelEditor.LevelEvent_PlaySong".
        /// </summary>
        public const string LevelEventClassFullName = "RDLevelEditor.LevelEvent_";
        public const string LevelEventClassName = "LevelEvent_";
        /// <summary>
        /// Unlike the event class and inspector panel prefixes, this one has no namespace-qualified
        /// companion constant.
        /// </summary>
        public const string LevelEventControlPrefix = "LevelEventControl_";
        /// <summary>
        /// Same pattern as LevelEventClassFullName: "RDLevelEditor." plus InspectorPanelPrefix
        /// below, so a change to either string must be mirrored in the other.
        /// </summary>
        public const string InspectorPanelClassPrefix = "RDLevelEditor.InspectorPanel_";
        public const string InspectorPanelPrefix = "InspectorPanel_";

        /// <summary>
        /// Ends with a dot, so concatenating a name yields a dotted key; "editor." + "title" gives
        /// "editor.title".
        /// </summary>
        public const string EditorStringsKey = "editor.";

        /// <summary>
        /// This and DefaultHexColor are six-digit hex strings with no alpha pair, unlike
        /// DefaultHexColorWithAlpha and the palette entries, which carry eight digits.
        /// </summary>
        public const string WhiteHexColor = "ffffff";
        public const string DefaultHexColor = "000000";
        /// <summary>
        /// The eight-digit form whose last pair is "00"; it is also the final entry of
        /// defaultColorPalette and the only palette entry not ending in "ff".
        /// </summary>
        public const string DefaultHexColorWithAlpha = "00000000";

        public const string NoKillOnReloadId = "noKillOnReload";

        /// <summary>
        /// These counts are separate constants that happen to share the value 4, so changing one
        /// leaves the others as they are; windowColors holds exactly WindowCount entries.
        /// </summary>
        public const int MaxRowsPerPage = 4;
        public const int RoomCount = 4;
        public const int WindowCount = 4;
        /// <summary>
        /// Equal to RoomCount, so read as a zero-based index it sits one past the last of the room
        /// slots 0 to 3 rather than on any of them.
        /// </summary>
        public const int OnTopIndex = 4;
        public const int PaletteBackground = 9;
        /// <summary>
        /// Matches the length of defaultColorPalette, which lists 21 hex strings; adding or
        /// removing a palette entry breaks that match unless this changes too.
        /// </summary>
        public const int ColorPaletteSize = 21;

        /// <summary>
        /// DefaultPlaySongFilename above begins with this prefix.
        /// </summary>
        public const string InternalSoundPrefix = "snd";

        /// <summary>
        /// HexToColor is called once during static initialisation; the field is static but not
        /// readonly, so any code can replace the colour for every reader.
        /// </summary>
        public static Color NeedsReloadColor = RXUtils.HexToColor("FFC660FF");
        /// <summary>
        /// Also a plain static that can be reassigned; Color is a struct, so a reader copying it
        /// into a local cannot change the shared value through that copy.
        /// </summary>
        public static Color NormalColor = Color.white;

        /// <summary>
        /// The minimum sits below the maximum, leaving a range of 10 (5 to 15); nothing here
        /// enforces that order, so keep min below max when editing either.
        /// </summary>
        public const float minPreviewSongTimeLength = 5f;
        public const float maxPreviewSongTimeLength = 15f;

        /// <summary>
        /// These five dictionaries are created empty and nothing in this class adds to them;
        /// reading a missing key through the indexer throws KeyNotFoundException, so TryGetValue or
        /// ContainsKey is needed until entries exist.
        /// </summary>
        public static Dictionary<Tab, List<LevelEventType>> levelEventTabs = new Dictionary<Tab, List<LevelEventType>>();
        public static Dictionary<Tab, List<LevelEventType>> hiddenEvents = new Dictionary<Tab, List<LevelEventType>>();
        public static Dictionary<Tab, List<LevelEventType>> advancedEvents = new Dictionary<Tab, List<LevelEventType>>();
        /// <summary>
        /// Keyed by Tab like the three dictionaries above, but its lists hold RDEditorKeycode
        /// values rather than event types.
        /// </summary>
        public static Dictionary<Tab, List<RDEditorKeycode>> eventKeyCodes = new Dictionary<Tab, List<RDEditorKeycode>>();
        /// <summary>
        /// Maps one GameSoundType to an array of GameSoundType values; it starts empty like the
        /// others.
        /// </summary>
        public static Dictionary<GameSoundType, GameSoundType[]> gameSoundGroups = new Dictionary<GameSoundType, GameSoundType[]>();

        /// <summary>
        /// Every entry sets roomsUsage to ManyRooms or ManyRoomsAndOnTop, and each flag left out
        /// keeps the struct default false. Every entry with hasIntensity also sets hasEase, while
        /// TileN, CustomScreenScroll and Pixelate set hasEase without hasIntensity. Each entry with
        /// hasColor supplies a defaultColor; all others leave it null. The collection initializer
        /// calls Add, so a repeated key would throw while the class initialises.
        /// </summary>
        public static readonly Dictionary<RDThemeFX, VFXInfo> VFXInfos = new Dictionary<RDThemeFX, VFXInfo>()
        {
        	{ RDThemeFX.Vignette, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.VignetteFlicker, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.CutsceneMode, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.WavyRows, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true, hasSpeed = true } },
        	{ RDThemeFX.LightStripVert, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.SilhouettesOnHBeat, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.ColourfulShockwaves, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.BassDropOnHit, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.ShakeOnHeartBeat, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.ShakeOnHit, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.NumbersAbovePulses, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.FallingPetals, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.FallingPetalsInstant, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.FallingPetalsSnow, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.FallingLeaves, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.Rain, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.Snow, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.Blizzard, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.Embers, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true, hasColor = true, defaultColor = new Color32(208, 73, 73, 255) } },
        	{ RDThemeFX.Matrix, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.Diamonds, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true, hasColor = true, defaultColor = Color.white } },
        	{ RDThemeFX.Confetti, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.ConfettiBurst, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.Balloons, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.VHS, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.VHSRewind, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.Scanlines, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.Aberration, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.JPEG, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.Grain, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.Blur, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.RadialBlur, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasXY = true, hasEase = true } },
        	{ RDThemeFX.Fisheye, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.HallOfMirrors, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop } },
        	{ RDThemeFX.TileN, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop, hasEase = true, hasXY = true } },
        	{ RDThemeFX.CustomScreenScroll, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop, hasEase = true, hasXYSpeed = true } },
        	{ RDThemeFX.ScreenWaves, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.HeatDistortion, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.Pixelate, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasXY = true, hasEase = true } },
        	{ RDThemeFX.Mosaic, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.GlassShatter, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.GlitchObstruction, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop } },
        	{ RDThemeFX.Noise, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop } },
        	{ RDThemeFX.HueShift, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.Brightness, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.Contrast, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.Saturation, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop, hasIntensity = true, hasEase = true } },
        	{ RDThemeFX.BlackAndWhite, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop } },
        	{ RDThemeFX.Sepia, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop } },
        	{ RDThemeFX.Bloom, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true, hasColor = true, hasThreshold = true, defaultColor = Color.white } },
        	{ RDThemeFX.OrangeBloom, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.BlueBloom, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.Funk, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms } },
        	{ RDThemeFX.Drawing, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true, hasSpeed = true, hasColor = true, defaultColor = Color.black } },
        	{ RDThemeFX.Dots, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true }},
        	{ RDThemeFX.EyesBig, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasXYSpeed = true, hasEase = true, hasColor = true, defaultColor = Color.white } },
        	{ RDThemeFX.EyesSmall, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasXYSpeed = true, hasEase = true, hasColor = true, defaultColor = Color.white } },
        	{ RDThemeFX.Tutorial, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, hasIntensity = true, hasEase = true, hasColor = true, defaultColor = Color.white } },
        	// Legacy effects below this point
        	{ RDThemeFX.Tile2, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop, legacy = true } },
        	{ RDThemeFX.Tile3, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop, legacy = true } },
        	{ RDThemeFX.Tile4, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop, legacy = true } },
        	{ RDThemeFX.ScreenScrollX, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, legacy = true } },
        	{ RDThemeFX.ScreenScroll, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, legacy = true } },
        	{ RDThemeFX.ScreenScrollSansVHS, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, legacy = true } },
        	{ RDThemeFX.ScreenScrollXSansVHS, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, legacy = true } },
        	{ RDThemeFX.RowGlowWhite, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, legacy = true } },
        	{ RDThemeFX.RowOutline, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, legacy = true } },
        	{ RDThemeFX.RowShadow, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, legacy = true } },
        	{ RDThemeFX.RowAllWhite, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, legacy = true } },
        	{ RDThemeFX.RowSilhouetteGlow, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, legacy = true } },
        	{ RDThemeFX.RowPlain, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, legacy = true } },
        	{ RDThemeFX.Blackout, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, legacy = true } },
        	{ RDThemeFX.MiawMiaw, new VFXInfo { roomsUsage = RoomsUsage.ManyRooms, legacy = true } },
        	{ RDThemeFX.DisableAll, new VFXInfo { roomsUsage = RoomsUsage.ManyRoomsAndOnTop } },
        };

        /// <summary>
        /// Starts with RDTheme.None. Every theme in LegacyThemes also appears here, as does each
        /// key of ThemeVariants and of EditorThemeBounds; being readonly only fixes the array
        /// reference, so elements can still be overwritten.
        /// </summary>
        public static readonly RDTheme[] FunctionalThemes = new[]
        {
            RDTheme.None,
            RDTheme.Intimate,
            RDTheme.IntimateSimple,
            RDTheme.InsomniacDay,
            RDTheme.InsomniacNight,
            RDTheme.Matrix,
            RDTheme.NeonMuseum,
            RDTheme.CrossesStraight,
            RDTheme.CrossesFalling,
            RDTheme.CubesFalling,
            RDTheme.CubesFallingNiceBlue,
            RDTheme.OrientalTechno,
            RDTheme.OrientalTechnoClosed,
            RDTheme.Kaleidoscope,
            RDTheme.PoliticiansRally,
            RDTheme.Rooftop,
            RDTheme.RooftopSummer,
            RDTheme.RooftopAutumn,
            RDTheme.BackAlley,
            RDTheme.Sky,
            RDTheme.NightSky,
            RDTheme.HallOfMirrors,
            RDTheme.CoffeeShop,
            RDTheme.CoffeeShopNight,
            RDTheme.Garden,
            RDTheme.GardenNight,
            RDTheme.TrainDay,
            RDTheme.TrainNight,
            RDTheme.DesertDay,
            RDTheme.DesertNight,
            RDTheme.HospitalWard,
            RDTheme.HospitalWardNight,
            RDTheme.PaigeOffice,
            RDTheme.Basement,
            RDTheme.ColeWardNight,
            RDTheme.ColeWardSunrise,
            RDTheme.BoyWard,
            RDTheme.GirlWard,
            RDTheme.Skyline,
            RDTheme.SkylineBlue,
            RDTheme.FloatingHeart,
            RDTheme.FloatingHeartWithCubes,
            RDTheme.FloatingHeartBroken,
            RDTheme.FloatingHeartBrokenWithCubes,
            RDTheme.ZenGarden,
            RDTheme.Space,
            RDTheme.Vaporwave,
            RDTheme.RollerDisco,
            RDTheme.Stadium,
            RDTheme.StadiumStormy,
            RDTheme.AthleteWard,
            RDTheme.AthleteWardNight,
            RDTheme.ProceduralTree,
            RDTheme.RecordsRoom,
            RDTheme.Airport,
            RDTheme.AbandonedWard,
        };
        /// <summary>
        /// A 19-entry subset of FunctionalThemes, none of them a ThemeVariants key. Its length
        /// equals the sum of (count minus one) over ThemeVariants: seventeen keys with 2 add 17 and
        /// Rooftop with 3 adds 2, giving 19.
        /// </summary>
        public static readonly RDTheme[] LegacyThemes = new[]
        {
            RDTheme.IntimateSimple,
            RDTheme.InsomniacNight,
            RDTheme.CrossesFalling,
            RDTheme.CubesFallingNiceBlue,
            RDTheme.RooftopSummer,
            RDTheme.RooftopAutumn,
            RDTheme.NightSky,
            RDTheme.CoffeeShopNight,
            RDTheme.GardenNight,
            RDTheme.TrainNight,
            RDTheme.DesertNight,
            RDTheme.HospitalWardNight,
            RDTheme.ColeWardSunrise,
            RDTheme.SkylineBlue,
            RDTheme.FloatingHeartWithCubes,
            RDTheme.FloatingHeartBrokenWithCubes,
            RDTheme.StadiumStormy,
            RDTheme.AthleteWardNight,
            RDTheme.OrientalTechnoClosed,
        };
        /// <summary>
        /// Each key is a FunctionalThemes entry outside LegacyThemes; Rooftop is the only key with
        /// 3, matching the two Rooftop-named legacy themes, RooftopSummer and RooftopAutumn. Themes
        /// with no key here have no count, so lookups need TryGetValue.
        /// </summary>
        public static readonly Dictionary<RDTheme, int> ThemeVariants = new Dictionary<RDTheme, int>
        {
            { RDTheme.Intimate, 2 },
            { RDTheme.OrientalTechno, 2 },
            { RDTheme.InsomniacDay, 2 },
            { RDTheme.CrossesStraight, 2 },
            { RDTheme.CubesFalling, 2 },
            { RDTheme.Rooftop, 3 },
            { RDTheme.Sky, 2 },
            { RDTheme.CoffeeShop, 2 },
            { RDTheme.Garden, 2 },
            { RDTheme.TrainDay, 2 },
            { RDTheme.DesertDay, 2 },
            { RDTheme.HospitalWard, 2 },
            { RDTheme.ColeWardNight, 2 },
            { RDTheme.Skyline, 2 },
            { RDTheme.FloatingHeart, 2 },
            { RDTheme.FloatingHeartBroken, 2 },
            { RDTheme.Stadium, 2 },
            { RDTheme.AthleteWard, 2 },
        };
        /// <summary>
        /// Only 13 themes have an entry, so the indexer throws KeyNotFoundException for any other.
        /// In every entry x is no greater than y: RollerDisco has -1000 and 1000, RecordsRoom ends
        /// at 0 and AthleteWard starts at 0. TrainNight, DesertNight and AthleteWardNight repeat
        /// the values of TrainDay, DesertDay and AthleteWard.
        /// </summary>
        public static readonly Dictionary<RDTheme, Vector2> EditorThemeBounds = new Dictionary<RDTheme, Vector2>()
        {
            { RDTheme.TrainDay, new Vector2(-528, 176) },
            { RDTheme.TrainNight, new Vector2(-528, 176) },
            { RDTheme.DesertDay, new Vector2(-528, 176) },
            { RDTheme.DesertNight, new Vector2(-528, 176) },
            { RDTheme.HospitalWard, new Vector2(-490, 1172) },
            { RDTheme.PaigeOffice, new Vector2(-358, 42) },
            { RDTheme.Basement, new Vector2(-32, 320) },
            { RDTheme.RollerDisco, new Vector2(-1000, 1000) },
            { RDTheme.AthleteWard, new Vector2(0, 732) },
            { RDTheme.AthleteWardNight, new Vector2(0, 732) },
            { RDTheme.Airport, new Vector2(0, 248) },
            { RDTheme.RecordsRoom, new Vector2(-475, 0) },
            { RDTheme.AbandonedWard, new Vector2(-42, 706) }
        };


        /// <summary>
        /// Every entry of AvailableRandomCharacters is in this list, while none of
        /// UnsafeEditorCharacters, AvailableSpriteCharacters or the mapped values of
        /// AvailableDialogueCharacters are.
        /// </summary>
        public static readonly Character[] AvailableCharacters = new[]
        {
            Character.Samurai,
            Character.Boy,
            Character.Girl,
            Character.SamuraiBoss,
            Character.Farmer,
            Character.Paige,
            Character.HoodieBoy,
            Character.SmokinBarista,
            Character.Politician,
            Character.MrStevenson,
            Character.MrsStevenson,
            Character.Miner,
            Character.Athlete,
            Character.Mark,
            Character.Cockatiel,
            Character.Parrot,
            Character.Owl,
            Character.Oriole,
            Character.Lucia,
            Character.Bodybuilder,
            Character.Barista,
            Character.SamuraiBlue,
            Character.SamuraiYellow,
            Character.SamuraiGreen,
            Character.SamuraiBaseball,
            Character.SamuraiPirate,
            Character.BoyTangzhuang,
            Character.BoyRaya,
            Character.GirlCNY,
            Character.SamuraiBossAlt,
            Character.HoodieBoyBlue,
            Character.MrStevensonTango,
            Character.MrsStevensonTango,
            Character.AthleteAlt,
            Character.Beat,
            Character.Quaver,
            Character.Clef,
            Character.Treble,
            Character.Rin,
            Character.Buro,
            Character.Marija,
            Character.Wren,
            Character.Canary,
            Character.Saturday,
            Character.Allison,
            Character.Sophia,
            Character.Lune,
            Character.Cranky,
        };
        /// <summary>
        /// A 19-entry subset of AvailableCharacters in a different order; it leaves out entries
        /// such as SamuraiBlue, Beat and Cranky.
        /// </summary>
        public static readonly Character[] AvailableRandomCharacters = new[]
        {
            Character.Samurai,
            Character.Boy,
            Character.Girl,
            Character.SamuraiBoss,
            Character.HoodieBoy,
            Character.Paige,
            Character.Politician,
            Character.Miner,
            Character.Farmer,
            Character.MrStevenson,
            Character.MrsStevenson,
            Character.SmokinBarista,
            Character.Cockatiel,
            Character.Parrot,
            Character.Owl,
            Character.Oriole,
            Character.Lucia,
            Character.Athlete,
            Character.Mark,
        };
        /// <summary>
        /// Only Paige and Barista have entries, so other characters need TryGetValue or
        /// ContainsKey. Both keys are in AvailableCharacters, while none of the six mapped
        /// characters are; Ian and Edega also appear in AvailableCPUCharacters.
        /// </summary>
        public static readonly Dictionary<Character, Character[]> AvailableDialogueCharacters = new Dictionary<Character, Character[]>()
        {
            {
                Character.Paige,
                new[]
                {
                    Character.Ian,
                    Character.Edega
                }
            },
            {
                Character.Barista,
                new[]
                {
                    Character.Janitor,
                    Character.RhythmSecurity,
                    Character.RhythmNurse,
                    Character.RhythmJanitor
                }
            }
        };
        /// <summary>
        /// Shares no entry with AvailableCharacters or AvailableCPUCharacters.
        /// </summary>
        public static readonly Character[] AvailableSpriteCharacters = new[]
        {
            Character.DancingCouple,
            Character.NicoleMints,
            Character.NicoleCigs,
            Character.NicoleCoffee,
            Character.ColeGuitar,
            Character.ColeSynth,
            Character.Controller,
            Character.LuckyBaseball,
            Character.LuckyJersey,
            Character.LuckyIce,
            Character.LuckyBag,
            Character.BookEdega,
            Character.BookEye,
            Character.BookDiary
        };
        /// <summary>
        /// Otto and BlankCPU also appear in UnsafeEditorCharacters, and Paige also appears in
        /// AvailableCharacters and as a key of AvailableDialogueCharacters.
        /// </summary>
        public static readonly Character[] AvailableCPUCharacters = new[]
        {
            Character.Otto,
            Character.Ian,
            Character.Paige,
            Character.Edega,
            Character.BlankCPU
        };
        /// <summary>
        /// Shares no entry with AvailableCharacters and overlaps AvailableCPUCharacters only in
        /// Otto and BlankCPU.
        /// </summary>
        public static readonly Character[] UnsafeEditorCharacters = new[]
        {
            Character.Otto,
            Character.Custom,
            Character.Player,
            Character.BlankCPU,
            Character.New,
            Character.Weightlifter
        };

        /// <summary>
        /// SoundEffect.None is the second entry, index 1, after Shaker at index 0; code that
        /// iterates or indexes this array meets None like any other value.
        /// </summary>
        public static readonly SoundEffect[] BeatSounds = new[]
        {
            SoundEffect.Shaker,
            SoundEffect.None,
            SoundEffect.ShakerHi,
            SoundEffect.Stick,
            SoundEffect.StickOld,
            SoundEffect.Sidestick,
            SoundEffect.Punch,
            SoundEffect.Ride2,
            SoundEffect.Kick,
            SoundEffect.KickChroma,
            SoundEffect.KickClean,
            SoundEffect.KickTight,
            SoundEffect.KickHouse,
            SoundEffect.KickRupture,
            SoundEffect.KickEcho,
            SoundEffect.Hammer,
            SoundEffect.Jumpsnare,
            SoundEffect.Chuck,
            SoundEffect.ClosedHat,
            SoundEffect.HatTight,
            SoundEffect.HatHouse,
            SoundEffect.Sizzle,
            SoundEffect.ClavesLow,
            SoundEffect.ClavesHigh,
            SoundEffect.TomLowE,
            SoundEffect.TomMidG,
            SoundEffect.TomMidB,
            SoundEffect.TomHighD,
            SoundEffect.WoodblockHigh,
            SoundEffect.WoodblockLow,
            SoundEffect.TriangleMute,
            SoundEffect.Cowbell,
            SoundEffect.TimbaleHigh,
            SoundEffect.TimbaleLow
        };
        /// <summary>
        /// Shares no entry with BeatSounds or any of the clap arrays, and contains no
        /// SoundEffect.None.
        /// </summary>
        public static readonly SoundEffect[] PlaySounds = new[]
        {
            SoundEffect.MistakeSmall3,
            SoundEffect.MistakeBig,
            SoundEffect.InsomniacVirusCue,
            SoundEffect.Switch,
            SoundEffect.Vibraslap,
            SoundEffect.Squareshot,
            SoundEffect.Triangleshot1,
            SoundEffect.Triangleshot2,
            SoundEffect.Triangleshot3,
            SoundEffect.Triangleshot4,
            SoundEffect.FreezeshotTick,
            SoundEffect.FreezeshotCymbal,
            SoundEffect.BurnshotCymbal,
            SoundEffect.HoldshotCue,
            SoundEffect.HoldshotClapShortEnd,
            SoundEffect.HoldshotClapLongEnd,
            SoundEffect.OttoActivate,
            SoundEffect.OttoDeactivate,
            SoundEffect.MetronomeClickLow,
            SoundEffect.MetronomeClickMid,
            SoundEffect.MetronomeClickHigh,
            SoundEffect.SyncoModifierOn,
            SoundEffect.SyncoModifierOff,
            SoundEffect.SyncoFirstPulse,
            SoundEffect.SyncoPull,
            SoundEffect.SyncoRelease,
            SoundEffect.SyncopationBeepLow,
            SoundEffect.SyncopationBeepMid,
            SoundEffect.SyncopationBeepHigh,
            SoundEffect.RefereeLow,
            SoundEffect.RefereeShort,
            SoundEffect.RefereeHigh
        };
        /// <summary>
        /// Index-aligned with ClapSoundsP2: both hold seven entries and position i here pairs with
        /// position i there, for example index 0 ClapHit with ClapHitP2 and index 4 SnareAcoustic2
        /// with SnareAcoustic4. Adding a sound to one array without the other breaks that
        /// alignment.
        /// </summary>
        public static readonly SoundEffect[] ClapSoundsP1 = new[]
        {
            SoundEffect.ClapHit,
            SoundEffect.ReverbClap,
            SoundEffect.ClapHitEcho,
            SoundEffect.ClapHitMassivePreEcho,
            SoundEffect.SnareAcoustic2,
            SoundEffect.SnareHouse,
            SoundEffect.SnareVapor
        };
        /// <summary>
        /// Same length and order as ClapSoundsP1; index 4 is the only pair whose names do not
        /// differ by a P2 suffix.
        /// </summary>
        public static readonly SoundEffect[] ClapSoundsP2 = new[]
        {
            SoundEffect.ClapHitP2,
            SoundEffect.ReverbClapP2,
            SoundEffect.ClapHitEchoP2,
            SoundEffect.ClapHitMassivePreEchoP2,
            SoundEffect.SnareAcoustic4,
            SoundEffect.SnareHouseP2,
            SoundEffect.SnareVaporP2
        };
        /// <summary>
        /// Holds a single entry, so it has no counterpart for indices 1 to 6 of the two player
        /// arrays.
        /// </summary>
        public static readonly SoundEffect[] ClapSoundsCPU = new[]
        {
            SoundEffect.ClapHitCPU
        };

        /// <summary>
        /// Five entries; as an array literal, its order is the order any code iterating it sees.
        /// </summary>
        public static readonly CustomSoundType[] CustomSoundTypes = new[]
        {
            CustomSoundType.CueSound,
            CustomSoundType.MusicSound,
            CustomSoundType.BeatSound,
            CustomSoundType.HitSound,
            CustomSoundType.OtherSound
        };

        /// <summary>
        /// Linear followed by ten ease families, each as In, Out and InOut, giving 1 + 10 × 3 = 31
        /// entries. Plain static, so the array reference can be replaced as well as its elements
        /// overwritten.
        /// </summary>
        public static Ease[] availableEases = new[]
        {
            Ease.Linear,
            Ease.InSine,
            Ease.OutSine,
            Ease.InOutSine,
            Ease.InQuad,
            Ease.OutQuad,
            Ease.InOutQuad,
            Ease.InCubic,
            Ease.OutCubic,
            Ease.InOutCubic,
            Ease.InQuart,
            Ease.OutQuart,
            Ease.InOutQuart,
            Ease.InQuint,
            Ease.OutQuint,
            Ease.InOutQuint,
            Ease.InExpo,
            Ease.OutExpo,
            Ease.InOutExpo,
            Ease.InCirc,
            Ease.OutCirc,
            Ease.InOutCirc,
            Ease.InElastic,
            Ease.OutElastic,
            Ease.InOutElastic,
            Ease.InBack,
            Ease.OutBack,
            Ease.InOutBack,
            Ease.InBounce,
            Ease.OutBounce,
            Ease.InOutBounce,
        };
        /// <summary>
        /// Matches availableEases in its first 31 entries and adds Ease.Unset at index 31, making
        /// 32; it is a separate array, so writes to one never reach the other.
        /// </summary>
        public static Ease[] availableEasesForShowRooms = new[]
        {
            Ease.Linear,
            Ease.InSine,
            Ease.OutSine,
            Ease.InOutSine,
            Ease.InQuad,
            Ease.OutQuad,
            Ease.InOutQuad,
            Ease.InCubic,
            Ease.OutCubic,
            Ease.InOutCubic,
            Ease.InQuart,
            Ease.OutQuart,
            Ease.InOutQuart,
            Ease.InQuint,
            Ease.OutQuint,
            Ease.InOutQuint,
            Ease.InExpo,
            Ease.OutExpo,
            Ease.InOutExpo,
            Ease.InCirc,
            Ease.OutCirc,
            Ease.InOutCirc,
            Ease.InElastic,
            Ease.OutElastic,
            Ease.InOutElastic,
            Ease.InBack,
            Ease.OutBack,
            Ease.InOutBack,
            Ease.InBounce,
            Ease.OutBounce,
            Ease.InOutBounce,
            Ease.Unset,
        };

        /// <summary>
        /// Four event types; the first three are exactly the EventCategory.Song list in
        /// eventCategories, and SetRowXs comes from the None category.
        /// </summary>
        public static readonly LevelEventType[] levelEventsThatUpdateTimeline = new[]
        {
            LevelEventType.PlaySong,
            LevelEventType.SetCrotchetsPerBar,
            LevelEventType.SetBeatsPerMinute,
            LevelEventType.SetRowXs,
        };
        /// <summary>
        /// Four categories in this order, so array position maps to category, for example index 2
        /// is Subtitles.
        /// </summary>
        public static readonly NarrationCategory[] availableNarrationCategories = new[]
        {
            NarrationCategory.Notification,
            NarrationCategory.Description,
            NarrationCategory.Subtitles,
            NarrationCategory.Instruction,
        };

        /// <summary>
        /// Twenty-one entries, matching ColorPaletteSize; the first twenty are eight-digit hex
        /// strings ending in "ff" and the last is DefaultHexColorWithAlpha ending in "00". Readonly
        /// only fixes the array reference, so assigning an element changes the default for every
        /// later reader.
        /// </summary>
        public static readonly string[] defaultColorPalette = new[]
        {
            "000000ff",
            "ffffffff",
            "7f7f7fff",
            "c3c3c3ff",
            "880015ff",
            "b97a57ff",
            "ff0000ff",
            "ffaec9ff",
            "ff7f27ff",
            "ffc90eff",
            "fff200ff",
            "efe4b0ff",
            "22b14cff",
            "b5e61dff",
            "00a2e8ff",
            "99d9eaff",
            "3f48ccff",
            "7092beff",
            "a349a4ff",
            "c8bfe7ff",
            DefaultHexColorWithAlpha,
        };

        /// <summary>
        /// Holds Otto, Ian, Paige, Edega and BlankCPU, the same entries in the same order as
        /// AvailableCPUCharacters, but as a separate array, so editing one leaves the other
        /// unchanged.
        /// </summary>
        public static readonly Character[] availableCPUCharacters = new[]
        {
            Character.Otto,
            Character.Ian,
            Character.Paige,
            Character.Edega,
            Character.BlankCPU
        };

        /// <summary>
        /// Four colours, equal to WindowCount; each six-digit hex string is parsed by
        /// RXUtils.HexToColor once, during static initialisation.
        /// </summary>
        public static readonly Color[] windowColors = new[]
        {
            RXUtils.HexToColor("FFBB00"),
            RXUtils.HexToColor("FF66BB"),
            RXUtils.HexToColor("33dd99"),
            RXUtils.HexToColor("8455e0"),
        };

        /// <summary>
        /// An event type can sit in more than one category: HideRow is in Gameplay and RowFX, and
        /// SetSpeed, Flash and CustomFlash are in both VisualFX and Environment. A reverse search
        /// from event type to category can therefore match several keys, and Dictionary enumeration
        /// order is unspecified, so which match comes first is not fixed. None holds types found
        /// under no other key. The field is plain static, so the whole dictionary can be swapped.
        /// </summary>
        public static Dictionary<EventCategory, LevelEventType[]> eventCategories = new Dictionary<EventCategory, LevelEventType[]>()
        {
            {
                EventCategory.Gameplay,
                new[]
                {
                    LevelEventType.HideRow,
                    LevelEventType.ChangePlayersRows,
                    LevelEventType.FinishLevel,
                    LevelEventType.ShowHands,
                    LevelEventType.SetHandOwner,
                    LevelEventType.SetHeartExplodeVolume,
                    LevelEventType.SetHeartExplodeInterval,
                    LevelEventType.SayReadyGetSetGo,
                    LevelEventType.SetCountingSound,
                    LevelEventType.SetPlayStyle
                }
            },
            {
                EventCategory.RowFX,
                new[]
                {
                LevelEventType.HideRow,
                    LevelEventType.MoveRow,
                    LevelEventType.ReorderRow,
                    LevelEventType.PlayExpression,
                    LevelEventType.ChangeCharacter,
                    LevelEventType.TintRows,
                    LevelEventType.SpinningRows,
                }
            },
            {
                EventCategory.CamFX,
                new[]
                {
                    LevelEventType.MoveCamera,
                    LevelEventType.ShakeScreenCustom,
                    LevelEventType.ShakeScreen,
                    LevelEventType.FlipScreen,
                    LevelEventType.PulseCamera,
                }
            },
            {
                EventCategory.VisualFX,
                new[]
                {
                    LevelEventType.SetVFXPreset,
                    LevelEventType.SetSpeed,
                    LevelEventType.Flash,
                    LevelEventType.CustomFlash,
                    LevelEventType.PaintHands,
                    LevelEventType.BassDrop,
                    LevelEventType.InvertColors,
                    LevelEventType.Stutter,
                    LevelEventType.NewWindowDance,
                    LevelEventType.WindowResize,
                }
            },
            {
                EventCategory.Environment,
                new[]
                {
                    LevelEventType.SetTheme,
                    LevelEventType.SetBackgroundColor,
                    LevelEventType.SetForeground,
                    LevelEventType.SetSpeed,
                    LevelEventType.Flash,
                    LevelEventType.CustomFlash,
                }
            },
            {
                EventCategory.Text,
                new[]
                {
                    LevelEventType.TextExplosion,
                    LevelEventType.ShowDialogue,
                    LevelEventType.ShowStatusSign,
                    LevelEventType.FloatingText
                }
            },
            {
                EventCategory.Utility,
                new[]
                {
                    LevelEventType.Comment,
                    LevelEventType.CallCustomMethod,
                    LevelEventType.TagAction,
                }
            },
            {
                EventCategory.Song,
                new[]
                {
                    LevelEventType.PlaySong,
                    LevelEventType.SetCrotchetsPerBar,
                    LevelEventType.SetBeatsPerMinute
                }
            },
            {
                EventCategory.Sounds,
                new LevelEventType[]
                {
                    LevelEventType.PlaySound,
                    LevelEventType.SetClapSounds,
                    LevelEventType.SetGameSound,
                    LevelEventType.SetBeatSound,
                    LevelEventType.ReadNarration,
                    LevelEventType.NarrateRowInfo
                }
            },
            {
                EventCategory.None,
                new[]
                {
                    LevelEventType.AddClassicBeat,
                    LevelEventType.AddFreeTimeBeat,
                    LevelEventType.AddOneshotBeat,
                    LevelEventType.PulseFreeTimeBeat,
                    LevelEventType.SetRowXs,
                    LevelEventType.SetOneshotWave,
                    // rooms
                    LevelEventType.FadeRoom,
                    LevelEventType.ShowRooms,
                    LevelEventType.SetRoomContentMode,
                    LevelEventType.SetRoomPerspective,
                    LevelEventType.ReorderRooms,
                    LevelEventType.MoveRoom,
                    LevelEventType.MaskRoom,
                    LevelEventType.Tile,
                    LevelEventType.Tint,
                    // sprites
                    LevelEventType.SetVisible,
                    LevelEventType.ReorderSprite,
                    LevelEventType.PlayAnimation,
                    LevelEventType.Move,
                    LevelEventType.Blend,
                }
            },
        };

        /// <summary>
        /// A mutable struct, so VFXInfos[fx] returns a copy; changing a field on that copy leaves
        /// the dictionary untouched until the modified value is assigned back under the same key.
        /// Fields not named in an initializer stay false, and defaultColor stays null.
        /// </summary>
        public struct VFXInfo
        {
            /// <summary>
            /// Every VFXInfos entry sets this explicitly, and only to ManyRooms or
            /// ManyRoomsAndOnTop.
            /// </summary>
            public RoomsUsage roomsUsage;
            public bool hasEase;
            /// <summary>
            /// Only Bloom sets this.
            /// </summary>
            public bool hasThreshold;
            public bool hasIntensity;
            public bool hasColor;
            /// <summary>
            /// Set for RadialBlur, TileN and Pixelate; hasXYSpeed is set for CustomScreenScroll,
            /// EyesBig and EyesSmall, and no entry sets both.
            /// </summary>
            public bool hasXY;
            public bool hasXYSpeed;
            /// <summary>
            /// Set only for WavyRows and Drawing.
            /// </summary>
            public bool hasSpeed;
            /// <summary>
            /// Fifteen entries set this; DisableAll, listed after them, leaves it false.
            /// </summary>
            public bool legacy;
            /// <summary>
            /// Nullable so effects without hasColor can leave it null; Embers supplies Color32(208,
            /// 73, 73, 255), which converts implicitly to Color by dividing each channel by 255,
            /// giving about (0.816, 0.286, 0.286, 1).
            /// </summary>
            public Color? defaultColor;
        }
    }
}
