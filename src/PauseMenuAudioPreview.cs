/*
 * Plays short audio previews for pause-menu settings and glossary entries. It picks clips based on
 * the setting being shown and routes them to a named mixer group. PlayPreviewAudio always calls
 * StopPreviewAudio first, then dispatches on the PauseContentName: single clips go to
 * PreviewAudioPlaySound, and timed runs go to PlaySoundSequence, either directly or through
 * PlayGarveRixs. Every AudioSource these paths create goes into audioSources, and every DOTween
 * delayed call goes into lastPreviewTweens, so the next stop can silence and cancel all of them.
 * Counters such as lastCount, oneshotPhraseProgress and subdivThree persist between calls, so
 * repeated previews step through a cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

#pragma warning disable
public static class PauseMenuAudioPreview
{
    /// <summary>
    /// Shared by every play path and emptied only by StopPreviewAudio, which stops and destroys
    /// each entry.
    /// </summary>
    static List<AudioSource> audioSources = new List<AudioSource>();

    /// <summary>
    /// Asks AudioManager to find or load the four hold-start clips under the Sfx/Beatsounds/ path.
    /// The returned clips are discarded, so only the lookup or load side effect matters.
    /// </summary>
    static void Start()
    {
        void PrepareHoldSound(string sound)
        {
            var id = $"Sfx/Beatsounds/{sound}";
            Singleton<AudioManager>.Instance.FindOrLoadAudioClip(id);
        }
        
        PrepareHoldSound("sndHoldStartTamb");
        PrepareHoldSound("sndHoldStartTambAlt");
        PrepareHoldSound("sndHoldStartShaker");
        PrepareHoldSound("sndHoldStartShakerAlt");
    }

    /// <summary>
    /// soundToPlay is read only by the glossary cases, where it carries a key string such as
    /// "enum.SoundEffect.Kick". The other cases either overwrite it with a random pick or ignore
    /// it.
    /// </summary>
    public static void PlayPreviewAudio(PauseContentName name, string soundToPlay = "")
    {
        // Runs before anything new starts, so a new preview cuts off the previous one's sources
        // and any of its delayed plays still queued.
        StopPreviewAudio();

        switch (name)
        {
            // Master and music volume play nothing; the stop above still silences any earlier
            // preview.
            case PauseContentName.Volume:
            case PauseContentName.MusicVolume:
            {
                break;
            }
            case PauseContentName.GameplayVolume:
            case PauseContentName.BeatsoundsVolume:
            case PauseContentName.BeatsoundPitchVariance:
            case PauseContentName.BeatsoundPitchMode:
            {
                PlayGarveRixs();
                break;
            }
            case PauseContentName.HitsoundsVolume:
            {
                soundToPlay = RDUtils.GetRandomItem("sndClapHit", "sndClapHitP2", "sndReverbClap", "sndClapHitEcho");
                PreviewAudioPlaySound(soundToPlay, "HitsoundsParent");
                break;
            }
            case PauseContentName.CuesoundsVolume:
            {
                // Joins a random voice prefix with the current word. oneshotPhraseProgress walks
                // the seven entries of oneshotWords and wraps from index 6 to 0, so after
                // "AndStop_Stop" the next preview uses "RDGS_Rea".
                soundToPlay = RDUtils.GetRandomItem("sndJyi - ", "sndIan - ") + oneshotWords[oneshotPhraseProgress];
                PreviewAudioPlaySound(soundToPlay, "CuesoundsParent");
                
                if (oneshotPhraseProgress >= oneshotWords.Length - 1) oneshotPhraseProgress = 0;
                else oneshotPhraseProgress++;
                break;
            }
            case PauseContentName.FeedbackVolume:
            {
                soundToPlay = RDUtils.GetRandomItem("sndExplodeNewv1_1", "sndExplodeNewv1_2", "sndExplodeNewv1_3", "sndMistakeSmall3", "sndMistakeBig", "sndMenuPop");
                PreviewAudioPlaySound(soundToPlay, "FeedbackSoundsParent");
                break;
            }
            case PauseContentName.DialogueVolume:
            {
                soundToPlay = RDUtils.GetRandomItem("sndSpeechIan", "sndSpeechPaige", "sndSpeechLogan", "sndSpeechHailey", "sndSpeechSamurai");
                var src = PreviewAudioPlaySound(soundToPlay, "DialogueParent");

                // Retriggers the same source nine times, 0.065 s apart (0 to 0.52 s). Each
                // retrigger gets a random volume, scaled by GlobalOtherSoundVolume and clamped to
                // 0–1, and a small random pitch. Each delayed call is tracked so a stop cancels
                // the ones still pending.
                for (int i = 0; i < 9; i++)
                {
                    lastPreviewTweens.RDAdd(DOVirtual.DelayedCall(i * 0.065f, () =>
                    {
                        src.volume = Mathf.Clamp(RXRandom.Range(0.91f, 1.1f) * scrConductor.GlobalOtherSoundVolume, 0, 1);
                        src.pitch = Mathf.Clamp(RXRandom.Range(0.97087383f, 1.03f), 0, 3);
                        src.Play();
                    }));
                }
                break;
            }
            case PauseContentName.InterfaceVolume:
            {
                PreviewAudioPlaySound("sndTestTone1", "InterfaceSoundsParent");
                break;
            }
            case PauseContentName.CountingVoiceVolume:
            {
                // Appends lastCount + 1 to a randomly chosen counting set, so clip numbers run 1
                // to 7. With lastCount at 6 it plays "...7", increments to 7 and resets to 0.
                soundToPlay = RDUtils.GetRandomItem(
                    "sndJyi - ChineseCount", "sndJyi - ChineseCountFast", "sndJyi - ChineseCountCalm",
                    "sndIan - ChineseCount", "sndIan - ChineseCountFast", "sndIan - ChineseCountCalm"
                    ) + (lastCount + 1).ToString();
                
                PreviewAudioPlaySound(soundToPlay, "CountingVoice");

                lastCount++;
                if (lastCount == 7) lastCount = 0;
                break;
            }
            case PauseContentName.EditorUIVolume:
            {
                soundToPlay = RDUtils.GetRandomItem("sndEditorEventCreate", "sndEditorEventCut", "sndEditorEventDelete", "sndEditorEventSelect", "sndEditorEventDeselect", "sndEditorEventDisable", "sndEditorEventEnable");
                PreviewAudioPlaySound(soundToPlay, "LevelEditorParent");
                break;
            }
            case PauseContentName.PanningStrength:
            case PauseContentName.PanningInvert:
            {
                // Five test tones panned from -1 to 1 in steps of 0.5, all requested in the same
                // call.
                PreviewAudioPlaySound("sndTestTone1", "InterfaceSoundsParent", pan: -1);
                PreviewAudioPlaySound("sndTestTone2", "InterfaceSoundsParent", pan: -0.5f);
                PreviewAudioPlaySound("sndTestTone3", "InterfaceSoundsParent", pan: 0f);
                PreviewAudioPlaySound("sndTestTone4", "InterfaceSoundsParent", pan: 0.5f);
                PreviewAudioPlaySound("sndTestTone5", "InterfaceSoundsParent", pan: 1f);
                RDBaseDllDummy.printem($"audiosources in list: {audioSources.Count()}");

                break;
            }
            case PauseContentName.PanningStrength2P:
            {
                // Two seven-beat runs with is2P set, so both use the fixed 0.3 s step rather than
                // a random one and stay in step with each other.
                PlayGarveRixs("sndShaker", true, GC.PanP1);
                PlayGarveRixs("sndKick", true, GC.PanP2);
                break;
            }
            case PauseContentName.RowInfoCuesGlossary:
            {
                // Maps a narration key to its clip. Unknown keys become an empty string, which
                // PreviewAudioPlaySound turns into a null return, so nothing plays.
                soundToPlay = soundToPlay switch
                {
                    "enum.NarrateInfoType.Connect" => "sndPatientConnect",
                    "enum.NarrateInfoType.Update" => "sndPatientUpdate",
                    "enum.NarrateInfoType.Disconnect" => "sndPatientDisconnect",
                    "enum.NarrateInfoType.Online" => "sndOttoActivate",
                    "enum.NarrateInfoType.Offline" => "sndOttoDeactivate",
                    _ => "",
                };

                PreviewAudioPlaySound(soundToPlay, "CuesoundsParent");
                break;
            }
            case PauseContentName.BeatsoundsGlossary:
            {
                // Replaces the key prefix, so "enum.SoundEffect.Kick" becomes "sndKick".
                soundToPlay = soundToPlay.Replace("enum.SoundEffect.", "snd");
                PlayGarveRixs(soundToPlay);
                break;
            }
            case PauseContentName.HitsoundsGlossary:
            {
                soundToPlay = soundToPlay.Replace("enum.SoundEffect.", "snd");
                PreviewAudioPlaySound(soundToPlay, "HitsoundsParent");
                break;
            }
            case PauseContentName.HeartExplosionsGlossary:
            {
                // "enum.SoundGlossary.HeartExplosion2" becomes "sndExplodeNewv1_2".
                soundToPlay = soundToPlay.Replace("enum.SoundGlossary.HeartExplosion", "sndExplodeNewv1_");
                PreviewAudioPlaySound(soundToPlay, "HeartExplosionsParent");
                break;
            }
            case PauseContentName.HeartCracksGlossary:
            {
                // Both values stay at 1 except for the two late variants, which set them to 1.25
                // and 0.8.
                float multi = 1;
                float volumeMulti = 1;

                switch (soundToPlay)
                {
                    case "enum.SoundGlossary.MistakeSmallEarly":
                        soundToPlay = "sndMistakeSmall3";
                        break;
                    case "enum.SoundGlossary.MistakeSmallLate":
                        soundToPlay = "sndMistakeSmall3";
                        multi = 1.25f;
                        volumeMulti = 0.8f;
                        break;
                    case "enum.SoundGlossary.MistakeLargeEarly":
                        soundToPlay = "sndMistakeBig";
                        break;
                    case "enum.SoundGlossary.MistakeLargeLate":
                        soundToPlay = "sndMistakeBig";
                        multi = 1.25f;
                        volumeMulti = 0.8f;
                        break;
                    // An unmatched key is logged and then still passed on unchanged as the clip
                    // name below.
                    default:
                        Debug.LogError($"Sound not found: {soundToPlay}");
                        break;
                }

                PreviewAudioPlaySound(soundToPlay, "MistakesParent", multi, volumeMulti);
                break;
            }
            case PauseContentName.ClassicCuesGlossary:
            {
                // Counting entries play on the default random step of about 0.25–0.35 s. Held-beat
                // entries pass isHeldbeat with a fixed 0.3 s step, so each start clip is cut off
                // when its end clip is due.
                switch (soundToPlay)
                {
                    case "enum.CountingVoiceSource.BirdCount":
                        PlaySoundSequence(new string[]
                        {
                            "sndBird1", "sndBird3", "sndBird5", "sndBird7"
                        }, "CountingVoice");
                        break;

                    case "enum.CountingVoiceSource.WhistleCount":
                        PlaySoundSequence(new string[]
                        {
                            "sndWhistle1", "sndWhistle3", "sndWhistle5", "sndWhistle7"
                        }, "CountingVoice");
                        break;

                    case "enum.CountingVoiceSource.OwlCount":
                        PlaySoundSequence(new string[]
                        {
                            "sndOwl1", "sndOwl4", "sndOwl7"
                        }, "CountingVoice");
                        break;

                    case "enum.SoundGlossary.HeldbeatsP1":
                        PlaySoundSequence(new string[]
                        {
                            "sndHoldStartTamb", "sndHoldEndTambShort", "sndHoldStartTambAlt", "sndHoldEndTambShortAlt",
                            "sndHoldStartTamb", "sndHoldEndTambShort", "sndHoldStartTambAlt", "sndHoldEndTambShortAlt"
                        }, "BeatsoundsParent", false, true);
                        break;

                    case "enum.SoundGlossary.HeldbeatsP2":
                        PlaySoundSequence(new string[]
                        {
                            "sndHoldStartShaker", "sndHoldEndShakerShort", "sndHoldStartShakerAlt", "sndHoldEndShakerShortAlt",
                            "sndHoldStartShaker", "sndHoldEndShakerShort", "sndHoldStartShakerAlt", "sndHoldEndShakerShortAlt"
                        }, "BeatsoundsParent", false, true);
                        break;
                    default:
                        Debug.LogError($"Sound not found: {soundToPlay}");
                        break;
                }
                break;
            }
            case PauseContentName.OneshotCuesGlossary:
            {
                switch (soundToPlay)
                {
                    case "enum.SoundGlossary.Vibraslap":
                        PreviewAudioPlaySound("sndVibraslap", "SpecialOneshotCues");
                        break;
                    case "enum.SoundGlossary.Squareshot":
                        PreviewAudioPlaySound("sndSquareshot", "BeatsoundsParent");
                        break;
                    case "enum.SoundGlossary.Triangleshots":
                        // subdivThree flips on each Triangleshots preview, so runs alternate
                        // between two shots and three shots. The first run plays two because the
                        // flag starts false.
                        if (subdivThree) 
                        {
                            PlaySoundSequence(new string[]
                            {
                                "sndTriangleshot1", "sndTriangleshot2", "sndTriangleshot3"
                            }, "BeatsoundsParent", false, false);
                        } else
                        {
                            PlaySoundSequence(new string[]
                            {
                                "sndTriangleshot1", "sndTriangleshot2",
                            }, "BeatsoundsParent", false, false);
                        }
                        subdivThree = !subdivThree;

                        break;
                    case "enum.SoundGlossary.FreezeshotCue":
                        PlaySoundSequence(new string[]
                        {
                            "sndFreezeshotCueLow", "sndFreezeshotCueHigh",
                        }, "SpecialOneshotCues");
                        break;
                    case "enum.SoundGlossary.FreezeshotHit":
                        // isFreezeOrBurnHit puts the final cymbal on the same grid step as the
                        // clip before it.
                        PlaySoundSequence(new string[]
                        {
                            "sndFreezeshotCueHigh", "sndFreezeshotCueLow", "sndFreezeshotCymbal"
                        }, "SpecialOneshotCues", isFreezeOrBurnHit: true);
                        break;
                    case "enum.SoundGlossary.BurnshotCue":
                        PlaySoundSequence(new string[]
                        {
                            "sndBurnshotCueLow", "sndBurnshotCueHigh",
                        }, "SpecialOneshotCues");
                        break;
                    case "enum.SoundGlossary.BurnshotHit":
                        PlaySoundSequence(new string[]
                        {
                            "sndBurnshotCueHigh", "sndBurnshotCueLow", "sndBurnshotCymbal"
                        }, "SpecialOneshotCues", isFreezeOrBurnHit: true);
                        break;

                    case "enum.SoundGlossary.BlastbeatStart":
                        PlaySoundSequence(new string[]
                        {
                            "sndRefereeShort", "sndRefereeLow", "sndRefereeShort", "sndRefereeLow",
                        }, "SpecialOneshotCues");
                        break;

                    case "enum.SoundGlossary.BlastbeatEnd":
                        PlaySoundSequence(new string[]
                        {
                            "sndRefereeHigh", "sndRefereeHigh", "sndRefereeLow"
                        }, "SpecialOneshotCues");
                        break;

                    default:
                        Debug.LogError($"Sound not found: {soundToPlay}");
                        break;
                }
                break;
            }
        }
    }

    /// <summary>
    /// An empty name returns null without creating or tracking anything. Otherwise the new source
    /// is added to audioSources, so StopPreviewAudio can reach it, and is returned for further
    /// tweaking.
    /// </summary>
    public static AudioSource PreviewAudioPlaySound(string soundToPlay, string mixerPath = "InterfaceSoundsParent", float volume = 1, float pitch = 1, float pan = 0)
    {
        if (soundToPlay == string.Empty) return null;
        return audioSources.RDAdd(scrConductor.PlayImmediately(soundToPlay, volume, RDUtils.GetMixerGroup(mixerPath),
            pitch: pitch, pan: pan, ignoreListenerPause: false, levelEditor: true));
    }

    /// <summary>
    /// With no clip given, one of six beat sounds is picked at random. The run is seven copies
    /// played as beats (isBeats true), so alternating pitch can apply. randomizeSpeed is false only
    /// for two-player previews, giving them the fixed 0.3 s step.
    /// </summary>
    private static void PlayGarveRixs(string soundToPlay = "", bool is2P = false, float pan = 0)
    {
        if (soundToPlay == "") soundToPlay = RDUtils.GetRandomItem("sndShaker", "sndKick", "sndKickChroma", "sndSizzle", "sndStick", "sndHatTight");

        PlaySoundSequence(new string[]
        {
            soundToPlay, soundToPlay, soundToPlay, soundToPlay, soundToPlay, soundToPlay, soundToPlay
        }, "BeatsoundsParent", true, false, false, is2P ? false : true, pan: pan);
    }


    /// <summary>
    /// Places each clip so its audible start, after its own lead-in from RDSongOffsets, lands on a
    /// grid of speed seconds measured from the first clip's lead-in. Clip 0 starts at delay 0 and
    /// stores its offset in firstOffset; clip i starts at firstOffset + speed*i minus its own
    /// offset. Example: speed 0.3, first offset 0.05, clip 2 offset 0.02 gives 0.05 + 0.6 - 0.02 =
    /// 0.63 s.
    /// </summary>
    private static void PlaySoundSequence(string[] soundsToPlay, string mixerPath, bool isBeats = false, bool isHeldbeat = false, bool isFreezeOrBurnHit = false, bool randomizeSpeed = true, float pan = 0)
    {
        // A random step between 0.25 and 0.35 s is drawn once per sequence, so spacing is even
        // within one preview but varies between previews.
        float speed = randomizeSpeed ? RXRandom.Range(0.25f, 0.35f) : 0.3f;
        float iterationPitch = 1;


        for (int i = 0; i < soundsToPlay.Length; i++)
        {
            // Alternating pitch applies only when the pitch variance multiplier differs from 1;
            // otherwise iterationPitch stays at 1. Held beats use i / 2, so each start clip and
            // its end clip share a pitch.
            if (scrConductor.BeatsoundPitchVarianceMultiplier != 1)
            {
                if (isBeats) iterationPitch = BeatClassic.GetAlternatingBeatPitchMultiplier(i);
                if (isHeldbeat) iterationPitch = BeatClassic.GetAlternatingBeatPitchMultiplier(i / 2);
            }

            var soundReference = soundsToPlay[i];
            var src = scrConductor.PlayImmediately(soundsToPlay[i], 1f, RDUtils.GetMixerGroup(mixerPath), iterationPitch, pan, false, true, true);

            audioSources.RDAdd(src);

            float soundOffset = RDSongOffsets.instance.Get(soundReference).offset;
            
            // Divides the lead-in by the pitch, since a clip played faster reaches its audible
            // start sooner; at pitch 1.25, an offset of 0.05 becomes 0.04.
            soundOffset /= iterationPitch;
            float offset = speed * i;
            // For three clips at step 0.3, the last one is placed at 0.3 instead of 0.6, the same
            // grid time as the middle clip.
            if (isFreezeOrBurnHit && i == soundsToPlay.Length - 1) offset = speed * (i - 1);
            float delayReference = 0;
            // firstOffset must be written on the first pass before any later pass reads it; that
            // pass itself is left with delay 0.
            if (i == 0)
            {
                firstOffset = soundOffset;
            } else
            {
                delayReference = firstOffset + offset - soundOffset;
            }

            lastPreviewTweens.RDAdd(DOVirtual.DelayedCall(delayReference, () =>
            {
                src.Play();
            }));

            // Start clips sit at even indices in the held-beat lists, so each one is stopped at
            // firstOffset + speed*(i+1), the grid time of the end clip that follows it.
            if (isHeldbeat && (i % 2) == 0)
            {
                lastPreviewTweens.RDAdd(DOVirtual.DelayedCall(firstOffset + speed * (i + 1), () =>
                {
                    src.Stop();
                }));
            }
        }

    }

    /// <summary>
    /// Position in the counting cycle, kept between 0 and 6 by the counting case.
    /// </summary>
    private static int lastCount = 0;
    private static int oneshotPhraseProgress = 0;
    /// <summary>
    /// Stepped through in order by oneshotPhraseProgress, one word per preview.
    /// </summary>
    private static readonly string[] oneshotWords = { "RDGS_Rea", "RDGS_Dy", "RDGS_Get", "RDGS_Set", "RDGS_Go", "AndStop_And", "AndStop_Stop" };
    /// <summary>
    /// Pending delayed plays and stops; killed and cleared by StopPreviewAudio so none fire after a
    /// new preview starts.
    /// </summary>
    private static List<Tween> lastPreviewTweens = new();
    /// <summary>
    /// Flipped on every Triangleshots preview and never reset elsewhere.
    /// </summary>
    private static bool subdivThree = false;
    /// <summary>
    /// Shared between loop passes of PlaySoundSequence and overwritten at the start of each
    /// sequence.
    /// </summary>
    private static float firstOffset = 0;

    /// <summary>
    /// First stops and destroys each tracked source, then kills every queued delayed call, leaving
    /// both lists empty for the next preview.
    /// </summary>
    public static void StopPreviewAudio()
    {
        if (audioSources.Count > 0)
        {
            foreach (var source in audioSources)
            {
                // Sources whose objects were already destroyed compare equal to null in Unity and
                // are skipped rather than stopped again.
                if (source == null) continue;
                source.Stop();
                // Destroys only the AudioSource component, not the GameObject it sits on.
                UnityEngine.Object.Destroy(source);
            }
            audioSources.Clear();
        }

        if (lastPreviewTweens.Count > 0) {
            foreach (var tween in lastPreviewTweens) {
                tween.Kill();
            }
            lastPreviewTweens.Clear();
        }
    }
}
