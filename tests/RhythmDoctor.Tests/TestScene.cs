using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RhythmDoctor.Tests;

// Each test that builds scene objects starts in a new, empty scene (objects of the previous test are gone, as after a scene load).
public abstract class SceneTest
{
	/// <summary>
	/// 100 frames a second: Wait(2.6f) runs 260 frames.
	/// </summary>
	protected internal const float Frame = 1f / 100f;

	protected SceneTest()
	{
		// The leftovers are reset and the wiring state is cleared before the load. Unity finishes
		// LoadScene on the next frame, hence the step.
		Leftovers.Reset();
		TestScene.NewScene();
		SceneManager.LoadScene("Test");
		PlayerLoopHost.Step(Frame);
	}
}

// The one wiring of scene objects a test builds in place of a scene asset, as Unity loads a scene: each object field a game script
// saves (and a UI part's own references) gets an object of the field's type below its owner, wired the same way further down,
// and wakes wired. A reference to the part an object belongs to is that part; else one object of each game script in a scene
// is shared by the fields that name it, but a widget, an item of a list or one of several fields of a type on a script has
// its own, and so do its parts. An array, or a list of plain values, gets eight items; a field named for a prefab gets an
// object outside the scene. The art is a blank placeholder. And the frames and keys that drive scenes, for every section.
static class TestScene
{
	/// <summary>
	/// One component of each game type per scene, shared by the fields that name that type.
	/// </summary>
	static readonly Dictionary<Type, Component> shared = new Dictionary<Type, Component>();
	static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
	static Transform prefabHolder;
	static Func<string, Type> prefabType = _ => null;
	static Action<Component, string> prepare = (_, _) => { };
	static int items = 8, groups;

	static bool IsGame(Type t) => t.Assembly == typeof(scnBase).Assembly;

	// The objects of a new scene: nothing shared yet, its prefabs made afresh. What the scene itself holds beyond the rule:
	// the component of a prefab (by its field's name), what it puts on an object (by its field's name) before that is wired,
	// how many items its lists have (none: they are filled at run time) and how many layout groups hold an object below its owner.
	public static void NewScene(Func<string, Type> prefabComponent = null, Action<Component, string> onMade = null, int listItems = 8, int layoutGroups = 0)
	{
		(items, groups) = (listItems, layoutGroups);
		shared.Clear();
		prefabs.Clear();
		prefabHolder = null;
		prefabType = prefabComponent ?? (_ => null);
		prepare = onMade ?? ((_, _) => { });
	}

	// The component on a new object, its fields wired (depth levels down) before it wakes.
	public static T Build<T>(Action<T> setup = null, int depth = 1) where T : Component
	{
		var root = new GameObject(typeof(T).Name, typeof(RectTransform));
		// It stays inactive so Awake runs only after every field is wired.
		root.SetActive(false);
		T c = root.AddComponent<T>();
		// Registered as the scene's one of its type, so a field naming T gets this object back.
		shared[typeof(T)] = c;
		prepare(c, root.name);
		Wire(c, root.transform, 0, depth);
		setup?.Invoke(c);
		root.SetActive(true);
		return c;
	}

	// The fields of an object already in the scene (of an asset: its parts under parent), wired depth levels down.
	public static T Wire<T>(T o, int depth = 1, Transform parent = null)
	{
		Wire(o, parent ?? ((Component)(object)o).transform, 0, depth);
		return o;
	}

	// The constants asset's objects as a scene holds them: its prefabs and the objects it names made afresh under root (they
	// point at the scene's parts), depth levels down.
	public static void Constants(Transform root, int depth)
	{
		// Wire fills only null fields, so these are cleared to have them made afresh under root.
		foreach (FieldInfo f in typeof(RDConstants).GetFields().Where(f => f.FieldType == typeof(GameObject) || f.FieldType == typeof(Material)))
			f.SetValue(RDConstants.data, null);
		Wire(RDConstants.data, depth, root);
	}

	// A part under parent, made as the scene's own (one its fields cannot tell, such as an item of a list of an abstract type):
	// of its own, or the scene's one of its type.
	public static Component Part(Type type, string name, Transform parent, int depth = 1, bool own = true) => (Component)Make(type, name, parent, 0, depth, own, false);

	// A prefab: an object outside the scene, made as the scene's own (its parts its own), that the game instantiates.
	public static GameObject Prefab<T>(int depth = 2) where T : Component => Prefab(typeof(T).Name, typeof(T), depth);

	public static GameObject Prefab(string name, int depth = 2) => Prefab(name, prefabType(name), depth);

	static GameObject Prefab(string name, Type type, int depth)
	{
		// A prefab that has been destroyed compares equal to null and is made again.
		if (prefabs.TryGetValue(name, out GameObject p) && p != null) return p;
		if (prefabHolder == null)
		{
			prefabHolder = new GameObject("prefabs").transform;
			// The holder is inactive, so the prefabs under it never wake or run.
			prefabHolder.gameObject.SetActive(false);
		}
		var go = new GameObject(name, typeof(RectTransform), typeof(Image));
		go.transform.SetParent(prefabHolder, false);
		if (type != null && type != typeof(RectTransform))
			Scoped(true, () =>
			{
				// This registration sits inside Scoped, so it holds only while the prefab's own
				// parts are wired and is undone afterwards.
				Component c = shared[type] = go.AddComponent(type);
				prepare(c, name);
				Wire(c, go.transform, 1, depth);
			});
		return prefabs[name] = go;
	}

	// The parts of an object of its own (a prefab, an item of a list) are its own: what it shares is the scene's.
	static void Scoped(bool own, Action wire)
	{
		// A copy of the shared set, restored afterwards, so nothing the inner wiring registers
		// leaks to the scene.
		var scene = own ? new Dictionary<Type, Component>(shared) : null;
		wire();
		if (!own) return;
		shared.Clear();
		foreach (var kv in scene) shared[kv.Key] = kv.Value;
	}

	static void Wire(object o, Transform parent, int depth, int maxDepth)
	{
		var fields = new List<FieldInfo>();
		// Base types are walked while they are game or UI types, and the walk stops at Unity's own
		// bases. Fields are kept only if Unity would save them, and multi-dimensional arrays are
		// left out.
		for (Type t = o.GetType(); t != null && (IsGame(t) || t.Namespace == "UnityEngine.UI"); t = t.BaseType)
			fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsNotSerialized && !f.IsInitOnly
				&& (f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.Name != "m_Group" && !(f.FieldType.IsArray && f.FieldType.GetArrayRank() > 1)));
		var many = fields.GroupBy(f => f.FieldType).Where(g => g.Count() > 1).Select(g => g.Key).ToHashSet(); // several of a type on one script: each its own
		foreach (FieldInfo f in fields)
		{
			Type ft = f.FieldType, item = ft.IsArray ? ft.GetElementType() : ft.IsGenericType ? ft.GetGenericArguments()[0] : null;
			object v = f.GetValue(o);
			// A null string becomes "", as Unity loads an unset string field.
			if (ft == typeof(string)) v ??= "";
			else if (item != null && typeof(IList).IsAssignableFrom(ft) && (v == null || ((IList)v).Count == 0) && (ft.IsArray || !typeof(Object).IsAssignableFrom(item)))
			{
				// With no items, lists stay as they are because the scene fills them at run time.
				if (items == 0) continue;
				Transform group = new GameObject(f.Name, typeof(RectTransform)).transform;
				group.SetParent(parent, false);
				object[] made = Enumerable.Range(0, items).Select(i => Make(item, f.Name + i, group, depth, maxDepth, true)).ToArray();
				// If the item type cannot be made, the field keeps its value.
				if (made[0] == null) continue;
				// An existing empty list is filled in place; an array gets a new one of the item
				// count.
				IList list = ft.IsArray ? Array.CreateInstance(item, items) : (IList)(v ?? Activator.CreateInstance(ft));
				for (int i = 0; i < items; i++)
					if (ft.IsArray) list[i] = made[i];
					else list.Add(made[i]);
				v = list;
			}
			else if (v == null || v is Object obj && obj == null) v = Make(ft, f.Name, parent, depth, maxDepth, many.Contains(ft));
			else if (depth < maxDepth && IsGame(ft) && !ft.IsEnum && !(v is Object)) Wire(v, parent, depth + 1, maxDepth); // a struct is boxed in v
			f.SetValue(o, v);
		}
	}

	static object Make(Type type, string name, Transform parent, int depth, int maxDepth, bool own = false, bool nest = true)
	{
		if (type == typeof(scrVolumeTracker) || typeof(scnBase).IsAssignableFrom(type) || typeof(LevelBase).IsAssignableFrom(type)) return null; // made at run time
		// A scene has one EventSystem, so the current one is reused.
		if (type == typeof(EventSystem) && EventSystem.current != null) return EventSystem.current;
		if (type == typeof(Font)) return new Font { name = name };
		if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
		if (type == typeof(Material)) return new Material(Shader.Find(name));
		// A GameObject field named for a prefab gets a prefab outside the scene, wired to the full
		// depth.
		if (type == typeof(GameObject) && (name.EndsWith("Prefab") || prefabType(name) != null)) return Prefab(name, prefabType(name), maxDepth);
		if (typeof(ScriptableObject).IsAssignableFrom(type)) return IsGame(type) && !type.IsAbstract ? ScriptableObject.CreateInstance(type) : null;
		if (IsGame(type) && type.IsClass && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
		{
			// The depth cap stops plain classes that hold their own type from recursing without
			// end.
			if (depth >= maxDepth) return null;
			object plain = Activator.CreateInstance(type);
			Wire(plain, parent, depth + 1, maxDepth);
			return plain;
		}
		bool asObject = type == typeof(GameObject);
		// Every new object already has a RectTransform, so GameObject and Transform map to it, and
		// the abstract Graphic becomes a concrete Text.
		type = asObject || type == typeof(Transform) ? typeof(RectTransform) : type == typeof(Graphic) ? typeof(Text) : type;
		if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
		// Widgets (Selectable, PropertyControl, pickers, BarBeatPosition) always get their own
		// object and are never shared.
		bool share = !own && IsGame(type) && !typeof(Selectable).IsAssignableFrom(type) && !typeof(PropertyControl).IsAssignableFrom(type) && !type.Name.EndsWith("Picker") && type != typeof(BarBeatPosition);
		// Inactive owners are included because objects wake only after they are wired.
		if (share && parent != null && parent.gameObject.GetComponentInParent(type, true) is Component above) return above; // the part it belongs to
		if (share && shared.TryGetValue(type, out Component one) && one != null) return one;
		for (int i = 0; nest && i < groups; i++) parent = Ui<RectTransform>("group", parent);
		var go = new GameObject(name, typeof(RectTransform));
		go.SetActive(false); // it wakes wired, as a scene's objects do
		go.transform.SetParent(parent, false);
		// The RectTransform is already on the new object, so it is taken rather than added.
		Component c = go.GetComponent(type) ?? go.AddComponent(type);
		if (share) shared[type] = c;
		// What the art adds: a rect shows an image, a button its label, a sprite its renderer; a camera script has its camera.
		if (type == typeof(RectTransform)) go.AddComponent<Image>();
		if (c is Selectable s) s.targetGraphic = go.GetComponent<Image>() ?? go.AddComponent<Image>();
		if (c is Button) Make(typeof(Text), "Text", go.transform, depth, maxDepth);
		if (c is AudioSource || c is RWSound) (go.GetComponent<AudioSource>() ?? go.AddComponent<AudioSource>()).clip = AudioClip.Create(name, 1, 1, 44100, false);
		if (typeof(InvisibleEntity).IsAssignableFrom(type) || type == typeof(ParticleSystem) || type == typeof(CustomAnimation)) { go.AddComponent<MeshRenderer>(); go.AddComponent<MeshFilter>(); }
		if (typeof(RhythmDoctor.Entity).IsAssignableFrom(type)) { go.AddComponent<tk2dSprite>(); go.AddComponent<tk2dSpriteAnimator>(); }
		if (typeof(RDCamera).IsAssignableFrom(type) || type == typeof(BlitterCamera)) go.AddComponent<Camera>();
		if (go.GetComponent<Renderer>() is Renderer r) r.sharedMaterial = new Material((Shader)null);
		// Trailing digits are trimmed, so list items such as "tabs0" to "tabs7" reach the prepare
		// hook under their field's name.
		prepare(c, name.TrimEnd("0123456789".ToCharArray()));
		// An object of its own wires its parts in its own scope, and what they register is dropped
		// afterwards.
		if (depth < maxDepth && (IsGame(type) || type.Namespace == "UnityEngine.UI")) Scoped(!share, () => Wire(c, go.transform, depth + 1, maxDepth));
		go.SetActive(true);
		return asObject ? go : c;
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

	/// <summary>
	/// The time is rounded to whole frames.
	/// </summary>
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
		// The condition is checked before each step. If it still fails after maxFrames, the
		// assertion fails the test.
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
		// made climbs to the topmost folder that does not exist yet, so disposing deletes only
		// what this call created. If every folder exists, made stays the file, and only the file
		// is deleted.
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
		// The timer's runner is private and static. A destroyed runner compares equal to null and
		// is skipped.
		if (typeof(BoothTimer).GetField("runner", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) is Component timer && timer != null)
			Object.DestroyImmediate(timer.gameObject);
	}
}

// The game's save data of the test run: a temporary folder of its own (never the player's), removed when the run ends; then
// the program starts.
static class TestDataFolder
{
	[ModuleInitializer]
	internal static void Init()
	{
		// A folder unique to this run, so runs never share save data.
		string folder = Path.Combine(Path.GetTempPath(), "rd-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("RHYTHMDOCTOR_DATA", folder);
		PlayerPrefs.HasKey(""); // the PlayerPrefs stand-in saves as the process ends (Unity does on quit): its handler first, then the folder goes
		AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(folder, true);
		// The program starts as the player host starts it (its first scene is an empty one), on a machine whose culture writes
		// decimal commas: the game's start-up sets the culture it writes and reads numbers in (level files, expressions).
		System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		PlayerLoopHost.LoadFirstScene("Start");
	}
}

