using System.Linq;
using RDLevelEditor;
using UnityEngine;

// One of the 16 row slots of the game scene: who plays it, its sounds and its beat modifiers; ent is its entity once made.
public class Row
{
	public static int[] lastHitFrame = new int[4];

	public readonly int id;
	public RowEntity ent;
	public RowType rowType;
	public int room;
	public float tick = 1f;
	public bool dead;
	public bool isShadow;
	public int shadowOrHostID = -1;
	public bool isFlashing;
	public int lastMissedFrame = -1;
	public float mistakeWeight = 1f;
	public int transferTarget = -1;
	public int rowLengthForNarration = 7;

	public RDPlayer singleplayer = RDPlayer.P1, singleplayerToChangeInto = RDPlayer.P1;
	public RDPlayer multiplayer = RDPlayer.P1, multiplayerToChangeInto = RDPlayer.P1;
	public Character cpuCharacter = Character.Otto, cpuCharacterToChangeInto = Character.None;

	public string rowSound;
	public string rowSoundHitOverride;
	public float rowSoundHitOverrideMultiplier = 1f;
	public float rowSoundVolMultiplier = 1f;
	public float rowSoundMinPitch = 1f, rowSoundMaxPitch = 1f;
	public float rowSoundPan;
	public float rowExplosionPitch = 1f;
	public SoundData[] pulseSounds = new SoundData[7];
	public SoundData[] countingSounds = new SoundData[7];
	public bool rowCountingVoiceEnabled;
	public float rowCountingVoiceSubdivOffset;

	// Which of the seven beats pulse (x in a pattern skips one), and the beat the row syncopates (-1 none).
	public bool[] show = ShowBeatsFromString("");
	bool[] showAesthetic = ShowBeatsFromString("");
	public int syncoBeat = -1;
	int syncoBeatAesthetic = -1;
	public float syncoSwing, syncoVolume = 1f, syncoPitch = 1f;
	public SyncoStyle syncoStyle;
	public bool syncoShouldPlayModifierOffSound;

	public Row(int id) => this.id = id;

	public bool cpuControlled => GetCurrentPlayer() == RDPlayer.CPU;
	public scrPlayerbox playerBox => ent != null ? ent.playerBox : null;
	public scrBeatbox[] beatboxes => ent.classicRowController.beatboxes;
	public SpriteReflection reflection => ent != null ? ent.character.GetComponentInChildren<SpriteReflection>() : null;

	// In two-player mode each player's rows sound from their own side.
	public float rowSoundPanAdjustedFor2P =>
		!GC.twoPlayerMode || rowSoundPan != 0f ? rowSoundPan : GetCurrentPlayer() == RDPlayer.P1 ? GC.PanP1 : GetCurrentPlayer() == RDPlayer.P2 ? GC.PanP2 : 0f;

	public RDPlayer GetCurrentPlayer() => GC.twoPlayerMode ? multiplayer : singleplayer;
	public RDPlayer GetPlayerWeAreGoingToChangeInto() => GC.twoPlayerMode ? multiplayerToChangeInto : singleplayerToChangeInto;

	// After a scrub, the player changes scheduled on the way take effect at once.
	public void RefreshRowPlayersScrub()
	{
		singleplayer = singleplayerToChangeInto;
		multiplayer = multiplayerToChangeInto;
		if (cpuCharacterToChangeInto != Character.None) cpuCharacter = cpuCharacterToChangeInto;
	}

	public static bool[] ShowBeatsFromString(string pattern) =>
		Enumerable.Range(0, 7).Select(i => pattern == null || i >= pattern.Length || pattern[i] != 'x').ToArray();

	public void SetBeatSkips(bool[] pattern) => show = pattern;

	public void SetBeatSkipsAesthetic(bool[] pattern)
	{
		showAesthetic = pattern;
		RefreshBeatSkipAesthetic();
	}

	public void RefreshBeatSkipAesthetic()
	{
		if (ent == null) return;
		for (int i = 0; i < beatboxes.Length; i++) beatboxes[i].SetBeatSkip(showAesthetic[i]);
	}

	// The old form: the pattern counts at once, its look shows from a beat of the bar.
	public void SetBeatSkipsLegacy(string pattern, int beat = 0)
	{
		bool[] skips = ShowBeatsFromString(pattern);
		SetBeatSkips(skips);
		if (beat <= 0) SetBeatSkipsAesthetic(skips);
		else scrExecuteOnCertainBeat.Add(() => SetBeatSkipsAesthetic(skips), beat);
	}

	public void SetSyncopation(int beat, float swing)
	{
		syncoBeat = beat;
		syncoSwing = swing;
	}

	public void SetSyncopationAesthetic(int beat)
	{
		syncoBeatAesthetic = beat;
		RefreshSyncopationAesthetic();
	}

	public void RefreshSyncopationAesthetic()
	{
		if (ent == null) return;
		for (int i = 0; i < beatboxes.Length; i++) beatboxes[i].SetSynco(i == syncoBeatAesthetic);
	}

	public void SetSyncopationCueStyle(SyncoStyle style) => syncoStyle = style;

	public void SetPulseSounds(SoundData sound)
	{
		for (int i = 0; i < pulseSounds.Length; i++) pulseSounds[i] = sound;
	}

	// The voice counts "one" to "seven" (or the subdivisions of a oneshot row) with the numbered clips of a source.
	public void SetCountingSounds(CountingVoiceSource source, float volume = 1f)
	{
		string filename = GC.GetCountingSoundFilename(source, rowType == RowType.Oneshot);
		for (int i = 0; i < countingSounds.Length; i++)
			countingSounds[i] = new SoundDataStruct(filename + (i + 1), Mathf.RoundToInt(volume * 100f), 100, 0, 0, true).ToSoundData();
	}

	// Beats of this row whose press falls inside the hold of a held beat are hit by that hold.
	public bool HasBeatsAutohitByHeldbeat(Beat heldBeat) =>
		scnGame.instance.beats.Any(b => b != null && b != heldBeat && b.row == this && !b.dead
			&& b.inputTime > heldBeat.inputTime && b.inputTime <= heldBeat.releaseTime);
}
