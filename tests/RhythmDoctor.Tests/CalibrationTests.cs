/*
 * Builds the calibration scene and the editor's calibration panel from bare UI objects. Each
 * object is made inactive, wired and only then activated, since Unity calls Awake when a
 * GameObject first becomes active and the components would otherwise wake with empty fields. The
 * scene test steps frames one at a time, taps Space shortly after each seventh-beat beep, and
 * checks the computed offset, the values saved to Persistence and the scene loaded on leaving. The
 * panel test checks the milliseconds shown and what typing into the P2 field stores.
 */
using System.Linq;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RhythmDoctor.Tests;

// Calibration: the calibration scene's input test, and the editor's calibration panel.
[Collection("Persistence")]
public class CalibrationTests : SceneTest
{
	/// <summary>
	/// Names default to the component type's name.
	/// </summary>
	static T Ui<T>(GameObject parent, string name = null) where T : Component => TestScene.Ui<T>(name ?? typeof(T).Name, parent.transform);

	// The persistent game manager with its HUD camera and dialogue box, as the scenes find it.
	internal static scrGameManager GameManager()
	{
		var gm = new GameObject("GameManager");
		gm.SetActive(false);
		var manager = gm.AddComponent<scrGameManager>();
		manager.hudCamera = gm.AddComponent<Camera>();
		manager.inkDialogue = DialogueTests.Box();
		gm.SetActive(true);
		return manager;
	}

	// Recalibrating from the menu (already calibrated once, so Ian's dialogues are skipped): the input page with the scene's objects.
	static scnCalibration CalibrationScene()
	{
		// The game manager is built first, so it already exists when the scene object wakes.
		GameManager();

		var go = new GameObject("scnCalibration");
		go.SetActive(false);
		var scene = go.AddComponent<scnCalibration>();
		T[] Many<T>(int n) where T : Component => Enumerable.Range(0, n).Select(i => Ui<T>(go, typeof(T).Name + i)).ToArray();
		scene.firstPage = scnCalibration.CalibrationPage.Input;
		scene.windowFrame = Ui<RectTransform>(go);
		// The three page objects are assigned to their own fields and to allPages in one
		// expression, in the order intro, visual, input.
		scene.allPages = new[] { scene.intro = Ui<RectTransform>(go, "Intro").gameObject, scene.visualCalibration = Ui<RectTransform>(go, "Visual").gameObject, scene.inputCalibration = Ui<RectTransform>(go, "Input").gameObject };
		scene.inputTest = Ui<RectTransform>(go, "InputTest").gameObject;
		scene.inputResults = Ui<RectTransform>(go, "InputResults").gameObject;
		scene.audioSources = Many<AudioSource>(8);
		// Each beep is 2400 mono samples at 48 kHz, which is 0.05 s long.
		foreach (AudioSource beep in scene.audioSources) beep.clip = AudioClip.Create("beep", 2400, 1, 48000, false);
		scene.inputBeats = Many<Image>(8);
		scene.beatNumbers = Many<Text>(8);
		scene.completionSquares = Many<Image>(10);
		Text[] texts = Many<Text>(4);
		(scene.inputDescription, scene.averageInputOffset, scene.lastInputOffset, scene.inputResultsDescription) = (texts[0], texts[1], texts[2], texts[3]);
		scene.border7th = Ui<Image>(go);
		scene.inputOttoAnimation = Ui<SpriteAnimation>(go);
		scene.inputOttoAnimation.currentAnimationData = new SpriteAnimation.SpriteAnimationData();
		go.SetActive(true);
		return scene;
	}

	[Fact]
	public void TapsOnTheSeventhBeatGiveTheInputOffsetWhichIsSavedBeforeLeaving()
	{
		Persistence.SetDidCalibration(true);
		scnCalibration.nextSceneName = "scnMenu";
		// 0.5 s sits far outside the expected 0.025–0.045, so a value left unchanged fails the
		// range assert.
		RDCalibration.calibration_i = 0.5f;
		scnCalibration scene = CalibrationScene();
		TestScene.Frames(150); // the page's instructions

		// Ten taps, each 30 ms after the seventh beat's beep starts.
		AudioSource seventh = scene.audioSources[6];
		bool was = false;
		// A frame is stepped after each pass, and the loop stops after ten taps or 3000 frames.
		for (int f = 0, taps = 0; f < 3000 && taps < 10; f++, PlayerLoopHost.Step(Frame))
		{
			// A tap fires once per beep: only when the seventh source's time turns positive after
			// being 0 on the previous frame, which was tracks.
			if (seventh.time > 0 && !was)
			{
				TestScene.Frames(2);
				TestScene.Press(KeyCode.Space, 0);
				taps++;
			}
			was = seventh.time > 0;
		}
		Assert.True(scene.inputResults.activeSelf);
		Assert.InRange(RDCalibration.calibration_i, 0.025f, 0.045f);
		Persistence.GetCalibrationValues(out _, out float saved, out float savedP2, out _);
		// The measured offset is saved for both players.
		Assert.Equal((RDCalibration.calibration_i, RDCalibration.calibration_i), (saved, savedP2));

		TestScene.Frames(60);
		TestScene.Press(KeyCode.Space, 2);
		Assert.Equal("scnMenu", SceneManager.GetActiveScene().name);
		// Leaving clears nextSceneName once it has been loaded.
		Assert.Equal("", scnCalibration.nextSceneName);
	}

	[Fact]
	public void EditorCalibrationPanelShowsMillisecondsAndSavesWhatIsTyped()
	{
		RDCalibration.SetToPresets(true);
		var go = new GameObject("CalibrationPanel");
		go.SetActive(false);
		var panel = go.AddComponent<InspectorPanel_Calibration>();
		InputField Field(string name)
		{
			var field = Ui<InputField>(go, name);
			field.textComponent = Ui<Text>(field.gameObject);
			return field;
		}
		(panel.latency, panel.p1InputOffset, panel.p2InputOffset, panel.visualOffset) = (Field("Latency"), Field("P1"), Field("P2"), Field("Visual"));
		(panel.leftHandImg, panel.leftHandBg, panel.rightHandImg, panel.rightHandBg) = (Ui<Image>(go), Ui<Image>(go), Ui<Image>(go), Ui<Image>(go));
		go.SetActive(true);
		PlayerLoopHost.Step(Frame);

		panel.UpdateUI(); // scnEditor.CalibrationClick
		// Seconds are shown as whole milliseconds, so 0.03 s shows as "30".
		Assert.Equal(Mathf.RoundToInt(RDCalibration.calibration_i * 1000).ToString(), panel.p1InputOffset.text);
		Assert.Equal(Mathf.RoundToInt(RDCalibration.latency * 1000).ToString(), panel.latency.text);

		// The field is activated and a frame stepped before the text is set, so Return ends an
		// active edit.
		panel.p2InputOffset.ActivateInputField();
		PlayerLoopHost.Step(Frame);
		panel.p2InputOffset.text = "-25";
		TestScene.Press(KeyCode.Return);
		// "-25" ms is stored as -0.025 s, compared to four decimal places, both in the editor's P2
		// value and in Persistence.
		Assert.Equal(-0.025f, RDCalibration.calibration_i_P2_internal, 4);
		Persistence.GetCalibrationValues(out _, out _, out float p2, out _);
		Assert.Equal(-0.025f, p2, 4);
	}
}
