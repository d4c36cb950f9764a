namespace RhythmDoctor.Tests;

// A lyric line is shown piece by piece, split at its slashes.
public class LyricsTests
{
	[Fact]
	public void LyricLinesSplitAtBothSlashesKeepingEscapedSlashesAndColourTags()
	{
		Assert.Equal(new[] { "la ", "<color=#ff0>dee</color> ", "da/dum／di", "\n" },
			LyricsGame.SplitLyricsLines("la /<color=#ff0>dee</color> ／da\\/dum\\／di/\\n"));
		// With true a newline splits as well; without it "\n" stays inside its piece.
		Assert.Equal(new[] { "one", "two", "three" }, LyricsGame.SplitLyricsLines("one\ntwo/three", true));
		Assert.Equal(new[] { "one\ntwo", "three" }, LyricsGame.SplitLyricsLines("one\ntwo/three"));
	}
}
