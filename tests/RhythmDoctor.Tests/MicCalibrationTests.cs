using System;
using UnityEngine;
using UnityEngine.UI;

namespace RhythmDoctor.Tests;

// The old microphone calibration (legacy scene): Ian's "diaCalibration" dialogue, then space starts a recording that is read back after SECONDS + 0.5 s.
[Collection("Persistence")]
public class MicCalibrationTests : SceneTest
{
	// Compiled ink (the dialogues are not in the repository): === Start === one line, then the end.
	const string Dialogue = @"{""inkVersion"":21,""root"":[[[""done"",{""#n"":""g-0""}],null],""done"",{
""Start"":[""^Let us calibrate."",""\n"",""end"",{""#f"":1}],
""global decl"":[""ev"",""str"",""^Passive"",""/str"",{""VAR="":""type""},""/ev"",""end"",null]}],""listDefs"":{}}";

	[Fact]
	public void AfterTheDialogueSpaceRecordsAndTheRecordingIsReadIntoTheCalibrationTexts()
	{
		// The path uses the current language, so the dialogue is found whatever language the run
		// uses.
		using var dialogue = TestScene.Resource($"Dialogues/Auto/diaCalibration_{RDString.language}.json", Dialogue);
		scrGameManager manager = CalibrationTests.GameManager();

		var go = new GameObject("scnCalibrationOld");
		// Inactive until its fields are set, so the scene starts with them wired.
		go.SetActive(false);
		var scene = go.AddComponent<scnCalibrationOld>();
		// What the microphone would have recorded (1000 samples a second, 4 s): the beep at 1.2 s, the space bar at 2 s.
		var mic = go.AddComponent<AudioSource>();
		// 4000 samples at 1000 Hz, mono, is 4 s.
		mic.clip = AudioClip.Create("mic", 4000, 1, 1000, false);
		var samples = new float[4000];
		(samples[1200], samples[2000]) = (0.8f, -0.9f);
		mic.clip.SetData(samples, 0);
		T Ui<T>(string name) where T : Component => TestScene.Ui<T>(name, go.transform);
		(scene.beepSource, scene.btnRestart, scene.btnLeave) = (Ui<AudioSource>("Beep"), Ui<Button>("Restart"), Ui<Button>("Leave"));
		(scene.txtInputCal, scene.txtVisualCal, scene.txtDialogue) = (Ui<Text>("Input"), Ui<Text>("Visual"), Ui<Text>("Dialogue"));
		go.SetActive(true);

		TestScene.Frames(300); // the dialogue plays out
		Assert.False(manager.inkDialogue.isPlaying);
		Assert.StartsWith("Press the space bar", scene.txtDialogue.text);
		Assert.Equal("Input Calibration: 0.00", scene.txtInputCal.text);
		TestScene.Press(KeyCode.Space, 400);
		Assert.Equal("Wait...", scene.txtDialogue.text);
		Assert.False(scene.btnRestart.gameObject.activeSelf);

		TestScene.Frames(60); // past 4.5 s
		// The press time is never taken (nothing sets isTimeForText), so the space peak counts from 0: the legacy scene always fails.
		Assert.Equal(("Calibration Failed!", "Calibration Failed!"), (scene.txtInputCal.text, scene.txtVisualCal.text));
		Assert.True(scene.btnRestart.gameObject.activeSelf && scene.btnLeave.gameObject.activeSelf);
		// Restarting hides the buttons again and resets the input text to 0.00.
		scene.StartCalibration(); // Restart
		Assert.False(scene.btnRestart.gameObject.activeSelf);
		Assert.Equal("Input Calibration: 0.00", scene.txtInputCal.text);
	}
}
