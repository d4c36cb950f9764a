/*
 * Plays a level's music track at the event's beat, through the conductor, after the clip has been
 * loaded in advance. Prepare turns the serialized song into SoundData and waits for it to load.
 * Run later reads that SoundData, so Prepare has to finish before Run's beat callback fires. When
 * the event is decoded, volumes from older level versions are rewritten to the current scale. The
 * inspector panel in this file, for the sound event, keeps the sound control's mixer path in line
 * with the event's sound type.
 */
using HeavyDutyInspector;
using RDLevelEditor;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnPrebar, rooms = RoomsUsage.NotUsed, showGeneralTab = false, usesPrepare = true, subRunsMethod = false)]
    public class LevelEvent_PlaySong : LevelEvent_Base
    {
        /// <summary>
        /// Set only by Prepare and read by Run's beat callback. It stays null until Prepare has
        /// run.
        /// </summary>
        private SoundData songSoundData;

        [JsonProperty("", "")]
        [DontShow]
        public bool loop { get; set; } = false;

        /// <summary>
        /// Coroutine that builds SoundData from the current song value and waits for it to load
        /// before marking the event prepared.
        /// </summary>
        public override IEnumerator Prepare()
        {
            songSoundData = song.ToSoundData();
            yield return songSoundData.Prepare();
            prepared = true;
        }
        public override void Decode(Dictionary<string, object> dict)
        {
            // Moves an old-style sound entry under the "song" key into its current shape, so
            // base.Decode can read it.
            SoundDataStruct.MigrateLegacySound(dict, "song");

            base.Decode(dict);

            // Works on a copy of the decoded volume and stores it only at the end, so the version
            // adjustments stack.
            int v = this.song.volume;

            // legacy volume conversions
            if (RDLevelData.current.settings.version < 5)
            {
                Debug.Log($"increasing volume value because version is < r5.");
                // Worked example: a version 4 level with volume 100 becomes 130 here, 140 after
                // the next step, and for an external clip (140 - 40) / 0.88 = 113.6, which rounds
                // to 114.
                v += 30;
            }
            if (RDLevelData.current.settings.version < 13)
            {
                Debug.Log($"increasing volume again because version is < r9a.");
                v += 10;
            }
            if (RDLevelData.current.settings.version < 42)
            {
                if (song.IsExternalClip())
                {
                    Debug.Log($"adjusting external file volumes because PlaySong volume formula changed");
                    // Applies only to external clips. Built-in songs keep the raised value.
                    v = Mathf.RoundToInt((v - 40) / 0.88f);
                }
            }

            // Writes the adjusted volume back as a new struct value, not by changing the existing
            // one.
            song = song.WithNewVolume(v);
        }

        [JsonProperty("", "")]
        [Sound(true, false, true, true, null, true, 16)]
        public SoundDataStruct song { get; set; } = new("sndOrientalTechno", 100, 100, 0, 0, true);
        [JsonProperty("bpm", "")]
        [BPMCalculator]
        [FloatInfo(1, float.PositiveInfinity)]
        public float beatsPerMinute { get; set; } = 100f;
        public override void Run()
        {
            RunOnBeat(() =>
            {
                // Only logs a warning when the prepared clip is null. Playback is still attempted.
                if (songSoundData.externalClip && level.preparedAudioClips[songSoundData.conductorFilename] == null)
                {
                    Debug.LogWarning("Key for prepared AudioClip " + songSoundData.conductorFilename + " exists, but value is null");
                }

                conductor.SetBPM(beatsPerMinute, true);
                // Saves the outgoing song before currentSong is replaced by the new one.
                conductor.previousSong = conductor.currentSong;
                // Uses pitch, pan and volume from the prepared SoundData, not from the serialized
                // song, so edits made after Prepare are not heard.
                conductor.currentSong = conductor.PlaySong(songSoundData.conductorFilename, RDUtils.GetMixerGroup("LevelMusic"), songSoundData.pitchPercentage, songSoundData.panPercentage, loop, songSoundData.volumePercentage);
            });
        }
        public override string GetTooltipText()
        {
            return string.Format("{0}\n{1} BPM\n{2}", song.filename, beatsPerMinute, song.GetTooltip());
        }
    }
    /// <summary>
    /// Inspector for the sound event. Its sound control's mixer path follows the event's current
    /// GetMixerPath result.
    /// </summary>
    public class InspectorPanel_PlaySound : InspectorPanel
    {
        public override void UpdateUIProperties(LevelEvent_Base levelEvent)
        {
            LevelEvent_PlaySound levelEvent_PlaySound = (LevelEvent_PlaySound)levelEvent;
            foreach (Property property in this.properties)
            {
                // Only the "sound" property gets the mixer path, and it gets it before its UI
                // refreshes.
                bool flag = property.name == "sound";
                if (flag)
                {
                    ((PropertyControl_Sound)property.control).soundInput.SetMixerPath(levelEvent_PlaySound.GetMixerPath());
                }
                property.UpdateUI(levelEvent);
            }
        }
        public override void SaveProperties(LevelEvent_Base levelEvent)
        {
            LevelEvent_PlaySound levelEvent_PlaySound = (LevelEvent_PlaySound)levelEvent;
            foreach (Property property in this.properties)
            {
                property.Save(levelEvent);
            }
            // Runs after every property is saved, so a changed sound type is already stored when
            // the mixer path is worked out again.
            foreach (Property property2 in this.properties)
            {
                bool flag = property2.name == "sound";
                if (flag)
                {
                    ((PropertyControl_Sound)property2.control).soundInput.SetMixerPath(levelEvent_PlaySound.GetMixerPath());
                }
            }
        }
    }
}
