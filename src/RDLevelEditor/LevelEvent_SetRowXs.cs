/*
 * Row event that sets a row's beat pattern, one character per beatbox, and its syncopation: the
 * syncopated beat, swing, cue style, volume, pitch and the chirp modifier sounds. Untagged events
 * apply the modifiers during prebar to each row that receives the event's beat. Tagged events
 * apply them on the beat inside Run instead. Either way, Run updates the row aesthetic and each
 * beatbox's pulse mode on the beat. A syncoBeat of -1 means no syncopation and disables the synco
 * fields in the inspector. Decode rewrites older level data before the base decode reads it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Analytics;
using RDTools;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, -1, RoomsUsage.NotUsed, true, true, true, false, 0, true)]
    public class LevelEvent_SetRowXs : LevelEvent_Base
    {
        [JsonProperty]
        [BeatModifiers(true, true, true, true)]
        public string pattern { get; set; } = "------";

        [JsonProperty]
        [DontShow]
        public int syncoBeat { get; set; } = -1;

        [JsonProperty("", "", null, "", false, true, "EnableIfSynco", null)]
        [Slider("%", null, 0f, true, false)]
        [IntInfo(0, 200)]
        public int syncoVolume { get; set; } = 70;

        [JsonProperty("", "", null, "", false, true, "EnableIfSynco", null)]
        [Slider("%", null, 0f, true, false)]
        [IntInfo(0, 200)]
        public int syncoPitch { get; set; } = 100;

        [JsonProperty("", "", null, "", false, true, "EnableIfSynco", null)]
        [Slider("", null, 8f, false, false)]
        [FloatInfo(0, 1)]
        public float syncoSwing { get; set; }

        [JsonProperty("", "", null, "", false, true, "EnableIfSynco", null)]
        [ToggleGroup(false, null, null, null, false, 14)]
        public SyncoStyle syncoStyle { get; set; }

        [JsonProperty("", "", null, "", false, true, "EnableIfSyncoChirp", null)]
        [Checkbox]
        public bool syncoPlayModifierSound { get; set; } = true;

        [JsonProperty("", "", null, "", false, true, "EnableIfSyncoChirp", null)]
        [Checkbox]
        public bool syncoPlayModifierOffSound { get; set; } = true;

        public bool EnableIfSynco()
        {
            return this.syncoBeat >= 0;
        }

        public bool EnableIfSyncoChirp() {
            return EnableIfSynco() && this.syncoStyle == SyncoStyle.Chirp;
        }

        public bool EnableIfPlayModifierSound()
        {
            return syncoPlayModifierSound;
        }

        public override void Decode(Dictionary<string, object> dict)
        {
            // Levels at version 57 or lower get silent syncopation, with both modifier sounds off.
            if (RDLevelData.current.settings.version <= 57)
            {
                dict["syncoVolume"] = 0;
                dict["syncoPlayModifierSound"] = false;
                dict["syncoPlayModifierOffSound"] = false;
            }
            else if (RDLevelData.current.settings.version <= 63)
            {
                // Versions 58 to 63 copy the on-sound setting into the off-sound flag, or set the
                // flag to false when the on-sound setting is absent.
                if (dict.ContainsKey("syncoPlayModifierSound"))
                {
                    dict["syncoPlayModifierOffSound"] = dict["syncoPlayModifierSound"];
                } else
                {
                    dict["syncoPlayModifierOffSound"] = false;
                }
            }
            // Runs after the rewrites so the base decode reads the patched dictionary.
            base.Decode(dict);
        }

        public void Validate()
        {
            // Keeps swing within 0 to 1, the range its FloatInfo attribute declares.
            syncoSwing = Mathf.Clamp(syncoSwing, 0, 1);
        }

        public override void RunPrebar()
        {
            // Untagged events set the row modifiers here in prebar; tagged events leave
            // SetModifiers to the beat callback in Run.
            if (this.tag == null)
            {
                for (int i = 0; i < game.rows.Length; i++)
                {
                    // Applies to each row index for which RowGetsBeat accepts this event's row and
                    // tag.
                    if (level.RowGetsBeat(this.row, i, this.tag))
                    {
                        var _row = game.rows[i];

                        if (syncoBeat >= 0)
                        {
                            // Set fields
                            _row.syncoVolume = this.syncoVolume / 100f;
                            // Stored as multipliers, so 70 percent becomes 0.7. They are written
                            // only when a syncopated beat is set, and bkg later plays with these
                            // values.
                            _row.syncoPitch = this.syncoPitch / 100f;
                        }

                        SetModifiers(_row);
                    }
                }
            }
            
            // Modifier sounds are scheduled only for the Chirp cue style.
            if (this.syncoStyle != SyncoStyle.Chirp)
                return;
            
            RunOnBeat(() =>
            {
                var _row = game.rows[row];
                // Turning syncopation on plays the on-sound and records whether a later event that
                // turns it off should play the off-sound.
                if (syncoPlayModifierSound && syncoBeat >= 0)
                {
                    _row.syncoShouldPlayModifierOffSound = syncoPlayModifierOffSound;
                    bkg( _row, "sndSyncoModifierOn");                    
                }
                // An event with syncoBeat -1 plays the off-sound once and then clears the flag, so
                // a following -1 event stays silent.
                if (syncoBeat == -1 && _row.syncoShouldPlayModifierOffSound)
                {
                    bkg( _row, "sndSyncoModifierOff");
                    _row.syncoShouldPlayModifierOffSound = false;
                }
            });
        }

        public override void Run()
        {
            for (int i = 0; i < game.rows.Length; i++)
            {
                if (level.RowGetsBeat(this.row, i, this.tag))
                {
                    Row _row = game.rows[i];
                    // The pattern is parsed once per row before the beat, and the callback
                    // captures the result.
                    bool[] _pattern = Row.ShowBeatsFromString(pattern);

                    RunOnBeat(() =>
                    {
                        _row.SetSyncopationAesthetic(syncoBeat);
                        _row.SetBeatSkipsAesthetic(_pattern);
                        
                        for (int j = 0; j < _row.beatboxes.Length; j++)
                        {
                            // Assigns one pattern character per beatbox, so the pattern needs at
                            // least as many characters as the row has beatboxes.
                            _row.beatboxes[j].pulseMode = pattern[j];
                        }

                        if (this.tag != null)
                        {
                            SetModifiers(_row);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Shared by the prebar path and the tagged beat path so both apply the same cue style,
        /// syncopation, swing and beat skips.
        /// </summary>
        private void SetModifiers(Row _row)
        {
            _row.SetSyncopationCueStyle(this.syncoStyle);
            _row.SetSyncopation(this.syncoBeat, this.syncoSwing);
            _row.SetBeatSkips(Row.ShowBeatsFromString(pattern));
        }

        public override string CustomControlName()
        {
            return "SetRowXs";
        }

        /// <summary>
        /// Plays a modifier sound at this event's beat time in the cue sounds mixer group, panned
        /// like the row's sounds. Volume is the row's synco volume times its sound multiplier, so
        /// 0.7 with a multiplier of 1 gives 0.7. The pitch range is the synco pitch times the row's
        /// minimum and maximum pitch.
        /// </summary>
        private void bkg(Row _row, string sound = "sndSyncoModifierOff")
        {
            float triggerTime = conductor.BeatToTime(beat - 1);
            
            conductor.PlayBeat(sound, when: triggerTime, volume: _row.syncoVolume * _row.rowSoundVolMultiplier,
                mixerGroup: RDUtils.GetMixerGroup("CuesoundsParent"), minPitch: _row.syncoPitch * _row.rowSoundMinPitch, 
                maxPitch: _row.syncoPitch * _row.rowSoundMaxPitch, 
                pan: _row.rowSoundPanAdjustedFor2P, offset: 0f, useSoundOffset: true, applyGlobalPanning: false);
        }
    }
}
