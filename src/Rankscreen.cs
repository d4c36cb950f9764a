/*
 * Drives the end-of-level results screen through numbered stages: header, rank, description, then
 * exit. AdvanceGameover moves the trueGameover counter forward on player presses or automatic
 * calls, and each stage calls its matching Show method, which saves rank and score to Persistence
 * and narrates the shown text. Update runs the exit countdown started by ExitLevelAfterSeconds and
 * the five-second continue prompt, and it slides and positions the skippable label. Setup should
 * run first, since it sets the fonts and hides every element that later stages turn on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.UI;

public class Rankscreen : RDBase
{
	/// <summary>
	/// True for the top ranks; this drives the boss Perfect text, the congratulations description
	/// and the applause voiceline.
	/// </summary>
	private bool isAnySRank => mRank == Rank.SPlus || mRank == Rank.V || mRank == Rank.SPlusINFAMOUS;
	
	/// <summary>
	/// Hides every results element so the stages can reveal them one by one; narratedPress starts
	/// true so no continue prompt is narrated until a stage arms one.
	/// </summary>
	public void Setup()
	{
		Font font = RDString.currentLanguageFont;
		header.font 		= description.font 	= customText.font 	= font;
		resultsSingleplayer.font = resultsP1.font 	= resultsP2.font 	= font;
		
		rankscreen.SetActive(false);
		header.gameObject.SetActive(false);
		rank.gameObject.SetActive(false);
		description.gameObject.SetActive(false);
		smallHand.gameObject.SetActive(false);
		customText.gameObject.SetActive(false);
		descriptionLayoutGroup.gameObject.SetActive(false);
		multiplayerResultsLayoutGroup.gameObject.SetActive(false);
		resultsSingleplayer.gameObject.SetActive(false);
		resultsP1.gameObject.SetActive(false);
		resultsP2.gameObject.SetActive(false);

		narratedPress = true;
	}

	public void UpdateFontSizes()
	{
		// CJK text gets smaller sizes, for example a header of 12 instead of 16.
		bool stringHasCJKCharacters = RDString.isCJK;

		customText.fontSize			= stringHasCJKCharacters ? 16 : 24;
		header.fontSize				= stringHasCJKCharacters ? 12 : 16;
		description.fontSize		= stringHasCJKCharacters ? 8  : 12;
		resultsSingleplayer.fontSize = stringHasCJKCharacters ? 6 : 8;
		resultsP1.fontSize = resultsP2.fontSize = stringHasCJKCharacters ? 6 : 8;
	}

	public void SetSkippableLabelAnchor(TextAnchor anchor, Vector2 offset = default)
	{
		SkippableLabel.alignment = anchor;
		
		RectTransform rectTransform = SkippableLabel.rectTransform;
		// The anchor's normalised point plus the offset becomes both anchorMin and anchorMax,
		// pinning the label to one point; the pivot is set afterwards because
		// GetSkippableLabelPivot reads the new anchorMin.
		Vector2 anchorPos = Text.GetTextAnchorPivot(anchor);
		rectTransform.anchorMin	= anchorPos + offset;
		rectTransform.anchorMax = anchorPos + offset;
		rectTransform.pivot = GetSkippableLabelPivot();
	}
	
	private Vector2 GetSkippableLabelPivot()
	{
		RectTransform trans = SkippableLabel.rectTransform;
		// While the cutscene is skippable the pivot equals the anchor x. Otherwise x maps through
		// margin + 1 - (1 + 2·margin)·x, which with margin 0.1 turns anchor 0 into pivot 1.1 and
		// anchor 1 into -0.1, putting the label just past its edge, while anchor 0.5 stays at 0.5.
		return new Vector2(game.gameState == GameState.CutsceneSkippable
			                   ? trans.anchorMin.x
			                   : SkippableLabelMargin + 1 - (1 + 2 * SkippableLabelMargin) * trans.anchorMin.x,
							trans.anchorMin.y);
	}
	
	void Update()
	{
		// Nothing on the results screen responds while the pause menu is open.
		if (game.pauseMenu.showing) { return; }

		if (game.currentLevel.skippableRankScreen)
		{
			if (RDInput.anyPlayerPress)
			{
				// Presses advance only stages 1 to 3; at 0 the rank screen has not begun, and
				// stage 4 belongs to the exit countdown.
				if (trueGameover >= 1 && trueGameover <= 3)
				{
					AdvanceGameover(true);
				}
			}
			else if (!narratedPress && Time.time > timeToNarrate)
			{
				narratedPress = true;
				if (trueGameover == 1)
				{
					Narration.Say(RDString.Get("calibration.input.continue"), NarrationCategory.Notification);
				}
				else if (trueGameover == 2)
				{
					Narration.Say(RDString.Get("calibration.input.continue"), NarrationCategory.Notification);
				}
			}
		}
		
		bool isSkippable = game.gameState == GameState.CutsceneSkippable;
		// This runs only on frames where skippability changes. The running tween is killed before
		// the new two-second pivot slide starts, and SetUpdate(true) keeps the slide moving
		// regardless of time scale.
		if (isSkippable != previousFrameWasSkippable)
		{
			RectTransform trans = SkippableLabel.rectTransform;
			trans.DOKill();
			trans.DOPivot(GetSkippableLabelPivot(), 2).SetUpdate(true);
			if (isSkippable)
			{
				LEDSign.status = ""; // don't display the level sign in the loft until the song starts and the level updates it
			}
			previousFrameWasSkippable = isSkippable;
		}

		// Stage 4 counts down in unscaled time. At zero the hand is shown, and exit then waits
		// until minSecondsOnGameOverToExit has passed since the rank screen appeared. closeBlades
		// is forced true here, so this path always closes the blades.
		if (!editorMode && !exiting && trueGameover == 4)
		{
			secondsToExit -= Time.unscaledDeltaTime;
			if (secondsToExit <= 0f)
			{
				ShowSmallHand();

				bool minimumTimeElapsed = Time.unscaledTime - rankscreenShowReferenceTime > minSecondsOnGameOverToExit;
				if (minimumTimeElapsed)
				{
					closeBlades = true;
					exiting = true;
					StartCoroutine(ExitLevelCoroutine());
				}
			}
		}

		// With no room set, both bounds stay 0. Otherwise anchorMin.y picks a height between the
		// room's bottom edge and its top edge less one screen height; for example, anchor y 0
		// gives the bottom edge.
		float minY = 0, maxY = 0;
		if (skippableTextRoom > -1)
		{
			Transform roomTrans = game.rooms[skippableTextRoom].renderQuad.transform;
			maxY = roomTrans.position.y + roomTrans.lossyScale.y / 2 - RDBase.Vfx.RDHeight;
			minY = roomTrans.position.y - roomTrans.lossyScale.y / 2;
		}
		SkippableLabel.rectTransform.anchoredPosition = SkippableLabel.rectTransform.anchoredPosition.WithY(
			Mathf.Lerp(minY, maxY, SkippableLabel.rectTransform.anchorMin.y));
	}

	public void AdvanceGameover(bool isPlayer = false)
	{
		// A failed level never advances, and stage 4 is final.
		if (game.failedLevel || trueGameover >= 4) { return; }
		
		// Player presses always advance. Automatic calls keep their own count and advance only
		// when trueGameover lags behind it, so they never skip a stage the player already reached.
		// For example, after two presses trueGameover is 2: automatic calls raise autoGameover to
		// 1 and then 2 with no effect, and the third moves trueGameover to 3.
		if (isPlayer) { ++trueGameover; }
		else
		{
			++autoGameover;
			if (trueGameover < autoGameover) { ++trueGameover; }
			else { return; }
		}
		
		// Entering stage 1 cancels any window choreography, returns the player window and records
		// the time used by the minimum-display check in Update.
		if (trueGameover == 1) // from game to rankscreen
		{
			RealWindowChoreographer chor = game.windowChoreographer as RealWindowChoreographer;
			if (chor != null)
			{
				chor.Cancel();
				WindowChoreographer.playerWindow.ResetPosition(chor);
			}
			rankscreenShowReferenceTime = Time.unscaledTime;
		}
		
		// Levels from the cutscenes path show no rank and return to level select at stage 3.
		if (scnGame.levelToLoadSource == LevelSource.CutscenesPath)
		{
			if (trueGameover == 3)
			{
				scnBase.GoToLevelSelect();
			}
		}
		else
		{
			// With skipRankText, stages 1 and 3 show nothing, but stage 2 still saves the result
			// because onlySavePersistence is passed true.
			bool skipRankText = game.currentLevel.skipRankText;
			if (trueGameover == 1 && !skipRankText)
			{
				ShowHeaderRankText();
			}
			else if (trueGameover == 2)
			{
				ShowAndSaveRank(game.currentLevel?.failedLevel ?? false, skipRankText);
			}
			else if (trueGameover == 3 && !skipRankText)
			{
				ShowRankDescription();
			}
		}
	}

	public void ShowExtraCredits(string text, float lineSpacing = 2.0f)
	{
		extraCredits.gameObject.SetActive(true);
		// The text sits lower in two-player mode (-50 instead of -34). It starts fully transparent
		// and fades in over the status text's animation time, unaffected by time scale.
		int credX = GC.twoPlayerMode ? -50 : -34;
		extraCredits.rectTransform.anchoredPosition = new Vector2(extraCredits.rectTransform.anchoredPosition.x, credX);
		extraCredits.text = text;
		extraCredits.font = RDString.GetAppropiateFontForString(extraCredits.text);
		extraCredits.color = extraCredits.color.WithAlpha(0);
		extraCredits.lineSpacing = lineSpacing;
		Narration.Say(text, NarrationCategory.Notification);
		extraCredits.DOFade(1, game.statusText.animDuration).SetEase(Ease.Linear).SetUpdate(true);
	}
	
	public void HideExtraCredits()
	{
		extraCredits.DOFade(0, game.statusText.animDuration).SetEase(Ease.Linear).SetUpdate(true);
	}
	
	public void ShowSmallHand()
	{
		// Repeat calls while the hand is already visible do nothing.
		if (!smallHand.gameObject.activeSelf)
		{
			SpriteAnimation spriteAnimation = smallHand.GetComponent<SpriteAnimation>();
			Image smallHandImage = smallHand.GetComponent<Image>();
			
			// Index 1 of the chosen array is the resting image, so each array needs at least two
			// sprites. At exactly ReallyHardish neither branch runs and the current sprites stay.
			if (scnGame.p1DefibMode > DefibrillatorGameMode.ReallyHardish)
			{
				smallHandImage.sprite = hardSmallHandSprites[1];
				spriteAnimation.currentAnimationData.sprites = hardSmallHandSprites;
			}

			if (scnGame.p1DefibMode < DefibrillatorGameMode.ReallyHardish)
			{
				smallHandImage.sprite = easySmallHandSprites[1];
				spriteAnimation.currentAnimationData.sprites = easySmallHandSprites;
			}
			
			smallHand.gameObject.SetActive(true);
			
			// The hand starts at x 50 and slides to 3 over 0.3 seconds with an overshoot ease; the
			// cue sound plays only when narration is on.
			RectTransform smallHandRect = smallHand.GetComponent<RectTransform>();
			RDUtils.AnchorPosX(smallHandRect, 50);
			smallHandRect.DOAnchorPosX(3, 0.3f, false).SetEase(Ease.OutBack);
			if (Narration.IsEnabled)
			{
				RDBase.PlaySound("sndPressToContinue", 1, RDUtils.GetMixerGroup("InterfaceSoundsParent"), 1, 0);
			}
		}
	}
	
	public void ShowHeaderRankText()
	{
		UpdateFontSizes();
		
		game.handController0.Show(false);
		rankscreen.SetActive(true);
					
		// Boss and challenge levels skip the header; other levels narrate it and arm the continue
		// prompt for five seconds later.
		switch (game.currentLevel.levelType)
		{
			case LevelType.Boss:
			case LevelType.Challenge: break;
			default:
				
				header.gameObject.SetActive(true);
				Narration.Say(RDString.Get(header.GetComponent<RDStringToUIText>().key), NarrationCategory.Notification);
				narratedPress = false;
				timeToNarrate = Time.time + 5;
				break;
		}
		
		rank.gameObject.SetActive(false);
		description.gameObject.SetActive(false);
		game.statusText.gameObject.SetActive(false);
		descriptionLayoutGroup.gameObject.SetActive(false);
		multiplayerResultsLayoutGroup.gameObject.SetActive(false);
		resultsSingleplayer.gameObject.SetActive(false);
		resultsP1.gameObject.SetActive(false);
		resultsP2.gameObject.SetActive(false);
	}

	public void ShowAndSaveRank(bool bossLevelFailed = false, bool onlySavePersistence = false)
	{
		// The rank is computed even in the editor, where nothing is saved.
		mRank = game.currentLevel.GetRankFromMistakes();

		LevelType levelType = game.currentLevel.levelType;

		if (!editorMode)
		{
			// A failed boss is saved and shown as F whatever the mistake count.
			if (bossLevelFailed) { mRank = Rank.F; }

			string lId = game.levelIdentifier;
			scnGame.instance.IncrementLevelTries();

			// Built-in levels save under the level identifier. Boss passes go through
			// SaveCurrentBossLevelAsPassed instead of the computed rank, and intro, tutorial and
			// dog-mode runs store no rank.
			if (scnGame.levelToLoadSource != LevelSource.ExternalPath)
			{
				SpeedrunValues.rank = (int)mRank;
				if (!game.currentLevel.dogMode && levelType != LevelType.Tutorial)
				{
					Persistence.SetLastPlayedLevel(lId);
				}
				if (levelType == LevelType.Boss)
				{
					if (!bossLevelFailed)
					{
						bool perfectRun = game.mistakesManager.mistakes == 0;
						SaveCurrentBossLevelAsPassed(perfectRun);
					}
				}
				else if (levelType != LevelType.Intro && levelType != LevelType.Tutorial && !game.currentLevel.dogMode)
				{
					Persistence.SetLevelRank(lId, mRank);
				}

				if (game.currentLevel.useScore)
				{
					Persistence.SetLevelScore(lId, game.currentLevel.i1);
				}
			}
			else
			{
				// Custom level
				string customLevelName = string.Empty;
				
				// Custom levels key their rank by a hash: the cached level data's hash when
				// present, otherwise a hash of the level's folder name. The rank is stored per
				// level speed and replaces the saved one only when it is better.
				if (scnCLS.CachedData.levelFileData == null)
				{
					// Get hash from folder name
					string folderName = new DirectoryInfo(Path.GetDirectoryName(scnGame.currentLevelPath)).Name;
					customLevelName = RDUtils.GetHash(new []{folderName});
				}
				else
				{
					customLevelName = scnCLS.CachedData.levelFileData.hash;
				}
				
				Rank levelSavedRank = (Rank) Persistence.GetCustomLevelRank(customLevelName, scnGame.levelSpeed);
				if (Persistence.IsBetterRank(mRank, levelSavedRank))
				{
					Persistence.SetCustomLevelRank(customLevelName, mRank, scnGame.levelSpeed);
				}

				if (game.currentLevel.useScore)
				{
					Persistence.SetLevelScore(customLevelName, game.currentLevel.i1);
				}
			}
			SpeedrunValues.currentGameState = GameState.RankShown;
		}
		
		// onlySavePersistence stops here, after saving and before anything is shown.
		if (onlySavePersistence) { return; }

		// Rank and boss text take one tint when played faster than normal, another when slower,
		// and white at normal speed.
		Color fontColor = RDTime.speed > 1 ? RXUtils.HexToColor("ED7070") 
			: RDTime.speed < 1 ? RXUtils.HexToColor("70D8ED") : Color.white;
		
		switch (levelType)
		{
			case LevelType.Boss:
				
				// A custom header wins. Otherwise the key is built from the act number and the
				// result, so act 2 passed perfectly gives rankscreen.act2Perfect, and a negative
				// act number uses rankscreen.boss.
				string cgoHeader = game.currentLevel.customGameoverHeader;
				if (cgoHeader != null) { customText.text = cgoHeader; }
				else
				{
					int actNum = game.currentLevel.bossActNum;
					string completeTextKey = actNum >= 0 ? $"rankscreen.act{actNum}" : "rankscreen.boss";
					
					bool passedWithoutCheckpoints = game.GetPassedLevelWithoutCheckpoints();
					bool perfect = isAnySRank;
					// On Level_Montage2 the Perfect text also requires Montage to be perfected.
					if (game.currentLevel is Level_Montage2 && perfect)
					{
						perfect = RDUtils.GetRank(Level.Montage).perfected;
					}
					string suffix = perfect ? "Perfect"
						: passedWithoutCheckpoints ? "CompletePlus" : "Complete";
					customText.text = RDString.Get(completeTextKey + suffix);
				}
				
				customText.color = fontColor;
				customText.gameObject.SetActive(true);
				Narration.Say(customText.text, NarrationCategory.Notification, false, 
					NarrationActionName.ToContinue);
				break;
			case LevelType.Challenge:
				customText.text = "challenge complete!";
				customText.gameObject.SetActive(true);
				break;
			default:
				
				rank.gameObject.SetActive(true);
				rank.text = mRank.ToString();
				Narration.Say(RDString.Get("narration.rank." + mRank), NarrationCategory.Notification);
				narratedPress = false;
				timeToNarrate = Time.time + 5;
				// With delayRankVoice the voiceline waits until ShowRankDescription.
				if (!game.currentLevel.delayRankVoice) { PlayRankVoiceline(); }

				rank.color = fontColor;
				vividStasisRank.color = fontColor;
				break;
		}
		
		// Mistakes data is saved only when the rank is displayed; the onlySavePersistence path
		// returns before this.
		game.mistakesManager.SaveMistakesData();
	}

	public void SaveCurrentBossLevelAsPassed(bool perfectRun)
	{
		string levelName = game.levelIdentifier;

		if(!game.currentLevel.dogMode)
		{
			bool passedWithoutCheckpoints = game.GetPassedLevelWithoutCheckpoints();

			Persistence.SetLastPlayedLevel(levelName);
			// Zero mistakes gives SPlus; otherwise the saved rank records whether checkpoints were
			// used. Dog-mode runs save nothing.
			Persistence.SetLevelRank(levelName, perfectRun ? Rank.SPlus : (passedWithoutCheckpoints ? Rank.SPlusNoMissNoCheckpoints : Rank.SPlusNoMiss));
		}
	}
	
	public void ShowRankDescription()
	{
		// Collects everything shown so it can be narrated as one message at the end.
		string resultsText = string.Empty;
		
		if (game.currentLevel.levelType == LevelType.Challenge)
		{
			description.text = RDString.Get("rankscreen.challengeRankDescription");
		}
		else if (game.currentLevel.levelType == LevelType.Boss)
		{
			bool passedWithoutCheckpoints = game.GetPassedLevelWithoutCheckpoints();
			description.text = RDString.Get("rankscreen.congratulations");

			// For bosses the text starts as congratulations; then a custom description,
			// faster-than-normal speed, a top rank and a checkpoint-free pass are tried in that
			// order, and the first match wins.
			string cgoDescription = game.currentLevel.customGameoverDescription;
			if (cgoDescription != null)
			{
				description.text = cgoDescription;
			}
			else if (RDTime.speed > 1)
			{
				description.text = RDString.Get("rankscreen.doublespeedcongratulations");
			}
			else if (isAnySRank)
			{
				description.text = RDString.Get("rankscreen.congratulations");
			}
			else if (passedWithoutCheckpoints)
			{
				description.text = RDString.Get("rankscreen.nocheckpointscongratulations");
			}
		}
		else
		{
			if (game.showAbsoluteOffsets || false)
			{
				MistakesManager mistakes = game.mistakesManager;

				// Offset results list the mistakes rounded to four places and the early, late and
				// total offset sums; layout padding and spacing change to fit one block or two
				// player columns.
				if (!GC.twoPlayerMode)
				{
					resultsSingleplayer.text = RDString.Get("rankscreen.mistakes").Replace("[mistakes]", Math.Round(mistakes.mistakes, 4).ToString()) + "\n"
					                  + RDString.Get("rankscreen.frameOffsetsDescription").Replace("[earlyAmount]", mistakes.earlyOffsetsSum.ToString()).Replace("[lateAmount]", mistakes.lateOffsetsSum.ToString()).Replace("[totalAmount]", mistakes.totalOffsetsSum.ToString());
					descriptionLayoutGroup.padding = new RectOffset(2, 2, 30, 0);
					descriptionLayoutGroup.spacing = 0;

					resultsSingleplayer.gameObject.SetActive(true);
					multiplayerResultsLayoutGroup.gameObject.SetActive(false);
					resultsP1.gameObject.SetActive(false);
					resultsP2.gameObject.SetActive(false);

					resultsText += resultsSingleplayer.text;
				}
				else
				{
					string resultsP1Text = RDString.Get("rankscreen.playerOne") + "\n" +
					                       RDString.Get("rankscreen.mistakes").Replace("[mistakes]", Math.Round(mistakes.mistakesP1, 4).ToString()) + "\n" +
					                       RDString.Get("rankscreen.frameOffsetsDescriptionShort").Replace("[earlyAmount]", mistakes.earlyOffsetsSumP1.ToString()).Replace("[lateAmount]", mistakes.lateOffsetsSumP1.ToString()).Replace("[totalAmount]", mistakes.totalOffsetsSumP1.ToString());

					string resultsP2Text = RDString.Get("rankscreen.playerTwo") + "\n" +
					                       RDString.Get("rankscreen.mistakes").Replace("[mistakes]", Math.Round(mistakes.mistakesP2, 4).ToString()) + "\n" +
					                       RDString.Get("rankscreen.frameOffsetsDescriptionShort").Replace("[earlyAmount]", mistakes.earlyOffsetsSumP2.ToString()).Replace("[lateAmount]", mistakes.lateOffsetsSumP2.ToString()).Replace("[totalAmount]", mistakes.totalOffsetsSumP2.ToString());

					// When persistence is swapped, the two players' texts trade columns.
					if (!RDInput.persistenceSwapped)
					{
						resultsP1.text = resultsP1Text;
						resultsP2.text = resultsP2Text;
					}
					else
					{
						resultsP1.text = resultsP2Text;
						resultsP2.text = resultsP1Text;
					}

					descriptionLayoutGroup.padding = new RectOffset(2, 2, 12, 0);
					descriptionLayoutGroup.spacing = 32;
					
					resultsSingleplayer.gameObject.SetActive(false);
					multiplayerResultsLayoutGroup.gameObject.SetActive(true);
					resultsP1.gameObject.SetActive(true);
					resultsP2.gameObject.SetActive(true);

					resultsText += resultsP1.text + "\n" + resultsP2.text;
				}
				
				// Font and CJK size are chosen from all three texts together so the columns match.
				bool hasCJK = RDString.StringHasCJKCharacters(resultsSingleplayer.text + resultsP1.text + resultsP2.text);
				Font font = RDString.GetAppropiateFontForString(resultsSingleplayer.text + resultsP1.text + resultsP2.text);
				resultsSingleplayer.font			= resultsP1.font 	= resultsP2.font 	= font;
				resultsSingleplayer.fontSize		= resultsP1.fontSize = resultsP2.fontSize = hasCJK ? 8  : 10;
				resultsSingleplayer.color			= resultsP1.color 	= resultsP2.color 	= new Color(1, 1, 0);
			}
			else
			{
				descriptionLayoutGroup.padding = new RectOffset(2, 2, 40, 0);
				descriptionLayoutGroup.spacing = 0;
				
				resultsSingleplayer.gameObject.SetActive(false);
				multiplayerResultsLayoutGroup.gameObject.SetActive(false);
				resultsP1.gameObject.SetActive(false);
				resultsP2.gameObject.SetActive(false);
			}

			// The description comes from the level's per-rank list, and a delayed voiceline plays
			// at this stage.
			description.text = GetDescriptionForRank(scnGame.instance.currentLevel);
			if (game.currentLevel.delayRankVoice) { PlayRankVoiceline(); }
		}
		
		// The font is chosen again from the final description text, which may need a different
		// font from the language font set in Setup.
		bool stringHasCJKCharacters = RDString.StringHasCJKCharacters(description.text);
		Font fontForString = RDString.GetAppropiateFontForString(description.text);
		
		description.font = fontForString;
		description.fontSize = stringHasCJKCharacters ? 8 : 12;
		
		descriptionLayoutGroup.gameObject.SetActive(true);
		description.gameObject.SetActive(true);
		ShowSmallHand();
		
		resultsText += "\n" + description.text;
		Narration.Say(resultsText, NarrationCategory.Notification, false, NarrationActionName.ToContinue);
	}

	public string GetDescriptionForRank(LevelBase levelInstance)
	{
		if (game.currentLevel is Level_VividStasis && mRank == Rank.V) 
			return RDString.Get("VividStasis.V");

		// The index is mRank.ToNormal() cast to int, so rankDescriptions must be long enough for
		// every value it can return.
		int index = (int) mRank.ToNormal();
		return levelInstance.rankDescriptions[index];
	}
	
	public void PlayRankVoiceline()
	{
		// The clip name is built from the rank; for example, Rank.A plays "sndJyi - RankA".
		scrConductor.PlayImmediately("sndJyi - Rank" + mRank, 1f, 
		                             RDUtils.GetMixerGroup("LevelResults"), 1, 0);
		
		if (isAnySRank)
		{
			scrConductor.PlayImmediately("sndApplause", 1f, 
			                             RDUtils.GetMixerGroup("Applause"), 1, 0);
			
			string soundToPlay = "sndJyi - GoodJob";
			
			if (game.currentLevel is Level_VividStasis && mRank == Rank.V) { soundToPlay = ""; } // no "good job" when V rank
			if (game.currentLevel.museDashResults) { soundToPlay = "sndMuseDash - FullCombo"; }
			
			// The follow-up line plays 1.4 seconds later for SPlus and 2 seconds later for other
			// top ranks, ignoring time scale. On Vivid Stasis with V an empty name is passed,
			// unless museDashResults replaces it with its own clip.
			DOVirtual.DelayedCall(mRank == Rank.SPlus ? 1.4f : 2, 
			                      () => scrConductor.PlayImmediately(soundToPlay, 1f, 
			                                                         RDUtils.GetMixerGroup("LevelResults"), 1, 0), true);
		}
	}
	
	public void ShowLevelFailed()
	{
		rankscreen.SetActive(true);
		rank.gameObject.SetActive(false);
		description.gameObject.SetActive(false);
		game.statusText.gameObject.SetActive(false);
		
		customText.text = RDString.Get("status.levelFailed");
		customText.gameObject.SetActive(true);
		header.gameObject.SetActive(false);
		Narration.Say(customText.text, NarrationCategory.Notification, false, 
			NarrationActionName.ToContinue);
	}
	
	public void ShowDontGiveUp()
	{
		descriptionLayoutGroup.gameObject.SetActive(true);
		description.gameObject.SetActive(true);
		
		description.text = RDString.Get("dialogue.dontGiveUp");
		Narration.Say(description.text, NarrationCategory.Notification, false, 
			NarrationActionName.ToContinue);

		// The exit uses the shorter of three seconds and any countdown already pending.
		ExitLevelAfterSeconds(3);
	}
	
	/// <summary>
	/// Index into game.rooms that bounds the skippable label's height; -1 keeps its y at 0.
	/// </summary>
	public int skippableTextRoom = -1;
	private const float minSecondsOnGameOverToExit = 1;

	/// <summary>
	/// -100000 marks that no exit is scheduled; ExitLevelAfterSeconds checks it to decide between
	/// setting and shortening the countdown.
	/// </summary>
	private float secondsToExit = -100000f;

	public void ExitLevelAfterSeconds(float seconds, bool closeBlades = false)
	{
		// Stage 4 is set even in the editor or while exiting, which stops AdvanceGameover from
		// going further.
		trueGameover = 4;
		if (editorMode || exiting) { return; }
		this.closeBlades = closeBlades;
		// For example, a pending 5 seconds and a new request of 3 leaves 3.
		if (secondsToExit == -100000)
		{
			secondsToExit = seconds;
		}
		else
		{
			secondsToExit = Mathf.Min(seconds, secondsToExit);
		}
	}
	
	IEnumerator ExitLevelCoroutine()
	{
		if (closeBlades)
		{
			// The blades close over 1.5 times their rotation time, waited in real time so pauses
			// and time scale don't stretch it.
			float duration = gc.bladeRotationDuration * 1.5f;
			game.CloseBlades(duration);
			yield return new WaitForSecondsRealtime(duration);
		}
		
		// Jumping to a set level clears two-player and dog mode first; otherwise the level ends
		// normally.
		if (levelToJump != null)
		{
			GC.twoPlayerMode = false;
			scnGame.loadDogMode = false;
			scnBase.GoToLevel(levelToJump);
		}
		else
		{
			game.EndLevel();
		}
	}

	private Rank mRank;
	private bool previousFrameWasSkippable;
	private bool exiting;
	private bool closeBlades;
	private float rankscreenShowReferenceTime;
	private string levelToJump;
	private float timeToNarrate;
	private bool narratedPress;

	/// <summary>
	/// Results stage: 0 before the screen, 1 header, 2 rank, 3 description, 4 exiting.
	/// </summary>
	private int trueGameover;
	/// <summary>
	/// Count of automatic AdvanceGameover calls, compared with trueGameover so that they never
	/// double-advance.
	/// </summary>
	private int autoGameover;

	public GameObject rankscreen;
	public Text header;
	public Text rank;
	public Text description;
	public Text customText;
	public Text extraCredits;
	public Sprite[] easySmallHandSprites;
	public Sprite[] hardSmallHandSprites;
	public Image smallHand;
	public Text SkippableLabel;
	public Image vividStasisRank;
	
	public VerticalLayoutGroup descriptionLayoutGroup;
	public HorizontalLayoutGroup multiplayerResultsLayoutGroup;
	public Text resultsSingleplayer;
	public Text resultsP1;
	public Text resultsP2;
	
	/// <summary>
	/// Overshoot fraction GetSkippableLabelPivot uses to put the label past its anchor edge.
	/// </summary>
	private const float SkippableLabelMargin = 0.1f;
}
