/*
 * Speaks menu, gameplay and instruction text through one persistent NarrationHandler, on Mac,
 * Windows and Linux only. Callers build text with Set, which appends element names, pauses,
 * positions and descriptions to currentSpeech. Say then either queues the accumulated text or
 * interrupts current speech with it. Update reads the F1, F5, F6, F7 and F8 hotkeys and drains the
 * queue one message at a time whenever the handler is not speaking. Instructions are kept apart in
 * instructionSpeech, built from NarrationData actions and spoken on F1; the static API forwards to
 * the single instance set in Awake.
 */
using RDTools;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Narration : RDBase
{
	#region Public Members

	[HideInInspector]
	public static bool IsEnabled => instance.isEnabled;

	[HideInInspector]
	public static bool IsAvailable
	{
		get
		{
			return scnBase.isMac || scnBase.isWindows || scnBase.isLinux;
		}
	}

	/// <summary>
	/// Localized pause markers; AddPause checks all six of these when deciding whether text already
	/// ends in a pause.
	/// </summary>
	public static string ShortPause => RDString.Get("narration.shortPause");
	public static string ShortPause1 => RDString.Get("narration.shortPause1");
	public static string ShortPause2 => RDString.Get("narration.shortPause2");

	public static string LongPause => RDString.Get("narration.longPause");
	public static string LongPause1 => RDString.Get("narration.longPause1");
	public static string LongPause2 => RDString.Get("narration.longPause2");

	/// <summary>
	/// When set, the F6, F7 and F8 hotkeys are ignored, so those narration settings cannot be
	/// toggled from the keyboard.
	/// </summary>
	[HideInInspector]
	public static bool lockToggleHotkeys;

	/// <summary>
	/// Set by F1; after that, Say and SetInstructions log their text through
	/// RDBaseDllDummy.printem.
	/// </summary>
	[HideInInspector]
	public static bool printToConsole;

	#endregion

	#region Private Fields

	[SerializeField] private NarrationData data;

	/// <summary>
	/// The single live instance; every static member dereferences it, so they all need Awake to
	/// have run first.
	/// </summary>
	private static Narration instance;

	private NarrationHandler narrationHandler;

	/// <summary>
	/// Actions gathered for the next instruction text; InternalSetInstructions reads this list and
	/// then empties it.
	/// </summary>
	private List<NarrationAction> currentActions = new List<NarrationAction>();

	/// <summary>
	/// First-in-first-out queue of category-tagged messages, spoken from the front by
	/// HandleQueueMessages; the tags let a toggle purge pending messages of one kind.
	/// </summary>
	private List<(NarrationCategory, string)> messages = new List<(NarrationCategory, string)>();

	private bool navigationMessagesEnabled = true;

	private bool isEnabled = false;

	/// <summary>
	/// Text accumulated by Set calls until a Say speaks or queues it and resets it.
	/// </summary>
	private string currentSpeech = "";
	private string instructionSpeech = "";

	/// <summary>
	/// Row id last narrated by InternalNarrateRowInfo; -1 means none, so the next sound-only update
	/// is narrated in full.
	/// </summary>
	private int lastNarratedRowID = -1;

	// The "lastElementType" is used to make "ReportPosition.Once" work!
	private ElementType lastElementType;

	/// <summary>
	/// Copy of the last non-instruction speech, replayed by F5.
	/// </summary>
	private string lastNonInstructionSpeech = "";

	// Cache of ItemLength for selectable elements in a list (Slider value, Options dropdown-list, ...)
	private int cachedItemsLength;

	/// <summary>
	/// False until the first available Update applies the persisted SAPI preference.
	/// </summary>
	private bool firstCheckToSAPI;

	#endregion

	#region Unity Lifecycle

	private void Awake()
	{
		// The first instance claims the singleton and survives scene loads; any later copy
		// destroys its whole GameObject.
		if (instance == null)
		{
			instance = this;

			narrationHandler = new NarrationHandler_Default();

			DontDestroyOnLoad(this);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	private void Update()
	{
		if (!IsAvailable) return;

		// Runs once, on the first frame that passes the platform check.
		if (!firstCheckToSAPI)
		{
			firstCheckToSAPI = true;
			ToggleSAPI(Persistence.GetForceSAPINarration());
		}

		if (Input.GetKeyDown(KeyCode.F8) && !lockToggleHotkeys) ToggleNarration();

		// The other hotkeys and queue draining run only while narration is enabled, while F8 works
		// either way, so narration can be switched back on.
		if (isEnabled)
		{
			HandleInputs();
			HandleQueueMessages();
		}
	}

	#endregion

	#region Methods

	private void HandleInputs()
	{
		// |conditional narration inputs|

		if (Input.GetKeyDown(KeyCode.F1))
		{
			printToConsole = true;
			SayInstructions();
		}

		if (Input.GetKeyDown(KeyCode.F5))
		{
			Say(lastNonInstructionSpeech, NarrationCategory.Navigation);
		}

		if (Input.GetKeyDown(KeyCode.F6) && !lockToggleHotkeys) ToggleNarrationDescription();

		if (Input.GetKeyDown(KeyCode.F7) && !lockToggleHotkeys) ToggleNarrationSubtitles();
	}

	private void HandleQueueMessages()
	{
		// At most one message starts per frame, and only after the handler stops speaking, so
		// queued messages play in order without overlapping.
		if (messages.Count > 0 && !narrationHandler.IsSpeaking)
		{
			narrationHandler.Say(messages[0].Item2);
			messages.RemoveAt(0);
		}
	}

	private void ToggleNarrationDescription()
	{
		// The new value is the inverse of the persisted setting. Disabling also drops queued
		// Description messages so none play afterwards, and the confirmation is spoken as a
		// Notification, which follows the master narration setting.
		bool value = !InternalCheckCategoryEnabled(NarrationCategory.Description);

		Persistence.SetNarrateDescriptions(value);

		string soundToPlay = value ? "sndNarrationDescriptionEnabled" : "sndNarrationDescriptionDisabled";

		if (!value) RemoveMessagesOfCategory(NarrationCategory.Description);

		scrConductor.PlayImmediately(soundToPlay, 1, RDUtils.GetMixerGroup("InterfaceSoundsParent"), 1, 0, false, true);

		Say(RDString.Get(value ? "narration.descriptionsEnabled" : "narration.descriptionsDisabled"), NarrationCategory.Notification);
	}

	private void ToggleNarrationSubtitles()
	{
		// Mirrors the description toggle: flips the persisted value and purges queued Subtitles
		// messages when turned off.
		bool value = !InternalCheckCategoryEnabled(NarrationCategory.Subtitles);

		Persistence.SetNarrateSubtitles(value);

		string soundToPlay = value ? "sndNarrationSubtitlesEnabled" : "sndNarrationSubtitlesDisabled";

		if (!value) RemoveMessagesOfCategory(NarrationCategory.Subtitles);

		scrConductor.PlayImmediately(soundToPlay, 1, RDUtils.GetMixerGroup("InterfaceSoundsParent"), 1, 0, false, true);

		Say(RDString.Get(value ? "narration.subtitlesEnabled" : "narration.subtitlesDisabled"), NarrationCategory.Notification);
	}

	private void ToggleNarration()
	{
		// Flips the persisted flag, then reloads, which updates isEnabled, stops speech and plays
		// the feedback sound; the spoken confirmation is given only when narration ends up on.
		Persistence.SetNarration(!isEnabled);

		LoadNarration(true);

		if (isEnabled) Say(RDString.Get("narration.enabled"), NarrationCategory.Notification);
	}

	private void RemoveMessagesOfCategory(NarrationCategory category)
	{
		messages.RemoveAll(item => item.Item1 == category);
	}

	private void AddAvailableActions(NarrationActionName actionName)
	{
		if (currentActions == null) currentActions = new List<NarrationAction>();

		// Only the first NarrationData entry with a matching name is added; an unknown name adds
		// nothing.
		foreach (NarrationAction action in data.actions)
		{
			if (action.actionName == actionName)
			{
				currentActions.Add(action);
				break;
			}
		}
	}

	private void InternalSet(string speech, int itemIndex = -1, int itemsLength = -1, ElementType elementType = ElementType.None, object typeData = null, string description = null, bool isDialogue = false)
	{
		// Menus and lists read their name, plus a template with [itemsLength] filled in when
		// position reporting allows; that length is cached for later items that pass -10. Other
		// elements are wrapped in a per-type template that replaces [name].
		string theSpeech = speech;
		speech = "";

		if (elementType == ElementType.VerticalMenu || elementType == ElementType.VerticalList ||
			elementType == ElementType.HorizontalMenu || elementType == ElementType.HorizontalList)
		{
			speech = theSpeech;

			if (ReportPositionEnabled(true))
			{
				speech = AddPause(speech, ShortPause);

				speech += RDString.Get("narration." + elementType.ToString());
				speech = speech.Replace("[itemsLength]", itemsLength.ToString());

				cachedItemsLength = itemsLength;
			}
		}
		else
		{
			if (elementType == ElementType.Button) theSpeech = RDString.Get("narration.Button").Replace("[name]", theSpeech);
			if (elementType == ElementType.Tab) theSpeech = RDString.Get("narration.Tab").Replace("[name]", theSpeech);
			if (elementType == ElementType.Link) theSpeech = RDString.Get("narration.Link").Replace("[name]", theSpeech);
			if (elementType == ElementType.Inputfield) theSpeech = RDString.Get("narration.Inputfield").Replace("[name]", theSpeech);

			// If earlier Set text holds a [currentSelection] placeholder, this element's text
			// fills it in place instead of being appended.
			if (currentSpeech.Contains("[currentSelection]"))
				currentSpeech = currentSpeech.Replace("[currentSelection]", theSpeech);
			else
				speech += theSpeech;
		}

		if (elementType == ElementType.Selection)
		{
			// Selection elements append typeData's string form, so typeData must be non-null for
			// them.
			speech = AddPause(speech, ShortPause) + typeData.ToString();
		}

		if (!RDUtils.IsNullOrEmpty(description)) speech = AddPause(speech, ShortPause) + description;

		// Append the position of the element - when necessary
		if (ReportPositionEnabled(false) && itemIndex >= 0)
		{
			// For example, itemIndex 2 with itemsLength 5 appends the itemIndex template with
			// [index] 2 and [itemsLength] 5. A length of -10 takes cachedItemsLength from the last
			// menu or list header.
			if (itemsLength >= 0 || cachedItemsLength >= 0)
			{
				speech = AddPause(speech, ShortPause) + RDString.Get("narration.itemIndex");

				speech = speech.Replace("[index]", itemIndex.ToString());

				// Some elements may use the cached array length
				if (itemsLength == -10) itemsLength = cachedItemsLength;

				speech = speech.Replace("[itemsLength]", itemsLength.ToString());
			}
		}

		// Dialogue lines end without the long pause; every other piece is closed with one so
		// consecutive Set calls stay separated.
		if (!isDialogue) speech = AddPause(speech, LongPause);

		currentSpeech += speech;
		// Recorded for ReportPosition.Once, which reports an item's position only right after a
		// menu or list.
		lastElementType = elementType;
	}

	private void InternalSay(string speech, NarrationCategory category, int itemIndex, int itemsLength, ElementType elementType, object typeData, string description, bool flipCategoryQueueBehaviour = false, params NarrationActionName[] actions)
	{
		// A disabled category adds nothing here, but any text left in currentSpeech by earlier Set
		// calls remains.
		if (InternalCheckCategoryEnabled(category)) InternalSet(speech, itemIndex, itemsLength, elementType, typeData, description, category == NarrationCategory.Dialogue);

		bool isInstruction = category == NarrationCategory.Instruction;

		// Instruction text or attached actions replace the stored instructions; other messages
		// without actions leave them as they are.
		if (isInstruction || (actions != null && actions.Length > 0))
		{
			InternalSetInstructions(isInstruction ? speech : "", actions);
		}

		// We need to keep two narration variables cause instructions may overwrite things we want to read later
		if (category != NarrationCategory.Instruction)
		{
			lastNonInstructionSpeech = currentSpeech;
		}

		// currentSpeech is reset only inside this block; if the handler or the category is
		// disabled, the text stays and is prefixed to the next message that is spoken.
		if (narrationHandler.IsEnabled && InternalCheckCategoryEnabled(category))
		{
			// Navigation interrupts by default and every other category queues;
			// flipCategoryQueueBehaviour swaps this, and SayInstructions passes true so
			// instructions interrupt.
			bool queue = category != NarrationCategory.Navigation;

			if (flipCategoryQueueBehaviour) queue = !queue;

			if (category == NarrationCategory.Unknown) Debug.LogWarning($"Unimplemented narration category for message: \"{currentSpeech}\"");
			if (printToConsole) RDBaseDllDummy.printem($"QUEUE: {queue}, CATEGORY: {category}, {currentSpeech}");

			if (queue)
				messages.Add((category, currentSpeech));
			else
			{
				// Interrupting discards all pending messages and stops current speech before
				// speaking this message at once.
				messages = new List<(NarrationCategory category, string)>();
				narrationHandler.Stop();
				narrationHandler.Say(currentSpeech);
			}

			currentSpeech = "";
		}
	}

	private void InternalSetInstructions(string speech = "", params NarrationActionName[] actions)
	{
		instructionSpeech = speech;

		if (actions != null)
		{
			for (int i = 0; i < actions.Length; i++)
			{
				AddAvailableActions(actions[i]);
			}
		}

		// The first action follows the instruction after a long pause, and later actions are
		// joined with a short pause. AddPause adds nothing to empty text, so action-only
		// instructions start directly with the first action.
		if (currentActions.Count > 0)
		{
			for (int i = 0; i < currentActions.Count; i++)
			{
				if (i == 0) instructionSpeech = AddPause(instructionSpeech, LongPause);
				else instructionSpeech += ShortPause;

				instructionSpeech += currentActions[i].GetNarration();
			}
		}

		// print instructions
		if (printToConsole) RDBaseDllDummy.printem("Set instructions: " + instructionSpeech);

		// Empty the actions
		currentActions = new List<NarrationAction>();
	}

	private void SayInstructions()
	{
		// Re-speaks the stored text as an interrupting Instruction message; Say's instruction path
		// reassigns instructionSpeech with that same text.
		Say(instructionSpeech, NarrationCategory.Instruction, true);
	}

	/// <param name="customRowLength">Pass NULL to use: row.rowLengthForNarration</param>
	/// <param name="customPattern">Pass NULL to use: row.show</param>
	private void InternalNarrateRowInfo(Row row, NarrateInfoType infoType, bool soundOnly = false, bool narrateSkipBeats = true, string customPattern = null, bool skipsUnstable = false, RDPlayer customPlayer = RDPlayer.AutoDetect, int? customRowLength = null)
	{
		if (!isEnabled) return;

		string patient;
		// Custom characters are named by their animation data, built-in ones by a localized short
		// name.
		Character tempCharacter = row.ent.character.character;

		if (tempCharacter != Character.Custom)
			patient = RDString.Get($"enum.Character.{tempCharacter}.short");
		else
			patient = row.ent.character.customAnimation.data.name;

		string speech = "";
		string part = "";
		// 1 and 2 mark the doctor online and offline messages, which also need [doctorName] and
		// the status word filled in.
		int type = 0;

		switch (infoType)
		{
			case NarrateInfoType.Connect:
				part = "narration.patient.connect";
				break;
			case NarrateInfoType.Update:
				part = "narration.patient.update";
				break;
			case NarrateInfoType.Disconnect:
				part = "narration.patient.disconnect";
				break;
			case NarrateInfoType.Online:
				part = "narration.doctor.announceOnline";
				type = 1;
				break;
			case NarrateInfoType.Offline:
				part = "narration.doctor.announceOffline";
				type = 2;
				break;
		}

		// Don't repeat the skipbeats when nothing more is visible
		if (soundOnly && infoType == NarrateInfoType.Update && narrateSkipBeats && lastNarratedRowID == row.id)
		{
			// The same row narrated again as sound-only speaks only the skipped-beat list, without
			// the name or length.
			speech = GetSkipSpeech(row, customPattern, skipsUnstable);
		}
		else
		{
			// Disregard soundOnly as it's unused in Online/Offline messages
			if (!soundOnly)
			{
				speech = RDString.Get(part).Replace("[patientName]", patient);

				if (type == 1)
				{
					speech = speech.Replace("[doctorName]", RDString.Get($"narration.doctor.{row.cpuCharacter}"));
					speech = speech.Replace("[online]", RDString.Get("narration.doctor.online"));
				}
				else if (type == 2)
				{
					speech = speech.Replace("[doctorName]", RDString.Get($"narration.doctor.{row.cpuCharacter}"));
					speech = speech.Replace("[offline]", RDString.Get("narration.doctor.offline"));
				}
			}
			else if (infoType != NarrateInfoType.Offline)
				speech = patient;

			// Include row length on non-disconnect patients
			if (row.rowType == RowType.Classic && infoType != NarrateInfoType.Disconnect)
			{
				// Connect and Update on classic rows also get the length and skipped beats;
				// Disconnect gets only the name.
				speech += GetRowLengthSpeech(row, customRowLength);

				if (narrateSkipBeats)
				{
					speech += " ";
					speech += GetSkipSpeech(row, customPattern, skipsUnstable);
				}
			}
		}

		if (GC.twoPlayerMode)
		{
			// In two-player mode the player name is prefixed, taken from the row's
			// multiplayerToChangeInto unless a player is given; any other player adds nothing.
			string playerSpeech = customPlayer == RDPlayer.AutoDetect ? GetPlayerSpeech(row) : GetPlayerSpeech(customPlayer);

			if (playerSpeech != string.Empty)
			{
				speech = playerSpeech + " " + speech;
			}
		}

		Say(speech, NarrationCategory.Notification);

		// Used to prevent narrating the same line as SOUND ONLY when the line is fully exhausted
		lastNarratedRowID = row.id;
	}

	private string GetRowLengthSpeech(Row row, int? customRowLength)
	{
		// A null value falls back to the row's own length, while the public NarrateRowInfo
		// defaults to -1, which yields no length speech. A length of 5 yields a space plus the
		// rowLength template with [amount] 5; 7 or any negative value yields an empty string.
		int rowLength = customRowLength ?? row.rowLengthForNarration;

		if (rowLength == 7 || rowLength < 0) return string.Empty;

		string speech = RDString.Get("narration.patient.rowLength").Replace("[amount]", rowLength.ToString());
		return " " + speech;
	}

	private string GetSkipSpeech(Row row, string customPattern, bool skipsUnstable)
	{
		// Use NULL to get patient hit schema
		bool[] show = new bool[6];

		// The initial six-element array is replaced either way. For example, show {true, false,
		// true, true, false, true} yields [beats] "2 5", and an all-true pattern uses the
		// skipBeatsNone text.
		if (customPattern == null) show = row.show;
		else show = Row.ShowBeatsFromString(customPattern);

		string temp = "";
		string speech;

		for (int i = 0; i < show.Length; i++)
		{
			if (!show[i])
			{
				temp += (i + 1).ToString(); // Add beat index to skip speech
				temp += " "; //Append an empty space to split the beat index numbers
			}
		}

		if (temp == "") speech = RDString.Get("narration.patient.skipBeatsNone");
		else speech = RDString.Get("narration.patient.skipBeats").Replace("[beats]", temp.TrimEnd());

		// [unstable] is filled with the unstable text or removed.
		speech = speech.Replace("[unstable]", skipsUnstable ? RDString.Get("narration.patient.skipsUnstable") : "");

		return speech;
	}

	private string GetPlayerSpeech(Row row)
	{
		return GetPlayerSpeech(row.multiplayerToChangeInto);
	}

	private string GetPlayerSpeech(RDPlayer player)
	{
		string speech = player switch
		{
			RDPlayer.P1 => RDString.Get("narration.gameplay.player1"),
			RDPlayer.P2 => RDString.Get("narration.gameplay.player2"),
			_ => "",
		};
		return speech;
	}

	private string AddPause(string speech, string newPause)
	{
		// Empty text gets no pause, so a pause never leads a message.
		if (RDUtils.IsNullOrEmpty(speech)) return speech;

		string sp0 = RDString.Get("narration.shortPause");
		string sp1 = RDString.Get("narration.shortPause1");
		string sp2 = RDString.Get("narration.shortPause2");
		string lp0 = RDString.Get("narration.longPause");
		string lp1 = RDString.Get("narration.longPause1");
		string lp2 = RDString.Get("narration.longPause2");

		List<string> pauseList = new List<string>
		{
			sp0,
			sp1,
			sp2,
			lp0,
			lp1,
			lp2
		};

		bool endsWithPause = false;

		// Each of the six pauses is checked in turn. A full match only marks the text, while text
		// that ends in just a pause's first character has every trailing copy of that character
		// trimmed and the full pause appended. newPause is added only when nothing matched.
		foreach (string pause in pauseList)
		{
			if (speech.EndsWith(pause))
				endsWithPause = true;
			else if (speech.EndsWith(pause[0]))
			{
				endsWithPause = true;
				speech = speech.TrimEnd(pause[0]) + pause;
			}
		}

		if (!endsWithPause) speech += newPause;

		return speech;
	}

	private void InternalClear(bool clearInstructions = true)
	{
		currentSpeech = "";
		if (clearInstructions) instructionSpeech = "";
	}

	private bool InternalCheckCategoryEnabled(NarrationCategory category)
	{
		// Description and Subtitles follow their persisted toggles, Navigation follows the runtime
		// flag from ToggleNavigationMessages, and every other category follows the master
		// narration setting.
		bool enabled = category switch
		{
			NarrationCategory.Description => Persistence.GetNarrateDescriptions(),
			NarrationCategory.Subtitles => Persistence.GetNarrateSubtitles(),
			NarrationCategory.Navigation => navigationMessagesEnabled,
			_ => Persistence.GetNarration(),
		};
		return enabled;
	}

	private bool ReportPositionEnabled(bool isMenuOrList)
	{
		// Level select uses its own persisted setting; all other menus share a second one.
		ReportPosition i = scnLevelSelect.instance != null ? Persistence.GetLevelSelectReportPosition() : Persistence.GetOtherMenusReportPosition();

		switch (i)
		{
			case ReportPosition.Always: return true;
			case ReportPosition.Never: return false;

			case ReportPosition.Once:
			{
				// With Once, menu and list headers always report, and an item reports only when
				// the previous Set was a menu or list, so the position is spoken once on entering
				// it.
				if (isMenuOrList) return true;

				return lastElementType == ElementType.VerticalMenu ||
					   lastElementType == ElementType.VerticalList ||
					   lastElementType == ElementType.HorizontalMenu ||
					   lastElementType == ElementType.HorizontalList;
			}

			default: return false;
		}
	}

	private void EnableAccessability(bool feedback = false)
	{
		// Clears built text and stops speech before the handler is switched.
		StopSpeaking();

		if (feedback) PlayNarrationFeedback(isEnabled);

		narrationHandler.EnableAccessability(isEnabled);
	}

	public static void Set(string speech, ElementType elementType, int itemsLength)
	{
		instance.InternalSet(speech, elementType: elementType, itemsLength: itemsLength);
	}

	/// <summary>
	/// Set only builds text; nothing is spoken until the next Say on an enabled category.
	/// </summary>
	public static void Set(string speech, int itemIndex = -1, int itemsLength = -1, ElementType elementType = ElementType.None, object typeData = null, string description = null, bool isDialogue = false)
	{
		instance.InternalSet(speech, itemIndex, itemsLength, elementType, typeData, description, isDialogue);
	}

	public static void Say(string speech, NarrationCategory category = NarrationCategory.Unknown, bool interrupt = false, params NarrationActionName[] actionNames)
	{
		instance.InternalSay(speech, category, -1, -1, ElementType.None, null, null, interrupt, actionNames);
	}

	public static void Say(string speech, NarrationCategory category, int itemIndex, int itemsLength, ElementType elementType, object typeData = null, string description = null, bool interrupt = false, params NarrationActionName[] actions)
	{
		instance.InternalSay(speech, category, itemIndex, itemsLength, elementType, typeData, description, interrupt, actions);
	}

	public static void SetInstructions(string speech = "", params NarrationActionName[] actions)
	{
		instance.InternalSetInstructions(speech, actions);
	}

	/// <param name="customRowLength">Pass NULL to use: row.rowLengthForNarration</param>
	/// <param name="customPattern">Pass NULL to use: row.show</param>
	public static void NarrateRowInfo(Row row, NarrateInfoType infoType = NarrateInfoType.Connect, bool soundOnly = false, bool narrateSkipBeats = true, string customPattern = null, bool skipsUnstable = false, RDPlayer customPlayer = RDPlayer.AutoDetect, int? customRowLength = -1)
	{
		instance.InternalNarrateRowInfo(row, infoType, soundOnly, narrateSkipBeats, customPattern, skipsUnstable, customPlayer, customRowLength);
	}

	public static bool CheckCategoryEnabled(NarrationCategory category)
	{
		return instance.InternalCheckCategoryEnabled(category);
	}

	public static void Clear(bool clearInstructions = true)
	{
		instance.InternalClear(clearInstructions);
	}

	public static void Stop()
	{
		instance.narrationHandler.Stop();
	}

	public static void StopSpeaking()
	{
		Clear();
		Stop();
	}

	public static void InitializeNarrateRowInfo()
	{
		// Resets the repeat check so the next row update is narrated in full.
		instance.lastNarratedRowID = -1;
	}

	public static void ToggleNavigationMessages(bool toggle)
	{
		instance.navigationMessagesEnabled = toggle;

		// Disabling also removes Navigation messages already queued.
		if (!toggle) instance.RemoveMessagesOfCategory(NarrationCategory.Navigation);
	}

	/// <summary>
	/// Plays narration feedback sound
	/// </summary>
	public static void PlayNarrationFeedback(bool enabled)
	{
		scrConductor.PlayImmediately(enabled ? "sndNarrationEnabled" : "sndNarrationDisabled", 1, RDUtils.GetMixerGroup("InterfaceSoundsParent"), 1, 0, false, true);
	}

	/// <param name="feedback">Play the "Narration enabled / Narration disabled" feedback sound</param>
	public static void LoadNarration(bool feedback = false)
	{
		// Narration is on only when the platform is available and the persisted setting is on;
		// speed and volume are reapplied from storage on each load.
		instance.isEnabled = IsAvailable && Persistence.GetNarration();
		instance.EnableAccessability(feedback);

		instance.narrationHandler.SetSpeed(Persistence.GetSpeechRate());
		instance.narrationHandler.SetVolume(Persistence.GetSpeechVolume());
	}

	public static void ForceNarrationOn(bool feedback = false)
	{
		// Ignores the persisted setting and turns narration on for any available platform, without
		// the feedback sound.
		instance.isEnabled = IsAvailable;

		instance.EnableAccessability();
	}

	/// Toggle SAPI on and off.
	public static void ToggleSAPI(bool enable)
	{
		instance.narrationHandler.ToggleSAPI(enable);
	}

	public static void SetSpeed(int speed)
	{
		instance.narrationHandler.SetSpeed(speed);
	}

	public static void SetVolume(int volume)
	{
		instance.narrationHandler.SetVolume(volume);
	}

	#endregion
}
