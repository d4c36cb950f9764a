using RDLevelEditor;

namespace RhythmDoctor.Tests;

public class BarAndBeatTests
{
	[Fact]
	public void BarOrBeatBelowOneIsClampedToOne()
	{
		var clamped = new BarAndBeat(0, 0.5f);
		Assert.Equal(1, clamped.bar);
		Assert.Equal(1f, clamped.beat);
		var kept = new BarAndBeat(3, 2.5f);
		Assert.Equal(3, kept.bar);
		Assert.Equal(2.5f, kept.beat);
	}
}
