/*
 * Level event that replaces the clap hit sounds for player one, player two and the CPU, on classic
 * or oneshot rows. Decode normalises legacy and null entries, then applies the p1Used, p2Used and
 * cpuUsed flags by nulling sounds. Prepare turns each remaining SoundDataStruct into loaded
 * SoundData. Run passes that data to RDGameSounds under game sound types chosen by row type. A
 * null sound leaves that slot unchanged.
 */
using System.Linq;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnPrebar, -1, RoomsUsage.NotUsed, true, true, true, generatedByEditor: false, -10, false, null, null, null, null)]
	public class LevelEvent_SetClapSounds : LevelEvent_Base
	{
		[JsonProperty(null, null, null, null, false, true, null, null)]
		[ToggleGroup(false, null, null, new[] { "Classic", "Oneshot" }, true, 14)]
		public RowType rowType { get; set; }

		/// <summary>
		/// Each list starts with its own player's sounds, then the other two groups, flattened to
		/// strings; the Sound attributes below name these methods.
		/// </summary>
		public static string[] GetClapSoundsP1() => new[] { RDEditorConstants.ClapSoundsP1, RDEditorConstants.ClapSoundsP2, RDEditorConstants.ClapSoundsCPU }.SelectMany(x => x).Select(x => x.ToString()).ToArray();
		public static string[] GetClapSoundsP2() => new[] { RDEditorConstants.ClapSoundsP2, RDEditorConstants.ClapSoundsP1, RDEditorConstants.ClapSoundsCPU }.SelectMany(x => x).Select(x => x.ToString()).ToArray();

		public static string[] GetClapSoundsCPU() => new[] { RDEditorConstants.ClapSoundsCPU, RDEditorConstants.ClapSoundsP1, RDEditorConstants.ClapSoundsP2 }.SelectMany(x => x).Select(x => x.ToString()).ToArray();

		public override void Init()
		{
			base.Init();
		}

		public override IEnumerator Prepare()
		{
			// A null slot stays null here, so nothing is prepared for it and SetPlayerHitSounds
			// later skips it.
			p1SoundData = p1Sound?.ToSoundData();
			p2SoundData = p2Sound?.ToSoundData();
			cpuSoundData = cpuSound?.ToSoundData();
			yield return p1SoundData?.Prepare();
			yield return p2SoundData?.Prepare();
			yield return cpuSoundData?.Prepare();
			prepared = true;
			yield break;
		}

		public override void Decode(Dictionary<string, object> dict)
		{
			// Migration runs before base.Decode so that the base decoding reads the migrated keys.
			SoundDataStruct.MigrateLegacySound(dict, "p1Sound", "p1");
			SoundDataStruct.MigrateLegacySound(dict, "p2Sound", "p2");
			SoundDataStruct.MigrateLegacySound(dict, "cpuSound", "cpu");
			// Remove null values so they don't overwrite default values
			if (dict.ContainsKey("p1Sound") && dict["p1Sound"] == null)
				dict.Remove("p1Sound");
			if (dict.ContainsKey("p2Sound") && dict["p2Sound"] == null)
				dict.Remove("p2Sound");
			if (dict.ContainsKey("cpuSound") && dict["cpuSound"] == null)
				dict.Remove("cpuSound");

			base.Decode(dict);
			// For levels with settings version 49 or lower, the CPU slot copies the player-two
			// sound. This runs after base decoding so that the decoded p2Sound is used.
			if (RDLevelData.current.settings.version <= 49)
			{
				cpuSound = p2Sound;
			}

			// A missing used flag defaults to true and keeps the decoded sound. An explicit false
			// nulls the sound, so that slot is not changed at run time.
			if (!(bool)dict.GetValueOrDefault("p1Used", true))
				p1Sound = null;
			if (!(bool)dict.GetValueOrDefault("p2Used", true))
				p2Sound = null;
			if (!(bool)dict.GetValueOrDefault("cpuUsed", true))
				cpuSound = null;
		}

		public override void Run()
		{
			SetPlayerHitSounds(rowType, p1SoundData, p2SoundData, cpuSoundData);
		}

		/// <summary>
		/// Each non-null sound is written under the classic or oneshot game sound type for its
		/// player, with its file name, volume, pitch and pan. A null argument leaves that sound as
		/// it was.
		/// </summary>
		public void SetPlayerHitSounds(RowType rowType, SoundData p1Sound, SoundData p2Sound, SoundData cpuSound)
		{
			if (p1Sound != null)
			{
				RDGameSounds.Set(rowType == RowType.Classic ? GameSoundType.ClapP1 : GameSoundType.OneshotClapP1, p1Sound.conductorFilename, p1Sound.volumePercentage, p1Sound.pitchPercentage, p1Sound.panPercentage);
			}
			if (p2Sound != null)
			{
				RDGameSounds.Set(rowType == RowType.Classic ? GameSoundType.ClapP2 : GameSoundType.OneshotClapP2, p2Sound.conductorFilename, p2Sound.volumePercentage, p2Sound.pitchPercentage, p2Sound.panPercentage);
			}
			if (cpuSound != null)
			{
				RDGameSounds.Set(rowType == RowType.Classic ? GameSoundType.ClapCPU : GameSoundType.OneshotClapCPU, cpuSound.conductorFilename, cpuSound.volumePercentage, cpuSound.pitchPercentage, cpuSound.panPercentage);
			}
		}

		public override string GetTooltipText()
		{
			List<string> list = new List<string>
			{
				RDString.GetEnumValue(this.rowType)
			};
			SoundDataStruct value;
			// Only slots holding a sound add a line: the label, the localized sound name and the
			// volume. For example, volume 100 ends in (100%).
			if (p1Sound is SoundDataStruct p1)
			{
				value = p1;
				list.Add(string.Format("{0} {1} ({2}%)", RDString.Get("editor.SetClapSounds.p1Sound"), value.LocalizedName(), value.volume));
			}

			if (p2Sound is SoundDataStruct p2)
			{
				value = p2;
				list.Add(string.Format("{0} {1} ({2}%)", RDString.Get("editor.SetClapSounds.p2Sound"), value.LocalizedName(), value.volume));
			}

			if (cpuSound is SoundDataStruct cpu)
			{
				value = cpu;
				list.Add(string.Format("{0} {1} ({2}%)", RDString.Get("editor.SetClapSounds.cpuSound"), value.LocalizedName(), value.volume));
			}

			return string.Join('\n', list);
		}

		public static readonly SoundDataStruct p1SoundDefault = new SoundDataStruct(SoundEffect.ClapHit.ToString(), 100, 100, 0, 0, true);
		public static readonly SoundDataStruct p2SoundDefault = new SoundDataStruct(SoundEffect.ClapHitP2.ToString(), 100, 100, 0, 0, true);
		public static readonly SoundDataStruct cpuSoundDefault = new SoundDataStruct(SoundEffect.ClapHitCPU.ToString(), 100, 100, 0, 0, true);

		[JsonProperty(null, null, null, null, false, true, null, null)]
		[Sound(true, true, false, false, "GetClapSoundsP1", true, 16)]
		public SoundDataStruct? p1Sound { get; set; } = p1SoundDefault;

		[JsonProperty(null, null, null, null, false, true, null, null)]
		[Sound(true, true, false, false, "GetClapSoundsP2", true, 16)]
		[Off]
		public SoundDataStruct? p2Sound { get; set; } = p2SoundDefault;

		[JsonProperty(null, null, null, null, false, true, null, null)]
		[Sound(true, true, false, false, "GetClapSoundsCPU", true, 16)]
		[Off]
		public SoundDataStruct? cpuSound { get; set; } = cpuSoundDefault;

		/// <summary>
		/// Filled by Prepare and read by Run; null when the matching slot is disabled.
		/// </summary>
		[MaybeNull]
		SoundData p1SoundData;
		[MaybeNull]
		SoundData p2SoundData;
		[MaybeNull]
		SoundData cpuSoundData;
	}
}
