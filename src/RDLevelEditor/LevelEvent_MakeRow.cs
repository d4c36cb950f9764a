/*
 * Describes one row of a level. It is decoded from and encoded to level text, with a custom
 * character written in the character field as custom:<name>. Prepare loads the custom character's
 * textures, json and sounds, prepares the pulse sound and then builds the row through CreateRow.
 * Run later presents the row, hiding it at once if hideAtStart is set. When a custom character
 * fails to load, the row falls back to Samurai and sets failedLoadingCustomCharacter, which the
 * inspector shows as an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using RDTools;
using UnityEngine;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnPrebar, -10, RoomsUsage.OneRoom, false, false, false, false, 0, false)]
	public class LevelEvent_MakeRow : LevelEvent_Base
	{
		public SoundData pulseSound;
		/// <summary>
		/// Has no JsonProperty attribute; Decode sets it from whether the data has a rowToMimic
		/// key.
		/// </summary>
		public bool mimicsRow;
		public string customCharacterName;
		public bool failedLoadingCustomCharacter;

		[JsonProperty("", "", null, "", false, true, null, null)]
		public RowType rowType { get; set; }

		[JsonProperty("", "", null, "", false, true, null, null)]
		public RDPlayer player { get; set; }

		[JsonProperty("", "", null, "", false, true, null, null)]
		public Character character { get; set; }

		[JsonProperty("", "", null, "", false, true, "EnableCpuMarkerIf", null)]
		public Character cpuMarker { get; set; } = Character.Otto;


		[JsonProperty("", "", null, "", false, true, "EnableHideAtStartIf", null)]
		public bool hideAtStart { get; set; }

		[JsonProperty("", "", null, "", false, true, "EnableMimicsRowIf", null)]
		public int rowToMimic { get; set; }

		[JsonProperty("", "", null, "", false, true, "EnableMuteBeatsIf", null)]
		public bool muteBeats { get; set; }

		[JsonProperty("", "", null, "", false, true, "EnableMutedIn1PIf", null)]
		public bool muteIn1P { get; set; }

		/// <summary>
		/// muteBeats always mutes the row; muteIn1P mutes it only outside two-player mode.
		/// </summary>
		public bool muted => muteBeats || (muteIn1P && !GC.twoPlayerMode);

		[JsonProperty("", "", null, "", false, true, "EnableLengthIf", null)]
		[IntInfo(1, 7)]
		[Off]
		public int? length { get; set; } = 7;

		/// <summary>
		/// Each of these Enable...If predicates is true only when its value differs from its
		/// default. The JsonProperty attributes name them.
		/// </summary>
		public bool EnableCpuMarkerIf()
		{
			return cpuMarker != Character.Otto;
		}

		public bool EnableHideAtStartIf()
		{
			return hideAtStart;
		}

		public bool EnableMimicsRowIf()
		{
			return mimicsRow;
		}

		public bool EnableMuteBeatsIf()
		{
			return muteBeats;
		}

		public bool EnableMutedIn1PIf()
		{
			return muteIn1P;
		}

		public bool EnableLengthIf()
		{
			// Null compares false here, so a null length and 7 both give false.
			return length < 7 && length > 0;
		}

		public override IEnumerator Prepare()
		{
			// Loads the character twice, first for the game's data and then for the editor's row
			// header, which returns early when there is no editor. Clips are prepared only when
			// loading has not failed.
			if (character == Character.Custom)
			{
				UpdateCustomCharacter(false);
				UpdateCustomCharacter(false, editorRowHeader: true);

				if (!failedLoadingCustomCharacter)
				{
					yield return PrepareCustomCharacter(customCharacterName);
				}
			}

			// Missing pulse data is replaced with the same default Shaker SoundData that Init
			// creates.
			if (pulseSound == null)
			{
				Debug.Log("error: missing pulse data");
				pulseSound = new SoundData("Shaker", "pulseSound",
					"pulseSoundVolume", "pulseSoundPitch",
					"pulseSoundPan", "pulseSoundOffset",
					"groupSubtype", "used");
			}

			yield return pulseSound.Prepare();

			prepared = true;

			CreateRow();
		}

		private void CreateRow()
		{
			// Rows 0 to 7 are not built here when the level creates rows manually; rows 8 and up
			// are always built.
			if (row < 8 && RDLevelData.current.settings.createRowsManually)
			{
				return;
			}

			// The row's player is CPU or P1. In two-player mode with cpuIsP2On2P, a CPU row is
			// played by P2.
			RDPlayer player = this.player == RDPlayer.CPU ? RDPlayer.CPU : RDPlayer.P1;
			// The row is active when the scrub target bar is not past the current bar.
			bool active = game.barToScrubTo <= conductor.barNumber;

			RDPlayer twoPlayerPlayer = this.player;
			if (this.player == RDPlayer.CPU && level.cpuIsP2On2P && GC.twoPlayerMode)
			{
				twoPlayerPlayer = RDPlayer.P2;
			}

			game.rows[row].cpuCharacter = cpuMarker;

			// When the row does not mimic another row, -1 is passed as the row to mimic.
			game.MakeRow(rowType, row, 1f, character, player, twoPlayerPlayer, mimicsRow ? rowToMimic : -1, mimicsRow, room, active, null, customCharacterName);

			// The exact type must be LevelBase; subclasses do not match.
			if (game.currentLevel.GetType() == typeof(LevelBase) && character == Character.Boy)
			{
				game.rows[row].ent.character.happyAnimName = "happySimple";
			}

			string soundFilename = "";
			// Without an external clip, the file name None gives an empty sound file name.
			if (pulseSound.externalClip || pulseSound.filename != "None")
			{
				soundFilename = pulseSound.conductorFilename;
			}

			// Min and max pitch are pinned to pitch, and this event's filename is replaced with
			// the conductor file name before the row gets the sounds.
			pulseSound.minPitch = pulseSound.maxPitch = pulseSound.pitch;
			pulseSound.filename = soundFilename;
			game.rows[row].SetPulseSounds(pulseSound);

			// A null length builds a row of 7.
			game.rows[row].ent.SetRowLength(length ?? 7, 0f);
		}

		public override void Init()
		{
			base.Init();
			pulseSound = new SoundData("Shaker", "pulseSound",
				"pulseSoundVolume", "pulseSoundPitch",
				"pulseSoundPan", "pulseSoundOffset",
				"groupSubtype", "used");
			usesY = false;
		}


		public override string Encode()
		{
			// While RDLevelData.encodingLevelEvents is set, this returns null.
			if (RDLevelData.encodingLevelEvents) { return null; }

			RDEditorUtils.IndentationLevel = 0;

			string baseString = base.Encode();

			if (character == Character.Custom)
			{
				// The Custom enum text becomes custom:<name>, e.g. custom:Bob.
				baseString = baseString.Replace(character.ToString(), "custom:" + customCharacterName);
			}

			// The pulse sound's fields are appended after a comma.
			baseString = baseString + ", " + pulseSound.Encode();

			return baseString;
		}

		public override void Decode(Dictionary<string, object> dict)
		{
			string characterString = dict["character"] as string;

			// E.g. custom:Bob sets character to Custom and the name to Bob. The dictionary entry
			// is rewritten before base.Decode so the base decode reads Custom.
			if (characterString.StartsWith("custom:"))
			{
				dict["character"] = Character.Custom.ToString();

				customCharacterName = characterString.Replace("custom:", "");

				// In editor mode, the first call only gathers json errors and the second loads
				// into the editor's row header data.
				if (editorMode)
				{
					UpdateCustomCharacter(true);
					UpdateCustomCharacter(false, editorRowHeader: true);
				}
			}

			base.Decode(dict);
			pulseSound.Decode(dict);
			mimicsRow = dict.ContainsKey("rowToMimic");
		}

		public static IEnumerator PrepareCustomCharacter(string customCharacterName)
		{
			string levelFolder = RDEditorUtils.GetCurrentLevelFolderPath();
			string directory = levelFolder + Path.DirectorySeparatorChar + customCharacterName;
			// Files come from a subfolder named after the character if one exists in the level
			// folder; otherwise the folder name is empty.
			string charFolderName = RDDirectory.Exists(directory) ? customCharacterName : "";

			// Sounds are the character name itself plus name_clip for each animation clip. The
			// .wav is tried before the .ogg, and a clip is loaded only when FindClip reports
			// Resources.
			List<string> animationClipNames = RDEditorUtils.AnimationClipNamesFromCustomCharacterName(customCharacterName, charFolderName);

			List<string> soundNames = new List<string>() {
				customCharacterName
			};

			foreach (string clipName in animationClipNames)
			{
				soundNames.Add(customCharacterName + "_" + clipName);
			}

			foreach (string soundName in soundNames)
			{
				string wavPath = soundName + ".wav";
				string oggPath = soundName + ".ogg";

				if (RDEditorUtils.FindClip(wavPath, true, charFolderName) == ClipLoadMethod.Resources)
				{
					yield return RDEditorUtils.AudioClipFromFilename(wavPath, true, charFolderName);
				}
				else if (RDEditorUtils.FindClip(oggPath, true, charFolderName) == ClipLoadMethod.Resources)
				{
					yield return RDEditorUtils.AudioClipFromFilename(oggPath, true, charFolderName);
				}
			}
		}

		public void UpdateCustomCharacter(bool justReturnErrors, bool editorRowHeader = false)
		{
			if (editorRowHeader && editor == null) { return; }

			if (!UpdateCustomCharacter(customCharacterName, justReturnErrors, useEditorData: editorRowHeader))
			{
				// A failed load falls back to Samurai and sets the error flag.
				character = Character.Samurai;
				failedLoadingCustomCharacter = true;
			}
		}

		public static bool UpdateCustomCharacter(string customCharacterName, bool justReturnErrors, bool useEditorData = false, bool fromCustomCharactersFolder = false)
		{
			string levelFolder = RDEditorUtils.GetCurrentLevelFolderPath();
			string directory = levelFolder + Path.DirectorySeparatorChar + customCharacterName;
			// fromCustomCharactersFolder always uses the name as the subfolder; otherwise the
			// subfolder is used only if it exists in the level folder.
			string charFolderName = fromCustomCharactersFolder || RDDirectory.Exists(directory) ? customCharacterName : "";

			Texture2D texture = RDEditorUtils.LoadLevelTexture(scnGame.levelToLoadSource, customCharacterName + ".png", charFolderName, fromCustomCharactersFolder);

			string text = RDEditorUtils.LoadLevelText(scnGame.levelToLoadSource, customCharacterName + ".json", charFolderName, fromCustomCharactersFolder);

			// Only the png and the json are checked before going on.
			if (texture == null || string.IsNullOrEmpty(text))
			{
				RDBaseDllDummy.printes(string.Format("Custom character {0} has files missing: png exists = {1}, json exists = {2}", customCharacterName, texture != null, !string.IsNullOrEmpty(text)));
				return false;
			}

			Texture2D outline = RDEditorUtils.LoadLevelTexture(scnGame.levelToLoadSource, customCharacterName + "_outline.png", charFolderName, fromCustomCharactersFolder, true);

			Texture2D glow = RDEditorUtils.LoadLevelTexture(scnGame.levelToLoadSource, customCharacterName + "_glow.png", charFolderName, fromCustomCharactersFolder, true);

			Texture2D freeze = RDEditorUtils.LoadLevelTexture(scnGame.levelToLoadSource, customCharacterName + "_freeze.png", charFolderName, fromCustomCharactersFolder, true);

			texture.filterMode = FilterMode.Point;
			texture.wrapMode = TextureWrapMode.Clamp;
			List<CustomAnimationData.JsonError> errors;
			// When only errors are wanted, the json is parsed into a throwaway
			// CustomAnimationData. Otherwise the character is registered in the editor's or the
			// current level's custom character data.
			if (justReturnErrors)
			{
				CustomAnimationData cad = default;
				cad.LoadFromJson(text);
				errors = cad.jsonErrors;
			}
			else
			{
				errors = LevelBase.LoadCustomCharacter(useEditorData ? scnEditor.instance.customCharacterData : scnGame.instance.currentLevel.customCharacterData, customCharacterName, text, texture, outline, glow, freeze);
			}

			if (errors.Count > 0)
			{
				RDBaseDllDummy.printes("Failed loading custom character");

				return false;
			}

			return true;
		}

		public override void Run()
		{
			bool active = game.barToScrubTo <= conductor.barNumber;
			RowEntity rowEnt = game.rows[row].ent;
			// The row animates in only when it is active; with hideAtStart it is hidden right
			// after being presented.
			rowEnt.Present(animate: active);
			if (hideAtStart)
			{
				rowEnt.Hide(effects: true);
			}
		}

		public string GetRowString(bool shortName = false)
		{
			// Returns an empty string when there are no rows. Otherwise the label is 1-based, e.g.
			// row 2 gives "3. Name": custom characters use their custom name, and shortName uses
			// the localized short enum text.
			if (editor.rowsData == null || editor.rowsData.Count == 0) { return string.Empty; }
			string character = this.character == Character.Custom ? customCharacterName : shortName ? RDString.Get($"enum.Character.{this.character}.short") : RDString.GetEnumValue(this.character);
			return $"{row + 1}. {character}";
		}
	}
}
