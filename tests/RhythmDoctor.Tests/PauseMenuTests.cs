/*
 * Builds the pause menu as its scene would and presses keys on it. Persistent fills the font
 * packs, which are left empty here, and starts the narrator. Menu turns the given (mode, items)
 * pairs into a PauseMenuData, builds the mode, content and arrows prefabs, and creates the
 * PauseMenu. It then calls Initialize and Show and steps 30 frames. Item makes content with an int
 * range of 0 to 10 in steps of 1. The tests check the current mode, saved settings, mixer levels,
 * the loaded scene or the glossary's sounds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using static RhythmDoctor.Tests.TestScene;

namespace RhythmDoctor.Tests;

// The pause / settings phone as a scene wires it (mode prefab, content and arrows prefabs), driven by the keys.
[Collection("Persistence")]
public class PauseMenuTests : SceneTest
{
	/// <summary>
	/// The font packs are only filled while the latin vector font asset is null, so later calls
	/// keep the first ones. The chained assignment calls Pack once, so all six languages share one
	/// FontPack object, and UpdateFontPack then picks it up.
	/// </summary>
	internal static void Persistent()
	{
		// The fonts are art, not in the repository: empty ones stand in.
		RDConstants constants = RDConstants.data;
		if (constants.latinFontPack.vectorFontAsset == null)
		{
			var asset = ScriptableObject.CreateInstance<TMPro.TMP_FontAsset>();
			asset.material = new Material((Shader)null);
			FontPack Pack() => new FontPack { vectorFont = new FontData(), pixelFont = new FontData(), flashFont = new FontData(), vectorFontAsset = asset };
			constants.latinFontPack = constants.koreanFontPack = constants.japaneseFontPack = constants.chineseSimpFontPack = constants.chineseTradFontPack = constants.arabicFontPack = Pack();
			RDString.UpdateFontPack();
		}
		Narrator();
	}

	/// <summary>
	/// first names the mode shown by Show. Items are grouped by name and the first definition is
	/// kept. Two modes that both end with Back give contents AudioSettings, Back and MusicVolume,
	/// with Back listed once.
	/// </summary>
	internal static PauseMenu Menu(PauseModeName first, params (PauseModeName mode, PauseMenuContentData[] items)[] modes)
	{
		Persistent();
		var data = ScriptableObject.CreateInstance<PauseMenuData>();
		data.contents = modes.SelectMany(m => m.items).GroupBy(c => c.name).Select(g => g.First()).ToArray();
		// Each mode names its items in the order given, which is the order the arrow keys walk.
		data.modes = modes.Select(m => new PauseMenuModeData { name = m.mode, localizedText = "mode", contentNames = m.items.Select(c => c.name).ToArray() }).ToArray();

		var mode = Ui<PauseMenuMode>("ModePrefab");
		Transform t = mode.transform;
		(mode.contentContainer, mode.selectedContent, mode.scrollRectContainer) = (Ui<RectTransform>("Contents", t), Ui<RectTransform>("Selected", t), Ui<RectTransform>("ScrollContainer", t));
		mode.separatorContainer = Ui<VerticalLayoutGroup>("Separators", t).GetComponent<RectTransform>();
		(mode.selectedContentImage, mode.titleText, mode.scrollRect, mode.verticalScrollbar) = (Ui<Image>("SelectedImage", t), Ui<Text>("Title", t), Ui<ScrollRect>("Scroll", t), Ui<Scrollbar>("Scrollbar", t));
		// The content and separator prefabs are objects of their own, not children of the mode.
		mode.separatorPrefab = Ui<RectTransform>("SeparatorPrefab").gameObject;
		mode.contentPrefab = Ui<RectTransform>("ContentPrefab").gameObject;
		Ui<Text>("Label", mode.contentPrefab.transform);
		var arrows = Ui<PauseModeContentArrows>("ArrowsPrefab");
		arrows.valueText = Ui<Text>("Value", arrows.transform);
		Ui<Image>("Disabled", arrows.valueText.transform);
		// The arrows' directions, -1 and +1, are the steps a left or right press applies to a
		// value.
		arrows.leftArrow = new PauseModeContentArrows.Arrow { rect = Ui<RectTransform>("Left", arrows.transform), direction = -1 };
		arrows.rightArrow = new PauseModeContentArrows.Arrow { rect = Ui<RectTransform>("Right", arrows.transform), direction = 1 };
		mode.contentArrowsPrefab = arrows.gameObject;

		var menu = Ui<PauseMenu>("PauseMenu");
		t = menu.transform;
		(menu.pauseMenuData, menu.firstModeName, menu.modePrefab, menu.toggleAnimDuration, menu.screenColors) = (data, first, mode.gameObject, 0.1f, new Color[3]);
		menu.canvasGroup = menu.gameObject.AddComponent<CanvasGroup>();
		(menu.phoneMask, menu.phoneRect, menu.levelDetailContainer) = (Ui<RectTransform>("Mask", t), Ui<RectTransform>("Phone", t), Ui<RectTransform>("Detail", t));
		(menu.screenBackground, menu.overlay) = (Ui<Image>("Screen", t), Ui<Image>("Overlay", t));
		(menu.icePhone, menu.chiliPhone, menu.normalPhone) = (new GameObject("Ice"), new GameObject("Chili"), new GameObject("Normal"));
		(menu.staticNoiseAnimation, menu.detailStaticNoiseAnimation) = (new GameObject("Noise"), new GameObject("DetailNoise"));
		menu.requiredControllerTablet = Ui<RequiredControllerTablet>("Tablet", t);
		(menu.detailDescription, menu.detailValue, menu.confirmationText) = (Ui<Text>("Description", t), Ui<Text>("DetailValue", t), Ui<Text>("Confirm", t));
		menu.Initialize();
		menu.Show();
		Frames(30);
		return menu;
	}

	/// <summary>
	/// Every item shares the 0–10 int range with a step of 1, with or without shift.
	/// </summary>
	internal static PauseMenuContentData Item(PauseContentName name, PauseContentValueType type = PauseContentValueType.None) =>
		new PauseMenuContentData { name = name, valueType = type, minIntValue = 0, maxIntValue = 10, changeIntValue = 1, shiftChangeIntValue = 1 };

	[Fact]
	public void KeysOpenASettingsPageGoBackAndCloseTheMenu()
	{
		// shown stays null until toggleVisibility fires, so asserting it false shows the event ran
		// with false.
		bool? shown = null;
		PauseMenu menu = Menu(PauseModeName.MainMenuSettings,
			(PauseModeName.MainMenuSettings, new[] { Item(PauseContentName.AudioSettings, PauseContentValueType.ModeChanger), Item(PauseContentName.Back) }),
			(PauseModeName.AudioSettings, new[] { Item(PauseContentName.MusicVolume, PauseContentValueType.Int), Item(PauseContentName.Back) }));
		menu.toggleVisibility += s => shown = s;
		Assert.True(menu.showing);

		// Space on the ModeChanger item opens AudioSettings. Escape steps back one mode, and on
		// the first mode it closes the menu.
		Press(KeyCode.Space, 50);
		Assert.Equal(PauseModeName.AudioSettings, menu.currentModeName);
		Press(KeyCode.Escape, 50);
		Assert.Equal(PauseModeName.MainMenuSettings, menu.currentModeName);
		Press(KeyCode.Escape, 50);
		Assert.False(menu.showing);
		Assert.False(shown);
		Assert.False(menu.gameObject.activeSelf);
	}

	[Fact]
	public void RestoreDefaultsPutsTheAudioSettingsAndMixerBack()
	{
		Persistence.SetGlobalVolume(2);
		Persistence.SetAmbienceVolume(1);
		Persistence.SetMusicVolume(3);
		Persistence.SetMuteInBackground(true);
		scrGameManager.LoadSavedVolumes();
		PauseMenu menu = Menu(PauseModeName.AudioSettings, (PauseModeName.AudioSettings,
			new[] { Item(PauseContentName.MusicVolume, PauseContentValueType.Int), Item(PauseContentName.RestoreDefaultSettings), Item(PauseContentName.Back) }));

		// Down moves from MusicVolume to RestoreDefaultSettings, and space applies it.
		Press(KeyCode.DownArrow, 5);
		Press(KeyCode.Space, 50);

		Assert.Equal((7, 7, 10, false), (Persistence.GetGlobalVolume(), Persistence.GetAmbienceVolume(), Persistence.GetMusicVolume(), Persistence.GetMuteInBackground()));
		Assert.Equal("10", menu.currentMode.contentArrowsDict[PauseContentName.MusicVolume].valueText.text);
		AudioMixer mixer = Singleton<AudioManager>.Instance.Mixer;
		// The single & makes both GetFloat calls run, so master and music are both assigned before
		// the checks.
		Assert.True(mixer.GetFloat("MasterVolume", out float master) & mixer.GetFloat("MusicVolume", out float music));
		// A global volume of 7 reaches the mixer as 20·log10(0.7) ≈ −3.098 dB, and a music volume
		// of 10 as 20·log10(1) = 0 dB.
		Assert.Equal(20f * Mathf.Log10(0.7f), master, 3);
		Assert.Equal(0f, music, 3);
	}

	[Fact]
	public void CalibrationItemsResetTheFlagAndOpenCalibrationReturningToTheMenu()
	{
		// The menu scene is loaded first, so calibration has a scene to return to.
		UnityEngine.SceneManagement.SceneManager.LoadScene("scnMenu");
		PlayerLoopHost.Step(Frame);
		// Cleared here, so the final assertion shows that the calibration item set it to scnMenu.
		scnCalibration.nextSceneName = "";
		Persistence.SetDidCalibration(true);
		Menu(PauseModeName.MainMenuSettings, (PauseModeName.MainMenuSettings,
			new[] { Item(PauseContentName.ResetCalibrationDialogue), Item(PauseContentName.CalibrationScreen) }));

		Press(KeyCode.Space, 50);
		Assert.False(Persistence.GetDidCalibration());
		Press(KeyCode.DownArrow, 5);
		Press(KeyCode.Space, 50);
		Assert.Equal("scnCalibration", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal("scnMenu", scnCalibration.nextSceneName);
	}

	[Fact]
	public void SoundGlossaryPlaysTheChosenBeatsoundSevenTimesInARow()
	{
		AudioManager audio = Singleton<AudioManager>.Instance;
		// A 0.1 s kick (4800 samples at 48000 Hz) is registered under the name the Kick choice
		// plays.
		audio.audioLib["sndKick"] = AudioClip.Create("sndKick", 4800, 1, 48000, false);
		PauseMenuContentData glossary = Item(PauseContentName.BeatsoundsGlossary, PauseContentValueType.String);
		glossary.needsConfirmation = true;
		// With two choices, one right press moves from Shaker to Kick; needsConfirmation makes
		// space play it.
		glossary.stringSelectablesValue = new[] { "enum.SoundEffect.Shaker", "enum.SoundEffect.Kick" };
		Menu(PauseModeName.SoundGlossary, (PauseModeName.SoundGlossary, new[] { glossary, Item(PauseContentName.Back) }));

		Press(KeyCode.RightArrow, 5);
		Press(KeyCode.Space, 30);
		var kicks = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.clip?.name == "sndKick").ToList();
		Assert.Equal(7, kicks.Count);
		Assert.All(kicks, k => Assert.Equal("BeatsoundsParent", k.outputAudioMixerGroup.name));
		var played = new List<int>(); // the kicks start one after another, about 0.3 s apart
		// Over 250 frames, each kick's index is added the first time it is playing. Except skips
		// ones already seen, so played ends in starting order.
		for (int f = 0; f < 250; f++, PlayerLoopHost.Step(Frame))
			played.AddRange(kicks.Where(k => k.isPlaying).Select(k => kicks.IndexOf(k)).Except(played));
		Assert.Equal(Enumerable.Range(0, 7), played);
	}
}
