/*
 * Tests that RDInk loads compiled ink from Resources and plays it through the dialogue box.
 * Install registers the test story under the current language's resource path for the length of a
 * using block. Box builds the box under one inactive root and sets its references before
 * activating it. One test loads the story and runs a knot by hand; the other lets Run drive
 * typing, choices and the end callback over frames.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RhythmDoctor.Tests;

// Dialogue: compiled ink read from Resources/Dialogues/Auto/<file>_<language>, typed into the dialogue panel.
[Collection("Persistence")]
public class DialogueTests : SceneTest
{
	// VAR type = "Passive"; === Greeting === two lines and a choice [Fine] / [Tired]; === Sound === ~ playSound("sndInkTest", 1.0) then a line.
	const string Compiled = @"{""inkVersion"":21,""root"":[[[""done"",{""#n"":""g-0""}],null],""done"",{
""Greeting"":[[""^Hello there."",""\n"",""^How are you?"",""\n"",
 ""ev"",""str"",""^Fine"",""/str"",""/ev"",{""*"":"".^.c-0"",""flg"":20},""ev"",""str"",""^Tired"",""/str"",""/ev"",{""*"":"".^.c-1"",""flg"":20},
 {""c-0"":[""^Glad to hear it."",""\n"",{""->"":""Greeting.0.g-0""},{""#f"":5}],""c-1"":[""^Get some rest."",""\n"",{""->"":""Greeting.0.g-0""},{""#f"":5}],""g-0"":[""end"",null]}],{""#f"":1}],
""Sound"":[""ev"",""str"",""^sndInkTest"",""/str"",1.0,{""x()"":""playSound"",""exArgs"":2},""pop"",""/ev"",""^Beep."",""\n"",""end"",{""#f"":1}],
""global decl"":[""ev"",""str"",""^Passive"",""/str"",{""VAR="":""type""},""/ev"",""end"",null]}],""listDefs"":{}}";

	const string Name = "diaTestDH";

	/// <summary>
	/// The path includes RDString.language, so the story is found whatever language is set.
	/// </summary>
	static IDisposable Install() => TestScene.Resource($"Dialogues/Auto/{Name}_{RDString.language}.json", Compiled);

	// The dialogue box as the scene wires it; built inactive so every Awake sees its references.
	internal static RDInk Box()
	{
		PauseMenuTests.Persistent();
		var root = new GameObject("Dialogue");
		root.SetActive(false);
		// Each part is made under root, so it becomes active along with root.
		T Ui<T>(string name) where T : Component => TestScene.Ui<T>(name, root.transform);
		RDInk ink = root.AddComponent<RDInk>();
		ink.canvas = Ui<Canvas>("Canvas");
		ink.overlay = Ui<RectTransform>("Overlay").gameObject;
		ink.dialogue_panelUI = Ui<CanvasGroup>("Panel").gameObject;
		ink.dialogueTextLatinPixel = Ui<Text>("PixelText");
		ink.dialogueTextLatinPixel.gameObject.AddComponent<LetterMovementController>();
		ink.dialogueTextVector = Ui<TMPro.TMP_Text>("VectorText");
		ink.dialogueTextVector.gameObject.AddComponent<LetterMovementController>();
		ink.dialogue_downArrow = Ui<Image>("DownArrow");
		ink.customPortrait = Ui<CustomPortrait>("Portrait");
		ink.customPortrait.customAnimation = ink.customPortrait.gameObject.AddComponent<CustomAnimation>();
		ink.characterName = Ui<Text>("Name");
		ink.characterNameBackground = Ui<RectTransform>("NameBackground");
		ink.characterNameContainer = Ui<RectTransform>("NameContainer");
		ink.speechSource = root.AddComponent<AudioSource>();
		ink.speechHighPass = root.AddComponent<AudioHighPassFilter>();
		ink.speechLowPass = root.AddComponent<AudioLowPassFilter>();
		ink.speechDistortion = root.AddComponent<AudioDistortionFilter>();
		ink.choicesUI = Ui<RectTransform>("Choices").gameObject;
		ink.firstChoice = TestScene.Ui<RDChoiceControl>("Choice", ink.choicesUI.transform);
		ink.firstChoice.arrow = new GameObject("Arrow");
		ink.firstChoice.arrow.transform.SetParent(ink.firstChoice.transform);
		ink.firstChoice.text = TestScene.Ui<Text>("ChoiceText", ink.firstChoice.transform);
		root.SetActive(true);
		return ink;
	}

	[Fact]
	public void LoadReadsTheCompiledDialogueAndBindsTheGameFunctions()
	{
		using var dialogue = Install();
		// A bare RDInk without the box: Load needs none of the UI.
		RDInk ink = new GameObject("Ink").AddComponent<RDInk>();
		ink.Load(Name);
		// The global set by the story's declarations shows that Load ran them.
		Assert.Equal("Passive", ink.story.variablesState["type"]);

		ink.story.ChoosePathString("Sound");
		// Continuing past the playSound call needs Load's binding of it; the line after the call
		// is what comes back.
		Assert.Equal("Beep.\n", ink.story.Continue());
		// The call leaves an AudioSource named after the sound and routed to the LevelCutscene
		// mixer group.
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.name == "Audio Source (sndInkTest)" && s.outputAudioMixerGroup.name == "LevelCutscene");
	}

	[Fact]
	public void RunTypesTheLinesOffersTheChoicesAndCallsBackAtTheEnd()
	{
		using var dialogue = Install();
		RDInk ink = Box();
		bool done = false;
		// Run starts at the Greeting knot; the callback tells the test that the dialogue ended.
		ink.Run(Name, "Greeting", () => done = true);
		TestScene.Frames(5);
		Assert.True(ink.isPlaying && ink.dialogue_panelUI.activeSelf);
		// After 5 frames only the start shows; the untyped rest stays in the text inside a
		// transparent color tag.
		Assert.Matches("^H.+<color=#0000>.+</color>$", ink.dialogueText); // typed letter by letter, the rest hidden
		// Enough frames to type both lines and reach the choice.
		TestScene.Frames(300);

		Assert.True(ink.choicesUI.activeSelf);
		var choices = ink.choicesUI.GetComponentsInChildren<RDChoiceControl>().Select(c => c.text.text).ToList();
		Assert.Equal(new[] { "Fine", "Tired" }, choices);
		Assert.StartsWith("How are you?", ink.dialogueText);

		// Down moves from Fine to Tired; Space confirms it.
		TestScene.Press(KeyCode.DownArrow, 2);
		TestScene.Press(KeyCode.Space, 300);
		Assert.True(done);
		Assert.False(ink.isPlaying);
		// Get some rest is Tired's reply, so the second choice was taken.
		Assert.StartsWith("Get some rest.", ink.dialogueText);
		// The choices are hidden once one is made.
		Assert.False(ink.choicesUI.activeSelf);
	}
}
