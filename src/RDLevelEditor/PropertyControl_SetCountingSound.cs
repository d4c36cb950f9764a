/*
 * Edits a row's counting sounds, one sound per count, through a row of number toggles and one
 * shared sound input. The number of counts depends on the row type: ten for oneshot rows, seven
 * otherwise. UpdateUI loads the stored array, replacing it with default voice files when its
 * length does not fit the row type, then points the sound input at the sound for the selected
 * toggle. Save writes the sound input back into that slot and stores the whole array. SetRowData
 * must be called before UI updates, because the row type read through rowData decides the count.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_SetCountingSound : PropertyControl
	{
		public ToggleGroup soundToggle;
		public PropertyControl_SoundInput soundInput;
		/// <summary>
		/// Row whose type picks the count and voice list; set from outside via SetRowData.
		/// </summary>
		private LevelEvent_MakeRow rowData;

		private int selectedSoundIndex;
		private SoundDataStruct[] sounds;
		private string[] options, localizedOptions;
		private CountingVoiceSource[] currentVoiceSources = new CountingVoiceSource[0];

		public override GameObject controlObject
		{
			get { return soundInput.gameObject; }
		}

		private SetCountingSound controlAttribute
		{
			get { return (SetCountingSound)propertyInfo.controlAttribute; }
		}

		private bool CurrentRowIsOneshot
		{
			// Treated as not oneshot when the editor has no rows, giving the seven-count layout.
			get { return editor.rowsData.Count > 0 && rowData.rowType == RowType.Oneshot; }
		}

		private int HighestCountForRow
		{
			get
			{
				if (!CurrentRowIsOneshot)
				{
					return 7;
				}

				return 10;
			}
		}

		public void SetRowData(LevelEvent_MakeRow rowData)
		{
			this.rowData = rowData;
		}

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			foreach (Transform child in soundToggle.transform)
			{
				if (child.TryGetComponent(out Toggle toggle))
				{
					var clickEvent = RDUtils.GetOrAddComponent<ClickEvent>(toggle.gameObject);
					// Replaces any earlier PointerClick event so repeated AddListeners calls do
					// not stack handlers.
					clickEvent.PointerClick = new UnityEngine.Events.UnityEvent();
					clickEvent.PointerClick.AddListener(() =>
						{
							// Makes this control's sound input the active one, which Save checks
							// before writing.
							PropertyControl_SoundInput.currentSoundInput = soundInput;
							soundInput.HideAndUpdatePopup();
							action(OnToggleSelect, "sndButtonClick");
						});
				}
			}

			soundInput.AddListeners(this, action, true);
		}

		void OnToggleSelect()
		{
			UpdateControlsUI();
			soundInput.PlaySoundOnEdit();
		}

		public override void Setup()
		{

		}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			var sounds = (GetEventValue(levelEvent) as IEnumerable<SoundDataStruct>).ToArray();
			this.sounds = sounds;

			UpdateToggleVisibility();
			// A length mismatch (e.g. a 7-entry array on a oneshot row) resets the array to
			// defaults and selects count 1.
			if (sounds.Length != HighestCountForRow)
			{
				UpdateSounds();
				selectedSoundIndex = 0;
			}

			UpdateControlsUI();
		}

		public override void Save(LevelEvent_Base levelEvent)
		{
			// Skips saving while hidden or while another sound input is the active one, leaving
			// the stored sounds untouched.
			if (!gameObject.activeInHierarchy || PropertyControl_SoundInput.currentSoundInput != soundInput)
			{
				return;
			}

			// Handles a row type change since the last UpdateUI: resizes the defaults and clamps
			// the selection before saving.
			if (sounds.Length != HighestCountForRow)
			{
				UpdateToggleVisibility();
				UpdateSounds();
				selectedSoundIndex = Mathf.Min(selectedSoundIndex, HighestCountForRow - 1);
				UpdateOptions();
				soundInput.soundData = sounds[selectedSoundIndex];
				soundInput.SetShowOffset(soundInput.soundData.IsExternalClip());
				soundInput.UpdateUI(options, true, localizedOptions);
			}

			soundInput.Save();
			sounds[selectedSoundIndex] = soundInput.soundData;
			SetEventValue(levelEvent, sounds);
		}

		void UpdateControlsUI()
		{
			// Clamps the active toggle to the valid range; toggle index 9 on a non-oneshot row
			// becomes 6.
			selectedSoundIndex = Mathf.Min(RDEditorUtils.GetIndexFromActiveToggle(soundToggle), HighestCountForRow - 1);
			RDEditorUtils.SetIndex(soundToggle, selectedSoundIndex);
			UpdateOptions();
			soundInput.soundData = sounds[selectedSoundIndex];
			soundInput.SetShowOffset(soundInput.soundData.IsExternalClip());
			soundInput.UpdateUI(options, true, localizedOptions);
		}

		void UpdateToggleVisibility()
		{
			for (int i = 0; i < soundToggle.transform.childCount; i++)
			{
				soundToggle.transform.GetChild(i).gameObject.SetActive(i < HighestCountForRow);
			}
		}

		void UpdateSounds()
		{
			string filename = GC.GetCountingSoundFilename(CurrentRowIsOneshot
				? InspectorPanel_SetCountingSound.subdivisionVoiceSources[0]
				: InspectorPanel_SetCountingSound.countingVoiceSources[0], false);
			// Default filenames append the count to the first voice source's base name, giving
			// counts 1 through 7 or 10; volume 100, pitch 100, pan 0, offset 0, used.
			sounds = new SoundDataStruct[HighestCountForRow];
			for (int i = 0; i < HighestCountForRow; i++)
			{
				sounds[i] = new SoundDataStruct(filename + (i + 1), 100, 100, 0, 0, true).Validated();
			}
		}

		void UpdateOptions()
		{
			CountingVoiceSource[] di = CurrentRowIsOneshot
				? InspectorPanel_SetCountingSound.subdivisionVoiceSources
				: InspectorPanel_SetCountingSound.countingVoiceSources;
			if (di != currentVoiceSources)
			{
				currentVoiceSources = di;
			}

			options = new string[di.Length];
			localizedOptions = new string[di.Length];

			for (int i = 0; i < di.Length; i++)
			{
				CountingVoiceSource item = di[i];
				string filename = GC.GetCountingSoundFilename(item, false);
				string localized = RDString.Get(string.Format("enum.CountingVoiceSource.{0}", item));
				// Options for every voice share the selected count, e.g. selected index 2 yields
				// entries ending in 3 and " - 3".
				int nextCount = selectedSoundIndex + 1;
				options[i] = string.Format("{0}{1}", filename, nextCount);
				localizedOptions[i] = string.Format("{0} - {1}", localized, nextCount);
			}
		}
	}
}
