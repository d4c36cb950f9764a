// Tests through game code that rests on RDTools (issue 9), for tests/RhythmDoctor.Tests once CustomLevelData
// and the editor's conditionals compile. Resources/ (the shipped Localization tables) must be beside the test program.
using RDLevelEditor;
using UnityEngine;

namespace RhythmDoctor.Tests;

public class RDToolsGameCodeTests
{
	static CustomLevelData Level(string author, string artist, string song)
	{
		var data = new CustomLevelData();
		data.settings.author = author;
		data.settings.artist = artist;
		data.settings.song = song;
		return data;
	}

	[Fact]
	public void CustomLevelHashIsEqualForEqualAuthorArtistAndSongOnly()
	{
		string hash = Level("Author", "Artist", "Song").Hash;
		Assert.Equal(hash, Level("Author", "Artist", "Song").Hash);
		Assert.NotEqual(hash, Level("Author", "Artist", "Another song").Hash);
		Assert.Equal(RDUtils.GetHash("Author", "Artist", "Song"), hash);
	}

	[Fact]
	public void LegacyCustomLevelHashComesFromItsFolderName()
	{
		var a = new CustomLevelData { isLegacyLevel = true, path = "/levels/My Level" };
		var b = new CustomLevelData { isLegacyLevel = true, path = "/other/place/My Level" };
		Assert.Equal(a.Hash, b.Hash);
	}

	[Fact]
	public void ConditionTextReadsTheTableAndFallsBackToTheKey()
	{
		RDString.ChangeLanguage(SystemLanguage.English);
		var condition = new Conditional_Language(1) { languageName = SystemLanguage.English };
		// "editor.language" is in no shipped table, so it reads as its key; the language name comes from English.txt.
		Assert.Equal("editor.language English", condition.ToString());
		Assert.True(condition.Check(null, false));
		Assert.False(condition.Check(null, true));
		Assert.Equal(SystemLanguage.English, Persistence.GetLanguage());
	}
}
