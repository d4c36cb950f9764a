using UnityEngine;
using static RhythmDoctor.Tests.TestScene;

namespace RhythmDoctor.Tests;

// The song clock: bars laid out at the tempo, a tempo change taking effect at the next bar, and sounds scheduled on the clock.
// Frames are stepped through the engine stand-in, so the clock and the audio sources advance together.
public class ConductorTests : SceneTest
{
	static scrConductor NewConductor()
	{
		// Every earlier conductor is destroyed, so the instance read after the frame belongs to
		// this test.
		foreach (scrConductor old in UnityEngine.Object.FindObjectsOfType<scrConductor>()) UnityEngine.Object.DestroyImmediate(old.gameObject);
		// Latency and speed are fixed so the bar times below don't depend on what an earlier test
		// or the calibration left.
		RDCalibration.latency = 0.6f;
		RDTime.speed = 1f;
		PlayerLoopHost.Step(Frame);
		return scrConductor.instance;
	}

	// A new conductor's clock running without a song at 120 BPM, 4 crotchets a bar (a bar is 2 s).
	static scrConductor Playing()
	{
		scrConductor conductor = NewConductor();
		conductor.SetBPM(120f);
		conductor.crotchetsPerBar = 4;
		conductor.PlayNoSong();
		return conductor;
	}

	// A sound the AudioManager can find.
	static void PrepareAudio(string sound) => Singleton<AudioManager>.Instance.audioLib[sound] = AudioClip.Create(sound, 48000, 1, 48000, false);

	[Fact]
	public void BarsFollowTheTempoAndATempoChangeStartsAtTheNextBar()
	{
		scrConductor conductor = Playing(); // the clock starts: bar 1 is the start of the song
		double song = conductor.startOfSong;
		Assert.Equal(1, conductor.barNumber);
		Assert.Equal(0.5f, conductor.crotchet);

		// Bar 3 is prepared (latency before it starts): 4 s into the song; its beat 2 at 4.5 s.
		StepUntil(() => conductor.barNumber == 3);
		// Bars 1 and 2 last 2 s each, so bar 3 starts at 4 s. Its beat 2 is one crotchet (0.5 s)
		// later, at 4.5 s.
		Assert.Equal(4.0, conductor.startOfNextBar - song, 3);
		Assert.Equal(4.5, conductor.startOfNextBar + conductor.BeatToTime(1f) - song, 3);
		Assert.Equal(2f, conductor.barLength, 3);

		// While bar 3 plays the tempo drops to 60: bar 3 keeps its length, bar 4 starts at 6 s and its beats are a second apart.
		StepUntil(() => conductor.barNumberUpdateOnBar == 3);
		// The bar number changes on the first frame at or past the bar start, so it can land up to
		// two frames late.
		Assert.InRange(conductor.audioPos - song, 4.0, 4.0 + 2 * Frame);
		conductor.SetBPM(60f);
		StepUntil(() => conductor.barNumber == 4);
		// Bar 3 keeps its old length and runs from 4 to 6 s. At 60 BPM a crotchet is 1 s, so bar
		// 4's beat 2 is at 7 s.
		Assert.Equal(6.0, conductor.startOfNextBar - song, 3);
		Assert.Equal(7.0, conductor.startOfNextBar + conductor.BeatToTime(1f) - song, 3);
		StepUntil(() => conductor.barNumberUpdateOnBar == 4);
		Assert.InRange(conductor.audioPos - song, 6.0, 6.0 + 2 * Frame);
		Assert.Equal(1f, conductor.crotchet);
	}

	[Fact]
	public void ATempoChangeInsideABarMovesItsLaterBeatsAndItsEnd()
	{
		scrConductor conductor = Playing();
		double song = conductor.startOfSong;
		// In bar 1's pre-bar: from beat 3 (0-based 2) at 60 BPM: beats 3 and 4 take a second each.
		conductor.AddBPMChange(2f, 60f);
		// Beats 1 and 2 still take 0.5 s each, so beat index 2 is at 1.0 s and beat index 3 is at
		// 2.0 s.
		Assert.Equal(1.0f, conductor.BeatToTime(2f), 3);
		Assert.Equal(2.0f, conductor.BeatToTime(3f), 3);
		// From beat index 1 for 1.5 beats: 1 to 2 at 120 BPM is 0.5 s, and 2 to 2.5 at 60 BPM is
		// 0.5 s, so 1.0 s in all.
		Assert.Equal(1.0f, conductor.DurationBeatsToTime(1f, 1.5f), 3);
		StepUntil(() => conductor.barNumber == 2);
		// Bar 1 now ends at 1.0 + 1 + 1 = 3.0 s.
		Assert.Equal(3.0, conductor.startOfNextBar - song, 3);
	}

	[Fact]
	public void PlayBeatSchedulesItsSoundAtThatSongTime()
	{
		PrepareAudio("sndConductorTest");
		scrConductor conductor = Playing();
		double song = conductor.startOfSong;
		StepUntil(() => conductor.barNumber == 3);

		AudioSource source = conductor.PlayBeat("sndConductorTest", conductor.BeatToTime(1f));
		Assert.NotNull(source);
		Assert.Equal(4.5, conductor.audioStartTimesFromPlayBeat[source] - song, 3);
		Assert.Equal(4.5, conductor.lastScheduledTime - song, 3);
		Assert.Contains(source, conductor.audiosourcesFromPlayBeat);

		// Silent until the clock reaches 4.5 s, then it plays from its start.
		StepUntil(() => conductor.audioPos - song >= 4.5 - 1.5 * Frame);
		Assert.Equal(0f, source.time);
		StepUntil(() => conductor.audioPos - song >= 4.7);
		Assert.True(source.isPlaying);
		// Once it has started, the source's time is the song time past 4.5 s.
		Assert.Equal(conductor.audioPos - song - 4.5, source.time, 3);
	}

	[Fact]
	public void ScrubbingJumpsBarByBarToTheDestination()
	{
		scrConductor conductor = Playing();
		StepUntil(() => conductor.barNumberUpdateOnBar == 1);
		// Bars 1 to 4 take 2 s each, so bar 5 starts at 8 s.
		conductor.ScrubToBarNumNoCoroutine(5);
		Assert.Equal(5, conductor.barNumberUpdateOnBar);
		Assert.Equal(5, conductor.lastBarScrubbed);
		Assert.False(conductor.isScrubbing);
		// The song clock is where bar 5 starts: 8 s into the song.
		Assert.Equal(8.0, conductor.audioPos - conductor.startOfSong, 3);
	}

	[Fact]
	public void AFrozenBarRepeatsUntilThePlayStyleResumesOnTheNextBar()
	{
		scrConductor conductor = Playing();
		StepUntil(() => conductor.barNumber == 2);
		conductor.Freeze(PlayStyleChange.Prolong);
		// barNumberMonotonic counts every prepared bar, repeats included, while barNumber stays on
		// the frozen bar.
		int prepared = conductor.barNumberMonotonic;
		StepUntil(() => conductor.barNumberMonotonic == prepared + 2);
		Assert.Equal(2, conductor.barNumber);
		// OnNextBar lets the next bar advance, and afterwards playStyle is back to Normal.
		conductor.SetPlayStyle(PlayStyleChange.OnNextBar);
		StepUntil(() => conductor.barNumberMonotonic == prepared + 3);
		Assert.Equal(3, conductor.barNumber);
		Assert.Equal(PlayStyleChange.Normal, conductor.playStyle);
	}

	[Fact]
	public void ASongStartsAtTheNextBarAndTheClockFollowsIt()
	{
		scrConductor conductor = NewConductor();
		PrepareAudio("sndConductorSong");
		conductor.SetBPM(100f);
		AudioSource song = conductor.PlaySong("sndConductorSong");
		Assert.Same(song, conductor.currentSong);
		Assert.Equal(conductor.startOfNextBar, conductor.startOfSong, 6);
		// Right after scheduling, the clock reads one latency before the song's start.
		Assert.Equal(conductor.startOfSong, conductor.audioPos + scrConductor.latency, 3);
		StepUntil(() => song.time > 0.3f);
		Assert.Equal(conductor.startOfSong + song.time, conductor.audioPos, 3);
		Assert.True(conductor.IsSongPlaying());
		conductor.StopSong();
		Assert.False(song.isPlaying);
	}
}
