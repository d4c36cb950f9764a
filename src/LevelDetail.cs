/*
 * Drives the level detail panel of the custom level select. It shows the chosen level's preview,
 * author, difficulty, description, play mode and best rank. It turns player input into option
 * navigation, speed and play-mode changes, description paging, the errors popup, editing, deletion
 * and starting the level. Update polls input every frame and routes it by currentOptionScreenName,
 * which also picks the option array that CurrentOptions, CurrentOption and the selector squares
 * read. Level data is reached through this.cls via CurrentLevelsData and CurrentLevelData, so
 * ShowLevelData and SelectLevel need cls.CurrentLevel set first. Most visuals are DOTween tweens
 * on unscaled time, and many restarts kill the running tween on the same target first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using RDLevelEditor;
using RDTools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelDetail : RDBase
{
	/// <summary>
	/// Builds lookup tables and caches components for Start and Update. ranksDict puts the F to A
	/// sprites at keys 0–4, the plus variants 10 higher and the minus variants at the negated
	/// values, so ToggleRankTicket can test a Rank's integer value directly. A play mode listed
	/// twice in levelPlayModes makes Dictionary.Add throw.
	/// </summary>
	private void Awake()
	{
		this.levelPlayerModesDict = new Dictionary<LevelPlayMode, Sprite>();
		foreach (LevelDetail.CustomLevelPlayMode customLevelPlayMode in this.levelPlayModes)
		{
			this.levelPlayerModesDict.Add(customLevelPlayMode.name, customLevelPlayMode.sprite);
		}
		this.ranksDict = new Dictionary<int, Sprite>();
		this.ranksDict.Add(0, this.rankFSprite);
		this.ranksDict.Add(1, this.rankDSprite);
		this.ranksDict.Add(2, this.rankCSprite);
		this.ranksDict.Add(3, this.rankBSprite);
		this.ranksDict.Add(4, this.rankASprite);
		this.ranksDict.Add(10, this.rankFPlusSprite);
		this.ranksDict.Add(11, this.rankDPlusSprite);
		this.ranksDict.Add(12, this.rankCPlusSprite);
		this.ranksDict.Add(13, this.rankBPlusSprite);
		this.ranksDict.Add(14, this.rankAPlusSprite);
		this.ranksDict.Add(-10, this.rankFMinusSprite);
		this.ranksDict.Add(-11, this.rankDMinusSprite);
		this.ranksDict.Add(-12, this.rankCMinusSprite);
		this.ranksDict.Add(-13, this.rankBMinusSprite);
		this.ranksDict.Add(-14, this.rankAMinusSprite);
		this.errorContainerEditButton.onClick.AddListener(delegate()
		{
			this.SelectSetting(LevelDetail.DetailOptionName.EditLevel);
		});
		this.rect = base.GetComponent<RectTransform>();
		this.previewImageRect = this.previewImage.GetComponent<RectTransform>();
		this.startLeftArrowImage = this.startLeftArrow.GetComponent<Image>();
		this.startRightArrowImage = this.startRightArrow.GetComponent<Image>();
		this.descriptionRect = this.descriptionText.GetComponent<RectTransform>();
		// The panel starts on the no-levels screen, so CurrentOptions resolves to
		// noLevelsFoundOptions until a level is shown.
		this.currentOptionScreenName = LevelDetail.ScreenName.NoLevelsFound;
		// Saved as the home position that DeselectLevel restores after MoveDescription's scrolling
		// loop.
		this.detailDescriptionStartPos = this.descriptionRect.anchoredPosition;
		// On Steam Deck the show-in-folder entry is removed from steamOptions itself, so Steam
		// levels have one option fewer and later indices in that array shift down; the last
		// selector square is hidden to match.
		if (scnBase.isSteamDeck)
		{
			List<LevelDetailOption> list = this.steamOptions.ToList<LevelDetailOption>();
			LevelDetailOption levelDetailOption = list.Find((LevelDetailOption option) => option.optionName == LevelDetail.DetailOptionName.ShowInFolder);
			levelDetailOption.gameObject.SetActive(false);
			list.Remove(levelDetailOption);
			this.steamOptions = list.ToArray();
			this.lastSquareSelector.SetActive(false);
		}
	}

	/// <summary>
	/// Restores the speed saved in scnGame.levelSpeed into currentLevelSpeedIndex, then resets the
	/// global to 1; PlayLevel writes the chosen speed back just before loading. Example: a saved
	/// 1.5 gives index 2, the Chili entry, so the preview song plays at pitch 1.5 and the BPM
	/// animations run at 1.5 times the level's BPM. No saved data, or any value other than 0.75, 1
	/// or 1.5, falls back to index 1.
	/// </summary>
	private void Start()
	{
		this.audioSource = this.cls.previewSongPlayer.GetComponent<AudioSource>();
		if (!scnCLS.CachedData.hasSavedData)
		{
			this.currentLevelSpeedIndex = 1;
		}
		else if (scnGame.levelSpeed == 0.75f)
		{
			this.currentLevelSpeedIndex = 0;
		}
		else if (scnGame.levelSpeed == 1f)
		{
			this.currentLevelSpeedIndex = 1;
		}
		else if (scnGame.levelSpeed == 1.5f)
		{
			this.currentLevelSpeedIndex = 2;
		}
		else
		{
			this.currentLevelSpeedIndex = 1;
		}
		scnGame.levelSpeed = 1f;
		// Places the speed disc at the chosen entry's x without animating, as the initial state.
		this.speedSettingDiscRect.anchoredPosition = new Vector2(this.SpeedSettings[this.currentLevelSpeedIndex].discXPos, this.speedSettingDiscRect.anchoredPosition.y);
		float pitch;
		switch (this.SpeedSettings[this.currentLevelSpeedIndex].name)
		{
		case LevelDetail.LevelSpeed.Ice:
			pitch = 0.75f;
			break;
		case LevelDetail.LevelSpeed.Chili:
			pitch = 1.5f;
			break;
		default:
			pitch = 1f;
			break;
		}
		this.audioSource.pitch = pitch;
		// CurrentLevelData dereferences cls.CurrentLevel, so both checks must pass before the BPM
		// is set.
		if (this.CurrentLevelsData != null && this.cls.CurrentLevel != null)
		{
			BpmAnimationManager.instance.SetBpm(this.CurrentLevelData.settings.bpm * pitch, 0f);
		}
	}

	/// <summary>
	/// Finds the entry in CurrentLevelsData whose path equals the current syringe's path, giving
	/// null when none matches. Each access searches again, and in search mode also rebuilds the
	/// list.
	/// </summary>
	public CustomLevelData CurrentLevelData
	{
		get
		{
			return this.CurrentLevelsData.Find((CustomLevelData levelData) => levelData.path == this.cls.CurrentLevel.path);
		}
	}

	/// <summary>
	/// Outside search mode this returns the shared levelsData list itself; in search mode it builds
	/// a fresh list on every call from searchLevelsDataIndex, so changes to that copy never reach
	/// levelsData. Example: indices [4, 1] yield levelsData[4] then levelsData[1], in that order.
	/// </summary>
	public List<CustomLevelData> CurrentLevelsData
	{
		get
		{
			if (!this.cls.showingSearchContent)
			{
				return this.cls.levelsData;
			}
			List<CustomLevelData> list = new List<CustomLevelData>();
			foreach (int index in this.cls.searchLevelsDataIndex)
			{
				list.Add(this.cls.levelsData[index]);
			}
			return list;
		}
	}

	/// <summary>
	/// The setter unpaints the old square and deselects the old option, then stores the index and
	/// selects the new one. Both halves use whichever array currentOptionScreenName selects at that
	/// moment, so when switching screens the index is set before and again after the switch, as
	/// ExpandDescription does.
	/// </summary>
	public int CurrentOptionIndex
	{
		get
		{
			return this._currentOptionIndex;
		}
		set
		{
			switch (this.currentOptionScreenName)
			{
			case LevelDetail.ScreenName.PlayableLevel:
				this.playableDetailOptionSquares[this._currentOptionIndex].color = this.cls.DetailOptionSquareColorUnselected;
				break;
			case LevelDetail.ScreenName.Description:
				this.descriptionSelectorSquares[this._currentOptionIndex].color = this.cls.DetailOptionSquareColorUnselected;
				break;
			}
			this.CurrentOption.Deselect();
			// Leaving the delete option brings back the selector frame that SelectSetting hid
			// while the delete confirmation was up.
			if (this.CurrentOption.optionName == LevelDetail.DetailOptionName.DeleteLevel)
			{
				this.selectorContainer.gameObject.SetActive(true);
			}
			this._currentOptionIndex = value;
			switch (this.currentOptionScreenName)
			{
			case LevelDetail.ScreenName.PlayableLevel:
				this.playableDetailOptionSquares[this._currentOptionIndex].color = this.cls.DetailOptionSquareColorSelected;
				break;
			case LevelDetail.ScreenName.Description:
				this.descriptionSelectorSquares[this._currentOptionIndex].color = this.cls.DetailOptionSquareColorSelected;
				break;
			}
			this.CurrentOption.Select();
		}
	}

	/// <summary>
	/// Picks the option array for the current screen; a Steam level on the playable screen uses
	/// steamOptions instead of playableOptions. An unlisted screen is logged and gives null.
	/// </summary>
	public LevelDetailOption[] CurrentOptions
	{
		get
		{
			switch (this.currentOptionScreenName)
			{
			case LevelDetail.ScreenName.NoLevelsFound:
				return this.noLevelsFoundOptions;
			case LevelDetail.ScreenName.PlayableLevel:
				if (this.CurrentLevelData.isFromSteam)
				{
					return this.steamOptions;
				}
				return this.playableOptions;
			case LevelDetail.ScreenName.NonPlayableLevel:
				return this.nonPlayableOptions;
			case LevelDetail.ScreenName.Description:
				return this.descriptionOptions;
			default:
				RDBaseDllDummy.printem(string.Format("{0} has not been added here", this.currentOptionScreenName));
				return null;
			}
		}
	}

	/// <summary>
	/// Indexes CurrentOptions with the stored index without a bounds check, so callers keep the
	/// index inside the current array.
	/// </summary>
	public LevelDetailOption CurrentOption
	{
		get
		{
			return this.CurrentOptions[this.CurrentOptionIndex];
		}
		set
		{
			this.CurrentOptions[this.CurrentOptionIndex] = value;
		}
	}

	public LevelDetail.LevelSpeed CurrentLevelSpeedName
	{
		get
		{
			return this.SpeedSettings[this.currentLevelSpeedIndex].name;
		}
	}

	/// <summary>
	/// The setter looks up chickenAnimations by the enum's name string. The loop does not stop
	/// early, so the last matching entry wins; with no match the first entry is used and the miss
	/// is logged. The data is handed to chickenBpmAnimation but not started; ChangeChickenAnimation
	/// calls Play.
	/// </summary>
	public LevelDetail.ChickenAnimName CurrentChickenAnimName
	{
		get
		{
			return this._currentChickenAnimName;
		}
		set
		{
			this._currentChickenAnimName = value;
			SpriteAnimation.SpriteAnimationData currentAnimData = this.chickenAnimations[0];
			bool flag = false;
			SpriteAnimation.SpriteAnimationData[] array = this.chickenAnimations;
			for (int i = 0; i < array.Length; i++)
			{
				SpriteAnimation.SpriteAnimationData spriteAnimationData = array[i];
				if (spriteAnimationData.name == this._currentChickenAnimName.ToString())
				{
					currentAnimData = spriteAnimationData;
					flag = true;
				}
			}
			if (!flag)
			{
				RDBaseDllDummy.printem("Did not found any chicken animation with the name " + this._currentChickenAnimName.ToString());
			}
			this.chickenBpmAnimation.currentAnimData = currentAnimData;
		}
	}

	/// <summary>
	/// Per frame: the scanline timer and chicken wake-up always run, then the input gates, then
	/// input goes to the errors popup, the no-levels menu, the idle sleep timer or the selected
	/// level's options, in that order.
	/// </summary>
	private void Update()
	{
		// Plays the scanline animation after each random wait of 8–16 unscaled seconds. Both timer
		// fields start at zero, so the first play happens on the first frame.
		if (this.scanlinesAnimCurrentTime < this.timeToPlayScanlinesAnimation)
		{
			this.scanlinesAnimCurrentTime += RDTime.unscaledDeltaTime;
		}
		else
		{
			this.scanlinesAnimation.Play();
			this.timeToPlayScanlinesAnimation = UnityEngine.Random.Range(8f, 16f);
			this.scanlinesAnimCurrentTime = 0f;
		}
		// Any key resets the idle timer even while other input is blocked, and wakes a sleepy or
		// sleeping chicken and restarts the bobbing.
		if (RDInput.anyKeyDown)
		{
			this.currentChickenSleepTime = 0f;
			if (this.CurrentChickenAnimName == LevelDetail.ChickenAnimName.Sleep || this.CurrentChickenAnimName == LevelDetail.ChickenAnimName.Sleepy)
			{
				this.ChangeChickenAnimation(LevelDetail.ChickenAnimName.Wakeup);
				this.AnimateDetailIdle(true);
			}
		}
		// Input is ignored while this panel or cls is locked, a dialog is active, or the level
		// importer is showing.
		if (!this.canReceiveInputs || this.cls.dialog.gameObject.activeInHierarchy || !this.cls.CanReceiveInput || this.cls.levelImporter.Showing)
		{
			return;
		}
		// With the errors popup open, left and right move the selector frame between the edit and
		// back buttons by reparenting it; pressing toward the button it already frames only plays
		// the border sound.
		if (this.showingErrorsContainer)
		{
			if (RDInput.leftPress && !RDInput.rightIsPressed)
			{
				if (this.selectorContainer.parent == this.errorsEditTransform)
				{
					this.cls.CLSPlaySound("sndPagerCursorBorder", 1f);
				}
				else
				{
					this.cls.CLSPlaySound("sndPagerCursorMove", 1f);
					this.selectorContainer.SetParent(this.errorsEditTransform);
					// The frame is errorPresentationSizeOffset (4, 4) larger than the button, and
					// this offset of (-2, 2) centres it around the button.
					this.selectorContainer.localPosition = new Vector3(-this.errorPresentationSizeOffset.x / 2f, this.errorPresentationSizeOffset.y / 2f, 0f);
					this.selectorContainer.sizeDelta = this.errorsEditTransform.sizeDelta + this.errorPresentationSizeOffset;
					Narration.Say(RDString.Get("customLevelSelect.editLevel"), NarrationCategory.Navigation, 1, 2, ElementType.Button, null, RDString.Get("narration.unavailable"), false, new NarrationActionName[]
					{
						NarrationActionName.ToGoBack,
						NarrationActionName.ToSelect,
						NarrationActionName.ToNavigateHorizontal
					});
				}
			}
			else if (RDInput.rightPress && !RDInput.leftIsPressed)
			{
				if (this.selectorContainer.parent == this.errorsBackTransform)
				{
					this.cls.CLSPlaySound("sndPagerCursorBorder", 1f);
				}
				else
				{
					this.cls.CLSPlaySound("sndPagerCursorMove", 1f);
					this.selectorContainer.SetParent(this.errorsBackTransform);
					this.selectorContainer.localPosition = new Vector3(-this.errorPresentationSizeOffset.x / 2f, this.errorPresentationSizeOffset.y / 2f, 0f);
					this.selectorContainer.sizeDelta = this.errorsEditTransform.sizeDelta + this.errorPresentationSizeOffset;
					Narration.Say(RDString.Get("customLevelSelect.errorsBack"), NarrationCategory.Navigation, 2, 2, ElementType.Button, null, null, false, new NarrationActionName[]
					{
						NarrationActionName.ToGoBack,
						NarrationActionName.ToSelect,
						NarrationActionName.ToNavigateHorizontal
					});
				}
			}
			if (RDInput.cancelPress)
			{
				this.CloseErrorsContainer();
				this.cls.CLSPlaySound("sndHammer", 1f);
				return;
			}
			// Confirm on the edit button opens the editor; on the back button it closes the popup.
			if (RDInput.anyPlayerPress)
			{
				if (this.selectorContainer.parent == this.errorsEditTransform)
				{
					this.SelectSetting(LevelDetail.DetailOptionName.EditLevel);
				}
				else
				{
					this.CloseErrorsContainer();
				}
				this.cls.CLSPlaySound("sndPagerButton", 1f);
				return;
			}
		}
		else
		{
			// Before any level has loaded, up and down walk the no-levels options with a border
			// sound at both ends, and confirm runs the chosen option.
			if (!this.cls.hasLoadedAnyLevel)
			{
				if (RDInput.downPress && !RDInput.upIsPressed)
				{
					if (this.CurrentOptionIndex != this.CurrentOptions.Length - 1)
					{
						this.MoveDetailOptionSelector(1, true);
					}
					else
					{
						this.cls.CLSPlaySound("sndPagerCursorBorder", 1f);
					}
				}
				else if (RDInput.upPress && !RDInput.downIsPressed)
				{
					if (this.CurrentOptionIndex != 0)
					{
						this.MoveDetailOptionSelector(-1, true);
					}
					else
					{
						this.cls.CLSPlaySound("sndPagerCursorBorder", 1f);
					}
				}
				if (RDInput.anyPlayerPress)
				{
					this.SelectSetting(this.CurrentOption.optionName);
				}
				return;
			}
			// With no level selected, unscaled idle time builds up: at 120 s an idle chicken turns
			// sleepy and the panel starts sinking, and at 140 s AnimateDetailDrop plays. The 140 s
			// check comes first, so the drop wins once both hold.
			if (!this.cls.SelectedLevel)
			{
				this.currentChickenSleepTime += RDTime.unscaledDeltaTime;
				if (this.currentChickenSleepTime >= 140f)
				{
					this.AnimateDetailDrop();
					return;
				}
				if (this.currentChickenSleepTime >= 120f && this.CurrentChickenAnimName == LevelDetail.ChickenAnimName.Idle)
				{
					this.ChangeChickenAnimation(LevelDetail.ChickenAnimName.Sleepy);
					base.StartCoroutine(this.AnimateDetailSleepIdle());
					return;
				}
			}
			else if (this.currentOptionScreenName != LevelDetail.ScreenName.NoLevelsFound)
			{
				// Down stops at the last option; when that option is the expanded description,
				// hitting the border also narrates that there are no artist links.
				if (RDInput.downPress && !RDInput.upIsPressed)
				{
					if (this.CurrentOptionIndex != this.CurrentOptions.Length - 1)
					{
						this.MoveDetailOptionSelector(1, true);
					}
					else
					{
						this.cls.CLSPlaySound("sndPagerCursorBorder", 1f);
						if (this.CurrentOption.optionName == LevelDetail.DetailOptionName.ExpandDescription)
						{
							Narration.Say(RDString.Get("customLevelSelect.noArtistLinks"), NarrationCategory.Navigation, false, new NarrationActionName[0]);
						}
					}
				}
				else if (RDInput.upPress && !RDInput.downIsPressed)
				{
					// The topmost reachable index is 1 on a playable screen whose description
					// cannot be expanded, keeping index 0 out of reach; otherwise it is 0.
					int currentOptionIndex = (!this.canExpandDescription && this.currentOptionScreenName != LevelDetail.ScreenName.NonPlayableLevel) ? 1 : 0;
					if (this.CurrentOptionIndex != currentOptionIndex)
					{
						this.MoveDetailOptionSelector(-1, true);
					}
					else
					{
						this.cls.CLSPlaySound("sndPagerCursorBorder", 1f);
					}
				}
				// Left and right change the current option's value: toggle the delete confirmation
				// between confirm and cancel, step the speed, or flip the player mode when the
				// level allows both. Narration text and hints are built per case; any other option
				// narrates an empty text with the default hints.
				if (RDInput.rightPress || RDInput.leftPress)
				{
					string text = "";
					List<NarrationActionName> list = new List<NarrationActionName>
					{
						NarrationActionName.ToChangeValue,
						NarrationActionName.ToClose
					};
					switch (this.CurrentOption.optionName)
					{
					case LevelDetail.DetailOptionName.DeleteLevel:
						if (this.CurrentOption.ShowingOptions)
						{
							this.CurrentOption.ConfirmOptionIsSelected = !this.CurrentOption.ConfirmOptionIsSelected;
							string sound = this.CurrentOption.ConfirmOptionIsSelected ? "sndLevelDetailsDeleteHover" : "sndPagerCursorMove";
							this.cls.CLSPlaySound(sound, 1f);
							// Narration position 1 of 2 is confirm and 2 of 2 is cancel.
							int state = this.CurrentOption.ConfirmOptionIsSelected ? 1 : 2;
							text = (this.CurrentOption.ConfirmOptionIsSelected ? RDString.Get("customLevelSelect.deleteLevelConfirm") : RDString.Get("customLevelSelect.deleteLevelCancel"));
							Narration.Set(text, state, 2, ElementType.Button, null, null, false);
							// Cleared after Narration.Set has received it, so the Say below sends
							// empty text with the new hints.
							text = string.Empty;
							list = new List<NarrationActionName>
							{
								NarrationActionName.ToSelect,
								NarrationActionName.ToNavigateHorizontal,
								NarrationActionName.ToGoBack
							};
						}
						break;
					case LevelDetail.DetailOptionName.LevelSpeed:
					{
						// Left steps toward Ice at index 0, right toward Chili at index 2;
						// ChangeLevelSpeed plays a border sound at either end.
						int direction = RDInput.leftPress ? -1 : 1;
						this.ChangeLevelSpeed(direction);
						text = RDString.Get("narration." + this.CurrentLevelSpeedName.ToString());
						break;
					}
					case LevelDetail.DetailOptionName.StartLevel:
						if (this.canChangePlayMode)
						{
							this.cls.CLSPlaySound("sndPagerValue", 1f);
							this.ChangePlayMode(RDInput.rightPress);
							text = (this.singlePlayerChosen ? RDString.Get("narration.onePlayerMode") : RDString.Get("narration.twoPlayerMode"));
						}
						break;
					}
					Narration.Say(text, NarrationCategory.Navigation, false, list.ToArray());
				}
				if (RDInput.anyPlayerPress)
				{
					this.SelectSetting(this.CurrentOption.optionName);
				}
			}
		}
	}

	/// <summary>
	/// Handles back on the detail panel in priority order: close an open delete confirmation, else
	/// collapse an expanded description, else stop cls's select coroutine and start its deselect
	/// coroutine, stored in cls.deselectLevelCoroutine.
	/// </summary>
	public void CheckCancelOptions()
	{
		if (this.CurrentOption.optionName == LevelDetail.DetailOptionName.DeleteLevel && this.CurrentOption.ShowingOptions)
		{
			this.cls.PlayHammerSound("InterfaceSoundsParent", 1f);
			this.CurrentOption.Select();
			this.selectorContainer.gameObject.SetActive(true);
			this.NarrateIntro();
			return;
		}
		if (this.currentOptionScreenName == LevelDetail.ScreenName.Description)
		{
			this.ExpandDescription(false);
			this.cls.PlayHammerSound("InterfaceSoundsParent", 1f);
			this.NarrateSetting(LevelDetail.DetailOptionName.ExpandDescription);
			return;
		}
		base.StopCoroutine(this.cls.selectLevelCoroutine);
		this.cls.deselectLevelCoroutine = this.cls.DeselectLevel(false);
		base.StartCoroutine(this.cls.deselectLevelCoroutine);
	}

	/// <summary>
	/// Kills the panel's tweens and ends the sleep loop. With animate, the panel bobs 4 units
	/// around the idle y of the levels or ward layout: 0.375 s down first, then an endless 0.75 s
	/// up-and-down loop. Example: in the levels layout (y -9.5) it swings between -13.5 and -5.5.
	/// Without animate it eases back to the levels idle y.
	/// </summary>
	public void AnimateDetailIdle(bool animate = true)
	{
		this.animatingChickenSleepIdle = false;
		this.rect.DOKill(false);
		if (animate)
		{
			Vector2 vector = this.cls.ShowingWard ? LevelDetail.IdleWardPos : LevelDetail.IdleLevelsPos;
			this.rect.DOAnchorPosY(vector.y - 4f, 0.375f, false).SetEase(Ease.InOutFlash).SetUpdate(true).OnComplete(delegate()
			{
				this.rect.DOAnchorPosY(vector.y + 4f, 0.75f, false).SetEase(Ease.InOutFlash).SetUpdate(true).SetLoops(-1, LoopType.Yoyo);
			});
			return;
		}
		this.rect.DOAnchorPosY(LevelDetail.IdleLevelsPos.y, 0.3f, false).SetEase(Ease.InOutFlash).SetUpdate(true);
	}

	/// <summary>
	/// Coroutine that sinks the panel while the chicken sleeps. Each 4 s pass dips 5 units further
	/// below the start, then rises 5–6, so the rest point drifts down: pass 1 dips to start-5 and
	/// rises to between start and start+1, pass 2 dips to start-10 and rises to between start-5 and
	/// start-4. It ends after the pass in which animatingChickenSleepIdle turns false, which
	/// AnimateDetailIdle and AnimateDetailDrop do.
	/// </summary>
	public IEnumerator AnimateDetailSleepIdle()
	{
		this.animatingChickenSleepIdle = true;
		float startYPos = this.rect.anchoredPosition.y;
		int multiplier = 1;
		for (;;)
		{
			float value = startYPos + (float)multiplier * -5f;
			float endValue = value + UnityEngine.Random.Range(5f, 6f);
			this.rect.DOKill(false);
			this.rect.DOAnchorPosY(value, 2f, false).SetEase(Ease.InOutBack).SetUpdate(true);
			this.rect.DOAnchorPosY(endValue, 2f, false).SetEase(Ease.InOutBounce).SetDelay(2f).SetUpdate(true);
			yield return new WaitForSecondsRealtime(4f);
			int num = multiplier;
			multiplier = num + 1;
			if (!this.animatingChickenSleepIdle)
			{
				break;
			}
		}
		yield break;
	}

	/// <summary>
	/// Plays the fall-and-climb animation with cls input off throughout. The tablet drops 150 units
	/// and tilts, then resets off to the right, while the chicken dips and later walks right. In
	/// the last callback the background is parented under this panel at sibling 0 and the tablet
	/// under the chicken so they move together. After the final rotation the background returns to
	/// its saved parent and sibling index, the tablet goes back under this panel, the idle timer
	/// clears, bobbing restarts and input returns.
	/// </summary>
	public void AnimateDetailDrop()
	{
		this.cls.CanReceiveInput = false;
		this.rect.DOKill(false);
		this.ChangeChickenAnimation(LevelDetail.ChickenAnimName.Wakeup);
		this.animatingChickenSleepIdle = false;
		Vector2 detailScreenStartPos = Vector2.zero;
		Vector2 chickenStartPos = new Vector2(-1f, -4f);
		float currentSectionDuration = 0.4f;
		this.detailTablet.DOAnchorPosY(detailScreenStartPos.y - 150f, currentSectionDuration, false).SetEase(Ease.InFlash).SetUpdate(true).OnComplete(delegate()
		{
			this.detailTablet.anchoredPosition = new Vector2(detailScreenStartPos.x + 150f, detailScreenStartPos.y);
		});
		this.detailTablet.DORotate(new Vector3(0f, 0f, -15f), currentSectionDuration, RotateMode.Fast).SetEase(Ease.InCirc).SetUpdate(true).OnComplete(delegate()
		{
			this.detailTablet.eulerAngles = Vector3.zero;
		});
		this.chicken.DOAnchorPosY(this.chicken.anchoredPosition.y - 20f, currentSectionDuration, false).SetEase(Ease.InOutFlash).SetUpdate(true);
		currentSectionDuration = 1.6f;
		// The second leg waits 0.4 of 1.6 s, 0.64 s, then runs 0.96 s.
		this.chicken.DOAnchorPosX(chickenStartPos.x + 150f, currentSectionDuration * 0.6f, false).SetEase(Ease.InOutSine).SetUpdate(true).SetDelay(currentSectionDuration * 0.4f);
		this.chicken.DOAnchorPosY(chickenStartPos.y, currentSectionDuration * 0.6f, false).SetEase(Ease.InOutBack).SetUpdate(true).SetDelay(currentSectionDuration * 0.4f).OnComplete(delegate()
		{
			// The captured variable changes here, so the nested callbacks use 2 s: the panel rises
			// in 2 s, the chicken returns in 1 s and rotates in 0.4 s then 1.6 s.
			currentSectionDuration = 2f;
			this.CurrentChickenAnimName = LevelDetail.ChickenAnimName.Idle;
			this.chickenBpmAnimation.Play();
			Transform parent = this.detailBackground.parent;
			int siblingIndex = this.detailBackground.GetSiblingIndex();
			this.detailBackground.SetParent(this.rect);
			this.detailBackground.SetSiblingIndex(0);
			this.rect.DOAnchorPosY(LevelDetail.IdleLevelsPos.y, currentSectionDuration, false).SetEase(Ease.OutBack).SetUpdate(true);
			this.detailTablet.SetParent(this.chicken);
			this.chicken.DOAnchorPos(chickenStartPos, currentSectionDuration * 0.5f, false).SetEase(Ease.OutBack).SetUpdate(true);
			this.chicken.eulerAngles = new Vector3(0f, 0f, 5f);
			this.chicken.DORotate(new Vector3(0f, 0f, -10f), currentSectionDuration * 0.2f, RotateMode.Fast).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(delegate()
			{
				this.chicken.DORotate(Vector3.zero, currentSectionDuration * 0.8f, RotateMode.Fast).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(delegate()
				{
					this.detailBackground.SetParent(parent);
					this.detailBackground.SetSiblingIndex(siblingIndex);
					this.detailTablet.SetParent(this.rect);
					this.currentChickenSleepTime = 0f;
					this.AnimateDetailIdle(true);
					this.cls.CanReceiveInput = true;
				});
			});
		});
	}

	/// <summary>
	/// Sets and starts the named chicken animation. For Sleepy it also sets OnStopAction so that
	/// Sleep plays once Sleepy stops.
	/// </summary>
	public void ChangeChickenAnimation(LevelDetail.ChickenAnimName animationName)
	{
		this.CurrentChickenAnimName = animationName;
		this.chickenBpmAnimation.Play();
		if (this.CurrentChickenAnimName == LevelDetail.ChickenAnimName.Sleepy)
		{
			this.chickenBpmAnimation.OnStopAction = delegate()
			{
				this.CurrentChickenAnimName = LevelDetail.ChickenAnimName.Sleep;
				this.chickenBpmAnimation.Play();
			};
		}
	}

	/// <summary>
	/// Switches to the non-playable screen for a level whose data failed to load, hiding the
	/// never-selected detail and passing Rank.None to ToggleRankTicket.
	/// </summary>
	public void ShowErrorLoadingData()
	{
		this.currentOptionScreenName = LevelDetail.ScreenName.NonPlayableLevel;
		this.nonPlayableDetailContainer.SetActive(true);
		this.cls.levelNeverSelectedDetail.SetActive(false);
		this.ToggleRankTicket(Rank.None);
	}

	/// <summary>
	/// Fills the panel from CurrentLevelData and the loaded preview. Legacy levels get no preview
	/// texture or difficulty strip and show "???" for an empty author. It then lays out the
	/// description and options by level source and platform, sets the play mode, and shows the rank
	/// saved for the current speed.
	/// </summary>
	public void ShowLevelData(scnCLS.LevelPendingData levelFileData)
	{
		// Stops author-name scrolling from the previous level before the text changes;
		// CheckTextScrolling below restarts it for the new name.
		this.cls.CheckStopTextScrolling(this.authorNameRect, this.authorNameText, 83f, 0.1f, 0f);
		this.nonPlayableDetailContainer.SetActive(false);
		RDLevelEditor.RDLevelSettings settings = this.CurrentLevelData.settings;
		this.currentOptionScreenName = LevelDetail.ScreenName.PlayableLevel;
		if (this.CurrentLevelData.isLegacyLevel)
		{
			this.authorNameText.text = (string.IsNullOrEmpty(settings.author) ? "???" : settings.author);
			foreach (LevelDetail.Difficulty difficulty in this.difficulties)
			{
				difficulty.container.SetActive(false);
			}
		}
		else
		{
			this.previewImage.texture = levelFileData.previewImage;
			// Sized by LevelValidation.GetImageFixedSize against the recommended preview
			// dimensions.
			this.previewImageRect.sizeDelta = LevelValidation.GetImageFixedSize(levelFileData.previewImage, LevelValidation.PreviewImageRecommendedDimensions);
			this.authorNameText.text = settings.author;
			foreach (LevelDetail.Difficulty difficulty2 in this.difficulties)
			{
				if (difficulty2.name == settings.difficulty)
				{
					difficulty2.container.SetActive(true);
					difficulty2.text.text = RDString.Get(difficulty2.token).ToUpper();
					difficulty2.text.font = RDString.GetAppropiateFontForString(difficulty2.text.text);
					// The strip fits the rendered difficulty word: the label shifts left by its
					// width plus 2 and the strip is the width plus 15. Example: a 30-unit word
					// sits at x -32 on a 45-unit strip.
					float num = difficulty2.text.preferredWidth;
					difficulty2.textRect.anchoredPosition = difficulty2.textRect.anchoredPosition.WithX((num + 2f) * -1f);
					difficulty2.stripRect.sizeDelta = difficulty2.stripRect.sizeDelta.WithX(num + 15f);
				}
				else
				{
					difficulty2.container.SetActive(false);
				}
			}
			Array.Find<LevelDetail.Difficulty>(this.difficulties, (LevelDetail.Difficulty difficulty) => difficulty.name == settings.difficulty);
		}
		this.previewImage.gameObject.SetActive(!this.CurrentLevelData.isLegacyLevel);
		this.legacyLevelPreviewImage.SetActive(this.CurrentLevelData.isLegacyLevel);
		// Line breaks are removed so the name is one line, and the font is picked for its actual
		// characters.
		this.authorNameText.text = RDUtils.RemoveNewLines(this.authorNameText.text);
		this.authorNameText.font = RDString.GetAppropiateFontForString(this.authorNameText.text);
		this.cls.CheckTextScrolling(this.authorNameRect, this.authorNameText, settings.author, 83f);
		this.authorContainer.DOKill(false);
		this.seizureWarningContainer.DOKill(false);
		this.authorContainer.alpha = 1f;
		this.seizureWarningContainer.alpha = 0f;
		this.levelSource.sprite = (this.CurrentLevelData.isFromSteam ? this.fromSteam : this.fromOther);
		// Three layouts: no description but artist links shows the localized "more" text; neither
		// hides the description and lifts start and speed to -9 and -35; a description shows it
		// and places them at -23 and -43.
		if (string.IsNullOrEmpty(settings.description))
		{
			if (!string.IsNullOrEmpty(settings.artistLinks))
			{
				this.descriptionText.text = RDString.Get("customLevelSelect.more");
				this.descriptionText.font = RDString.GetAppropiateFontForString(this.descriptionText.text);
			}
			else
			{
				this.descriptionRect.gameObject.SetActive(false);
				this.startRect.anchoredPosition = new Vector2(this.startRect.anchoredPosition.x, -9f);
				this.speedRect.anchoredPosition = new Vector2(this.speedRect.anchoredPosition.x, -35f);
			}
		}
		else
		{
			this.descriptionRect.gameObject.SetActive(true);
			this.descriptionText.font = RDString.GetAppropiateFontForString(settings.description);
			// The pixelated font gets line spacing 1.2, any other 1; MoveDescription reads this
			// back to work out the line height.
			this.descriptionText.lineSpacing = ((this.descriptionText.font == this.defaultPixelatedFont) ? 1.2f : 1f);
			this.descriptionText.text = settings.description;
			this.startRect.anchoredPosition = new Vector2(this.startRect.anchoredPosition.x, -23f);
			this.speedRect.anchoredPosition = new Vector2(this.speedRect.anchoredPosition.x, -43f);
		}
		// Steam levels offer show-in-workshop and unsubscribe in place of edit and delete.
		this.editLevelOption.SetActive(!this.CurrentLevelData.isFromSteam);
		this.deleteLevelOption.SetActive(!this.CurrentLevelData.isFromSteam);
		this.showInWorkshopOption.SetActive(this.CurrentLevelData.isFromSteam);
		this.unsubscribeOption.SetActive(this.CurrentLevelData.isFromSteam);
		// Show-in-folder sits at -66 for Steam levels and -87 otherwise, and is left alone on
		// Steam Deck where Awake hid it. There, workshop and unsubscribe move up one 21-unit slot,
		// from -87 and -108 to -66 and -87.
		if (!scnBase.isSteamDeck)
		{
			float y = this.CurrentLevelData.isFromSteam ? -66f : -87f;
			this.showInFolderRect.anchoredPosition = this.showInFolderRect.anchoredPosition.WithY(y);
		}
		if (this.CurrentLevelData.isFromSteam)
		{
			float y2 = scnBase.isSteamDeck ? -66f : -87f;
			this.showInWorkshopRect.anchoredPosition = this.showInWorkshopRect.anchoredPosition.WithY(y2);
			float y3 = scnBase.isSteamDeck ? -87f : -108f;
			this.unsubscribeRect.anchoredPosition = this.unsubscribeRect.anchoredPosition.WithY(y3);
		}
		// The level's allowed modes set GC.twoPlayerMode, the mode icon and whether left and right
		// may switch players; only BothModes shows the arrows. The dictionary lookup throws if
		// levelPlayModes has no sprite for the mode.
		LevelPlayMode canBePlayedOn = settings.canBePlayedOn;
		GC.twoPlayerMode = (canBePlayedOn == LevelPlayMode.TwoPlayerOnly);
		this.levelPlayModeImage.sprite = this.levelPlayerModesDict[canBePlayedOn];
		this.canChangePlayMode = (canBePlayedOn == LevelPlayMode.BothModes);
		this.startLeftArrow.gameObject.SetActive(this.canChangePlayMode);
		this.startRightArrow.gameObject.SetActive(this.canChangePlayMode);
		// The saved rank is keyed by level hash and speed multiplier, so each speed has its own
		// ticket.
		Rank customLevelRank = (Rank)Persistence.GetCustomLevelRank(this.CurrentLevelData.Hash, this.GetCurrentLevelSpeed());
		this.ToggleRankTicket(customLevelRank);
		// Forces the canvas to rebuild layout now instead of at the end of the frame.
		Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// Raises the ticket to y 8 for ranks with a sprite in ranksDict and for the three S ranks,
	/// which play sprite arrays instead of a still sprite. Any other rank stops the letter
	/// animation and lowers the ticket to -9. Ticket and letter colours come from the current speed
	/// entry, so they show whether Ice, Normal or Chili applies. The slide lasts 0.25 s.
	/// </summary>
	public void ToggleRankTicket(Rank rank)
	{
		float y;
		if (this.ranksDict.ContainsKey((int)rank) || rank == Rank.ASS || rank == Rank.ASSPlus || rank == Rank.ASSMinus)
		{
			y = 8f;
			if (rank == Rank.ASSPlus)
			{
				this.rankLetterAnimation.currentAnimationData.sprites = this.rankSPlusSprites;
				this.rankLetterAnimation.Play();
			}
			else if (rank == Rank.ASS)
			{
				this.rankLetterAnimation.currentAnimationData.sprites = this.rankSSprites;
				this.rankLetterAnimation.Play();
			}
			else if (rank == Rank.ASSMinus)
			{
				this.rankLetterAnimation.currentAnimationData.sprites = this.rankSMinusSprites;
				this.rankLetterAnimation.Play();
			}
			else
			{
				this.rankLetterAnimation.Stop();
				this.rankLetterAnimation.SetSprite(this.ranksDict[(int)rank]);
			}
			this.rankTicketImage.color = this.SpeedSettings[this.currentLevelSpeedIndex].ticketColor;
			this.rankLetterImage.color = this.SpeedSettings[this.currentLevelSpeedIndex].ticketLetterColor;
		}
		else
		{
			y = -9f;
			if (this.rankLetterAnimation.playing)
			{
				this.rankLetterAnimation.Stop();
			}
		}
		this.rankTicket.DOKill(false);
		this.rankTicket.DOAnchorPosY(y, 0.25f, false).SetEase(Ease.OutBack).SetUpdate(true);
	}

	/// <summary>
	/// Opens the option menu for the current level: insert sound, bobbing stopped, selected chicken
	/// idle, index 0 on the non-playable screen and 1 otherwise, and the author line swapped for
	/// the seizure warning when the level has one. On the playable screen the start button resets
	/// to one player unless the level is two-player only, and the expanded description is built
	/// when a description or artist links exist. Options scroll to the top and content rises to 67.
	/// </summary>
	public void SelectLevel()
	{
		this.cls.CLSPlaySound("sndLibrarySyringeInsert", 1f);
		this.AnimateDetailIdle(false);
		this.ChangeChickenAnimation(LevelDetail.ChickenAnimName.LevelSelectedIdle);
		this.CurrentOptionIndex = ((this.currentOptionScreenName == LevelDetail.ScreenName.NonPlayableLevel) ? 0 : 1);
		this.CrossfadeAuthorAndSeizureWarning(this.CurrentLevelData.settings.seizureWarning);
		if (this.currentOptionScreenName == LevelDetail.ScreenName.PlayableLevel)
		{
			LevelPlayMode canBePlayedOn = this.CurrentLevelData.settings.canBePlayedOn;
			this.singlePlayerChosen = (canBePlayedOn != LevelPlayMode.TwoPlayerOnly);
			this.ChangeStartButtonAppearance(this.singlePlayerChosen);
			this.canExpandDescription = (!this.CurrentLevelData.settings.description.IsNullOrEmpty() || !this.CurrentLevelData.settings.artistLinks.IsNullOrEmpty());
			if (this.canExpandDescription)
			{
				this.GenerateExpandedDescription();
			}
			this.descriptionSquareOnMainPage.SetActive(this.canExpandDescription);
		}
		this.playableDetailOptionsRect.anchoredPosition = new Vector2(this.playableDetailOptionsRect.anchoredPosition.x, 0f);
		foreach (BpmMovementAnimation bpmMovementAnimation in this.selectorFrameCorners)
		{
			bpmMovementAnimation.Play();
		}
		this.ChangeContentHeight(67f);
		this.NarrateIntro();
	}

	/// <summary>
	/// Scrolls a description longer than two lines upward forever. The text is doubled with a blank
	/// line between, so after lineCount + 1 lines the view matches the start and the Restart loop
	/// jumps back invisibly. Line height is the font's lineHeight plus the spacing in tenths for
	/// the pixelated font, else 11.5. Example: 4 lines, lineHeight 8 and spacing 1.2 give 10 per
	/// line, so 50 units over 5 s after a 2 s delay.
	/// </summary>
	public void MoveDescription()
	{
		if (this.currentOptionScreenName != LevelDetail.ScreenName.PlayableLevel)
		{
			return;
		}
		int lineCount = this.descriptionText.cachedTextGenerator.lineCount;
		if (lineCount <= 2)
		{
			return;
		}
		float num = 0f;
		if (this.descriptionText.font == this.defaultPixelatedFont)
		{
			int num2 = Mathf.RoundToInt((this.descriptionText.lineSpacing - 1f) * 10f);
			num = (float)(this.descriptionText.font.lineHeight + num2);
		}
		else
		{
			num = 11.5f;
		}
		int num3 = lineCount + 1;
		string text = this.CurrentLevelData.settings.description;
		this.descriptionText.text = text + "\n\n" + text;
		float endValue = num * (float)num3;
		this.descriptionRect.DOAnchorPosY(this.detailDescriptionStartPos.y + endValue, (float)num3 * 1f, false).SetEase(Ease.Flash).SetUpdate(true).SetDelay(2f).SetLoops(-1, LoopType.Restart);
	}

	/// <summary>
	/// Undoes SelectLevel. On the playable screen the description scroll stops and returns to its
	/// saved position, and the speed and selector-corner animations stop. Then the author line
	/// comes back, content drops to 0 and the chicken and panel return to idle.
	/// </summary>
	public void DeselectLevel(bool deletedLevel = false)
	{
		this.cls.CLSPlaySound("sndLibrarySyringeRemove", 1f);
		if (this.currentOptionScreenName == LevelDetail.ScreenName.PlayableLevel)
		{
			this.descriptionRect.DOKill(false);
			this.descriptionRect.anchoredPosition = this.detailDescriptionStartPos;
			this.speedSettingIce.Stop();
			this.speedSettingChilli.Stop();
			foreach (BpmMovementAnimation bpmMovementAnimation in this.selectorFrameCorners)
			{
				bpmMovementAnimation.Stop();
			}
		}
		this.CrossfadeAuthorAndSeizureWarning(false);
		this.ChangeContentHeight(0f);
		this.ChangeChickenAnimation(LevelDetail.ChickenAnimName.Idle);
		this.AnimateDetailIdle(true);
	}

	/// <summary>
	/// Slides the active screen's content to targetYPos: the non-playable rect on that screen and
	/// the playable rect on all others.
	/// </summary>
	public void ChangeContentHeight(float targetYPos)
	{
		RectTransform rectTransform = (this.currentOptionScreenName != LevelDetail.ScreenName.NonPlayableLevel) ? this.playableDetailRect : this.nonPlayableDetailRect;
		rectTransform.DOKill(false);
		rectTransform.DOAnchorPosY(targetYPos, 0.6f, false).SetEase(Ease.OutExpo).SetUpdate(true);
	}

	/// <summary>
	/// Crossfades author and seizure warning over 0.6 s; the author name stops scrolling while
	/// hidden and restarts when shown.
	/// </summary>
	private void CrossfadeAuthorAndSeizureWarning(bool showSeizureWarning)
	{
		this.authorContainer.DOKill(false);
		this.seizureWarningContainer.DOKill(false);
		if (showSeizureWarning)
		{
			this.cls.CheckStopTextScrolling(this.authorNameRect, this.authorNameText, 83f, 0.1f, 0f);
		}
		else
		{
			this.cls.CheckTextScrolling(this.authorNameRect, this.authorNameText, this.CurrentLevelData.settings.author, 83f);
		}
		float endValue = showSeizureWarning ? 0f : 1f;
		this.authorContainer.DOFade(endValue, 0.6f).SetEase(Ease.OutExpo).SetUpdate(true);
		float endValue2 = showSeizureWarning ? 1f : 0f;
		this.seizureWarningContainer.DOFade(endValue2, 0.6f).SetEase(Ease.OutExpo).SetUpdate(true);
	}

	/// <summary>
	/// Moves the selection by direction; 0 reapplies the current one. User moves play a cursor
	/// sound half a semitone lower going down and higher going up, and narrate the new option. On
	/// the playable screen, reaching index 3 moving down scrolls options up 64, and reaching 2
	/// moving up scrolls back. On the description screen each page scrolls 85, and links scroll 85
	/// per group of four after the pages. Example: 2 pages and index 7 scroll to 170 + (5 / 4) * 85
	/// = 255.
	/// </summary>
	private void MoveDetailOptionSelector(int direction, bool fromUserInput = true)
	{
		if (fromUserInput)
		{
			this.cls.CLSPlaySound("sndPagerCursorMove", 1f, "CustomLevelSelect", RDUtils.PitchSemitonesToPercent((float)direction / -2f), 0f);
		}
		this.CurrentOptionIndex += direction;
		if (this.currentOptionScreenName == LevelDetail.ScreenName.PlayableLevel)
		{
			if (this.CurrentOptionIndex == 2 && direction == -1)
			{
				this.playableDetailOptionsRect.DOKill(false);
				this.playableDetailOptionsRect.DOAnchorPosY(0f, 0.6f, false).SetEase(Ease.OutExpo).SetUpdate(true);
			}
			else if (this.CurrentOptionIndex == 3 && direction == 1)
			{
				this.playableDetailOptionsRect.DOKill(false);
				this.playableDetailOptionsRect.DOAnchorPosY(64f, 0.6f, false).SetEase(Ease.OutExpo).SetUpdate(true);
			}
		}
		else if (this.currentOptionScreenName == LevelDetail.ScreenName.Description)
		{
			if (this.CurrentOptionIndex < this.descriptionPageCount)
			{
				int endValue = 85 * this.CurrentOptionIndex;
				this.playableDetailOptionsRect.DOKill(false);
				this.playableDetailOptionsRect.DOAnchorPosY((float)endValue, 0.6f, false).SetEase(Ease.OutExpo).SetUpdate(true);
			}
			else
			{
				int endValue2 = this.descriptionPageCount * 85 + (this.CurrentOptionIndex - this.descriptionPageCount) / 4 * 85;
				this.playableDetailOptionsRect.DOKill(false);
				this.playableDetailOptionsRect.DOAnchorPosY((float)endValue2, 0.6f, false).SetEase(Ease.OutExpo).SetUpdate(true);
			}
		}
		if (fromUserInput)
		{
			this.NarrateSetting(this.CurrentOption.optionName);
		}
	}

	/// <summary>
	/// Runs the chosen option, then presses it and plays soundName, except that StartLevel plays
	/// its own sound in PlayLevel. Delete takes two calls: the first plays a warning, narrates the
	/// prompt, hides the selector frame and presses the option; the second removes the level only
	/// when confirm is highlighted and the folder still exists, otherwise it returns to the option.
	/// </summary>
	private void SelectSetting(LevelDetail.DetailOptionName settingName)
	{
		string soundName = "sndPagerButton";
		switch (settingName)
		{
		// The same option expands the description from the playable screen and collapses it when
		// already expanded, collapsing with the hammer sound.
		case LevelDetail.DetailOptionName.ExpandDescription:
			if (this.currentOptionScreenName != LevelDetail.ScreenName.Description)
			{
				this.ExpandDescription(true);
				Narration.Set(RDString.Get("customLevelSelect.expandDescription"), ElementType.VerticalList, this.descriptionOptions.Length);
				this.NarrateSetting(this.CurrentOption.optionName);
			}
			else
			{
				this.ExpandDescription(false);
				soundName = "sndHammer";
				this.NarrateIntro();
			}
			break;
		case LevelDetail.DetailOptionName.StartLevel:
			this.PlayLevel();
			break;
		case LevelDetail.DetailOptionName.EditLevel:
			// Editing needs the main level file on disk. Cached data is saved, input locked, and
			// audio and screen fade over 0.5 s before the editor scene loads with the level path.
			if (RDFile.Exists(this.CurrentLevelData.mainRDLevelFilePath))
			{
				scnCLS.CachedData.SaveData();
				this.cls.CanReceiveInput = false;
				this.cls.previewSongPlayer.StartingLevel = true;
				this.audioSource.DOFade(0f, 0.5f).SetUpdate(true).SetEase(Ease.InCirc);
				this.cls.fadeTransitionImage.DOKill(false);
				this.cls.fadeTransitionImage.DOFade(1f, 0.5f).SetUpdate(true).SetEase(Ease.OutQuint).OnComplete(delegate()
				{
					scnEditor.customLevelPath = this.CurrentLevelData.mainRDLevelFilePath;
					scnEditor.cameFromCustomLevelSelect = true;
					scnCLS.GoToScene("scnEditor");
				});
			}
			break;
		case LevelDetail.DetailOptionName.CheckErrors:
			// Shows cls.currentLevelErrors with the main file's name in the errors popup; nothing
			// happens if the level folder is gone.
			if (Directory.Exists(this.CurrentLevelData.path))
			{
				RDBaseDllDummy.printem(this.CurrentLevelData.mainRDLevelFilePath + " - " + Path.GetFileName(this.CurrentLevelData.mainRDLevelFilePath));
				this.levelErrorPresentation.ShowErrors(this.cls.currentLevelErrors, this.CurrentLevelData.settings, Path.GetFileName(this.CurrentLevelData.mainRDLevelFilePath));
				this.ToggleErrorContainer(true);
			}
			break;
		case LevelDetail.DetailOptionName.ShowInFolder:
			RDUtils.RevealInExplorer(this.CurrentLevelData.path);
			break;
		case LevelDetail.DetailOptionName.DeleteLevel:
			if (this.CurrentOption.ShowingOptions)
			{
				this.CurrentOption.Press(true);
				try
				{
					if (Directory.Exists(this.CurrentLevelData.path) && this.CurrentOption.ConfirmOptionIsSelected)
					{
						base.StartCoroutine(this.RemoveCurrentLevel());
					}
					else
					{
						this.CurrentOption.Select();
						this.selectorContainer.gameObject.SetActive(true);
						this.cls.CLSPlaySound("sndPagerButton", 1f);
						this.NarrateIntro();
					}
				}
				catch (Exception ex)
				{
					this.canReceiveInputs = false;
					string text = RDString.Get("customLevelSelect.error.errorDeleteLevel").Replace("[error]", ex.Message);
					string[] texts = new string[]
					{
						RDString.Get("editor.PublishLevel.dialogOK")
					};
					this.cls.dialog.onHideComplete = delegate(RDDialog _)
					{
						this.canReceiveInputs = true;
					};
					this.cls.dialog.Show(text, texts, delegate(int option)
					{
						this.cls.dialog.Hide(null);
					});
					Debug.Log("Error deleting level: " + ex.Message);
					Narration.Say(text, NarrationCategory.Navigation, false, new NarrationActionName[0]);
				}
				return;
			}
			this.cls.CLSPlaySound("sndLevelDetailsDeleteWarning", 1f);
			Narration.Set(RDString.Get("customLevelSelect.deleteLevelPrompt"), ElementType.HorizontalMenu, 2);
			Narration.Say(RDString.Get("customLevelSelect.deleteLevelCancel"), NarrationCategory.Navigation, 2, 2, ElementType.Button, null, null, false, new NarrationActionName[]
			{
				NarrationActionName.ToSelect,
				NarrationActionName.ToNavigateHorizontal,
				NarrationActionName.ToGoBack
			});
			break;
		case LevelDetail.DetailOptionName.OpenLevelsFolder:
			RDUtils.RevealInExplorer(LevelValidation.CustomLevelsPath);
			break;
		case LevelDetail.DetailOptionName.ImportLevels:
			this.cls.levelImporter.Showing = true;
			break;
		case LevelDetail.DetailOptionName.Reload:
			base.StartCoroutine(this.cls.LoadLevelsData(1f));
			break;
		case LevelDetail.DetailOptionName.ArtistLink:
		{
			// Link options follow the description pages in descriptionOptions, so subtracting the
			// page count indexes artistLinks. Example: 2 pages and index 3 open the second link.
			int num = this.CurrentOptionIndex - this.descriptionPageCount;
			Application.OpenURL(this.artistLinks[num]);
			break;
		}
		case LevelDetail.DetailOptionName.ShowInWorkshop:
			SteamWorkshop.ShowItemOnWorkshop(this.CurrentLevelData.publishedId);
			break;
		case LevelDetail.DetailOptionName.Unsubscribe:
			SteamWorkshop.UnsubscribeItem(this.CurrentLevelData.publishedId);
			break;
		}
		// After the first delete press the selector frame is hidden, and the option is pressed
		// with selectAfterFade only when the folder exists.
		bool selectAfterFade = false;
		if (settingName == LevelDetail.DetailOptionName.DeleteLevel)
		{
			selectAfterFade = Directory.Exists(this.CurrentLevelData.path);
			this.selectorContainer.gameObject.SetActive(false);
		}
		this.CurrentOption.Press(selectAfterFade);
		if (settingName != LevelDetail.DetailOptionName.StartLevel)
		{
			this.cls.CLSPlaySound(soundName, 1f);
		}
	}

	/// <summary>
	/// Deletes the level in three guarded steps a frame apart: reset folder attributes, delete the
	/// folder, animate the syringe out. A step that throws is reported through
	/// CatchErrorDeleteLevel and ends the coroutine.
	/// </summary>
	public IEnumerator RemoveCurrentLevel()
	{
		if (this.TryCheckAction(delegate()
		{
			RDUtils.SetDirectoryAttributes(this.CurrentLevelData.path);
		}))
		{
			yield return null;
		}
		else
		{
			yield break;
		}
		// The async delegate runs as an async void Action, so TryCheckAction returns at its first
		// await; an error message returned by TryDeleteDirectory is handled inside the delegate.
		if (this.TryCheckAction(async delegate()
		{
			string errorMessage = await RDUtils.TryDeleteDirectory(this.CurrentLevelData.path, 10, 30);
			if (!errorMessage.IsNullOrEmpty())
			{
				this.CatchErrorDeleteLevel(errorMessage);
			}
		}))
		{
			yield return null;
		}
		else
		{
			yield break;
		}
		if (this.TryCheckAction(delegate()
		{
			this.RemoveCurrentLevelSyringe();
		}))
		{
			yield return null;
		}
		else
		{
			yield break;
		}
		yield break;
	}

	/// <summary>
	/// Runs checkAction and returns true, or reports the exception as a delete error, blocks panel
	/// input and returns false.
	/// </summary>
	private bool TryCheckAction(Action checkAction)
	{
		try
		{
			checkAction();
			return true;
		}
		catch (Exception ex)
		{
			this.CatchErrorDeleteLevel(ex.Message);
			this.canReceiveInputs = false;
		}
		return false;
	}

	/// <summary>
	/// Blocks panel input and shows an OK dialog with the localized delete error, its [error]
	/// placeholder replaced by errorMessage; input returns when the dialog finishes hiding.
	/// </summary>
	private void CatchErrorDeleteLevel(string errorMessage)
	{
		this.canReceiveInputs = false;
		string text = RDString.Get("customLevelSelect.error.errorDeleteLevel").Replace("[error]", errorMessage);
		string[] texts = new string[]
		{
			RDString.Get("editor.PublishLevel.dialogOK")
		};
		this.cls.dialog.onHideComplete = delegate(RDDialog _)
		{
			this.canReceiveInputs = true;
		};
		this.cls.dialog.Show(text, texts, delegate(int option)
		{
			this.cls.dialog.Hide(null);
		});
		Debug.Log("Error deleting level: " + errorMessage);
	}

	/// <summary>
	/// Takes the deleted level's syringe out of the carousel and renumbers the rest. The syringe
	/// slides left over 0.6 s while the detail deselects; its indices are captured before the
	/// slide. The callback drops the level from cls's data and search index, then repositions the
	/// remaining syringes by how many levels are left: more than 8, exactly 8, or fewer.
	/// </summary>
	public void RemoveCurrentLevelSyringe()
	{
		this.cls.ToggleCurrentSyringeScrolling(false);
		this.cls.CanReceiveInput = false;
		base.StartCoroutine(this.cls.DeselectLevel(true));
		CustomLevelSyringe deletedLevel = this.cls.CurrentLevel;
		int deletedDataIndex = this.cls.CurrentLevel.currentDataIndex;
		int deletedPositionIndex = this.cls.CurrentLevel.currentPositionIndex;
		deletedLevel.ToggleLiquidPressing(false, true);
		deletedLevel.ToggleSyringeUsb(false, false);
		this.cls.previewSongPlayer.Stop(0.2f);
		this.cls.CLSPlaySound("sndLibrarySyringeDelete", 1f);
		deletedLevel.rect.DOAnchorPosX(-200f, 0.6f, false).SetEase(Ease.OutExpo).SetUpdate(true).OnComplete(delegate()
		{
			this.cls.lastLevelsPendingData.Remove(this.CurrentLevelData.path);
			this.cls.levelsData.Remove(this.CurrentLevelData);
			if (this.cls.showingSearchContent)
			{
				// In search mode the entry at the current position is removed and every stored
				// index above the deleted one drops by one to match levelsData. Example: [2, 5, 9]
				// at position 1 becomes [2, 8].
				int num = this.cls.searchLevelsDataIndex[this.cls.CurrentLevelIndex];
				this.cls.searchLevelsDataIndex.RemoveAt(this.cls.CurrentLevelIndex);
				for (int i = 0; i < this.cls.searchLevelsDataIndex.Count; i++)
				{
					if (this.cls.searchLevelsDataIndex[i] >= num)
					{
						this.cls.searchLevelsDataIndex[i]--;
					}
				}
			}
			// Positions wrap at 11; with fewer than 11 levels left, one syringe is retired by
			// hiding it and dropping it from visibleLevels.
			if (this.CurrentLevelsData.Count < 11)
			{
				this.cls.visibleLevels.Remove(deletedLevel);
				deletedLevel.gameObject.SetActive(false);
			}
			// With nothing left, search mode calls ToggleLevelsSearchMode(true, false); otherwise
			// the screen fades after 0.3 s and the custom level select reloads.
			if (this.CurrentLevelsData.Count == 0)
			{
				if (this.cls.showingSearchContent)
				{
					this.cls.ToggleLevelsSearchMode(true, false);
				}
				else
				{
					this.cls.fadeTransitionImage.DOKill(false);
					this.cls.fadeTransitionImage.DOFade(1f, 0.5f).SetDelay(0.3f).SetUpdate(true).SetEase(Ease.InQuint).OnComplete(delegate()
					{
						scnBase.GoToCustomLevelSelect();
					});
				}
			}
			else
			{
				// Syringes after the deleted one, by data index or by position, step down one to
				// close the gap.
				foreach (CustomLevelSyringe customLevelSyringe in this.cls.visibleLevels)
				{
					if (customLevelSyringe.currentDataIndex > deletedDataIndex)
					{
						customLevelSyringe.currentDataIndex--;
					}
					if (customLevelSyringe.currentPositionIndex > deletedPositionIndex)
					{
						customLevelSyringe.currentPositionIndex--;
					}
				}
				// Above 8 levels, syringes at or after the deleted position slide one slot left,
				// and the lowest and highest positions are found. With 11 or more left, the
				// deleted syringe is reused in the slot after the highest, showing the next level
				// with its data index wrapped past the end. With fewer and an odd count, the
				// lowest syringe moves to the slot after the highest. The current index wraps the
				// same way.
				if (this.CurrentLevelsData.Count > 8)
				{
					CustomLevelSyringe customLevelSyringe2 = this.cls.visibleLevels[0];
					CustomLevelSyringe customLevelSyringe3 = this.cls.visibleLevels[0];
					foreach (CustomLevelSyringe customLevelSyringe4 in this.cls.visibleLevels)
					{
						if (customLevelSyringe4.currentPositionIndex >= deletedPositionIndex && customLevelSyringe4 != deletedLevel)
						{
							customLevelSyringe4.Move(-1, 0.1f);
						}
						if (customLevelSyringe4.currentPositionIndex < customLevelSyringe2.currentPositionIndex)
						{
							customLevelSyringe2 = customLevelSyringe4;
						}
						if (customLevelSyringe4.currentPositionIndex > customLevelSyringe3.currentPositionIndex)
						{
							customLevelSyringe3 = customLevelSyringe4;
						}
					}
					if (this.CurrentLevelsData.Count >= 11)
					{
						deletedLevel.currentDataIndex = customLevelSyringe3.currentDataIndex + 1;
						deletedLevel.currentPositionIndex = customLevelSyringe3.currentPositionIndex + 1;
						if (deletedLevel.currentDataIndex >= this.CurrentLevelsData.Count)
						{
							deletedLevel.currentDataIndex -= this.CurrentLevelsData.Count;
						}
						deletedLevel.Move(-1, -1f);
						deletedLevel.UpdateInfo(this.CurrentLevelsData[deletedLevel.currentDataIndex]);
					}
					else if (this.CurrentLevelsData.Count % 2 != 0)
					{
						customLevelSyringe2.currentPositionIndex = customLevelSyringe3.currentPositionIndex + 1;
						customLevelSyringe2.Move(1, -1f);
					}
					if (this.cls.CurrentLevelIndex >= this.CurrentLevelsData.Count)
					{
						this.cls.CurrentLevelIndex -= this.CurrentLevelsData.Count;
					}
				}
				else if (this.CurrentLevelsData.Count == 8)
				{
					int currentLevelIndex = Mathf.CeilToInt(4f);
					this.cls.CurrentLevelIndex = currentLevelIndex;
					foreach (CustomLevelSyringe customLevelSyringe5 in this.cls.visibleLevels)
					{
						if (customLevelSyringe5.currentPositionIndex >= deletedPositionIndex)
						{
							customLevelSyringe5.Move(-1, 0.1f);
						}
					}
					List<CustomLevelSyringe> list = new List<CustomLevelSyringe>(this.cls.visibleLevels);
					for (int num2 = 0; num2 < 8; num2++)
					{
						CustomLevelSyringe customLevelSyringe6 = list[0];
						foreach (CustomLevelSyringe customLevelSyringe7 in list)
						{
							if (customLevelSyringe6.currentPositionIndex > customLevelSyringe7.currentPositionIndex)
							{
								customLevelSyringe6 = customLevelSyringe7;
							}
						}
						customLevelSyringe6.currentDataIndex = num2;
						list.Remove(customLevelSyringe6);
					}
				}
				else
				{
					// Below 8 levels, deleting the last level steps the current index back and
					// advances each syringe 1 position, or 2 at or after the deleted slot,
					// wrapping at 11. Otherwise syringes at or after the deleted data index move
					// back, those before the deleted slot losing a position with wrap. Example:
					// deleted slot 5 turns positions 3, 7 and 10 into 4, 9 and 1. Wrapped syringes
					// move with path percent -1 instead of 0.1.
					if (deletedDataIndex == this.CurrentLevelsData.Count)
					{
						this.cls.CurrentLevelIndex--;
					}
					foreach (CustomLevelSyringe customLevelSyringe8 in this.cls.visibleLevels)
					{
						bool flag = false;
						int num3 = 1;
						if (deletedDataIndex == this.CurrentLevelsData.Count)
						{
							int num4 = (customLevelSyringe8.currentPositionIndex < deletedPositionIndex) ? 1 : 2;
							customLevelSyringe8.currentPositionIndex += num4;
							if (customLevelSyringe8.currentPositionIndex >= 11)
							{
								customLevelSyringe8.currentPositionIndex -= 11;
								flag = true;
							}
						}
						else if (customLevelSyringe8.currentDataIndex >= deletedDataIndex)
						{
							num3 = -1;
							if (customLevelSyringe8.currentPositionIndex < deletedPositionIndex)
							{
								customLevelSyringe8.currentPositionIndex--;
								if (customLevelSyringe8.currentPositionIndex < 0)
								{
									customLevelSyringe8.currentPositionIndex += 11;
									flag = true;
								}
							}
						}
						float pathPercent = flag ? -1f : 0.1f;
						customLevelSyringe8.Move(num3, pathPercent);
					}
				}
				// In search mode the lowercased query is reapplied through SetSearchData and the
				// current index wrapped; an empty result only rewrites the field and ends the
				// callback before a new level is shown.
				if (this.cls.showingSearchContent)
				{
					string text = this.cls.searchBarInputField.text.ToLower();
					if (this.CurrentLevelsData.Count == 0)
					{
						this.cls.searchBarInputField.text = text;
						return;
					}
					else
					{
						this.cls.SetSearchData(text);
						if (this.cls.CurrentLevelIndex >= this.CurrentLevelsData.Count)
						{
							RDBaseDllDummy.printem(string.Format("{0} - {1}", this.cls.CurrentLevelIndex, this.CurrentLevelsData.Count));
							this.cls.CurrentLevelIndex -= this.CurrentLevelsData.Count;
						}
					}
				}
				// Highlights the new current syringe and restarts the coroutine that sends its
				// data to this panel, replacing any pending run, then narrates the deletion and
				// the library size.
				this.cls.CurrentLevel.PlayPlungerIdle(true);
				this.cls.CurrentLevel.ToggleSyringeUsb(true, false);
				this.cls.CurrentLevel.FadeOverlay(true, true);
				base.StopCoroutine(this.cls.sendLevelDataToLevelDetailCoroutine);
				this.cls.sendLevelDataToLevelDetailCoroutine = this.cls.SendLevelDataToLevelDetail(false, -1f);
				base.StartCoroutine(this.cls.sendLevelDataToLevelDetailCoroutine);
				Narration.Set(RDString.Get("customLevelSelect.deleted"), ElementType.None, -1);
				Narration.Set(RDString.Get("customLevelSelect.ward.library"), ElementType.VerticalList, this.cls.levelsData.Count);
				this.cls.NarrateCurrentLevel();
			}
		});
	}

	/// <summary>
	/// Starts the current level at the chosen speed and player mode. A settings.version above 67,
	/// or a missing level file, only shows an OK dialog. Otherwise input is locked, cached data
	/// saved and the screen animates away; the scene changes when the preview song's 1.6 s fade
	/// ends.
	/// </summary>
	private void PlayLevel()
	{
		if (this.CurrentLevelData.settings.version > 67)
		{
			string text = RDString.Get("customLevelSelect.playVersionError") ?? "";
			string[] texts = new string[]
			{
				RDString.Get("editor.PublishLevel.dialogOK")
			};
			this.cls.dialog.onHideComplete = delegate(RDDialog _)
			{
				this.canReceiveInputs = true;
			};
			this.cls.dialog.Show(text, texts, delegate(int option)
			{
				this.cls.dialog.Hide(null);
			});
			return;
		}
		string levelPath = this.CurrentLevelData.mainRDLevelFilePath;
		// Two players on a non-legacy level that allows both modes play the separate two-player
		// file, if the settings name one, resolved inside the level folder.
		if (!this.CurrentLevelData.isLegacyLevel && !this.singlePlayerChosen && this.CurrentLevelData.settings.canBePlayedOn == LevelPlayMode.BothModes && !string.IsNullOrEmpty(this.CurrentLevelData.settings.separate2PLevelFilename))
		{
			levelPath = Path.Combine(this.CurrentLevelData.path, this.CurrentLevelData.settings.separate2PLevelFilename);
			RDBaseDllDummy.printem("Using separate 2p level at: " + levelPath);
		}
		if (!RDFile.Exists(levelPath))
		{
			string text2 = RDString.Get("customLevelSelect.playLevelNotFoundError") + " " + levelPath;
			string[] texts2 = new string[]
			{
				RDString.Get("editor.PublishLevel.dialogOK")
			};
			this.cls.dialog.onHideComplete = delegate(RDDialog _)
			{
				this.canReceiveInputs = true;
			};
			this.cls.dialog.Show(text2, texts2, delegate(int option)
			{
				this.cls.dialog.Hide(null);
			});
			RDBaseDllDummy.printem("RDLevel was not found using path: " + levelPath);
			return;
		}
		// The scanline animation stops at its next loop end, and the long wait keeps Update from
		// restarting it during the transition.
		this.scanlinesAnimation.stopOnLoopEnding = true;
		this.timeToPlayScanlinesAnimation = 9999f;
		this.cls.CLSPlaySound("sndMenuSelect", 1f);
		this.cls.CanReceiveInput = false;
		scnCLS.CachedData.SaveData();
		this.ChangeChickenAnimation(LevelDetail.ChickenAnimName.Ok);
		this.ChangeContentHeight(0f);
		RectTransform infoPanelRect = this.cls.infoPanel.rect;
		float endValue = infoPanelRect.anchoredPosition.y - infoPanelRect.sizeDelta.y;
		infoPanelRect.DOAnchorPosY(endValue, 0.6f, false).SetEase(Ease.OutExpo).SetUpdate(true);
		// The difficulty strip slides right by its own width after 0.6 s while the info panel
		// slides down by its height.
		float x = this.difficultiesContainer.sizeDelta.x;
		this.difficultiesContainer.DOAnchorPosX(x, 0.6f, false).SetEase(Ease.InExpo).SetUpdate(true).SetDelay(0.6f);
		using (List<CustomLevelSyringe>.Enumerator enumerator = this.cls.visibleLevels.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				CustomLevelSyringe level = enumerator.Current;
				// Every visible syringe slides 227 units left; the current one first backs off 34
				// units while the panel moves 30 left, then both continue.
				float targetXPos = level.rect.anchoredPosition.x - 227f;
				level.DOKill(false);
				if (this.cls.CurrentLevel == level)
				{
					float endValue2 = level.rect.anchoredPosition.x - 30f - 4f;
					level.rect.DOAnchorPosX(endValue2, 0.4f, false).SetEase(Ease.InOutCubic).SetUpdate(true);
					this.rect.DOKill(false);
					float x2 = this.rect.anchoredPosition.x - 30f;
					this.rect.DOAnchorPos(new Vector2(x2, 0f), 0.4f, false).SetEase(Ease.InOutCubic).SetUpdate(true).OnComplete(delegate()
					{
						level.rect.DOAnchorPosX(targetXPos, 0.8f, false).SetEase(Ease.OutExpo).SetUpdate(true);
						this.rect.DOAnchorPos(new Vector2(0f, -28.5f), 0.8f, false).SetEase(Ease.OutQuad).SetUpdate(true);
						// Scale follows the screen aspect relative to 16:9: 16:9 gives 3, and 2560
						// by 1080 gives 3 × 1.333 = 4.
						float num = (float)Screen.width / (float)Screen.height / 1.7777778f;
						// These times are fractions of the 1.6 s audio fade: the zoom starts at
						// 0.2 and lasts 0.8 of it, the black cover starts at 0.6 and lasts 0.2.
						this.rect.DOScale(3f * num, 1.2800001f).SetEase(Ease.InOutQuad).SetUpdate(true).SetDelay(0.32000002f);
						this.PreviewBlackCoverImage.DOFade(1f, 0.32000002f).SetEase(Ease.InCirc).SetUpdate(true).SetDelay(0.96000004f);
						this.cls.previewSongPlayer.StartingLevel = true;
						this.audioSource.DOFade(0f, 1.6f).SetUpdate(true).SetEase(Ease.InCirc).OnComplete(delegate()
						{
							// scnGame.levelSpeed is written only here, after Start reset it to 1,
							// so the level loads at the chosen multiplier.
							scnGame.levelSpeed = this.GetCurrentLevelSpeed();
							scnGame.GoToLevelWithExternalPath(levelPath);
						});
					});
				}
				else
				{
					level.rect.DOAnchorPosX(targetXPos, 0.6f, false).SetEase(Ease.OutQuart).SetUpdate(true);
				}
			}
		}
	}

	/// <summary>
	/// Maps the speed entry to its multiplier: Ice 0.75, Chili 1.5, otherwise 1. Rank lookups, BPM
	/// and the level load all use it.
	/// </summary>
	public float GetCurrentLevelSpeed()
	{
		switch (this.CurrentLevelSpeedName)
		{
		case LevelDetail.LevelSpeed.Ice:
			return 0.75f;
		case LevelDetail.LevelSpeed.Chili:
			return 1.5f;
		default:
			return 1f;
		}
	}

	/// <summary>
	/// Rebuilds the expanded description. It destroys old pages, links and squares, splits the
	/// description into pages and makes link buttons from the comma-separated artistLinks.
	/// descriptionOptions then holds pages followed by links, with one selector square per option.
	/// The first page reuses descriptionOption; later pages are prefab copies 86 units apart.
	/// </summary>
	private void GenerateExpandedDescription()
	{
		// Lines per page: 8 for the pixelated font, 7 for others.
		int num = (this.descriptionText.font == this.defaultPixelatedFont) ? 8 : 7;
		string description = this.CurrentLevelData.settings.description;
		string artistLinks = this.CurrentLevelData.settings.artistLinks;
		LevelDetailOption[] array = new LevelDetailOption[0];
		LevelDetailOption[] array2 = new LevelDetailOption[0];
		foreach (object obj in this.expandedDescriptionContainer)
		{
			UnityEngine.Object.Destroy(((Transform)obj).gameObject);
		}
		foreach (object obj2 in this.descriptionSquareSelectorContainer)
		{
			UnityEngine.Object.Destroy(((Transform)obj2).gameObject);
		}
		this.descriptionPageCount = 0;
		if (!description.IsNullOrEmpty())
		{
			TextGenerator cachedTextGenerator = this.descriptionText.cachedTextGenerator;
			// Laid out at descriptionText's current size, so page breaks match the wrapping on
			// screen.
			cachedTextGenerator.Populate(description, this.descriptionText.GetGenerationSettings(this.descriptionText.rectTransform.rect.size));
			int lineCount = cachedTextGenerator.lineCount;
			IList<UILineInfo> lines = cachedTextGenerator.lines;
			// Pages are lineCount divided by lines per page, rounded up. Example: 17 lines at 8
			// per page give 3 pages, the last with one line.
			int num2 = lineCount / num;
			if (lineCount % num != 0)
			{
				num2++;
			}
			string[] array4 = new string[num2];
			this.descriptionPagesForNarration = new string[num2];
			for (int i = 0; i < lineCount; i++)
			{
				int num3 = i / num;
				bool flag = i == lineCount - 1;
				int startCharIdx = lines[i].startCharIdx;
				// Each line is cut out by start indices, the last running to the end. Narration
				// pages get the raw text; display pages add a newline after wrapped lines so each
				// page keeps the wrapping on its own.
				int endExclusive = flag ? description.Length : lines[i + 1].startCharIdx;
				string text = description.Substring(startCharIdx, endExclusive - startCharIdx);
				string[] array5 = this.descriptionPagesForNarration;
				int num4 = num3;
				array5[num4] += text;
				if (!flag && !text.Contains('\n'))
				{
					text += "\n";
				}
				string[] array6 = array4;
				int num5 = num3;
				array6[num5] += text;
			}
			this.descriptionPageCount = num2;
			array = new LevelDetailOption[num2];
			array[0] = this.descriptionOption;
			if (num2 > 1)
			{
				for (int j = 1; j < num2; j++)
				{
					int anchoredPos = j * -86;
					GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.descriptionPagePrefab, this.expandedDescriptionContainer);
					RDUtils.AnchorPosY(gameObject.GetComponent<RectTransform>(), anchoredPos);
					Text componentInChildren = gameObject.GetComponentInChildren<Text>();
					componentInChildren.text = array4[j];
					componentInChildren.font = RDString.GetAppropiateFontForString(componentInChildren.text);
					LevelDetailOption component = gameObject.GetComponent<LevelDetailOption>();
					component.optionSelector = this.descriptionOption.optionSelector;
					array[j] = component;
				}
			}
		}
		if (artistLinks != "")
		{
			string[] array7 = artistLinks.Replace(" ", "").Split(new char[]
			{
				','
			}, StringSplitOptions.None);
			this.artistLinks = null;
			array2 = null;
			List<string> list = new List<string>();
			List<LevelDetailOption> list2 = new List<LevelDetailOption>();
			int num6 = 0;
			for (int k = 0; k < array7.Length; k++)
			{
				string text2 = array7[k];
				string[] array8 = text2.Replace("https://", "").Replace("http://", "").Replace("www.", "").Split(new char[]
				{
					'.'
				}, StringSplitOptions.None);
				if (array8.Length < 2)
				{
					RDBaseDllDummy.printem("linkParts is smaller than 2! first part is " + array8[0]);
				}
				else
				{
					GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(this.artistLinkPrefab, this.expandedDescriptionContainer);
					// Links stack 20 units apart with 5 more after each group of four, below pages
					// of 86 each, plus 3 with no pages. Example: 1 page and the sixth link give
					// -(86 + 100 + 5) = -191.
					int num7 = this.descriptionPageCount * 86 + 20 * num6 + 5 * (num6 / 4);
					if (this.descriptionPageCount == 0)
					{
						num7 += 3;
					}
					num7 = -num7;
					RDUtils.AnchorPosY(gameObject2.GetComponent<RectTransform>(), num7);
					LevelDetailOption component2 = gameObject2.GetComponent<LevelDetailOption>();
					component2.optionSelector = this.descriptionOption.optionSelector;
					list2.Add(component2);
					LevelDetail.MediaLinkType key = LevelDetail.MediaLinkType.Other;
					switch (array8[0])
					{
					case "youtube":
					case "youtu":
						key = LevelDetail.MediaLinkType.YouTube;
						break;
					case "spotify":
						key = LevelDetail.MediaLinkType.Spotify;
						break;
					case "bandcamp":
						key = LevelDetail.MediaLinkType.Bandcamp;
						break;
					case "twitter":
					case "x":
						key = LevelDetail.MediaLinkType.Twitter;
						break;
					case "soundcloud":
						key = LevelDetail.MediaLinkType.SoundCloud;
						break;
					case "facebook":
						key = LevelDetail.MediaLinkType.Facebook;
						break;
					case "bilibili":
					case "b23":
						key = LevelDetail.MediaLinkType.Bilibili;
						break;
					case "nicovideo":
						key = LevelDetail.MediaLinkType.Niconico;
						break;
					}
					switch (array8[1])
					{
					case "bandcamp":
						key = LevelDetail.MediaLinkType.Bandcamp;
						break;
					case "spotify":
						key = LevelDetail.MediaLinkType.Spotify;
						break;
					case "bilibili":
						key = LevelDetail.MediaLinkType.Bilibili;
						break;
					}
					// The icon loads from Resources by the type name; the background colour comes
					// from mediaLinkThemes.
					component2.labelIcon.sprite = Resources.Load<Sprite>("CLS/MediaIcons/" + key.ToString());
					component2.backgroundImage.color = this.mediaLinkThemes[key].color;
					component2.mainLabel.text = ((key == LevelDetail.MediaLinkType.Other) ? RDString.Get("customLevelSelect.linkOther") : key.ToString());
					component2.mainLabel.font = RDString.GetAppropiateFontForString(component2.mainLabel.text);
					if (!text2.StartsWith("http://") && !text2.StartsWith("https://") && !text2.StartsWith("www."))
					{
						text2 = "https://" + text2;
					}
					list.Add(text2);
					num6++;
				}
			}
			this.artistLinks = list.ToArray();
			array2 = list2.ToArray();
		}
		this.descriptionOptions = new LevelDetailOption[array.Length + array2.Length];
		this.descriptionSelectorSquares = new Image[this.descriptionOptions.Length];
		for (int l = 0; l < array.Length; l++)
		{
			this.descriptionOptions[l] = array[l];
		}
		for (int m = 0; m < array2.Length; m++)
		{
			// Links start at descriptionPageCount, which equals the number of pages, so pages and
			// links never overlap.
			this.descriptionOptions[m + this.descriptionPageCount] = array2[m];
		}
		for (int n = 0; n < this.descriptionSelectorSquares.Length; n++)
		{
			GameObject gameObject3 = UnityEngine.Object.Instantiate<GameObject>(this.squareSelectorPrefab, this.descriptionSquareSelectorContainer);
			Image component3 = gameObject3.GetComponent<Image>();
			this.descriptionSelectorSquares[n] = component3;
		}
	}

	/// <summary>
	/// Expands or collapses the description over 0.25 s, OutBack on expand and OutSine on collapse.
	/// Index 0 is set before the screen switch to deselect on the old screen and again after to
	/// select on the new one. Panel and cls input are blocked for the duration. Collapsing
	/// reparents the description selector and resets the option scroll; with no pages the "more"
	/// prompt returns, otherwise scrolling restarts after the tween.
	/// </summary>
	public void ExpandDescription(bool expand = true)
	{
		this.CurrentOptionIndex = 0;
		float duration = 0.25f;
		Ease ease = expand ? Ease.OutBack : Ease.OutSine;
		// True when there are no description pages, as for a level with only artist links.
		bool flag = this.descriptionPageCount <= 0;
		if (expand)
		{
			this.ChangeContentHeight(87f);
		}
		else
		{
			this.descriptionOption.optionSelector.transform.SetParent(this.playableDetailOptionsRect);
			this.playableDetailOptionsRect.DOKill(false);
			RDUtils.AnchorPosY(this.playableDetailOptionsRect, 0f);
		}
		this.currentOptionScreenName = (expand ? LevelDetail.ScreenName.Description : LevelDetail.ScreenName.PlayableLevel);
		this.optionsBelowDescriptionRect.DOAnchorPosY((float)(expand ? -80 : 0), duration, false).SetEase(ease);
		this.playableDetailRect.DOKill(false);
		this.playableDetailRect.DOAnchorPosY((float)(expand ? 87 : 67), duration, false).SetEase(ease);
		this.descriptionContainer.DOKill(false);
		this.descriptionContainer.DOSizeDelta(new Vector2(102f, (float)(expand ? 79 : 21)), duration, false).SetEase(ease);
		this.descriptionContainer.DOAnchorPosY((float)(expand ? -2 : 0), duration, false).SetEase(ease);
		this.descriptionOption.selectorSize = this.descriptionOption.selectorSize.WithY((float)(expand ? 80 : 21));
		this.descriptionOption.optionSelector.DOAnchorPosY((float)(expand ? -2 : 0), duration, false).SetEase(ease);
		this.descriptionOption.optionSelector.DOSizeDelta(new Vector2(103f, (float)(expand ? 80 : 21)), duration, false).SetEase(ease);
		this.descriptionRect.DOKill(false);
		if (expand)
		{
			if (flag)
			{
				this.descriptionText.text = string.Empty;
			}
			else
			{
				this.descriptionText.text = this.CurrentLevelData.settings.description;
			}
			this.descriptionRect.DOAnchorPosY(-1f, duration, false).SetEase(ease);
			DOVirtual.DelayedCall(duration, delegate()
			{
				this.optionsBelowDescriptionRect.gameObject.SetActive(false);
			}, true);
			this.expandedDescriptionContainer.gameObject.SetActive(true);
		}
		else
		{
			if (flag)
			{
				this.expandedDescriptionContainer.gameObject.SetActive(false);
				this.descriptionText.text = RDString.Get("customLevelSelect.more");
			}
			else
			{
				DOVirtual.DelayedCall(duration, delegate()
				{
					this.expandedDescriptionContainer.gameObject.SetActive(false);
					this.MoveDescription();
				}, true);
			}
			this.optionsBelowDescriptionRect.gameObject.SetActive(true);
		}
		this.playableDetailOptionSquaresContainer.SetActive(!expand);
		this.descriptionSquareSelectorContainer.gameObject.SetActive(expand);
		this.canReceiveInputs = false;
		scnCLS.instance.CanReceiveInput = false;
		DOVirtual.DelayedCall(duration, delegate()
		{
			this.canReceiveInputs = true;
			this.cls.CanReceiveInput = true;
		}, true);
		this.CurrentOptionIndex = 0;
		this.isDescriptionExpanded = expand;
	}

	/// <summary>
	/// Styles the start button for one or two players: hand animation, background sprites, shadow
	/// colour and arrow sprites. The label is the localized sprite for RDString.language, falling
	/// back to the last entry of startLocalizations. It edits CurrentOption, so the start option
	/// must be selected, as in SelectLevel and the StartLevel case in Update.
	/// </summary>
	private void ChangeStartButtonAppearance(bool singlePlayerMode)
	{
		LevelDetailOption currentOption = this.CurrentOption;
		if (singlePlayerMode)
		{
			this.start2P.handAnimation.SetActive(false);
			this.start1P.handAnimation.SetActive(true);
		}
		else
		{
			this.start2P.handAnimation.SetActive(true);
			this.start1P.handAnimation.SetActive(false);
		}
		LevelDetail.StartButtonSprite startButtonSprite = singlePlayerMode ? this.start1P : this.start2P;
		currentOption.defaultBackgroundSprite = startButtonSprite.backgroundDefault;
		currentOption.selectedBackgroundSprite = startButtonSprite.backgroundSelected;
		currentOption.pressedBackgroundSprite = startButtonSprite.backgroundPressed;
		currentOption.backgroundImage.sprite = startButtonSprite.backgroundSelected;
		int num = Array.FindIndex<SpriteLocalization>(this.gc.startLocalizations, (SpriteLocalization localization) => localization.language == RDString.language);
		if (num == -1)
		{
			num = this.gc.startLocalizations.Length - 1;
		}
		this.startImage.sprite = this.gc.startLocalizations[num].sprite;
		this.startImage.SetNativeSize();
		this.startShadow.effectColor = startButtonSprite.shadowColor;
		this.startLeftArrowImage.sprite = startButtonSprite.arrow;
		this.startRightArrowImage.sprite = startButtonSprite.arrow;
	}

	/// <summary>
	/// Flips the player mode, mirrors it into GC.twoPlayerMode, restyles the button and plays the
	/// two-player sounds panned with GC.PanP1 and GC.PanP2, or a centred deactivate sound. The
	/// pressed arrow snaps to its rest x, 43 right or -42 left, pushes 2 units outward in 0.15 s
	/// and returns.
	/// </summary>
	private void ChangePlayMode(bool isRightPressed)
	{
		this.singlePlayerChosen = !this.singlePlayerChosen;
		GC.twoPlayerMode = !this.singlePlayerChosen;
		this.ChangeStartButtonAppearance(this.singlePlayerChosen);
		RDUtils.GetMixerGroup("CustomLevelSelect");
		if (GC.twoPlayerMode)
		{
			this.cls.CLSPlaySound("sndTwoPlayersActivateL", 1f, "CustomLevelSelect", 1f, GC.PanP1);
			this.cls.CLSPlaySound("sndTwoPlayersActivateR", 1f, "CustomLevelSelect", 1f, GC.PanP2);
		}
		else
		{
			this.cls.CLSPlaySound("sndTwoPlayersDeactivate", 1f, "CustomLevelSelect", 1f, 0f);
		}
		RectTransform chosenArrow;
		float num;
		float num2;
		if (isRightPressed)
		{
			chosenArrow = this.startRightArrow;
			num = 1f;
			num2 = 43f;
		}
		else
		{
			chosenArrow = this.startLeftArrow;
			num = -1f;
			num2 = -42f;
		}
		float endValue = num2 + 2f * num;
		chosenArrow.DOKill(false);
		chosenArrow.anchoredPosition = new Vector2(num2, chosenArrow.anchoredPosition.y);
		chosenArrow.DOAnchorPosX(endValue, 0.15f, false).SetEase(Ease.InExpo).SetUpdate(true).OnComplete(delegate()
		{
			chosenArrow.DOAnchorPosX(num2, 0.15f, false).SetEase(Ease.OutExpo).SetUpdate(true);
		});
	}

	/// <summary>
	/// Scales the errors popup in from zero or out from one over 0.15 s. DOKill(true) completes a
	/// running scale first so its callback finishes. showingErrorsContainer turns true at once when
	/// showing but false only after closing ends. Opening puts the selector frame on the back
	/// button and narrates the errors; closing narrates the intro again.
	/// </summary>
	public void ToggleErrorContainer(bool show)
	{
		Vector3 vector;
		if (show)
		{
			this.errorsContainer.localScale = Vector3.zero;
			vector = Vector3.one;
			this.showingErrorsContainer = true;
		}
		else
		{
			this.errorsContainer.localScale = Vector3.one;
			vector = Vector3.zero;
		}
		this.errorsContainer.DOKill(true);
		this.errorsContainer.DOScale(vector, 0.15f).SetEase(Ease.OutExpo).SetUpdate(true).OnComplete(delegate()
		{
			this.showingErrorsContainer = show;
			if (show)
			{
				this.selectorContainer.SetParent(this.errorsBackTransform);
				this.selectorContainer.localPosition = new Vector3(-this.errorPresentationSizeOffset.x / 2f, this.errorPresentationSizeOffset.y / 2f, 0f);
				this.selectorContainer.sizeDelta = this.errorsEditTransform.sizeDelta + this.errorPresentationSizeOffset;
				Narration.Set(RDString.Get("customLevelSelect.import.errors"), -1, -1, ElementType.None, null, null, false);
				Narration.Set(this.levelErrorPresentation.errorsText.text, ElementType.HorizontalMenu, 2);
				Narration.Say(RDString.Get("customLevelSelect.errorsBack"), NarrationCategory.Navigation, 2, -1, ElementType.Button, null, null, false, new NarrationActionName[]
				{
					NarrationActionName.ToSelect,
					NarrationActionName.ToNavigateHorizontal
				});
			}
			else
			{
				this.NarrateIntro();
			}
		});
	}

	/// <summary>
	/// Closes the popup, reparents the selector frame to the non-playable rect and reapplies the
	/// current index silently with a zero move.
	/// </summary>
	private void CloseErrorsContainer()
	{
		this.ToggleErrorContainer(false);
		this.selectorContainer.SetParent(this.nonPlayableDetailRect);
		this.MoveDetailOptionSelector(0, false);
	}

	/// <summary>
	/// Steps the speed within SpeedSettings, with a border sound at either end. It stops the old
	/// speed's animation, slides the disc, hides the ticket and after 0.25 s shows the rank saved
	/// for the new speed; the previous delayed call is killed so quick presses show only the last.
	/// Preview pitch and animation BPM follow the multiplier: Chili at 120 BPM runs at 180.
	/// </summary>
	private void ChangeLevelSpeed(int direction)
	{
		if (this.currentLevelSpeedIndex + direction >= this.SpeedSettings.Length || this.currentLevelSpeedIndex + direction < 0)
		{
			this.cls.CLSPlaySound("sndPagerCursorBorder", 1f);
			return;
		}
		if (this.CurrentLevelSpeedName == LevelDetail.LevelSpeed.Ice)
		{
			this.speedSettingIce.Stop();
		}
		else if (this.CurrentLevelSpeedName == LevelDetail.LevelSpeed.Chili)
		{
			this.speedSettingChilli.Stop();
		}
		this.currentLevelSpeedIndex = Mathf.Clamp(this.currentLevelSpeedIndex + direction, 0, this.SpeedSettings.Length - 1);
		this.speedSettingDiscRect.DOKill(false);
		this.speedSettingDiscRect.DOAnchorPosX(this.SpeedSettings[this.currentLevelSpeedIndex].discXPos, 0.3f, false).SetEase(Ease.OutExpo).SetUpdate(true);
		this.ToggleRankTicket(Rank.None);
		if (this.AnimateTicketUsingLevelSpeedTween != null)
		{
			this.AnimateTicketUsingLevelSpeedTween.Kill(false);
		}
		Rank customLevelRank = (Rank)Persistence.GetCustomLevelRank(this.CurrentLevelData.Hash, this.GetCurrentLevelSpeed());
		this.AnimateTicketUsingLevelSpeedTween = DOVirtual.DelayedCall(0.25f, delegate()
		{
			this.ToggleRankTicket(customLevelRank);
		}, true);
		string text = "";
		if (this.CurrentLevelSpeedName == LevelDetail.LevelSpeed.Ice)
		{
			this.speedSettingIce.Play();
			text = "sndLevelDetailsSpeedIce";
			BpmAnimationManager.instance.SetBpm(this.CurrentLevelData.settings.bpm * 0.75f, 0f);
			this.audioSource.pitch = 0.75f;
		}
		else if (this.CurrentLevelSpeedName == LevelDetail.LevelSpeed.Chili)
		{
			this.speedSettingChilli.Play();
			text = "sndLevelDetailsSpeedChili";
			BpmAnimationManager.instance.SetBpm(this.CurrentLevelData.settings.bpm * 1.5f, 0f);
			this.audioSource.pitch = 1.5f;
		}
		else
		{
			BpmAnimationManager.instance.SetBpm(this.CurrentLevelData.settings.bpm, 0f);
			this.audioSource.pitch = 1f;
		}
		if (!text.IsNullOrEmpty())
		{
			this.cls.CLSPlaySound(text, 1f);
		}
		this.cls.CLSPlaySound("sndPagerValue", 1f);
	}

	/// <summary>
	/// Shakes the panel sideways for 1 s, then resumes bobbing; isShaking clears whether the shake
	/// completes or is killed.
	/// </summary>
	public void ShakeContainer()
	{
		this.isShaking = true;
		this.AnimateDetailIdle(false);
		this.rect.DOKill(false);
		this.rect.DOShakeAnchorPos(1f, Vector2.right * 6f, 10, 0f, false, true, ShakeRandomnessMode.Full).SetEase(Ease.OutQuint).SetUpdate(true).OnKill(delegate()
		{
			this.isShaking = false;
			this.AnimateDetailIdle(true);
		}).OnComplete(delegate()
		{
			this.isShaking = false;
			this.AnimateDetailIdle(true);
		});
	}

	/// <summary>
	/// Announces the current screen and its option count, adding the seizure warning as state on
	/// level screens when set, then narrates the selected option.
	/// </summary>
	public void NarrateIntro()
	{
		switch (this.currentOptionScreenName)
		{
		case LevelDetail.ScreenName.NoLevelsFound:
			Narration.Set(RDString.Get("customLevelSelect.noLevelsFound"), ElementType.VerticalMenu, this.CurrentOptions.Length);
			this.NarrateSetting(this.CurrentOption.optionName);
			break;
		case LevelDetail.ScreenName.NonPlayableLevel:
			Narration.Set(RDString.Get("customLevelSelect.levelDetails"), ElementType.VerticalMenu, this.CurrentOptions.Length);
			this.NarrateSetting(this.CurrentOption.optionName);
			break;
		default:
		{
			string token = this.CurrentLevelData.settings.seizureWarning ? RDString.Get("customLevelSelect.seizureWarning") : null;
			Narration.Set(RDString.Get("customLevelSelect.levelDetails"), -1, this.CurrentOptions.Length, ElementType.VerticalMenu, null, token, false);
			this.NarrateSetting(this.CurrentOption.optionName);
			break;
		}
		}
	}

	/// <summary>
	/// Narrates one option with its position, count, element type and action hints. An expanded
	/// description reads the current page from descriptionPagesForNarration without colour tags;
	/// start reads the player mode; speed is a slider with its value; edit carries the unavailable
	/// state; a link reads its label. Start adds the change-player hint only for levels allowing
	/// both modes.
	/// </summary>
	private void NarrateSetting(LevelDetail.DetailOptionName settingName)
	{
		string token = "";
		ElementType type = ElementType.Button;
		string stateToken = null;
		switch (settingName)
		{
		case LevelDetail.DetailOptionName.ExpandDescription:
			if (this.isDescriptionExpanded)
			{
				token = RDUtils.RemoveRichTextColorTags(this.descriptionPagesForNarration[this.CurrentOptionIndex]);
				type = ElementType.None;
			}
			else
			{
				token = RDString.Get("customLevelSelect.expandDescription");
			}
			break;
		case LevelDetail.DetailOptionName.StartLevel:
		{
			string text = this.singlePlayerChosen ? RDString.Get("narration.onePlayerMode") : RDString.Get("narration.twoPlayerMode");
			token = RDString.Get("narration.characterSelectedTitle").Replace("[playerMode]", text);
			type = ElementType.None;
			break;
		}
		case LevelDetail.DetailOptionName.LevelSpeed:
		{
			string newValue = RDString.Get("narration." + this.CurrentLevelSpeedName);
			token = RDString.Get("narration.levelSpeedSlider").Replace("[speed]", newValue);
			type = ElementType.Slider;
			break;
		}
		case LevelDetail.DetailOptionName.EditLevel:
			token = RDString.Get("customLevelSelect.editLevel");
			stateToken = RDString.Get("narration.unavailable");
			break;
		case LevelDetail.DetailOptionName.CheckErrors:
			token = RDString.Get("customLevelSelect.checkErrors");
			break;
		case LevelDetail.DetailOptionName.ShowInFolder:
			token = RDString.Get("customLevelSelect.showInFolder");
			break;
		case LevelDetail.DetailOptionName.DeleteLevel:
			token = RDString.Get("customLevelSelect.deleteLevel");
			break;
		case LevelDetail.DetailOptionName.OpenLevelsFolder:
			token = RDString.Get("customLevelSelect.openLevelsFolder");
			break;
		case LevelDetail.DetailOptionName.ImportLevels:
			token = RDString.Get("customLevelSelect.import");
			break;
		case LevelDetail.DetailOptionName.Reload:
			token = RDString.Get("customLevelSelect.reload");
			break;
		case LevelDetail.DetailOptionName.ArtistLink:
			token = this.CurrentOption.mainLabel.text;
			type = ElementType.Link;
			break;
		case LevelDetail.DetailOptionName.ShowInWorkshop:
			token = RDString.Get("customLevelSelect.showInWorkshop");
			break;
		case LevelDetail.DetailOptionName.Unsubscribe:
			token = RDString.Get("customLevelSelect.unsubscribe");
			break;
		}
		List<NarrationActionName> list;
		if (settingName == LevelDetail.DetailOptionName.ExpandDescription && this.isDescriptionExpanded)
		{
			list = new List<NarrationActionName>
			{
				NarrationActionName.ToClose,
				NarrationActionName.ToNavigateVertical
			};
		}
		else if (settingName == LevelDetail.DetailOptionName.StartLevel)
		{
			if (this.CurrentLevelData.settings.canBePlayedOn == LevelPlayMode.BothModes)
			{
				list = new List<NarrationActionName>
				{
					NarrationActionName.ToStart,
					NarrationActionName.ToChangePlayerMode,
					NarrationActionName.ToNavigateVertical,
					NarrationActionName.ToGoBack
				};
			}
			else
			{
				list = new List<NarrationActionName>
				{
					NarrationActionName.ToStart,
					NarrationActionName.ToNavigateVertical,
					NarrationActionName.ToGoBack
				};
			}
		}
		else
		{
			list = new List<NarrationActionName>
			{
				(settingName == LevelDetail.DetailOptionName.LevelSpeed) ? NarrationActionName.ToChangeValue : NarrationActionName.ToSelect,
				NarrationActionName.ToNavigateVertical,
				NarrationActionName.ToGoBack
			};
		}
		Narration.Say(token, NarrationCategory.Navigation, this.CurrentOptionIndex + 1, this.CurrentOptions.Length, type, null, stateToken, false, list.ToArray());
	}

	/// <summary>
	/// One background colour per link type as a packed ARGB value, read by
	/// GenerateExpandedDescription; every MediaLinkType has an entry, so the lookup always finds
	/// one.
	/// </summary>
	public Dictionary<LevelDetail.MediaLinkType, LevelDetail.MediaLinkTheme> mediaLinkThemes = new Dictionary<LevelDetail.MediaLinkType, LevelDetail.MediaLinkTheme>
	{
		{
			LevelDetail.MediaLinkType.YouTube,
			new LevelDetail.MediaLinkTheme
			{
				color = RDUtils.ARGBToColor(4292428868U)
			}
		},
		{
			LevelDetail.MediaLinkType.Spotify,
			new LevelDetail.MediaLinkTheme
			{
				color = RDUtils.ARGBToColor(4281914998U)
			}
		},
		{
			LevelDetail.MediaLinkType.Bandcamp,
			new LevelDetail.MediaLinkTheme
			{
				color = RDUtils.ARGBToColor(4281636528U)
			}
		},
		{
			LevelDetail.MediaLinkType.Twitter,
			new LevelDetail.MediaLinkTheme
			{
				color = RDUtils.ARGBToColor(4281180904U)
			}
		},
		{
			LevelDetail.MediaLinkType.SoundCloud,
			new LevelDetail.MediaLinkTheme
			{
				color = RDUtils.ARGBToColor(4294607681U)
			}
		},
		{
			LevelDetail.MediaLinkType.Facebook,
			new LevelDetail.MediaLinkTheme
			{
				color = RDUtils.ARGBToColor(4282542002U)
			}
		},
		{
			LevelDetail.MediaLinkType.Bilibili,
			new LevelDetail.MediaLinkTheme
			{
				color = RDUtils.ARGBToColor(4294939819U)
			}
		},
		{
			LevelDetail.MediaLinkType.Niconico,
			new LevelDetail.MediaLinkTheme
			{
				color = RDUtils.ARGBToColor(4289374890U)
			}
		},
		{
			LevelDetail.MediaLinkType.Other,
			new LevelDetail.MediaLinkTheme
			{
				color = RDUtils.ARGBToColor(4287945199U)
			}
		}
	};

	/// <summary>
	/// Entries by index: 0 Ice, 1 Normal, 2 Chili, matching the indices Start derives from saved
	/// speeds. Each gives the disc x (-27.5, 0 or 27.5) and the ticket and letter colours.
	/// </summary>
	public readonly LevelDetail.SpeedSetting[] SpeedSettings = new LevelDetail.SpeedSetting[]
	{
		new LevelDetail.SpeedSetting(LevelDetail.LevelSpeed.Ice, -27.5f, new Color(0.6755073f, 0.8679245f, 0.8640358f, 1f), new Color(0.04570134f, 0.6725605f, 0.745283f, 1f)),
		new LevelDetail.SpeedSetting(LevelDetail.LevelSpeed.Normal, 0f, new Color(1f, 1f, 0.7882354f, 1f), new Color(1f, 0.3960785f, 0f, 1f)),
		new LevelDetail.SpeedSetting(LevelDetail.LevelSpeed.Chili, 27.5f, new Color(0.9056604f, 0.7390531f, 0.7865437f, 1f), new Color(0.7264151f, 0.05844719f, 0f, 1f))
	};

	/// <summary>
	/// Hidden y of the rank ticket; ToggleRankTicket uses the same -9.
	/// </summary>
	public const float RankTicketHideYPos = -9f;

	public const float RankTicketAnimDuration = 0.25f;

	[NonSerialized]
	public RectTransform rect;

	[NonSerialized]
	public LevelDetail.ScreenName currentOptionScreenName;

	private const float PreviewSelectedHeight = 0f;

	private const float OptionsDefaultHeight = 0f;

	/// <summary>
	/// Bobbing centres for the levels and ward layouts, chosen by cls.ShowingWard in
	/// AnimateDetailIdle.
	/// </summary>
	public static readonly Vector2 IdleLevelsPos = new Vector2(99f, -9.5f);

	public static readonly Vector2 IdleWardPos = new Vector2(75f, -14.5f);

	private const float FadeTransitionDuration = 0.5f;

	/// <summary>
	/// Unscaled seconds without input while no level is selected; Update triggers sleep at 120 and
	/// the drop at 140.
	/// </summary>
	[NonSerialized]
	public float currentChickenSleepTime;

	[NonSerialized]
	public bool isShaking;

	[NonSerialized]
	public bool showingErrorsContainer;

	/// <summary>
	/// Panel input gate checked early in Update; cleared during description transitions and error
	/// dialogs.
	/// </summary>
	[NonSerialized]
	public bool canReceiveInputs;

	/// <summary>
	/// Index into SpeedSettings, from 0 to 2.
	/// </summary>
	[NonSerialized]
	public int currentLevelSpeedIndex;

	/// <summary>
	/// Written only by the CurrentOptionIndex setter, which keeps squares and selection in step.
	/// </summary>
	private int _currentOptionIndex;

	private LevelDetail.ChickenAnimName _currentChickenAnimName;

	[Header("General")]
	public SpriteAnimation scanlinesAnimation;

	public GameObject legacyLevelPreviewImage;

	public GameObject loadingDetailContainer;

	[Header("No Levels Found Screen")]
	public GameObject noLevelsFound;

	public LevelDetailOption[] noLevelsFoundOptions;

	[Header("Preview")]
	public RawImage previewImage;

	public Image PreviewBlackCoverImage;

	public Image levelSource;

	public Image levelPlayModeImage;

	public Sprite fromSteam;

	public Sprite fromOther;

	public RectTransform authorNameRect;

	public Text authorNameText;

	public Text descriptionText;

	public Font defaultPixelatedFont;

	public Image startImage;

	public Shadow startShadow;

	public RectTransform startLeftArrow;

	public RectTransform startRightArrow;

	public LevelDetail.StartButtonSprite start1P;

	public LevelDetail.StartButtonSprite start2P;

	public RectTransform startRect;

	public RectTransform speedRect;

	public BpmMovementAnimation[] selectorFrameCorners;

	public RectTransform selectorContainer;

	public RectTransform difficultiesContainer;

	public LevelDetail.Difficulty[] difficulties;

	public CanvasGroup authorContainer;

	public CanvasGroup seizureWarningContainer;

	[Header("Playable Level Screen")]
	public RectTransform playableDetailRect;

	public RectTransform playableDetailOptionsRect;

	public RectTransform speedSettingDiscRect;

	public BpmSpriteAnimation speedSettingIce;

	public BpmMovementAnimation speedSettingChilli;

	public LevelDetailOption[] playableOptions;

	public Image[] playableDetailOptionSquares;

	public GameObject playableDetailOptionSquaresContainer;

	/// <summary>
	/// Hidden in Awake on Steam Deck along with the show-in-folder option.
	/// </summary>
	public GameObject lastSquareSelector;

	[Header("Non Playable Level")]
	public RectTransform nonPlayableDetailRect;

	public GameObject nonPlayableDetailContainer;

	public LevelDetailOption[] nonPlayableOptions;

	[Header("Steam Level Detail")]
	public LevelDetailOption[] steamOptions;

	public RectTransform showInFolderRect;

	public RectTransform showInWorkshopRect;

	public RectTransform unsubscribeRect;

	public GameObject showInWorkshopOption;

	public GameObject unsubscribeOption;

	public GameObject editLevelOption;

	public GameObject deleteLevelOption;

	[Header("Description Screen")]
	public LevelDetailOption descriptionOption;

	public RectTransform optionsBelowDescriptionRect;

	public RectTransform descriptionContainer;

	public RectTransform expandedDescriptionContainer;

	public GameObject descriptionPagePrefab;

	public GameObject artistLinkPrefab;

	public GameObject squareSelectorPrefab;

	public Transform descriptionSquareSelectorContainer;

	/// <summary>
	/// Rebuilt by GenerateExpandedDescription with one square per description option.
	/// </summary>
	public Image[] descriptionSelectorSquares;

	public GameObject descriptionSquareOnMainPage;

	/// <summary>
	/// Pages then links, rebuilt by GenerateExpandedDescription.
	/// </summary>
	[NonSerialized]
	public LevelDetailOption[] descriptionOptions;

	[Header("Level Errors Presentation")]
	public RectTransform errorsContainer;

	public RectTransform errorsEditTransform;

	public RectTransform errorsBackTransform;

	public Button errorContainerEditButton;

	public LevelErrorPresentation levelErrorPresentation;

	[Header("Change Level")]
	public List<LevelDetail.CustomLevelPlayMode> levelPlayModes;

	public RectTransform rankTicket;

	public Sprite rankFSprite;

	public Sprite rankDSprite;

	public Sprite rankCSprite;

	public Sprite rankBSprite;

	public Sprite rankASprite;

	public Sprite rankFPlusSprite;

	public Sprite rankDPlusSprite;

	public Sprite rankCPlusSprite;

	public Sprite rankBPlusSprite;

	public Sprite rankAPlusSprite;

	public Sprite rankFMinusSprite;

	public Sprite rankDMinusSprite;

	public Sprite rankCMinusSprite;

	public Sprite rankBMinusSprite;

	public Sprite rankAMinusSprite;

	public Sprite[] rankSSprites;

	public Sprite[] rankSPlusSprites;

	public Sprite[] rankSMinusSprites;

	public SpriteAnimation rankLetterAnimation;

	public Image rankTicketImage;

	public Image rankLetterImage;

	[Header("ChickenAnimations")]
	public Transform detailBackground;

	public RectTransform detailTablet;

	public RectTransform chicken;

	public BpmSpriteAnimation chickenBpmAnimation;

	public SpriteAnimation chickenAnimation;

	public SpriteAnimation.SpriteAnimationData[] chickenAnimations;

	private Image startLeftArrowImage;

	private Image startRightArrowImage;

	private RectTransform descriptionRect;

	private RectTransform previewImageRect;

	private AudioSource audioSource;

	private Dictionary<LevelPlayMode, Sprite> levelPlayerModesDict;

	private bool singlePlayerChosen;

	private bool animatingChickenSleepIdle;

	private bool canChangePlayMode;

	/// <summary>
	/// Keyed by Rank value: 0–4 for F to A, 10–14 for plus ranks, -10 to -14 for minus ranks.
	/// </summary>
	private Dictionary<int, Sprite> ranksDict;

	private Vector2 detailDescriptionStartPos;

	private bool canUseShowInFolderOption;

	private float timeToPlayScanlinesAnimation;

	private float scanlinesAnimCurrentTime;

	/// <summary>
	/// Delayed ticket reveal from ChangeLevelSpeed, kept so the next press can kill it.
	/// </summary>
	private Tween AnimateTicketUsingLevelSpeedTween;

	/// <summary>
	/// Number of description pages; link options start at this index in descriptionOptions.
	/// </summary>
	private int descriptionPageCount;

	private string[] descriptionPagesForNarration;

	private string[] artistLinks;

	private bool canExpandDescription;

	private bool isDescriptionExpanded;

	/// <summary>
	/// Extra size of the selector frame around the error buttons; half of it offsets each side.
	/// </summary>
	private Vector2 errorPresentationSizeOffset = new Vector2(4f, 4f);

	public enum ChickenAnimName
	{
		Idle,
		Ok,
		LevelSelectedIdle,
		Sleepy,
		Sleep,
		Wakeup
	}

	[Serializable]
	public struct CustomLevelPlayMode
	{
		public LevelPlayMode name;

		public Sprite sprite;
	}

	/// <summary>
	/// ExpandDescription and ArtistLink are negative and later members carry explicit values, so a
	/// member's number does not follow its place in the list.
	/// </summary>
	public enum DetailOptionName
	{
		ExpandDescription = -1,
		ArtistLink = -2,
		LevelSpeed = 0,
		StartLevel,
		EditLevel,
		CheckErrors,
		DeleteLevel,
		ShowInFolder,
		ShowInWorkshop = 9,
		Unsubscribe,
		OpenLevelsFolder = 6,
		Reload,
		ImportLevels
	}

	public enum LevelSpeed
	{
		Ice,
		Normal,
		Chili
	}

	public struct MediaLinkTheme
	{
		public Color color;
	}

	public enum MediaLinkType
	{
		YouTube,
		Spotify,
		Bandcamp,
		Twitter,
		SoundCloud,
		Facebook,
		Bilibili,
		Niconico,
		Other
	}

	/// <summary>
	/// Values start at 1; NoLevelsFound is the screen Awake sets first.
	/// </summary>
	public enum ScreenName
	{
		NoLevelsFound = 1,
		PlayableLevel,
		NonPlayableLevel,
		Description = 4
	}

	[Serializable]
	public struct StartButtonSprite
	{
		public Sprite backgroundDefault;

		public Sprite backgroundSelected;

		public Sprite backgroundPressed;

		public Sprite arrow;

		public GameObject handAnimation;

		public Color shadowColor;
	}

	/// <summary>
	/// ShowLevelData activates only the entry whose name matches the level's difficulty and fills
	/// its label from token.
	/// </summary>
	[Serializable]
	public class Difficulty
	{
		public LevelDifficulty name;

		public GameObject container;

		public Text text;

		public RectTransform textRect;

		public RectTransform stripRect;

		public string token;

		private bool calculatedPosition;
	}

	public struct SpeedSetting
	{
		public SpeedSetting(LevelDetail.LevelSpeed _name, float _discXPos, Color _ticketColor, Color _ticketLetterColor)
		{
			this.name = _name;
			this.discXPos = _discXPos;
			this.ticketColor = _ticketColor;
			this.ticketLetterColor = _ticketLetterColor;
		}

		public LevelDetail.LevelSpeed name;

		public float discXPos;

		public Color ticketColor;

		public Color ticketLetterColor;
	}
}
