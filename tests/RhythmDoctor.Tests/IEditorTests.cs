using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RhythmDoctor.Tests;

// The editor scene (scnEditor) as its Unity scene wires it: each object field a script saves gets an object of its type, two
// groups below its owner (one shared object per game panel or manager; widgets are many), and the prefabs the editor
// instantiates are made the same way. Art stays blank.
static class EditorScene
{
	static readonly Dictionary<Type, Component> shared = new Dictionary<Type, Component>();
	static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
	static Transform prefabHolder;

	// The component of a prefab (by the field naming it), and what the scene puts beside an object (by its field's name)
	// where the game reaches it with GetComponent.
	static readonly Dictionary<string, Type> prefabTypes = Types("positionPrefab:BarBeatPosition propertiesList:VerticalLayoutGroup rowPrefab:PropertyControl_RowLegacy "
		+ "propertyPrefab:Property headerPrefab:SpriteHeader sliderDescriptionControlPrefab:Text bookmarkPrefab:tlBookmark "
		+ "selectLevelEventButtonPrefab:SelectLevelEventButton emptyInspectorPanel:RectTransform");
	static readonly Dictionary<string, Type> beside = Types("tabRT:Image tabPanel:Image grid:RawImage beatLines:RawImage roomButtons:Text "
		+ "scrollRect:tlHorizontalScrollRect text:Button units:Button slider:RDEventTrigger conditionsButton:RDEventTrigger labelButtons:RDColorHoverEventTrigger "
		+ "label:RDColorHoverEventTrigger tagInput:RDColorHoverEventTrigger barInput:RDColorHoverEventTrigger tickLabel:RDColorHoverEventTrigger "
		+ "bulkPanel:BulkSelectPanel eventListPanels:SelectLevelEventPanel toggleGroup:GridLayoutGroup");

	static Dictionary<string, Type> Types(string pairs) => pairs.Split(' ').Select(p => p.Split(':')).ToDictionary(p => p[0], p =>
		new[] { typeof(scnEditor), typeof(Image), typeof(RectTransform) }.Select(t => t.Assembly.GetTypes().FirstOrDefault(x => x.Name == p[1])).First(t => t != null));

	public static scnEditor Build()
	{
		shared.Clear();
		prefabs.Clear(); // made again for each scene: they point at its panels
		Transform root = new GameObject("scnEditor scene", typeof(RectTransform)).transform;
		root.gameObject.SetActive(false);
		var editor = (scnEditor)(shared[typeof(scnEditor)] = Add(typeof(scnEditor), "scnEditor", root));
		editor.tabSections = Enumerable.Range(0, 6).Select(i => (TabSection)Add(Game("TabSection_" + (Tab)i), ((Tab)i).ToString(), root)).ToList();
		foreach (TabSection t in editor.tabSections)
		{
			t.tab = (Tab)editor.tabSections.IndexOf(t);
			int pages = t is TabSection_Rows || t is TabSection_Sprites ? 4 : 1; // found by name
			for (int i = 0; i < pages; i++) Add(typeof(RectTransform), "LevelEventControls_" + t.tab + (pages > 1 ? i.ToString() : ""), root);
			Wire(t, t.transform, 0);
		}
		((TabSection_Rows)editor.tabSections[1]).rowHeaders = Enumerable.Range(0, 4).Select(i => ((Component)Make(typeof(RowHeader), "Row" + i, root, 1, false)).gameObject).ToList();
		Wire(editor, root, 0);
		foreach (FieldInfo f in typeof(RDConstants).GetFields().Where(f => f.FieldType == typeof(GameObject) || f.FieldType == typeof(Material)))
			f.SetValue(RDConstants.data, Make(f.FieldType, f.Name, null, 0));
		RDConstants.data.toolsSleepingFrames = Enumerable.Range(0, 3).Select(_ => Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero)).ToArray();
		// The event controls' prefabs, under Resources/ in the game.
		var cache = (IDictionary)typeof(Resources).GetField("cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		foreach (string c in "Action AddClassicBeat AddOneshotBeat Comment FreeTimeBeat Room RowAction SetRowXs ShowRooms Song Sprite Window".Split(' '))
			cache[("LevelEventControl_" + c, typeof(Object))] = cache[("LevelEventControl_" + c, typeof(GameObject))] = Prefab("LevelEventControl_" + c);
		RDInspectorPanelManager ipm = editor.inspectorPanelManager;
		for (int i = 0; i < 6; i++) ipm.eventListPanels[i].GetComponent<SelectLevelEventPanel>().willDisplayLevelEventsFromTab = (Tab)i; // one list a tab
		ipm.emptyPanel.SetParent(ipm.content, false); // the blank and bulk panels sit among the inspector panels
		ipm.bulkPanel.SetParent(ipm.content, false);
		foreach (Component popup in shared.Values.Where(c => c.GetType().Name.EndsWith("Popup"))) popup.gameObject.SetActive(false); // hidden until opened
		// The inspector panels built by hand (with fields of their own); the manager makes the others.
		foreach (Type panel in typeof(InspectorPanel).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(InspectorPanel))
			&& t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Any(f => typeof(Component).IsAssignableFrom(f.FieldType))))
		{
			var made = (Component)Make(panel, panel.Name, root, 0);
			made.transform.SetParent(ipm.content, false);
			Object.Instantiate(ipm.positionPrefab, made.transform).name = "position"; // found by name
		}
		root.gameObject.SetActive(true);
		return editor;
	}

	static Component Add(Type type, string name, Transform parent)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		return go.AddComponent(type);
	}

	static Transform Nest(Transform parent) => Add(typeof(RectTransform), "group", Add(typeof(RectTransform), "group", parent).transform).transform;

	static bool IsGame(Type t) => t.Assembly == typeof(scnEditor).Assembly;
	static Type Game(string name) => typeof(scnEditor).Assembly.GetType("RDLevelEditor." + name, false, true);

	static void Wire(object o, Transform parent, int depth)
	{
		for (Type t = o.GetType(); t != null && (IsGame(t) || t.Namespace == "UnityEngine.UI"); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || f.Name == "m_Group") continue;
				object v = f.GetValue(o);
				Type item = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : null;
				if (v == null || v is Object obj && obj == null)
					f.SetValue(o, Make(f.FieldType, f.Name, parent, depth));
				else if (v is IList list && list.Count == 0 && item != null && Make(item, f.Name, parent, depth) is object first)
				{
					var made = new[] { first }.Concat(Enumerable.Range(1, 11).Select(i => Make(item, f.Name + i, parent, depth))).ToArray();
					if (v is Array) { var a = Array.CreateInstance(item, 12); made.CopyTo(a, 0); f.SetValue(o, a); }
					else foreach (object m in made) list.Add(m);
				}
			}
	}

	static object Make(Type type, string name, Transform parent, int depth, bool share = true)
	{
		bool asObject = type == typeof(GameObject);
		if (asObject && (name.EndsWith("Prefab") || prefabTypes.ContainsKey(name))) return Prefab(name);
		if (type == typeof(Material)) return new Material(Shader.Find(name));
		if (typeof(ScriptableObject).IsAssignableFrom(type) && IsGame(type)) return ScriptableObject.CreateInstance(type);
		type = asObject ? typeof(RectTransform) : type == typeof(Graphic) ? typeof(Text) : type;
		if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || typeof(scnBase).IsAssignableFrom(type)) return null;
		share &= IsGame(type) && !typeof(Selectable).IsAssignableFrom(type) && !typeof(PropertyControl).IsAssignableFrom(type) && !type.Name.EndsWith("Picker") && type != typeof(BarBeatPosition);
		if (share && shared.TryGetValue(type, out Component one)) return one;
		Component c = Add(type, name, Nest(parent));
		if (beside.TryGetValue(name.TrimEnd("0123456789".ToCharArray()), out Type with) && c.gameObject.AddComponent(with) is var b && IsGame(with)) Wire(b, b.transform, depth + 1);
		if (c is Selectable s) s.targetGraphic = c.gameObject.AddComponent<Image>(); // a button shows an image, a bare rect is one
		if (c is Button) Add(typeof(Text), "Text", c.transform);
		if (type == typeof(RectTransform)) c.gameObject.AddComponent<Image>();
		if (c is Button && name == "tickLabel") c.gameObject.AddComponent<Text>();
		if (share) shared[type] = c;
		if (depth < 5 && (type.Namespace == "RDLevelEditor" || typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(type) || IsGame(type) && depth == 0)) Wire(c, c.transform, depth + 1);
		return asObject ? c.gameObject : c;
	}

	// A prefab: an object outside the scene, made as the scene's own.
	static GameObject Prefab(string name)
	{
		if (prefabs.TryGetValue(name, out GameObject p)) return p;
		if (prefabs.Count == 0)
		{
			if (prefabHolder != null) Object.DestroyImmediate(prefabHolder.gameObject);
			prefabHolder = new GameObject("prefabs").transform;
			prefabHolder.gameObject.SetActive(false);
			Object.DontDestroyOnLoad(prefabHolder.gameObject);
		}
		Type type = prefabTypes.GetValueOrDefault(name) ?? (name.StartsWith("LevelEventControl_")
			? Game(name) ?? (name.EndsWith("Comment") ? typeof(LevelEventControl_Action) : typeof(LevelEventControl_AddClassicBeat))
			: Game("PropertyControl_" + name.Replace("ControlPrefab", "")));
		var go = new GameObject(name, typeof(RectTransform), typeof(Image));
		go.transform.SetParent(prefabHolder, false);
		if (type != null && type != typeof(RectTransform))
		{
			var saved = shared.ToList();
			Component c = go.AddComponent(type);
			if (c is PropertyControl_Toggle toggle) toggle.toggle = go.AddComponent<Toggle>(); // on the root, where the toggle group finds it
			Wire(c, go.transform, 2);
			shared.Clear();
			foreach (var kv in saved) shared[kv.Key] = kv.Value;
		}
		if (name == "rowPrefab") Add(typeof(Text), "noRowsDescription", go.transform); // found by name
		return prefabs[name] = go;
	}
}

// An editor test: the editor entered as the player does (Awake, Start, the fade-in), with the documents folder, the file
// dialog's answer (RD_FILE_DIALOG_PATH) and the level files in a temp folder.
public abstract class EditorTest : SceneTest, IDisposable
{
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "rd-editor-" + Guid.NewGuid().ToString("N"));
	readonly string home = Environment.GetEnvironmentVariable("HOME");
	protected scnEditor editor;

	protected EditorTest()
	{
		Directory.CreateDirectory(Path.Combine(dir, "Documents", "Rhythm Doctor"));
		Environment.SetEnvironmentVariable("HOME", dir);
		Dialog(null);
		Persistence.SetAcceptedAgreement(true);
		Persistence.SetUndoEnabled(true);
		scnEditor.customLevelPath = null;
		SceneManager.sceneLoaded += DropPreview;
	}

	// The game preview (scnGame, loaded beside the editor; job I17) is a scene not built here: its unwired script is taken
	// out as it loads, and the editor goes on as before the preview is ready.
	static void DropPreview(Scene scene, LoadSceneMode mode)
	{
		if (scene.name == "scnGame") foreach (GameObject root in scene.GetRootGameObjects()) Object.DestroyImmediate(root);
	}

	public void Dispose()
	{
		SceneManager.sceneLoaded -= DropPreview;
		Environment.SetEnvironmentVariable("HOME", home);
		Dialog(null);
		Directory.Delete(dir, true);
	}

	protected void Enter()
	{
		editor = EditorScene.Build();
		Frames(12, 0.1f);
	}

	protected static void Frames(int count, float seconds = Frame)
	{
		for (int i = 0; i < count; i++) PlayerLoopHost.Step(seconds);
	}

	protected static void Dialog(string path) => Environment.SetEnvironmentVariable("RD_FILE_DIALOG_PATH", path);

	protected static void Press(params KeyCode[] keys)
	{
		foreach (KeyCode k in keys) Input.SetKey(k, true);
		Frames(1);
		foreach (KeyCode k in keys) Input.SetKey(k, false);
		Frames(3);
	}

	// A level of one classic row and these events (written with ' for ").
	protected string Level(string name, string events = Beats)
	{
		string path = Path.Combine(dir, name);
		File.WriteAllText(path, ("{ 'settings': { 'version': 67, 'rankMaxMistakes': [20, 15, 10, 5], 'rankDescription': ['', '', '', '', '', ''] }, 'rows': [ "
			+ "{ 'character': 'Samurai', 'rowType': 'Classic', 'row': 0, 'rooms': [0], 'player': 'P1' } ], 'events': [ " + events + " ] }").Replace('\'', '"'));
		return path;
	}

	protected const string Beats = "{ 'bar': 1, 'beat': 1, 'y': 0, 'type': 'PlaySong', 'song': { 'filename': 'sndOrientalTechno' }, 'bpm': 100 }, "
		+ "{ 'bar': 2, 'beat': 1, 'y': 0, 'type': 'AddClassicBeat', 'row': 0, 'tick': 1, 'hold': 1 }, { 'bar': 3, 'beat': 2, 'y': 0, 'type': 'AddClassicBeat', 'row': 0, 'tick': 0.5, 'hold': 1 }, "
		+ "{ 'bar': 4, 'beat': 1, 'y': 1, 'type': 'MoveCamera', 'zoom': 150, 'duration': 2 }";
	protected const string BeatsList = "PlaySong 1 1|AddClassicBeat 2 1|AddClassicBeat 3 2|MoveCamera 4 1";

	// Enters the editor and opens a level of these events with Ctrl+O.
	protected void Open(string events = Beats)
	{
		Enter();
		Dialog(Level("a.rdlevel", events));
		Press(KeyCode.LeftControl, KeyCode.O);
	}

	// A click on the timeline at a column, on a row (0 = the first) or on the bar numbers above them (-1).
	protected void Click(int column, int row, UnityEngine.EventSystems.PointerEventData.InputButton button = 0)
	{
		Timeline t = editor.timelineScript;
		var trigger = t.GetComponent<TimelineEventTrigger>() ?? t.gameObject.AddComponent<TimelineEventTrigger>();
		float x = (column + 0.25f) * t.cellWidth + t.leftPosition + t.scrollviewContent.localPosition.x + editor.bottomPanel.offsetMin.x;
		float y = Timeline.DefaultCellHeight * t.rowCellCount + t.rectTransform.offsetMin.y + t.scrollViewVertContent.offsetMax.y - (row + 0.5f) * t.cellHeight;
		Input.SetMousePosition(new Vector3(x, y) * editor.scaleFactor);
		trigger.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(editor.eventSystem) { button = button });
	}

	protected LevelEventControl_Base Control(LevelEventType type, int bar) => editor.eventControls.First(c => c.levelEvent.type == type && c.bar == bar);

	// The events in the editor, or in a level file, in time order.
	protected string Events() => List(editor.eventControls.Select(c => c.levelEvent).OrderBy(e => e.sortOrder));
	protected static string Events(string path) => List(Saved(path).levelEvents.Where(e => e.type != LevelEventType.MakeRow));
	static string List(IEnumerable<LevelEvent_Base> events) => string.Join("|", events.Select(e => $"{e.type} {e.bar} {e.beat}"));

	protected static RDLevelData Saved(string path) => new RDLevelData(Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>, false);
}

// Jobs I1-I8: entering the editor, new, open (.rdlevel, .rdzip), open recent, open from a URL, save, save as, backup.
public class IEditorTests : EditorTest
{
	[Fact]
	public void EnteringTheEditorShowsTheDefaultLevelAndAsksForTheAgreement()
	{
		Persistence.SetAcceptedAgreement(false);
		Enter();
		Assert.Same(editor, scnEditor.instance);
		Assert.Equal("PlaySong 1 1|AddClassicBeat 1 1|SetTheme 1 1", Events());
		Assert.Equal((1, Tab.Song), (editor.rowsData.Count, editor.currentTab));
		Assert.True(SceneManager.GetSceneByName("scnGame").isLoaded); // the game preview beside it
		Assert.True(editor.copyrightPopup.activeSelf);
		editor.AcceptCopyrightAgreement();
		Assert.False(editor.copyrightPopup.activeSelf);
		Assert.True(Persistence.GetAcceptedAgreement());
	}

	[Fact]
	public void EditingALevelFromTheLevelListOpensIt()
	{
		scnEditor.customLevelPath = Level("main.rdlevel");
		Enter();
		Assert.Equal(BeatsList, Events());
		Assert.Equal(Path.Combine(dir, "main.rdlevel"), editor.openedFilePath);
		Assert.Empty(scnEditor.customLevelPath);
	}

	[Fact]
	public void NewLevelAsksAboutUnsavedChangesThenStartsFromTheTemplate()
	{
		Enter();
		File.Copy(Level("t.rdlevel"), Path.Combine(dir, "Documents", "Rhythm Doctor", "template.rdlevel"));
		editor.SelectEventControl(editor.eventControls[1]);
		Press(KeyCode.Delete);
		string path = Path.Combine(dir, "new.rdlevel");
		Dialog(path);
		Press(KeyCode.LeftControl, KeyCode.N);
		Assert.False(File.Exists(path));
		Assert.Equal(3, editor.dialog.buttons.Count(b => b.gameObject.activeSelf)); // save, discard, cancel
		editor.dialog.buttons[1].onClick.Invoke();
		Frames(30);
		Assert.Equal(BeatsList, Events(path));
		Assert.Equal(BeatsList, Events());
		Assert.Equal((path, path), (editor.openedFilePath, scnEditor.GetLastUsedFilePath()));
	}

	[Fact]
	public void OpenReadsTheLevelOrThePackageTheDialogAnswers()
	{
		Open();
		Assert.Equal(BeatsList, Events());
		Assert.Equal(Path.Combine(dir, "a.rdlevel"), scnEditor.GetLastUsedFilePath());

		Directory.CreateDirectory(Path.Combine(dir, "pack"));
		string rdzip = Path.Combine(dir, "pack.rdzip");
		ZipUtils.Zip(rdzip, new[] { Level("pack/main.rdlevel", "{ 'bar': 5, 'beat': 1, 'y': 0, 'type': 'FinishLevel' }") });
		Dialog(rdzip);
		Press(KeyCode.LeftControl, KeyCode.O);
		Frames(15, 0.1f);
		Assert.Equal("FinishLevel 5 1", Events());
		Assert.Equal("main.rdlevel", Path.GetFileName(editor.openedFilePath));
		Assert.NotEqual(Path.Combine(dir, "pack"), Path.GetDirectoryName(editor.openedFilePath)); // unpacked elsewhere
	}

	[Fact]
	public void OpenRecentReopensTheLastLevelInTheNextSession()
	{
		Open();
		Enter();
		Assert.Equal(3, editor.eventControls.Count);
		Press(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.O);
		Assert.Equal(BeatsList, Events());
		Assert.Equal(Path.Combine(dir, "a.rdlevel"), editor.openedFilePath);
	}

	[Fact]
	public void OpeningFromAnUnreachableUrlReportsTheError()
	{
		Enter();
		Press(KeyCode.LeftControl, KeyCode.U);
		Assert.True(editor.insertUrlContainer.activeSelf);
		editor.urlInput.text = "https://example.invalid/level.rdzip";
		editor.OpenUrl();
		Assert.False(editor.downloadButton.interactable);
		Frames(30, 0.1f);
		Assert.Equal(RDString.Get("editor.Download.error"), editor.dialog.message.text);
		Assert.True(editor.downloadButton.interactable);
		Assert.Equal(3, editor.eventControls.Count);
	}

	[Fact]
	public void SaveWritesTheLevelAndSaveAsElsewhereCopiesItsFiles()
	{
		Open(Beats.Replace("sndOrientalTechno", "song.ogg"));
		File.WriteAllBytes(Path.Combine(dir, "song.ogg"), new byte[] { 1, 2, 3 });
		editor.SelectEventControl(Control(LevelEventType.MoveCamera, 4));
		Press(KeyCode.Delete);
		Press(KeyCode.LeftControl, KeyCode.S);
		string path = Path.Combine(dir, "a.rdlevel"), other = Path.Combine(dir, "other", "b.rdlevel");
		Assert.Equal("PlaySong 1 1|AddClassicBeat 2 1|AddClassicBeat 3 2", Events(path));

		Directory.CreateDirectory(Path.GetDirectoryName(other));
		Dialog(other);
		Press(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.S);
		editor.dialog.buttons[0].onClick.Invoke(); // copy the level's files too
		Frames(30);
		Assert.Equal(Events(path), Events(other));
		Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "other", "song.ogg")));
		Assert.Equal(other, editor.openedFilePath);
	}

	[Fact]
	public void ABackupIsWrittenBesideTheLevelEveryFiveMinutes()
	{
		Open();
		editor.SelectEventControl(editor.eventControls[0]);
		Press(KeyCode.Delete);
		string backup = Path.Combine(dir, "backup.rdlevel");
		Frames(1, 200f);
		Assert.False(File.Exists(backup));
		Frames(1, 101f);
		Assert.Equal("AddClassicBeat 2 1|AddClassicBeat 3 2|MoveCamera 4 1", Events(backup));
	}
}
