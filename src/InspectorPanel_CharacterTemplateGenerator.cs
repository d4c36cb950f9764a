/*
 * Binds inspector fields to a CharacterTemplateGenerator and starts its template generation. Each
 * edited field calls Save, which copies the field values into the generator, validates them, and
 * redraws through UpdateUI. UpdateUI writes the generator's values back into the fields, and sets
 * blockSave while it does so, so that those writes cannot trigger Save again. DoGenerate chooses
 * an output folder and runs generator.Generate as a coroutine. On success it opens the row panel
 * on the generator's target row and loads the JSON file that was written.
 */
using System.IO;

using UnityEngine;
using UnityEngine.UI;

using RDLevelEditor;

public class InspectorPanel_CharacterTemplateGenerator : InspectorPanel {
	public CharacterTemplateGenerator generator;
	public CharacterPicker character;
	public InputField sizeX;
	public InputField sizeY;
	public InputField frameCount;
	public InputField ccName;
	public Button generateButton;

	Coroutine generatorCo;

	bool blockSave;

	void Awake() {
		base.Awake();

		generator = new CharacterTemplateGenerator();
		character.onEndEdit += (character, a, b) => Save();
		sizeX.onEndEdit.AddListener(a => Save());
		sizeY.onEndEdit.AddListener(a => Save());
		frameCount.onEndEdit.AddListener(a => Save());
		ccName.onEndEdit.AddListener(a => Save());
		generateButton.onClick.AddListener(DoGenerate);

		// Picking New is turned into Custom before saving, and UpdateUI then shows or hides the
		// fields that only apply to custom characters.
		character.onEndEdit += (character, expression, customCharName) => {
			if (character == Character.New) { // @_@
				this.character.SetCharacter(Character.Custom, null);
			}
			
			Save();
			UpdateUI();
		};
		character.availableCharacters = RDEditorConstants.AvailableCharacters;
	}

	void DoGenerate() {
		// Any earlier generation coroutine is stopped, so at most one started from this panel is
		// running.
		if (generatorCo != null) {
			StopCoroutine(generatorCo);
		}
		
		// Saving first makes the generator use the current field text even if no onEndEdit has
		// fired for it.
		Save();
		var buttonText = generateButton.GetComponentInChildren<Text>();

		//What if there's no opened levels? What if they just don't change the character name?
		//We should have places for them.
		var folder = RDEditorUtils.GetCurrentLevelFolderPath();

		// With no open level folder, output goes to a subfolder named after the character under
		// the custom characters path, and that folder is created if it does not exist.
		if (RDUtils.IsNullOrEmpty(folder)) {
			folder = Path.Combine(LevelValidation.CustomCharactersPath, generator.name);
			if (!RDDirectory.Exists(folder)) {
				RDDirectory.CreateDirectory(folder);
			}
		}

		//Generate!
		generatorCo = StartCoroutine(generator.Generate(folder, success => {
			// A failed run only refreshes the button; the row panel is left alone.
			if (!success) {
				UpdateUI();
				return;
			}

			// Show the row settings panel and select the row
			var editor = scnEditor.instance;
			var panel = editor.inspectorPanelManager.Get<InspectorPanel_MakeRow>();
			InspectorPanel.ShowPanel(panel.transform, RDString.Get("editor.MakeRow"), Tab.Rows);

			editor.selectedRowIndex = generator.targetRow;
			editor.lastUsedRow = generator.targetRow;
			
			// The row is selected whatever its index, but the panel is filled and the character
			// loaded only when targetRow points at an existing row.
			if (generator.targetRow < editor.rowsData.Count) {
				panel.currentLevelEvent = editor.rowsData[generator.targetRow];
				panel.UpdateUI(panel.currentLevelEvent);
				var section = (TabSection_Rows) editor.tabSections[1];
				section.UpdateUI();

				// Automatically load result into the "Existing Custom Character" section
				panel.LoadCustomCharacterFromPath(Path.Combine(folder, generator.name + ".json"), false, false);
			}
		}));
		// Refreshes the button right after starting, so its state and label follow
		// generator.running.
		UpdateUI();
	}

	void OnEnable() {
		UpdateUI();
	}

	void UpdateUI() {
		// Setting the field texts below can fire their listeners, and blockSave turns those Save
		// calls into no-ops until the UI has been rebuilt.
		blockSave = true;
		var buttonText = generateButton.GetComponentInChildren<Text>();
		generateButton.interactable = !generator.running;
		buttonText.text = generator.running ? RDString.Get("editor.CharacterTemplateGenerator.generating") : RDString.Get("editor.CharacterTemplateGenerator.generate");

		character.SetCharacter(generator.character, null);
		ccName.text = generator.name;
		sizeX.text = generator.resolution.x.ToString();
		sizeY.text = generator.resolution.y.ToString();
		frameCount.text = generator.frameCount.ToString();

		var isCustom = generator.character == Character.Custom;
		// The frame count field and the size fields' container two levels up are shown only for
		// Custom characters.
		frameCount.transform.parent.gameObject.SetActive(isCustom);
		sizeX.transform.parent.parent.gameObject.SetActive(isCustom);
		blockSave = false;
	}

	void Save() {
		if (blockSave) {
			return;
		}

		generator.character = character.character;
		generator.name = ccName.text;
		// Text that fails to parse keeps the old value: with resolution (32, 48) and sizeX reading
		// "abc", x stays 32.
		generator.resolution= new Vector2Int(int.TryParse(sizeX.text, out var parsedX) ? parsedX : generator.resolution.x, int.TryParse(sizeY.text, out var parsedY) ? parsedY : generator.resolution.y);
		generator.frameCount = int.TryParse(frameCount.text, out var parsedFrames) ? parsedFrames : generator.frameCount;
		// ValidateValues can change the values, and UpdateUI then writes the corrected values back
		// into the fields.
		generator.ValidateValues();
		UpdateUI();
	}
}
