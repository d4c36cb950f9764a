using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static RhythmDoctor.Tests.TestScene;

namespace RhythmDoctor.Tests;

// The main menu, its save slots and credits, on a scnMenu wired as its scene would wire it (art left blank).
public class MenuTests : SceneTest
{
	static readonly string[] options = { "storyMode", "customLevels", "levelEditor", "calibration", "settings", "credits", "music", "quit" };

	// What the first scene leaves running, a placeholder font (art not in the repository) and the slots' arm skins read afresh.
	internal static void FirstSceneManagers()
	{
		TestScene.Narrator();
		// Created only when no manager exists, so one left by an earlier test is reused.
		if (scrGameManager.instance == null)
		{
			var go = new GameObject("GameManager");
			// Kept inactive until hudCamera is set, so the manager's Awake and OnEnable run with
			// the camera in place.
			go.SetActive(false);
			var gm = go.AddComponent<scrGameManager>();
			gm.hudCamera = Ui<Camera>("HUD Camera", gm.transform);
			go.SetActive(true);
		}
		// ??= keeps any font already assigned and fills only empty slots.
		RDString.currentFontPack.vectorFont.font ??= new Font();
		RDString.currentFontPack.pixelFont.font ??= new Font();
		// A private static field reached by name: if it is renamed, GetField returns null and this
		// line throws.
		typeof(Persistence).GetField("_skins", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	// The menu scene: a canvas holding scnMenu with its option list, three save slots, two credit pages and the settings phone.
	internal static scnMenu Menu(params string[] moreOptions)
	{
		FirstSceneManagers();
		var root = new GameObject("scnMenu", typeof(RectTransform), typeof(Canvas));
		// Inactive while wiring, so scnMenu's Awake and Start see the slots, pages and options
		// already assigned.
		root.SetActive(false);
		((RectTransform)root.transform).sizeDelta = new Vector2(352f, 198f);
		var menu = root.AddComponent<scnMenu>();
		menu.slots = Enumerable.Range(0, 3).Select(i => Ui<SlotUI>("slot" + i, menu.transform)).ToArray();
		for (int i = 0; i < 3; i++)
		{
			menu.slots[i].slot = i;
			menu.slots[i].rectTransform = (RectTransform)menu.slots[i].transform;
			Wire(menu.slots[i], 2).arm.material = new Material((Shader)null);
		}
		menu.creditsPages = Enumerable.Range(0, 2).Select(i => Ui<CreditsScroller>("credits" + i, menu.transform)).ToArray();
		// Worked timing for the credits test: page 0 at 0.2 s, page 1 by 1.2 s, both done by 2.8
		// s.
		foreach (CreditsScroller page in menu.creditsPages) page.length = page.speed = 100f; // a second each
		Wire(menu, 2);
		foreach (RectTransform arrow in new[] { menu.mainLeftArrow, menu.mainRightArrow, menu.slotLeftArrow, menu.slotRightArrow })
			arrow.gameObject.AddComponent<Text>();
		// Option order is the navigation order Pick counts in, and extra options go after quit.
		foreach (string name in options.Concat(moreOptions)) Ui<Text>(name, menu.optionsContainer);
		Wire(menu.mainWard.gameObject.AddComponent<RDMainWard>(), 2);
		menu.redeemCode.gameObject.SetActive(false);
		menu.logo.gameObject.SetActive(false);
		menu.settingsMenu.canvasGroup.alpha = 0f;
		Ui<KeyInfoPanel>("KeyInfoPanel", menu.transform);
		root.SetActive(true);
		return menu;
	}

	static string Active => SceneManager.GetActiveScene().name;

	// From the title screen: any key shows the main menu; then down (or up, for a negative index) moves to an option and space picks it.
	static void Pick(int option)
	{
		// The first wait lets the title screen take keys; the second lets the main menu appear
		// before the arrows.
		Wait(0.1f);
		Press(KeyCode.Return);
		Wait(0.4f);
		for (int i = 0; i < Math.Abs(option); i++) Press(option > 0 ? KeyCode.DownArrow : KeyCode.UpArrow);
		Press(KeyCode.Space);
	}

	[Fact]
	public void TitleScreenThenMainMenuOptionOpensItsScene()
	{
		Menu();
		// customLevels is index 1: one down press.
		Pick(Array.IndexOf(options, "customLevels"));
		Wait(1.5f);
		Assert.Equal("scnCLS", Active);
	}

	[Fact]
	public void MenuHidesWhatTheBuildLacksAndWrapsUpToQuit()
	{
		// Without scnExpoMenu in the build, the expo and Rhythm Weightlifter entries (listed after quit) are hidden.
		scnMenu menu = Menu("rhythmWeightlifter", "expoMode");
		Assert.False(menu.optionsContainer.Find("expoMode").gameObject.activeSelf);
		bool asked = false;
		FieldInfo handlers = typeof(Application).GetField("wantsToQuit", BindingFlags.NonPublic | BindingFlags.Static);
		// wantsToQuit is static, so it is put back in finally even when the assertion fails.
		object before = handlers.GetValue(null); // other scenes' handlers, left by earlier tests
		// Returning false cancels the quit, so the test process keeps running.
		handlers.SetValue(null, (Func<bool>)(() => { asked = true; return false; }));
		try
		{
			// Up from the first option wraps past the hidden entries to quit.
			Pick(-1);
			Assert.True(asked);
		}
		finally { handlers.SetValue(null, before); }
	}

	[Fact]
	public void ChosenSlotBecomesCurrentAndGoesToCalibrationFirst()
	{
		// Slot 1 starts empty, which is the case that goes to calibration first.
		Persistence.DeleteSlotData(1);
		Menu();
		// Index 0 is storyMode: no arrow press before space.
		Pick(0);
		Wait(0.6f);
		Press(KeyCode.RightArrow);
		Press(KeyCode.Space);
		Press(KeyCode.Space);
		Wait(1.5f);
		Assert.Equal("scnCalibration", Active);
		Assert.Equal(1, Persistence.currentSlotIndex);
		// Empty nextSceneName: calibration is not sent back to a menu afterwards.
		Assert.Equal("", scnCalibration.nextSceneName);
	}

	[Fact]
	public void SlotIsCopiedOntoTheNextAndErasedAfterConfirming()
	{
		// Slot 0 holds an A on Lofi and slot 1 is empty, so any A in slot 1 came from the copy.
		Persistence.currentSlotIndex = 0;
		Persistence.SetLevelRank(Level.Lofi, Rank.A);
		Persistence.DeleteSlotData(1);
		Menu();
		Pick(0);
		Wait(0.6f);
		foreach (KeyCode k in new[] { KeyCode.Space, KeyCode.DownArrow, KeyCode.Space, KeyCode.Space }) Press(k);
		Assert.Equal(Rank.A, Persistence.GetLevelRank(Level.Lofi, false, 1));
		// Right to slot 2, open, down to copy, right to erase, then cancel once before confirming.
		foreach (KeyCode k in new[] { KeyCode.RightArrow, KeyCode.Space, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.Space, KeyCode.Space })
			Press(k);
		// The first erase was cancelled, so slot 1 still holds the copy.
		Assert.Equal(Rank.A, Persistence.GetLevelRank(Level.Lofi, false, 1));
		foreach (KeyCode k in new[] { KeyCode.Space, KeyCode.RightArrow, KeyCode.Space }) Press(k);
		Assert.NotEqual(Rank.A, Persistence.GetLevelRank(Level.Lofi, false, 1));
		// Erasing slot 1 leaves the source slot 0 alone.
		Assert.Equal(Rank.A, Persistence.GetLevelRank(Level.Lofi, false, 0));
	}

	[Fact]
	public void CreditsPlayEachPageThenReturnToTheMenu()
	{
		scnMenu menu = Menu();
		Pick(Array.IndexOf(options, "credits"));
		Wait(0.2f);
		Assert.True(menu.creditsPages[0].gameObject.activeSelf && !menu.creditsPages[1].gameObject.activeSelf);
		Wait(1f);
		Assert.True(menu.creditsPages[1].gameObject.activeSelf);
		Wait(1.6f);
		Assert.False(menu.creditsTransform.gameObject.activeSelf);
	}

	[Fact]
	public void PreordersPageListsEveryBacker()
	{
		// The first CSV row is a header and must not be shown as a backer.
		using (TestScene.Resource("A7Backers.csv", "Name\nAda\nBo\nCy\n"))
		{
			var credits = Wire(new GameObject("Credits", typeof(RectTransform)).AddComponent<RDCredits>(), 2);
			foreach (HorizontalCredits h in new[] { credits.hCred, credits.hCredCJK })
			{
				h.asset = "A7Backers";
				h.colors = new[] { Color.red, Color.blue };
			}
			credits.SwitchToPreorders();
			Assert.False(credits.main.activeSelf);
			Assert.True(credits.preorders.activeSelf);
			string shown = credits.hCred.topText.text + credits.hCred.bottomText.text;
			// Each name is matched between tag brackets, so "Bo" cannot match inside another name.
			Assert.All(new[] { "Ada", "Bo", "Cy" }, name => Assert.Contains(">" + name + "<", shown));
			Assert.DoesNotContain("Name", shown);
		}
	}
}
