/*
 * Builds and runs one bar of a classic row's pulses. The Add7Beats methods turn swing,
 * syncopation, freetime or per-beat times into bar-relative press and release times.
 * Add7BeatsFreetimeFlexible stores them as SingleBeat entries, shapes their bends, schedules every
 * pulse, hold, counting and cue sound through the conductor, and sets the heart explosion time.
 * Each frame, Update compares conductor.visualPos with those absolute times to track the reached
 * beatbox or held-note statuses, and sets shouldCallRefresh. LateUpdate consumes that flag by
 * refreshing the row's beatboxes at most once per frame, and MoveBackBy shifts the stored times
 * when the timeline moves.
 */
using RDTools;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class BeatClassic : Beat
{
    /// <summary>
    /// Same value as the beatbox-number sentinel that Add7BeatsFreetimeFlexible and
    /// UpdateCurrentBeatbox test as a literal; a beat carrying it ends processing and destroys the
    /// beat.
    /// </summary>
    private const int DestroyBeatNumber = -99;

    /// <summary>
    /// Tick as passed to Add7BeatsClassic, kept unchanged while tick itself is later capped at 1 by
    /// Add7BeatsFreetimeFlexible.
    /// </summary>
    public float defaultTick;

    public float swing;

    /// <summary>
    /// Absolute time of the start beat, from conductor.BeatToTime in Add7BeatsClassic.
    /// </summary>
    public float offset;

    /// <summary>
    /// Spacing between consecutive beats in crotchets; Add7BeatsFreetimeFlexible caps it at 1.
    /// </summary>
    public float tick;

    public SwingBeatType swingType;

    public bool affected6thBeatboxFlag;

    /// <summary>
    /// Index in beats of the latest beat whose press time visualPos has passed;
    /// UpdateCurrentBeatbox sets it to -1 when none has.
    /// </summary>
    public int currentActivatedArrayPosition;

    /// <summary>
    /// Beatbox number of that beat: 0 before any beat, capped at 6 when the player drives the 7th
    /// beat, and -1 while a held note is rolling.
    /// </summary>
    public int currentBeatbox;

    /// <summary>
    /// True on the frame when currentActivatedArrayPosition changed, which also triggers a refresh.
    /// </summary>
    public bool justPulsed;

    /// <summary>
    /// Toggles after each held pulse so start and end sounds alternate pitch variants; it is reset
    /// from scrConductor.BeatsoundPitchMode when the bar's first beat is held.
    /// </summary>
    public bool shouldHeldbeatPulseBeAlt;

    /// <summary>
    /// When set and the bar has no held pulses, the bar only continues once the event's
    /// conditionals pass at the event's pulse.
    /// </summary>
    public RDLevelEditor.LevelEvent_AddFreeTimeBeat freeTimeEvent;

    /// <summary>
    /// Result of those conditionals; true keeps later beatbox changes refreshing.
    /// </summary>
    private bool firstFreeTimeExecuted;

    /// <summary>
    /// Set during Update and consumed and cleared in LateUpdate, so beatboxes are refreshed at most
    /// once per frame.
    /// </summary>
    public bool shouldCallRefresh;

    /// <summary>
    /// Beats in bar order; UpdateCurrentBeatbox stops at the first press not yet reached, so press
    /// times must be ascending.
    /// </summary>
    public List<SingleBeat> beats = new List<SingleBeat>();

    /// <summary>
    /// Held-note state of beatboxes 1 to 6, indexed by beatbox number minus one.
    /// </summary>
    public BeatboxStatus[] beatboxStatuses = new BeatboxStatus[6];

    /// <summary>
    /// One scheduled pulse of the bar with its absolute times, its gaps to the next beat and its
    /// visual bend.
    /// </summary>
    public class SingleBeat
    {
        /// <summary>
        /// 1 to 6 for pulses, 7 for the hit beat, 0 for a silent final entry and -99 to end the
        /// bar.
        /// </summary>
        public int beatboxNumber;

        /// <summary>
        /// Absolute press time: conductor.startOfNextBar plus the bar-relative time.
        /// </summary>
        public double timeAbs;

        /// <summary>
        /// Absolute release time; equals timeAbs for beats that are not held.
        /// </summary>
        public double timeReleaseAbs;

        /// <summary>
        /// Next press minus this release, e.g. press 0, release 0.3 and next press 0.5 give 0.2; 0
        /// on the last beat. BananaBeatsCalculation reads this gap.
        /// </summary>
        public double timeToNextBeat;

        /// <summary>
        /// Next press minus this press, 0.5 in the same example.
        /// </summary>
        public double timeToNextBeatExcludingHold;

        public BananaBend bend;

        /// <summary>
        /// Non-held pulse sound, kept so a failed freetime check can mute it.
        /// </summary>
        public AudioSource audioSource;
    }

    /// <summary>
    /// rowID is stored before the other calls; game.rows[rowID] must exist for the transfer lookup.
    /// </summary>
    public BeatClassic(int rowID)
    {
        this.rowID = rowID;
        RefreshMistakeWeight();
        SetTransferRow(game.rows[rowID].transferTarget);
    }

    /// <summary>
    /// Computes press and release times for up to seven evenly ticked beats with optional swing and
    /// syncopation, then forwards them to Add7BeatsFreetimeFlexible with beatbox numbers ending at
    /// 7. Returns this for chaining.
    /// </summary>
    public BeatClassic Add7BeatsClassic(float _startbeat, float _tick,
        SwingBeatType swingType = SwingBeatType.Normal,
        float customswing = 0,
        float holdTimeInCrotchets = 0,
        int syncoBeat = -1, float syncoSwing = 0,
        int length = 7,
        RDLevelEditor.SoundData customBeatsound = null)
    {
        List<float> list = new List<float>();
        List<float> list2 = new List<float>();
        offset = conductor.BeatToTime(_startbeat);
        tick = _tick;
        defaultTick = _tick;
        swing = customswing;
        this.swingType = swingType;
        // Syncopation only applies for a syncoBeat of 0 to 5; -1 or any larger value disables it.
        bool syncoEnabled = syncoBeat >= 0 && syncoBeat <= 5;
        // i runs from 1 to length, so i - 1 is the zero-based beat index used for the unswung
        // position.
        for (int i = 1; i - 1 < length; i++)
        {
            float swing = 0f;
            // Beats after syncoBeat are pulled earlier by syncoSwing ticks, or by half a tick when
            // syncoSwing isn't positive. Example: syncoBeat 3, tick 1 and syncoSwing 0 move beats
            // 4, 5 and 6 half a crotchet earlier.
            if (syncoEnabled && (i - 1) > syncoBeat)
            {
                if (syncoSwing > 0)
                {
                    swing = -tick * syncoSwing;
                }
                else
                {
                    swing = -tick * 0.5f;
                }
            }
            // Unswung position in crotchets; the swing branches below replace it for selected
            // beats.
            float beatTime = tick * (i - 1) + _startbeat;
            if (this.swingType != SwingBeatType.Normal)
            {
                if (this.swingType == SwingBeatType.SwingCustom)
                {
                    // Swings beats whose overall tick index counted from beat zero is odd: they
                    // move one tick later minus customswing. Example: start 1, tick 1, customswing
                    // 0.33; the first beat has index 1, so it lands at 1.67 instead of 1.
                    if (Mathf.Approximately(Mathf.Round(_startbeat / (tick) + (i - 1)) % 2, 1))
                    {
                        beatTime = tick * i + _startbeat - customswing;
                    }
                }
                else if (this.swingType == SwingBeatType.SwingCustomNew)
                {
                    // Every second beat of the bar (even i) moves one tick later minus
                    // customswing; tick 1, start 0 and customswing 0.33 put the second beat at
                    // 1.67.
                    if (i % 2 == 0)
                    {
                        beatTime = _startbeat + tick * i - customswing;
                    }
                }
                else if (this.swingType == SwingBeatType.SwingCustomReverse)
                {
                    // Odd i lands two ticks after its unswung place minus customswing, and even i
                    // one tick later; with start 0, tick 1 and customswing 0.5 the beats fall at
                    // 1.5, 2, 3.5, 4 and so on.
                    if (i % 2 == 1)
                    {
                        beatTime = tick * (i + 1) + _startbeat - customswing;
                    }
                    else
                    {
                        beatTime = tick * i + _startbeat;
                    }
                }
                else if (this.swingType == SwingBeatType.SwingSimpleThird && i % 2 == 0)
                {
                    // Even i lands a third of a crotchet before the next unswung position; with
                    // tick 0.5 and start 0 the second beat moves from 0.5 to about 0.67.
                    beatTime = tick * i + _startbeat - 1f / 3f;
                }
                else if (this.swingType == SwingBeatType.SwingSimpleQuarter && i % 2 == 0)
                {
                    // Same idea with a quarter crotchet: tick 0.5 puts the second beat at 0.75.
                    beatTime = tick * i + _startbeat - 0.25f;
                }
                else if (this.swingType == SwingBeatType.SwingSimpleCustom && i % 2 == 0)
                {
                    // Same idea with customswing as the distance before the next unswung position.
                    beatTime = tick * i + _startbeat - customswing;
                }
                else if (this.swingType == SwingBeatType.SwingDefineSpacing && i % 2 == 0)
                {
                    // Here customswing is added to the beat's own unswung position instead.
                    beatTime = tick * (i - 1) + _startbeat + customswing;
                }
            }
            // Press time in conductor time, including the syncopation shift.
            float timeToPress = conductor.BeatToTime(beatTime + swing);
            // With pauseOn7thBeat, times at or past six crotchets' length are pushed back by one
            // more crotchet.
            if (timeToPress >= conductor.crotchet * 6f
                && game.currentLevel.pauseOn7thBeat)
            {
                timeToPress += conductor.crotchet;
            }

            list.Add(timeToPress);
            // The release adds the hold length in crotchets to the same beat position used for the
            // press.
            list2.Add(conductor.BeatToTime(beatTime + holdTimeInCrotchets + swing));
        }

        int[] arrBeatboxNumbers = new int[length];
        for (int j = 0; j < length; j++)
        {
            // Numbers always end at 7: length 7 gives 1 to 7, and length 4 gives 4, 5, 6, 7.
            arrBeatboxNumbers[j] = 8 - length + j;
        }

        Add7BeatsFreetimeFlexible(arrBeatboxNumbers, list.ToArray(), list2.ToArray(), false, false, syncoBeat, customBeatsound);
        return this;
    }

    /// <summary>
    /// Converts seven song-relative times into bar-relative times and schedules them on beatboxes 1
    /// to 7 with no holds; arrTimes needs at least seven entries.
    /// </summary>
    public BeatClassic Add7BeatsFreetime(float[] arrTimes, bool _playerDrives7thBeat = false, bool isLenientMargins = false)
    {
        float[] array = new float[7];
        for (int i = 0; i < 7; i++)
        {
            // Scales by RDTime.speed, then subtracts the bar's start as measured from the song
            // start.
            array[i] = (float)((double)arrTimes[i] / RDTime.speed - (conductor.startOfNextBar - conductor.startOfSong));
        }

        Add7BeatsFreetimeFlexible(new int[7] { 1, 2, 3, 4, 5, 6, 7 }, array, null, _playerDrives7thBeat, isLenientMargins);
        return this;
    }

    /// <summary>
    /// Core scheduler. The arrays are indexed together, times are relative to
    /// conductor.startOfNextBar, and a null release array means no beat is held. It builds the
    /// SingleBeat list, then the bends, sounds, input times and explosion time, in that order.
    /// </summary>
    public BeatClassic Add7BeatsFreetimeFlexible(int[] _arrBeatboxNumbers, float[] _arrTimesFromStartOfBar, float[] _arrTimesReleaseFromStartOfBar,
        bool _playerDrives7thBeat = false, bool _isLenientMargins = false,
        int syncoBeat = -1, RDLevelEditor.SoundData customBeatsound = null)
    {
        // A bar whose first entry is beatbox 7 becomes a bomb when the level enables bomb beats;
        // bombs play no pulse sounds.
        if (_arrBeatboxNumbers[0] == 7 && game.currentLevel.bombBeats) bomb = true;
        // Any entry whose release differs from its press marks the bar as held: beatbox 7 sets
        // isHeldClap, and any other beatbox sets hasHeldPulses.
        if (_arrTimesReleaseFromStartOfBar != null)
        {
            for (int i = 0; i < _arrTimesReleaseFromStartOfBar.Length; i++)
            {
                if (!RDUtils.WithinSmallMargin(_arrTimesReleaseFromStartOfBar[i], _arrTimesFromStartOfBar[i]))
                {
                    if (_arrBeatboxNumbers[i] == 7)
                    {
                        isHeldClap = true;
                    }
                    else
                    {
                        hasHeldPulses = true;
                    }
                }
            }
        }
        else
        {
            hasHeldPulses = false;
            // Without release times, releases alias the press times so later code can index both
            // arrays alike.
            _arrTimesReleaseFromStartOfBar = _arrTimesFromStartOfBar;
        }

        isLenientMargins = _isLenientMargins;
        // Player-driven 7th beats always use lenient margins.
        bool playerDrives7thBeat = _playerDrives7thBeat || game.currentLevel.playerDrives7thBeat;
        if (playerDrives7thBeat)
        {
            isLenientMargins = true;
        }

        tick = Mathf.Min(tick, 1f);
        this.playerDrives7thBeat = playerDrives7thBeat;
        // Large placeholder that remains if no entry is beatbox 7, and is then passed on to
        // SetHeartExplosion.
        double inputTimeAB = 99999.0;
        inputTimeSansCalibration = 99999.0;

        // beat timing begins here -->
        for (int i = 0; i < _arrTimesFromStartOfBar.Length; i++)
        {
            bool lastBeat = i >= _arrTimesFromStartOfBar.Length - 1;
            // Absolute times add conductor.startOfNextBar here; the scheduling calls below still
            // receive bar-relative times.
            SingleBeat singleBeat = new SingleBeat
            {
                beatboxNumber = _arrBeatboxNumbers[i],
                timeAbs = conductor.startOfNextBar + _arrTimesFromStartOfBar[i],
                timeReleaseAbs = conductor.startOfNextBar + _arrTimesReleaseFromStartOfBar[i],
                timeToNextBeat = (lastBeat ? 0f : (_arrTimesFromStartOfBar[i + 1] - _arrTimesReleaseFromStartOfBar[i])),
                timeToNextBeatExcludingHold = (lastBeat ? 0f : (_arrTimesFromStartOfBar[i + 1] - _arrTimesFromStartOfBar[i]))
            };
            beats.Add(singleBeat);
        }

        // Needs the full list with timeToNextBeat set, so it runs after the loop.
        BananaBeatsCalculation();

        for (int k = 0; k < beats.Count; k++)
        {
            int beatNumber = beats[k].beatboxNumber;
            // -99 stops processing; entries after it get no sound and no input time.
            if (beatNumber == -99)
            {
                break; // finished adding beats, should ideally be at the end but whatever
            }

            bool is7thBeat = beatNumber == 7;
            // Beatboxes 1 to 6 are audible only where row.show has them; beatbox 7 is audible
            // unless the player drives it.
            bool ordinaryPulseFlag = !is7thBeat && beatNumber > 0 && row.show[beatNumber - 1];
            bool audibleFlag = ordinaryPulseFlag || (is7thBeat && !playerDrives7thBeat);
            bool audibleSkipBeatFlag = Persistence.GetAudibleSkipBeats();
            // Entry 0 is a silent terminator expected only in the last position.
            if (beatNumber == 0)
            {
                audibleFlag = false;
                if (k != beats.Count - 1)
                {
                    Debug.LogWarning("0 found in NOT the last position. this shouldnt be possible");
                }
            }

            if (bomb) audibleFlag = false;
            AudioMixerGroup mixerGroupForBeats = BeatSoundMixerGroup;
            AudioMixerGroup mixerGroupForCounting = CountingVoiceMixerGroup;
            float syncoPitch = 1f;
            // When the level uses synco pitch shift, beats up to syncoBeat and beats after it get
            // two different fixed pitch multipliers; only non-held pulse sounds use them.
            if (game.currentLevel.useSyncoPitchShift && syncoBeat >= 0 && syncoBeat <= 5)
            {
                syncoPitch = k <= syncoBeat ? 0.8333f : 1.2233f;
            }
            if (audibleFlag)
            {
                // Bars without holds play each audible beat through MakeNonHeldBeatSound; held
                // bars take the branch below for every beat.
                if (!hasHeldPulses)
                {
                    MakeNonHeldBeatSound(_arrTimesFromStartOfBar, k, beatNumber, customBeatsound: customBeatsound, syncoPitch: syncoPitch);
                }

                if (hasHeldPulses)
                {
                    // In a held bar, a beat with a real hold gets a start and an end sound, while
                    // an unheld beat plays row.pulseSounds[k] at the alternating pitch. A held 7th
                    // beat gets no sound here; PlayHeldClapSound further down handles it.
                    if (!RDUtils.WithinSmallMargin(_arrTimesReleaseFromStartOfBar[k], _arrTimesFromStartOfBar[k]))
                    {
                        if (!is7thBeat)
                        {
                            float holdTime = _arrTimesReleaseFromStartOfBar[k] - _arrTimesFromStartOfBar[k];
                            if (k == 0)
                            {
                                shouldHeldbeatPulseBeAlt = scrConductor.BeatsoundPitchMode;
                            }

                            bool in2P = row.GetPlayerWeAreGoingToChangeInto() == RDPlayer.P2;
                            // This type only feeds the offset lookup on the next line.
                            GameSoundType soundType = (GameSoundType)(in2P ? 45 : 33);
                            HeldbeatSoundFlag flags = default;
                            // A hold shorter than the offset of that sound type gets the ShortEnd
                            // variant.
                            if (holdTime < RDUtils.GetOffsetForSoundType(soundType))
                            {
                                flags |= HeldbeatSoundFlag.ShortEnd;
                            }

                            if (shouldHeldbeatPulseBeAlt)
                            {
                                flags |= HeldbeatSoundFlag.Alt;
                            }

                            if (in2P)
                            {
                                flags |= HeldbeatSoundFlag.P2;
                            }

                            (GameSoundType end, GameSoundType start) = flags switch
                            {
                                HeldbeatSoundFlag.ShortEnd => (GameSoundType.PulseSoundHoldShortEnd, GameSoundType.PulseSoundHoldStart),
                                HeldbeatSoundFlag.Alt => (GameSoundType.PulseSoundHoldEndAlt, GameSoundType.PulseSoundHoldStartAlt),
                                HeldbeatSoundFlag.ShortEnd | HeldbeatSoundFlag.Alt => (GameSoundType.PulseSoundHoldShortEndAlt, GameSoundType.PulseSoundHoldStartAlt),
                                HeldbeatSoundFlag.P2 => (GameSoundType.PulseSoundHoldEndP2, GameSoundType.PulseSoundHoldStartP2),
                                HeldbeatSoundFlag.ShortEnd | HeldbeatSoundFlag.P2 => (GameSoundType.PulseSoundHoldShortEndP2, GameSoundType.PulseSoundHoldStartP2),
                                HeldbeatSoundFlag.Alt | HeldbeatSoundFlag.P2 => (GameSoundType.PulseSoundHoldEndAltP2, GameSoundType.PulseSoundHoldStartAltP2),
                                HeldbeatSoundFlag.ShortEnd | HeldbeatSoundFlag.Alt | HeldbeatSoundFlag.P2 => (GameSoundType.PulseSoundHoldShortEndAltP2, GameSoundType.PulseSoundHoldStartAltP2),
                                _ => (GameSoundType.PulseSoundHoldEnd, GameSoundType.PulseSoundHoldStart)
                            };
                            // The flags pick the start and end pair, e.g. ShortEnd with P2 gives
                            // PulseSoundHoldShortEndP2 and PulseSoundHoldStartP2, and no flags
                            // give the plain pair. Alt holds scale both pitch bounds by the square
                            // root of the variance multiplier, and the toggle after this makes the
                            // next held beat use the other variant.
                            float beatsoundPitchVarianceMultiplierIfApplicable = shouldHeldbeatPulseBeAlt ? Mathf.Sqrt(scrConductor.BeatsoundPitchVarianceMultiplier) : 1f;
                            shouldHeldbeatPulseBeAlt = !shouldHeldbeatPulseBeAlt;
                            RDGameSoundData data = RDGameSounds.Get(start);
                            RDGameSoundData data2 = RDGameSounds.Get(end);
                            // The start plays at the press and the end at the release. Each uses
                            // its own sound's pan only when the row pan is zero; otherwise it uses
                            // the row pan adjusted for two players.
                            AudioSource audioSource = audioSources.RDAdd(conductor.PlayBeat(start, _arrTimesFromStartOfBar[k], mixerGroupForBeats, row.rowSoundMinPitch * beatsoundPitchVarianceMultiplierIfApplicable, row.rowSoundMaxPitch * beatsoundPitchVarianceMultiplierIfApplicable, (row.rowSoundPan == 0f && data.pan != 0f) ? data.pan : row.rowSoundPanAdjustedFor2P, row.rowSoundVolMultiplier, 0f, true));
                            AudioSource audioSource2 = audioSources.RDAdd(conductor.PlayBeat(end, _arrTimesReleaseFromStartOfBar[k], mixerGroupForBeats, row.rowSoundMinPitch * beatsoundPitchVarianceMultiplierIfApplicable, row.rowSoundMaxPitch * beatsoundPitchVarianceMultiplierIfApplicable, (row.rowSoundPan == 0f && data2.pan != 0f) ? data2.pan : row.rowSoundPanAdjustedFor2P, row.rowSoundVolMultiplier, 0f, true));
                            // conductor.lastScheduledTime is read right after the end sound is
                            // scheduled, so it belongs to that source.
                            audioTimes.RDAdd(audioSource2, conductor.lastScheduledTime);
                            audsrcHoldSounds.Add(audioSource);
                            audsrcHoldSounds.Add(audioSource2);
                            // The start sound is stopped at the absolute release time, so it lasts
                            // at most until the hold ends.
                            if (audioSource != null)
                            {
                                audioSource.SetScheduledEndTime(beats[k].timeReleaseAbs);
                            }
                        }
                    }
                    else
                    {
                        float alternatingBeatPitchMultiplier = GetAlternatingBeatPitchMultiplier(k);
                        AudioSource item = conductor.PlayBeat(row.pulseSounds[k].filename, 1f, _arrTimesFromStartOfBar[k], mixerGroupForBeats, alternatingBeatPitchMultiplier, alternatingBeatPitchMultiplier, row.pulseSounds[k].panPercentage, 0f, true, true);
                        audioSources.RDAdd(item);
                    }
                }

                // Counting voices play for every audible beat when nurse counting or the row's
                // counting voice is on. Nurse counting replaces the row's seven counting sounds on
                // each beat, before they are indexed by beatNumber - 1.
                if (game.nurseCount || row.rowCountingVoiceEnabled)
                {
                    if (game.nurseCount)
                    {
                        row.countingSounds = new RDLevelEditor.SoundData[7];
                        row.SetCountingSounds(RDLevelEditor.CountingVoiceSource.JyiCount);
                    }

                    RDLevelEditor.SoundData soundData = row.countingSounds[beatNumber - 1];
                    AudioSource item2 = conductor.PlayBeat(
                        soundData.filename, _arrTimesFromStartOfBar[k],
                        soundData.volumePercentage, mixerGroupForCounting,
                        soundData.minPitchPercentage, soundData.maxPitchPercentage,
                        soundData.panPercentage == 0 ? row.rowSoundPanAdjustedFor2P : soundData.panPercentage,
                        0f, true, true
                        );
                    audioSources.RDAdd(item2);
                }

                // Syncopation cues go to the CuesoundsParent mixer group at row.syncoPitch.
                // Example with syncoBeat 3: Clap style plays the first-pulse cue at 0, the pull at
                // 3 and the release at 4; Beep style plays low at 0 and 2, mid at 4 and high at 6.
                if (syncoBeat >= 0 && syncoBeat <= 5)
                {
                    string text = string.Empty;
                    if (row.syncoStyle == SyncoStyle.Clap)
                    {
                        if (k == syncoBeat)
                        {
                            text = "sndSyncoPull";
                        }
                        else if (k == syncoBeat + 1)
                        {
                            text = "sndSyncoRelease";
                        }
                        else if (k == 0)
                        {
                            text = "sndSyncoFirstPulse";
                        }
                    }
                    else if (row.syncoStyle == SyncoStyle.Beep)
                    {
                        if (k == 6)
                        {
                            text = "sndSyncopationBeepHigh";
                        }
                        else if (k == syncoBeat + 1)
                        {
                            text = "sndSyncopationBeepMid";
                        }
                        else if (k % 2 == 0 && k <= syncoBeat)
                        {
                            text = "sndSyncopationBeepLow";
                        }
                    }

                    // Beats without a cue leave text empty and schedule nothing.
                    if (text != string.Empty)
                    {
                        AudioSource audioSource2 = audioSources.RDAdd(conductor.PlayBeat(text, _arrTimesFromStartOfBar[k], row.rowSoundVolMultiplier * row.syncoVolume, RDUtils.GetMixerGroup("CuesoundsParent"), row.syncoPitch, row.syncoPitch, row.rowSoundPanAdjustedFor2P, 0f, true, true));
                        audioTimes.RDAdd(audioSource2, conductor.lastScheduledTime);
                    }
                }
            }
            else if (!ordinaryPulseFlag && audibleSkipBeatFlag && !hasHeldPulses && beatNumber != 0)
            {
                // When audible skip beats are on and the bar has no holds, a nonzero beat that is
                // not a shown beatbox 1 to 6 is still played, scaled by
                // gc.beat_audibleSkipBeatGainMultiplier.
                MakeNonHeldBeatSound(_arrTimesFromStartOfBar, k, beatNumber, gc.beat_audibleSkipBeatGainMultiplier, customBeatsound, syncoPitch);
            }

            // inputTimeAB is when the player has to start their input, which is often before a note fires
            if (is7thBeat)
            {
                // The 7th beat sets the input time without calibration, and in held bars the
                // release time too. inputTimeAB then takes the release in held bars, so the
                // explosion counts from the end of the hold.
                inputTimeSansCalibration = beats[k].timeAbs;
                if (hasHeldPulses)
                {
                    releaseTimeSansCalibration = beats[k].timeReleaseAbs;
                }

                // GC.d_auto7th plays the hit sound automatically unless the player drives the
                // beat.
                if (GC.d_auto7th && !playerDrives7thBeat)
                {
                    PlayHitSoundIfNoOthersPlaying(_arrTimesFromStartOfBar[k]);
                }

                if (hasHeldPulses)
                {
                    PlayHeldClapSound(_arrTimesFromStartOfBar[k], _arrTimesReleaseFromStartOfBar[k]);
                }

                inputTimeAB = (hasHeldPulses ? releaseTimeSansCalibration : inputTimeSansCalibration);
            }
        }

        // The explosion time is passed relative to the bar start.
        SetHeartExplosion(inputTimeAB - conductor.startOfNextBar);
        return this;
    }

    /// <summary>
    /// Schedules one pulse at bar-relative time index i, using customBeatsound when given and
    /// otherwise the row's sound for beatNumber. The pitch bounds combine the sound's range, the
    /// alternating multiplier and syncoPitch.
    /// </summary>
    private void MakeNonHeldBeatSound(float[] _arrTimesFromStartOfBar, int i, int beatNumber, float gainMultiplier = 1f, RDLevelEditor.SoundData customBeatsound = null, float syncoPitch = 1f)
    {
        AudioMixerGroup mixerGroupForBeats = BeatSoundMixerGroup;
        float alternatingBeatPitchMultiplier = GetAlternatingBeatPitchMultiplier(i);
        RDLevelEditor.SoundData soundData = customBeatsound ?? row.pulseSounds[beatNumber - 1];
        // The sound's own pan, passed through OverridePanFor2P, wins only when it is nonzero and
        // the row pan is zero.
        AudioSource audioSource = conductor.PlayBeat(soundData.filename, _arrTimesFromStartOfBar[i], soundData.volumePercentage * gainMultiplier, mixerGroupForBeats, soundData.minPitchPercentage * alternatingBeatPitchMultiplier * syncoPitch, soundData.maxPitchPercentage * alternatingBeatPitchMultiplier * syncoPitch, soundData.panPercentage != 0 && row.rowSoundPan == 0 ? RDUtils.OverridePanFor2P(row, soundData.panPercentage) : row.rowSoundPanAdjustedFor2P, 0f, true, true);

        // With no source scheduled, beats[i].audioSource stays null and nothing is added.
        if (audioSource == null)
        {
            return;
        }

        beats[i].audioSource = audioSource;

        // HighPitchOnFirstBeat boosts only index 0. CustomPitchForEachBeat indexes the gc arrays
        // by beatNumber - 1, so they need an entry for each beatbox used.
        if (gc.beatSoundMode == BeatSoundMode.HighPitchOnFirstBeat)
        {
            if (i == 0)
            {
                audioSource.pitch *= gc.beat_firstBeatPitch;
                audioSource.volume *= gc.beat_firstBeatVolume;
            }
        }
        else if (gc.beatSoundMode == BeatSoundMode.CustomPitchForEachBeat)
        {
            audioSource.pitch *= gc.beat_customBeatPitches[beatNumber - 1];
            audioSource.volume *= gc.beat_customBeatVolumes[beatNumber - 1];
        }

        // The name records the final pitch, so it is set after the mode adjustments.
        audioSource.gameObject.name = $"{soundData.filename} -> " +
            $"Bar: {conductor.barNumber} " +
            $"Beat: {beatNumber} " +
            $"i: {i} " +
            $"pitch: {audioSource.pitch}";

        audioSources.RDAdd(audioSource);
    }

    /// <summary>
    /// Returns scrConductor.BeatsoundPitchVarianceMultiplier for alternate beats and 1 otherwise. i
    /// is zero-based: with BeatsoundPitchMode false, i = 1, 3, 5 get the multiplier; with it true,
    /// i = 0, 2, 4, 6 do.
    /// </summary>
    public static float GetAlternatingBeatPitchMultiplier(int i)
    {
        bool isFirstBeatPitch = !scrConductor.BeatsoundPitchMode;
        bool isOddBeat = (i + 1) % 2 == 0;
        float beatsoundPitchVarianceMultiplierIfApplicable = 1f;
        if ((isFirstBeatPitch && isOddBeat) || (!isFirstBeatPitch && !isOddBeat))
        {
            beatsoundPitchVarianceMultiplierIfApplicable = scrConductor.BeatsoundPitchVarianceMultiplier;
        }

        return beatsoundPitchVarianceMultiplierIfApplicable;
    }

    /// <summary>
    /// Takes the hit time relative to the bar start, adds crotchetsToExplode crotchets, optionally
    /// rounds up to a whole crotchet, and stores an absolute time. Example: a hit at 2.1 s, a
    /// crotchet of 0.5 s and one crotchet to explode give 2.6, rounded to 3.0 with GatherAndCeil,
    /// so explodeTimeAbs is startOfNextBar + 3.0.
    /// </summary>
    public void SetHeartExplosion(double hittimeFSAB)
    {
        double num = hittimeFSAB + game.currentLevel.crotchetsToExplode * conductor.crotchet;
        if (game.currentLevel.heartExplodeType == HeartExplodeType.GatherAndCeil)
        {
            // Rounding happens while the time is still bar-relative, so the multiples are counted
            // from the bar start.
            num = RDUtils.CeilToNearestMultiple(num, conductor.crotchet);
        }

        explodeTimeAbs = num + conductor.startOfNextBar;
    }

    /// <summary>
    /// Dead beats do nothing, including base.Update. Held bars go through UpdateBeatboxStatuses,
    /// which falls back to UpdateCurrentBeatbox when nothing is rolling.
    /// </summary>
    public override void Update()
    {
        if (dead) return;

        if (hasHeldPulses)
        {
            UpdateBeatboxStatuses();
        }
        else
        {
            UpdateCurrentBeatbox();
        }

        base.Update();
    }

    /// <summary>
    /// Counts the beats whose press time visualPos has passed and turns the count into the latest
    /// array index and beatbox number. It also handles the -99 terminator and freetime gating, and
    /// sets shouldCallRefresh on a change.
    /// </summary>
    public void UpdateCurrentBeatbox()
    {
        // Guard for a row index beyond game.rows; it only logs and leaves the state unchanged.
        if (rowID >= game.rows.Length)
        {
            RDClassDll.printem($"rowID is {rowID} and game.rows.Length is {game.rows.Length}");
            return;
        }

        int currentCount = 0;
        int holdCount = 0;
        for (int i = 0; i < beats.Count; i++)
        {
            // Beats are ordered, so the first press not yet passed ends the count.
            if (conductor.visualPos <= beats[i].timeAbs)
            {
                break;
            }

            if (!hasHeldPulses)
            {
                currentCount++;
                continue;
            }

            // In held bars, a passed beat on beatboxes 1 to 6 whose pulseMode is 'x', or that lies
            // outside row.show, waits in holdCount. It is added only when a later counted beat
            // passes. Example: if box 3 is 'x', the count is 2 after boxes 1 to 3 pass and jumps
            // to 4 after box 4.
            int beatNumber = beats[i].beatboxNumber - 1;
            if (beatNumber >= 0 && beatNumber < 6)
            {
                bool hasPulseInRow = false;
                if (beatNumber < row.show.Length)
                {
                    hasPulseInRow = row.beatboxes[beatNumber].pulseMode != 'x';
                }

                if (!hasPulseInRow)
                {
                    holdCount++;
                    continue;
                }

                currentCount++;
                currentCount += holdCount;
                holdCount = 0;
            }
            else
            {
                currentCount++;
                currentCount += holdCount;
                holdCount = 0;
            }
        }

        int previousActivatedArrayPosition = currentActivatedArrayPosition;
        // -1 before any beat has passed.
        currentActivatedArrayPosition = currentCount - 1;
        justPulsed = previousActivatedArrayPosition != currentActivatedArrayPosition;
        int prev = currentBeatbox;
        int num = 0;
        if (currentActivatedArrayPosition >= 0)
        {
            // num stays 0 while no beat has passed.
            num = this.beats[currentActivatedArrayPosition].beatboxNumber;
        }

        // The -99 terminator destroys the beat and refreshes every beatbox at once.
        if (num == -99)
        {
            DestroyBeat(false, true, true, -1);
            foreach (scrBeatbox bb in row.ent.classicRowController.beatboxes)
            {
                bb.RefreshPulseStatus();
            }
        }

        currentBeatbox = num;
        // Capping at 6 keeps the 7th beat from counting as reached when the player drives it.
        if (playerDrives7thBeat)
        {
            currentBeatbox = Mathf.Min(6, num);
        }

        if (prev != currentBeatbox || justPulsed)
        {
            // With a freetime event and no holds, the event's conditionals are checked when the
            // beatbox reaches the event's pulse plus one. Passing keeps later changes refreshing;
            // failing mutes every stored pulse sound and destroys the beat. Until a check passes,
            // no refresh is requested.
            if (freeTimeEvent != null && !hasHeldPulses)
            {
                if (currentBeatbox == freeTimeEvent.pulse + 1)
                {
                    firstFreeTimeExecuted = freeTimeEvent.CheckConditionals();
                    if (firstFreeTimeExecuted)
                    {
                        shouldCallRefresh = true;
                    }
                    else
                    {
                        foreach (var bb in beats)
                        {
                            if (bb.audioSource != null)
                            {
                                bb.audioSource.volume = 0f;
                            }
                        }

                        DestroyBeat(true, true, true, -1);
                    }
                }
                else if (firstFreeTimeExecuted)
                {
                    shouldCallRefresh = true;
                }
            }
            else
            {
                shouldCallRefresh = true;
            }
        }
    }

    /// <summary>
    /// Marks a beatbox Rolling while visualPos lies strictly between the press and release of one
    /// of its beats whose pulseMode isn't 'x', and sets currentBeatbox to -1 in that case.
    /// </summary>
    private void UpdateBeatboxStatuses()
    {
        // A copy is needed because the loop overwrites beatboxStatuses in place.
        BeatboxStatus[] prev = (BeatboxStatus[])beatboxStatuses.Clone();
        bool possibleHeldNoteChanging = false;
        for (int i = 1; i < 7; i++)
        {
            BeatboxStatus st = BeatboxStatus.Flat;
            for (int j = 0; j < beats.Count; j++)
            {
                if (i == beats[j].beatboxNumber
                    && row.beatboxes[i - 1].pulseMode != 'x'
                    && conductor.visualPos > beats[j].timeAbs
                    && conductor.visualPos < beats[j].timeReleaseAbs)
                {
                    st = BeatboxStatus.Rolling;
                    possibleHeldNoteChanging = true;
                    currentBeatbox = -1;
                }
            }

            beatboxStatuses[i - 1] = st;
        }

        // While any box is rolling, a refresh is flagged if any of the six statuses equals its
        // snapshot value; with none rolling, UpdateCurrentBeatbox runs instead.
        if (possibleHeldNoteChanging)
        {
            bool requiresRefresh = false;
            for (int k = 0; k < beatboxStatuses.Length; k++)
            {
                if (beatboxStatuses[k] == prev[k])
                {
                    requiresRefresh = true;
                }
            }

            if (requiresRefresh)
            {
                shouldCallRefresh = true;
            }
        }
        else
        {
            UpdateCurrentBeatbox();
        }
    }

    /// <summary>
    /// Consumes shouldCallRefresh once per frame, skipping beatboxes already refreshed this frame;
    /// without row.ent the flag stays set for a later frame.
    /// </summary>
    public override void LateUpdate()
    {
        if (row.ent != null && shouldCallRefresh)
        {
            foreach (scrBeatbox bb in row.ent.classicRowController.beatboxes)
            {
                if (bb.beatboxRefreshedThisFrame == false)
                {
                    bb.RefreshPulseStatus();
                }
            }

            shouldCallRefresh = false;
        }

        base.LateUpdate();
    }

    /// <summary>
    /// Shifts press times back by timeDiff, and release times only in held bars.
    /// </summary>
    public override void MoveBackBy(double timeDiff)
    {
        base.MoveBackBy(timeDiff);
        for (int i = 0; i < beats.Count; i++)
        {
            beats[i].timeAbs -= timeDiff;
        }

        if (hasHeldPulses)
        {
            for (int j = 0; j < beats.Count; j++)
            {
                beats[j].timeReleaseAbs -= timeDiff;
            }
        }
    }

    /// <summary>
    /// Sets each beat's visual bend by comparing its gap to the next beat with a typical gap. It
    /// needs at least three beats.
    /// </summary>
    private void BananaBeatsCalculation()
    {
        if (beats.Count < 3) return;

        Dictionary<float, int> timeDifferenceCount = new Dictionary<float, int>();
        int commonCount = 0;
        foreach (var beat in beats)
        {
            // Gaps are rounded to three decimals, and zero gaps such as the last beat's are
            // ignored. Each count grows by one at a time, so commonCount ends as the largest
            // count.
            float roundedTime = (float)Math.Round(beat.timeToNextBeat, 3);
            if (roundedTime == 0) continue;
            if (!timeDifferenceCount.TryAdd(roundedTime, 1))
            {
                timeDifferenceCount[roundedTime]++;
            }
            if (timeDifferenceCount[roundedTime] > commonCount) commonCount++;
        }

        // With more than four beats, only the most frequent gaps are kept; otherwise every
        // distinct gap is kept. The list is sorted descending and its middle entry becomes
        // baseBeat: gaps 0.5, 0.5, 1.0, 0.5 leave only 0.5, so baseBeat is 0.5.
        bool useCommonCount = beats.Count > 4;
        List<float> filteredList = new();
        foreach (var pair in timeDifferenceCount)
        {
            float time = pair.Key;
            if (pair.Value >= commonCount || !useCommonCount)
                filteredList.Add(time);
        }

        if (filteredList.Count == 0) return;
        filteredList.Sort((x, y) => y.CompareTo(x));
        float baseBeat = filteredList[filteredList.Count / 2];

        int localBendCounter = 0;
        int indexOfLastNonNormalBend = 0;
        // A gap more than 0.01 longer than baseBeat makes this beat Pull and the next one Release.
        // A shorter gap makes this beat ReleaseNoSpring and turns the previous beat into Pull
        // unless it is ReleaseNoSpring. Two or more matching gaps in a row set the beat at
        // indexOfLastNonNormalBend, initially 0, to Straight. Example: with base 0.5, a 1.0 gap
        // after beat 2 makes beat 2 Pull and beat 3 Release.
        for (int i = 0; i < beats.Count - 1; i++)
        {
            var currentBeat = beats[i];
            double timeDifference = currentBeat.timeToNextBeat - baseBeat;
            bool shouldPull = timeDifference > 0.01;
            bool shouldRelease = timeDifference < -0.01;
            bool notOffBeat = !shouldPull && !shouldRelease;
            localBendCounter = notOffBeat ? localBendCounter + 1 : 0;
            if (shouldPull)
            {
                currentBeat.bend = BananaBend.Pull;
                var nextBeat = beats[i + 1];
                nextBeat.bend = BananaBend.Release;
                indexOfLastNonNormalBend = i + 1;
            }
            if (shouldRelease)
            {
                currentBeat.bend = BananaBend.ReleaseNoSpring;
                if (i > 0 && beats[i - 1].bend != BananaBend.ReleaseNoSpring)
                {
                    beats[i - 1].bend = BananaBend.Pull;
                }
            }
            if (localBendCounter > 1)
            {
                beats[indexOfLastNonNormalBend].bend = BananaBend.Straight;
            }
        }

        // detect an alternating pull/release pattern and set the first beat's bend to match
        bool seems3xSpeedIntended = true;
        // Beats 1 to Count - 2 must alternate, with Pull at odd indices and Release at even ones;
        // the first mismatch cancels the pattern.
        for (int i = 1; i < beats.Count - 1; i++)
        {
            BananaBend b = beats[i].bend;
            bool isOddBeat = (i + 1) % 2 == 0;
            bool igarveRix = !isOddBeat;
            bool nonMatchedOdd = isOddBeat && b != BananaBend.Pull;
            bool nonMatchedEven = igarveRix && b != BananaBend.Release;
            if (nonMatchedOdd || nonMatchedEven)
            {
                seems3xSpeedIntended = false;
                break;
            }
        }
        // The first beat then gets InitialPull when its press and release times differ, and
        // SpringPrep otherwise.
        if (seems3xSpeedIntended)
        {
            bool holdMode = beats[0].timeAbs != beats[0].timeReleaseAbs;
            beats[0].bend = holdMode ? BananaBend.InitialPull : BananaBend.SpringPrep;
        }
    }
}
