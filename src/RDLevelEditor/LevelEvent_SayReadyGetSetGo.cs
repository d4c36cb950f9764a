/*
 * Speaks a count-in word, a number, or a multi-word phrase, with clicks and beep visuals.
 * GetWordSequence expands a multi-word phrase into single words. BreakIntoSeparateEvents turns
 * them into editor events, and Prepare adds them to level.dynamicallyAddedEvents, each spaced tick
 * beats apart. When a single-word event fires, RunPrebar sets prebar and Run clears it before
 * RunInternal picks a Say method. The prebar pass schedules the click and the voice clip through
 * PlaySound, and the main pass schedules the level's Beep calls. PlaySound builds the clip name
 * from voiceSource and the word, falling back to another voice's clip where one voice has none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using RDTools;
using UnityEngine;
using UnityEngine.Audio;

namespace RDLevelEditor
{
	//ReadyGetSetGo
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, randomizable = true, collapsable = true, copyable = true, canBePrepared = false, order = -10)]
	public class LevelEvent_SayReadyGetSetGo : LevelEvent_Base
	{
		/// <summary>
		/// Only the five multi-word phrases handled in GetWordSequence expand into words; every
		/// other value maps to at most one case in RunInternal, and the multi-word values
		/// themselves have no case there.
		/// </summary>
		[JsonProperty("group")]
		[Dropdown(
			"SayReaDyGetSetGoNew",
			"SayGetSetGo",
			"SayReaDyGetSetOne",
			"SayGetSetOne",
			"JustSayAnd",
			"JustSayStop",
			"JustSayAndStop",
			"JustSayRea",
			"JustSayDy",
			"JustSayGet",
			"JustSaySet",
			"JustSayGo",
			"SaySwitch",
			"SayWatch",
			"SayListen",
			"Count1",
			"Count2",
			"Count3",
			"Count4",
			"Count5",
			"Count6",
			"Count7",
			"Count8",
			"Count9",
			"Count10",
			"SayReadyGetSetGo", //backwards compatibility
			"JustSayReady"
		, useSorted: true)] public OneshotPhraseToSay phraseToSay { get; set; }

		[JsonProperty("voiceSource")] [Dropdown(typeof(GameVoiceSource), useSorted: false)] public GameVoiceSource voiceSource { get; set; } = GameVoiceSource.Nurse;

		/// <summary>
		/// Spacing in beats between consecutive words: word k of a phrase lands tick*k beats after
		/// this event, and the Beep calls receive conductor.crotchet * tick as their length.
		/// </summary>
		[JsonProperty("tick")] public float tick { get; set; } = 1f;

		/// <summary>
		/// Percent from 0 to 200; PlaySound passes volume * 0.01, so 100 plays at 1.0 and 200 at
		/// 2.0, while the clicks always play at 1.
		/// </summary>
		[JsonProperty("volume")]
		[Slider("%", null)]
		[IntInfo(0, 200)]
		public int volume { get; set; } = 100;

		/// <summary>
		/// Always reads false; the Button attribute wires it to BreakIntoSeparateEvents, and
		/// EnableIfPhraseHasTick gates it.
		/// </summary>
		[JsonProperty("breakButton")]
		[EnableIf("EnableIfPhraseHasTick")]
		[Button(input = "BreakIntoSeparateEvents", keyInput = "editor.SayReadyGetSetGo.break")]
		public bool breakButton => false;

		[JsonProperty("countButton")]
		[EnableIf("EnableIfNumber")]
		[Button(input = "ChangeToSetCountSound", keyInput = "editor.SayReadyGetSetGo.automate")]
		public bool countButton => false;

		/// <summary>
		/// True for exactly the five phrases GetWordSequence expands, so the break button is never
		/// enabled for a phrase that would yield an empty sequence.
		/// </summary>
		public bool EnableIfPhraseHasTick()
		{
			return (phraseToSay == OneshotPhraseToSay.SayReaDyGetSetGoNew ||
			         phraseToSay == OneshotPhraseToSay.SayReadyGetSetGo ||
			         phraseToSay == OneshotPhraseToSay.SayGetSetGo ||
			         phraseToSay == OneshotPhraseToSay.SayGetSetOne ||
			         phraseToSay == OneshotPhraseToSay.SayReaDyGetSetOne);
		}

		/// <summary>
		/// Matches on the enum name, so Count1 to Count10 enable the count button.
		/// </summary>
		public bool EnableIfNumber()
		{
			return phraseToSay.ToString().StartsWith("Count");
		}

		/// <summary>
		/// Replaces this event with one new event per word, all inside one SaveStateScope; each
		/// creation passes skipSaveState: true. Precondition: the inspector's current control is
		/// this event, because that control is what gets deleted at the end.
		/// </summary>
		public void BreakIntoSeparateEvents()
		{
			using(new SaveStateScope())
			{
				inspectorPanel.LevelEditorPlaySound("sndEditorEventBreak");
				OneshotPhraseToSay[] sequence = GetWordSequence(phraseToSay);
				// Counts tick steps from the original position; it differs from i only for
				// SayReadyGetSetGo, which skips one step after the first word.
				int repetition = 0;
				for (int i = 0; i < sequence.Length; i++)
				{
					LevelEvent_SayReadyGetSetGo ev = new LevelEvent_SayReadyGetSetGo();
					ev.CopyBasePropertiesFrom(this);
					ev.voiceSource = voiceSource;
					ev.tick = tick;
					ev.volume = volume;
					ev.phraseToSay = sequence[i]; 
					LevelEventControl_Base newEvent = editor.CreateEventControl(ev, Tab.Song, skipSaveState: true);
					//simulate a manual breakdown of ReadyGetSetGoNew
					//ReadyGetSetGo is handled by isolated logic so it sounds exactly like the old version and doesn't get softer
					//in case the tick is not 0.5
					if (phraseToSay == OneshotPhraseToSay.SayReadyGetSetGo && repetition == 1)
					{
						repetition++; //skip 1 repetition
					}
					// Example with tick 0.5: SayReadyGetSetGo gives Ready +0, Get +1.0 (repetition
					// bumped from 1 to 2), Set +1.5 and Go +2.0; SayGetSetGo gives +0, +0.5 and
					// +1.0.
					ev.beat += tick * repetition;
					// Round-trips the shifted position through a timeline x coordinate and writes
					// the result back, so the stored bar and beat come from the timeline's own
					// mapping.
					float posX = inspectorPanel.timeline.GetPosXFromBarAndBeat(newEvent.levelEvent.barAndBeat, false);
					newEvent.levelEvent.barAndBeat = inspectorPanel.timeline.GetBarAndBeatWithPosX(posX);
					newEvent.UpdateUI();
					repetition++;
				}
				editor.DeleteEventControl(inspectorPanel.currentEventControl, false, false);
			}
		}

		/// <summary>
		/// Replaces this event with a LevelEvent_SetCountingSound that keeps the base properties
		/// and volume, placed on the first Oneshot row and given a voice mapped from voiceSource.
		/// </summary>
		public void ChangeToSetCountSound()
		{
			using(new SaveStateScope())
			{
				inspectorPanel.LevelEditorPlaySound("sndEditorEventCreate");
				var ev = new LevelEvent_SetCountingSound();
				ev.CopyBasePropertiesFrom(this);
				ev.volume = volume;
				// FindIndex returns -1 when there is no Oneshot row; the event then goes on row 0
				// and gets the plain voice instead of the Count variant.
				int firstSwitchableRowIndex = editor.rowsData.FindIndex(r => r.rowType == RowType.Oneshot);
				bool rowExists = firstSwitchableRowIndex != -1;
				ev.row = rowExists ? firstSwitchableRowIndex : 0;
				// Example: IanExcited becomes CountIanExcited when a Oneshot row exists, and Ian
				// when none does; every voice that is not one of the three Ian voices, including
				// the None voices, maps to the Nurse pair.
				if(voiceSource == GameVoiceSource.IanExcited)
				{
					ev.voiceSource = rowExists ? CountingVoiceSource.CountIanExcited : CountingVoiceSource.Ian;
				}
				else if(voiceSource == GameVoiceSource.IanCalm)
				{
					ev.voiceSource = rowExists ? CountingVoiceSource.CountIanCalm : CountingVoiceSource.IanCalm;
				}
				else if(voiceSource == GameVoiceSource.IanSlow)
				{
					ev.voiceSource = rowExists ? CountingVoiceSource.CountIanSlow : CountingVoiceSource.IanSlow;
				}
				else
				{
					ev.voiceSource = rowExists ? CountingVoiceSource.CountNurse : CountingVoiceSource.Nurse;
				}
				LevelEventControl_Base newEvent = editor.CreateEventControl(ev, Tab.Song, skipSaveState: true);
				newEvent.UpdateUI();
				editor.SelectEventControl(newEvent, false);
				editor.DeleteEventControl(inspectorPanel.currentEventControl, false, false);
			}
		}

		/// <summary>
		/// Reassigned by name on every RunInternal call, before any Say method builds the delegates
		/// that read them.
		/// </summary>
		public UnityEngine.Audio.AudioMixerGroup oneshotVoiceGroup;
		public UnityEngine.Audio.AudioMixerGroup oneshotClicksGroup;

		public override void OnCreate()
		{
			base.OnCreate();
			room = 4; //if we're using GS!, all rooms
		}

		public override void Decode(Dictionary<string, object> dict)
		{
			base.Decode(dict);
			if(!dict.ContainsKey(roomsKey)) //backwards compatibility
			{
				// Same default as OnCreate, applied only when the saved data has no rooms entry;
				// base.Decode runs first, so a stored value is never overwritten.
				room = 4;
			}
		}

		/// <summary>
		/// Expands a multi-word phrase into prepared single-word events appended to
		/// level.dynamicallyAddedEvents, using the same spacing as BreakIntoSeparateEvents. For any
		/// other phrase the sequence is empty, so nothing is added, but prepared is still set.
		/// </summary>
		[PublicAPI]
		public override IEnumerator Prepare()
		{
			OneshotPhraseToSay[] sequence = GetWordSequence(phraseToSay);
			float baseBeat = BarAndBeatToAbsoluteBeat(barAndBeat);
			int repetition = 0;
			for(int i = 0; i < sequence.Length; i++)
			{
				LevelEvent_SayReadyGetSetGo ev = new LevelEvent_SayReadyGetSetGo();
				ev.CopyBasePropertiesFrom(this);
				ev.prepared = true;
				ev.phraseToSay = sequence[i];
				ev.voiceSource = voiceSource;
				ev.tick = tick;
				ev.volume = volume;
				//simulate a manual breakdown of ReadyGetSetGoNew
				//ReadyGetSetGo is handled by isolated logic so it sounds exactly like the old version and doesn't get softer in case the tick is not 0.5
				if(phraseToSay == OneshotPhraseToSay.SayReadyGetSetGo && repetition == 1)
				{
					repetition++; //skip 1 repetition
				}
				// Positions are summed in absolute beats and then converted with level.cpbEvents.
				// Example: base 10, tick 0.5, repetition 3 gives absolute beat 11.5, which may
				// fall in a later bar.
				ev.barAndBeat = Timeline.GetBarAndBeatWithColumn(baseBeat + tick * repetition, level.cpbEvents);
				level.dynamicallyAddedEvents.Add(ev);
				repetition++;
			}
			prepared = true;
			yield return null;
		}

		/// <summary>
		/// Returns an empty array for any phrase not listed, which callers treat as nothing to
		/// expand; SayReaDyGetSetOne and SayGetSetOne end on Count1 instead of Go.
		/// </summary>
		public static OneshotPhraseToSay[] GetWordSequence(OneshotPhraseToSay phrase)
		{
			switch(phrase)
			{
				case OneshotPhraseToSay.SayReaDyGetSetGoNew: //ReaDy
					return new[] { OneshotPhraseToSay.JustSayRea, OneshotPhraseToSay.JustSayDy, OneshotPhraseToSay.JustSayGet, OneshotPhraseToSay.JustSaySet, OneshotPhraseToSay.JustSayGo };
				case OneshotPhraseToSay.SayReadyGetSetGo: //"Ready,","GET","SET","GO!"
					return new[] { OneshotPhraseToSay.JustSayReady, OneshotPhraseToSay.JustSayGet, OneshotPhraseToSay.JustSaySet, OneshotPhraseToSay.JustSayGo };
				case OneshotPhraseToSay.SayReaDyGetSetOne:
					return new[] { OneshotPhraseToSay.JustSayRea, OneshotPhraseToSay.JustSayDy, OneshotPhraseToSay.JustSayGet, OneshotPhraseToSay.JustSaySet, OneshotPhraseToSay.Count1 };
				case OneshotPhraseToSay.SayGetSetOne:
					return new[] { OneshotPhraseToSay.JustSayGet, OneshotPhraseToSay.JustSaySet, OneshotPhraseToSay.Count1 };
				case OneshotPhraseToSay.SayGetSetGo:
					return new[] { OneshotPhraseToSay.JustSayGet, OneshotPhraseToSay.JustSaySet, OneshotPhraseToSay.JustSayGo };
			}
			return Array.Empty<OneshotPhraseToSay>();
		}

		public override void RunPrebar()
		{
			// prebar is read by every Say method when it runs, so it must be set before
			// RunInternal rather than inside it.
			prebar = true;
			RunInternal();
		}

		public override void Run()
		{
			prebar = false;
			RunInternal();
		}

		/// <summary>
		/// Returns early when level.noGetSet is set. Otherwise it passes offset 0, because each
		/// event here holds a single word at its own beat. Multi-word phrases and SayReadyGetSetGo
		/// have no case, so running them directly schedules nothing.
		/// </summary>
		private void RunInternal()
		{
			if(level.noGetSet)
			{
				return;
			}
			oneshotVoiceGroup = RDUtils.GetMixerGroup("RDGSVoice");
			oneshotClicksGroup = RDUtils.GetMixerGroup("RDGSClicks");
			switch(phraseToSay)
			{
				case OneshotPhraseToSay.JustSayReady:  SayReady(0); break;
				case OneshotPhraseToSay.JustSayGet:    SayGet(0);   break;
				case OneshotPhraseToSay.JustSaySet:    SaySet(0);   break;
				case OneshotPhraseToSay.JustSayGo:     SayGo(0);    break;
				case OneshotPhraseToSay.JustSayRea:    SayRea(0);   break;
				case OneshotPhraseToSay.JustSayDy:     SayDy(0);    break;
				case OneshotPhraseToSay.JustSayAnd:    SayAnd(0);   break;
				case OneshotPhraseToSay.JustSayAndStop:SayAndStop(0);break;
				case OneshotPhraseToSay.JustSayStop: SayStop(0); break;
				case OneshotPhraseToSay.SaySwitch:	 SaySwitch(0);break;
				case OneshotPhraseToSay.SayWatch:	 SayWatch(0);break;
				case OneshotPhraseToSay.SayListen:	 SayListen(0);break;
				case OneshotPhraseToSay.Count1:        SayCount(0,1); break;
				case OneshotPhraseToSay.Count2:        SayCount(0,2); break;
				case OneshotPhraseToSay.Count3:        SayCount(0,3); break;
				case OneshotPhraseToSay.Count4:        SayCount(0,4); break;
				case OneshotPhraseToSay.Count5:        SayCount(0,5); break;
				case OneshotPhraseToSay.Count6:        SayCount(0,6); break;
				case OneshotPhraseToSay.Count7:        SayCount(0,7); break;
				case OneshotPhraseToSay.Count8:        SayCount(0,8); break;
				case OneshotPhraseToSay.Count9:        SayCount(0,9); break;
				case OneshotPhraseToSay.Count10:       SayCount(0,10); break;
			}
		}

		/// <summary>
		/// Converts an offset in ticks to time at beat + i*tick - 1. RunInternal always passes 0,
		/// so an event on beat 3 asks the conductor for beat 2.
		/// </summary>
		private float GetTimeFromBeat(float i)
		{
			return conductor.BeatToTime(beat + i*tick - 1, false);
		}

		/// <summary>
		/// True for the four Nurse voices and NoneBottom; the Beep calls receive the negation, and
		/// SayReady plays its voice only when this is true.
		/// </summary>
		public bool IsNurse
		{
			get
			{
				bool isNurse = false;
				switch(voiceSource)
				{
					case GameVoiceSource.Nurse:
					case GameVoiceSource.NurseTired:
					case GameVoiceSource.NurseSwing:
					case GameVoiceSource.NurseSwingCalm:
					case GameVoiceSource.NoneBottom: //this is mostly a Nurse event anyway
						isNurse = true;
						break;
				}
				return isNurse;
			}
		}

		/// <summary>
		/// Skips playback while scrubbing or when the conductor is not in this event's bar, and
		/// stays silent for both None voices. The clip name is prefix + midfix + word; for example,
		/// Nurse saying Get gives "sndJyi - RDGS_Get", and Count 3 gives "sndJyi - CountEnglish3".
		/// </summary>
		public void PlaySound(string soundName, float time, string midfix = midfixRDGS, AudioMixerGroup group = null)
		{
			if(conductor.isScrubbing || conductor.barNumber != bar) //don't prerun events (needed if the bar is scrubbed)
				return;
			if(voiceSource == GameVoiceSource.NoneBottom || voiceSource == GameVoiceSource.NoneTop) //trigger missing/none
				return;
			string file = "";
			if(voiceSource == GameVoiceSource.Nurse) //Jyi
			{
				file = "sndJyi - ";
			}
			else if(voiceSource == GameVoiceSource.NurseTired) //JyiTired
			{
				// NurseTired uses its own clips only for the listed words; anything else, such as
				// Ready or a count, uses the plain Nurse prefix.
				if(new [] {"Rea","Dy","Get","Set","Go", "AndStop","And","Stop", "Switch", "Watch", "Listen"}.Contains(soundName))
				{
					file = "sndJyiTired - ";
				}
				else
				{
					file = "sndJyi - ";
				}
			}
			else if(voiceSource == GameVoiceSource.NurseSwing) //JyiSwing
			{
				if(new [] {"Rea","Dy","Get","Set","Go"}.Contains(soundName))
				{
					file = "sndJyiSwing - ";
				}
				else
				{
					file = "sndJyi - ";
				}
			}
			else if(voiceSource == GameVoiceSource.NurseSwingCalm) //JyiSwingCalm
			{
				if(new [] {"Rea","Dy","Get","Set","Go"}.Contains(soundName))
				{
					file = "sndJyiSwingCalm - ";
				}
				else
				{
					// Words without a swing clip are re-dispatched through the NurseTired branch,
					// which cannot recurse again, so this runs at most one extra level deep.
					voiceSource = GameVoiceSource.NurseTired;
					PlaySound(soundName, time, midfix, group);
					return;
				}
			}
			else if(voiceSource == GameVoiceSource.IanExcited)
			{
				file = "sndIan - ";
			}
			else if(voiceSource == GameVoiceSource.IanCalm)
			{
				if(new [] {"AndStop","And","Stop", "Watch", "Listen"}.Contains(soundName))
				{
					file = "sndIan - ";
				}
				else
				{
					file = "sndIanCalm - ";
				}
			}
			else if(voiceSource == GameVoiceSource.IanSlow)
			{
				if(new [] {"AndStop","And","Stop", "Switch", "Watch", "Listen"}.Contains(soundName))
				{
					// Sends these words through the IanCalm branch: Switch ends up with the
					// sndIanCalm prefix and the others with sndIan.
					voiceSource = GameVoiceSource.IanCalm;
					PlaySound(soundName, time, midfix, group);
					return;
				}
				file = "sndIanSlow - ";
			}
			conductor.PlayBeat(file+midfix+soundName, time, this.volume * 0.01f, group);
		}

		private void SayRea(float beat)
		{
			// off is the run position handed to RunOnBeat, while time is the exact audio time
			// captured when the delegate is built.
			float off = this.beat - 1 + beat * tick;
			float time = GetTimeFromBeat(beat);
			// The prebar pass plays the low click and the voice clip; the main pass calls
			// BeepReady for one tick's length.
			if(prebar)
			{
				RunOnBeat(delegate(){
					conductor.PlayBeat("sndClickLow", time, 1, oneshotClicksGroup);
					PlaySound(soundName: "Rea", time: time, midfix: midfixRDGS, group: oneshotVoiceGroup);
				}, true, null, off, true, false, false);
			}
			else
			{
				RunOnBeat(delegate()
				{
					level.BeepReady(conductor.crotchet * tick, !IsNurse, rooms);
				}, false, null, off, false, true, false);
			}
		}

		private void SayDy(float beat)
		{
			float off = this.beat - 1 + beat * tick;
			float time = GetTimeFromBeat(beat);
			if(prebar)
			{
				RunOnBeat(delegate(){
					conductor.PlayBeat("sndClickLow", time, 1, oneshotClicksGroup);
					PlaySound(soundName: "Dy", time: time, midfix: midfixRDGS, group: oneshotVoiceGroup);
				}, true, null, off, true, false, false);
			}
			else{
				RunOnBeat(delegate()
				{
					level.BeepReady(conductor.crotchet * tick, !IsNurse, rooms);
				}, false, null, off, false, true, false);
			}
			
		}

		/// <summary>
		/// Unlike the other words, the offset here is not scaled by tick (the same value when beat
		/// is 0), and there is no main-pass branch, so Ready schedules no Beep call.
		/// </summary>
		private void SayReady(float beat)
		{
			float off = this.beat + beat - 1;
			float time = GetTimeFromBeat(beat);
			if(prebar)
			{
				RunOnBeat(delegate(){
					conductor.PlayBeat("sndClickLow", time, 1, oneshotClicksGroup);
					if(IsNurse) PlaySound(soundName: "Ready", time: time, midfix: midfixRDGS, group: oneshotVoiceGroup);
				}, true, null, off, true, false, false);
			}
			
		}

		private void SayGet(float beat)
		{
			float off = this.beat - 1 + beat * tick;
			float time = GetTimeFromBeat(beat);
			// Get and Set use the mid click and Go uses the high click, while Rea, Dy and Ready
			// use the low one.
			if(prebar){
				RunOnBeat(delegate(){
					conductor.PlayBeat("sndClickMid", time, 1, oneshotClicksGroup);
					PlaySound(soundName: "Get", time: time, midfix: midfixRDGS, group: oneshotVoiceGroup);
				}, true, null, off, true, false, false);
			}else {
				RunOnBeat(delegate()
				{
					level.BeepGet(conductor.crotchet * tick, !IsNurse, rooms);
				}, false, null, off, false, true, false);
			}
		}

		private void SaySet(float beat)
		{
			float off = this.beat - 1 + beat * tick;
			float time = GetTimeFromBeat(beat);
			if(prebar)
			{
				RunOnBeat(delegate(){
					conductor.PlayBeat("sndClickMid", time, 1, oneshotClicksGroup);
					PlaySound(soundName: "Set", time: time, midfix: midfixRDGS, group: oneshotVoiceGroup);
				}, true, null, off, true, false, false);
			}else{
				RunOnBeat(delegate()
				{
					level.BeepSet(conductor.crotchet * tick, !IsNurse, rooms);
				}, false, null, off, false, true, false);
			}
		}

		private void SayGo(float beat)
		{
			float off = this.beat - 1 + beat * tick;
			float time = GetTimeFromBeat(beat);
			if(prebar){
				RunOnBeat(delegate(){
					conductor.PlayBeat("sndClickHi", time, 1, oneshotClicksGroup);
					PlaySound(soundName: "Go", time: time, midfix: midfixRDGS, group: oneshotVoiceGroup);
				}, true, null, off, true, false, false);
			}else {
				RunOnBeat(delegate()
				{
					level.BeepGo(conductor.crotchet * tick, !IsNurse, rooms);
				}, false, null, off, false, true, false);
			}
		}

		/// <summary>
		/// Prebar only: it ignores the beat argument for scheduling and always runs at this.beat -
		/// 1, with the AndStop midfix.
		/// </summary>
		private void SayStop(float beat)
		{
			float time = GetTimeFromBeat(beat);
			if(prebar)
			{
				RunOnBeat(delegate(){
					conductor.PlayBeat("sndClickHi", time, 1, oneshotClicksGroup);
					PlaySound(soundName: "Stop", time: time, midfix: midfixAndStop, group: oneshotVoiceGroup);
				}, true, null, this.beat -1, false, false, false);
			}
		}

		private void SayAnd(float beat)
		{
			float time = GetTimeFromBeat(beat);
			if(prebar)
			{
				RunOnBeat(delegate(){
					PlaySound(soundName: "And", time: time, midfix: midfixAndStop, group: oneshotVoiceGroup);
				}, true, null, this.beat -1, false, false, false);
			}
		}

		/// <summary>
		/// Takes an int unlike its siblings; RunInternal always passes 0.
		/// </summary>
		private void SayAndStop(int beat)
		{
			float time = GetTimeFromBeat(beat);
			if(prebar)
			{
				RunOnBeat(delegate(){
					PlaySound(soundName: "AndStop", time: time, midfix: midfixAndStop, group: oneshotVoiceGroup);
				}, true, null, this.beat -1, false, false, false);
			}
		}

		/// <summary>
		/// The prebar pass plays only the numbered voice clip with no click; the main pass calls
		/// BeepGo with length 0.
		/// </summary>
		public void SayCount(float beat, int number)
		{
			float off = this.beat - 1 + beat * tick;
			float time = GetTimeFromBeat(beat);
			if(prebar)
			{
				RunOnBeat(delegate()
				{
					PlaySound(soundName: number.ToString(), time: time, midfix: midfixCountEnglish, group: oneshotVoiceGroup);
				}, true, null, this.beat -1, false, false, false);
			}
			else
			{
				RunOnBeat(delegate()
				{
					level.BeepGo(0, !IsNurse, rooms);
				}, false, null, off, false, true, false);
			}
		}

		private void SaySwitch(float beat)
		{
			float time = GetTimeFromBeat(beat);
			if(prebar)
			{
				RunOnBeat(delegate(){
					// An empty midfix gives names like "sndJyi - Switch".
					PlaySound(soundName: "Switch", time: time, midfix: string.Empty, group: oneshotVoiceGroup);
				}, true, null, this.beat -1, false, false, false);
			}
		}

		private void SayWatch(float beat)
		{
			float time = GetTimeFromBeat(beat);
			if(prebar)
			{
				RunOnBeat(delegate(){
					PlaySound(soundName: "Watch", time: time, midfix: string.Empty, group: oneshotVoiceGroup);
				}, true, null, this.beat -1, false, false, false);
			}
		}

		private void SayListen(float beat)
		{
			float time = GetTimeFromBeat(beat);
			if(prebar)
			{
				RunOnBeat(delegate(){
					PlaySound(soundName: "Listen", time: time, midfix: string.Empty, group: oneshotVoiceGroup);
				}, true, null, this.beat -1, false, false, false);
			}
		}

		#region Property Logic	

		public const string midfixRDGS = "RDGS_"; //Ready#DyGetSet
		public const string midfixAndStop = "AndStop_"; //AndStop
		public const string midfixCountEnglish = "CountEnglish";
		/// <summary>
		/// Shared flag set by RunPrebar and Run and read by each Say method when it is called, not
		/// inside the delegates.
		/// </summary>
		public bool prebar;

		#endregion

		/// <summary>
		/// Two lines: the localized voice name, then the volume, for example "100%".
		/// </summary>
		public override string GetTooltipText()
		{
			return $"{RDString.GetEnumValue(voiceSource)}\n{volume}%";
		}
	}
}
