/*
 * Changes a row's beat sound. Prepare turns the stored sound into SoundData and waits for it to
 * load, and Run hands that SoundData to the row.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnPrebar, -1, RoomsUsage.NotUsed, randomizable = true, collapsable = true, copyable = true, canBePrepared = true)]
	public class LevelEvent_SetBeatSound : LevelEvent_Base
	{
		[JsonProperty("sound")]
		[Sound(order: 16)]
		public SoundDataStruct sound { get; set; } = new SoundDataStruct("Shaker");

		public static string[] GetBeatSounds()
		{
			return RDEditorConstants.BeatSounds.Select(s => s.ToString()).ToArray();
		}
		

		[JsonProperty("copyRowButton")]
		[Button(input = "CopyRowBeatSound", keyInput = "editor.SetBeatSound.copyRowBeatSound")]
		public bool copyRowButton => false;
		
		public void PreviewSound()
		{
			// Plays the sound through this row's beat-sound mixer path.
			sound.ToSoundData().PlayImmediately(MixerPath.BeatsoundsRows[row]);
		}
		
		public void CopyRowBeatSound()
		{
			// The local name shadows the row field; this.row selects the editor row whose pulse
			// sound is copied.
			LevelEvent_MakeRow row = editor.rowsData[this.row];
			sound = SoundDataStruct.FromSoundData(row.pulseSound);
		}

		public override void Decode(Dictionary<string, object> dict)
		{
			// Migrates old sound data in the dictionary before base.Decode reads the "sound" key.
			SoundDataStruct.MigrateLegacySound(dict, "sound");
			base.Decode(dict);
		}

		public override IEnumerator Prepare()
		{
			soundData = sound.ToSoundData();
			yield return soundData.Prepare();
			if(soundData.externalClip || soundData.filename != "None") //internally 'soundData.filename = "None"' if the sound doesn't load
				soundData.filename = soundData.conductorFilename; //if the file is a .wav or custom, this fixes autoplaying it multiple times
			prepared = true;
		}

		public override void Run()
		{
			// Uses the SoundData built in Prepare, so Prepare must run first.
			game.rows[row].SetPulseSounds(soundData);
		}

		public override string GetTooltipText()
		{
			// Returns empty when the row index is outside the editor's row list.
			if(editor.rowsData == null || editor.rowsData.Count == 0 || row >= editor.rowsData.Count)
			{
				return string.Empty;
			}
			string rowName = editor.rowsData[row].GetRowString(false);
			List<string> lines = new List<string>()
			{
				rowName,
				sound.LocalizedName(),
				sound.GetTooltip(),
			};
			return string.Join('\n', lines);
		}
		
		/// <summary>
		/// Assigned only in Prepare and read in Run.
		/// </summary>
		private SoundData soundData;
	}
}
