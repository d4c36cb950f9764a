/*
 * Level event that configures a row's counting voice: on or off, a built-in voice or custom
 * sounds, the volume, and the subdivision offset for oneshot rows. Prepare loads sounds only when
 * voiceSource is Custom, scaling each one by the event volume. Run writes the settings onto the
 * runtime row. It either uses the prepared sounds or resizes the row's sound array and fills it
 * from the built-in voice.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnPrebar, -1, RoomsUsage.NotUsed, true, true, true, false, 0, true, null, null, null, null)]
	public class LevelEvent_SetCountingSound : LevelEvent_Base
	{
		public bool IfEnabled() => enabled;

		/// <summary>
		/// Shown only for oneshot rows; the count check avoids indexing an empty row list.
		/// </summary>
		public bool EnableSubdivOffsetIf() => IfEnabled() && editor.rowsData.Count > 0 && editor.rowsData[row].rowType == RowType.Oneshot;

		public bool EnableSoundsIf() => IfEnabled() && voiceSource == CountingVoiceSource.Custom;

		public override IEnumerator Prepare()
		{
			if (voiceSource != CountingVoiceSource.Custom)
			{
				prepared = true;
				yield break;
			}

			soundsData = new SoundData[sounds.Length];
			for (int i = 0; i < sounds.Length; i++)
			{
				SoundDataStruct sound = sounds[i];
				// The event volume scales each sound's own volume as a percentage. For example, a
				// sound at 80 with an event volume of 50 becomes 80 * 50 / 100 = 40.
				SoundDataStruct soundWithVolume = sound.WithNewVolume(sound.volume * volume / 100);
				soundWithVolume = soundWithVolume.Validated();
				SoundData soundData = soundWithVolume.ToSoundData();
				yield return soundData.Prepare();
				// For an external clip or a named file, the filename is replaced by the conductor
				// filename of the prepared sound.
				if (soundData.externalClip || soundData.filename != "None")
				{
					soundData.filename = soundData.conductorFilename;
				}
				soundsData[i] = soundData;
			}
			prepared = true;
			yield break;
		}

		public override void Run()
		{
			Row row = LevelEvent_Base.level.rows[this.row];
			row.rowCountingVoiceEnabled = enabled;
			ValidateVoiceSource(row.rowType == RowType.Oneshot);
			if (voiceSource == CountingVoiceSource.Custom)
			{
				row.countingSounds = soundsData;
			}
			else
			{
				// The array is sized to 10 slots for oneshot rows and 7 for classic rows before
				// SetCountingSounds fills it.
				Array.Resize(ref row.countingSounds, (row.rowType == RowType.Oneshot) ? 10 : 7);
				row.SetCountingSounds(voiceSource, this.volume / 100f);
			}
			row.rowCountingVoiceSubdivOffset = subdivOffset;
		}

		public void ValidateVoiceSource(bool isOneshot)
		{
			// Plain JyiCount is swapped for its English variant on oneshot rows. This changes the
			// event itself, even when called while building a tooltip.
			if (voiceSource == CountingVoiceSource.JyiCount && isOneshot)
				voiceSource = CountingVoiceSource.JyiCountEnglish;
		}

		public override string GetTooltipText()
		{
			if (editor.rowsData is null || editor.rowsData.Count == 0 || this.row >= editor.rowsData.Count)
			{
				return string.Empty;
			}
			var row = editor.rowsData[this.row];
			string rowLabel = row.GetRowString(false);
			ValidateVoiceSource(row.rowType == RowType.Oneshot);
			List<string> res = new List<string>()
			{
				rowLabel
			};
			if (enabled)
			{
				string voiceSource = RDString.GetEnumValue<CountingVoiceSource>(this.voiceSource);
				res.Add(voiceSource);
			}
			else
			{
				res.Add(RDString.Get("editor.SetCountingSound.off"));
			}
			res.Add(volume + "%");
			return string.Join('\n', res);
		}

		[JsonProperty(null, null, null, null, false, true, null, null)]
		[ToggleGroup(false, null, null, null, false, 14)]
		public bool enabled { get; set; } = true;

		[JsonProperty(null, null, null, null, false, true, "IfEnabled", null)]
		[Dropdown(null, true)]
		public CountingVoiceSource voiceSource { get; set; } = CountingVoiceSource.JyiCount;

		[JsonProperty(null, null, null, null, false, true, "IfEnabled", null)]
		[Slider("%", null, 0f, true, false)]
		[IntInfo(0, 200, false, 0, null)]
		public int volume { get; set; } = 100;

		[JsonProperty(null, null, null, null, false, true, "EnableSubdivOffsetIf", null)]
		[Slider("", null, 8f, true, false)]
		public float subdivOffset { get; set; } = 0.5f;

		[JsonProperty(null, null, null, null, false, true, "EnableSoundsIf", null)]
		[SetCountingSound]
		public SoundDataStruct[] sounds { get; set; } = Array.Empty<SoundDataStruct>();

		private SoundData[]? soundsData = null;
	}
}
