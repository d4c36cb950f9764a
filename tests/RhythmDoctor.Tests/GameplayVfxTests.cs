/*
 * Tests of the visual effects a played level puts on the scene: each test builds a one-row level
 * with Level, Row and Event, starts it with Play and a press of Space, then steps frames until the
 * conductor reaches a bar or an effect shows. After that it checks the state of the rooms' render
 * quads, cameras, bloom, filters, spotlights or particles.
 */
using System.Linq;
using UnityEngine;
using static RhythmDoctor.Tests.TestScene;

namespace RhythmDoctor.Tests;

// The effects a played level's events and the game's cues put on the scene's objects.
public partial class GameplayTests
{
	[Fact]
	public void ShowRoomsStacksTheShownRoomsFromTheTopAtTheirHeightsAndHidesTheOthers()
	{
		scnGame game = Play(Level(new[] { Row(0) },
			Event(2, "ShowRooms", @", ""rooms"": [0, 1], ""heights"": [75, 25, 0, 0], ""transitionTime"": 2"),
			Event(2, "SetRoomContentMode", @", ""mode"": ""Center""")));
		Press(KeyCode.Space);
		StepUntil(() => conductor.barNumberUpdateOnBar == 3);
		Transform top = game.rooms[0].renderQuad.transform, below = game.rooms[1].renderQuad.transform;
		// Heights 75 and 25 give scales in that ratio: 148.5 and 49.5, which add to 198. The top
		// quad spans 24.75 ± 74.25, so 99 down to -49.5, and the lower one goes on from -49.5 to
		// -99, so the shown rooms stack from the top. The 0.01 tolerance absorbs float error.
		Assert.Equal(new[] { 24.75, 148.5, -74.25, 49.5 }, new double[] { top.localPosition.y, top.localScale.y, below.localPosition.y, below.localScale.y },
			(a, b) => System.Math.Abs(a - b) < 0.01);
		// Rooms 2 and 3 are not in the event's list, so their quads are hidden.
		Assert.Equal(new[] { true, true, false, false }, game.rooms.Select(r => r.renderQuad.activeSelf));
		Assert.Equal(0.75f, game.rooms[0].rdCamera.customScale.y); // seen at its own scale, cropped to its place
		Assert.Equal(1f, game.rooms[1].rdCamera.customScale.y); // squeezed into it
	}

	[Fact]
	public void TheGameGetSetGoLightsTheOneshotSpotlightsOneByOneAndGoPutsThemOut()
	{
		scnGame game = Play(OneRow);
		// Four spotlights built by hand, each sprite on its own object under the component, so
		// that its container, transform and sprite all refer to one object; setting RDBase.Vfx
		// makes the game's cue act on these.
		var spotlights = Build<OneshotSpotlights>(s =>
		{
			s.containers = new GameObject[4];
			s.transforms = new Transform[4];
			s.sprites = new tk2dSprite[4];
			for (int i = 0; i < 4; i++)
			{
				s.sprites[i] = new GameObject("Spotlight" + i).AddComponent<tk2dSprite>();
				s.containers[i] = s.sprites[i].gameObject;
				s.transforms[i] = s.sprites[i].transform;
				s.transforms[i].SetParent(s.transform, false);
			}
		});
		RDBase.Vfx.oneshotSpotlights = spotlights;
		Press(KeyCode.Space);
		game.OneshotWarn(2f, 1f); // get on the next bar's third crotchet, set on its fourth, go on its fifth
		bool[] Lit() => spotlights.containers.Select(c => c.activeSelf).ToArray();
		StepUntil(() => Lit()[0]);
		Assert.Equal(new[] { true, false, false, false }, Lit());
		StepUntil(() => Lit()[1]);
		Assert.Equal(new[] { true, true, false, false }, Lit());
		// The last wait checks that go leaves all four spotlights dark, not only the first.
		StepUntil(() => !Lit()[0]);
		Assert.Equal(new bool[4], Lit());
	}

	[Fact]
	public void AVfxPresetEventBringsItsThresholdIntensityAndColourToTheRoomOverItsDuration()
	{
		scnGame game = Play(Level(new[] { Row(0) }, Event(2, "SetVFXPreset",
			@", ""rooms"": [0], ""preset"": ""Bloom"", ""threshold"": 0.5, ""intensity"": 150, ""color"": ""ff0000"", ""duration"": 2, ""ease"": ""OutQuad""")));
		Press(KeyCode.Space);
		VideoBloom bloom = game.rooms[0].camBloom;
		StepUntil(() => bloom.enabled);
		// Intensity 150 shows as MasterAmount 1.5, so a value below 1.5 right after the effect
		// turns on means the eased change is still running.
		Assert.True(bloom.MasterAmount < 1.5f); // on its way
		StepUntil(() => conductor.barNumberUpdateOnBar == 3);
		Assert.Equal((0.5f, 1.5f, Color.red), (bloom.Threshold, bloom.MasterAmount, bloom.Tint));
	}

	[Fact]
	public void TurningOnePresetOffLeavesTheRoomsOtherEffectsOn()
	{
		// Bloom and VHS turn on at bar 2, and only VHS is turned off at bar 3, so the checks wait
		// for bar 4.
		scnGame game = Play(Level(new[] { Row(0) }, Event(2, "SetVFXPreset", @", ""rooms"": [0], ""preset"": ""Bloom"""),
			Event(2, "SetVFXPreset", @", ""rooms"": [0], ""preset"": ""VHS"""), Event(3, "SetVFXPreset", @", ""rooms"": [0], ""preset"": ""VHS"", ""enable"": false")));
		Press(KeyCode.Space);
		RDRoom room = game.rooms[0];
		StepUntil(() => room.camBloom.enabled);
		Assert.True(room.camera.GetComponent<CameraFilterPack_TV_VHS>().enabled);
		StepUntil(() => conductor.barNumberUpdateOnBar == 4);
		Assert.False(room.camera.GetComponent<CameraFilterPack_TV_VHS>().enabled);
		Assert.True(room.camBloom.enabled);
	}

	[Fact]
	public void AParticleStreamDrawsItsParticlesOnItsSortingLayer()
	{
		scnGame game = Play(Level(new[] { Row(0) }, Event(2, "SetVFXPreset", @", ""rooms"": [0], ""preset"": ""Snow""")));
		Press(KeyCode.Space);
		// Particles appear only after some frames, so the test waits until any particle system in
		// room 0 holds one.
		StepUntil(() => game.rooms[0].GetComponentsInChildren<RDParticleSystem>().Any(s => s.particles.Count > 0));
		Transform particle = game.rooms[0].GetComponentInChildren<RDParticleSystem>().particles[0];
		Assert.Equal("Default", particle.GetComponent<SpriteRenderer>().sortingLayerName);
	}
}
