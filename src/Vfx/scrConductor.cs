using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.Audio;

// The song clock. Times called "absolute" (audioPos, startOfNextBar, startOfSong, scheduled sounds) are on one clock that
// runs with the audio (it stops while audio is paused and follows the song's play head while a song plays); sounds are
// handed to AudioManager as DSP times. Bars are laid out on it one after another: each bar is prepared `latency` seconds
// before it starts (OnPreBar: level events schedule its sounds relative to startOfNextBar), then begins (OnNewBar) and
// raises a beat on each crotchet (OnBeat). Beat numbers handed in are 0-based within the bar being prepared.
public class scrConductor : RDBase
{
	class Bar
	{
		public int number;
		public double start;
		public float bpm, speed = 1f;
		public int crotchets;
		public double rewind;
		public readonly List<Vector2> changes = new List<Vector2>(); // (beat, bpm), sorted by beat

		public float endBpm => changes.Count == 0 ? bpm : changes[changes.Count - 1].y;

		// Seconds of song time from the start of the bar to a beat, through the tempo changes; past either end the nearest tempo goes on.
		public double SongTime(float beat)
		{
			double t = 0;
			float from = 0f, tempo = bpm;
			foreach (Vector2 c in changes)
			{
				if (c.x >= beat) break;
				if (c.x > from) t += (c.x - from) * 60.0 / tempo;
				from = Mathf.Max(from, c.x);
				tempo = c.y;
			}
			return t + (beat - from) * 60.0 / tempo;
		}

		public float BeatAt(double songSeconds)
		{
			float from = 0f, tempo = bpm;
			double t = 0;
			foreach (Vector2 c in changes)
			{
				double span = (c.x - from) * 60.0 / tempo;
				if (c.x <= from) { tempo = c.y; continue; }
				if (t + span > songSeconds) break;
				t += span;
				from = c.x;
				tempo = c.y;
			}
			return from + (float)((songSeconds - t) * tempo / 60.0);
		}

		public double length => SongTime(crotchets) / speed;
	}

	static scrConductor _instance;

	public static scrConductor instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<scrConductor>();
				if (_instance == null) new GameObject("Conductor").AddComponent<scrConductor>();
			}
			return _instance;
		}
	}

	public static float GlobalPanningStrength = 1f;
	public static float GlobalPanningInvert = 1f;
	public static float BeatsoundPitchVarianceMultiplier = 0.95f;
	public static bool BeatsoundPitchMode;
	public static float GlobalOtherSoundVolume = 1f;

	// How long before a bar it is prepared (its sounds must be scheduled that far ahead).
	public static float latency => RDCalibration.latency;
	public static RDSongOffsets songOffsets => RDSongOffsets.instance;

	public float bpm = 100f;
	public float visualBeatLengthMultiplier = 1f;
	public float volume = 1f;
	public PlayStyleChange playStyle = PlayStyleChange.Normal;
	public int playStyleTempCounter;
	public bool stayOnBar, oneSongAtATime, isScrubbing, runningScrubToNextBar, onBeat;
	public int barNumber, barNumberMonotonic, barNumberUpdateOnBar, barNumberToGo, lastBarScrubbed, scrubDestination;
	public bool isScrubbingRefreshOnBar;
	public double startOfSong, startOfNextBarRefreshOnlyOnBar, lastScheduledTime;
	public float currentBeat;
	public AudioSource currentSong, previousSong;
	public string currentSongString = "";

	public readonly List<AudioSource> audiosourcesFromPlayBeat = new List<AudioSource>();
	public List<AudioSource> audiosourcesFromPlayBeatPrevBar = new List<AudioSource>();
	public readonly Dictionary<AudioSource, double> audioStartTimesFromPlayBeat = new Dictionary<AudioSource, double>();
	public readonly Dictionary<AudioSource, double> audioEndTimesFromPlayBeat = new Dictionary<AudioSource, double>();
	public readonly Dictionary<AudioSource, double> explosionAudioSources = new Dictionary<AudioSource, double>();
	// Actions to run when the clock reaches their time.
	public readonly List<(double time, Action action)> executes = new List<(double, Action)>();

	readonly List<AudioSource> songs = new List<AudioSource>();
	readonly Queue<Bar> upcoming = new Queue<Bar>();
	Bar next = new Bar { number = 1, crotchets = 8 }, current;
	bool running, inPrebar, paused, resumeOnNextBar, mutedSong;
	double clock;
	float lastUnscaled = float.NaN;
	bool clockWasPaused;
	int lastBeatIndex = -1;

	public int crotchetsPerBar
	{
		get => crotchets;
		set { crotchets = value; if (Editable) next.crotchets = value; }
	}

	int crotchets = 8;

	// The bar being prepared can still change until it begins.
	bool Editable => inPrebar || !running || audioPos < next.start;

	public float unscaledCrotchet => 60f / bpm;
	public float crotchet => unscaledCrotchet / RDTime.speed;
	public float visualCrotchet => crotchet * visualBeatLengthMultiplier;

	public double audioPos { get { SyncClock(); return clock; } }
	public double visualPos => audioPos - RDCalibration.calibration_v;
	public float songFileTimeVisual => (float)(visualPos - startOfSong);

	// Start of the bar most recently prepared; setting it moves that bar (and the grid after it).
	public double startOfNextBar { get => next.start; set => next.start = value; }
	public float barLength => (float)next.length;
	public float progressOnCurrentBar => current == null ? 0f : (float)((audioPos - current.start) / Math.Max(current.length, 1e-6));

	// Loudness (RMS) of the song under the play head, 0..1.
	public float mainVolume
	{
		get
		{
			if (!IsSongPlaying() || currentSong.clip == null || currentSong.clip.frequency == 0) return 0f;
			AudioClip clip = currentSong.clip;
			var window = new float[Mathf.Min(1024, clip.samples) * clip.channels];
			if (window.Length == 0 || !clip.GetData(window, currentSong.timeSamples)) return 0f;
			double sum = 0;
			foreach (float s in window) sum += s * s;
			return Mathf.Clamp01((float)Math.Sqrt(sum / window.Length) * currentSong.volume);
		}
	}

	public void Awake()
	{
		if (_instance != null && _instance != this) { Destroy(gameObject); return; }
		_instance = this; // one per scene: a new scene starts its bars from 1
		clock = AudioSettings.dspTime;
		LoadSavedAudioSettings();
	}

	public static void LoadSavedAudioSettings()
	{
		GlobalPanningStrength = Persistence.GetPanningStrength() * 0.01f;
		GlobalPanningInvert = Persistence.GetPanningInvert() ? -1f : 1f;
		BeatsoundPitchVarianceMultiplier = 1f - Persistence.GetBeatsoundPitchVariance() * 0.01f;
		BeatsoundPitchMode = Persistence.GetBeatsoundPitchMode();
		if (RDCalibration.latency <= 0f) RDCalibration.SetLatencyToPlatform();
	}

	// Advances the clock to this frame: by the real time passed unless audio was paused, and onto the song's play head while it plays.
	void SyncClock()
	{
		float now = Time.unscaledTime;
		if (now == lastUnscaled) return;
		if (!float.IsNaN(lastUnscaled) && !clockWasPaused) clock += now - lastUnscaled;
		lastUnscaled = now;
		clockWasPaused = paused || AudioListener.pause;
		if (currentSong != null && currentSong.isPlaying && currentSong.time > 0f && currentSong.pitch > 0f)
		{
			double head = startOfSong + currentSong.time / currentSong.pitch;
			if (currentSong.loop && currentSong.clip != null && head < clock - 0.5 * currentSong.clip.length / currentSong.pitch)
			{
				startOfSong += currentSong.clip.length / currentSong.pitch;
				head += currentSong.clip.length / currentSong.pitch;
			}
			clock = head;
		}
	}

	public void Update()
	{
		onBeat = false;
		if (paused || !running) return;
		double now = audioPos;
		for (int guard = 0; running && now + latency >= next.start + next.length && guard < 256; guard++) OnPreBar();
		while (upcoming.Count > 0 && upcoming.Peek().start <= now) BeginBar(upcoming.Dequeue());
		if (current != null)
		{
			currentBeat = current.BeatAt((now - current.start) * current.speed);
			int index = Mathf.FloorToInt(currentBeat);
			if (index != lastBeatIndex && index >= 0)
			{
				lastBeatIndex = index;
				onBeat = true;
				if (scnCurrent != null) scnCurrent.OnBeat();
			}
		}
		RunExecutes(now);
		UpdateBeats(false);
	}

	public void LateUpdate()
	{
		if (!paused && running) UpdateBeats(true);
	}

	// The level's beats are plain objects kept in scnGame.beats (a beat leaves it when it ends): the clock moves them on each frame.
	static void UpdateBeats(bool late)
	{
		if (scnGame.instance == null) return;
		foreach (Beat beat in scnGame.instance.beats.ToArray())
		{
			if (late) beat.LateUpdate();
			else beat.Update();
		}
	}

	void RunExecutes(double now)
	{
		for (int i = 0; i < executes.Count; i++)
		{
			if (executes[i].time > now) continue;
			Action action = executes[i].action;
			executes.RemoveAt(i--);
			action();
		}
	}

	// Prepares the next bar: it starts where the last one ends (or `latency` from now when the clock is not running yet),
	// takes the tempo and bar length set so far, and the scene's OnPreBar (the level's pre-bar events) fills it.
	public void OnPreBar()
	{
		double now = audioPos;
		Bar last = next;
		if (running)
		{
			bool frozen = stayOnBar || (playStyle != PlayStyleChange.Normal && !resumeOnNextBar);
			if (resumeOnNextBar) { playStyle = PlayStyleChange.Normal; resumeOnNextBar = false; }
			if (playStyle == PlayStyleChange.Prolong && playStyleTempCounter > 0 && --playStyleTempCounter == 0) playStyle = PlayStyleChange.Normal;
			int number = frozen ? last.number : barNumberToGo > 0 ? barNumberToGo : last.number + 1;
			barNumberToGo = 0;
			next = new Bar { number = number, start = last.start + last.length, bpm = bpm, crotchets = crotchets, speed = RDTime.speed };
			if (frozen && playStyle == PlayStyleChange.Loop) next.rewind = last.length;
		}
		else
		{
			running = true;
			if (next.start < now) next.start = now + latency;
			next.bpm = bpm;
			next.crotchets = crotchets;
			next.speed = RDTime.speed;
		}
		barNumber = next.number;
		barNumberMonotonic++;
		upcoming.Enqueue(next);
		audiosourcesFromPlayBeat.RemoveAll(s => s == null);
		audiosourcesFromPlayBeatPrevBar = new List<AudioSource>(audiosourcesFromPlayBeat);
		inPrebar = true;
		bool scrubbing = isScrubbing; // the bar scrubbed to is played, not skipped over: it is prepared as such
		if (scrubDestination > 0 && next.number >= scrubDestination) isScrubbing = false;
		try { if (scnCurrent != null) scnCurrent.OnPreBar(); }
		finally { inPrebar = false; bpm = next.endBpm; isScrubbing = scrubbing; }
	}

	void BeginBar(Bar bar)
	{
		current = bar;
		lastBeatIndex = -1;
		barNumberUpdateOnBar = bar.number;
		startOfNextBarRefreshOnlyOnBar = bar.start;
		isScrubbingRefreshOnBar = isScrubbing;
		if (bar.rewind > 0 && IsSongPlaying())
		{
			currentSong.time = Mathf.Max(0f, currentSong.time - (float)(bar.rewind * currentSong.pitch));
			startOfSong += bar.rewind;
		}
		if (scnCurrent != null) scnCurrent.OnNewBar();
	}

	// Sets the tempo from the next bar that has not begun; clearBPMChanges drops that bar's tempo changes.
	public void SetBPM(float newBpm, bool clearBPMChanges = false)
	{
		bpm = newBpm;
		if (!Editable) return;
		next.bpm = newBpm;
		if (clearBPMChanges) next.changes.Clear();
		if (!inPrebar) bpm = next.endBpm;
	}

	// A tempo change at a beat (0-based) of the next bar that has not begun.
	public void AddBPMChange(float beat, float newBpm, bool replaceSameBeat = true)
	{
		if (!Editable) { bpm = newBpm; return; }
		if (beat <= 0f) next.bpm = newBpm;
		else
		{
			if (replaceSameBeat) next.changes.RemoveAll(c => Mathf.Approximately(c.x, beat));
			int i = next.changes.FindIndex(c => c.x > beat);
			next.changes.Insert(i < 0 ? next.changes.Count : i, new Vector2(beat, newBpm));
		}
		if (!inPrebar) bpm = next.endBpm;
	}

	// Seconds from the start of the bar being prepared to a beat of it (0-based); unscaled: at normal speed.
	public float BeatToTime(float beat, bool scaled = true) => (float)(next.SongTime(beat) / (scaled ? RDTime.speed : 1f));

	public float DurationBeatsToTime(float startBeat, float durationBeats, bool scaled = true) =>
		BeatToTime(startBeat + durationBeats, scaled) - BeatToTime(startBeat, scaled);

	public float DurationBeatsToTime(float durationBeats) => DurationBeatsToTime(0f, durationBeats);

	public float NearestBPMMultiple(float seconds) => Mathf.Max(1f, Mathf.Round(seconds / crotchet)) * crotchet;

	public bool HasReachedVisual(double time) => visualPos >= time;

	// ---- Play styles ----

	// Holds the bar: the bar number stops advancing (Loop also replays the song's bar, BeatLoopOnly keeps only the beat loops).
	public void Freeze(PlayStyleChange style = PlayStyleChange.Prolong)
	{
		playStyle = style == PlayStyleChange.None ? PlayStyleChange.Prolong : style;
		resumeOnNextBar = false;
	}

	public void SetPlayStyle(PlayStyleChange change, bool log = true)
	{
		if (log) printe("play style: " + change);
		switch (change)
		{
			case PlayStyleChange.None: break;
			case PlayStyleChange.OnNextBar: resumeOnNextBar = true; break;
			case PlayStyleChange.Immediately: case PlayStyleChange.Normal: playStyle = PlayStyleChange.Normal; resumeOnNextBar = false; break;
			default: Freeze(change); break;
		}
	}

	// ---- Songs ----

	// Plays a song from the start of the next bar (starting the bar clock if it is not running); the file's lead-in comes before it.
	public AudioSource PlaySong(string song, AudioMixerGroup rdmixer = null, float pitch = 1f, float pan = 0f, bool loop = false, float volume = 1f)
	{
		if (!running) OnPreBar();
		if (oneSongAtATime) StopSong();
		float truePitch = pitch * RDTime.speed;
		double at = startOfNextBar - SoundOffset(song) / truePitch;
		AudioSource source = AudioManager.Play(song, ToDsp(at), volume, rdmixer, truePitch, pan);
		if (source == null) return null;
		source.SetScheduledStartTime(ToDsp(at));
		source.loop = loop;
		source.mute = mutedSong;
		songs.RemoveAll(s => s == null);
		songs.Add(source);
		currentSong = source;
		currentSongString = song;
		this.volume = volume;
		startOfSong = at;
		return source;
	}

	// Runs the bars without a song, as if one started at the next bar.
	public void PlayNoSong()
	{
		if (!running) OnPreBar();
		currentSong = null;
		currentSongString = "";
		startOfSong = startOfNextBar;
	}

	public bool IsSongPlaying() => currentSong != null && currentSong.isPlaying;

	public Tween FadeSong(float to, float duration) => currentSong == null ? DOVirtual.DelayedCall(duration, null) : currentSong.DOFade(to * volume, duration);

	public void StopSong(float fadeTime = 0f)
	{
		foreach (AudioSource song in songs)
		{
			if (song == null) continue;
			if (fadeTime > 0f) song.DOFadeStop(fadeTime);
			else song.Stop();
		}
		songs.Clear();
		currentSong = null;
		currentSongString = "";
	}

	public void ToggleMuteCurrentSong()
	{
		mutedSong = !mutedSong;
		foreach (AudioSource song in songs) if (song != null) song.mute = mutedSong;
	}

	// Stops (or restarts) the clock with the song and the sounds scheduled on it.
	public void Pause(bool pause)
	{
		if (pause == paused) return;
		SyncClock();
		paused = pause;
		clockWasPaused = pause || AudioListener.pause;
		foreach (AudioSource s in songs) if (s != null) { if (pause) s.Pause(); else s.UnPause(); }
		foreach (AudioSource s in audiosourcesFromPlayBeat) if (s != null) { if (pause) s.Pause(); else s.UnPause(); }
	}

	// ---- Sounds on the song clock ----

	double ToDsp(double time) => AudioSettings.dspTime + (time - audioPos);

	static float SoundOffset(string sound) => RDSongOffsets.instance.Get(sound).offset;

	// Schedules a sound to be heard at an absolute time (started earlier by the file's lead-in when useSoundOffset);
	// register keeps it in the lists that beat stopping and scrubbing go through.
	AudioSource Schedule(string snd, double time, float volume, AudioMixerGroup group, float pitch, float pan, bool register = true, bool useSoundOffset = true, bool ignoreListenerPause = false)
	{
		double at = useSoundOffset ? time - SoundOffset(snd) / Mathf.Max(pitch, 0.01f) : time;
		AudioSource source = AudioManager.Play(snd, ToDsp(at), volume, group, pitch, pan, 0f, ignoreListenerPause);
		lastScheduledTime = at;
		if (source == null) return null;
		source.SetScheduledStartTime(ToDsp(at)); // DSP time runs on while the source is made: pin the start again
		if (register)
		{
			audiosourcesFromPlayBeat.Add(source);
			audioStartTimesFromPlayBeat[source] = at;
		}
		return source;
	}

	public AudioSource PlayAbs(string snd, double time, float volume = 1f, bool register = true, AudioMixerGroup group = null, float pitch = 1f, float pan = 0f, bool ignoreListenerPause = false) =>
		Schedule(snd, time, volume, group, pitch, pan, register, true, ignoreListenerPause);

	// Schedules a sound `when` seconds after the start of the bar being prepared, at a random pitch between the two given.
	public AudioSource PlayBeat(string snd, float when, float volume = 1f, AudioMixerGroup mixerGroup = null, float minPitch = 1f, float maxPitch = 1f, float pan = 0f, float offset = 0f, bool useSoundOffset = true, bool applyGlobalPanning = false)
	{
		float pitch = minPitch == maxPitch ? minPitch : UnityEngine.Random.Range(minPitch, maxPitch);
		if (applyGlobalPanning) pan *= GlobalPanningStrength * GlobalPanningInvert;
		return Schedule(snd, startOfNextBar + when + offset, volume, mixerGroup, pitch, pan, true, useSoundOffset);
	}

	public AudioSource PlayBeat(GameSoundType type, float when, AudioMixerGroup mixerGroup = null, float minPitch = 1f, float maxPitch = 1f, float pan = 0f, float volume = 1f, float offset = 0f, bool applyGlobalPanning = false)
	{
		RDGameSoundData data = RDGameSounds.Get(type);
		return PlayBeat(data.filename, when, volume * data.volume, mixerGroup, minPitch * data.minPitch, maxPitch * data.maxPitch, pan, offset, true, applyGlobalPanning);
	}

	public AudioSource PlayBeatInCrotchets(string snd, float beat, float volume = 1f, AudioMixerGroup group = null, float pitch = 1f, float pan = 0f) =>
		PlayBeat(snd, BeatToTime(beat), volume, group, pitch, pitch, pan);

	public AudioSource PlayBeatFromSongStart(string snd, float time, float volume = 1f, AudioMixerGroup group = null, float pitch = 1f, float pan = 0f) =>
		Schedule(snd, startOfSong + time, volume, group, pitch, pan);

	// Plays at once; levelEditor parents the sound to the editor's container when the editor is open; dontPlay leaves it to the caller to start.
	public static AudioSource PlayImmediately(string snd, float volume = 1f, AudioMixerGroup group = null, float pitch = 1f, float pan = 0f, bool ignoreListenerPause = false, bool levelEditor = false, bool dontPlay = false) =>
		AudioManager.PlayImmediately(snd, volume, group, pitch, pan, ignoreListenerPause, levelEditor && scnEditor.instance != null, dontPlay);

	// For sounds of menus shown while the game (and its audio) is paused.
	public static AudioSource PlayImmediatelyIgnoringTimeScale(string snd, float volume = 1f, AudioMixerGroup group = null, float pitch = 1f, float pan = 0f) =>
		PlayImmediately(snd, volume, group, pitch, pan, true);

	// A player's feedback sound (mistakes, hand pops) with the level's sound settings, panned to that player in two-player mode.
	public static void PlayFeedback(GameSoundType type, float pitch, AudioMixerGroup group, float volume, RDPlayer player, bool ignoreListenerPause = false, bool oncePerFrame = false)
	{
		if (feedbackFrameStatic != Time.frameCount) { feedbackFrameStatic = Time.frameCount; feedbackPlayed.Clear(); }
		if (!feedbackPlayed.Add(type) && oncePerFrame) return;
		RDGameSoundData data = RDGameSounds.Get(type);
		float p = pitch * (data.minPitch == data.maxPitch ? data.minPitch : UnityEngine.Random.Range(data.minPitch, data.maxPitch));
		PlayImmediately(data.filename, volume * data.volume, group, p, RDUtils.OverridePanFor2P(player, data.pan), ignoreListenerPause);
	}

	static int feedbackFrameStatic = -1;
	static readonly HashSet<GameSoundType> feedbackPlayed = new HashSet<GameSoundType>();

	// ---- Scrubbing ----

	// Jumps to the start of the next bar: everything on the clock after now comes closer by the time skipped.
	public void ScrubToNextBar(bool moveBackBeats = true, bool stopBeats = false, bool moveBackTimedActions = true)
	{
		if (!running) return;
		runningScrubToNextBar = true;
		double now = audioPos;
		Bar target = null;
		foreach (Bar b in upcoming) if (b.start > now) { target = b; break; }
		if (target == null) { OnPreBar(); target = next; }
		double skip = target.start - now;
		if (skip > 0)
		{
			foreach (Bar b in upcoming) b.start -= skip;
			for (int i = 0; i < executes.Count; i++) executes[i] = (executes[i].time - skip, executes[i].action);
			foreach (AudioSource song in songs)
				if (song != null && song != currentSong && song.isPlaying && song.time > 0f) song.time += (float)(skip * song.pitch);
			startOfSong -= skip;
			if (IsSongPlaying())
			{
				if (startOfSong > now) currentSong.SetScheduledStartTime(ToDsp(startOfSong));
				else { currentSong.SetScheduledStartTime(ToDsp(now)); currentSong.time = (float)((now - startOfSong) * currentSong.pitch); }
			}
			scnGame game = scnGame.instance;
			if (stopBeats && game != null) game.StopBeats();
			if (moveBackBeats && game != null) game.MoveBackBeats(skip);
			else MoveBackSounds(skip);
			if (moveBackTimedActions && game != null) game.MoveBackTimedActions(skip);
		}
		lastBarScrubbed = target.number;
		Update();
		runningScrubToNextBar = false;
	}

	void MoveBackSounds(double skip)
	{
		foreach (AudioSource src in audiosourcesFromPlayBeat)
		{
			if (src == null || !audioStartTimesFromPlayBeat.TryGetValue(src, out double start)) continue;
			audioStartTimesFromPlayBeat[src] = start - skip;
			if (start - skip <= audioPos) src.Stop();
			else src.SetScheduledStartTime(ToDsp(start - skip));
		}
	}

	// Skips bar by bar (one per frame) until the given bar is playing.
	public IEnumerator ScrubToBarNum(int bar)
	{
		isScrubbing = true;
		scrubDestination = bar;
		while (running && barNumberUpdateOnBar < bar && ScrubStep()) yield return null;
		isScrubbing = false;
		scrubDestination = 0;
	}

	public void ScrubToBarNumNoCoroutine(int bar)
	{
		isScrubbing = true;
		scrubDestination = bar;
		while (running && barNumberUpdateOnBar < bar && ScrubStep()) { }
		isScrubbing = false;
		scrubDestination = 0;
	}

	// False when the bar number no longer moves (a held bar).
	bool ScrubStep()
	{
		int before = barNumberUpdateOnBar;
		ScrubToNextBar();
		return barNumberUpdateOnBar != before;
	}
}
