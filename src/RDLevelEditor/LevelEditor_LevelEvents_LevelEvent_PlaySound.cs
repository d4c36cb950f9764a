/*
 * Plays a one-shot sound effect at the event's beat, routed to a mixer group picked by the custom
 * sound type. Prepare loads the sound into SoundData. Run and the tagged immediate variant both
 * read that SoundData. Only music-type sounds have their pitch scaled by the game's speed.
 * GetSounds supplies the list of built-in sound names that the sound picker offers.
 */
using HeavyDutyInspector;
using RDLevelEditor;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnPrebar, rooms = RoomsUsage.NotUsed, showGeneralTab = false)]
    public class LevelEvent_PlaySound : LevelEvent_Base
    {
        private SoundData soundData;

        /// <summary>
        /// Flattens the beat, three clap and play sound arrays, in that order, into a single array
        /// of enum names.
        /// </summary>
        public static string[] GetSounds() => new SoundEffect[][]
        {
            RDEditorConstants.BeatSounds,
            RDEditorConstants.ClapSoundsP1,
            RDEditorConstants.ClapSoundsP2,
            RDEditorConstants.ClapSoundsCPU,
            RDEditorConstants.PlaySounds,
        }.SelectMany(x => x).Select(x => x.ToString()).ToArray();
        public override bool hasTaggedSpecialMethod => true;
        public bool EnableIsCustomIf() => RDUtils.HasAudioFileExtension(sound.filename);
        public override void Decode(Dictionary<string, object> dict)
        {
            // The legacy sound entry has to be migrated before base.Decode reads the "sound" key.
            SoundDataStruct.MigrateLegacySound(dict, "sound");
            base.Decode(dict);
        }
        /// <summary>
        /// soundData stays null until this completes. Run, TaggedActionVariant and their callbacks
        /// depend on it.
        /// </summary>
        public override IEnumerator Prepare()
        {
            soundData = sound.ToSoundData();
            yield return soundData.Prepare();
            prepared = true;
        }

        /// <summary>
        /// Music sounds follow RDTime.speed. Every other type keeps a factor of 1, so its pitch is
        /// not scaled by speed.
        /// </summary>
        float levelSpeed => customSoundType == CustomSoundType.MusicSound ?
                    RDTime.speed : 1;

        [JsonProperty("", "")]
        [Sound(true, true, false, false, nameof(GetSounds), true, 16)]
        public SoundDataStruct sound { get; set; } = new("Shaker", 100, 100, 0, 0, true);
        [JsonProperty("", "")]
        [Dropdown(new string[] { "CueSound", "MusicSound", "BeatSound", "HitSound", "OtherSound" }, true)]
        public CustomSoundType customSoundType { get; set; } = CustomSoundType.CueSound;
        /// <summary>
        /// Plays straight away with the same volume, pitch and pan rules as Run, but without
        /// scheduling on a beat.
        /// </summary>
        public override void TaggedActionVariant()
        {
            printe("playing immediately");
            scrConductor.PlayImmediately(soundData.conductorFilename, soundData.volumePercentage, RDUtils.GetMixerGroup(GetMixerPath()), soundData.pitchPercentage * levelSpeed, soundData.panPercentage);
        }

        public override void Run()
        {
            RunOnBeat(() =>
            {
                // Converts the event's beat minus one to a conductor time and passes it as the
                // scheduled play time.
                float time = conductor.BeatToTime(beat - 1);
                // Min and max pitch are the same, so the played pitch is fixed at the speed-scaled
                // value.
                conductor.PlayBeat(soundData.conductorFilename, minPitch: soundData.pitchPercentage * levelSpeed, maxPitch: soundData.pitchPercentage * levelSpeed, pan: soundData.panPercentage, volume: soundData.volumePercentage,
                    mixerGroup: RDUtils.GetMixerGroup(GetMixerPath()), when: time);
            });
        }
        /// <summary>
        /// Each sound type has its own mixer path. Any value not listed falls back to the cue path.
        /// </summary>
        public string GetMixerPath() => customSoundType switch
        {
            CustomSoundType.MusicSound => "CustomMusicSound",
            CustomSoundType.BeatSound => "CustomBeatSound",
            CustomSoundType.HitSound => "CustomHitSound",
            CustomSoundType.OtherSound => "CustomOtherSound",
            CustomSoundType.CueSound => "CustomCueSound",
            _ => "CustomCueSound"
        };
        /// <summary>
        /// Builds a new SoundData from the current settings, so a preview reflects unsaved edits
        /// and not the prepared copy.
        /// </summary>
        public void PreviewSound()
        {
            sound.ToSoundData().PlayImmediately(mixerPath: GetMixerPath());
        }
        public override string GetTooltipText()
        {
            return sound.LocalizedName() + "\n" + sound.GetTooltip();
        }
    }
    public class InspectorPanel_PulseCamera : InspectorPanel
    {
    }
}
