/*
 * Caches, creates and plays sounds. Clips are stored in audioLib by name. FindOrLoadAudioClip
 * loads them from Resources, and the FindOrLoadAudioClipExternal coroutine loads them from disk
 * under a '*external' key suffix. The static Play, PlayImmediately and PlayExternal wrappers
 * forward to Instance, and each call builds a new AudioSource through MakeSource, which records it
 * in liveSources. Update removes sources that have stopped and fades each music track up or down
 * according to its flag in tracksActive, a list kept index-aligned with musicTracks. Awake must
 * run before any lookup because it builds the mixer group table and the caches.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using MP3Sharp;

/// <summary>
/// The outcome yielded by FindOrLoadAudioClipExternal: a result type plus the clip, which is null
/// for the error outcomes.
/// </summary>
public struct RDAudioLoadResult {
    public RDAudioLoadType type;
    public AudioClip clip;

    public RDAudioLoadResult(RDAudioLoadType type, AudioClip clip) {
        this.type = type;
        this.clip = clip;
    }

    /// <summary>
    /// A missing clip prints as (null) instead of throwing on clip.name.
    /// </summary>
    public string ToString() {
        string clipname = clip == null ? "(null)" : clip.name;
        return "type: " + type.ToString() + " clip: " + clipname;
    }
}

public class AudioManager : Singleton<AudioManager> {
    /// <summary>
    /// Clip cache. Resources clips are keyed by bare file name with no folder, and disk clips by
    /// file name with extension plus '*external', which keeps the two kinds apart.
    /// </summary>
    public Dictionary<string, AudioClip> audioLib;
    public Dictionary<string, MP3Stream> mp3Streams;
    public Dictionary<string, int> mp3Samples;

    /// <summary>
    /// Holds each RDMP3Stream created for a streamed MP3, alongside the clip stored for it in
    /// audioLib; FlushData clears it.
    /// </summary>
    public List<RDMP3Stream> rdMP3Streams;

    /// <summary>
    /// One-shot sources registered by MakeSource; Update destroys entries that stopped playing and
    /// drops null ones.
    /// </summary>
    public List<AudioSource> liveSources;
    public GameObject audioSourcePrefab;

    /// <summary>
    /// Parallel to tracksActive: entry i there says whether track i fades in (true) or out (false).
    /// AddMusicTrack and Update add and remove at the same index in both lists, so their counts
    /// stay equal.
    /// </summary>
    public List<AudioSource> musicTracks;
    public List<bool> tracksActive;

    /// <summary>
    /// Set by OnApplicationPause; while true, Update does no cleanup and no fading.
    /// </summary>
    public bool appPaused;
    /// <summary>
    /// Target volume for fade-ins, and the volume that UnmuteAllSounds restores.
    /// </summary>
    public float maxMusicVol = 0.4f;

    public Dictionary<string, string> loadingAudioClips = new Dictionary<string, string>();

    /// <summary>
    /// Incremented once for each clip that FindOrLoadAudioClip loads from Resources.
    /// </summary>
    [Header("Note: This variable is for display only")]
    public int audioClipsLoaded;

    private AudioMixer _mixer;
    /// <summary>
    /// Loads the MasterMixer asset from Resources on first access and reuses it afterwards; Awake
    /// needs it to build mixerGroups.
    /// </summary>
    public AudioMixer Mixer {
        get {
            if(_mixer == null) {
                _mixer = Resources.Load<AudioMixer>("MasterMixer");
            }

            return _mixer;
        }
    }

    /// <summary>
    /// Filled in Awake, keyed by group name. The play methods use fallbackMixerGroup when no group
    /// is passed.
    /// </summary>
    private Dictionary<string, AudioMixerGroup> mixerGroups;
    private AudioMixerGroup fallbackMixerGroup;

    /// <summary>
    /// Dictionaries and the prefab are created only when null, so existing values are kept, while
    /// the source and track lists are always replaced with empty ones.
    /// </summary>
    public override void Awake() {
        rdMP3Streams = new List<RDMP3Stream>();
        
        if(audioLib == null) {
            audioLib = new Dictionary<string, AudioClip>();
        }

        if(mp3Streams == null) {
            mp3Streams = new Dictionary<string, MP3Stream>();
        }

        if(mp3Samples == null) {
            mp3Samples = new Dictionary<string, int>();
        }

        if(audioSourcePrefab == null) {
            audioSourcePrefab = Resources.Load("Audio Source") as GameObject;
        }

        liveSources = new List<AudioSource>();

        // Music Tracks are infinitely looped, so we keep them in a separate list
        // They do not get deleted
        musicTracks = new List<AudioSource>();
        tracksActive = new List<bool>();

        // Set up mixer stuff
        mixerGroups = new Dictionary<string, AudioMixerGroup>();

        // Registers each group that the empty-path search returns under its name; Dictionary.Add
        // throws if two groups share a name.
        foreach(AudioMixerGroup group in Mixer.FindMatchingGroups("")) {
            mixerGroups.Add(group.name, group);
        }

        // Throws KeyNotFoundException if the mixer has no group named Fallback, so that group is
        // required.
        fallbackMixerGroup = mixerGroups["Fallback"];
    }

    /// <summary>
    /// Unknown names log a warning and return null, which the play methods then replace with
    /// fallbackMixerGroup.
    /// </summary>
    public AudioMixerGroup GetMixerGroup(string group) {
        if(mixerGroups.ContainsKey(group)) {
            return mixerGroups[group];
        } else {
            Debug.LogWarning("AudioMixerGroup not found: " + group + "!");
            return null;
        }
    }

    private void OnApplicationPause(bool pauseStatus) {
        appPaused = pauseStatus;
    }

    public void Update() {
        if(appPaused || AudioListener.pause) {
            return; //Pause Audio across All audiosources if app end user tabs out from game.
        }

        // This is a brute-force approach to cleaning up audiosources as they are not deleting themselves as intended

        for(int i = 0; i < liveSources.Count; ++i) {
            // A destroyed source compares equal to null through Unity's overloaded operator, so
            // its entry is dropped.
            AudioSource currentSrc = liveSources[i];
            if(currentSrc == null) {
                RemoveLiveSource(i);
                continue;
            }

            if(currentSrc.isPlaying == false) {
                // A stopped source's object is destroyed after 3.5 seconds, but its list entry is
                // removed now.
                Destroy(currentSrc.gameObject, 3.50f);
                RemoveLiveSource(i);
            }
        }

        // Same cleanup for music tracks, removing the tracksActive entry at the same index so the
        // two lists stay aligned.
        for(int i = 0; i < musicTracks.Count; ++i) {
            if(musicTracks[i] == null){
                tracksActive.RemoveAt(i);
                musicTracks.RemoveAt(i);
                continue;                
            }
            
            if(musicTracks[i].isPlaying == false) {
                Destroy(musicTracks[i].gameObject, 3.50f);
                tracksActive.RemoveAt(i);
                musicTracks.RemoveAt(i);
            }
        }

        // Each remaining track moves one frame's step toward maxMusicVol or toward silence,
        // according to its flag.
        for(int i = 0; i < musicTracks.Count; ++i) {
            Debug.Log("thawuaewhi");
            CrossFadeAudioSource(musicTracks[i], tracksActive[i]);
        }
    }

    /// <summary>
    /// trackNum must be non-negative. An index at or past the count only logs a warning, and a
    /// valid change takes effect gradually through CrossFadeAudioSource on later frames.
    /// </summary>
    public void SetTrackActivity(int trackNum, bool newState) {
        if(tracksActive.Count > trackNum) {
            tracksActive[trackNum] = newState;
        } else {
            Debug.LogWarning("[AudioManager]\n\tTried to alter a track that does not exist.\n");
        }
    }

    /// <summary>
    /// The source should already be playing, because the next Update destroys any track whose
    /// isPlaying is false.
    /// </summary>
    public void AddMusicTrack(AudioSource audioSource, bool playing = false) {
        musicTracks.Add(audioSource);
        tracksActive.Add(playing);
    }

    private void RemoveLiveSource(int index) {
        liveSources.RemoveAt(index);
    }

    /// <summary>
    /// The i-- after each removal re-examines the same index, which now holds the next source, so
    /// every entry is visited and the list ends empty.
    /// </summary>
    public void StopAllSounds() {
        for(int i = 0; i < liveSources.Count; ++i) {
            if(liveSources[i] == null) {
                RemoveLiveSource(i);
                i--;
                continue;
            }

            liveSources[i].Stop();
            Destroy(liveSources[i].gameObject, 0.0f);
            RemoveLiveSource(i);
            i--;
        }
    }

    /// <summary>
    /// Affects only liveSources; music tracks keep their volumes and go on fading in Update.
    /// </summary>
    public void MuteAllSounds() {
        for(int i = 0; i < liveSources.Count; ++i) {
            if(liveSources[i] == null) {
                RemoveLiveSource(i);
                continue;
            }

            liveSources[i].volume = 0.0f;
        }
    }

    /// <summary>
    /// Sets every live source to maxMusicVol, not to the volume each one had before muting.
    /// </summary>
    public void UnmuteAllSounds() {
        for(int i = 0; i < liveSources.Count; ++i) {
            if(liveSources[i] == null) {
                RemoveLiveSource(i);
                continue;
            }

            liveSources[i].volume = maxMusicVol;
        }
    }

    /// <summary>
    /// A frame-rate dependent approach: each call closes 0.75*deltaTime of the gap to maxMusicVol
    /// and snaps to it once within 0.1. At 60 fps with maxMusicVol 0.4, a source at 0 first rises
    /// to 0.4*0.0125 = 0.005.
    /// </summary>
    public void CrossFadeAudioSource(AudioSource audioSource, bool fadingIn = false) {
        if(audioSource) {
            if(fadingIn) {
                if(audioSource.volume < (maxMusicVol - 0.1f)) {
                    audioSource.volume = Mathf.Lerp(audioSource.volume, maxMusicVol, 0.75f*Time.deltaTime);
                } else {
                    audioSource.volume = maxMusicVol;
                }
            } else {
                // Fading out uses a faster fraction of 1*deltaTime and snaps to silence at or
                // below 0.05.
                if(audioSource.volume > 0.05f) {
                    audioSource.volume = Mathf.Lerp(audioSource.volume, 0, 1f*Time.deltaTime);
                } else {
                    audioSource.volume = 0;
                }
            }
        }
    }

    /// <summary>
    /// Instantiates the prefab at the origin and parents it under this manager. It is registered in
    /// liveSources and given customClip if one is passed, otherwise the clip FindOrLoadAudioClip
    /// resolves, which may be null. Nothing is played here.
    /// </summary>
    public AudioSource MakeSource(string clipName = "Error", AudioClip customClip = null, Transform container = null) {
        GameObject newAudioSource = Instantiate(audioSourcePrefab, Vector3.zero, Quaternion.identity) as GameObject;
        AudioSource newSource = null;

        newAudioSource.name = customClip != null ? "Audio Source (Custom)" : "Audio Source (" + clipName + ")";
        newSource = newAudioSource.GetComponent<AudioSource>();
        liveSources.Add(newSource);
        newAudioSource.transform.SetParent(transform);
        newSource.clip = (customClip != null) ? customClip : (FindOrLoadAudioClip(clipName));
        return newSource;
    }

    // Looks for audioClip in the sound lib first, if not found, it attempts to load it from Resources
    public AudioClip FindOrLoadAudioClip(string clipName) {
        // The cache key is only the file name, so two Resources paths that end in the same name
        // share one cached clip.
        string clip = Path.GetFileName(clipName);

        // When IsAprilFoolsDay returns true and the OrientalInsomniac level has been cleared in
        // any save slot, the cursor and select sounds are swapped for other clips, changing both
        // the cache key and the Resources path.
        if(RDBase.IsAprilFoolsDay()) {
            if(Persistence.GetLevelClearedByAnySlot(Level.OrientalInsomniac)) {
                if(clip == "sndPagerCursorMove") {
                    clip = "sndDoctahWeh";
                    clipName = "Sfx/Other/sndDoctahWeh";
                }
            
                if(clip == "sndPagerButton" || clip == "sndMenuSelect" || clip == "sndMenuSelectBoss") {
                    clip = "sndDoctahHehehe";
                    clipName = "Sfx/Other/sndDoctahHehehe";
                }
            }
        }

        // Lookup order: the exact name, then the name with 'snd' prepended, then Resources.
        if(audioLib.ContainsKey(clip)) {
            return audioLib[clip];
        } else if(audioLib.ContainsKey("snd" + clip)) {
            return audioLib["snd" + clip];
        } else {
            AudioClip loadedClip = Resources.Load<AudioClip>(clipName);

            // Replace swaps every occurrence of the name in the path; for example, 'Sfx/Beep'
            // becomes 'Sfx/sndBeep'.
            if(loadedClip == null) {
                // Retry with 'snd' prefix to support custom sfx
                loadedClip = Resources.Load<AudioClip>(clipName.Replace(clip, "snd" + clip));
            }

            // The clip is stored under the unprefixed name even when the snd retry found it, so
            // the next call for it hits the first lookup.
            if(loadedClip != null) {
                audioClipsLoaded++;
                audioLib.Add(clip, loadedClip);
                return audioLib[clip];
            } else {
                Debug.LogWarning("FindOrLoadAudioClip(): Could not find: " + clipName + " in Audio Lib");
                // Failures are not cached, so each call for a missing clip repeats both Resources
                // loads.
                return null;
            }
        }
    }

    // Finds or loads an AudioClip externally
    public IEnumerator FindOrLoadAudioClipExternal(string path) {
        // Besides the web request it waits on, the coroutine yields RDAudioLoadResult values as
        // outcomes. The file name includes its extension, so the same file name in different
        // folders shares one cache entry.
        string filename = Path.GetFileName(path);
        string ext = Path.GetExtension(path);

        if(audioLib.ContainsKey(filename + "*external")) {
            yield return new RDAudioLoadResult(RDAudioLoadType.SuccessExternalClipLoaded, audioLib[filename + "*external"]);
        } else {
            bool loadSuccess = false;
            AudioClip clip = null;

            AudioType audioType = RDUtils.GetAudioType(ext);

            if(audioType == AudioType.VORBIS || audioType == AudioType.WAV || audioType == AudioType.AIFF) {
                // AbsoluteUri keeps '+' literal, so it is escaped by hand as %2B.
                string uri = new Uri(path).AbsoluteUri;
                uri = uri.Replace("+", "%2B");

                UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(uri, audioType);
                yield return uwr.SendWebRequest();

                // A missing or unreadable file shows up as a null clip, and a clip of zero length
                // is reported with an error specific to its format.
                DownloadHandlerAudioClip dH = uwr.downloadHandler as DownloadHandlerAudioClip;
                clip = dH.audioClip;

                if(clip == null) {
                    yield return new RDAudioLoadResult(RDAudioLoadType.ErrorFileNotFound, null);
                } else {
                    if(clip.length == 0) {
                        if(audioType == AudioType.VORBIS) {
                            yield return new RDAudioLoadResult(RDAudioLoadType.ErrorLoadingOggVorbis, null);
                        } else if(audioType == AudioType.WAV) {
                            yield return new RDAudioLoadResult(RDAudioLoadType.ErrorLoadingWAV, null);
                        } else if(audioType == AudioType.AIFF) {
                            yield return new RDAudioLoadResult(RDAudioLoadType.ErrorLoadingAIFF, null);
                        }
                    } else {
                        loadSuccess = true;
                    }
                }
            } else if(audioType == AudioType.MPEG) {
                // Streaming through RDMP3Stream is used only when the level editor or custom level
                // select instance exists and its matching streaming flag is set; otherwise the
                // whole file is decoded through MP3SharpUnity.
                bool isInLevelEditor = RDLevelEditor.scnEditor.instance != null && GC.levelEditor_streamMP3Loading;
                bool isInCustomLevelSelect = scnCLS.instance != null && GC.customLevelSelect_streamMP3Loading;
                bool isUsingRDStream = isInLevelEditor || isInCustomLevelSelect;

                if(isUsingRDStream) {
                    string conductorName = filename + "*external";

                    // The streamed clip is stored here, so the shared success block below finds
                    // the key and skips its own Add.
                    if(audioLib.ContainsKey(conductorName) == false) {
                        RDMP3Stream stream = new RDMP3Stream(path);
                        clip = stream.CreateMP3Stream();

                        audioLib.Add(conductorName, clip);
                        rdMP3Streams.Add(stream);

                        loadSuccess = true;
                    } else {
                        yield return new RDAudioLoadResult(RDAudioLoadType.SuccessExternalClipLoaded, audioLib[conductorName]);
                        loadSuccess = false;
                    }
                } else {
                    // Use default MP3Unity implementation in other scenes
                    try {
                        // A decoding exception is logged and then reported as ErrorLoadingMP3.
                        clip = MP3SharpUnity.CreateAudioClipUsingMP3File(path);
                        loadSuccess = true;
                    } catch(Exception e) {
                        Debug.LogError(e.Message);
                        loadSuccess = false;
                    }

                    if(!loadSuccess) {
                        yield return new RDAudioLoadResult(RDAudioLoadType.ErrorLoadingMP3, clip);
                    }
                }
            } else {
                yield return new RDAudioLoadResult(RDAudioLoadType.ErrorFormatNotSupported, null);
            }

            // Shared success path: the clip is renamed to its cache key before it is yielded. The
            // Add after the yield runs only when the coroutine is resumed past that yield.
            if(loadSuccess) {
                string conductorName = filename + "*external";
                clip.name = conductorName;

                yield return new RDAudioLoadResult(RDAudioLoadType.SuccessExternalClipLoaded, clip);

                if(audioLib.ContainsKey(conductorName) == false) {
                    audioLib.Add(conductorName, clip);
                }
            }
        }
    }

    /// <summary>
    /// Logs each cache key with whether its clip is still non-null, one per line; destroyed clips
    /// show False.
    /// </summary>
    public void PrintAllAudioLibData() {
        string output = string.Empty;

        foreach(string clipname in audioLib.Keys) {
            output += clipname + " -> " + (audioLib[clipname] != null).ToString() + "\n";
        }

        Debug.Log(output);
    }

    /// <summary>
    /// Static entry point that forwards to the singleton; time is the DSP time handed to
    /// PlayScheduled.
    /// </summary>
    public static AudioSource Play(string snd, double time, float volume, AudioMixerGroup group = null, float pitch = 1.0f, float pan = 0.0f, float startTruncation = 0.0f, bool ignoreListenerPause = false) {
        return Instance._Play(snd, time, volume, group, pitch, pan, startTruncation, ignoreListenerPause);
    }

    public AudioSource _Play(string snd, double time, float volume, AudioMixerGroup group, float pitch = 1.0f, float pan = 0.0f, float startTruncation = 0.0f, bool ignoreListenerPause = false) {
        AudioSource newSource = MakeSource(snd);
        newSource.volume = volume;
        newSource.outputAudioMixerGroup = group == null ? fallbackMixerGroup : group;
        newSource.pitch = pitch;
        newSource.panStereo = pan;
        newSource.ignoreListenerPause = ignoreListenerPause;
        newSource.PlayScheduled(time);

        // A non-zero startTruncation skips that many seconds into the clip after scheduling.
        if(startTruncation != 0) {
            newSource.time = startTruncation;
        }

        return newSource;
    }

    /// <summary>
    /// Plays at once through Play. With dontActuallyPlayIt the source is configured but silent and
    /// stays in liveSources, so the next Update destroys it because it is not playing.
    /// </summary>
    public static AudioSource PlayImmediately(string snd, float volume, AudioMixerGroup group = null, float pitch = 1.0f, float pan = 0.0f, bool ignoreListenerPause = false, bool levelEditor = false, bool dontActuallyPlayIt = false) {
        return Instance._PlayImmediately(snd, volume, group, pitch, pan, ignoreListenerPause, levelEditor, dontActuallyPlayIt);
    }

    public AudioSource _PlayImmediately(string snd, float volume, AudioMixerGroup group, float pitch = 1.0f, float pan = 0.0f, bool ignoreListenerPause = false, bool levelEditor = false, bool dontActuallyPlayIt = false) {
        // With levelEditor true, RDLevelEditor.scnEditor.instance is read and must exist.
        AudioSource newSource = MakeSource(snd, null, levelEditor ? RDLevelEditor.scnEditor.instance.audioSourcesContainer : null);
        newSource.volume = volume;
        newSource.outputAudioMixerGroup = group == null ? fallbackMixerGroup : group;
        newSource.pitch = pitch;
        newSource.panStereo = pan;
        newSource.ignoreListenerPause = ignoreListenerPause;

        if(dontActuallyPlayIt == false) { newSource.Play(); };

        return newSource;
    }
    /// <summary>
    /// Plays an AudioClip the caller already holds at a scheduled DSP time, with the same setup as
    /// _Play.
    /// </summary>
    public static AudioSource PlayExternal(AudioClip customClip, double time, float volume, bool ignoreListenerPause, AudioMixerGroup group = null, float pitch = 1.0f, float pan = 0.0f) {
        return Instance._PlayFromExternalClip(customClip, time, volume, ignoreListenerPause, group, pitch, pan);
    }

    //Plays song with already an AudioClip. For levels loaded from Steam Workshop or offline.
    public AudioSource _PlayFromExternalClip(AudioClip customClip, double time, float volume, bool ignoreListenerPause, AudioMixerGroup group, float pitch = 1.0f, float pan = 0.0f) {
        AudioSource newSource = MakeSource("", customClip);
        newSource.volume = volume;
        newSource.ignoreListenerPause = ignoreListenerPause;
        newSource.outputAudioMixerGroup = group == null ? fallbackMixerGroup : group;
        newSource.pitch = pitch;
        newSource.panStereo = pan;
        newSource.PlayScheduled(time);
        return newSource;
    }

    /// <summary>
    /// Destroys every child of the manager, including all sources MakeSource parented here. Their
    /// list entries become null and are pruned later.
    /// </summary>
    public void DestroyAllAudioSources() {
        foreach(Transform t in transform) {
            Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Clips are detached from every remaining source before the children are destroyed, so no
    /// source keeps a flushed clip.
    /// </summary>
    public void FlushData() {
        audioLib.Clear();
        mp3Streams.Clear();
        mp3Samples.Clear();
        rdMP3Streams.Clear();
        foreach(AudioSource source in liveSources) {
            if(source != null) { source.clip = null; }
        }

        foreach(AudioSource source in musicTracks) {
            if(source != null) { source.clip = null; }
        }
        DestroyAllAudioSources();
    }
}
