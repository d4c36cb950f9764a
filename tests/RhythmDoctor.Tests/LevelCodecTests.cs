/*
 * Decodes one hand-written level and checks its settings, rows, sprite, event order, parsed event
 * fields, conditionals, bookmarks and default palette, then encodes it and decodes that text to
 * compare the two data sets. Events of the two decodes are compared as strings built by Describe
 * and Value, which read through reflection each property the event type lists. Two events
 * therefore count as equal when all their saved properties print the same. Both tests start from
 * the same Decode helper and the same text.
 */
using System.Collections.Generic;
using System.Linq;
using RDLevelEditor;

namespace RhythmDoctor.Tests;

// The .rdlevel codec: a level written by hand decodes through new RDLevelData(Json.Deserialize(text))
// to what it holds, and RDLevelData.Encode gives text that decodes again to the same data, saved as version 67.
// RDLevelData encodes through static StringBuilders: tests that encode levels belong in this one collection.
[Collection("rdlevel codec")]
public class LevelCodecTests
{
	/// <summary>
	/// Doubled quotes are the verbatim-string escape for a single quote. The level holds one row of
	/// each row type, a decoration, one event of an unknown type, conditionals and bookmarks, and
	/// no colour palette, so the decoded palette must be the default.
	/// </summary>
	const string Level = @"{
	""settings"":
	{
		""version"": 60,
		""artist"": ""Test Artist"",
		""song"": ""Test Song"",
		""specialArtistType"": ""AuthorIsArtist"",
		""author"": ""Someone"",
		""difficulty"": ""Tough"",
		""seizureWarning"": true,
		""previewSongStartTime"": 0,
		""previewSongDuration"": 10,
		""songNameHue"": 0.25,
		""description"": ""Two \""rows\"" and a sprite"",
		""canBePlayedOn"": ""OnePlayerOnly"",
		""firstBeatBehavior"": ""RunNormally"",
		""multiplayerAppearance"": ""HorizontalStrips"",
		""levelVolume"": 0.8,
		""rankMaxMistakes"": [20, 15, 10, 5],
		""rankDescription"": [""F"", ""D"", ""C"", ""B"", ""A"", ""S""]
	},
	""rows"":
	[
		{ ""character"": ""Samurai"", ""cpuMarker"": ""Otto"", ""rowType"": ""Classic"", ""row"": 0, ""rooms"": [0], ""player"": ""P1"",
		  ""pulseSound"": ""Shaker"", ""pulseSoundVolume"": 100, ""pulseSoundPitch"": 100, ""pulseSoundPan"": 0, ""pulseSoundOffset"": 0 },
		{ ""character"": ""Paige"", ""cpuMarker"": ""Otto"", ""rowType"": ""Oneshot"", ""row"": 1, ""rooms"": [1], ""player"": ""P2"",
		  ""pulseSound"": ""ShakerHi"", ""pulseSoundVolume"": 80, ""pulseSoundPitch"": 110, ""pulseSoundPan"": -20, ""pulseSoundOffset"": 5 }
	],
	""decorations"":
	[
		{ ""row"": 0, ""rooms"": [2], ""id"": ""spr1"", ""filename"": ""bird.png"", ""depth"": 3, ""visible"": false, ""filter"": ""Smooth"" }
	],
	""events"":
	[
		{ ""bar"": 1, ""beat"": 1, ""y"": 0, ""type"": ""PlaySong"", ""song"": { ""filename"": ""song.ogg"", ""volume"": 90, ""pitch"": 100, ""pan"": 0, ""offset"": 250 }, ""bpm"": 125 },
		{ ""bar"": 1, ""beat"": 1, ""y"": 0, ""type"": ""SetCrotchetsPerBar"", ""crotchetsPerBar"": 8 },
		{ ""bar"": 2, ""beat"": 1, ""y"": 0, ""type"": ""AddClassicBeat"", ""row"": 0, ""tick"": 0.5, ""swing"": 0, ""hold"": 0 },
		{ ""bar"": 2, ""beat"": 3.5, ""y"": 1, ""type"": ""AddOneshotBeat"", ""row"": 1, ""pulseType"": ""Wave"", ""tick"": 1, ""interval"": 2, ""loops"": 1 },
		{ ""bar"": 3, ""beat"": 2, ""y"": 2, ""type"": ""MoveCamera"", ""if"": ""0&~2d1.5"", ""tag"": ""cam"", ""rooms"": [0, 1],
		  ""cameraPosition"": [40, null], ""zoom"": 150, ""duration"": 2, ""ease"": ""OutSine"" },
		{ ""bar"": 4, ""beat"": 1, ""y"": 0, ""type"": ""Move"", ""target"": ""spr1"", ""position"": [25, ""i0*2""], ""duration"": 1, ""ease"": ""InQuad"" },
		{ ""bar"": 4, ""beat"": 2, ""y"": 0, ""type"": ""SetTheme"", ""rooms"": [0], ""preset"": ""Intimate"" },
		{ ""bar"": 5, ""beat"": 1, ""y"": 1, ""type"": ""NoSuchEvent"" },
		{ ""bar"": 8, ""beat"": 1, ""y"": 0, ""type"": ""FinishLevel"" }
	],
	""conditionals"":
	[
		{ ""type"": ""TimesExecuted"", ""tag"": ""0"", ""name"": ""once"", ""id"": 0, ""maxTimes"": 1 },
		{ ""type"": ""LastHit"", ""tag"": ""1"", ""name"": ""perfect"", ""id"": 1, ""row"": -1, ""result"": ""Perfect"" },
		{ ""type"": ""PlayerMode"", ""tag"": ""2"", ""name"": ""two players"", ""id"": 2, ""twoPlayerMode"": true }
	],
	""bookmarks"":
	[
		{ ""bar"": 2, ""beat"": 1, ""color"": 0 },
		{ ""bar"": 6, ""beat"": 3.5, ""color"": 2 }
	]
}";

	/// <summary>
	/// The root must be a JSON object; otherwise the as cast hands null to the constructor.
	/// </summary>
	static RDLevelData Decode(string text) => new RDLevelData(Json.Deserialize(text) as Dictionary<string, object>, false);

	[Fact]
	public void LevelDecodesToWhatItHolds()
	{
		RDLevelData data = Decode(Level);

		// None means decoding reported no error, even though one event type is unknown.
		Assert.Equal(LevelErrorName.None, data.errorName);
		Assert.Equal(60, data.settings.version);
		Assert.Equal("Test Artist", data.settings.artist);
		Assert.Equal("Two \"rows\" and a sprite", data.settings.description);
		Assert.Equal(SpecialArtistType.AuthorIsArtist, data.settings.specialArtistType);
		Assert.Equal(LevelDifficulty.Tough, data.settings.difficulty);
		// version 60 with a tagged event: only the run-tagged-events-while-scrubbing compatibility mod.
		Assert.Equal(new[] { "runTaggedEventsWhileScrubbing" }, data.settings.mods);

		Assert.Equal(2, data.rows.Count);
		Assert.Equal(RowType.Oneshot, data.rows[1].rowType);
		Assert.Equal(Character.Paige, data.rows[1].character);
		Assert.Equal(RDPlayer.P2, data.rows[1].player);
		Assert.Equal(1, data.rows[1].row);
		Assert.Equal(new[] { 1 }, data.rows[1].rooms);
		Assert.Equal("ShakerHi", data.rows[1].pulseSound.filename);
		Assert.Equal((80, 110, -20, 5), (data.rows[1].pulseSound.volume, data.rows[1].pulseSound.pitch, data.rows[1].pulseSound.pan, data.rows[1].pulseSound.offset));

		LevelEvent_MakeSprite sprite = Assert.Single(data.sprites);
		// The sprite's room is the single entry of its rooms list, 2.
		Assert.Equal(("spr1", "bird.png", 3, false, TextureFilter.Smooth, 2), (sprite.spriteId, sprite.filename, sprite.depth, sprite.visible, sprite.filter, sprite.room));

		// Rows and the sprite come first, then the events that exist, ordered by bar, beat and offset; the unknown one is skipped.
		string[] types = data.levelEvents.Select(e => e.type.ToString()).ToArray();
		Assert.Equal(new[] { "MakeRow", "MakeRow", "MakeSprite", "PlaySong", "SetCrotchetsPerBar", "AddClassicBeat", "AddOneshotBeat", "MoveCamera", "Move", "SetTheme", "FinishLevel" }, types);
		// Each sort order packs bar, beat and offset into one integer: the oneshot beat at bar 2,
		// beat 3.5 gets 20000 + 350 plus its offset.
		Assert.All(data.levelEvents, e => Assert.Equal((int)(e.bar * 10000 + e.beat * 100 + e.sortOrderOffset), e.sortOrder));

		var song = data.levelEvents.OfType<LevelEvent_PlaySong>().Single();
		Assert.Equal(("song.ogg", 90, 250), (song.song.filename, song.song.volume, song.song.offset));
		Assert.Equal(125f, song.beatsPerMinute);
		// The first song offset and the BPM both come from the PlaySong event; the BPM is looked
		// up by that event's song filename.
		Assert.Equal(250f, data.GetFirstSongOffset());
		Assert.Equal(125f, data.GetSongBPM("song.ogg"));

		var classic = data.levelEvents.OfType<LevelEvent_AddClassicBeat>().Single();
		Assert.Equal((2, 1f, 0, 0.5f), (classic.bar, classic.beat, classic.row, classic.tick));

		var oneshot = data.levelEvents.OfType<LevelEvent_AddOneshotBeat>().Single();
		Assert.Equal((2, 3.5f, 1, OneshotPulseType.Wave, 1), (oneshot.bar, oneshot.beat, oneshot.row, oneshot.pulseType, oneshot.loops));

		var camera = data.levelEvents.OfType<LevelEvent_MoveCamera>().Single();
		// The condition text 0&~2d1.5 keeps conditional 0 as is, stores the negated 2 as its
		// bitwise complement (~2 = -3), and takes the d part as the condition duration 1.5.
		Assert.Equal(new[] { 0, -3 }, camera.conditionals);
		Assert.Equal(1.5f, camera.conditionalDuration);
		Assert.Equal("cam", camera.tag);
		Assert.Equal(new[] { 0, 1 }, camera.rooms);
		Float2 position = camera.cameraPosition.Value;
		// A null in the position pair leaves that axis unused, so only x carries a value.
		Assert.True(position.xUsed && !position.yUsed);
		Assert.Equal(40f, position.x);
		Assert.Equal(150, camera.zoom);
		// An angle absent from the file stays null rather than zero.
		Assert.Null(camera.angle);
		Assert.Equal(DG.Tweening.Ease.OutSine, camera.ease);

		var move = data.levelEvents.OfType<LevelEvent_Move>().Single();
		Assert.Equal("spr1", move.target);
		// The Move event has no row in the file and reads as 0.
		Assert.Equal(0, move.row);
		Assert.Equal("25", move.spritePosition.Value.x.ToString());
		// A number and an expression can share one position pair, and each side prints as it was
		// written: 25 and i0*2.
		Assert.Equal("i0*2", move.spritePosition.Value.y.ToString());

		Assert.Equal(RDTheme.Intimate, data.levelEvents.OfType<LevelEvent_SetTheme>().Single().preset);

		Assert.Equal(3, data.conditionals.Count);
		Assert.Equal(1, ((Conditional_TimesExecuted)data.conditionals[0]).maxTimes);
		var lastHit = (Conditional_LastHit)data.conditionals[1];
		// The conditional's name becomes its description, and row -1 is kept as written.
		Assert.Equal((-1, OffsetType.Perfect, "perfect"), (lastHit.row, lastHit.resultType, lastHit.description));
		Assert.True(((Conditional_PlayerMode)data.conditionals[2]).playerModeIsTwoPlayer);

		Assert.Equal(2, data.bookmarks.Count);
		Assert.Equal((6, 3.5f, 2), (data.bookmarks[1].barAndBeat.bar, data.bookmarks[1].barAndBeat.beat, data.bookmarks[1].colorIndex));

		// With no palette in the file, the defaults fill all 21 colours.
		Assert.Equal(21, data.colorPalette.Length);
		Assert.Equal(RDEditorConstants.defaultColorPalette, data.colorPalette);
	}

	[Fact]
	public void EncodedLevelDecodesToTheSameData()
	{
		// The tests' machine culture writes decimal commas (TestDataFolder): the round trip holds as the start-up sets the invariant one.
		RDLevelData first = Decode(Level);
		// Encode writes the current version, 67, not the decoded 60.
		string text = first.Encode();
		RDLevelData second = Decode(text);

		Assert.Equal(LevelErrorName.None, second.errorName);
		Assert.Equal(67, second.settings.version);
		Assert.Contains("\"version\": 67", text);
		// The condition text is written back in the same form it was read.
		Assert.Contains("\"if\": \"0&~2d1.5\"", text);
		Assert.Equal(first.settings.mods, second.settings.mods);
		Assert.Equal((first.settings.artist, first.settings.description, first.settings.levelVolume), (second.settings.artist, second.settings.description, second.settings.levelVolume));
		Assert.Equal(first.rows.Count, second.rows.Count);
		Assert.Equal(first.sprites.Count, second.sprites.Count);
		// Events are compared through Describe, so any property that does not survive encoding and
		// decoding shows up as a differing string.
		Assert.Equal(first.levelEvents.Select(Describe), second.levelEvents.Select(Describe));
		// Conditionals are compared by their own encoded text.
		Assert.Equal(first.conditionals.Select(c => c.Encode()), second.conditionals.Select(c => c.Encode()));
		// Bookmarks are compared element by element with their own equality.
		Assert.Equal(first.bookmarks, second.bookmarks);
		Assert.Equal(first.colorPalette, second.colorPalette);
		// A second round trip gives the same text.
		Assert.Equal(text, second.Encode());
	}

	// An event's type, place, conditions and every saved property, as the file keeps them.
	static string Describe(LevelEvent_Base e) =>
		$"{e.type} {e.bar} {e.beat} {e.y} {e.row} {e.target} [{string.Join(",", e.rooms)}] [{string.Join(",", e.conditionals)}] {e.conditionalDuration} {e.tag} " +
		string.Join(" ", e.info.propertiesInfo.Select(p => p.name + "=" + Value(p.propertyInfo.GetValue(e))));

	/// <summary>
	/// Null prints as null, and arrays recurse element by element, so rooms 0 and 1 print as [0,1].
	/// Sound data prints as its JSON, and everything else through ToString.
	/// </summary>
	static string Value(object value) => value switch
	{
		null => "null",
		System.Array array => "[" + string.Join(",", array.Cast<object>().Select(Value)) + "]",
		SoundDataStruct sound => sound.ToJson(),
		_ => value.ToString(),
	};
}
