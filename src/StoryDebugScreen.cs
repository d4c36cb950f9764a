/*
 * Debug panel that rewrites save progress to jump the story to a chosen point, and that fetches
 * localization sheets. Start builds an ordered list of story steps, each an action that writes
 * persistence state, fills the dropdown with their names, and wires the toggles, buttons and
 * password field. Picking a step resets progress and replays every step from the first up to the
 * chosen one, so each step builds on the state left by earlier ones; it then saves and reloads
 * level select. Update shows the panel only in debug mode and lets keys 1 to 4 set the selected
 * level's rank in debug or booth mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RDTools;
using UnityEngine;
using UnityEngine.UI;

public class StoryDebugScreen : MonoBehaviour {
    /// <summary>
    /// A dropdown entry: the action writes the save state for reaching this point and receives true
    /// only when it is the target step; color tints its dropdown row and defaults to the first act
    /// color.
    /// </summary>
    private class StoryStep {
        public readonly string name;
        public readonly Action<bool> action;
        public readonly Color color;

        public StoryStep(string name, Action<bool> action, Color? color = null) {
            this.action = action;
            this.name = name;
            this.color = color ?? actColors[0];
        }

        /// <summary>
        /// Builds a step that marks the level passed and makes it the last played; act indexes
        /// actColors, so it must lie from 0 to 7.
        /// </summary>
        public static StoryStep Passed(int act, Level level) =>
            new StoryStep("Passed " + GC.levelMetadata[level].id,
                endHere => {
					int nPassed = GC.levelMetadata[level].type == LevelType.Intermission ? 15 : 3;
					Persistence.SetLevelRank(level, nPassed, true, true);
					Persistence.SetLastPlayedLevel(level);
					// Clearing this flag leaves the passed-level cutscene pending; later
					// "[Watched" steps set it back to true.
					Persistence.SetPlayedPassedLevelCutscene(false);
				},
                actColors[act]
            );
    }

    /// <summary>
    /// Static, so the expanded state carries over to later instances of this screen; Start applies
    /// it.
    /// </summary>
    public static bool expanded = false;
    public Button expandButton;
    public Dropdown storyDropdown;
    public Toggle paigeStays, instantDialog;
    public GameObject screenContainer;
    public GameObject buttonsContainer;
    public Button fetchLocButton;
    public Button fetchInkButton;
    public Dropdown locDropdown;
    public Dropdown inkDropdown;
    public InputField passwordInput;


    /// <summary>
    /// Rebuilt in each Start; its indexes match the dropdown's option order, which
    /// FastForwardToStoryStep and OnDropdownOpened rely on.
    /// </summary>
    private static StoryStep[] storySteps;
	/// <summary>
	/// Must be declared above actColors: static initializers run in text order, and otherwise entry
	/// 0 would be the default Color.
	/// </summary>
	private static readonly Color DefaultColor = "CACACAFF".HexToColor();
	private static readonly Color[] actColors = {
		DefaultColor,
		"90C7E7FF".HexToColor(),
		"E08F8FFF".HexToColor(),
		"DDC582FF".HexToColor(),
		"AC7454FF".HexToColor(),
		"42DA6FFF".HexToColor(),
		"D98FE0FF".HexToColor(),
		"b80f0fff".HexToColor()
	};

	private void Start() {
		// Order matters because steps are replayed cumulatively; for example, "A Rank on 2-1"
		// follows the Pre-Act 5 step and precedes passing CareLess.
		storySteps = new[] {
			new StoryStep("[Intro]", endHere => {}),
			new StoryStep("Passed Intro", endHere => {
				Persistence.SetFirstTimePlaying(false);
				Persistence.SetDidCalibration(true);
				Persistence.SetLevelRankInternal(Level.OrientalTechno, -1);
			}),
			StoryStep.Passed(1, Level.OrientalTechno),
			StoryStep.Passed(1, Level.Intimate),
			new StoryStep("[Watched Intimate passed cutscene]", endHere => {
				Persistence.SetPlayedPassedLevelCutscene(true);
				Persistence.SetLastPlayedLevel(Level.OrientalInsomniac);
				Persistence.SetLevelRankInternal(Level.OrientalInsomniac, -1);
			}),
			StoryStep.Passed(1, Level.OrientalInsomniac),
			StoryStep.Passed(2, Level.Lofi),
			StoryStep.Passed(2, Level.SVT),
			StoryStep.Passed(2, Level.Smokin),
			StoryStep.Passed(2, Level.SongOfTheSea),
			StoryStep.Passed(2, Level.Boss2),
			new StoryStep("[Watched Post-Act 2 cutscene]", endHere => {
				Persistence.SetPlayedPostAct2Cutscene(true);
				Persistence.SetLevelRank(Level.BeansHopper, -1, false, true);
			}),
			StoryStep.Passed(3, Level.Garden),
			StoryStep.Passed(3, Level.Classy),
			StoryStep.Passed(3, Level.DistantDuet),
			StoryStep.Passed(3, Level.Lesmis),
			new StoryStep("[Watched Post-Act 3 cutscene]", endHere => {
				Persistence.SetPlayedPostAct3Cutscene(true);
			}),
			StoryStep.Passed(4, Level.Heldbeats),
			StoryStep.Passed(4, Level.Invisible),
			StoryStep.Passed(4, Level.Steinway),
			StoryStep.Passed(4, Level.KnowYou),
			StoryStep.Passed(4, Level.InsomniacHard),
			new StoryStep("[Watched Post-Act 4 cutscene]", endHere => {
				Persistence.SetPlayedPostAct4Cutscene(true);
			}),
			new StoryStep("[Watched Pre-Act 5 cutscene]", endHere => {
				Persistence.SetPlayedPreAct5Cutscene(true);
				Persistence.SetLevelRankInternal(Level.LuckyBreak, -1);
			}),
			new StoryStep("A Rank on 2-1", endHere => {
				Persistence.SetLastPlayedLevel(Level.Lofi);
				Persistence.SetLevelRankInternal(Level.Lofi, 14);
				Persistence.SetLevelRankInternal(Level.CareLess, -1);
				Persistence.SetGameResult(GameResult.LevelAlreadyWasPassed);
			}, actColors[2]),
			StoryStep.Passed(2, Level.CareLess),
			StoryStep.Passed(5, Level.LuckyBreak),
			StoryStep.Passed(5, Level.Freezeshot),
			StoryStep.Passed(5, Level.AthleteTherapy),
			StoryStep.Passed(5, Level.AthleteFinale),
			new StoryStep("[Watched Pre-Act 6 cutscene]", endHere => {
				Persistence.SetPlayedPreAct6Cutscene(true);
			}),
			new StoryStep("[Watched Act 6 intro]", endHere => {
				Persistence.SetPlayedAct6Intro(true);
			}),
			new StoryStep("[Watched HaileyDuet introduction]", endHere => {
				Persistence.SetPlayedHaileyDuetIntroduction(true);
			}),
			StoryStep.Passed(6, Level.HaileyDuet),
			StoryStep.Passed(6, Level.EdegaRave),
			StoryStep.Passed(6, Level.PaigesReckoning),
			new StoryStep("[Watched Airport cutscene]", endHere => {
				Persistence.SetPlayedPassedLevelCutscene(true);
			}),
			StoryStep.Passed(7, Level.Blurred),
			new StoryStep("[Watched pre-Biterness cutscene]", endHere => {
				Persistence.SetPlayedPreBitternessCutscene(true);
			}),
			StoryStep.Passed(7, Level.Bitterness),
			new StoryStep("[Watched Rooftop cutscene]", endHere => {
				Persistence.SetPlayedRooftopCutscene(true);
			}),
			StoryStep.Passed(7, Level.Montage),
			StoryStep.Passed(7, Level.Montage2),
			new StoryStep("[Watched Edega cutscene]", endHere => {
				Persistence.SetPlayedPassedLevelCutscene(true);
			}),
			StoryStep.Passed(0, Level.HelpingHands),
			StoryStep.Passed(0, Level.ArtExercise),
			new StoryStep("Passed all Night shifts", endHere => {
				Persistence.SetLastPlayedLevel(Level.OrientalTechno);
				Persistence.SetPlayedPassedLevelCutscene(true);
				Persistence.SetGameResult(GameResult.LevelAlreadyWasPassed);
				// Overwrites the rank of every Level value, including ranks set by earlier steps.
				foreach(Level level in RDUtils.GetValues<Level>())
					Persistence.SetLevelRankInternal(level, 4);
			}, Color.white),
			new StoryStep("100%", endHere => {
				// Runs after the night-shift step, so it replaces those ranks with 15 for every
				// level.
				foreach(Level level in RDUtils.GetValues<Level>())
					Persistence.SetLevelRankInternal(level, 15);
			}, Color.yellow)
		};

		storyDropdown.ClearOptions();
		List<string> storyNames = new List<string>();
		foreach(StoryStep storyStep in storySteps)
			storyNames.Add(storyStep.name);

		storyDropdown.AddOptions(storyNames);
		// The option index equals the storySteps index, since names were added in the same order.
		storyDropdown.onValueChanged.AddListener(x => {
			FastForwardToStoryStep(x);
		});

		paigeStays.isOn = Persistence.GetPaigeEnding();
		// Saved at once, so the ending choice persists without a fast-forward.
		paigeStays.onValueChanged.AddListener(x => {
			Persistence.SetPaigeEnding(x);
			Persistence.SaveCurrentSlot();
		});

		instantDialog.isOn = DebugSettings.instance.InstantDialogue;
		// Sets both the live debug flag and the saved preference.
		instantDialog.onValueChanged.AddListener(x => {
			DebugSettings.instance.InstantDialogue = x;
			Persistence.SetInstantDialogue(x);
		});
		expandButton.onClick.AddListener(() => SetExpanded(!expanded));
		// Applies the static state so a new instance opens as the last one was left.
		SetExpanded(expanded);

		// "All" takes option 0, so worksheet names start at option 1.
		List<string> locAssets = new List<string>() { "All" };
		locAssets.AddRange(SA.GoogleDoc.Settings.Instance.GetDocByName("RDLocalization").GetWorksheetNames().ToList());
		List<string> inkAssets = new List<string>() {"All"};
		inkAssets.AddRange(SA.GoogleDoc.Settings.Instance.GetDocByName("InkLocalization").GetWorksheetNames().ToList());
		
		locDropdown.ClearOptions();
		locDropdown.AddOptions(locAssets);
		
		inkDropdown.ClearOptions();
		inkDropdown.AddOptions(inkAssets);
		
		fetchLocButton.onClick.AddListener(() => {
			// Subtracting 1 passes -1 for "All" and the worksheet's own index otherwise; for
			// example, option 2 passes 1.
			RDString.FetchLocalization(RDString.LocalizationSheet.Strings, locDropdown.value -1);
			scnBase.GoToLevelSelect();
		});
		fetchInkButton.onClick.AddListener(() => {
			RDString.FetchLocalization(RDString.LocalizationSheet.Dialogues, inkDropdown.value - 1);
			scnBase.GoToLevelSelect();
		});
		passwordInput.text = Persistence.GetLocalizationPassword();
		// Stored when editing ends, not on every keystroke.
		passwordInput.onEndEdit.AddListener(Persistence.SetLocalizationPassword);
	}
	
	/// <summary>
	/// Resets level state and first-play flags, then runs steps 0 through target inclusive, passing
	/// true only to the last. For example, target 3 runs "[Intro]", "Passed Intro", the
	/// OrientalTechno step and the Intimate step. A target past the array's end throws.
	/// </summary>
	public void FastForwardToStoryStep(int target) {
		Persistence.ToggleLevelsState(false);
		Persistence.SetFirstTimePlaying(true);
		Persistence.SetDidCalibration(false);
		for(int i = 0; i <= target; i++)
			storySteps[i].action(i == target);

		// Written after the steps so the saved slot matches the toggle.
		Persistence.SetPaigeEnding(paigeStays.isOn);
		Persistence.SaveCurrentSlot();
		scnBase.GoToLevelSelect();
	}
	
	private void Update() {
		bool show = DebugSettings.instance.Debug;

		// Rank hotkeys also work in booth mode while the panel itself is hidden.
		if(show || scnBase.isBooth) {
			// Keys 1 to 4 pass -2, -1, 4 and 15, which convert implicitly to Rank.
			if(Input.GetKeyDown(KeyCode.Alpha1))
				SetCurrentLevelRank(-2);

			if(Input.GetKeyDown(KeyCode.Alpha2))
				SetCurrentLevelRank(-1);

			if(Input.GetKeyDown(KeyCode.Alpha3))
				SetCurrentLevelRank(4);

			if(Input.GetKeyDown(KeyCode.Alpha4))
				SetCurrentLevelRank(15);
		}

		// Only calls SetActive when the state differs, not every frame.
		if(screenContainer.activeSelf != show)
			screenContainer.SetActive(show);
	}

	/// <summary>
	/// Updates the static flag, button label and button container together so they stay in step.
	/// </summary>
	private void SetExpanded(bool on) {
		expanded = on;
		expandButton.GetComponentInChildren<Text>().text = (on ? "Hide" : "Show") + " Story Debug Menu";
		buttonsContainer.gameObject.SetActive(on);
	}

	/// <summary>
	/// Parses the text with Rank.FromString and hands it to the Rank overload.
	/// </summary>
	public void SetCurrentLevelRank(string rank) => SetCurrentLevelRank(Rank.FromString(rank));
	private void SetCurrentLevelRank(Rank rank) {
		var levelSelect = scnLevelSelect.instance;
		// Does nothing unless the level-select selection is a character.
		if(!(levelSelect.selectedEntity is SelectableCharacter sc)) return;
		// Picks that character's level for the current difficulty.
		Level level = sc.levels[levelSelect.currentDifficulty];
		Rank oldRank = Persistence.GetLevelRank(level);
		if(oldRank.passed) Persistence.SetGameResult(GameResult.LevelAlreadyWasPassed);
		// The cutscene flag copies whether the old rank was passed, so a fresh pass still leaves
		// its cutscene pending.
		Persistence.SetPlayedPassedLevelCutscene(oldRank.passed);
		Persistence.SetLevelRank(level, rank);
		Persistence.SetLastPlayedLevel(level);
		scnBase.GoToLevelSelect();
	}

	/// <summary>
	/// Dropdown rows exist only while the list is open, so colors are applied here; the i-th "Item
	/// Background" image is paired with storySteps[i] by order. Rows whose names start with "[" are
	/// shown but cannot be chosen.
	/// </summary>
	public void OnDropdownOpened() {
		Image[] images = storyDropdown.GetComponentsInChildren<Image>()
			.Where(go => go.name == "Item Background").ToArray();
		for(int i = 0; i < images.Length; i++) {
			var storyStep = storySteps[i];
			var image = images[i];
			image.color = storyStep.color;
			if(storyStep.name.StartsWith('['))
				image.GetComponentInParent<Toggle>().interactable = false;
		}
	}
	
	/// <summary>
	/// Locks level-select controls while the password field has focus, so typing does not also
	/// drive the menu.
	/// </summary>
	public void OnPasswordSelect() => scnLevelSelect.instance.controlsAreLocked = true;
	public void OnPasswordDeselect() => scnLevelSelect.instance.controlsAreLocked = false;
}
