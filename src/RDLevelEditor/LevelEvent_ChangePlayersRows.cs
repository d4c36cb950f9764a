/*
 * Event that reassigns which player plays each row, together with CPU marker characters and
 * whether rows flash on the beat. The per-row arrays default to 16 entries, indexed by row, with
 * players starting at NoChange and markers at Otto. Run applies the change on its beat, while
 * TaggedActionVariant applies it at once and then runs the base tagged-action handling.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;

#pragma warning disable CS0649

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnPrebar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
    public class LevelEvent_ChangePlayersRows : LevelEvent_Base
    {
        [JsonProperty]
        public PlayerMode playerMode { get; set; } = PlayerMode.OneOrTwoPlayers;
        
        [JsonProperty]
        public RDPlayer[] players { get; set; } = Enumerable.Repeat(RDPlayer.NoChange, 16).ToArray();
        [JsonProperty]
        public Character[] cpuMarkers { get; set; } = Enumerable.Repeat(Character.Otto, 16).ToArray();
        [JsonProperty("", "", null, "", false, true, nameof(EnableFlashingIf))]
        public bool flashingOnBeat { get; set; } = true;
        /// <summary>
        /// Shows the flashingOnBeat option only while it is off.
        /// </summary>
        public bool EnableFlashingIf() { return !flashingOnBeat; }
        public override void Decode(Dictionary<string, object> dict)
        {
            base.Decode(dict);
            // Data without these keys gets defaults. Flashing is on only when the level's settings
            // version is 25 or higher, and missing CPU markers become None instead of the Otto
            // default.
            if (!dict.ContainsKey("flashingOnBeat"))
            {
                flashingOnBeat = RDLevelData.current.settings.version >= 25;
            }
            if (!dict.ContainsKey("cpuMarkers"))
            {
                System.Array.Fill(cpuMarkers, Character.None);
            }
        }

        public override void Run()
        {
            RunOnBeat(() =>
            {
                // OneOrTwoPlayers follows the game's current two-player setting, while the other
                // two modes force one choice. The change is timed at beat - 1, and warning flashes
                // are passed as the opposite of the level's disable setting.
                bool onePlayer = playerMode == PlayerMode.OneOrTwoPlayers
                    ? !GC.twoPlayerMode : playerMode == PlayerMode.OnePlayer;
                game.ChangeRowPlayers(onePlayer, players, beat - 1f, 0, flashingOnBeat, !level.disableRowChangeWarningFlashes, cpuMarkers);
            });
        }

        public override void TaggedActionVariant()
        {
            bool onePlayer = playerMode == PlayerMode.OneOrTwoPlayers
                    ? !GC.twoPlayerMode : playerMode == PlayerMode.OnePlayer;
            game.ChangeRowPlayersImmediately(onePlayer, players, beat - 1f, 0, flashingOnBeat, !level.disableRowChangeWarningFlashes, cpuMarkers);
            base.TaggedActionVariant();
        }

        public override string GetTooltipText()
        {
            return RDString.GetEnumValue<PlayerMode>(playerMode);
        }
    }
}
