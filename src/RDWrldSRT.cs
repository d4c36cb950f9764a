/*
 * Runs a standalone menu for loading an external level: L opens a file picker, Space starts the
 * chosen level and S goes to the sleeve-paint scene. The chosen path and any error text live in
 * static fields, so they outlive a scene reload, and Awake rebuilds the prompt from them. Music
 * restarts on a 17-bar cycle driven by the conductor's bar callbacks.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class RDWrldSRT : scnBase
{
	private void Awake()
	{
		base.Awake();
		scnBase._instance = this;
		scnBase.currentLevelSelect = "scnRDSRT";
		// A previously chosen file takes priority over any stored error message.
		if (RDWrldSRT.loadedFilePath != null)
		{
			this.UpdateLabel();
			return;
		}
		if (string.IsNullOrEmpty(RDWrldSRT.errorMessage))
		{
			this.pressSpace.text = "Press L to load a level";
			return;
		}
		this.pressSpace.text = "<color=red>" + RDWrldSRT.errorMessage + "</color>\nPress L to load a level";
	}

	private void Start()
	{
		base.Start();
		conductor.SetBPM(82f, true);
		conductor.crotchetsPerBar = 4;
		conductor.OnPreBar();
		RDBase.Vfx.hudCameraOverlay.gameObject.SetActive(false);
	}

	private void Update()
	{
		base.Update();
		// Holding 1, 2, 3 and 4 together clears all PlayerPrefs. This repeats on every frame the
		// keys stay held.
		if (UnityEngine.Input.GetKey(KeyCode.Alpha1) && UnityEngine.Input.GetKey(KeyCode.Alpha2) && UnityEngine.Input.GetKey(KeyCode.Alpha3) && UnityEngine.Input.GetKey(KeyCode.Alpha4))
		{
			this.pressSpace.text = "<color=red>Defaults deleted</color>\nPress L to load a level";
			PlayerPrefs.DeleteAll();
		}
		if (UnityEngine.Input.GetKeyDown(KeyCode.L))
		{
			base.StartCoroutine(this.GetFile());
		}
		if (UnityEngine.Input.GetKeyDown(KeyCode.S))
		{
			scnBase.GoToScene("scnSleevePaint");
		}
		// Once the level has been started, later frames skip both the start check and the
		// resolution key combo.
		if (this.didPressSpace)
		{
			return;
		}
		if (UnityEngine.Input.GetKeyDown(KeyCode.Space) && !string.IsNullOrEmpty(RDWrldSRT.loadedFilePath))
		{
			this.didPressSpace = true;
			scnBase.GoToLevelWithExternalPath(RDWrldSRT.loadedFilePath);
		}
		scrVfxControl.CheckKeyComboForResolutionChange();
	}

	private IEnumerator GetFile()
	{
		string text = UnityFileDialog.FileBrowser.PickFile(RDLevelEditor.scnEditor.GetLastUsedFolder(), RDString.Get("editor.dialog.levelFileFormat"), new string[] { "rdlevel", "rdzip", "json" }, RDString.Get("editor.dialog.openFile"));
		if (string.IsNullOrEmpty(text))
		{
			yield break;
		}
		string text2 = Path.GetExtension(text).Replace(".", string.Empty).ToLowerInvariant();
		// Removes any "file:" prefix and percent-decodes the rest, so file:/a%20b.rdlevel becomes
		// /a b.rdlevel.
		RDWrldSRT.loadedFilePath = Uri.UnescapeDataString(text.Replace("file:", ""));
		if (text2 == "rdzip")
		{
			// A package is unpacked, and the path is replaced with the level found inside it.
			RDWrldSRT.loadedFilePath = RDPackageInstaller.UnzipAndFindLevel(RDWrldSRT.loadedFilePath, null);
			this.printe("new loaded file path: " + RDWrldSRT.loadedFilePath);
		}
		this.UpdateLabel();
		yield break;
	}

	private void UpdateLabel()
	{
		this.pressSpace.text = "Press L to load a level\nPress space to start <color=yellow>" + Path.GetFileName(RDWrldSRT.loadedFilePath) + "</color>";
	}

	public override void OnPreBar()
	{
		base.OnPreBar();
		// The intro plays at bars 1, 18, 35 and so on.
		if ((conductor.barNumber - 1) % 17 == 0)
		{
			conductor.PlaySong("sndIntro2", LevelBase.musicGroup, 1f, 0f, false, 1f);
		}
	}

	private const string LoadLevelString = "Press L to load a level";

	private bool didPressSpace;

	public TextMesh subtitle;

	public TextMesh pressSpace;

	public static string errorMessage;

	public static string loadedFilePath;
}
