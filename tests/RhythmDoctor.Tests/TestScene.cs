using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace RhythmDoctor.Tests;

// Each test that builds scene objects starts in a new, empty scene (objects of the previous test are gone, as after a scene load).
public abstract class SceneTest
{
	protected internal const float Frame = 1f / 100f;

	protected SceneTest()
	{
		Leftovers.Reset();
		SceneManager.LoadScene("Test");
		PlayerLoopHost.Step(Frame);
	}
}

// Scene objects a test builds in place of a scene asset: every object the inspector would wire is a blank one (the art is not here);
// and the frames and keys that drive them, shared by the tests of every section.
static class BScene
{
	static void Wire(Component c, int depth)
	{
		for (Type t = c.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type ft = f.FieldType;
				if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(c) != null) continue;
				if (typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(c, ScriptableObject.CreateInstance(ft));
				if (ft != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || typeof(scnBase).IsAssignableFrom(ft) || typeof(LevelBase).IsAssignableFrom(ft))) continue;
				var go = new GameObject(f.Name);
				go.transform.SetParent(c.transform, false);
				if (ft == typeof(GameObject)) { f.SetValue(c, go); continue; }
				Component made = go.AddComponent(ft);
				f.SetValue(c, made);
				if (depth > 0) Wire(made, depth - 1);
			}
	}

	// The component on a new object, its inspector fields wired before it wakes.
	public static T Build<T>(Action<T> setup = null, int depth = 1) where T : Component
	{
		var root = new GameObject(typeof(T).Name);
		root.SetActive(false);
		T c = root.AddComponent<T>();
		Wire(c, depth);
		setup?.Invoke(c);
		root.SetActive(true);
		return c;
	}

	// A blank UI part (with its RectTransform) under parent.
	public static T Ui<T>(string name, Transform parent = null) where T : Component
	{
		var go = new GameObject(name, typeof(RectTransform));
		if (parent != null) go.transform.SetParent(parent, false);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	// The persistent narration service of the first scene, with no narration data.
	public static void Narrator()
	{
		if (Object.FindObjectOfType<Narration>() != null) return;
		var narration = new GameObject("Narration").AddComponent<Narration>();
		var data = ScriptableObject.CreateInstance<NarrationData>();
		data.actions = new NarrationAction[0];
		typeof(Narration).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(narration, data);
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++) PlayerLoopHost.Step(SceneTest.Frame);
	}

	public static void Wait(float seconds) => Frames(Mathf.RoundToInt(seconds / SceneTest.Frame));

	// A key pressed for one frame, then framesAfter frames.
	public static void Press(KeyCode key, int framesAfter = 1)
	{
		Input.SetKey(key, true);
		Frames(1);
		Input.SetKey(key, false);
		Frames(framesAfter);
	}

	public static void StepUntil(Func<bool> done, int maxFrames = 10000)
	{
		for (int i = 0; i < maxFrames && !done(); i++) PlayerLoopHost.Step(SceneTest.Frame);
		Assert.True(done(), "condition not reached");
	}

	// A fresh save slot, as after choosing an empty slot.
	public static void FreshSlot()
	{
		Persistence.currentSlotIndex = 1;
		Persistence.DeleteSlotData(1);
	}

	// A file of the game's Resources (beside the test program) for one test: disposing removes it and the folders made for it.
	public static IDisposable Resource(string path, string text)
	{
		string file = Path.Combine(AppContext.BaseDirectory, "Resources", path), made = file;
		while (!Directory.Exists(Path.GetDirectoryName(made))) made = Path.GetDirectoryName(made);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, text);
		return new Removal(made);
	}

	sealed class Removal : IDisposable
	{
		readonly string path;
		internal Removal(string path) => this.path = path;
		public void Dispose()
		{
			if (Directory.Exists(path)) Directory.Delete(path, true);
			else File.Delete(path);
		}
	}
}

// What one test leaves for the next beyond its scene (Unity keeps it across loads), set back as a start has it: the game's
// pause, the scene the player came from (the level select and booth menu open differently after the basement computer),
// and the booth menu's idle timer (a DontDestroyOnLoad object that, 180 s after the last key, sends any scene to the booth menu).
static class Leftovers
{
	internal static void Reset()
	{
		Time.timeScale = 1f;
		AudioListener.pause = false;
		scnBase.lastSceneName = null;
		if (typeof(BoothTimer).GetField("runner", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) is Component timer && timer != null)
			Object.DestroyImmediate(timer.gameObject);
	}
}

// The game's save data of the test run: a temporary folder of its own (never the player's), removed when the run ends.
static class TestDataFolder
{
	[ModuleInitializer]
	internal static void Init()
	{
		string folder = Path.Combine(Path.GetTempPath(), "rd-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("RHYTHMDOCTOR_DATA", folder);
		PlayerPrefs.HasKey(""); // the PlayerPrefs stand-in saves as the process ends (Unity does on quit): its handler first, then the folder goes
		AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(folder, true);
		// Numbers in level files and expressions are written with the machine's culture; the tests expect the dot.
		System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
	}
}
