/*
 * Plays Ink dialogue in an on-screen panel that can switch between a dialogue look and a
 * notification look, and lets the Ink script drive game objects, the camera, sound and level
 * events. A public Run* call stops any dialogue in progress, loads a compiled or source story,
 * picks a knot and starts a coroutine. Inside that coroutine, RefreshView pulls lines from the
 * story, drops lines meant for other platforms and hands each line to Say. Say reveals the line
 * character by character, with per-character timing, markup effects, speech blips and input waits.
 * When the story offers choices, Update handles navigation; otherwise DialogueEnded hides the
 * panel, applies any play style set by the chained Freeze/…OnEnd calls and invokes the completion
 * callback. External functions bound to each story share the shouldWait/waitTime/isNotification
 * fields that RefreshView reads between lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DG.Tweening;
using Ink.Runtime;
using RDTools;
using Rewired;
using SA.GoogleDoc;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Path = System.IO.Path;
using Random = System.Random;
using String = System.String;

public class RDInk : RDBase
{
	/// <summary>
	/// Completion callback stored by the Run* entry points; DialogueEnded invokes it once when the
	/// dialogue finishes or is stopped.
	/// </summary>
	public delegate void RDInkCallback();

	public enum PanelSide
	{
		Bottom,
		Top
	}

	public enum PortraitSide
	{
		Left,
		Right
	}

	/// <summary>
	/// One markup span found by Say. start and end are indices into the line after every angle tag
	/// and bracket token is stripped out, not into the raw line.
	/// </summary>
	private class TagInfo
	{
		public int start;

		public int length;

		public string name;

		public string value;

		public int tagLength;

		/// <summary>
		/// Links an opening tag to its closing tag. After pairing, the opener's length spans up to
		/// the closer, and the closer is removed from the tag list.
		/// </summary>
		public TagInfo otherEnd;

		/// <summary>
		/// Exclusive end, so a character at index j is inside the span when start &lt;= j &lt; end.
		/// </summary>
		public int end => start + length;
	}

	/// <summary>
	/// A bracketed token such as [smallPause], [3] or [0], recorded at its position in the stripped
	/// line so Say can act on it when the reveal reaches that index.
	/// </summary>
	private struct InlineAction
	{
		public string action;

		public int position;
	}

	/// <summary>
	/// After RestartChoices this holds firstChoice at index 0, followed by clones; the clones are
	/// destroyed on the next restart, and the template is kept.
	/// </summary>
	private List<RDChoiceControl> mChoices = new List<RDChoiceControl>();

	private RDInkCallback onComplete;

	public Story story;

	[NonSerialized]
	public string file;

	[NonSerialized]
	public bool isEditorTutorial;

	[NonSerialized]
	public bool activeDialoguePresent;

	[NonSerialized]
	public bool isPlaying;

	[NonSerialized]
	public string currentKnot;

	[NonSerialized]
	public bool visible;

	[NonSerialized]
	public bool startingFromPlayerAction;

	[NonSerialized]
	public RDInkType type;

	public const int defaultPortraitWidth = 25;

	public const int defaultPortraitHeight = 30;

	public const int defaultPortraitScale = 2;

	[NonSerialized]
	public float anchorY;

	/// <summary>
	/// -1 means no room is set: LateUpdate then does no repositioning, and UpdatePanelPosition
	/// measures from 0 instead of from a room's render quad.
	/// </summary>
	[NonSerialized]
	public int room = -1;

	[NonSerialized]
	public bool weightlifterInGameDialogue = false;

	/// <summary>
	/// These defaults match the values that Say resets the speech sound settings to whenever the
	/// reveal moves to a new character index.
	/// </summary>
	public const float defaultSoundVolume = 1f;

	public const float defaultSoundBasePitch = 1f;

	public const float defaultSoundPitchRange = 0.03f;

	public const float defaultSoundHighFreqCutoff = 0f;

	public const float defaultSoundLowFreqCutoff = 0f;

	public const float defaultSoundDistortion = 0f;

	private const string DialoguesBasePath = "Dialogues/Auto/";

	private const float DelayForInterruptingText = 0.15f;

	private const float DelayForInterruptingTextPassive = 0.5f;

	private const float DefaultTextSpeedup = 4f;

	/// <summary>
	/// Base seconds per revealed character. Reset from DefaultTimePerChar on each run, divided by
	/// the setSpeed external function, and read when Say builds its per-character timing table.
	/// </summary>
	private float timePerChar = 0.05f;

	/// <summary>
	/// Effective speed for the current character. Say resets it to the speaker's base speed and
	/// lets speed tags override it; the passive end-of-line wait also reads it.
	/// </summary>
	private float speedMultiplier = 1f;

	private float letterShakeRadius = 1f;

	private float letterWaveFrequency = 1f;

	private float letterWaveHeight = 1f;

	private float letterSwirlFrequency = 1f;

	private float letterSwirlRadius = 1f;

	/// <summary>
	/// Bar index on which FastForward last added time, so repeated calls during the same scrubbed
	/// bar add time only once.
	/// </summary>
	private int lastBarScrubbed = -1;

	public Coroutine currentCoroutine;

	private Color colorToShow;

	private PortraitSide portraitSide;

	public Canvas canvas;

	[NonSerialized]
	public Text currentDialogueText;

	[NonSerialized]
	public LetterMovementController dialogueMovement;

	public GameObject overlay;

	[Header("Notifications")]
	public GameObject notification_panelUI;

	public Image notification_downArrow;

	public Text notification_textUI;

	public Image notification_image;

	public GameObject notification_backgroundUI;

	[Header("Dialogue")]
	public GameObject dialogue_panelUI;

	public Text dialogueTextLatinPixel;

	public TMP_Text dialogueTextVector;

	public Image dialogue_downArrow;

	public Image portraitShadow;

	public CustomPortrait customPortrait;

	[Header("Character")]
	public Text characterName;

	public RectTransform characterNameBackground;

	public RectTransform characterNameContainer;

	public AudioSource speechSource;

	public AudioHighPassFilter speechHighPass;

	public AudioLowPassFilter speechLowPass;

	public AudioDistortionFilter speechDistortion;

	private AudioMixerGroup levelDialogueGroup;

	[Header("Choice panel")]
	public Button buttonPrefab;

	public RDChoiceControl firstChoice;

	public GameObject choicesUI;

	/// <summary>
	/// Play style applied to the conductor when the dialogue ends. None leaves the conductor alone;
	/// the Freeze/…OnEnd methods set other values.
	/// </summary>
	private PlayStyleChange exitPlayStyleCache;

	private bool isNotification;

	/// <summary>
	/// Compared with isNotification after each story.Continue so RefreshView can tell when an
	/// external function switched the panel kind in the middle of a dialogue.
	/// </summary>
	private bool lastDialogueWasNotification;

	private int currentChoice;

	/// <summary>
	/// Seconds to pause before the next line. Written by the wait, hidePanel and movement external
	/// functions (movement keeps the maximum) and also by numeric inline actions inside Say;
	/// RefreshView resets it to 0 once consumed.
	/// </summary>
	private float waitTime;

	/// <summary>
	/// Set by wait, hidePanel and waitForAnimations while story.Continue evaluates a line;
	/// RefreshView clears it and waits waitTime before the following line.
	/// </summary>
	private bool shouldWait;

	/// <summary>
	/// Set by setWordByWord and cleared at the end of Say. While it is set, each revealed space
	/// adds a 1 second pause.
	/// </summary>
	private bool isWordByWord;

	/// <summary>
	/// Static list of abbreviations from every language; a period that follows one of them gets no
	/// punctuation delay. Built once, in Awake.
	/// </summary>
	private static ImmutableArray<string> delayExceptions = ImmutableArray<string>.Empty;

	private static readonly int UnderlayOffsetX = Shader.PropertyToID("_UnderlayOffsetX");

	private static readonly int UnderlayOffsetY = Shader.PropertyToID("_UnderlayOffsetY");

	/// <summary>
	/// True for the first line after the panel appears. Say reads it to choose the narration
	/// interrupt flag, then clears it.
	/// </summary>
	private bool isFirstPanel;

	/// <summary>
	/// Set by a sticky tag during the reveal. DialogueEnded keeps the panel visible once, then
	/// clears it.
	/// </summary>
	public bool stickyPanel;

	private TextAnchor textAlignment;

	private float soundTriggerTimer;

	private float soundTriggerCooldown;

	private float soundVolume;

	private float soundBasePitch;

	private float soundPitchRange;

	private float soundHighFreqCutoff;

	private float soundLowFreqCutoff;

	private float soundDistortion;

	private Tween textShakeTween;

	private string lastNarrationChar;

	/// <summary>
	/// Scaled time banked by the reveal. Character thresholds are subtracted from it, so leftover
	/// time and FastForward additions carry over into the next character or line.
	/// </summary>
	private float playbackTime;

	/// <summary>
	/// Frame on which the player last advanced a line. Say ignores a press on that same frame as
	/// fast-forward, so one press does not both advance and speed up the next line.
	/// </summary>
	private int finishedDialogueFrame;

	/// <summary>
	/// Extra delay per punctuation character, loaded once from the punctuationMarks resource by the
	/// first Awake.
	/// </summary>
	public static Dictionary<char, float> punctuationDelay;

	private const float HidePanelDuration = 0.15f;

	/// <summary>
	/// Lines containing this word are skipped by RefreshView after any pending wait, so an Ink line
	/// can exist only to trigger external functions.
	/// </summary>
	private const string ActionToken = "DOTHIS";

	private const string PeriodToken = ".";

	private const string EllipsisToken = "...";

	/// <summary>
	/// Platform tokens. A line tagged with one of them shows only on the matching platform; the
	/// "[!X]" form (built with Insert) hides the line on that platform.
	/// </summary>
	private const string SwitchToken = "[NX]";

	private const string XboxToken = "[XBOX]";

	private const string GamepadToken = "[GAMEPAD]";

	private const string DesktopToken = "[DESKTOP]";

	private const string MobileToken = "[MOBILE]";

	private const string BoothToken = "[BOOTH]";

	private const string CustomButtonToken = "[CUSTOMBUTTON]";

	private const string OnePlayerModeToken = "[1P]";

	private const string TwoPlayerModeToken = "[2P]";

	/// <summary>
	/// The notification panel has its own continue arrow; isNotification picks which arrow and
	/// panel every other method acts on.
	/// </summary>
	public Image downArrow
	{
		get
		{
			if (!isNotification)
			{
				return dialogue_downArrow;
			}
			return notification_downArrow;
		}
	}

	public GameObject panelUI
	{
		get
		{
			if (!isNotification)
			{
				return dialogue_panelUI;
			}
			return notification_panelUI;
		}
	}

	public static RDInk mainDialogue => scrGameManager.instance.inkDialogue;

	/// <summary>
	/// Per-character base time: the Active or Passive setting times the CJK multiplier. For
	/// example, a base of 0.04 with a multiplier of 1.5 gives 0.06 s per character.
	/// </summary>
	private float DefaultTimePerChar => ((!RDString.isCJK) ? 1f : gc.ink_baseTime_CJK_multiplier) * ((type == RDInkType.Active) ? gc.ink_baseTimePerCharacterActive : gc.ink_baseTimePerCharacterPassive);

	/// <summary>
	/// Dialogue time stops while paused and follows the game speed, so every wait built on it
	/// scales the same way.
	/// </summary>
	public static float deltaTimeForDialogues => RDTime.deltaTimeIndependentPauseAffected * RDTime.speed;

	/// <summary>
	/// Depends on SetActiveText having enabled exactly one of the two text objects; dialogue and
	/// dialogueText both route through it.
	/// </summary>
	private bool usingPixelText => dialogueTextLatinPixel.gameObject.activeSelf;

	private GameObject dialogue
	{
		get
		{
			if (!usingPixelText)
			{
				return dialogueTextVector.gameObject;
			}
			return dialogueTextLatinPixel.gameObject;
		}
	}

	public string dialogueText
	{
		get
		{
			if (!usingPixelText)
			{
				return dialogueTextVector.text;
			}
			return dialogueTextLatinPixel.text;
		}
		set
		{
			if (usingPixelText)
			{
				dialogueTextLatinPixel.text = value;
			}
			else
			{
				dialogueTextVector.text = value;
			}
		}
	}

	/// <summary>
	/// Both static caches are filled by the first instance to wake and then shared by all
	/// instances.
	/// </summary>
	private void Awake()
	{
		levelDialogueGroup = RDUtils.GetMixerGroup("LevelDialogueBoxes");
		if (punctuationDelay == null)
		{
			Dictionary<string, object> dictionary = Json.Deserialize(Resources.Load<TextAsset>("punctuationMarks").text) as Dictionary<string, object>;
			punctuationDelay = new Dictionary<char, float>();
			foreach (KeyValuePair<string, object> item in dictionary)
			{
				// Only the first character of each JSON key is used; two keys with the same first
				// character would make Add throw.
				char key = item.Key[0];
				float value = Convert.ToSingle(item.Value);
				punctuationDelay.Add(key, value);
			}
		}
		// The check is for an empty array, so the list is rebuilt on each Awake if every language
		// yields no exceptions.
		if (delayExceptions.Length == 0)
		{
			delayExceptions = (from langCode in RDUtils.GetValues<LangCode>()
				from s in GetDelayExceptions(langCode)
				select s).ToImmutableArray();
		}
	}

	/// <summary>
	/// Splits the localized comma list, trims each entry and drops empty ones: " ab, ,cd " yields
	/// "ab" and "cd".
	/// </summary>
	private IEnumerable<string> GetDelayExceptions(LangCode langCode)
	{
		return from s in Localization.GetLocalizedString("dialogue.punctuationDelayExceptions", LangSection.Other, langCode).Split(',')
			select s.Trim() into s
			where s != ""
			select s;
	}

	/// <summary>
	/// Choice navigation runs only while the choice panel is shown and the game is not paused. Up
	/// and down wrap: with 3 choices, up from 0 goes to 2, and down from 2 goes to 0.
	/// </summary>
	private void Update()
	{
		if (!(game != null) || !game.paused)
		{
			if (choicesUI.activeSelf)
			{
				if (RDInput.downPress)
				{
					SetCurrentChoice((currentChoice + 1) % mChoices.Count);
				}
				else if (RDInput.upPress)
				{
					SetCurrentChoice(((currentChoice != 0) ? currentChoice : mChoices.Count) - 1);
				}
				else if (RDInput.anyPlayerPress)
				{
					scrConductor.PlayImmediately("sndMenuButtonPush", 1f, levelDialogueGroup);
					// Selects by the Ink index stored on the control, then restarts RefreshView,
					// which continues the story from the chosen branch.
					story.ChooseChoiceIndex(mChoices[currentChoice].choice.index);
					choicesUI.SetActive(false);
					currentCoroutine = StartCoroutine(RefreshView());
				}
			}
			// Counts down the speech-blip cooldown that Say sets after each blip; it does not
			// count while the game is paused.
			if (soundTriggerTimer > 0f)
			{
				soundTriggerTimer -= Time.unscaledDeltaTime;
			}
		}
	}

	/// <summary>
	/// Runs after other updates so the panel follows the room's render quad every frame while a
	/// room is set.
	/// </summary>
	private void LateUpdate()
	{
		if (room > -1)
		{
			UpdatePanelPosition();
		}
	}

	/// <summary>
	/// Stop first ends any running dialogue, which fires that dialogue's callback. StartCoroutine
	/// runs RunInternal's setup right away, so Freeze or …OnEnd chained on the returned object
	/// takes effect after the reset; calling Freeze before Run needs keepExitPlayStyle.
	/// </summary>
	public RDInk Run(string filename, string knotName, RDInkCallback onComplete = null, Dictionary<string, object> dictionary = null, bool keepExitPlayStyle = false)
	{
		Stop();
		if (!keepExitPlayStyle)
		{
			exitPlayStyleCache = PlayStyleChange.None;
		}
		currentCoroutine = StartCoroutine(RunInternal(filename, knotName, onComplete, dictionary, showAsNotification: false, keepExitPlayStyle));
		return this;
	}

	/// <summary>
	/// Plays a knot from the story that is already loaded, without loading a file.
	/// </summary>
	public RDInk Run(string knotName, RDInkCallback onComplete = null, Dictionary<string, object> dictionary = null, bool keepExitPlayStyle = false)
	{
		Debug.Log("calling " + knotName);
		Stop();
		if (!keepExitPlayStyle)
		{
			exitPlayStyleCache = PlayStyleChange.None;
		}
		currentCoroutine = StartCoroutine(RunInternal(null, knotName, onComplete, dictionary, showAsNotification: false, keepExitPlayStyle));
		return this;
	}

	/// <summary>
	/// Defers both the stop and the start until the given beat, so a dialogue playing now keeps
	/// running until then.
	/// </summary>
	public RDInk RunOnBeat(string knotName, RDInkCallback onComplete, float beatnumber, bool keepExitPlayStyle = false)
	{
		scrExecuteOnCertainBeat.Add(delegate
		{
			Stop();
			currentCoroutine = StartCoroutine(RunInternal(null, knotName, onComplete, null, showAsNotification: false, keepExitPlayStyle));
		}, beatnumber);
		return this;
	}

	/// <summary>
	/// Runs the dialogue inside the caller's coroutine instead of starting its own, so
	/// currentCoroutine stays null and the caller resumes when the dialogue's enumerator finishes.
	/// </summary>
	public IEnumerator RunAndWait(string filename, string knotName, RDInkCallback onComplete = null, Dictionary<string, object> dictionary = null, PanelSide panelSide = PanelSide.Bottom)
	{
		Stop();
		yield return RunInternal(filename, knotName, onComplete, dictionary, showAsNotification: false, keepExitPlayStyle: false);
	}

	public RDInk RunNotification(string filename, string knotName, RDInkCallback onComplete = null, Dictionary<string, object> dictionary = null)
	{
		Stop();
		currentCoroutine = StartCoroutine(RunInternal(filename, knotName, onComplete, dictionary, showAsNotification: true, keepExitPlayStyle: false));
		return this;
	}

	/// <summary>
	/// Shows raw text with no Ink story: StartCustomDialogue shows each newline-separated line as
	/// its own panel.
	/// </summary>
	public RDInk RunFromText(string dialogue, PanelSide panelSide = PanelSide.Bottom, PortraitSide portraitSide = PortraitSide.Left, bool keepExitPlayStyle = false)
	{
		Stop();
		SetPanelSide(panelSide);
		SetPortraitSide(portraitSide);
		if (!keepExitPlayStyle)
		{
			exitPlayStyleCache = PlayStyleChange.None;
		}
		currentCoroutine = StartCoroutine(StartCustomDialogue(dialogue));
		return this;
	}

	/// <summary>
	/// Wraps the text in a Passive knot named Dialogue that follows the shared RDFunctions Ink
	/// source, then compiles it at runtime. Stop is called after compiling, so a compile failure
	/// leaves any current dialogue running.
	/// </summary>
	public void RunInlineInk(string text)
	{
		var input = Resources.Load<TextAsset>("Dialogues/Auto/RDFunctions");
		var inkText = string.Format("{0}\nVAR type = \"Passive\"\n=== Dialogue === \n{1}\n-> END", input, text);
		Debug.Log("dialogue:\n" + inkText);
		story = RDPluginsUtils.CompileInk(inkText);
		if (story == null)
		{
			Debug.Log("story wasn't compiled properly");
			return;
		}
		exitPlayStyleCache = PlayStyleChange.None;
		Stop();
		this.BindExternalFunctions();
		currentCoroutine = StartCoroutine(RunInternal(null, "Dialogue", delegate
		{
			Debug.Log("we finished!");
		}, null, showAsNotification: false, keepExitPlayStyle: false));
	}

	/// <summary>
	/// Does nothing when no dialogue coroutine is active. Otherwise DialogueEnded hides the panel
	/// (instantly if asked) and invokes the callback.
	/// </summary>
	public void Stop(bool instant = false)
	{
		if (currentCoroutine != null)
		{
			StopCoroutine(currentCoroutine);
			currentCoroutine = null;
			DialogueEnded(instant);
		}
	}

	/// <summary>
	/// Picks a story source in this order: the custom dialogue folder, then an external .ink whose
	/// fetch timestamp is newer than the bundled one, then the bundled JSON in Resources. Files are
	/// named {filename}_{language}, such as "intro_English". Loading the same filename twice in a
	/// row is skipped.
	/// </summary>
	public void Load(string filename)
	{
		if (file == filename)
		{
			printem(filename + " was already loaded, skipping.");
			return;
		}
		file = filename;
		printem("Loading " + file);
		string a = $"{filename}_{RDString.language}";
		string customDialogueFolder = Persistence.GetCustomDialogueFolder();
		string path = Path.Combine(Reader.externalDialoguesDataPath, "LastInkFetch.txt");
		string path2 = Path.Combine(Reader.externalDialoguesDataPath, a + ".ink");
		bool flag = false;
		// A non-empty custom folder is used without checking that the file exists in it.
		if (!String.IsNullOrEmpty(customDialogueFolder))
		{
			printe("A");
			string path3 = Path.Combine(customDialogueFolder, a + ".ink");
			LoadFromExternalFile(path3);
			flag = true;
		}
		else if (File.Exists(path) && File.Exists(path2))
		{
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension("LastInkFetch.txt");
			string text = Resources.Load<TextAsset>("Dialogues/Auto/" + fileNameWithoutExtension).text;
			// Compares the external fetch timestamp file with the bundled copy of the same file;
			// external dialogue is used only when its timestamp is more recent.
			if (Reader.IsTimestampMoreRecent(File.ReadAllText(Path.Combine(Reader.externalDialoguesDataPath, "LastInkFetch.txt")), text))
			{
				Debug.Log("found newer external dialogue! " + path2);
				flag = true;
				LoadFromExternalFile(path2);
			}
		}
		if (!flag)
		{
			string path4 = "Dialogues/Auto/" + a;
			TextAsset textAsset = Resources.Load<TextAsset>(path4);
			if (textAsset == null || textAsset.text == "")
			{
				Debug.LogError("Ink JSON file is empty, corrupted, or doesn't exist: " + path4);
			}
			else
			{
				LoadFromJSONText(textAsset.text);
			}
		}
	}

	/// <summary>
	/// Has no yield of its own, so its body runs as soon as it is called, including Load. Only the
	/// returned StartStory enumerator is driven by the coroutine.
	/// </summary>
	private IEnumerator RunInternal(string filename, string knotName, RDInkCallback onComplete, Dictionary<string, object> dictionary, bool showAsNotification, bool keepExitPlayStyle)
	{
		isPlaying = true;
		isNotification = showAsNotification;
		if (!keepExitPlayStyle)
		{
			exitPlayStyleCache = PlayStyleChange.None;
		}
		if (!isNotification)
		{
			characterNameBackground.gameObject.SetActive(value: false);
			SetActiveText();
		}
		else
		{
			currentDialogueText = notification_textUI;
		}
		// Must follow SetActiveText, since the dialogue property returns whichever text object is
		// now active.
		dialogueMovement = dialogue.GetComponent<LetterMovementController>();
		if (!String.IsNullOrEmpty(filename))
		{
			Load(filename);
		}
		this.onComplete = onComplete;
		timePerChar = DefaultTimePerChar;
		return StartStory(knotName, dictionary);
	}

	/// <summary>
	/// Unknown or mixed-case names parse case-insensitively after lowering, and anything
	/// unrecognized becomes Passive.
	/// </summary>
	private void SetType(string typeString)
	{
		RDInkType newType = RDUtils.ParseEnum(typeString.ToLower(), RDInkType.Passive);
		SetType(newType);
	}

	public void SetType(RDInkType inkType)
	{
		type = inkType;
		activeDialoguePresent = type == RDInkType.Active;
	}

	/// <summary>
	/// story.ChoosePathString throws for a path that does not exist; StartStory relies on this to
	/// fall back to the unsuffixed knot.
	/// </summary>
	private void SetKnot(string knot)
	{
		currentKnot = knot;
		story.ChoosePathString(knot);
	}

	/// <summary>
	/// Tries a platform-specific knot first, in the priority two-player, booth, desktop, Switch.
	/// For example, "intro" in two-player mode tries "intro_2p", then "intro". With no suffix, null
	/// concatenates as empty, so both attempts use the same name.
	/// </summary>
	private IEnumerator StartStory(string knotName, Dictionary<string, object> dictionary = null)
	{
		bool knotNotFound = false;
		try
		{
			string knotNameSuffix = GC.twoPlayerMode
				? "_2p"
				: scnBase.isBooth
					? "_expo"
					: scnBase.isDesktop
						? "_desktop"
						: scnBase.isSwitch
							? "_nx"
							: null;
			SetKnot(knotName + knotNameSuffix);
		}
		catch
		{
			try
			{
				printe("choosing " + knotName);
				SetKnot(knotName);
			}
			catch
			{
				knotNotFound = true;
				printe("<color=yellow>Knot " + knotName + " not found, not playing it.</color>");
			}
		}
		if (!knotNotFound)
		{
			if (dictionary != null)
			{
				foreach (KeyValuePair<string, object> pair in dictionary)
				{
					// Caller-supplied variables override the story's values before the first
					// Continue.
					story.variablesState[pair.Key] = pair.Value;
				}
			}
			if (story.variablesState.Contains("paigeStays"))
			{
				story.variablesState["paigeStays"] = Persistence.GetPaigeEnding();
			}
			// The story must declare a "type" variable; its value sets Active or Passive timing
			// for this dialogue.
			string type = story.variablesState["type"] as string;
			SetType(type);
			timePerChar = DefaultTimePerChar;
			colorToShow = Color.white;
			dialogueText = String.Empty;
			RestartChoices();
			yield return RefreshView();
		}
	}

	/// <summary>
	/// Plays plain text line by line through Say. The type becomes Active only when the current
	/// level asks for active dialogues; otherwise the previous type is kept. The font pack and CJK
	/// timing are chosen once, from the whole string.
	/// </summary>
	private IEnumerator StartCustomDialogue(string s)
	{
		isPlaying = true;
		isNotification = false;
		if (scnGame.instance?.currentLevel is { activeDialogues: true } or { activeDialoguesImmediately: true })
		{
			type = RDInkType.Active;
		}
		characterNameBackground.gameObject.SetActive(value: false);
		SetActiveText(s);
		dialogueMovement = dialogue.GetComponent<LetterMovementController>();
		onComplete = null;
		colorToShow = Color.white;
		float allCJKMultipliter = RDString.GetAppropiateFontPackForString(s).isCJK ? gc.ink_baseTime_CJK_multiplier : 1f;
		timePerChar = ((type == RDInkType.Active) ? gc.ink_baseTimePerCharacterActive : gc.ink_baseTimePerCharacterPassive) * allCJKMultipliter;
		// Empty lines are dropped, so two consecutive newlines do not produce a blank panel.
		string[] dialogues = s.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
		RemoveChildren();
		playbackTime = 0f;
		string[] array = dialogues;
		foreach (string dialogue in array)
		{
			downArrow.gameObject.SetActive(value: false);
			ClearPanel();
			if (!visible)
			{
				ShowPanel();
				isFirstPanel = true;
			}
			yield return Say(dialogue);
		}
		// Leftover playback time above 0.65 s means FastForward pushed past the end. For example,
		// a 2 s scrub skips the passive 0.5 s tail and hides the panel instantly.
		bool scrubbedPastEnd = playbackTime > 0.5f + 0.15f;
		if (type == RDInkType.Passive && !scrubbedPastEnd)
		{
			yield return new WaitForSecondsForDialogueCharacters(0.5f);
		}
		DialogueEnded(scrubbedPastEnd);
	}

	/// <summary>
	/// A .ink path is compiled at runtime; any other extension is read as compiled story JSON.
	/// </summary>
	public void LoadFromExternalFile(string path)
	{
		print("LoadFromExternalFile: " + path);
		string input = RDFile.ReadAllText(path);
		if (path.EndsWith(".ink"))
		{
			story = RDPluginsUtils.CompileInk(input);
			BindExternalFunctions();
		}
		else
		{
			LoadFromJSONText(input);
		}
	}

	/// <summary>
	/// Waits for the download, then loads its trimmed body as story JSON.
	/// </summary>
	public IEnumerator LoadFromURL(string url)
	{
		UnityWebRequest uwr = UnityWebRequest.Get(url);
		yield return uwr.SendWebRequest();
		string text = uwr.downloadHandler.text.Trim();
		LoadFromJSONText(text);
	}

	/// <summary>
	/// Each new Story needs its bindings again, so every load path ends with BindExternalFunctions.
	/// </summary>
	public void LoadFromJSONText(string jsonText)
	{
		story = new Story(jsonText);
		BindExternalFunctions();
	}

	/// <summary>
	/// Places the panel between a bottom limit (b) and a top limit (a) according to anchorY: 0 puts
	/// it at the bottom and 1 at the top. With a room set, the limits come from the room's render
	/// quad; otherwise they start at 0.
	/// </summary>
	private void UpdatePanelPosition()
	{
		if (!weightlifterInGameDialogue)
		{
			RectTransform component = panelUI.GetComponent<RectTransform>();
			RectTransform rectTransform;
			RectTransform rectTransform2 = (rectTransform = component);
			// anchorMin and anchorMax both get anchorMin's x with y replaced, so the panel's
			// horizontal anchoring collapses to a single point.
			rectTransform2.anchorMin = (rectTransform.anchorMax = component.anchorMin.WithY(anchorY));
			component.pivot = component.pivot.WithY(anchorY);
			float num = -2f;
			if (customPortrait.gameObject.activeSelf)
			{
				// A visible portrait lowers the top limit: a portrait 80 tall gives -14 - (80 -
				// 60) = -34.
				num = -14f;
				float y = (customPortrait.transform as RectTransform).sizeDelta.y;
				if (y > 60f)
				{
					num -= y - 60f;
				}
			}
			float a = 0f;
			float b = 0f;
			if (room > -1)
			{
				Transform transform = game.rooms[room].renderQuad.transform;
				a = transform.position.y + transform.lossyScale.y / 2f - Vfx.RDHeight;
				b = transform.position.y - transform.lossyScale.y / 2f;
			}
			a += num;
			b += 4f;
			component.anchoredPosition = component.anchoredPosition.WithY(Mathf.Lerp(b, a, anchorY));
		}
	}

	public void SetPanelAnchor(float anchorY)
	{
		this.anchorY = anchorY;
	}

	public void SetPanelRoom(int room)
	{
		this.room = room;
	}

	public void SetPanelSide(PanelSide panelPosition)
	{
		float anchorY = ((panelPosition == PanelSide.Top) ? 1f : 0f);
		SetPanelAnchor(anchorY);
	}

	/// <summary>
	/// Mirrors the portrait, name container and name background to the chosen side. Each rect is
	/// anchored at x 0 (left) or 1 (right). AlignRect keeps the absolute value of a position or
	/// scale and sets its sign, so an anchored x of 12 becomes -12 on the right and back to 12 on
	/// the left.
	/// </summary>
	public void SetPortraitSide(PortraitSide portraitSide)
	{
		this.portraitSide = portraitSide;
		bool leftPortrait = portraitSide == PortraitSide.Left;
		float anchorValue = (leftPortrait ? 0f : 1f);
		AlignRect(customPortrait.transform as RectTransform, changePivot: false);
		AlignRect(characterNameContainer, changePivot: true, changePosition: false, flip: false);
		AlignRect(characterNameBackground, changePivot: true, flip: false);
		void AlignRect(RectTransform rt, bool changePivot, bool changePosition = true, bool flip = true)
		{
			rt.anchorMin = rt.anchorMin.WithX(anchorValue);
			rt.anchorMax = rt.anchorMax.WithX(anchorValue);
			if (changePivot)
			{
				rt.pivot = rt.pivot.WithX(anchorValue);
			}
			if (changePosition)
			{
				rt.AnchorPosX(Mathf.Abs(rt.anchoredPosition.x) * ((!leftPortrait) ? (-1) : 1));
			}
			if (flip)
			{
				rt.ScaleX(Mathf.Abs(rt.localScale.x) * ((!leftPortrait) ? (-1) : 1));
			}
		}
	}

	/// <summary>
	/// Destroys every cloned choice and keeps only the template, which RefreshView reuses as the
	/// first choice.
	/// </summary>
	private void RestartChoices()
	{
		foreach (RDChoiceControl mChoice in mChoices)
		{
			if (mChoice != firstChoice)
			{
				UnityEngine.Object.Destroy(mChoice.gameObject);
			}
		}
		mChoices.Clear();
		mChoices.Add(firstChoice);
	}

	/// <summary>
	/// Killing the tweens with complete runs any pending HidePanel OnComplete, which deactivates
	/// the panel, before the panel is re-activated here; otherwise the pending hide could switch
	/// the panel off after it reappears. In weightlifter in-game dialogue the scale-in takes no
	/// time.
	/// </summary>
	public void ShowPanel()
	{
		float num = ((!weightlifterInGameDialogue) ? 0.4f : 0f);
		visible = true;
		panelUI.transform.DOKill(complete: true);
		panelUI.GetComponent<CanvasGroup>().DOKill(complete: true);
		panelUI.SetActive(value: true);
		overlay.SetActive(value: true);
		panelUI.GetComponent<CanvasGroup>().alpha = 1f;
		RectTransform rectTransform = panelUI.GetComponent<RectTransform>();
		rectTransform.localScale = Vector3.one * 0.8f;
		rectTransform.DOScale(Vector3.one, num).SetEase(Ease.OutBack);
		if (isNotification)
		{
			notification_backgroundUI.SetActive(value: true);
			notification_backgroundUI.GetComponent<Image>().DOFade(0.73f, 0.4f).SetEase(Ease.Linear);
		}
	}

	private void ClearPanel()
	{
		dialogueTextLatinPixel.text = "";
		dialogueTextVector.text = "";
	}

	/// <summary>
	/// visible becomes false at once, but the panel is deactivated only when the scale tween
	/// completes; instant uses a duration of 0.
	/// </summary>
	private void HidePanel(bool instant = false)
	{
		visible = false;
		overlay.SetActive(value: false);
		float overrideDuration = (instant ? 0f : 0.15f);
		panelUI.transform.localScale = Vector3.one;
		panelUI.GetComponent<CanvasGroup>().DOFade(0f, overrideDuration).SetEase(Ease.InSine);
		panelUI.transform.DOScale(new Vector3(0.7f, 0.7f, 1f), overrideDuration).SetEase(Ease.InSine).OnComplete(delegate
		{
			panelUI.SetActive(value: false);
		});
		if (isNotification)
		{
			notification_backgroundUI.GetComponent<Image>().DOFade(0f, overrideDuration).SetEase(Ease.Linear)
				.OnComplete(delegate
				{
					notification_backgroundUI.SetActive(value: false);
				});
		}
	}

	/// <summary>
	/// Pulls every line the story can produce right now and filters each for the current platform.
	/// On desktop in one-player mode, for example, "[GAMEPAD]Press A" is dropped, "[DESKTOP]Press
	/// Space" becomes "Press Space", "[!DESKTOP]Hi" is dropped and "[!NX]Hi" becomes "Hi".
	/// Surviving lines go to Say; afterwards either choices are shown or the dialogue ends.
	/// </summary>
	private IEnumerator RefreshView()
	{
		RemoveChildren();
		List<string> currentPlatformTokens = new List<string>();
		if (scnBase.isSwitch)
		{
			currentPlatformTokens.Add("[NX]");
		}
		else if (scnBase.isXbox)
		{
			currentPlatformTokens.Add("[XBOX]");
		}
		else if (scnBase.isMobile)
		{
			currentPlatformTokens.Add("[MOBILE]");
		}
		else if (scnBase.isGamepad)
		{
			currentPlatformTokens.Add("[GAMEPAD]");
		}
		else if (scnBase.isCustomButton)
		{
			currentPlatformTokens.Add("[CUSTOMBUTTON]");
		}
		else
		{
			currentPlatformTokens.Add("[DESKTOP]");
		}
		if (scnBase.isBooth)
		{
			currentPlatformTokens.Add("[BOOTH]");
		}
		currentPlatformTokens.Add(GC.twoPlayerMode ? "[2P]" : "[1P]");
		playbackTime = 0f;
		while (story.canContinue)
		{
			lastDialogueWasNotification = isNotification;
			string text = story.Continue();
			// Continue may have run an external function that switched the panel kind. The flag is
			// briefly flipped back so HidePanel hides the old panel, then it is restored after a
			// 0.5 s real-time wait.
			if (lastDialogueWasNotification != isNotification && visible)
			{
				isNotification = !isNotification;
				HidePanel();
				yield return new WaitForSecondsRealtime(0.5f);
				isNotification = !isNotification;
			}
			bool shouldSkip = false;
			for (int i = 0; i < currentPlatformTokens.Count; i++)
			{
				// Insert turns "[NX]" into "[!NX]": a line that excludes any current token is
				// skipped.
				if (text.Contains(currentPlatformTokens[i].Insert(1, "!")))
				{
					shouldSkip = true;
					break;
				}
			}
			if (shouldSkip)
			{
				continue;
			}
			if (text.StartsWith("[!", StringComparison.Ordinal))
			{
				// Removes the leading "[!…]" exclusion for other platforms; Replace drops every
				// copy of that prefix in the line.
				text = text.Replace(text.Substring(0, text.IndexOf(']') + 1), string.Empty);
			}
			bool flag = text.Contains("[XBOX]") || text.Contains("[GAMEPAD]") || text.Contains("[NX]") || text.Contains("[DESKTOP]") || text.Contains("[MOBILE]")
			            || text.Contains("[BOOTH]") || text.Contains("[CUSTOMBUTTON]")
			            || text.Contains("[1P]") || text.Contains("[2P]");
			bool flag2 = true;
			// A line carrying any platform token survives only when it contains at least one
			// current token, and all current tokens are stripped from it.
			if (flag)
			{
				flag2 = false;
				foreach (string item in currentPlatformTokens)
				{
					if (text.Contains(item))
					{
						text = text.Replace(item, string.Empty);
						flag2 = true;
					}
				}
			}
			if (!flag2)
			{
				continue;
			}
			text = text.Trim();
			// A wait requested while this line was produced delays the line itself: wait(2) in Ink
			// shows the next text 2 s later.
			if (shouldWait)
			{
				downArrow.gameObject.SetActive(value: false);
				shouldWait = false;
				yield return new WaitForSecondsForDialogueCharacters(waitTime);
				waitTime = 0f;
			}
			if (!isNotification)
			{
				SetActiveText();
			}
			else
			{
				currentDialogueText = notification_textUI;
			}
			dialogueMovement = dialogue.GetComponent<LetterMovementController>();
			if (text.Contains("DOTHIS"))
			{
				continue;
			}
			downArrow.gameObject.SetActive(value: false);
			if (!visible)
			{
				ShowPanel();
				isFirstPanel = true;
			}
			// The straight apostrophe replaces the curly one only for the vector font.
			if (dialogue == dialogueTextVector.gameObject)
			{
				text = text.Replace('’', '\'');
			}
			yield return Say(text);
			lastDialogueWasNotification = isNotification;
		}
		// Builds the choice list: the template holds choice 0 and clones go below it at y = -12 -
		// 13*j, so the third choice (j = 2) sits at -38.
		if (story.currentChoices.Count > 0)
		{
			RestartChoices();
			choicesUI.SetActive(value: true);
			for (int j = 0; j < story.currentChoices.Count; j++)
			{
				Choice choice = story.currentChoices[j];
				RDChoiceControl rDChoiceControl = firstChoice;
				if (j > 0)
				{
					GameObject gameObject = UnityEngine.Object.Instantiate(firstChoice.gameObject);
					if (gameObject == null)
					{
						print("new choice is null");
					}
					RectTransform component = gameObject.GetComponent<RectTransform>();
					component.SetParent(choicesUI.transform);
					RectTransform component2 = firstChoice.GetComponent<RectTransform>();
					component.localScale = component2.localScale;
					component.anchoredPosition = component2.anchoredPosition;
					component.localPosition = component2.localPosition;
					Vector2 anchoredPosition = component.anchoredPosition;
					anchoredPosition.y = -12f - 13f * (float)j;
					component.anchoredPosition = anchoredPosition;
					rDChoiceControl = gameObject.GetComponent<RDChoiceControl>();
					mChoices.Add(rDChoiceControl);
				}
				rDChoiceControl.choice = choice;
				rDChoiceControl.text.text = choice.text.Trim();
				SetCurrentChoice(0);
			}
			// The coroutine ends here without DialogueEnded; Update waits for a pick and starts a
			// new RefreshView.
			yield break;
		}
		if (type == RDInkType.Passive)
		{
			yield return new WaitForSecondsForDialogueCharacters(0.5f);
		}
		DialogueEnded();
	}

	/// <summary>
	/// Picks the font pack for the given text, or for the current language when text is empty, and
	/// shows the pixel or vector text to match. Vector size is 7 for non-CJK and Japanese, 10 for
	/// other CJK. Each call makes a new material instance, so the underlay settings do not change
	/// the font asset's own material.
	/// </summary>
	private void SetActiveText(string text = null)
	{
		FontPack appropiateFontPackForString = (string.IsNullOrEmpty(text) ? RDString.currentFontPack : RDString.GetAppropiateFontPackForString(text));
		dialogueTextLatinPixel.gameObject.SetActive(appropiateFontPackForString.usePixelFont);
		dialogueTextVector.gameObject.SetActive(!appropiateFontPackForString.usePixelFont);
		dialogueTextVector.font = appropiateFontPackForString.vectorFontAsset;
		dialogueTextVector.fontSize = ((!appropiateFontPackForString.isCJK || appropiateFontPackForString.language == SystemLanguage.Japanese) ? 7 : 10);
		dialogueTextVector.fontSharedMaterial = UnityEngine.Object.Instantiate(appropiateFontPackForString.vectorFontAsset.material);
		dialogueTextVector.fontSharedMaterial.SetKeyword(new UnityEngine.Rendering.LocalKeyword(dialogueTextVector.fontSharedMaterial.shader, "UNDERLAY_ON"), value: true);
		dialogueTextVector.fontSharedMaterial.SetFloat(UnderlayOffsetX, 1f);
		dialogueTextVector.fontSharedMaterial.SetFloat(UnderlayOffsetY, -1f);
		dialogueTextVector.SetMaterialDirty();
		dialogueTextVector.SetVerticesDirty();
	}

	/// <summary>
	/// Clears currentCoroutine before invoking onComplete, so a Run started from the callback meets
	/// no coroutine in Stop and does not re-enter this method. A sticky panel survives once;
	/// weightlifter in-game dialogue always hides instantly.
	/// </summary>
	private void DialogueEnded(bool instant = false)
	{
		isPlaying = false;
		currentCoroutine = null;
		if (exitPlayStyleCache != PlayStyleChange.None)
		{
			printem("Unfreeze " + exitPlayStyleCache);
			conductor.SetPlayStyle(exitPlayStyleCache);
		}
		choicesUI.SetActive(value: false);
		if (!stickyPanel)
		{
			HidePanel(instant || weightlifterInGameDialogue);
		}
		stickyPanel = false;
		activeDialoguePresent = false;
		if (!isEditorTutorial)
		{
			RDInput.touchBlocked = true;
		}
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Banks extra playback time while a dialogue runs, which speeds the reveal and shortens the
	/// waits. Only the first call per scrubbed bar counts: two calls on bar 5 add time once.
	/// </summary>
	public void FastForward(double seconds)
	{
		if (!(currentCoroutine == null))
		{
			if (lastBarScrubbed == conductor.lastBarScrubbed)
			{
				printem($"<color=red>not adding more fast forwards because we already added on this bar {lastBarScrubbed}</color>");
			}
			else
			{
				lastBarScrubbed = conductor.lastBarScrubbed;
				playbackTime += (float)seconds;
			}
		}
	}

	/// <summary>
	/// Moves the selection arrow to index, hiding it on every other choice.
	/// </summary>
	private void SetCurrentChoice(int index)
	{
		foreach (RDChoiceControl mChoice in mChoices)
		{
			mChoice.arrow.SetActive(value: false);
		}
		mChoices[index].arrow.SetActive(value: true);
		currentChoice = index;
	}

	private void OnClickChoiceButton(Choice choice)
	{
		story.ChooseChoiceIndex(choice.index);
		currentCoroutine = StartCoroutine(RefreshView());
	}

	/// <summary>
	/// Instantiates the button prefab under the canvas with the given label, keeping local layout
	/// values.
	/// </summary>
	private Button CreateChoiceView(string text)
	{
		Button button = UnityEngine.Object.Instantiate(buttonPrefab);
		button.transform.SetParent(canvas.transform, false);
		button.GetComponentInChildren<Text>().text = text;
		button.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = false;
		return button;
	}

	/// <summary>
	/// Walks backward so destroying children does not shift indices still to visit; only children
	/// with a Button are removed.
	/// </summary>
	private void RemoveChildren()
	{
		for (int num = canvas.transform.childCount - 1; num >= 0; num--)
		{
			GameObject gameObject = canvas.transform.GetChild(num).gameObject;
			if (gameObject.GetComponent<Button>() != null)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
		}
	}

	/// <summary>
	/// Builds the displayed string: the first index characters get color tags from tags that start
	/// before index, and the rest follows in its own color tag. Example: "Hello world", index 5, a
	/// color tag over 0–11 gives "&lt;color=X&gt;Hello&lt;/color&gt;" + "&lt;color=#0000&gt;
	/// world&lt;/color&gt;". Tags must be in start order, because the loop stops at the first tag
	/// starting at or past index.
	/// </summary>
	private string ProcessTextWithColor(string fullText, int index, List<TagInfo> tags)
	{
		string text = fullText.Substring(0, index);
		int num = 0;
		foreach (TagInfo tag in tags)
		{
			if (tag.start >= index)
			{
				break;
			}
			string text2 = null;
			switch (tag.name)
			{
				case "color":
					text2 = tag.value;
					break;
				case "whisper":
					text2 = "#ffffffa0";
					break;
				case "bold":
				case "emphasis":
				case "highlight":
					text2 = "#03EBF5";
					break;
			}
			if (text2 == null)
			{
				continue;
			}
			string value = "<color=" + text2 + ">";
			// num counts characters already inserted, so later tag positions in the stripped text
			// are shifted into the growing string.
			text = text.Insert(tag.start + num, value);
			num += value.Length;
			string value2 = "</color>";
			if (tag.end < index)
			{
				text = text.Insert(tag.end + num, value2);
				num += value2.Length;
			}
			else
			{
				text += value2;
			}
		}
		text = text + "<color=#0000>" + fullText.Substring(index) + "</color>";
		return text;
	}

	/// <summary>
	/// Returns whichever successful match comes first; on equal indexes b wins, and null comes back
	/// when neither succeeded. b is read without a null check when a has failed.
	/// </summary>
	private Match GetFirstMatch(Match a, Match b)
	{
		if (a == null || !a.Success)
		{
			if (!b.Success)
			{
				return null;
			}
			return b;
		}
		if (b == null || !b.Success)
		{
			return a;
		}
		if (a.Index >= b.Index)
		{
			return b;
		}
		return a;
	}

	/// <summary>
	/// True when the character has a punctuation delay, except for a period directly after a delay
	/// exception. PrevMunch compares the characters just before index, so an exception "ab" matches
	/// "ab." with the period at index 2.
	/// </summary>
	private bool IsAnyPunctuationMark(string s, int index)
	{
		bool PrevMunch(string substring)
		{
			int length = substring.Length;
			if (index < length)
			{
				return false;
			}
			return s.Substring(index - length, length) == substring;
		}
		char c = s[index];
		bool flag = punctuationDelay.ContainsKey(c);
		if (c == '.')
		{
			foreach (string delayException in delayExceptions)
			{
				if (PrevMunch(delayException))
				{
					return false;
				}
			}
		}
		return flag;
	}

	/// <summary>
	/// Shows one line. It strips an optional "speaker:" prefix and sets up the portrait, name and
	/// voice. It then strips markup into tags and inline actions, builds the timing per character,
	/// sets the letter motion, and reveals the text as playbackTime grows. Finally it waits out the
	/// passive reading time or the player's press.
	/// </summary>
	private IEnumerator Say(string text)
	{
		Character character = Character.None;
		// The first colon marks a speaker only when ParsePortrait accepts the part before it;
		// otherwise the colon and the prefix stay in the shown text.
		int num = text.IndexOf(':');
		bool flag = false;
		scnGame instance;
		if (num >= 0)
		{
			string name = text.Substring(0, num);
			characterNameBackground.gameObject.SetActive(value: false);
			if (ParsePortrait(name, out var isInternal, out var text2, out var expression))
			{
				flag = true;
				if (!isInternal)
				{
					customPortrait.Setup(text2, expression, false);
					if (!RDUtils.IsNullOrEmpty(customPortrait.customAnimation.data.name))
					{
						PlayCharacterName(customPortrait.customAnimation.data.name, customCharacter: true);
					}
					// Voice priority for custom characters: the named voice enum, then external
					// clips named after the full prefix (.wav, then .ogg), then after the bare
					// character name, then the default blip.
					string voice = scnGame.instance.currentLevel.customCharacterData[text2].voice;
					if (!RDUtils.IsNullOrEmpty(voice) && Enum.TryParse<Character>(voice, out var voiceCharacter))
					{
						speechSource.clip = RDUtils.GetSpeechTickerSoundForCharacter(voiceCharacter);
					}
					else
					{
						string text3 = name + ".wav*external";
						string text4 = name + ".ogg*external";
						string text5 = text2 + ".wav*external";
						string text6 = text2 + ".ogg*external";
						Dictionary<string, AudioClip> audioLib = Singleton<AudioManager>.Instance.audioLib;
						if (audioLib.ContainsKey(text3))
						{
							speechSource.clip = audioLib[text3];
						}
						else if (audioLib.ContainsKey(text4))
						{
							speechSource.clip = audioLib[text4];
						}
						else if (audioLib.ContainsKey(text5))
						{
							speechSource.clip = audioLib[text5];
						}
						else if (audioLib.ContainsKey(text6))
						{
							speechSource.clip = audioLib[text6];
						}
						else
						{
							speechSource.clip = RDUtils.GetSpeechTickerSoundForCharacter();
							printesw("Could not find file: \"" + text3 + "\". Please make sure it is in the level folder.");
						}
					}
				}
				else
				{
					character = RDUtils.ParseEnum(text2, Character.None);
					if (RDString.samuraiMode)
					{
						character = Character.Samurai;
					}
					// Weightlifter keeps its name and voice but shows no portrait.
					if (character == Character.Weightlifter)
					{
						flag = false;
					}
					if (flag)
					{
						customPortrait.Setup(character, expression);
					}
					speechSource.clip = RDUtils.GetSpeechTickerSoundForCharacter(character);
					PlayCharacterName(text2);
				}
				int num2 = num + 1;
				text = text.Substring(num2, text.Length - num2).Trim();
				CustomAnimationClip currentClip = customPortrait.customAnimation.currentClip;
				RectTransform rectTransform = customPortrait.transform as RectTransform;
				if (currentClip != null)
				{
					rectTransform.sizeDelta = currentClip.GetPortraitTransformSize();
				}
			}
			else
			{
				speechSource.clip = RDUtils.GetSpeechTickerSoundForCharacter();
			}
		}
		else
		{
			speechSource.clip = RDUtils.GetSpeechTickerSoundForCharacter();
			characterNameBackground.gameObject.SetActive(value: false);
		}
		if (RDString.samuraiMode)
		{
			text = "Samurai.";
		}
		bool portraitOnLeft = portraitSide == PortraitSide.Left;
		RectTransform rectTransform2 = dialogue.GetComponent<RectTransform>();
		// Text margins: 6 on the portrait side and 18 on the other. A portrait replaces the near
		// margin with 10 plus its width, so a 50-wide portrait on the left gives a left inset of
		// 60 and a right inset of 18.
		float x = (portraitOnLeft ? 6 : 18);
		float x2 = (portraitOnLeft ? 18 : 6);
		if (flag)
		{
			float x3 = (customPortrait.transform as RectTransform).sizeDelta.x;
			x = 10f + x3;
		}
		if (portraitSide == PortraitSide.Left)
		{
			rectTransform2.offsetMin = rectTransform2.offsetMin.WithX(x);
			rectTransform2.offsetMax = rectTransform2.offsetMax.WithX(0f - x2);
		}
		else
		{
			rectTransform2.offsetMin = rectTransform2.offsetMin.WithX(x2);
			rectTransform2.offsetMax = rectTransform2.offsetMax.WithX(0f - x);
		}
		customPortrait.gameObject.SetActive(flag);
		UpdatePanelPosition();
		if (RDString.samuraiMode)
		{
			text = "Samurai.";
		}
		instance = scnGame.instance;
		if (instance != null && instance.currentLevel != null)
		{
			// Curly-bracket expressions are evaluated by the current level after the speaker is
			// parsed and before markup is scanned.
			text = instance.currentLevel.EvaluateCurlyBracketsInString(text);
		}
		float baseSpeedMultiplier;
		switch (character)
		{
			case Character.Paige:
				baseSpeedMultiplier = gc.ink_paige_Dialogue_Speed;
				break;
			case Character.Ian:
				baseSpeedMultiplier = gc.ink_ian_Dialogue_Speed;
				break;
			default:
				baseSpeedMultiplier = 1f;
				break;
		}
		if (usingPixelText)
		{
			dialogueTextLatinPixel.color = colorToShow;
		}
		else
		{
			dialogueTextVector.color = colorToShow;
		}
		dialogueText = string.Empty;
		List<TagInfo> tags = new List<TagInfo>();
		List<InlineAction> inlineActions = new List<InlineAction>();
		string colorlessText = "";
		int numCharsRemoved = 0;
		// regex3 matches <name>, <name=value> and </name>; regex4 matches any [token]. Both are
		// walked in text order, and numCharsRemoved shifts positions into the stripped text. For
		// "Hi <wave>there</wave>[0]!" this gives wave open at 3, its close at 8 and action "0" at
		// 8 in "Hi there!".
		Regex regex3 = new Regex("\\<(\\w+)(?:\\s*=\\s*([^=\\>]+))?\\>|\\<(\\/\\w+)\\>");
		Match match3 = regex3.Match(text);
		Regex regex4 = new Regex("\\[([^]]+)\\]");
		Match match4 = regex4.Match(text);
		while (match3.Success || match4.Success)
		{
			Match firstMatch = GetFirstMatch(match3, match4);
			if (firstMatch == match3)
			{
				if (firstMatch.Groups[1].Success)
				{
					tags.Add(new TagInfo
					{
						start = firstMatch.Groups[0].Index - numCharsRemoved,
						tagLength = firstMatch.Groups[0].Value.Length,
						name = firstMatch.Groups[1].Value,
						value = firstMatch.Groups[2].Value
					});
				}
				else if (firstMatch.Groups[3].Success)
				{
					tags.Add(new TagInfo
					{
						start = firstMatch.Groups[0].Index - numCharsRemoved,
						tagLength = firstMatch.Groups[0].Length,
						name = firstMatch.Groups[3].Value
					});
				}
				match3 = match3.NextMatch();
			}
			else
			{
				if (firstMatch.Groups[1].Success)
				{
					inlineActions.Add(new InlineAction
					{
						position = firstMatch.Index - numCharsRemoved,
						action = firstMatch.Groups[1].Value
					});
				}
				match4 = match4.NextMatch();
			}
			numCharsRemoved += firstMatch.Groups[0].Length;
		}
		// Pairs each closing tag with the most recent unmatched opener of the same name, much like
		// a stack.
		List<TagInfo> list = new List<TagInfo>();
		foreach (TagInfo tag in tags)
		{
			if (tag.name.StartsWith('/'))
			{
				for (int num3 = list.Count - 1; num3 >= 0; num3--)
				{
					if (list[num3].name == tag.name.Substring(1))
					{
						tag.otherEnd = list[num3];
						list[num3].otherEnd = tag;
						list.Remove(list[num3]);
						break;
					}
				}
			}
			else
			{
				list.Add(tag);
			}
		}
		TagInfo[] array = tags.ToArray();
		// An opener without a closer runs to the end of the line. A paired opener spans up to its
		// closer, and the closer leaves the list. An unmatched closer keeps its "/" name, which no
		// effect switch uses.
		foreach (TagInfo tagInfo in array)
		{
			if (tagInfo.otherEnd == null)
			{
				tagInfo.length = text.Length - tagInfo.start;
			}
			else if (tagInfo.start < tagInfo.otherEnd.start)
			{
				tagInfo.length = tagInfo.otherEnd.start - tagInfo.start;
				tags.Remove(tagInfo.otherEnd);
			}
		}
		colorlessText = regex3.Replace(text, string.Empty);
		colorlessText = regex4.Replace(colorlessText, string.Empty);
		// Old bracket actions such as [slow] or [pitch=150] become tags that run to the end of the
		// line; converted ones leave inlineActions.
		tags.AddRange(ConvertObsoleteActions(inlineActions));
		colorToShow = Color.white;
		downArrow.gameObject.SetActive(value: false);
		dialogueTextLatinPixel.alignment = textAlignment;
		// Maps the TextAnchor name to the TextMeshPro one: "UpperCenter" becomes "TopCenter" then
		// "Top", and "MiddleCenter" becomes "Midline". An unknown result falls back to the enum
		// default.
		dialogueTextVector.alignment =
			RDUtils.ParseEnum(
				textAlignment.ToString().Replace("Middle", "Midline").Replace("Upper", "Top").Replace("Center", ""),
				default(TextAlignmentOptions));
		// Entry k is the time banked before character k appears, and the last entry is the time
		// before the line counts as finished. Entry 0 stays 0, so the first character appears at
		// once.
		float[] charTimeArray = new float[colorlessText.Length + 1];
		for (int i = 0; i < charTimeArray.Length - 1; i++)
		{
			if (IsAnyPunctuationMark(colorlessText, i))
			{
				var niceDialogue = false;
				// In a run of punctuation only the last mark adds its delay: for "?!" the "!"
				// entry gets the plain time and the character after "!" gets the extra delay.
				do
				{
					var nextCharIndex = i + 1;
					if (colorlessText.Length > nextCharIndex && IsAnyPunctuationMark(colorlessText, nextCharIndex))
					{
						charTimeArray[nextCharIndex] = timePerChar;
						i += 1;
						niceDialogue = true;
					}
					else
					{
						niceDialogue = false;
						// An ellipsis ("..." or "……") directly followed by a non-space gets no
						// pause, so "...and" flows while "... and" pauses. The continue jumps to
						// the loop test, which ends the loop.
						if (colorlessText.Length >= 3 && i - 2 >= 0)
						{
							var s1 = colorlessText.Substring(Mathf.Max(i - 2, 0), 3);
							var s2 = colorlessText.Substring(Mathf.Max(i - 1, 0), 2);
							if (colorlessText.Length > nextCharIndex && (s1 == EllipsisToken || s2 == "……"))
							{
								if (colorlessText[nextCharIndex] != ' ')
								{
									charTimeArray[nextCharIndex] = timePerChar;
									continue;
								}
							}
						}
						charTimeArray[nextCharIndex] = timePerChar + punctuationDelay[colorlessText[i]];
					}
				} while (niceDialogue);
			}
			else
			{
				charTimeArray[i + 1] = timePerChar;
			}
		}
		// The inline action "0" removes the delay at its position: "Wait.[0]Go" shows "Go" without
		// the period pause.
		if (inlineActions.Count > 0)
		{
			foreach (InlineAction item in inlineActions)
			{
				if (item.action == "0")
				{
					charTimeArray[item.position] = timePerChar;
				}
			}
		}
		// No narration while scrubbing. Narration may interrupt for Active lines after the first
		// one, or for a first line started by the player; the speaker's name is read only when the
		// speaker changes.
		if (!(conductor != null) || (!conductor.isScrubbing && !conductor.runningScrubToNextBar))
		{
			bool enable = false;
			if ((type == RDInkType.Active && !isFirstPanel) || (isFirstPanel && startingFromPlayerAction))
			{
				enable = true;
			}
			isFirstPanel = false;
			startingFromPlayerAction = false;
			if (characterNameBackground.gameObject.activeSelf)
			{
				if (lastNarrationChar != characterName.text)
				{
					Narration.Say(RDString.Get("narration.dialogue").Replace("[character]", characterName.text).Replace("[text]", colorlessText),
						NarrationCategory.Dialogue, enable);
					lastNarrationChar = characterName.text;
				}
				else
				{
					Narration.Say(colorlessText, NarrationCategory.Dialogue, enable);
				}
			}
			else
			{
				Narration.Say(colorlessText, NarrationCategory.Dialogue, enable);
				lastNarrationChar = string.Empty;
			}
		}
		int index = 0;
		int lastIndex = -1;
		int num4 = 0;
		bool isDialogueMadeFaster = false;
		LetterMovementType letterMovementType = LetterMovementType.None;
		dialogueMovement.ClearAllChars();
		// Sets letter motion once per line. Pixel text counts only non-space characters (num4);
		// vector text uses the character index. Later tags override earlier ones for the same
		// character, and "static" cancels any motion.
		for (int j = 0; j < colorlessText.Length; j++)
		{
			if (colorlessText[j] == ' ')
			{
				continue;
			}
			letterShakeRadius = 1f;
			letterWaveFrequency = 1f;
			letterWaveHeight = 1f;
			letterSwirlFrequency = 1f;
			letterSwirlRadius = 1f;
			letterMovementType = LetterMovementType.None;
			// Cleared on each non-space character; the reveal loop below sets it again from a
			// sticky tag.
			stickyPanel = false;
			foreach (TagInfo item2 in tags)
			{
				if (j < item2.start || j >= item2.end)
				{
					continue;
				}
				switch (item2.name)
				{
					case "shakeRadius":
						if (float.TryParse(item2.value, out var result2))
						{
							letterShakeRadius = result2;
						}
						continue;
					case "waveSpeed":
						if (float.TryParse(item2.value, out var result3))
						{
							letterWaveFrequency = result3;
						}
						continue;
					case "waveHeight":
						if (float.TryParse(item2.value, out var result4))
						{
							letterWaveHeight = result4;
						}
						continue;
					case "swirlSpeed":
						if (float.TryParse(item2.value, out var result5))
						{
							letterSwirlFrequency = result5;
						}
						continue;
					case "swirlRadius":
						if (float.TryParse(item2.value, out var result6))
						{
							letterSwirlRadius = result6;
						}
						continue;
					case "shake":
					case "wave":
					case "swirl":
						letterMovementType = Enum.Parse<LetterMovementType>(item2.name, ignoreCase: true);
						continue;
					case "static":
						break;
					default:
						continue;
				}
				letterMovementType = LetterMovementType.None;
			}
			if (letterMovementType != LetterMovementType.None)
			{
				float[] param;
				switch (letterMovementType)
				{
					case LetterMovementType.Shake:
						param = new float[] { letterShakeRadius };
						break;
					case LetterMovementType.Wave:
						param = new float[] { letterWaveFrequency, letterWaveHeight };
						break;
					case LetterMovementType.Swirl:
						param = new float[] { letterSwirlFrequency, letterSwirlRadius };
						break;
					default:
						param = Array.Empty<float>();
						break;
				}
				if (usingPixelText)
				{
					dialogueMovement.AddCharIndex(num4, letterMovementType, param);
				}
				else
				{
					dialogueMovement.AddCharIndex(j, letterMovementType, param);
				}
			}
			num4++;
		}
		soundTriggerTimer = 0f;
		// index runs one past the last character, so the final timing entry is also waited out.
		// Sound settings, mixer effects, inline actions and tags are reapplied only when index
		// changes.
		while (index <= colorlessText.Length)
		{
			if (lastIndex != index)
			{
				speedMultiplier = baseSpeedMultiplier;
				soundTriggerCooldown = 0.065f;
				soundVolume = 1f;
				soundBasePitch = 1f;
				soundPitchRange = 0.03f;
				soundHighFreqCutoff = 0f;
				soundLowFreqCutoff = 0f;
				soundDistortion = 0f;
				RDUtils.SetMixerParameter("DialogueEchoWet", -80f);
				RDUtils.SetMixerParameter("DialogueReverbWet", -80f);
				foreach (InlineAction item3 in inlineActions)
				{
					if (item3.position != index)
					{
						continue;
					}
					switch (item3.action)
					{
						case "shout":
							scrVfxControl.instance.ShoutEffect();
							continue;
						case "bigPause":
							// Pauses divide by the fast-forward factor, so pauses are shortened as
							// configured.
							yield return new WaitForSecondsForDialogueCharacters(gc.ink_bigPause
							/ gc.ink_fastforward);
							continue;
						case "smallPause":
							yield return new WaitForSecondsForDialogueCharacters(gc.ink_smallPause
							/ gc.ink_fastforward);
							continue;
						case "flash":
							scrVfxControl.instance.Flash();
							continue;
					}
					// A numeric action waits a third of its value, so [3] pauses 1 s; it also
					// overwrites waitTime.
					if (float.TryParse(item3.action, out waitTime))
					{
						yield return new WaitForSecondsForDialogueCharacters(waitTime / 3f);
						continue;
					}
					Debug.LogWarning("Using obsolete tag! [" + item3.action + "]");
				}
				foreach (TagInfo item4 in tags)
				{
					if (index < item4.start || index >= item4.end)
					{
						continue;
					}
					switch (item4.name)
					{
						case "speed":
							if (float.TryParse(item4.value, out var result2))
							{
								speedMultiplier = result2;
								// Faster speech gives shorter blip gaps: speed 2 gives 0.065 -
								// 0.01 = 0.055 s, speed 8 gives 0.035, and beyond a factor of 8
								// either way the change is clamped at ±0.03.
								soundTriggerCooldown = 0.065f - Mathf.Clamp(Mathf.Log(result2, 2f), -3f, 3f) * 0.01f;
							}
							continue;
						case "pitch":
							if (float.TryParse(item4.value, out var result3))
							{
								soundBasePitch = result3;
							}
							continue;
						case "pitchRange":
							if (float.TryParse(item4.value, out var result4))
							{
								soundPitchRange = result4;
							}
							continue;
						case "volume":
							if (float.TryParse(item4.value, out var result5))
							{
								soundVolume = result5;
							}
							continue;
						case "whisper":
							soundVolume *= 0.45f;
							soundBasePitch *= 0.95f;
							continue;
						case "bold":
						case "emphasis":
						case "highlight":
						case "loud":
							soundVolume *= 1.2f;
							soundBasePitch *= 1.04f;
							continue;
						case "louder":
						case "shout":
							soundVolume *= 1.8f;
							soundBasePitch *= 1.1f;
							continue;
						case "phone":
							soundHighFreqCutoff = 4200f;
							soundLowFreqCutoff = 1800f;
							soundDistortion = 0.6f;
							continue;
						case "megaphone":
							soundHighFreqCutoff = 6000f;
							soundDistortion = 0.4f;
							RDUtils.SetMixerParameter("DialogueEchoWet", 0f);
							RDUtils.SetMixerParameter("DialogueReverbWet", 0f);
							continue;
						case "sticky":
							break;
						default:
							continue;
					}
					stickyPanel = true;
				}
			}
			lastIndex = index;
			float num5 = speedMultiplier;
			// A press speeds up only Active lines, never on the frame that finished the previous
			// line and never before the first character. Once triggered, the speed-up stays for
			// the rest of the line.
			bool flag2 = InputNext() && type == RDInkType.Active && finishedDialogueFrame != Time.frameCount && index > 0;
			if (scnBase.instance is RhythmWeightlifter.scnRhythmWeightlifter)
			{
				num5 *= 2.5f;
			}
			if (isDialogueMadeFaster || flag2)
			{
				isDialogueMadeFaster = true;
				num5 *= gc.ink_fastforward;
			}
			if (debugSettings.InstantDialogue && type == RDInkType.Active)
			{
				num5 *= 1000f;
			}
			// Right after a punctuation mark, time advances by a fixed configured multiplier
			// instead of the line's speed.
			float num7 = ((index > 0 && IsAnyPunctuationMark(colorlessText, index - 1)) ? gc.ink_punctuationMarkFastMultiplier : num5);
			playbackTime += deltaTimeForDialogues * num7;
			// A large time step can reveal several characters in one frame; reaching the end only
			// uses up the final timing entry and leaves the loop.
			while (index <= colorlessText.Length && playbackTime > charTimeArray[index])
			{
				if (index == colorlessText.Length)
				{
					playbackTime -= charTimeArray[index];
					index++;
					break;
				}
				int num8 = Math.Min(index + 1, colorlessText.Length);
				dialogueText = ProcessTextWithColor(colorlessText, num8, tags);
				playbackTime -= charTimeArray[index];
				if (speechSource.isActiveAndEnabled && soundTriggerTimer <= 0f)
				{
					// Pitch is randomized between base/(1+r) and base*(1+r): with r = 0.03 that is
					// about 0.971 to 1.03 times the base, clamped to 0–3. Volume is varied by
					// 0.91–1.1 and clamped to 0–1.
					speechSource.pitch = Mathf.Clamp(soundBasePitch * RXRandom.Range(1f / (1f + soundPitchRange), 1f + soundPitchRange), 0f, 3f);
					speechSource.volume = Mathf.Clamp(soundVolume * RXRandom.Range(0.91f, 1.1f) * scrConductor.GlobalOtherSoundVolume, 0f, 1f);
					speechHighPass.enabled = soundLowFreqCutoff > 0f;
					speechHighPass.cutoffFrequency = soundLowFreqCutoff;
					speechLowPass.enabled = soundHighFreqCutoff > 0f;
					speechLowPass.cutoffFrequency = soundHighFreqCutoff;
					speechDistortion.enabled = soundDistortion > 0f;
					speechDistortion.distortionLevel = soundDistortion;
					speechSource.Play();
					// Blips are spaced by the cooldown plus or minus 5 ms of jitter, not played
					// for every character; Update counts the timer down.
					soundTriggerTimer = soundTriggerCooldown + RXRandom.Range(-0.005f, 0.005f);
				}
				if (dialogueText.Length > 0 && index < colorlessText.Length)
				{
					string text6 = dialogueText;
					if (text6[text6.Length - 1] == ' ' && isWordByWord)
					{
						yield return new WaitForSecondsForDialogueCharacters(1f);
					}
				}
				if (colorlessText[index] != ' ')
				{
					num4++;
				}
				index++;
			}
			if (index <= colorlessText.Length)
			{
				yield return null;
			}
		}
		dialogueText = ProcessTextWithColor(colorlessText, colorlessText.Length, tags);
		isWordByWord = false;
		// Passive lines stay for the estimated reading time minus the typing time, clamped. For
		// example, 0.08 × 40 - 0.05 × 40 = 1.2 s. Leftover or fast-forwarded playbackTime shortens
		// the wait, and any excess carries into the next line.
		if (type == RDInkType.Passive)
		{
			float t = gc.ink_passiveReadingTimePerCharacter * (float)colorlessText.Length;
			float t2 = DefaultTimePerChar / speedMultiplier * (float)colorlessText.Length;
			float num9 = t - t2;
			float timeToWait = Mathf.Clamp(num9, gc.ink_minTimeBetweenLinesPassive, gc.ink_maxTimeBetweenLinesPassive);
			while (playbackTime < timeToWait)
			{
				playbackTime += deltaTimeForDialogues;
				yield return null;
			}
			playbackTime -= timeToWait;
			yield break;
		}
		// Active lines show the arrow after at least 0.15 s unless a press comes first. The button
		// must then be released and pressed again, so a held button does not skip lines.
		float timeToWait2 = playbackTime;
		while (timeToWait2 < 0.15f)
		{
			if (InputNext())
			{
				break;
			}
			yield return null;
			timeToWait2 += deltaTimeForDialogues;
		}
		playbackTime = 0f;
		downArrow.gameObject.SetActive(value: true);
		if (Narration.IsEnabled)
		{
			PlaySound("sndPressToContinue", 1f, RDUtils.GetMixerGroup("InterfaceSoundsParent"), 1f, 0f);
		}
		if (debugSettings.Debug && Input.GetKey(KeyCode.LeftControl))
		{
			finishedDialogueFrame = Time.frameCount;
		}
		else
		{
			while (InputNext())
			{
				yield return null;
			}
			while (!InputNext())
			{
				yield return null;
			}
			finishedDialogueFrame = Time.frameCount;
		}
		RDBase.PlaySound("sndMenuButtonPush", 1f, levelDialogueGroup, 1f, 0f);

		// Internal names are localized and cut at the first "-" or "(", so "Name - Title (Extra)"
		// shows "Name". The name background is resized to the text plus twice the left inset. This
		// also reassigns the enclosing character variable, which the speed switch reads
		// afterwards.
		void PlayCharacterName(string charName, bool customCharacter = false)
		{
			characterNameBackground.gameObject.SetActive(value: true);
			if (customCharacter)
			{
				characterName.text = charName;
			}
			else
			{
				character = RDUtils.ParseEnum(charName, Character.None);
				characterName.text = RDString.Get("enum.Character." + character + ".short").Split('-')[0].Split('(')[0].Trim();
			}
			RDStringToUIText.Apply(characterName, true, false, 0f);
			characterName.font = RDString.GetAppropiateFontForString(characterName.text);
			float padding = characterName.rectTransform.offsetMin.x * 2f;
			RDUtils.SizeDeltaX(characterNameBackground, characterName.preferredWidth + padding);
		}
	}

	private void SetNotificationImage(string imageName)
	{
		notification_image.sprite = Resources.Load("Notifications/" + imageName, typeof(Sprite)) as Sprite;
	}

	/// <summary>
	/// Turns old bracket actions into tags that run to the end of the line, splitting "name=value"
	/// at '='. Numeric values are percentages: "pitch=150" becomes 1.5, and a missing or
	/// non-integer value makes int.Parse throw. Actions are removed from the list only until a
	/// shout or unrecognized action is met; from then on they all stay, so Say still runs the shout
	/// effect.
	/// </summary>
	private TagInfo[] ConvertObsoleteActions(List<InlineAction> actions)
	{
		List<TagInfo> list = new List<TagInfo>();
		bool flag = true;
		foreach (InlineAction item in actions.ToArray())
		{
			string[] array = item.action.Split('=');
			string text = array[0];
			string text2 = ((array.Length > 1) ? array[1] : null);
			switch (text)
			{
				case "vslow":
					list.Add(new TagInfo
					{
						name = "speed",
						value = gc.ink_vslow_Dialogue_Speed.ToString(),
						start = item.position,
						length = 9999
					});
					break;
				case "slow":
					list.Add(new TagInfo
					{
						name = "speed",
						value = gc.ink_slow_Dialogue_Speed.ToString(),
						start = item.position,
						length = 9999
					});
					break;
				case "normal":
					list.Add(new TagInfo
					{
						name = "speed",
						value = gc.ink_normal_Dialogue_Speed.ToString(),
						start = item.position,
						length = 9999
					});
					break;
				case "fast":
					list.Add(new TagInfo
					{
						name = "speed",
						value = gc.ink_fast_Dialogue_Speed.ToString(),
						start = item.position,
						length = 9999
					});
					break;
				case "vfast":
					list.Add(new TagInfo
					{
						name = "speed",
						value = gc.ink_vfast_Dialogue_Speed.ToString(),
						start = item.position,
						length = 9999
					});
					break;
				case "vvvfast":
					list.Add(new TagInfo
					{
						name = "speed",
						value = gc.ink_vvvfast_Dialogue_Speed.ToString(),
						start = item.position,
						length = 9999
					});
					break;
				case "shout":
					list.Add(new TagInfo
					{
						name = "speed",
						value = gc.ink_shout_Dialogue_Speed.ToString(),
						start = item.position,
						length = 9999
					});
					flag = false;
					break;
				case "excited":
					list.Add(new TagInfo
					{
						name = "speed",
						value = gc.ink_excited_Dialogue_Speed.ToString(),
						start = item.position,
						length = 9999
					});
					break;
				case "pitch":
				case "pitchRange":
				case "volume":
				case "shakeRadius":
				case "waveSpeed":
				case "waveHeight":
				case "swirlSpeed":
				case "swirlRadius":
					list.Add(new TagInfo
					{
						name = text,
						value = (int.Parse(text2) / 100f).ToString(),
						start = item.position,
						length = 9999
					});
					break;
				case "shake":
				case "wave":
				case "swirl":
				case "static":
					list.Add(new TagInfo
					{
						name = text,
						start = item.position,
						length = 9999
					});
					break;
				default:
					flag = false;
					break;
			}
			if (flag)
			{
				actions.Remove(item);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// No sound in the editor tutorial; everything else plays on the level cutscene mixer group.
	/// </summary>
	private void PlaySound(string sound, float volume = 1f)
	{
		if (!isEditorTutorial)
		{
			scrConductor.PlayImmediately(sound, volume, RDUtils.GetMixerGroup("LevelCutscene"));
		}
	}

	/// <summary>
	/// True while either player holds a button and the game is not paused.
	/// </summary>
	private bool InputFaster()
	{
		if (game != null && game.paused)
		{
			return false;
		}
		return RDInput.p1IsPressed || RDInput.p2IsPressed;
	}

	/// <summary>
	/// Counts a press by any player, a mobile touch, or (in debug) Left Control plus a held button.
	/// Outside the editor tutorial, accepting input also blocks touch.
	/// </summary>
	private bool InputNext()
	{
		if (game != null && game.paused)
		{
			return false;
		}
		bool num = (scnBase.isMobile && RDInput.p1Default is RDInputType_Touch && (RDInput.p1Default as RDInputType_Touch).GetTouchDown(0));
		if ((RDInput.anyPlayerPress || (debugSettings.Debug && Input.GetKey(KeyCode.LeftControl) && RDInput.anyPlayerIsPressed)) || num)
		{
			if (!isEditorTutorial)
			{
				RDInput.touchBlocked = true;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Splits "name_expression" at the first underscore, so "Foo_smile" gives "Foo" and "smile",
	/// and a bare "Foo" gives "neutral". A name is internal when it parses as a Character
	/// (case-insensitive). Other names count only inside a game scene whose level has data and a
	/// custom character of that name.
	/// </summary>
	public bool ParsePortrait(string fullName, out bool isInternal, out string charName, out string expression)
	{
		int num = fullName.IndexOf('_');
		if (num != -1)
		{
			int num2 = num + 1;
			expression = fullName.Substring(num2, fullName.Length - num2);
			charName = fullName.Substring(0, num);
		}
		else
		{
			expression = "neutral";
			charName = fullName;
		}
		isInternal = Enum.TryParse<Character>(charName, ignoreCase: true, out var parsedCharacter);
		if (!isInternal)
		{
			if (!(scnBase.instance is scnGame))
			{
				return false;
			}
			LevelBase currentLevel = scnGame.instance.currentLevel;
			if (currentLevel.data == null)
			{
				return false;
			}
			if (!currentLevel.customCharacterData.ContainsKey(charName))
			{
				return false;
			}
		}
		// Inside the level select, while doingRobots is set, Janitor is swapped for
		// RhythmJanitorReal.
		if (parsedCharacter == Character.Janitor && scnLevelSelect.instance
		                                        && scnLevelSelect.doingRobots)
		{
			charName = Character.RhythmJanitorReal.ToString();
		}
		return true;
	}

	/// <summary>
	/// Registers every C# function the Ink script may call on the current story; each new Story
	/// instance needs this call again.
	/// </summary>
	private void BindExternalFunctions()
	{
		if (story == null)
		{
			Debug.Log("story is null!");
			return;
		}
		story.BindExternalFunction("flash", delegate
		{
			scrVfxControl.instance.Flash();
		});
		story.BindExternalFunction("setWordByWord", delegate
		{
			isWordByWord = true;
		});
		story.BindExternalFunction("shakeCam", delegate
		{
			if (scnGame.instance != null)
			{
				scrVfxControl.instance.ShakeCam(20, 5);
			}
			else if (scnLevelSelect.instance != null)
			{
				scnBase.instance.wrldCamera.transform.DOKill(true);
				scnBase.instance.wrldCamera.transform.DOShakePosition(0.5f, 3f, 40, 90f, true);
			}
		});
		// The pause takes effect before the next line RefreshView shows, not in the middle of the
		// current one.
		story.BindExternalFunction("wait", delegate(float seconds)
		{
			shouldWait = true;
			waitTime = seconds;
		});
		story.BindExternalFunction("playSound", delegate(string soundName, float volume)
		{
			PlaySound(soundName, volume);
		});
		story.BindExternalFunction("playMusic", delegate(string name, int crotchetsInBar, float bpm, bool fade)
		{
			conductor.StopSong();
			conductor.crotchetsPerBar = crotchetsInBar;
			conductor.SetBPM(bpm, true);
			conductor.startOfNextBar = conductor.audioPos + scrConductor.latency;
			conductor.PlaySong(name, RDUtils.GetMixerGroup("OtherMusic"));
			printem("Ink playMusic: " + name);
		});
		story.BindExternalFunction("stopMusic", delegate(float fadeDuration)
		{
			scnLevelSelect instance4 = scnLevelSelect.instance;
			if (instance4 != null && instance4.playSongCall != null)
			{
				printe("level select song call killed!");
				instance4.playSongCall.Kill();
			}
			conductor.StopSong(fadeDuration);
			printem("Ink stopMusic");
		});
		story.BindExternalFunction("restartLevelSelectMusic", delegate
		{
			conductor.StopSong();
			scnLevelSelect.instance.StartConductor();
		});
		story.BindExternalFunction("startAmbiences", delegate(float fadeDuration)
		{
			scnLevelSelect instance3 = scnLevelSelect.instance;
			if (instance3 != null)
			{
				instance3.StartAllAmbiences(fadeDuration);
				printem("Ink startAmbiences called in level select");
			}
			LevelBase currentLevel = scnGame.instance?.currentLevel;
			if (currentLevel != null)
			{
				currentLevel.StartAmbiences(fadeDuration);
				printem("Ink startAmbiences called in cutscene level");
			}
		});
		story.BindExternalFunction("stopAmbiences", delegate(float fadeDuration)
		{
			scnLevelSelect instance2 = scnLevelSelect.instance;
			if (instance2 != null)
			{
				instance2.StopAllAmbiences(fadeDuration);
				printem("Ink stopAmbiences called in level select");
			}
			LevelBase currentLevel2 = scnGame.instance?.currentLevel;
			if (currentLevel2 != null)
			{
				currentLevel2.StopAmbiences(fadeDuration);
				printem("Ink stopAmbiences called in cutscene level");
			}
		});
		story.BindExternalFunction("animCharacter", delegate(string cname, string animation)
		{
			scrChar.Named(cname).PlayAnim(animation, true);
		});
		story.BindExternalFunction("playExpression", delegate(string goName, string expression)
		{
			GameObject.Find(goName).GetComponent<scrChar>().PlayExpression(expression);
		});
		// The delay is divided by game speed and also extends waitTime, so waitForAnimations
		// covers the expression change.
		story.BindExternalFunction("playExpressionD", delegate(string goName, string expression, float delay)
		{
			delay /= RDTime.speed;
			DOVirtual.DelayedCall(delay, delegate
			{
				GameObject.Find(goName).GetComponent<scrChar>().PlayExpression(expression);
			});
			WaitForAnimation(delay);
		});
		// Numbers from Ink arrive as int or float, so TryCoerce converts them. moveX/moveY pass
		// NaN for the untouched axis, which MoveTransform keeps.
		story.BindExternalFunctionGeneral("move", delegate(object[] args)
		{
			MoveGameObject((string)TryCoerce<string>(args[0]), (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]), (float)TryCoerce<float>(args[3]));
			return "";
		});
		story.BindExternalFunctionGeneral("move_ease", delegate(object[] args)
		{
			MoveGameObject((string)TryCoerce<string>(args[0]), (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]), (float)TryCoerce<float>(args[3]), (string)TryCoerce<string>(args[4]));
			return "";
		});
		story.BindExternalFunctionGeneral("moveX", delegate(object[] args)
		{
			MoveGameObject((string)TryCoerce<string>(args[0]), (float)TryCoerce<float>(args[1]), float.NaN, (float)TryCoerce<float>(args[2]));
			return "";
		});
		story.BindExternalFunctionGeneral("moveX_ease", delegate(object[] args)
		{
			MoveGameObject((string)TryCoerce<string>(args[0]), (float)TryCoerce<float>(args[1]), float.NaN, (float)TryCoerce<float>(args[2]), (string)TryCoerce<string>(args[3]));
			return "";
		});
		story.BindExternalFunctionGeneral("moveY", delegate(object[] args)
		{
			MoveGameObject((string)TryCoerce<string>(args[0]), float.NaN, (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]));
			return "";
		});
		story.BindExternalFunctionGeneral("moveY_ease", delegate(object[] args)
		{
			MoveGameObject((string)TryCoerce<string>(args[0]), float.NaN, (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]), (string)TryCoerce<string>(args[3]));
			return "";
		});
		story.BindExternalFunctionGeneral("translate", delegate(object[] args)
		{
			MoveGameObject((string)TryCoerce<string>(args[0]), (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]), (float)TryCoerce<float>(args[3]), "", translate: true);
			return "";
		});
		story.BindExternalFunctionGeneral("translate_ease", delegate(object[] args)
		{
			MoveGameObject((string)TryCoerce<string>(args[0]), (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]), (float)TryCoerce<float>(args[3]), (string)TryCoerce<string>(args[4]), translate: true);
			return "";
		});
		story.BindExternalFunctionGeneral("translateX", delegate(object[] args)
		{
			MoveGameObject((string)TryCoerce<string>(args[0]), (float)TryCoerce<float>(args[1]), float.NaN, (float)TryCoerce<float>(args[2]), "", translate: true);
			return "";
		});
		story.BindExternalFunctionGeneral("translateX_ease", delegate(object[] args)
		{
			MoveGameObject((string)TryCoerce<string>(args[0]), (float)TryCoerce<float>(args[1]), float.NaN, (float)TryCoerce<float>(args[2]), (string)TryCoerce<string>(args[3]), translate: true);
			return "";
		});
		story.BindExternalFunctionGeneral("translateY", delegate(object[] args)
		{
			MoveGameObject((string)TryCoerce<string>(args[0]), float.NaN, (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]), "", translate: true);
			return "";
		});
		story.BindExternalFunctionGeneral("runEvent", delegate(object[] args)
		{
			string tag = (string)TryCoerce<string>(args[0]);
			RunLevelEvent(tag);
			printe("running event " + tag);
			return "";
		});
		story.BindExternalFunctionGeneral("translateY_ease", delegate(object[] args)
		{
			MoveGameObject((string)TryCoerce<string>(args[0]), float.NaN, (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]), (string)TryCoerce<string>(args[3]), translate: true);
			return "";
		});
		story.BindExternalFunction("scaleX", delegate(string goName, float x)
		{
			GameObject.Find(goName).transform.ScaleX(x);
		});
		story.BindExternalFunction("scaleY", delegate(string goName, float y)
		{
			Transform scaled = GameObject.Find(goName).transform;
			scaled.localScale = new Vector3(scaled.localScale.x, y, scaled.localScale.z);
		});
		story.BindExternalFunction("scale", delegate(string goName, float x, float y)
		{
			GameObject.Find(goName).transform.ScaleXY(x, y);
		});
		story.BindExternalFunction("darkenBackgrounds", delegate
		{
			scrVfxControl.instance.DarkenBackgrounds(0);
		});
		story.BindExternalFunction("lightenBackgrounds", delegate
		{
			scrVfxControl.instance.LightenBackgrounds(0);
		});
		story.BindExternalFunction("fadeOut", delegate
		{
			scrVfxControl.instance.FadeOut();
		});
		story.BindExternalFunction("fadeIn", delegate
		{
			scrVfxControl.instance.FadeIn();
		});
		story.BindExternalFunctionGeneral("moveCam", delegate(object[] args)
		{
			MoveTransform(game.rooms[0].cameraContainer, (float)TryCoerce<float>(args[0]), (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]), (args.Length > 3) ? (string)TryCoerce<string>(args[3]) : "");
			return "";
		});
		story.BindExternalFunctionGeneral("moveCam_ease", delegate(object[] args)
		{
			MoveTransform(game.rooms[0].cameraContainer, (float)TryCoerce<float>(args[0]), (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]), (string)TryCoerce<string>(args[3]));
			return "";
		});
		story.BindExternalFunctionGeneral("translateCam", delegate(object[] args)
		{
			MoveTransform(game.rooms[0].cameraContainer, (float)TryCoerce<float>(args[0]), (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]), "", translate: true);
			return "";
		});
		story.BindExternalFunctionGeneral("translateCam_ease", delegate(object[] args)
		{
			MoveTransform(game.rooms[0].cameraContainer, (float)TryCoerce<float>(args[0]), (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]), (string)TryCoerce<string>(args[3]), translate: true);
			return "";
		});
		story.BindExternalFunctionGeneral("setColor", delegate(object[] args)
		{
			colorToShow = new Color((float)TryCoerce<float>(args[0]), (float)TryCoerce<float>(args[1]), (float)TryCoerce<float>(args[2]), (float)TryCoerce<float>(args[3]));
			return "";
		});
		// Takes effect on the next line, since Say builds its timing table from timePerChar at the
		// start of a line: speed 2 halves the time per character.
		story.BindExternalFunction("setSpeed", delegate(float speed)
		{
			printem("speed changed to " + speed);
			timePerChar = DefaultTimePerChar / speed;
			return "";
		});
		story.BindExternalFunction("hidePanel", delegate(float seconds)
		{
			printem("hidepanel: " + seconds);
			HideTemporarily(seconds);
		});
		story.BindExternalFunction("waitForAnimations", delegate
		{
			shouldWait = true;
		});
		story.BindExternalFunction("setPanelSide", delegate(string side)
		{
			PanelSide panelPosition = RDUtils.ParseEnum(side, PanelSide.Bottom);
			SetPanelSide(panelPosition);
		});
		// Calls a public, parameterless instance method of the current level by name through
		// reflection.
		story.BindExternalFunction("runLevelMethod", delegate(string methodName)
		{
			LevelBase currentLevel3 = scnGame.instance.currentLevel;
			currentLevel3.GetType().GetMethod(methodName).Invoke(currentLevel3, null);
		});
		story.BindExternalFunction("waitN", delegate(string goName, float x)
		{
			Debug.Log("waitN");
			GameObject.Find(goName).transform.ScaleX(x);
		});
		story.BindExternalFunction("setDialogueType", delegate(string type)
		{
			SetType(type);
		});
		// RefreshView sees the flag change after Continue and swaps panels with a 0.5 s gap.
		story.BindExternalFunction("changeWindowToNotification", delegate(string imageName)
		{
			isNotification = true;
			SetNotificationImage(imageName);
		});
		story.BindExternalFunction("changeWindowToDialogue", delegate
		{
			isNotification = false;
		});
		story.BindExternalFunction("readNarration", delegate(string descID)
		{
			scnGame.instance.currentLevel.NarrateDescription(descID);
		});
		story.BindExternalFunction("forceNarrateSpeakerName", delegate
		{
			lastNarrationChar = string.Empty;
		});
		story.BindExternalFunction("movePaigeToVendingMachine", delegate
		{
			scnLevelSelect.instance.MovePaigeToVendingMachine();
		});
		story.BindExternalFunction("doAthleteWardTransition", delegate
		{
			scnLevelSelect.instance.DoAthleteWardTransition();
		});
		story.BindExternalFunction("doAct5Intro", delegate
		{
			scnLevelSelect.instance.PlayAct5Intro();
		});
		// In the editor this only shows a dialog. In play, it hides the panel, fades after 0.15 s
		// for 1 s, and 1.2 s later goes to the level select, about 1.35 s in all.
		story.BindExternalFunction("endCutscene", delegate
		{
			if (editorMode)
			{
				editor.dialog.Show("endCutscene() has been called on ink.", new string[1] { "Ok" }, delegate(int selectedOption)
				{
					editor.dialog.Hide();
				});
				return;
			}
			HidePanel();
			printe("endCutscene");
			DOVirtual.DelayedCall(0.15f, delegate
			{
				Vfx.FadeOut(1f);
				conductor.StopSong(1f);
				game.currentLevel.StopAmbiences(1f);
				DOVirtual.DelayedCall(1.2f, delegate
				{
					scnBase.GoToLevelSelect();
				});
			});
		});
		story.BindExternalFunction("doIntimateCutsceneEvent1", delegate
		{
			StartCoroutine(DoIntimateCutsceneEvent1());
			return "";
		});
		story.BindExternalFunction("setAlignment", delegate(string alignment)
		{
			textAlignment = RDUtils.ParseEnum(alignment, TextAnchor.UpperLeft);
		});
	}

	/// <summary>
	/// Runs the level events tagged act1cutevent3 to act1cutevent10, 0.6 s apart in scaled time, so
	/// the last one fires after 4.8 s.
	/// </summary>
	private IEnumerator DoIntimateCutsceneEvent1()
	{
		for (int i = 3; i <= 10; i++)
		{
			yield return new WaitForSeconds(0.6f);
			RunLevelEvent("act1cutevent" + i);
		}
	}

	/// <summary>
	/// Keeps the longest requested duration. RefreshView waits it out only when shouldWait is set,
	/// for example by waitForAnimations.
	/// </summary>
	private void WaitForAnimation(float seconds)
	{
		waitTime = Mathf.Max(waitTime, seconds);
	}

	/// <summary>
	/// Hides the panel and makes RefreshView wait the given seconds before the next line, which
	/// shows the panel again.
	/// </summary>
	private void HideTemporarily(float seconds = 0f)
	{
		HidePanel();
		shouldWait = true;
		waitTime = seconds;
	}

	private void RunLevelEvent(string tag)
	{
		game.currentLevel.RunEventsWithTag(tag);
	}

	private void MoveGameObject(string goName, float x, float y, float duration, string easeString = null, bool translate = false)
	{
		GameObject gameObject = GameObject.Find(goName);
		if (gameObject == null)
		{
			printem("Couldn't find GameObject named " + goName);
			return;
		}
		Transform transform = gameObject.transform;
		MoveTransform(transform, x, y, duration, easeString, translate);
	}

	/// <summary>
	/// NaN keeps an axis: absolute moves keep the current value and relative moves add 0. From
	/// (1,1), translate x=2 gives (3,1) and absolute x=2 gives (2,1). A duration of 0 or less snaps
	/// into place; in every case the duration feeds WaitForAnimation.
	/// </summary>
	private void MoveTransform(Transform t, float x, float y, float duration, string easeString = null, bool translate = false)
	{
		Ease ease = (string.IsNullOrEmpty(easeString) ? Ease.Linear : RDUtils.ParseEnum(easeString, Ease.Linear));
		if (float.IsNaN(x))
		{
			x = (translate ? 0f : t.localPosition.x);
		}
		if (float.IsNaN(y))
		{
			y = (translate ? 0f : t.localPosition.y);
		}
		Vector3 endValue = (translate ? t.localPosition.AddXY(x, y) : t.localPosition.WithXY(x, y));
		if (duration > 0f)
		{
			t.DOLocalMove(endValue, duration).SetEase(ease);
		}
		else
		{
			t.localPosition = endValue;
		}
		WaitForAnimation(duration);
	}

	/// <summary>
	/// Returns a boxed value for the caller to cast. Float to int uses Mathf.Round, which rounds
	/// halves to even (2.5 becomes 2); a nonzero int is true; anything becomes a string via
	/// ToString. Other mismatches log and return null.
	/// </summary>
	private object TryCoerce<T>(object value)
	{
		if (value == null)
		{
			return null;
		}
		if (value is T)
		{
			return (T)value;
		}
		if (value is float && typeof(T) == typeof(int))
		{
			return (int)Mathf.Round((float)value);
		}
		if (value is int && typeof(T) == typeof(float))
		{
			return (float)(int)value;
		}
		if (value is int && typeof(T) == typeof(bool))
		{
			return ((int)value != 0) ? true : false;
		}
		if (typeof(T) == typeof(string))
		{
			return value.ToString();
		}
		print("Failed to cast " + value.GetType().Name + " to " + typeof(T).Name);
		return null;
	}

	/// <summary>
	/// Changes the conductor now and stores the play style that DialogueEnded applies when the
	/// dialogue finishes.
	/// </summary>
	public RDInk Freeze(PlayStyleChange changeAtStart = PlayStyleChange.Prolong, PlayStyleChange changeAfterDialogue = PlayStyleChange.OnNextBar)
	{
		printem($"<color=cyan>changeAtStart {changeAtStart}, changeAfterDialogue {changeAfterDialogue}</color>");
		conductor.Freeze(changeAtStart);
		exitPlayStyleCache = changeAfterDialogue;
		return this;
	}

	/// <summary>
	/// Sets the counter after Freeze, which sets the play style to Prolong.
	/// </summary>
	public RDInk Prolong(int numberOfBars = 0)
	{
		Freeze();
		conductor.playStyleTempCounter = numberOfBars;
		return this;
	}

	public RDInk Loop()
	{
		Freeze(PlayStyleChange.Loop);
		return this;
	}

	/// <summary>
	/// These only choose the play style applied at the end, without changing the conductor now.
	/// </summary>
	public RDInk WaitForNextBarOnEnd()
	{
		exitPlayStyleCache = PlayStyleChange.OnNextBar;
		return this;
	}

	public RDInk JumpOnEnd()
	{
		exitPlayStyleCache = PlayStyleChange.Immediately;
		return this;
	}

	public RDInk LoopOnEnd()
	{
		exitPlayStyleCache = PlayStyleChange.Loop;
		return this;
	}

	public RDInk BeatLoopOnlyOnEnd()
	{
		exitPlayStyleCache = PlayStyleChange.BeatLoopOnly;
		return this;
	}
}
