/*
 * Edits a list of image filenames through a text field and a file dialog. The list is kept in
 * values, and Save writes values to the event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_Image : PropertyControl
	{
		public InputField filename;
		public Button     browse;
		string[] values;

		public override GameObject controlObject => filename.gameObject;

		ImageAttribute controlAttribute => (ImageAttribute) propertyInfo.controlAttribute;

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			var placeholderText = filename.placeholder.GetComponent<Text>();
			placeholderText.text = RDString.Get("editor.noImage");
			RDStringToUIText.Apply(placeholderText);
			browse.onClick.AddListener(() => ShowFileSelector(() => action(null)));
			filename.onEndEdit.AddListener(_ => action(null, "sndEditorValueChange"));
		}

		public override void Setup()
		{
		}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			var newValues = (object[]) GetEventValue(levelEvent);
			values   = Array.ConvertAll(newValues, Convert.ToString);
			// No files show an empty field, one file shows its name, and two or more show the
			// localized multiple-images text.
			filename.text = values.Length == 0 ? string.Empty : values.Length == 1 ? values[0] : RDString.Get("editor.multipleImages");
		}

		public override void Save(LevelEvent_Base levelEvent) => SetEventValue(levelEvent, values);

		public void ShowFileSelector(Action registerForChange)
		{
			// A null dialog result becomes an empty array, which empties the field; the change is
			// then registered with no sound.
			values = RDEditorUtils.ShowFileSelectorForImages(RDString.Get("editor.dialog.selectImage")) ?? Array.Empty<string>();
			filename.text = values.Length == 0 ? string.Empty : values.Length == 1 ? values[0] : RDString.Get("editor.multipleImages");
			registerForChange();
		}
	}
}
