/*
 * Runs the pause menu that appears as a phone on screen. Menu modes are built on first use from a
 * prefab and shared data. Each frame, directional, cancel and hotkey input goes to the current
 * mode. The phone and a level-detail panel slide in and out with DOTween tweens on unscaled time.
 * Show picks a phone skin from the game speed and starts ChangeMode, while Hide slides the phone
 * away and deactivates the object when the tween ends. The static inputsLocked flag is shared by
 * every coroutine here: transitions set it and clear it when they finish, and Initialize must run
 * before anything reads the mode dictionary or the selection list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : RDBase {
	/// <summary>
	/// Invoked with true by Show and false by Hide.
	/// </summary>
	public delegate void ToggleVisibility(bool show);

	/// <summary>
	/// Names tried in order when ChangeMode finishes. The first one present in the new mode gets
	/// selected and the list is then emptied. If none match, the list is kept for a later
	/// ChangeMode.
	/// </summary>
	public static List<PauseContentName>    contentsToSelect;
	/// <summary>
	/// Static, so every PauseMenu instance and coroutine reads and writes the same lock.
	/// </summary>
	public static bool                      inputsLocked;
    public const string OpenSnd  = "sndPagerOpen";
    public const string CloseSnd = "sndPagerClose";

    [NonSerialized]
	public bool                             showing;
	[NonSerialized]
	public bool                             goingToScene;
	[NonSerialized]
	public bool                             usingOptionDetail;
	[NonSerialized]
	public PauseModeName                    currentModeName;

	public scnLevelSelect levelSelect;
	public Camera                           pauseMenuCamera;
	public Canvas                           canvas;
	public CanvasGroup                      canvasGroup;
	public PauseMenuData                    pauseMenuData;
	public PauseModeName                    firstModeName;
	public GameObject                       modePrefab;
	public GameObject                       icePhone;
	public GameObject                       chiliPhone;
	public GameObject                       normalPhone;
	public Color[]                          screenColors;
	public Image                            screenBackground;
	public RectTransform                    phoneMask;
	public RectTransform                    phoneRect;
	public Image                            overlay;
	public ToggleVisibility                 toggleVisibility;
	public GameObject                       staticNoiseAnimation;
	public GameObject                       detailStaticNoiseAnimation;
	public RectTransform                    levelDetailContainer;
	public RequiredControllerTablet         requiredControllerTablet;
	public Text                             detailDescription;
	public Text                             detailValue;
	public Text                             confirmationText;
	public float                            toggleAnimDuration;
	public Vector2                          levelDetailShowPos;
	public Vector2                          levelDetailHidePos;
	public Vector2                          phoneShowPos;
	public Vector2                          phoneHidePos;
	public Vector2                          usingDetailPhonePos;
	public CanvasGroup                      backgroundCanvasGroup;
	public RawImage                         background;
	/// <summary>
	/// Holds one mode object per name. ChangeMode creates an entry on first use, and
	/// UpdateCurrentModeCoroutine removes and rebuilds one.
	/// </summary>
	Dictionary<PauseModeName, PauseMenuMode> instantiatedModes;

	/// <summary>
	/// Uses the dictionary indexer, so it throws KeyNotFoundException until ChangeMode has added
	/// the current mode.
	/// </summary>
	public PauseMenuMode currentMode {
		get {
			return this.instantiatedModes[this.currentModeName];
		}
	}

	/// <summary>
	/// False when there is no game, so menu scenes never switch to DogMode.
	/// </summary>
	public bool dogMode {
		get {
			return game != null && game.currentLevel.dogMode;
		}
	}

	public void Initialize() 
	{
		// An empty handler lets Show and Hide invoke the delegate without a null check.
		this.toggleVisibility   = delegate(bool show) {};
		contentsToSelect        = new List<PauseContentName>();
		this.pauseMenuData.Initialize();
		this.instantiatedModes  = new Dictionary<PauseModeName, PauseMenuMode>();
		this.currentModeName    = this.firstModeName;
	}

	public void Update() {
		// The Tab fade is only checked while gameplay is paused outside the editor.
		if (game && game.paused && !editorMode) {
			this.CheckTemporaryFade();
		}
		// An alpha below 1 means the Tab fade is active, and input is ignored until the menu is
		// fully visible again.
		if (!inputsLocked && this.canvasGroup.alpha >= 1f) {
			if (RDInput.downPress) {
				this.currentMode.CurrentContentIndex += 1;
			} else if (RDInput.upPress) {
				this.currentMode.CurrentContentIndex -= 1;
			} else if (RDInput.cancelPress) {
				// The jump is made silent first. In the root mode, Continue is tried, then
				// Dog_Continue, then Back; other modes only look for Back. Each call's bool result
				// says whether a matching content was found.
				this.currentMode.changeIndexWithSound = false;
				if (this.currentModeName == this.firstModeName) {
					bool flag = this.currentMode.SelectFirstContentWithName (PauseContentName.Continue);
					if (!flag) {
						flag = this.currentMode.SelectFirstContentWithName (PauseContentName.Dog_Continue);
					}
					if (!flag)
					{
						flag = this.currentMode.SelectFirstContentWithName(PauseContentName.Back);
					}
				}else {
					this.currentMode.SelectFirstContentWithName(PauseContentName.Back);
				}
			} else if (RDInput.skipPressed && scnGame.instance != null && scnGame.instance.levelIsSkippable) {
				inputsLocked = true;
				this.currentMode.changeIndexWithSound = false;
				if (!this.currentMode.SelectFirstContentWithName (PauseContentName.Skip)) {
					this.currentMode.SelectFirstContentWithName (PauseContentName.Dog_Skip);
				}
			} else if (RDInput.restartPressed && scnGame.instance != null && scnGame.instance.levelIsRestartable) {
				inputsLocked = true;
				this.currentMode.changeIndexWithSound = false;
				// A checkpoint restart is preferred over a full Restart, and Dog_Restart is the
				// last fallback.
				bool flag2 = this.currentMode.SelectFirstContentWithName (PauseContentName.RestartFromCheckpoint);
				if (!flag2) {
					flag2 = this.currentMode.SelectFirstContentWithName (PauseContentName.Restart);
				}
				if (!flag2) {
					flag2 = this.currentMode.SelectFirstContentWithName (PauseContentName.Dog_Restart);
				}
			} else if (RDInput.quitPressed) {
				inputsLocked = true;
				this.currentMode.changeIndexWithSound = false;
				if (!this.currentMode.SelectFirstContentWithName (PauseContentName.Quit)) {
					this.currentMode.SelectFirstContentWithName (PauseContentName.Dog_Quit);
				}
			} else if (RDInput.anyPlayerPress) {
				base.StartCoroutine(this.currentMode.SelectContent(-1));
			} else {
				// Left gives -1, right gives 1, and neither gives 0. When both are pressed, left
				// wins because it is tested first.
				int num = (!RDInput.leftPress) ? ((!RDInput.rightPress) ? 0 : 1) : -1;
				if (num != 0) {
					this.currentMode.ChangeContentValue(num, RDInput.finerControlIsPressed);
				}
			}
		}
	}

	public IEnumerator ChangeMode(PauseModeName newModeName, bool isGoingBackToLastMode = false) 
	{
		// Input stays locked for the whole switch plus 0.1 seconds of real time at the end.
		inputsLocked = true;
		// In dog mode, Game is replaced by DogMode, and firstModeName is changed too. Cancel
		// handling and Hide then treat DogMode as the root.
		if (this.dogMode && newModeName == PauseModeName.Game) {
			newModeName = PauseModeName.DogMode;
			this.firstModeName = PauseModeName.DogMode;
		}
		// Narration hotkeys are locked only in the narration settings and first-time setup modes.
		if (newModeName == PauseModeName.NarrationSettings || newModeName == PauseModeName.FirstTimeSetup) {
			Narration.lockToggleHotkeys = true;
		}else {
			Narration.lockToggleHotkeys = false;
		}
		// A mode is created lazily under phoneMask. Both static-noise objects are then moved to
		// the last sibling so they draw above it.
		if (!this.instantiatedModes.ContainsKey(newModeName)) {
			GameObject model = UnityEngine.Object.Instantiate<GameObject>(this.modePrefab, this.phoneMask);
			this.staticNoiseAnimation.transform.SetAsLastSibling();
			this.detailStaticNoiseAnimation.transform.SetAsLastSibling();
			PauseMenuMode component = model.GetComponent<PauseMenuMode>();
			PauseMenuModeData modeByName = this.pauseMenuData.GetModeByName(newModeName);
			component.Initialize(this, modeByName, this.pauseMenuData);
			this.instantiatedModes.Add(newModeName, component);
		}
		yield return null;

		PauseModeName lastModeName = this.currentModeName;
		this.currentModeName = newModeName;
		Narration.Clear(true);
		// The announced item count is the category's entries minus hidden ones; for example, 7
		// entries with 2 hidden announces 5.
		Narration.Set(this.instantiatedModes[newModeName].titleText.text, ElementType.VerticalMenu, this.currentMode.CurrentCategory.contentsDataList.Count - this.currentMode.hiddenContent);
		// On the first mode ever, or when re-showing the same mode, the mode is simply shown.
		// Otherwise the old mode hides and the new one shows, with the back flag passed to both.
		// lastModeName is recorded only when moving forward. So going Game, then Settings, then a
		// submenu, then back keeps Settings pointing at Game.
		if (this.instantiatedModes.Count == 1 || lastModeName == newModeName) {
			this.instantiatedModes[newModeName].Show(true, false);
		} else {
			this.instantiatedModes[lastModeName].Hide(isGoingBackToLastMode);
			this.instantiatedModes[newModeName].Show(false, isGoingBackToLastMode);
            if (!isGoingBackToLastMode) {
				this.instantiatedModes[newModeName].lastModeName = lastModeName;
			}
		}
		if (contentsToSelect.Count > 0) {
			PauseMenuMode pauseMenuMode = this.instantiatedModes[this.currentModeName];
			foreach (PauseContentName current in contentsToSelect) {
				int num	 = -1;
				for (int i = 0; i < pauseMenuMode.contentsDataList.Count; i++) {
					if (pauseMenuMode.contentsDataList[i].name == current) {
						num = i;
						break;
					}
				}
				if (num != -1) {
					pauseMenuMode.changeIndexWithSound = false;
					pauseMenuMode.CurrentContentIndex = num;
					contentsToSelect = new List<PauseContentName>();
					break;
				}
			}
		}
		this.pauseMenuData.GetModeByName(newModeName);
		// Real-time wait, so it still elapses while the game's time scale is paused.
		yield return new WaitForSecondsRealtime(0.1f);
		inputsLocked = false;
    }

	public void UpdateCurrentMode() {
		base.StartCoroutine(this.UpdateCurrentModeCoroutine());
	}

	/// <summary>
	/// Rebuilds the current mode behind static noise, keeping its selected index and back target.
	/// Both values are read before Destroy. Removing the entry makes ChangeMode instantiate a fresh
	/// mode. Because the old and new names match, ChangeMode takes its plain Show path.
	/// </summary>
	public IEnumerator UpdateCurrentModeCoroutine() 
	{
		inputsLocked = true;
		this.staticNoiseAnimation.transform.SetAsLastSibling();
		this.staticNoiseAnimation.SetActive(true);
		this.detailStaticNoiseAnimation.transform.SetAsLastSibling();
		this.detailStaticNoiseAnimation.SetActive(true);
		int currentContentIndex = this.currentMode.CurrentContentIndex;
		PauseModeName lastModeName = this.currentMode.lastModeName;
		// Unity defers Destroy to the end of the frame, but the dictionary entry is removed
		// immediately.
		UnityEngine.Object.Destroy(this.currentMode.gameObject);
		this.instantiatedModes.Remove(this.currentModeName);
		yield return this.ChangeMode(this.currentModeName, false);
		this.confirmationText.text = RDString.Get ("pauseMenu.levelDetail.pressToConfirm");
		RDStringToUIText.Apply (this.confirmationText, true, false, 0f);
		// ChangeMode clears the lock when it ends, so it is set again here. Restoring the index
		// then happens instantly and without player input.
		inputsLocked = true;
		this.currentMode.moveSelectorInstantly = true;
		this.currentMode.CurrentContentIndex = currentContentIndex;
		this.currentMode.lastModeName = lastModeName;
		yield return null;
		this.staticNoiseAnimation.SetActive(false);
		this.detailStaticNoiseAnimation.SetActive(false);
		inputsLocked = false;
	}

	public void PlayStaticAnimation(float duration = 1f) {
		base.StartCoroutine(this.PlayStaticAnimationCoroutine(duration));
	}

	/// <summary>
	/// Covers the menu with static noise for the given number of real-time seconds while input is
	/// locked.
	/// </summary>
	public IEnumerator PlayStaticAnimationCoroutine(float duration) {
		inputsLocked = true;
		this.staticNoiseAnimation.transform.SetAsLastSibling();
		this.staticNoiseAnimation.SetActive(true);
		this.detailStaticNoiseAnimation.transform.SetAsLastSibling();
		this.detailStaticNoiseAnimation.SetActive(true);
		yield return new WaitForSecondsRealtime(duration);
		this.staticNoiseAnimation.SetActive(false);
		this.detailStaticNoiseAnimation.SetActive(false);
		inputsLocked = false;
	}

	public void Show() {
		enabled = true;
		this.showing = true;
		this.chiliPhone.SetActive(false);
		this.icePhone.SetActive(false);
		this.normalPhone.SetActive(false);
		this.staticNoiseAnimation.SetActive(false);
		this.detailStaticNoiseAnimation.SetActive(false);
		// A speed above 1 uses the chili phone and screenColors[2]. Below 1 uses the ice phone and
		// screenColors[0]. Otherwise the normal phone uses screenColors[1]. screenColors therefore
		// needs at least three entries.
		if (RDTime.speed > 1f) {
			this.screenBackground.color = this.screenColors[2];
			this.chiliPhone.SetActive(true);
		} else if (RDTime.speed < 1f) {
			this.screenBackground.color = this.screenColors[0];
			this.icePhone.SetActive(true);
		} else {
			this.normalPhone.SetActive(true);
			this.screenBackground.color = this.screenColors[1];
		}

		inputsLocked = true;

		// DOKill(false) stops a pending hide tween without completing it. Its OnComplete therefore
		// cannot deactivate the menu right after it reopens.
		this.phoneRect.DOKill(false);
		base.gameObject.SetActive(true);
		if (this.pauseMenuCamera) {
			this.pauseMenuCamera.enabled = true;
		}
		// Re-enters currentModeName, which Hide does not reset, so reopening returns to the last
		// open mode.
		base.StartCoroutine(this.ChangeMode(this.currentModeName, false));
		this.toggleVisibility(true);
		scrConductor.PlayImmediatelyIgnoringTimeScale(OpenSnd, 1f, RDUtils.GetMixerGroup("PauseMenu"), 1f, 0f);
    }

	public void Hide() {
		PauseMenuModeData modeByName = this.pauseMenuData.GetModeByName(this.firstModeName);
		bool flag = false;

		this.showing = false;
		// Only when the root mode's data uses the level detail does ShowAnimated slide the detail
		// panel back out.
		if (modeByName.useLevelDetail || flag) {
			this.ShowAnimated(false, false, flag);
		}
		inputsLocked = true;
		Narration.lockToggleHotkeys = false;
		Ease ease = (this.currentSceneName == "scnMenu") ? Ease.OutExpo : Ease.OutCubic;
		this.phoneRect.DOKill(false);
		// SetUpdate(true) runs the slide on unscaled time so it plays while the game is paused. On
		// completion, the root mode's selection returns silently and instantly to index 0, and the
		// camera and object are switched off.
		this.phoneRect.DOAnchorPos(this.phoneHidePos, this.toggleAnimDuration, false).SetEase(ease).SetUpdate(true).OnComplete(delegate {
			PauseMenuMode pauseMenuMode = this.instantiatedModes[this.firstModeName];
			pauseMenuMode.moveSelectorInstantly = true;
			pauseMenuMode.changeIndexWithSound = false;
			pauseMenuMode.CurrentContentIndex = 0;
			this.currentMode.skipNarration = false;
			if (this.pauseMenuCamera) {
				this.pauseMenuCamera.enabled = false;
			}
            base.gameObject.SetActive(false);
		});
		this.toggleVisibility(false);
		scrConductor.PlayImmediatelyIgnoringTimeScale(PauseMenu.CloseSnd, 1f, RDUtils.GetMixerGroup("PauseMenu"), 1f, 0f);
		if (game != null) {
			// Releases both arms on hand controllers 0 to 4, so no held press carries over into
			// resumed play.
			for (int i = 0; i < 5; i++) {
				scrHandController handControllerFromInt = game.GetHandControllerFromInt(i);
				handControllerFromInt.leftArm.Depress();
				handControllerFromInt.rightArm.Depress();
			}
			Narration.SetInstructions("", new NarrationActionName[]
			{
				NarrationActionName.ToPause
			});
		}
    }

	/// <summary>
	/// Builds the option-detail line and, as a side effect, sets usingOptionDetail. With no arrows,
	/// or for StreamerMode and NarrationDelayed, it returns an empty string. Resolution shows its
	/// long form after the coloured label. Any other option looks up a key made from its name and
	/// the last dot-separated part of valueKey. For example, a valueKey ending in ".on" gives
	/// pauseMenu.optionDetail.&lt;name&gt;.on. If that key is missing, the result is empty.
	/// </summary>
	public string GetSettingDetailValue(PauseMenuContentData contentData, PauseModeContentArrows arrows) {
		if (!arrows) {
			this.usingOptionDetail = false;
			return string.Empty;
		}
		string text = string.Empty;
		string text2 = arrows.valueText.text;

		PauseContentName name = contentData.name;
		if (name == PauseContentName.StreamerMode || name == PauseContentName.NarrationDelayed) {
			text = string.Empty;
		} else {
			if (contentData.name == PauseContentName.Resolution) {
				text = contentData.CurrentLongResolution;
				usingOptionDetail = true;
				return "<color=#3594B5>" + text2 + ":</color> " + text;
			}
			string arrowValue = arrows.valueKey.Split(new char[]
			{
				'.'
			}).Last<string>();
			string key = string.Format("pauseMenu.optionDetail.{0}.{1}", contentData.name, arrowValue);
			bool flag;
			string text3 = RDString.GetWithCheck(key, out flag);
			if (flag) {
				this.usingOptionDetail = true;
				return "<color=#3594B5>" + text2 + ":</color> " + text3;
			}
		}

		this.usingOptionDetail = false;

		if (!string.IsNullOrEmpty(text)) {
			return RDString.Get("pauseMenu.levelDetail.optionChosenShort") + " <color=#3594B5>" + text + "</color>";
		}
		return "";
	}

	public void UpdateLevelDetail(string description, string value, bool showConfirmationText) {
		// When a value is present, it follows the description after two line breaks.
		this.detailDescription.text = (string.IsNullOrEmpty(value) ? description : (description + "\n\n" + value));
		this.detailValue.text = value;
		PauseMenuMode.CheckCJKText(this.detailDescription);
		this.confirmationText.gameObject.SetActive(showConfirmationText);
		PauseMenuMode.CheckCJKText(this.confirmationText);
    }

	/// <summary>
	/// With useDelay, the 0.1 second delay is subtracted from the delayed tween's length, so both
	/// tweens end together. For example, a duration of 0.5 becomes a 0.4 tween after a 0.1 delay.
	/// Once shown, the detail panel bobs 8 units down and back every 4.9 seconds, with no end. The
	/// checkRequiredControllers branch shows the controller tablet instead of hiding it.
	/// </summary>
	public void ShowAnimated(bool showLevelDetail, bool useDelay, bool checkRequiredControllers = false) {
		float num = (!useDelay) ? 0f : 0.1f;
		this.levelDetailContainer.DOKill(false);
		this.phoneRect.DOKill(false);
		if (showLevelDetail) {
			this.HideRequiredController();
			this.phoneRect.DOAnchorPos(this.usingDetailPhonePos, this.toggleAnimDuration, false).SetUpdate(true).SetEase(Ease.OutExpo);
			this.levelDetailContainer.DOAnchorPos(this.levelDetailShowPos, this.toggleAnimDuration - num, false).SetUpdate(true).SetEase(Ease.OutCirc).SetDelay(num).OnComplete(delegate {
				this.levelDetailContainer.DOAnchorPosY(this.levelDetailShowPos.y - 8f, 4.9f, false).SetEase(Ease.InOutFlash).SetUpdate(true).SetLoops(-1, LoopType.Yoyo);
			});
		} else if (checkRequiredControllers) {
			this.levelDetailContainer.DOAnchorPos(this.levelDetailHidePos, this.toggleAnimDuration, false).SetUpdate(true).SetEase(Ease.OutBack);
			this.phoneRect.DOAnchorPos(this.phoneShowPos, this.toggleAnimDuration - num, false).SetDelay(num).SetEase(Ease.OutBack, 1f).SetUpdate(true);
			this.requiredControllerTablet.Show(this.toggleAnimDuration - num, num, false);
		} else {
			this.HideRequiredController();
			this.levelDetailContainer.DOAnchorPos(this.levelDetailHidePos, this.toggleAnimDuration, false).SetUpdate(true).SetEase(Ease.OutBack);
			this.phoneRect.DOAnchorPos(this.phoneShowPos, this.toggleAnimDuration - num, false).SetDelay(num).SetEase(Ease.OutBack, 1f).SetUpdate(true);
		}
	}

	public void ShowRequiredController(PauseModeName modeName) {
		// Only LevelSelect and Game respond; this re-runs ChangeMode for that mode.
		if (modeName != PauseModeName.LevelSelect && modeName != PauseModeName.Game) {
			return;
		}
		base.StartCoroutine(this.ChangeMode(modeName, false));
	}

	public void HideRequiredController() {
		this.requiredControllerTablet.Hide(this.toggleAnimDuration);
	}

	public void HighlightRequiredController() {
		this.requiredControllerTablet.HighlightRequiredController();
	}

	public void GoToScene(string scene) {
		this.goingToScene = true;
		this.overlay.transform.SetAsLastSibling();
		this.overlay.gameObject.SetActive(true);
		this.overlay.DOKill(false);
		// The overlay is moved on top and fades in over 0.6 real-time seconds before the scene
		// loads.
		this.overlay.DOFade(1f, 0.6f).SetEase(Ease.InCubic).SetUpdate(true).OnComplete(delegate {
			scnBase.GoToScene(scene);
		});
	}

	public void CheckTemporaryFade() {
		// Holding Tab in Game or DogMode fades the menu out, and releasing it restores the menu.
		// The menu is also restored whenever another mode is active while it is fully transparent.
		bool flag = this.currentModeName == PauseModeName.Game || this.currentModeName == PauseModeName.DogMode;
		if (flag && Input.GetKeyDown(KeyCode.Tab)) {
			this.TemporaryFade(true);
		}
		else if ((!flag && this.canvasGroup.alpha == 0f) || Input.GetKeyUp(KeyCode.Tab)) {
			this.TemporaryFade(false);
		}
	}

	public void TemporaryFade(bool fade) {
		// Running tweens are killed first, so repeated Tab presses do not stack fades. The
		// background fades slightly slower than the menu.
		this.canvasGroup.DOKill(false);
		this.backgroundCanvasGroup.DOKill(false);
		float endValue = (!fade) ? 1f : 0f;
		this.canvasGroup.DOFade(endValue, 0.15f).SetUpdate(true);
		this.backgroundCanvasGroup.DOFade(endValue, 0.2f).SetUpdate(true);
	}
}
