/*
 * Level event that plays a cue sound for a row and asks Narration to describe that row. RunPrebar
 * schedules the sound at the event's beat, Run narrates when the beat arrives, and
 * TaggedActionVariant plays the sound and narrates at once when a tagged action triggers the
 * event. Every path returns early while the conductor is scrubbing or narration is disabled. The
 * Enable...If predicates decide which inspector fields are editable.
 */
using System.Collections.Generic;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, -1)]
	public class LevelEvent_NarrateRowInfo : LevelEvent_Base
	{
		[JsonProperty("")]
		public NarrateInfoType infoType { get; set; }
		[JsonProperty(""), Checkbox]
		public bool soundOnly { get; set; }
		[JsonProperty("", "", null, "", false, true, "EnableNarrateSkipBeatsIf"), ToggleGroup]
		public NarrateSkipBeats narrateSkipBeats { get; set; }
		[JsonProperty("", "", null, "", false, true, "EnableSkipsUnstableIf"), Checkbox]
		public bool skipsUnstable { get; set; }
		[JsonProperty("", "", null, "", false, true, "EnableCustomPatternIf"), BeatModifiers(true)]
		public string customPattern { get; set; } = "------";

		[JsonProperty("", "", null, "", false, true, "EnableLengthIf"), IntInfo(1, 7), Off]
		public int? customRowLength { get; set; } = 7;

		[JsonProperty(""), ToggleGroup(true, null, null, new string[] { "AutoDetect", "P1", "P2" })]
		public RDPlayer customPlayer { get; set; } = RDPlayer.AutoDetect;

		/// <summary>
		/// Skip-beat options do not apply to Disconnect narration.
		/// </summary>
		public bool EnableNarrateSkipBeatsIf()
		{
			return infoType != NarrateInfoType.Disconnect;
		}

		/// <summary>
		/// Unstable-beat skipping is only offered once beat skipping is on, and the custom pattern
		/// only for the Custom mode.
		/// </summary>
		public bool EnableSkipsUnstableIf()
		{
			return EnableNarrateSkipBeatsIf() && narrateSkipBeats != NarrateSkipBeats.Off;
		}

		public bool EnableCustomPatternIf()
		{
			return EnableNarrateSkipBeatsIf() && narrateSkipBeats == NarrateSkipBeats.Custom;
		}

		/// <summary>
		/// The row length field is only offered in advanced mode.
		/// </summary>
		public bool EnableLengthIf()
		{
			return RDBase.isAdvanced;
		}

		public override bool hasTaggedSpecialMethod => true;

		public override void TaggedActionVariant()
		{
			if (conductor.isScrubbing || !Narration.IsEnabled)
				return;
			Row row = level.rows[this.row];
			// The pan here is always the row's 2P-adjusted pan, even when customPlayer names a
			// player.
			scrConductor.PlayImmediately(GetSoundName(), 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1f, row.rowSoundPanAdjustedFor2P);
			NarrateNow();
		}

		public override void RunPrebar()
		{
			if (conductor.isScrubbing || !Narration.IsEnabled)
				return;
			Row rowToNarrate = level.rows[row];
			RunOnBeat(delegate
			{
				// With a chosen player, the row's pan is overridden for that player instead of
				// using the 2P-adjusted pan.
				conductor.PlayBeatInCrotchets(GetSoundName(), beat - 1f, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1f, (customPlayer == RDPlayer.AutoDetect) ? rowToNarrate.rowSoundPanAdjustedFor2P : RDUtils.OverridePanFor2P(customPlayer, rowToNarrate.rowSoundPan));
			}, forcePrebar: true);
		}

		public override void Run()
		{
			if (!conductor.isScrubbing && Narration.IsEnabled)
				RunOnBeat(delegate
				{
					NarrateNow();
				});
		}

		private void NarrateNow()
		{
			// Skipping is on for every mode except Off, and the custom pattern is passed only for
			// Custom; otherwise null is passed.
			Narration.NarrateRowInfo(level.rows[row], infoType, soundOnly, narrateSkipBeats != NarrateSkipBeats.Off, (narrateSkipBeats == NarrateSkipBeats.Custom) ? customPattern : null, skipsUnstable, customPlayer, customRowLength);
		}

		private string GetSoundName()
		{
			// Falls back to sndError for any info type not matched below.
			string text = "sndError";
			if (infoType == NarrateInfoType.Connect)
				text = "sndPatientConnect";
			if (infoType == NarrateInfoType.Update)
				text = "sndPatientUpdate";
			if (infoType == NarrateInfoType.Disconnect)
				text = "sndPatientDisconnect";
			if (infoType == NarrateInfoType.Online)
				text = "sndOttoActivate";
			if (infoType == NarrateInfoType.Offline)
				text = "sndOttoDeactivate";
			return text;
		}

		public override string GetTooltipText()
		{
			if (editor.rowsData == null || editor.rowsData.Count == 0 || row >= editor.rowsData.Count)
				return string.Empty;
			string empty = editor.rowsData[row].GetRowString();
			List<string> list = new List<string>
			{
				empty,
				RDString.GetEnumValue(infoType)
			};
			if (soundOnly)
				list.Add("(" + RDString.Get("editor.NarrateRowInfo.soundOnly") + ")");
			// The player name is added only when a specific player was chosen.
			if (customPlayer != RDPlayer.AutoDetect)
				list.Add(RDString.Get("enum.RDPlayer." + customPlayer.ToString()) ?? "");
			return string.Join('\n', list);
		}
	}
}
