/*
 * Keeps one game sound entry per GameSoundType on a prefab instance that is loaded from Resources
 * on first use. Init copies the loaded sounds array into defaults and builds a type-keyed
 * dictionary from it. Get and the setters find entries by scanning sounds in order and act on the
 * first match. LoadDefaults replaces sounds with a new array copied from defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RDGameSounds : MonoBehaviour {

    private RDGameSoundData[] defaults;
    public RDGameSoundData[] sounds;
    public static Dictionary<GameSoundType, RDGameSoundData> defaultSounds;

    /// <summary>
    /// Returns the first entry whose type matches. When none matches, it logs an error and returns
    /// a new entry with an empty filename and 0 for its last value.
    /// </summary>
    public static RDGameSoundData Get(GameSoundType type) {
        foreach (RDGameSoundData sound in data.sounds) {
            if (sound.type == type) {
                return sound;
            }
        }

        Debug.LogError("sound with type " + type + "not found");
        return new RDGameSoundData(type, "", 0f);
    }

    /// <summary>
    /// A value of -1000 means leave that field unchanged, while the filename is always replaced.
    /// One pitch value sets both minPitch and maxPitch, so the pitch is fixed. Only the first
    /// matching entry is changed.
    /// </summary>
    public static void Set(GameSoundType type, string name, float volume = -1000f, float pitch = -1000f, float pan = -1000f) {
        int i = 0;
        foreach (RDGameSoundData snd in data.sounds) {
            if (snd.type == type) {
                data.sounds[i].filename = name;
                if (volume != -1000f) {
                    data.sounds[i].volume = volume;
                }
                if (pitch != -1000f) {
                    data.sounds[i].minPitch = pitch;
                    data.sounds[i].maxPitch = pitch;
                }
                if (pan != -1000f) {
                    data.sounds[i].pan = pan;
                }
                return;
            }
            i++;
        }
        Debug.LogError("RDGameSounds - Sound type not found: " + type);
    }

    public static void SetVolume(GameSoundType type, float volume) {
        int index = 0;
        foreach (RDGameSoundData snd in data.sounds) {
            if (snd.type == type) {
                break;
            }
            index++;
        }
        data.sounds[index].volume = volume;
    }

    public static void SetMinPitch(GameSoundType type, float minPitch) {
        int index = 0;
        foreach (RDGameSoundData snd in data.sounds) {
            if (snd.type == type) {
                break;
            }
            index++;
        }
        data.sounds[index].minPitch = minPitch;
    }

    public static void SetMaxPitch(GameSoundType type, float maxPitch) {
        int index = 0;
        foreach (RDGameSoundData snd in data.sounds) {
            if (snd.type == type) {
                break;
            }
            index++;
        }
        data.sounds[index].maxPitch = maxPitch;
    }

    public static void SetPan(GameSoundType type, float pan) {
        int index = 0;
        foreach (RDGameSoundData snd in data.sounds) {
            if (snd.type == type) {
                break;
            }
            index++;
        }
        data.sounds[index].pan = pan;
    }

    private static RDGameSounds _instance;
    /// <summary>
    /// The first access calls Init, which instantiates the prefab. Later accesses return the same
    /// instance.
    /// </summary>
    public static RDGameSounds data {
        get {
            if (_instance == null) {
                Init();
            }
            return _instance;
        }
    }

    /// <summary>
    /// When no instance exists yet, Init already sets up sounds from the prefab, so no copy is
    /// needed.
    /// </summary>
    public static void LoadDefaults() {
        if (_instance == null) {
            Init();
            return;
        }

        _instance.sounds = new RDGameSoundData[_instance.defaults.Length];
        _instance.defaults.CopyTo(_instance.sounds, 0);
    }

    public static void Init() {
        // Instantiate names the clone with a "(Clone)" suffix, which the next line replaces with a
        // fixed name.
        _instance = Instantiate(Resources.Load<GameObject>("RDGameSounds")).GetComponent<RDGameSounds>();
        _instance.name = "RDGameSounds";
        _instance.defaults = new RDGameSoundData[_instance.sounds.Length];
        _instance.sounds.CopyTo(_instance.defaults, 0);
        defaultSounds = new Dictionary<GameSoundType, RDGameSoundData>();
        foreach (RDGameSoundData snd in _instance.defaults) {
            // Dictionary.Add throws if two entries share a type, so the prefab's sounds array must
            // not contain duplicate types.
            defaultSounds.Add(snd.type, snd);
        }
    }
}
