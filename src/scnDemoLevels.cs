/*
 * Runs the demo level-select screen. Level objects are found by name and matched by position to
 * levels1p, and some are hidden until enough levels are passed or perfected. Update reads input
 * and does one of three things: it opens the heart monitor with a SelectableCharacter built for
 * the chosen level, jumps straight into the sleevePaint entry, or returns to the main menu.
 * LateUpdate reacts to a changed selection by refreshing the description text, tinting the objects
 * and panning the scenes container. isTransitioning is the shared lock that blocks input while
 * dialogue, pans or level loads run, and Start must fill levelObjects1p before any selection logic
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using Rewired;
using RDLevelEditor;
using RDTools;
using UnityEngine.EventSystems;

public class scnDemoLevels : scnBase {
	public const string PlayerSwapKey = "PlayerSwap";
	public const string JoyconXFlipKey = "JoyconXFlip";
	const string ColorStartTag = "<color=#33ccee>";
	const string ColorEndTag = "</color>";
	/// <summary>
	/// Order matters: each index here must match the Level1P_&lt;index&gt; object found in Start
	/// and the entry at the same index in description1p.
	/// </summary>
	public static readonly string[] levels1p = { "OrientalInsomniac", "Boss2", "Lesmis", "InsomniacHard", "fGirlfriend", "Op10No4", "ArtExercise",  sleevePaintId };
	/// <summary>
	/// Each entry becomes the localization key "expo." plus the value, so "medium" looks up
	/// "expo.medium".
	/// </summary>
	readonly string[] description1p = { "medium", "hard", "hard", "harder", "hard", "easiest", "easy", "sleevePaint" };

	List<GameObject> levelObjects1p = new List<GameObject>();
	const string InsomniacHard = "InsomniacHard";
	public static bool shouldPlayEdegaDialogue = false;
	const string MyFutureGirlfiend = "fGirlfriend";
	const string sleevePaintId = "sleevePaint";

	/// <summary>
	/// These indexes are looked up by name on every access, so reordering levels1p keeps them
	/// correct as long as the scene objects are reordered to match.
	/// </summary>
	int op10no4Index => Array.IndexOf(levels1p, Op10No4Level);
	int artExerciseLevel => Array.IndexOf(levels1p, ArtExerciseLevel);
	int mfgIndex => Array.IndexOf(levels1p, MyFutureGirlfiend);
	int insomniacHardIndex => Array.IndexOf(levels1p, InsomniacHard);

	public const string ArtExerciseLevel = "ArtExercise";
	public const string Op10No4Level = "Op10No4";

	[Header("GameObjects")]
	public tk2dSprite background;
	public GameObject currentScene;
	public AnimationData sceneTransition;
	public AnimationData secretLevelTransition;
	public HeartMonitor heartMonitor;
	public Image foreground;
	public TextMesh mfgDescription;
	public BarTransition barTransition;

	[Header("Variables")]
	public bool isTransitioning = false;

	/// <summary>
	/// Fraction of a scene transition's duration during which input stays blocked; at the default
	/// 0, TransitionInto releases the lock with a zero-delay timer.
	/// </summary>
	public float ratioControlsBlocked = 0f;

	GameObject scenes;
	GameObject onePlayerScene;

	int levelSelected1p = 0;
	Color NotSelectedColor;
	Color SelectedColor;

	TextMesh mOnePlayerLevelDescription;
	TextMesh mOnePlayerLevelDescription_secret;

	/// <summary>
	/// Starts at -1 so the first LateUpdate sees a change and draws the description, tints and pan
	/// for the initial selection.
	/// </summary>
	int prevOnePlayerLevel = -1;

	public bool isPlaying => instance != null && instance is scnGame && !scnGame.instance.paused;

	float spotlightAlpha = 0f;

	bool brightMode = false;

	public Transform spotlightShouldFocus;
	Tween semiBackTween;

	#region monobehaviors
	new void Awake() {
		base.Awake();
		scnBase._instance = this;

		currentLevelSelect = "scnDemoLevels";

		RDTime.speed = 1f;
		scnGame.levelSpeed = 1f;
	}

	void Start() {
		base.Start();

		RDRichPresence.Instance.UpdatePresence();

		scenes = GameObject.Find("Scenes");
		onePlayerScene = GameObject.Find("OnePlayer");

		RDUtils.RDFullNativeResolution(wrldCamera);

		onePlayerScene.transform.localPosition = new Vector3(0f, 0f, 0f);

		currentScene = onePlayerScene;

		NotSelectedColor = new Color(0.3f, 0.3f, 0.3f, 1f);
		SelectedColor = Color.white;

		// Collects Level1P_0, Level1P_1, … in order until a name is missing, so the list length
		// equals the number of consecutive objects in the scene.
		int count = 0;
		GameObject go;
		while(true) {
			go = GameObject.Find("Level1P_" + count.ToString());
			if(go == null)
				break;
			else {
				levelObjects1p.Add(go);
			}
			count++;
		}

		// Unlock gates: ArtExercise needs 4 passed levels, fGirlfriend needs 2 perfected and
		// Op10No4 needs 5 perfected. Hidden objects are then skipped by LeftOrRightWasPressed.
		int passedCount = PassedLevelsFromList(levels1p);
		int perfectCount = PerfectedLevelsFromList(levels1p);

		if(passedCount < 4) {
			var obj = levelObjects1p[artExerciseLevel];
			if(obj) {
				obj.SetActive(false);
			}
		}
		if(perfectCount < 2) {
			levelObjects1p[mfgIndex].SetActive(false);
		}
		if(perfectCount < 5) {
			levelObjects1p[op10no4Index].SetActive(false);
		}

		// Level1P_3 lines up with levels1p[3], "InsomniacHard"; its entity uses its own shader
		// data, so the tint is applied to that object alone.
		Entity ent = GameObject.Find("Level1P_3").GetComponent<Entity>();
		ent.shaderDataSource = ent;
		RDShaderProperties prty = ent.shaderData;
		prty.additiveColor = new Color(27f / 255f, 19f / 255f, 255f / 255f, 116f / 255f);
		prty.borderColor = new Color(146f / 255f, 206f / 255f, 1f, 202f / 255f);

		mOnePlayerLevelDescription = GameObject.Find("LevelDescription1P").GetComponent<TextMesh>();
		mOnePlayerLevelDescription_secret = GameObject.Find("LevelDescription1P_secret").GetComponent<TextMesh>();

		float diff = -80f;
		RDUtils.LocalMoveY(mOnePlayerLevelDescription.transform, diff);
		RDUtils.LocalMoveY(mOnePlayerLevelDescription_secret.transform, diff);

		vfx.FadeIn(2f);

		// Coming back from either of these scenes starts the selection on the sleevePaint entry
		// instead of the first level.
		var last = lastSceneName;
		bool skipBgTransition =
			last == "scnSleevePaint" ||
			last == "scnIanDesktop";

		background.transform.localPosition = new Vector3(vfx.RDWidth / 2f, vfx.RDHeight / 2f, 300f);
		background.transform.localScale = new Vector3(-vfx.RDWidth, vfx.RDHeight, 1f);
		wrldCamera.backgroundColor = Color.black;

		

		var clipName = shouldPlayEdegaDialogue ? "sndEdegaMock2" : "sndTutorial";

		conductor.SetBPM(shouldPlayEdegaDialogue ? 82 : 88);
		conductor.crotchetsPerBar = 4;
		conductor.PlaySong(
			clipName,
			rdmixer: RDUtils.GetMixerGroup("MenuMusic")
		);

		// The flag is cleared after use so later visits to this scene play the normal menu music
		// and skip the dialogue.
		if(shouldPlayEdegaDialogue) {
			PlayEdegaDialogue();
			shouldPlayEdegaDialogue = false;
		}

		UpdatePlayerScheme();

		// The secret level and fGirlfriend have their own text meshes, filled once here;
		// LateUpdate does not rewrite the secret description.
		var t2 = GetRankDescriptionForLevel(op10no4Index);
		var desc = $"expo.{description1p[op10no4Index]}";
		mOnePlayerLevelDescription_secret.text = RDString.Get(desc) + $"\n{ColorStartTag}{t2}{ColorEndTag}";

		desc = $"expo.{description1p[mfgIndex]}";
		t2 = GetRankDescriptionForLevel(mfgIndex);
		mfgDescription.text = RDString.Get(desc) + $"\n{ColorStartTag}{t2}{ColorEndTag}";

		levelSelected1p = skipBgTransition
			? Array.IndexOf(levels1p, sleevePaintId)
			: 0;

		spotlightShouldFocus = levelObjects1p[levelSelected1p].transform;


		// Fades the spotlight from 0 to 0.5 over half a second; Update reads spotlightAlpha every
		// frame, so the fade shows without other calls.
		DG.Tweening.DOTween.To(
			() => spotlightAlpha,
			x => spotlightAlpha = x,
			0.5f, 0.5f);
	}

	void PlayEdegaDialogue() {
		// Input stays locked from now until the ink script's completion callback, which runs after
		// a one-second delay plus the dialogue itself.
		isTransitioning = true;
		Timer.Add(() => {
			// play dialogue
			var data = new Dictionary<string, object>();
			data["username"] = GetUsername();
			ink.Run("diaExpoLevelSelect", "Secret",
				() => { isTransitioning = false; },
				data
				);
		}, 1f);
	}

	string GetUsername() {
		// Falls back to the operating-system account name when the rich-presence name is null.
		return RDRichPresence.UserName ?? Environment.UserName;
	}

	/// <summary>
	/// Counts entries whose stored rank (non-extra variant) has the passed flag; with levels1p, the
	/// sleevePaint entry is counted too if it has a passed rank.
	/// </summary>
	public static int PassedLevelsFromList(string[] list) {
		bool extra = false;
		int count = 0;
		for(int i = 0; i < list.Length; i++) {
			var rank = Persistence.GetLevelRank(list[i], extra);
			if(rank.passed)
				count++;
		}

		return count;
	}

	int PerfectedLevelsFromList(string[] list) {
		bool extra = false;
		int count = 0;
		for(int i = 0; i < list.Length; i++) {
			var rank = Persistence.GetLevelRank(list[i], extra);
			if(rank.perfected)
				count++;
		}

		return count;
	}

	void UpdatePlayerScheme() {
		// A missing key reads as 0. A value of 0 gives p1 scheme 0 and p2 scheme 1, and any other
		// value swaps them; the two schemes always differ.
		int flip = PlayerPrefs.GetInt(PlayerSwapKey);
		RDInput.p1.schemeIndex = flip == 0 ? 0 : 1;
		RDInput.p2.schemeIndex = 1 - RDInput.p1.schemeIndex;
	}

	void Update() {
		base.Update();

		if(Application.isEditor || RDBase.debugSettings.Debug) {
			if(Input.GetKeyDown(KeyCode.Alpha1)) {
				printe("incomplete levels!");
				Persistence.DeleteRankLevelData();

				// refresh scene
				GoToScene("scnDemoLevels");
			}
			else if(Input.GetKeyDown(KeyCode.Alpha2)) {
				printe("completed levels!");

				// Only the first four entries are marked passed, which meets the ArtExercise
				// threshold of 4 on reload.
				for(int i = 0; i < 4; i++) {
					if(levels1p[i] != sleevePaintId)
						Persistence.SetLevelRank(levels1p[i], Rank.Passed, true);
				}

				// refresh scene
				GoToScene("scnDemoLevels");
			}
			else if(Input.GetKeyDown(KeyCode.Alpha3)) {
				printe("perfected levels!");

				for(int i = 0; i < levels1p.Length; i++) {
					if(levels1p[i] != sleevePaintId)
						Persistence.SetLevelRank(levels1p[i], Rank.Perfect, true);
				}

				// refresh scene
				GoToScene("scnDemoLevels");
			}
			else if(Input.GetKeyDown(KeyCode.Alpha4)) {
				printe("play edega dialogue!");
				PlayEdegaDialogue();
			} else if (Input.GetKeyDown(KeyCode.Alpha5)) {
				scnGame.loadDogMode = true;
				GoToLevelTrigger("Lesmis");
            }
		}

		if(RDBase.debugSettings.Debug) {
			if(RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.M, false)) {
				gm.soft = true;
				AudioListener.volume = 0.05f;
			} else if(RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.E, false) == true) {
				printe("going to editor");
				GoToLevelEditor();
			} else if(RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.J, false) == true) {
				// Stored as 1 or -1 (default 1), so each press multiplies by -1 to toggle the
				// sign.
				PlayerPrefs.SetInt(JoyconXFlipKey, PlayerPrefs.GetInt(JoyconXFlipKey, 1) * -1);
				printe("flipped to: " + PlayerPrefs.GetInt(JoyconXFlipKey, 1));
			} else if(RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.K, false) == true) {
				// Toggles between 0 and 1, then reapplies the schemes immediately.
				PlayerPrefs.SetInt(PlayerSwapKey, 1 - PlayerPrefs.GetInt(PlayerSwapKey, 0));
				UpdatePlayerScheme();
			}
		}

		// Spotlight updates run before the isTransitioning check so the light keeps following its
		// target during pans and dialogue.
		brightMode = levelSelected1p == mfgIndex;
		if(spotlightShouldFocus != null) {
			vfx.SpotlightFocusIn(spotlightShouldFocus.position.x, false, brightMode, false, 1f, spotlightAlpha, RDUtils.GetMixerGroup("StoryLevelSelect"));
			vfx.SetSpotlightY(-63f + onePlayerScene.transform.position.y);
		}

		if(isTransitioning)
			return;

		// The sound plays on any press, including the press that confirms a level below.
		if(RDInput.anyPlayerPress) {
			PlayHammerSound("InterfaceSoundsParent", 1);
		}

		// Cancel closes an open heart monitor first; only when it is closed does cancel lock input
		// and run the bar transition back to the main menu.
		if(RDInput.cancelPress && currentScene == onePlayerScene) {
			if(RDInput.cancelPress == true && heartMonitor.visible) {
				heartMonitor.Hide();
			} else {
				isTransitioning = true;
				scnMenu.doBarTransitionOnStart = true;
				barTransition.Show(() => {
					scnBase.GoToMainMenu();
				});
			}
		}

		scrVfxControl.CheckKeyComboForResolutionChange();

		// Checked again because the cancel branch above may just have started a transition.
		if(isTransitioning)
			return;

		if(currentScene == onePlayerScene && !heartMonitor.visible) {
			if(RDInput.anyPlayerPress == true) {
				// get stuff for current scene
				string currentSelect = "";
				GameObject currentLevelObject = null;
				if(currentScene == onePlayerScene) {
					currentSelect = levels1p[levelSelected1p];
					currentLevelObject = levelObjects1p[levelSelected1p];
				}

				// The sleevePaint entry bypasses the heart monitor and loads straight away.
				if(currentSelect == sleevePaintId) {
					GoToLevelTrigger(sleevePaintId);
				} else {
					SelectableCharacter selectableCharacter = new SelectableCharacter();
					// Lesmis always shows MrsStevenson. Other levels parse the object's scrChar
					// name and fall back to Farmer if parsing fails.
					if(currentSelect == "Lesmis") {
						selectableCharacter.charactersNormal = new Character[] {
						Character.MrsStevenson
					};
					} else {
						selectableCharacter.charactersNormal = new Character[] {
						RDUtils.ParseEnum<Character>(currentLevelObject.GetComponent<scrChar>().charName, Character.Farmer)
					};
					}
					selectableCharacter.leftPager = false;
					selectableCharacter.gameObject = currentLevelObject;
					selectableCharacter.skipCamAnimOnSelect = true;
					selectableCharacter.gamePosition.x = currentLevelObject.transform.position.x;
					selectableCharacter.levelType = LevelType.Boss;
					selectableCharacter.id = currentSelect;
					selectableCharacter.bpmNormal = 100;
					selectableCharacter.bpmHard = 150;

					bool isNormal = true;
					// The hard entry reuses the OrientalInsomniac id and sets Hard difficulty, so
					// only portraitsHard is filled for it below.
					if(currentSelect == InsomniacHard) {
						selectableCharacter.id = "OrientalInsomniac";
						isNormal = false;
					}
					if(currentSelect == "fGirlfriend" || currentSelect == ArtExerciseLevel || currentSelect == Op10No4Level) {
						selectableCharacter.levelType = LevelType.Regular;
					}

					LevelPlayMode playmode = LevelPlayMode.BothModes;

					if(currentSelect == MyFutureGirlfiend) {
						playmode = LevelPlayMode.TwoPlayerOnly;
					}

					Difficulty diff = isNormal ? Difficulty.Normal : Difficulty.Hard;

					selectableCharacter.levels = new Dictionary<Difficulty, Level>();
					var level = LevelSelector.LevelFromString(currentSelect);
					selectableCharacter.levels.Add(diff, level);
					// Without metadata, a one-element array with the default Character value
					// stands in as the portrait list.
					if(GC.levelMetadata.ContainsKey(level)) {
						if(diff == Difficulty.Normal) {
							selectableCharacter.portraitsNormal = GC.levelMetadata[level].portraits;
						} else {
							selectableCharacter.portraitsHard = GC.levelMetadata[level].portraits;
						}
					} else {
						if(diff == Difficulty.Normal) {
							selectableCharacter.portraitsNormal = new Character[1];
						} else {
							selectableCharacter.portraitsHard = new Character[1];
						}
					}

					heartMonitor.Show(selectableCharacter, HeartMonitor.LevelSpeed.Normal, diff, playmode);
				}
			}

			// With a zero delay, DelayedCall runs the callback in a later DOTween update rather
			// than inside this frame's input handling.
			float v = 0;
			if(RDInput.leftPress) {
				DOVirtual.DelayedCall(v, () => { 
					scrConductor.PlayImmediately("sndMenuSquelch", group: RDUtils.GetMixerGroup("StoryLevelSelect"));
					LeftOrRightWasPressed(-1);
				});
			} else if(RDInput.rightPress) {
				DOVirtual.DelayedCall(v, () => { 
					scrConductor.PlayImmediately("sndMenuSquelch", group: RDUtils.GetMixerGroup("StoryLevelSelect"));
					LeftOrRightWasPressed(1);
				});
			}
		}
	}
	void LateUpdate() {
		if(currentScene == onePlayerScene) {
			// All the work below runs only on frames where the selection index has changed.
			if(prevOnePlayerLevel != levelSelected1p) {
				prevOnePlayerLevel = levelSelected1p;
				var color = GetRankDescriptionForLevel(levelSelected1p);
				if(levelSelected1p != op10no4Index) {
					var desc = "expo." + description1p[levelSelected1p];
					mOnePlayerLevelDescription.text = RDString.Get(desc) + $"\n{ColorStartTag}{color}{ColorEndTag}";
				}

				for(int i = 0; i < levelObjects1p.Count; i++) {
					levelObjects1p[i].GetComponent<tk2dSprite>().color =
						i == levelSelected1p ?
						SelectedColor :
						NotSelectedColor;
				}

				if(currentScene == onePlayerScene && !isTransitioning) {
					// The secret level pans to x 435 and fGirlfriend to x -377; every other level
					// pans so the one-player scene's local position is cancelled out.
					var isSecret = levelSelected1p == op10no4Index;
					var isMfg = levelSelected1p == mfgIndex;
					float changeX = -onePlayerScene.transform.localPosition.x;
					if(isSecret) {
						changeX = 435;
						printe("secret level selected");
					} else if(isMfg) {
						changeX = -377;
					}
					var pos = new Vector3(changeX, -onePlayerScene.transform.localPosition.y, 300f);
					// Killing the running tween first stops quick repeated presses from stacking
					// moves.
					scenes.transform.DOKill();
					scenes.transform.DOLocalMove(pos, secretLevelTransition.duration)
						.SetEase(secretLevelTransition.ease);
				}
			}
		}
	}

	void LeftOrRightWasPressed(int increment) {
		if(currentScene == onePlayerScene) {
			do {
				// Adding Count keeps the sum non-negative before the modulo: from index 0 with 8
				// objects and increment -1, (0 + 8 - 1) % 8 = 7. The loop skips hidden entries,
				// and at least one entry must be active for it to end.
				levelSelected1p = (levelSelected1p + levelObjects1p.Count + increment) % levelObjects1p.Count;
			} while(!levelObjects1p[levelSelected1p].activeSelf);

			spotlightShouldFocus = levelObjects1p[levelSelected1p].transform;
		}
	}

	string GetRankDescriptionForLevel(int level) {
		var arr = levels1p;
		if(arr[level] == sleevePaintId) {
			return "";
		}

		var rank = Persistence.GetLevelRank(arr[level]);
		string desc = "";
		// Perfect is tested before passed, so a perfected level reads as perfect and not just
		// completed.
		if(rank == Rank.Perfect) {
			desc = RDString.Get("levelSelect.perfect");
		} else if(rank.passed) {
			desc = RDString.Get("levelSelect.completed");
		} else {
			desc = RDString.Get("levelSelect.incomplete");
		}
		return desc;
	}

	public void GoToLevelTrigger(string level) {
		StartCoroutine(GoToLevelRoutine(level));
	}

	IEnumerator GoToLevelRoutine(string level) {
		// Some ids are remapped to what GoToLevel loads: OrientalInsomniac becomes Tutorial_1 in
		// two-player mode and Intro otherwise, and Boss2 becomes Tutorial_Boss2.
		if(level == "OrientalInsomniac") {
			if(GC.twoPlayerMode) {
				level = "Tutorial_1";
			} else {
				level = "Intro";
			}
		} else if(level == "Boss2")
			level = "Tutorial_Boss2";

		// The glitch flag is cleared whenever any level other than InsomniacHard is entered.
		if(level != InsomniacHard)
			Level_InsomniacHard.hasGlitched = false;

		isTransitioning = true;

		scrConductor.PlayImmediately("sndMenuSelect", group: RDUtils.GetMixerGroup("StoryLevelSelect"));

		// Flash then fade: white fades toward clear over 0.45 s, is snapped clear at 0.5 s, then
		// fades to opaque over 1 s. The load happens 2.5 s after the start.
		foreground.gameObject.SetActive(true);
		foreground.color = Color.white;
		foreground.DOFade(0f, 0.45f);
		yield return new WaitForSeconds(0.5f);
		foreground.DOKill();
		foreground.color = Color.clear;

		foreground.DOFade(1f, 1f);
		yield return new WaitForSeconds(2f);

		if(level == sleevePaintId) {
			GoToSleevePaint();
		} else {
			GoToLevel(level);
		}
	}

	void FakeTransitionInto(GameObject scene) {
		// Moves only 20% of the way toward the target scene, and only when no such partial move is
		// pending. For example, from x 0 toward x -100 it moves to -20.
		if(semiBackTween == null) {
			var pos = new Vector3(-scene.transform.localPosition.x, -scene.transform.localPosition.y, 300f);
			var lerp = Vector3.Lerp(new Vector3(-currentScene.transform.localPosition.x, -currentScene.transform.localPosition.y, 300f), pos, 0.2f);

			semiBackTween =
				scenes.transform.DOLocalMove(lerp, 1f, true)
				.SetEase(Ease.OutQuad);
		}
	}

	void TransitionInto(GameObject scene, bool instant = false) {
		if(isTransitioning)
			return;

		// With instant set, the offset zeroes every duration below, so the move, the input lock
		// and the spotlight fade all finish at once.
		float instantOffset = instant ? 0f : 1f;

		semiBackTween.Kill(false);
		semiBackTween = null;

		var pos = new Vector3(-scene.transform.localPosition.x, -scene.transform.localPosition.y, 300f);
		// currentScene changes before the move tween finishes, so input checks already treat the
		// new scene as current during the pan.
		currentScene = scene;

		scenes.transform.DOKill();
		scenes.transform.DOLocalMove(pos, sceneTransition.duration * instantOffset)
			.SetEase(sceneTransition.ease);

		float time = sceneTransition.duration * instantOffset * ratioControlsBlocked;
		Timer.Add(() => {
			isTransitioning = false;
		}, time);
		isTransitioning = true;

		if(scene == onePlayerScene) {
			// Entering the one-player scene resets the selection to the first entry and brings the
			// spotlight up to 0.5; any other scene fades it to 0.
			levelSelected1p = 0;
			spotlightShouldFocus = levelObjects1p[levelSelected1p].transform;
			DOTween.To(
				() => spotlightAlpha,
				x => spotlightAlpha = x,
				0.5f, 0.5f * instantOffset);
		}

		if(scene != onePlayerScene) {
			DOTween.To(
				() => spotlightAlpha,
				x => spotlightAlpha = x,
				0f, 0.5f * instantOffset);
		}
	}

	void OnGUI() {
		base.OnGUI();
		if(RDBase.debugSettings.Debug) {
			GUI.Label(new Rect(0f, 0f, 200, 200),
				"screen.fullscreen: " + Screen.fullScreen +
				"\nscreen.fullscreenMode: " + Screen.fullScreenMode +
				"\n");
        }
	}
	#endregion

	public override void OnBeat() {
		base.OnBeat();
	}
}
