/*
 * A sound picker for an event property: it offers either a dropdown of preset sound names or a
 * filename field with a browse dialog, plus a settings popup for volume, pitch, pan and offset.
 * Every input of the editor shares that one popup, so the static currentSoundInput records which
 * input owns it, and the popup listeners registered by every instance act only for that owner.
 * AddListeners must run first because it sets propertyControl, which most members read. UpdateUI
 * copies soundData into the controls, and Save rebuilds soundData from them. Both then start
 * CheckFileStatus, which loads the clip, shows the load result and can detect a leading-silence
 * offset and play a preview.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_SoundInput : MonoBehaviour
	{
		/// <summary>
		/// The cast throws if the property's control attribute is not a SoundAttribute, and it
		/// needs propertyControl from AddListeners.
		/// </summary>
		private SoundAttribute controlAttribute => (SoundAttribute)propertyControl.propertyInfo.controlAttribute;
		public SoundSettingsPopup soundSettingsPopup => propertyControl.editor.soundSettingsPopup;
		/// <summary>
		/// The custom entry is the last dropdown item, appended by SetDropdownOptions when
		/// hasCustom is set. With 5 presets, a value of 5 means custom.
		/// </summary>
		public bool IsInCustom => hasCustom && hasOptions && optionsDropdown.value == (optionsDropdown.options.Count - 1);
		/// <summary>
		/// The filename field is the source of the sound when there are no presets or when the
		/// custom entry is selected.
		/// </summary>
		private bool UseFilename => !hasOptions || IsInCustom;

		/// <summary>
		/// The mixer passed to PlayImmediately for previews.
		/// </summary>
		private string mixerPath = "CustomCueSound";
		public Dropdown optionsDropdown;
		public InputField filenameInputField;
		public EventTrigger optionsDropdownEventTrigger;
		public EventTrigger filenameInputFieldEventTrigger;
		public GameObject filenameContainer;
		public Button browseButton;
		public Button settingsButton;
		public Button switchButton;

		
		/// <summary>
		/// Shared by all instances; the settings, browse and switch buttons and the filename and
		/// dropdown edits set it to claim the shared popup.
		/// </summary>
		public static PropertyControl_SoundInput currentSoundInput;
		
		private PropertyControl propertyControl;
		[NonSerialized] public SoundDataStruct soundData;
		private bool hasOptions;
		private bool hasCustom;
		private bool showOffset;

		/// <summary>
		/// Set while the file dialog is open, so that PlaySoundOnEdit stays silent.
		/// </summary>
		private bool inFileSelector;
		/// <summary>
		/// When set, the next CheckFileStatus may compute an offset and plays a preview once, then
		/// clears it.
		/// </summary>
		private bool soundWasJustSelected;

		/// <summary>
		/// Raw preset values, index-aligned with the dropdown entries; the trailing custom entry
		/// has no counterpart.
		/// </summary>
		private string[] dropdownValues;

		/// <summary>
		/// When non-null, previews play this file instead of soundData.filename.
		/// </summary>
		private string overrideSoundFilename;

		public void SetMixerPath(string mixerPath)
		{
			this.mixerPath = mixerPath;
		}
		
		public void SetOverrideSoundFilename(string overrideSoundFilename)
		{
			this.overrideSoundFilename = overrideSoundFilename;
		}

		/// <summary>
		/// A right click toggles between the dropdown and the filename field; it is wired up only
		/// when both presets and a custom file are allowed.
		/// </summary>
		private void ClickEvent(PointerEventData eventData, Action registerForChange)
		{
			if (eventData.button == PointerEventData.InputButton.Right && eventData.eligibleForClick)
			{
				if (IsInCustom)
				{
					SwitchToDropdown(registerForChange);
				}
				else
				{
					SwitchToInputField(registerForChange);
				}
			}
		}

		public void AddListeners(PropertyControl propertyControl, InspectorPanel.ChangeAction action, bool useOptions)
		{
			this.propertyControl = propertyControl;
			hasOptions = useOptions;
			// Without presets the filename field is the only input, so custom is forced on.
			hasCustom = controlAttribute.customFile || !hasOptions;

			// When offset calculation is on, the first CheckFileStatus after setup also computes
			// an offset and previews.
			soundWasJustSelected = controlAttribute.calculateOffset;
			
			if (hasOptions && hasCustom)
			{
				EventTrigger.Entry entry1 = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
				entry1.callback.AddListener(data => ClickEvent((PointerEventData) data, () => action()));
				optionsDropdownEventTrigger.triggers.Add(entry1);
			
				EventTrigger.Entry entry2 = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
				entry2.callback.AddListener(data => ClickEvent((PointerEventData) data, () => action()));
				filenameInputFieldEventTrigger.triggers.Add(entry2);

				// Both texts are left-aligned when the field shares its space with the dropdown.
				filenameInputField.textComponent.alignment =
					filenameInputField.placeholder.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
			}
			
			// This is only a first layout; UpdateUI later shows whichever control matches the
			// stored filename.
			EnableControls(hasOptions);

			// The three sliders are wired alike: a click passes "sndSliderGrab" and the end of a
			// drag passes null. An event is ignored when it comes in the same frame as the
			// trigger's lastEventFrame or when another input owns the popup.
			RDEventTrigger volume = soundSettingsPopup.volumeSlider.GetOrAddComponent<RDEventTrigger>();
			volume.onEndDrag += _ =>
			{
				if (Time.frameCount != volume.lastEventFrame && currentSoundInput == this)
				{
					action(PlaySoundOnEdit, null);
				}
			};
			volume.onClick += _ =>
			{
				if (Time.frameCount != volume.lastEventFrame && currentSoundInput == this)
				{
					action(PlaySoundOnEdit, "sndSliderGrab");
				}
			};
			RDEventTrigger pitch = soundSettingsPopup.pitchSlider.GetOrAddComponent<RDEventTrigger>();
			pitch.onEndDrag += _ =>
			{
				if (Time.frameCount != pitch.lastEventFrame && currentSoundInput == this)
				{
					action(PlaySoundOnEdit, null);
				}
			};
			pitch.onClick += _ =>
			{
				if (Time.frameCount != pitch.lastEventFrame && currentSoundInput == this)
				{
					action(PlaySoundOnEdit, "sndSliderGrab");
				}
			};
			RDEventTrigger pan = soundSettingsPopup.panSlider.GetOrAddComponent<RDEventTrigger>();
			pan.onEndDrag += _ =>
			{
				if (Time.frameCount != pan.lastEventFrame && currentSoundInput == this)
				{
					action(PlaySoundOnEdit, null);
				}
			};
			pan.onClick += _ =>
			{
				if (Time.frameCount != pan.lastEventFrame && currentSoundInput == this)
				{
					action(PlaySoundOnEdit, "sndSliderGrab");
				}
			};
			
			// A typed edit in any popup field, the offset included, previews with
			// "sndEditorValueChange" for the owning input only.
			soundSettingsPopup.volumeInputField.onEndEdit.AddListener(_ =>
			{
				if (currentSoundInput == this)
				{
					action(PlaySoundOnEdit, "sndEditorValueChange");
				}
			});
			soundSettingsPopup.pitchInputField.onEndEdit.AddListener(_ =>
			{
				if (currentSoundInput == this)
				{
					action(PlaySoundOnEdit, "sndEditorValueChange");
				}
			});
			soundSettingsPopup.panInputField.onEndEdit.AddListener(_ =>
			{
				if (currentSoundInput == this)
				{
					action(PlaySoundOnEdit, "sndEditorValueChange");
				}
			});
			soundSettingsPopup.audioOffsetInputField.onEndEdit.AddListener(_ =>
			{
				if (currentSoundInput == this)
				{
					action(PlaySoundOnEdit, "sndEditorValueChange");
				}
			});
			
			settingsButton.onClick.AddListener(() =>
			{
				currentSoundInput = this;
				ShowSoundSettings();
			});
			browseButton.onClick.AddListener(() =>
			{
				currentSoundInput = this;
				// The popup is closed and refreshed from this input's data before the dialog
				// opens.
				HideAndUpdatePopup();
				ShowFileSelector(() => action());
			});
			switchButton.onClick.AddListener(() =>
			{
				currentSoundInput = this;
				SwitchToDropdown(() => action());
			});
			filenameInputField.onEndEdit.AddListener(_ =>
			{
				currentSoundInput = this;
				HideAndUpdatePopup();
				action(PlaySoundOnEdit, "sndEditorValueChange");
			});
			optionsDropdown.onValueChanged.AddListener(_ =>
			{
				currentSoundInput = this;
				HideAndUpdatePopup();
				action(PlaySoundOnEdit, "sndListClick");
			});
		}

		/// <summary>
		/// Closes the shared popup and reloads it with this input's soundData.
		/// </summary>
		public void HideAndUpdatePopup()
		{
			soundSettingsPopup.Show(false);
			soundSettingsPopup.UpdateData(soundData);
		}

		/// <summary>
		/// The preview is built from the popup's current text rather than from soundData, so
		/// unsaved edits are heard. The offset falls back to soundData.offset when its text is not
		/// an integer, while Convert.ToInt32 throws FormatException on non-numeric volume, pitch or
		/// pan.
		/// </summary>
		public void PlaySoundOnEdit()
		{
			if (gameObject.activeSelf && controlAttribute.playSoundOnEdit && !inFileSelector)
			{
				string soundFilename = overrideSoundFilename ?? soundData.filename;
				int offset = int.TryParse(soundSettingsPopup.audioOffsetInputField.text, out int parsedOffset) ? parsedOffset : soundData.offset;
				SoundDataStruct settings = new SoundDataStruct(soundFilename, Convert.ToInt32(soundSettingsPopup.volumeInputField.text), Convert.ToInt32(soundSettingsPopup.pitchInputField.text), Convert.ToInt32(soundSettingsPopup.panInputField.text), offset, soundData.used).Validated();
				settings.ToSoundData().PlayImmediately(mixerPath);
			}
		}
		
		/// <summary>
		/// Every "snd" is stripped before the preset lookup: "sndClap" becomes "Clap" and selects
		/// that entry, while an unknown name selects and stores dropdownValues[0]. This requires a
		/// non-empty dropdownValues.
		/// </summary>
		private void SwitchToDropdown(Action registerForChange)
		{
			EnableControls(true);
			string withoutSnd = soundData.filename.Replace("snd", "");
			int index = Array.IndexOf(dropdownValues, withoutSnd);
			optionsDropdown.value = index == -1 ? 0 : index;
			soundData = soundData.WithNewFilename(index == -1 ? dropdownValues[0] : withoutSnd);
			registerForChange();
		}
		
		private void SwitchToInputField(Action registerForChange)
		{
			EnableControls(false);
			// The last entry is the custom one, so selecting it marks the input as custom.
			optionsDropdown.value = optionsDropdown.options.Count - 1;
			registerForChange();
		}
		
		/// <summary>
		/// Exactly one of the dropdown and the filename container is visible. The switch button
		/// appears only beside the filename field while custom is selected, evaluated against the
		/// dropdown's value at call time.
		/// </summary>
		private void EnableControls(bool enableOptions)
		{
			optionsDropdown.gameObject.SetActive(enableOptions);
			filenameContainer.SetActive(!enableOptions);
			switchButton.gameObject.SetActive(!enableOptions && IsInCustom);
		}

		/// <summary>
		/// The dialog returns a filename directly; null or empty means it was cancelled and nothing
		/// changes.
		/// </summary>
		private void ShowFileSelector(Action registerForChange)
		{
			inFileSelector = true;
			string filename = RDEditorUtils.ShowFileSelectorForAudio(RDString.Get("editor.dialog.selectSound"));
			if (!string.IsNullOrEmpty(filename))
			{
				if (hasOptions)
				{
					optionsDropdown.value = optionsDropdown.options.Count - 1;
				}
				filenameInputField.text = filename;
				soundSettingsPopup.messageText.text = "";
				soundWasJustSelected = true;
				if (controlAttribute.updateTimeline)
				{
					propertyControl.inspectorPanel.timeline.UpdateUI();
				}
				// inFileSelector is still true here, so any PlaySoundOnEdit reached through this
				// call returns early. The preview comes from CheckFileStatus instead.
				registerForChange();
				inFileSelector = false;
				// The event is captured now, so a detected offset is written back to this event
				// even if the inspector changes meanwhile.
				StartCoroutine(CheckFileStatus(propertyControl.inspectorPanel.currentLevelEvent));
			}
			else
			{
				inFileSelector = false;
			}
		}

		public void SetShowOffset(bool showOffset)
		{
			this.showOffset = showOffset;
		}

		private void ShowSoundSettings()
		{
			soundSettingsPopup.ToggleOffset(showOffset);
			soundSettingsPopup.UpdateData(soundData);
			soundSettingsPopup.Toggle(settingsButton.GetComponent<RectTransform>());
		}

		/// <summary>
		/// Recomputes hasOptions and hasCustom from the given options, so an empty or null array
		/// switches to filename-only mode.
		/// </summary>
		public void UpdateUI(string[] options, bool localize = true, string[] localizedOptions = null)
		{
			dropdownValues = options;
			
			hasOptions = dropdownValues != null && dropdownValues.Length != 0;
			hasCustom = controlAttribute.customFile || !hasOptions;
			
			browseButton.gameObject.SetActive(hasCustom);
			
			if (hasOptions)
			{
				SetDropdownOptions(dropdownValues, localize, localizedOptions);
			}
			
			if (hasOptions)
			{
				// This is an exact match with no "snd" stripping. With ["Clap","Bell"], "Bell"
				// gives index 1 and shows the dropdown. "my.ogg" gives -1: with custom allowed,
				// the field shows it and custom is selected; without custom, the first preset is
				// shown but soundData is left unchanged.
				int index = Array.IndexOf(dropdownValues, soundData.filename);
				index = index == -1 && !hasCustom ? 0 : index;
				
				filenameInputField.text = index == -1 ? soundData.filename : "";
				// SetValueWithoutNotify keeps onValueChanged from previewing and registering a
				// change while only displaying data.
				optionsDropdown.SetValueWithoutNotify(index != -1 ? index : optionsDropdown.options.Count - 1);
				
				EnableControls(index != -1);
			}
			else
			{
				filenameInputField.text = soundData.filename;
				EnableControls(false);
			}
			
			// Unity cannot start a coroutine on an inactive object, hence the check.
			if (gameObject.activeInHierarchy) {
				StartCoroutine(CheckFileStatus(propertyControl.inspectorPanel.currentLevelEvent));
			}
		}

		public void Save()
		{
			EnableControls(!UseFilename);
			
			// A custom entry whose filename equals a preset name is saved as "snd" plus that name,
			// the form that SwitchToDropdown strips again.
			if (IsInCustom && dropdownValues.Contains(soundData.filename))
			{
				filenameInputField.text = "snd" + soundData.filename;
			}
			int offset = int.TryParse(soundSettingsPopup.audioOffsetInputField.text, out int parsedOffset) ? parsedOffset : soundData.offset;
			// Each of volume, pitch and pan is reconciled from its popup field and slider by
			// GetNewValue before validation.
			soundData = new SoundDataStruct(
				UseFilename ? filenameInputField.text : dropdownValues[optionsDropdown.value],
				GetNewValue(soundData.volume, soundSettingsPopup.volumeInputField, soundSettingsPopup.volumeSlider),
				GetNewValue(soundData.pitch, soundSettingsPopup.pitchInputField, soundSettingsPopup.pitchSlider),
				GetNewValue(soundData.pan, soundSettingsPopup.panInputField, soundSettingsPopup.panSlider),
				offset,
				soundData.used
			).Validated();
			if (gameObject.activeInHierarchy) {
				StartCoroutine(CheckFileStatus(propertyControl.inspectorPanel.currentLevelEvent));
			}
		}

		/// <summary>
		/// Waits for the clip to load, then refreshes the timeline if asked and shows the load
		/// result as a localized message.
		/// </summary>
		private IEnumerator CheckFileStatus(LevelEvent_Base levelEvent)
		{
			CoroutineWithData loadAudio = new CoroutineWithData(this, RDEditorUtils.AudioClipFromFilename(soundData.filename, false));
			yield return loadAudio.coroutine;
			if (controlAttribute.updateTimeline)
			{
				propertyControl.inspectorPanel.timeline.UpdateUI();
			}
			RDAudioLoadResult result = (RDAudioLoadResult) loadAudio.result;
			RDAudioLoadType errorType = result.type;
			soundSettingsPopup.messageText.text = RDString.GetEnumValue<RDAudioLoadType>(errorType);
			// An offset is computed only for a successful load right after a new selection.
			if (controlAttribute.calculateOffset && errorType == RDAudioLoadType.NoError && soundWasJustSelected)
			{
				int calculatedOffset = 0;
				AudioClip clip = result.clip;
				float[] samples = new float[clip.samples];
				// For streamed clips the offset step is skipped entirely and soundData keeps its
				// offset.
				if (!GC.levelEditor_streamMP3Loading /* don't read entire clip into memory for streamed clips */) {
					clip.GetData(samples, 0);
					int currentSample = 0;
					// The loop steps by channel count, so only the first channel of each frame is
					// tested. The first non-zero sample's frame is converted to milliseconds: for
					// stereo at 44100 Hz, index 8820 is frame 4410, which is 100 ms. A fully
					// silent buffer keeps 0.
					while (currentSample < samples.Length)
					{
						if (samples[currentSample] != 0)
						{
							calculatedOffset = Convert.ToInt16((currentSample / (float)clip.channels) / (float)clip.frequency * 1000f);
							break;
						}
						currentSample += clip.channels;
					}

					soundData = soundData.WithNewOffset(calculatedOffset);
					soundSettingsPopup.audioOffsetInputField.text = soundData.offset.ToString();
					soundSettingsPopup.UpdateData(soundData);
					// The offset is written straight into the level event, not only into the
					// control.
					propertyControl.SetEventValue(levelEvent, soundData);
				}
			}
			// One preview per selection; clearing the flag stops later refreshes from replaying
			// it.
			if (soundWasJustSelected)
			{
				soundWasJustSelected = false;
				PlaySoundOnEdit();
			}
		}

		/// <summary>
		/// Labels come from localizedOptions when given, otherwise from the
		/// "enum.SoundEffect.{value}" keys, or are the raw values when localize is false. The
		/// custom entry "editor.edit" is added at index options.Length.
		/// </summary>
		private void SetDropdownOptions(string[] options, bool localize = true, string[] localizedOptions = null)
		{
			dropdownValues = options;
			
			List<string> localizedOptionList = localize
				? localizedOptions != null
					? localizedOptions.ToList()
					: options
						.Cast<object>()
						.Select(value => localize ? RDString.Get($"enum.SoundEffect.{value}") : value.ToString())
						.ToList()
				: dropdownValues.ToList();
			if (hasCustom)
			{
				localizedOptionList.Add(RDString.Get("editor.edit"));
			}
			optionsDropdown.ClearOptions();
			optionsDropdown.AddOptions(localizedOptionList);
		}

		/// <summary>
		/// Returns current untouched when another input owns the popup. Otherwise typed text wins
		/// if it differs from current: with current 100, field "80" and slider 100, the result is
		/// 80 and the slider moves to 80. If the text is unchanged, the rounded slider wins: slider
		/// 64.6 gives 65 and the field is updated.
		/// </summary>
		private int GetNewValue(int current, InputField text, Slider slider)
		{
			if (currentSoundInput != null && currentSoundInput != this) return current;
			int inputValue = Convert.ToInt32(text.text);
			int sliderValue = Mathf.RoundToInt(slider.value);
			if (current != inputValue)
			{
				slider.value = inputValue;
				return inputValue;
			}

			text.text = sliderValue.ToString();
			return sliderValue;
		}
	}
}
