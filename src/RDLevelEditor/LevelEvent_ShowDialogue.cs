/*
 * Level event that shows a dialogue panel on its bar. The content is plain text with speaker
 * prefixes, or an ink story when the text starts with [[ink:. For plain text, Prepare swaps in the
 * translation for the current language and loads the portrait images or custom characters that the
 * lines name. Run either hands an ink call to RunInkDialogue, or resolves a [[key]] lookup, sets
 * up the shared ink runner's text sounds and schedules the panel. Encode and Decode carry
 * translations as extra text-plus-language fields beside the base JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RDTools;
using UnityEngine;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.OneRoomOrOnTop, true, true, true, false, -10, false)]
	public class LevelEvent_ShowDialogue : LevelEvent_Base
	{
		[JsonProperty("", "", null, "", false, true, null, null)]
		[ToggleGroup(true, null, null, null, false, 14)]
		public RDInk.PanelSide panelSide { get; set; }

		[JsonProperty("", "", null, "", false, true, null, null)]
		[ToggleGroup(true, null, null, null, false, 14)]
		public RDInk.PortraitSide portraitSide { get; set; }

		[JsonProperty("", "", null, "", false, true, null, null)]
		[ShowDialogue]
		public string text { get; set; }

		private const string inkStart = "[[ink:";

		private const string inkEnd = "]]";

		public bool EnableLocalizedIf() => localized;

		[JsonProperty("", "", null, "", false, true, "EnableLocalizedIf", null)]
		[DontShow]
		public bool localized { get; set; }

		[JsonProperty("", "", null, "", false, true, null, null)]
		[DontShow]
		public float speed { get; set; } = 1f;

		public Dictionary<string, string> localizedText { get; set; } = new Dictionary<string, string>();

		public override IEnumerator Prepare()
		{
			if (!text.StartsWith(inkStart))
			{
				string language = RDString.language.ToString();
				string localizedString;
				// A non-empty translation for the current language replaces text on the event
				// itself, so Run later shows the translation.
				if (localized && localizedText.TryGetValue(language, out localizedString) && !string.IsNullOrEmpty(localizedString))
				{
					text = localizedString;
				}
				foreach (string line in text.Split('\n', StringSplitOptions.None))
				{
					int colon = line.IndexOf(':');
					// Scanning stops at the first line without a colon, so speakers after that
					// line are not preloaded.
					if (colon == -1)
					{
						break;
					}
					string name = line.Substring(0, colon).Trim();
					if (RDUtils.HasImageFileExtension(name))
					{
						RDEditorUtils.LoadLevelTexture(LevelSource.ExternalPath, name, "", false, false);
					}
					else
					{
						string portrait = name;
						// Only the part before the first underscore names the character; for
						// example, 'Guide_sad' checks 'Guide'.
						int separatorIndex = portrait.IndexOf('_');
						if (separatorIndex != -1)
						{
							portrait = portrait.Substring(0, separatorIndex);
						}
						// Built-in characters and ones already in customCharacterData are skipped.
						// A custom character is prepared only when UpdateCustomCharacter returns
						// true.
						if (!Enum.TryParse<Character>(portrait, out var _) && (!level.customCharacterData.ContainsKey(portrait) && LevelEvent_MakeRow.UpdateCustomCharacter(portrait, false, false, false)))
						{
							yield return LevelEvent_MakeRow.PrepareCustomCharacter(portrait);
						}
					}
				}
			}
			prepared = true;
			yield return null;
		}

		[JsonProperty("", "", null, "", false, true, null, null)]
		[ToggleGroup(false, null, null, null, false, 14)]
		public bool playTextSounds { get; set; } = true;

		public override void Init()
		{
			base.Init();
			text = RDString.Get("editor.ShowDialogue.sampleText");
		}

		public override void OnCreate()
		{
			base.OnCreate();
			// New dialogue events default to room 4, and Decode gives the same default to saved
			// events with no rooms key.
			room = 4;
		}

		public override string Encode()
		{
			string text = base.Encode();
			if (localized)
			{
				foreach (string language in this.localizedText.Keys)
				{
					string localizedString = this.localizedText[language];
					if (!string.IsNullOrEmpty(localizedString))
					{
						// Each non-empty translation is appended as its own field named text plus
						// the language; for example, English becomes textEnglish.
						text = text + ", " + RDEditorUtils.EncodeUnicodeString("text" + language, localizedString, true);
					}
				}
			}
			return text;
		}

		public override void Decode(Dictionary<string, object> dict)
		{
			// This is checked before base.Decode, so the room default applies only when the saved
			// data had no rooms entry.
			bool roomJsonExists = dict.ContainsKey(roomsKey);
			base.Decode(dict);
			if (!roomJsonExists)
			{
				room = 4;
			}
			if (localized)
			{
				// Only keys named after a SystemLanguage value are read back, which matches the
				// names Encode writes. A value that is not a string is stored as null.
				Array languages = Enum.GetValues(typeof (SystemLanguage));
				localizedText = new Dictionary<string, string>();
				foreach (object language in languages)
				{
					string localizationKey = language.ToString();
					string key = "text" + localizationKey;
					if (dict.ContainsKey(key))
					{
						string value = dict[key] as string;
						localizedText.Add(localizationKey, value);
					}
				}
			}
			// Levels saved with a settings version below 44 load with text sounds turned off.
			if (RDLevelData.current.settings.version < 44)
			{
				playTextSounds = false;
			}
		}

		public override void Run()
		{
			if (text.StartsWith(inkStart))
			{
				RunOnBeat(RunInkDialogue, false, null, -1f, false, false, false);
				return;
			}
			// A [[key]] text is evaluated for curly brackets and then used as a localization key;
			// for example, '[[a.b]]' looks up 'a.b'. If evaluation fails, the error is logged and
			// the raw text is used. The lookup result overwrites text.
			if (text.StartsWith("[[") && text.EndsWith(inkEnd))
			{
				string s = text;
				try
				{
					s = game.currentLevel.EvaluateCurlyBracketsInString(text);
				}
				catch (Exception ex)
				{
					RDTools.RDClassDll.printem((object)("Using curly brackets but is not a variable: " + ex.Message));
				}
				text = RDString.Get(s.Substring(2, s.Length - 4));
			}

			// The runner type and speech-source settings apply at once, not at the beat.
			ink.SetType(RDInkType.Passive);
			if (playTextSounds)
			{
				ink.speechSource.enabled = true;
			}
			else
			{
				ink.speechSource.Stop();
				ink.speechSource.enabled = false;
			}

			RunOnBeat(delegate
			{
				ink.RunFromText(text, panelSide, portraitSide, false);
				ink.SetPortraitSide(portraitSide);
				if (game.currentLevel.activeDialogues)
				{
					ink.Freeze(PlayStyleChange.Prolong, PlayStyleChange.OnNextBar);
				}
				if (game.currentLevel.activeDialoguesImmediately)
				{
					ink.Freeze(PlayStyleChange.Prolong, PlayStyleChange.Immediately);
				}
				ink.SetPanelRoom(room);
			}, false, null, -1f, false, false, false);
		}

		private void RunInkDialogue()
		{
			RDInk inkRunner = scrGameManager.instance.ink;
			// The ink call ends at the first ]], and anything after it is inline ink. For example,
			// '[[ink:this]]rest' gives arguments 'this' and inline ink 'rest'. Without ]], the
			// whole text is the call and the inline ink is empty.
			int endIndex = text.IndexOf(inkEnd);
			int contentEnd = (endIndex == -1) ? -1 : endIndex + inkEnd.Length;
			string inkCall = ((contentEnd == -1) ? this.text : this.text.Substring(0, contentEnd - inkEnd.Length));
			string arguments = inkCall.Substring(inkStart.Length, inkCall.Length - inkStart.Length);
			string evaluated = arguments;
			try
			{
				evaluated = game.currentLevel.EvaluateCurlyBracketsInString(arguments);
			}
			catch (Exception ex)
			{
				RDTools.RDClassDll.printem((object)("Using curly brackets but is not a variable: " + ex.Message));
			}
			arguments = evaluated;
			List<string> parts = arguments.Split(',', StringSplitOptions.None).ToList<string>();
			string knot = null;
			string storyName = null;
			inkRunner.SetPanelRoom(room);
			// 'this' runs the inline ink. Two or more parts give a story and a knot. A single part
			// is a knot in diaCutscenes.
			if (parts[0].Trim() == "this")
			{
				storyName = null;
				knot = null;
			}
			else if (parts.Count >= 2)
			{
				storyName = parts[0].Trim();
				knot = parts[1];
			}
			else
			{
				storyName = "diaCutscenes";
				knot = arguments;
			}
			if (knot != null)
			{
				knot = knot.Trim();
			}
			inkRunner.SetPanelSide(panelSide);
			inkRunner.speechSource.enabled = playTextSounds;
			if (!playTextSounds)
			{
				inkRunner.speechSource.Stop();
			}
			if (knot != null && storyName != null)
			{
				inkRunner.Run(storyName, knot, null, null, false);
			}
			else
			{
				string inlineInk = (contentEnd == -1) ? "" : this.text.Substring(contentEnd);
				inkRunner.RunInlineInk(inlineInk);
			}
			// A plain story,knot call leaves a passive runner unfrozen.
			if (parts.Count == 2 && inkRunner.type == RDInkType.Passive)
			{
				return;
			}
			// By default, an Active runner starts freezing immediately and ends on the next bar,
			// and any other type does the reverse. The type is read after the story has run.
			PlayStyleChange freezeStart = ((inkRunner.type == RDInkType.Active) ? PlayStyleChange.Immediately : PlayStyleChange.OnNextBar);
			PlayStyleChange freezeEnd = ((inkRunner.type == RDInkType.Active) ? PlayStyleChange.OnNextBar : PlayStyleChange.Immediately);
			if (storyName == null)
			{
				// For 'this' calls, a placeholder shifts the freeze arguments to the same indexes
				// used by story,knot calls. For example, 'story,knot,OnNextBar' has three parts,
				// and index 2 sets the freeze end.
				parts.Insert(1, null);
			}
			if (parts.Count != 4)
			{
				if (parts.Count == 3)
				{
					// 'Immediate' is accepted as a short form of Immediately, and OnNextBar is
					// passed as ParseEnum's default.
					if (parts[2] == "Immediate")
					{
						parts[2] = "Immediately";
					}
					freezeEnd = RDUtils.ParseEnum<PlayStyleChange>(parts[2].Trim(), PlayStyleChange.OnNextBar);
				}
			}
			else
			{
				if (parts[3] == "Immediate")
				{
					parts[3] = "Immediately";
				}
				freezeStart = RDUtils.ParseEnum<PlayStyleChange>(parts[2].Trim(), (inkRunner.type == RDInkType.Active) ? PlayStyleChange.OnNextBar : PlayStyleChange.Immediately);
				freezeEnd = RDUtils.ParseEnum<PlayStyleChange>(parts[3].Trim(), PlayStyleChange.OnNextBar);
			}
			inkRunner.Freeze(freezeStart, freezeEnd);
		}

		public override string GetTooltipText() => text;
	}
}
