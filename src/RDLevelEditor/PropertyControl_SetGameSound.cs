/*
 * Edits the sound or group of sounds assigned to a game sound type. SetSoundType decides how many
 * slots there are (one, or the size of the type's group) and lays out up to eight per-sound
 * controls with heights based on each slot's used flag. For groups, a "set for all" button opens
 * the shared settings popup showing values common to every slot, and slider or field edits there
 * are applied to every sound at once. Save gathers the data from the visible controls in order,
 * and UpdateSound refreshes one slot's playback settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_SetGameSound : PropertyControl
	{
		public RectTransform gameSoundsParent;
		public Button setForAll;

		const int
			inputsToInit = 8; //The max number of sounds that are ever used by a group (though each group may have fewer)

		public PropertyControl_GameSound[] gameSounds;
		GameSoundType soundType;
		/// <summary>
		/// Working copy of the slot sounds; its length sets how many controls UpdateGameSoundsUI
		/// shows.
		/// </summary>
		SoundDataStruct[] sounds;

		public override GameObject controlObject
		{
			get { return gameSoundsParent.gameObject; }
		}

		private SetGameSoundAttribute controlAttribute
		{
			get { return (SetGameSoundAttribute)propertyInfo.controlAttribute; }
		}

		Dictionary<GameSoundType, GameSoundType[]> gameSoundGroups
		{
			get { return RDEditorConstants.gameSoundGroups; }
		}

		bool SoundTypeIsGroup(GameSoundType t)
		{
			return RDEditorUtils.SoundTypeIsGroup(t);
		}

		SoundSettingsPopup soundSettingsPopup
		{
			get { return editor.soundSettingsPopup; }
		}

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			// Keeps the control assigned in the inspector as slot 0 and instantiates seven more
			// from the prefab under the same parent.
			PropertyControl_GameSound original = gameSounds[0];
			gameSounds = new PropertyControl_GameSound[inputsToInit];
			for (var i = 0; i < gameSounds.Length; i++)
			{
				PropertyControl_GameSound gs = i == 0
					? original
					: Instantiate(RDConstants.data.gameSoundControlPrefab, gameSoundsParent)
					  .GetComponent<PropertyControl_GameSound>();
				gs.name = string.Format("GameSound{0}", i);
				gs.AddListeners(this, action, i);
				gameSounds[i] = gs;
			}

			RDEventTrigger volume = RDUtils.GetOrAddComponent<RDEventTrigger>(soundSettingsPopup.volumeSlider);
			volume.onEndDrag += (_) =>
				{
					// Each slider handler runs only on a frame other than the one recorded in the
					// trigger's lastEventFrame and only while no single sound input owns the
					// popup, which is the set-for-all mode opened below.
					if (Time.frameCount != volume.lastEventFrame && PropertyControl_SoundInput.currentSoundInput == null)
					{
						UpdateAllSettings(action);
					}
				};
			volume.onClick += (_) =>
				{
					if (Time.frameCount != volume.lastEventFrame && PropertyControl_SoundInput.currentSoundInput == null)
					{
						UpdateAllSettings(action, "sndSliderGrab");
					}
				};

			RDEventTrigger pitch = RDUtils.GetOrAddComponent<RDEventTrigger>(soundSettingsPopup.pitchSlider);
			pitch.onEndDrag += (_) =>
				{
					if (Time.frameCount != pitch.lastEventFrame && PropertyControl_SoundInput.currentSoundInput == null)
					{
						UpdateAllSettings(action);
					}
				};
			pitch.onClick += (_) =>
				{
					if (Time.frameCount != pitch.lastEventFrame && PropertyControl_SoundInput.currentSoundInput == null)
					{
						UpdateAllSettings(action, "sndSliderGrab");
					}
				};

			RDEventTrigger pan = RDUtils.GetOrAddComponent<RDEventTrigger>(soundSettingsPopup.panSlider);
			pan.onEndDrag += (_) =>
				{
					if (Time.frameCount != pan.lastEventFrame && PropertyControl_SoundInput.currentSoundInput == null)
					{
						UpdateAllSettings(action);
					}
				};
			pan.onClick += (_) =>
				{
					if (Time.frameCount != pan.lastEventFrame && PropertyControl_SoundInput.currentSoundInput == null)
					{
						UpdateAllSettings(action, "sndSliderGrab");
					}
				};

			soundSettingsPopup.volumeInputField.onEndEdit.AddListener((_) => action(null, "sndEditorValueChange"));
			soundSettingsPopup.pitchInputField.onEndEdit.AddListener((_) => action(null, "sndEditorValueChange"));
			soundSettingsPopup.panInputField.onEndEdit.AddListener((_) => action(null, "sndEditorValueChange"));
			soundSettingsPopup.audioOffsetInputField.onEndEdit.AddListener((_) => action(null, "sndEditorValueChange"));

			setForAll.onClick.AddListener(() =>
				{
					// Clearing the active sound input switches the shared popup into apply-to-all
					// mode for the slider and field handlers.
					PropertyControl_SoundInput.currentSoundInput = null;
					ShowSoundSettings();
				});
		}

		/// <summary>
		/// The button that calls this is only shown when there are at least two slots, so sounds[0]
		/// exists.
		/// </summary>
		void ShowSoundSettings()
		{
			SoundData target = new SoundData("", "filename", "volume", "pitch", "pan", "offset", "groupSubtype", "used");
			SoundDataStruct first = sounds[0];
			bool allVolumesSame = true;
			bool allPitchesSame = true;
			bool allPansSame = true;
			for (int i = 1; i < sounds.Length; i++)
			{
				SoundDataStruct current = sounds[i];
				if (allVolumesSame && current.volume != first.volume)
				{
					allVolumesSame = false;
				}

				if (allPitchesSame && current.pitch != first.pitch)
				{
					allPitchesSame = false;
				}

				if (allPansSame && current.pan != first.pan)
				{
					allPansSame = false;
				}
			}

			// A setting is prefilled only when every slot has the same value; otherwise the popup
			// keeps the SoundData default for it.
			if (allVolumesSame)
			{
				target.volume = first.volume;
			}

			if (allPitchesSame)
			{
				target.pitch = first.pitch;
			}

			if (allPansSame)
			{
				target.pan = first.pan;
			}

			editor.soundSettingsPopup.ToggleOffset(false);
			soundSettingsPopup.messageText.text = "";
			soundSettingsPopup.UpdateData(SoundDataStruct.FromSoundData(target));
			soundSettingsPopup.Toggle(setForAll.GetComponent<RectTransform>());
		}

		void UpdateAllSettings(InspectorPanel.ChangeAction action, string soundString = null)
		{
			if (PropertyControl_SoundInput.currentSoundInput != null)
			{
				return;
			}

			// Filename, offset and used flag are kept per slot; only volume, pitch and pan come
			// from the popup.
			for (var i = 0; i < sounds.Length; i++)
			{
				SoundDataStruct sd = sounds[i];
				sounds[i] = new SoundDataStruct(
					sd.filename,
					GetNewValue(sd.volume, soundSettingsPopup.volumeInputField, soundSettingsPopup.volumeSlider),
					GetNewValue(sd.pitch, soundSettingsPopup.pitchInputField, soundSettingsPopup.pitchSlider),
					GetNewValue(sd.pan, soundSettingsPopup.panInputField, soundSettingsPopup.panSlider),
					sd.offset,
					sd.used
				).Validated();
			}

			action(null, soundString);
		}

		public override void Setup()
		{

		}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			sounds = (GetEventValue(levelEvent) as IEnumerable<SoundDataStruct>).ToArray();
		}

		public override void Save(LevelEvent_Base levelEvent)
		{
			List<SoundDataStruct> s = new List<SoundDataStruct>();

			// Only active controls are read, which matches the current slot count, and their order
			// becomes the saved order.
			for (int i = 0; i < gameSounds.Length; i++)
			{
				PropertyControl_GameSound gs = gameSounds[i];
				if (gs.gameObject.activeSelf)
				{
					gs.Save();
					s.Add(gs.soundInput.soundData);
				}
			}

			sounds = s.ToArray();

			SetEventValue(levelEvent, s.ToArray());
		}

		/// <summary>
		/// The typed value wins when it differs from the slot's current value and the slider is
		/// synced to it; otherwise the rounded slider value wins and is written into the field.
		/// E.g. current 100 and field "80" gives 80; field "100" with slider at 64.6 gives 65. Each
		/// slot is compared separately, so a typed value equal to one slot's value falls back to
		/// the slider for that slot.
		/// </summary>
		private int GetNewValue(int current, InputField text, Slider slider)
		{
			var parsedInput = Convert.ToInt32(text.text);
			var sliderValue = Mathf.RoundToInt(slider.value);
			if (current != parsedInput) // value edited, use edited value
			{
				slider.value = parsedInput;
				return parsedInput;
			}

			text.text = sliderValue.ToString();
			return sliderValue; // inputfield value not edited, default to slider value
		}

		public void UpdateSound(SoundDataStruct sound, int index)
		{
			sounds[index] = sound;

			string overrideSoundFilename = null;
			// An empty filename shows the default sound for this slot's type: the group member at
			// this index, or the type itself when there is one slot.
			if (RDUtils.IsNullOrEmpty(sound.filename))
			{
				GameSoundType t = sounds.Length > 1 ? gameSoundGroups[soundType][index] : soundType;
				overrideSoundFilename = RDGameSounds.defaultSounds[t].filename;
			}

			gameSounds[index].soundInput.SetOverrideSoundFilename(overrideSoundFilename);
			gameSounds[index].soundInput.SetMixerPath(PropertyControl_GameSound.GetMixerPath(soundType));
			gameSounds[index].soundInput.SetShowOffset(PropertyControl_GameSound.SoundUsesOffset(sound, soundType));
		}

		public void SetSoundType(GameSoundType soundType, bool replaceValues = true)
		{
			// Slots are rebuilt only when the type actually changes and replaceValues is set: one
			// default sound with an empty filename per group member, or one for a single type. The
			// UI is refreshed in every case.
			if (this.soundType != soundType)
			{
				this.soundType = soundType;

				if (replaceValues)
				{
					int length = SoundTypeIsGroup(soundType) ? gameSoundGroups[soundType].Length : 1;
					sounds = new SoundDataStruct[length];
					Array.Fill(sounds, new SoundDataStruct("", 100, 100, 0, 0, true));
				}
			}

			UpdateGameSoundsUI();
		}

		void UpdateGameSoundsUI()
		{
			const int standardHeight = 16, maxHeight = 30, minHeight = 14, maxHeightPerSound = 4;

			foreach (PropertyControl_GameSound s in gameSounds)
			{
				s.gameObject.SetActive(false);
			}

			bool active = sounds.Length > 1;
			int useHeight = standardHeight;
			// Single-sound layout uses the standard height of 16; groups start at 0 and add
			// heights per slot.
			int height = active ? 0 : useHeight;
			setForAll.gameObject.SetActive(active);

			for (var i = 0; i < sounds.Length; i++)
			{
				SoundDataStruct soundSlot = sounds[i];
				PropertyControl_GameSound useGameSound = gameSounds[i];
				useGameSound.gameObject.SetActive(true);

				string label = "";

				if (active)
				{
					// Used slots get 30 and unused 14, plus a 4 gap before every slot after the
					// first; used, unused, used gives 30 + 4 + 14 + 4 + 30 = 82.
					useHeight = soundSlot.used ? maxHeight : minHeight;
					height += useHeight;
					height += i > 0 ? maxHeightPerSound : 0;

					// The player-2 hold types take their labels from the player-1 hold groups.
					GameSoundType t = soundType == GameSoundType.ClapSoundHoldP2
						                  ? GameSoundType.ClapSoundHold
						                  : soundType == GameSoundType.PulseSoundHoldP2
							                  ? GameSoundType.PulseSoundHold
							                  : soundType;
					label = RDString.GetEnumValue(gameSoundGroups[t][i]);
				}

				useGameSound.UpdateUI(soundSlot, soundType, label, active, i, useHeight);
			}

			SetPropertyControlHeight(height);
		}
	}
}
