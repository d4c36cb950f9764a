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

// The editor scene (scnEditor) as its Unity scene wires it (TestScene: lists of twelve, two layout groups), with what the editor finds by name or
// beside an object, the prefabs it instantiates and the parts it holds that its fields do not name. Art stays blank.
static class EditorScene
{
	// The component of a prefab (by the field naming it), and what the scene puts beside an object (by its field's name)
	// where the game reaches it with GetComponent.
	static readonly Dictionary<string, Type> prefabTypes = Types("positionPrefab:BarBeatPosition propertiesList:VerticalLayoutGroup rowPrefab:PropertyControl_RowLegacy "
		+ "propertyPrefab:Property headerPrefab:SpriteHeader sliderDescriptionControlPrefab:Text bookmarkPrefab:tlBookmark "
		+ "selectLevelEventButtonPrefab:SelectLevelEventButton emptyInspectorPanel:RectTransform conditionalButtonPrefab:ConditionalButton buttonPrefab:CharacterButton");
	static readonly Dictionary<string, Type> beside = Types("tabRT:Image tabPanel:Image grid:RawImage beatLines:RawImage roomButtons:Text "
		+ "scrollRect:tlHorizontalScrollRect text:Button units:Button slider:RDEventTrigger conditionsButton:RDEventTrigger labelButtons:RDColorHoverEventTrigger "
		+ "label:RDColorHoverEventTrigger tagInput:RDColorHoverEventTrigger barInput:RDColorHoverEventTrigger tickLabel:RDColorHoverEventTrigger "
		+ "bulkPanel:BulkSelectPanel eventListPanels:SelectLevelEventPanel toggleGroup:GridLayoutGroup");

	static Dictionary<string, Type> Types(string pairs) => pairs.Split(' ').Select(p => p.Split(':')).ToDictionary(p => p[0], p =>
		new[] { typeof(scnEditor), typeof(Image), typeof(RectTransform) }.Select(t => t.Assembly.GetTypes().FirstOrDefault(x => x.Name == p[1])).First(t => t != null));

	static Type Game(string name) => typeof(scnEditor).Assembly.GetType("RDLevelEditor." + name, false, true);

	static Type PrefabType(string name) => prefabTypes.GetValueOrDefault(name) ?? (name.StartsWith("LevelEventControl_")
		? Game(name) ?? (name.EndsWith("Comment") ? typeof(LevelEventControl_Action) : typeof(LevelEventControl_AddClassicBeat))
		: Game("PropertyControl_" + name.Replace("ControlPrefab", "")));

	// What the scene puts on an object before it is wired: the part beside it; a toggle on the toggle prefab's root, where the
	// toggle group finds it; the row prefab's text, found by name.
	static void Prepare(Component c, string name)
	{
		if (beside.TryGetValue(name, out Type with) && c.gameObject.AddComponent(with) is var b && b.GetType().Assembly == typeof(scnEditor).Assembly) TestScene.Wire(b, 4);
		if (c is Button && name == "tickLabel") c.gameObject.AddComponent<Text>();
		if (c is PropertyControl_Toggle toggle) toggle.toggle = c.gameObject.AddComponent<Toggle>();
		if (name == "rowPrefab") TestScene.Ui<Text>("noRowsDescription", c.transform);
	}

	public static scnEditor Build()
	{
		TestScene.NewScene(PrefabType, Prepare, 12, 2);
		return TestScene.Build<scnEditor>(editor =>
		{
			Transform root = editor.transform;
			editor.tabSections = Enumerable.Range(0, 6).Select(i => (TabSection)TestScene.Part(Game("TabSection_" + (Tab)i), ((Tab)i).ToString(), root, 5, false)).ToList();
			foreach (TabSection t in editor.tabSections)
			{
				t.tab = (Tab)editor.tabSections.IndexOf(t);
				int pages = t is TabSection_Rows || t is TabSection_Sprites ? 4 : 1; // found by name
				for (int i = 0; i < pages; i++) TestScene.Ui<RectTransform>("LevelEventControls_" + t.tab + (pages > 1 ? i.ToString() : ""), root);
			}
			((TabSection_Rows)editor.tabSections[1]).rowHeaders = Enumerable.Range(0, 4).Select(i => TestScene.Part(typeof(RowHeader), "Row" + i, root, 2).gameObject).ToList();
			TestScene.Constants(root, 4);
			RDConstants.data.toolsSleepingFrames = Enumerable.Range(0, 3).Select(_ => Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero)).ToArray();
			// The event controls' prefabs, under Resources/ in the game.
			var cache = (IDictionary)typeof(Resources).GetField("cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			foreach (string c in "Action AddClassicBeat AddOneshotBeat Comment FreeTimeBeat Room RowAction SetRowXs ShowRooms Song Sprite Window".Split(' '))
				cache[("LevelEventControl_" + c, typeof(Object))] = cache[("LevelEventControl_" + c, typeof(GameObject))] = TestScene.Prefab("LevelEventControl_" + c, 4);
			RDInspectorPanelManager ipm = editor.inspectorPanelManager;
			for (int i = 0; i < 6; i++) ipm.eventListPanels[i].GetComponent<SelectLevelEventPanel>().willDisplayLevelEventsFromTab = (Tab)i; // one list a tab
			ipm.emptyPanel.SetParent(ipm.content, false); // the blank and bulk panels sit among the inspector panels
			ipm.bulkPanel.SetParent(ipm.content, false);
			foreach (Component popup in root.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.GetType().Name.EndsWith("Popup"))) popup.gameObject.SetActive(false); // hidden until opened
			// The inspector panels built by hand (with fields of their own); the manager makes the others.
			foreach (Type panel in typeof(InspectorPanel).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(InspectorPanel))
				&& t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Any(f => typeof(Component).IsAssignableFrom(f.FieldType))))
			{
				Component made = TestScene.Part(panel, panel.Name, root, 5, false);
				made.transform.SetParent(ipm.content, false);
				if (!(made is InspectorPanel_CharacterTemplateGenerator)) // a panel of an event has its position, found by name
					Object.Instantiate(ipm.positionPrefab, made.transform).name = "position";
				// The row and sprite panels' choices: a toggle a value, named by it.
				var choices = made switch
				{
					InspectorPanel_MakeRow row => new[] { (row.rowTypeToggleGroup, "Classic Oneshot"), (row.playerToggleGroup, "P1 P2 CPU"), (row.visibilityToggleGroup, "show hide") },
					InspectorPanel_MakeSprite sprite => new[] { (sprite.visibility, "show hide"), (sprite.previewToggle, "on off") },
					_ => new (ToggleGroup, string)[0]
				};
				foreach ((ToggleGroup group, string values) in choices)
					foreach (string value in values.Split(' ')) TestScene.Ui<Toggle>(value, group.transform).group = group;
			}
			// The level settings panel (the one "Level settings" shows): four mistake limits, six rank descriptions and the 21 colours of the palette.
			InspectorPanel_LevelSettings settings = editor.levelSettingsPanel;
			editor.rankSettingsPanel = settings.transform;
			InputField Field(int i) => (InputField)TestScene.Part(typeof(InputField), "field" + i, settings.transform, 2);
			(settings.maxMistakesList, settings.rankDescriptionList) = (Enumerable.Range(0, 4).Select(Field).ToList(), Enumerable.Range(0, 6).Select(Field).ToList());
			for (int i = 0; i < 21; i++) TestScene.Part(typeof(ColorPicker), "color" + i, settings.colorPaletteHolder, 2);
		}, 5);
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

	// The game preview (scnGame, loaded beside the editor) is a scene not built here: its unwired script is taken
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

	// The user picks an option of the open dialog; its fade-out then runs the callback.
	protected void Answer(int option)
	{
		Assert.True(editor.dialog.gameObject.activeSelf, "no dialog is shown");
		editor.dialog.buttons[option].onClick.Invoke();
		Frames(30);
	}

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

// Entering the editor, new, open (.rdlevel, .rdzip), open recent, open from a URL, save, save as, backup.
public class EditorTests : EditorTest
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
		Answer(1);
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

	// A level with image decorations (a PNG beside it) opens with the decorations' headers in the sprites tab, showing the image;
	// deleting the second decoration leaves the first one's events on it.
	[Fact]
	public void OpenShowsAnImageDecorationWithItsImage()
	{
		File.WriteAllBytes(Path.Combine(dir, "bird.png"), new Texture2D(16, 12).EncodeToPNG());
		string path = Level("a.rdlevel", Beats + ", { 'bar': 5, 'beat': 1, 'y': 0, 'type': 'Tint', 'target': 'bird' }");
		File.WriteAllText(path, File.ReadAllText(path).Replace("\"rows\"", "\"decorations\": [ { \"id\": \"bird\", \"row\": 0, \"rooms\": [0], \"filename\": \"bird.png\" }, "
			+ "{ \"id\": \"bird2\", \"row\": 1, \"rooms\": [0], \"filename\": \"bird.png\" } ], \"rows\""));
		Enter();
		Dialog(path);
		Press(KeyCode.LeftControl, KeyCode.O);
		Assert.Equal(BeatsList + "|Tint 5 1", Events());
		Assert.All(editor.spritesData, s => Assert.False(s.failedLoadingCustomCharacter));
		Press(KeyCode.Alpha5); // the sprites tab: a header a decoration, showing its image
		SpriteHeader header = ((TabSection_Sprites)editor.tabSections[4]).spriteHeaders[0].GetComponent<SpriteHeader>();
		Assert.True(header.spriteImage.enabled);
		Assert.Equal((16, 12), (header.spriteImage.texture.width, header.spriteImage.texture.height));

		SpriteHeader.ShowPanel("bird2");
		editor.DeleteSpriteClick();
		Assert.Equal("bird", Assert.Single(editor.spritesData).spriteId);
		Assert.Equal(0, Control(LevelEventType.Tint, 5).levelEvent.row);
	}

	// A level that fails to read leaves the editor with no file: saving asks where, and the file stays as it was.
	[Fact]
	public void OpeningABrokenLevelLeavesItsFileAsItWas()
	{
		Enter();
		string path = Path.Combine(dir, "broken.rdlevel");
		File.WriteAllText(path, "{ \"settings\": ");
		Dialog(path);
		Press(KeyCode.LeftControl, KeyCode.O);
		Answer(0); // the error dialog
		Dialog(null);
		Press(KeyCode.LeftControl, KeyCode.S);
		Assert.Equal("{ \"settings\": ", File.ReadAllText(path));
		Assert.Null(editor.openedFilePath);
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
		Answer(0); // copy the level's files too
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
