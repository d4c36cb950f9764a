/*
 * Level event that replaces the sounds the game uses for one game sound type or for a whole group
 * of related types. Decode builds the soundsData list and the serialized sounds array, either from
 * a soundSubtypes array or by migrating the legacy single-sound fields into a group. Prepare
 * rebuilds soundsData from sounds, fills each slot's group subtype and loads it. Run applies every
 * used slot through RDGameSounds.Set, either at once or on the beat depending on the execution
 * time Decode picked. soundsData is the working state these methods share, and Run reads whatever
 * Prepare built last.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using DG.Tweening;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, -1, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
    public class LevelEvent_SetGameSound : LevelEvent_Base
    {
        /// <summary>
        /// After a legacy Decode migration this holds the group key, not the single type that was
        /// read.
        /// </summary>
        [JsonProperty]
        [Dropdown(new string[] { "SmallMistake", "BigMistake", "Hand1PopSound", "Hand2PopSound", "HeartExplosion", "HeartExplosion2", "HeartExplosion3", "Skipshot", "ClapSoundHold", "PulseSoundHold", "ClapSoundHoldP2", "PulseSoundHoldP2", "FreezeshotSound", "BurnshotSound", "HoldshotSound" })]
        public GameSoundType soundType { get; set; } = GameSoundType.SmallMistake;

        [JsonProperty]
        [SetGameSound]
        public SoundDataStruct[] sounds { get; set; } = new SoundDataStruct[] { new SoundDataStruct("", 100, 100, 0, 0, true) };

        private Dictionary<GameSoundType, GameSoundType[]> gameSoundGroups => RDEditorConstants.gameSoundGroups;
        /// <summary>
        /// Working copy set by Init, Decode, Prepare and CopyFromInternal; Run plays from it.
        /// </summary>
        private SoundData[] soundsData;

        public override void Init()
        {
            base.Init();
            soundsData = new SoundData[]
            {
                new SoundData("", "filename", "volume", "pitch", "pan", "offset", "groupSubtype", "used")
            };
        }

        public override void Decode(Dictionary<string, object> dict)
        {
            // A soundSubtypes entry is decoded straight into the array, so the legacy migration
            // below is skipped.
            if (dict.ContainsKey("soundSubtypes"))
            {
                soundsData = RDEditorUtils.DecodeSoundArray(dict["soundSubtypes"]);
            }
            else
            {
                if (dict.ContainsKey("soundType"))
                    this.soundType = RDUtils.ParseEnum(dict["soundType"] as string, this.soundType); // read before base.Decode: it picks the group
                // Collects every group whose member list contains the parsed type; if several
                // match, the first key enumerated wins.
                var groups = gameSoundGroups.Keys.Where(k => gameSoundGroups[k].Contains(this.soundType));
                if (groups.Any())
                {
                    // Found one group where its list contains our event's sound type
                    // It's time to migrate the data!
                    var group = groups.First();
                    var sounds = gameSoundGroups[group];
                    
                    soundsData = new SoundData[sounds.Length];
                    // The legacy type's position in its group decides which slot receives the old
                    // values; every other slot is marked unused. Example: with a three-member
                    // group and the type at index 1, the slots become unused, decoded, unused.
                    var originalIndex = Array.IndexOf(sounds, this.soundType);

                    for (int i = 0; i < soundsData.Length; i++)
                    {
                        var soundData = new SoundData("", "filename", "volume", "pitch", "pan", "offset", "groupSubtype", "used");

                        if (i == originalIndex)
                        {
                            soundData.Decode(dict);
                        }
                        else {
                            soundData.used = false;
                        }
                        soundsData[i] = soundData;
                    }
                    this.soundType = group;
                    dict["soundType"] = group.ToString(); // base.Decode keeps the group

                } else {
                    // The type belongs to no group, so the flat legacy fields decode into a single
                    // slot.
                    soundsData = new SoundData[]
                    {
                        new SoundData("", "filename", "volume", "pitch", "pan", "offset", "groupSubtype", "used")
                    };
                    soundsData[0].Decode(dict);
                }
            }

            // Mirrors soundsData into the serialized sounds array; groupSubtype is not carried
            // over because Prepare recomputes it from the position.
            this.sounds = new SoundDataStruct[soundsData.Length];
            for (int i = 0; i < soundsData.Length; i++)
            {
                var data = soundsData[i];
                this.sounds[i] = new SoundDataStruct(data.filename, data.volume, data.pitch, data.pan, data.offset, data.used);
            }

            base.Decode(dict);

            // The decision uses the decoded type, which may now be a group key. Hold sounds are
            // set on the bar with sort offset 0; every other type is set during prebar with offset
            // -10.
            switch (soundType)
            {
                case GameSoundType.ClapSoundHold:
                case GameSoundType.PulseSoundHold:
                case GameSoundType.ClapSoundHoldP2:
                case GameSoundType.PulseSoundHoldP2:
                case GameSoundType.HoldshotSound:
                    executionTime = LevelEventExecutionTime.OnBar;
                    sortOrderOffset = 0;
                    break;
                default:
                    executionTime = LevelEventExecutionTime.OnPrebar;
                    sortOrderOffset = -10;
                    break;
            }
        }

        public override IEnumerator Prepare()
        {
            soundsData = new SoundData[sounds.Length];

            for (int i = 0; i < soundsData.Length; i++)
            {
                soundsData[i] = this.sounds[i].ToSoundData();
                // With more than one slot, slot i gets the group member at index i, so sounds must
                // follow the group's order. A single slot gets 0, and Run then falls back to
                // soundType.
                soundsData[i].groupSubtype = sounds.Length > 1 ? gameSoundGroups[this.soundType][i] : 0;
                yield return soundsData[i].Prepare();
            }

            prepared = true;
        }

        public override void Run()
        {
            foreach (var s in soundsData)
            {
                // Skips slots marked unused, such as the group members that the legacy migration
                // left empty.
                if (!s.used) continue;

                var sType = s.groupSubtype != 0 ? s.groupSubtype : soundType;
                // An empty filename falls back: hand pop sounds ask the game for the player's hand
                // sound (true for hand 1), and other types use their default entry. The resolved
                // name is stored back on the slot, so a later Run skips this lookup.
                if (string.IsNullOrEmpty(s.filename))
                {
                    if (sType == GameSoundType.Hand1PopSound || sType == GameSoundType.Hand2PopSound)
                    {
                        s.filename = game.GetPlayerHandPopSound ((sType == GameSoundType.Hand1PopSound));
                    }
                    else
                    {
                        s.filename = RDGameSounds.defaultSounds[sType].filename;
                    }
                }

                // OnBar, which Decode sets for hold sounds, defers the change to the event's beat;
                // otherwise it is applied immediately.
                if (executionTime == LevelEventExecutionTime.OnBar)
                {
                    RunOnBeat(() => RDGameSounds.Set(sType, s.conductorFilename, s.volumePercentage, s.pitchPercentage, s.panPercentage));
                } else {
                    RDGameSounds.Set(sType, s.conductorFilename, s.volumePercentage, s.pitchPercentage, s.panPercentage);
                }
            }
        }

        public override string GetTooltipText()
        {
            return RDString.GetEnumValue(soundType);
        }

        public override void CopyFromInternal(LevelEvent_Base levelEvent)
        {
            base.CopyFromInternal(levelEvent);

            var _levelEvent = (LevelEvent_SetGameSound)levelEvent;
            this.soundType = _levelEvent.soundType;
            // Each slot is a new SoundData filled by CopyFrom, so the two events never share slot
            // objects.
            this.soundsData = new SoundData[_levelEvent.soundsData.Length];

            for (int i = 0; i < soundsData.Length; i++)
            {
                this.soundsData[i] = new SoundData("", "filename", "volume", "pitch", "pan", "offset", "groupSubtype", "used");
                this.soundsData[i].CopyFrom(_levelEvent.soundsData[i]);
            }
        }
    }
}
