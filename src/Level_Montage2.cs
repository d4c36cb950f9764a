/*
 * Runs a boss level's own logic on top of LevelBase. Loading places particle spirals and a
 * MIDI-key display off to one side and hides them; level events later call the public methods to
 * toggle them, drive the stadium scoreboards, relink rows, set peek windows and swap a lyric.
 * preactions and actions react to specific bars: bar 1 arms the heart-crack limit and the
 * missedOnce flag, and bar 191 arms hit callbacks for one bar only. Mistakes go through OnMistake,
 * which updates hearts or calls FailBoss, and missedOnce later feeds AddMistakeIfMissed. The
 * stadium component is fetched from room0 on first use and cached in _stadium.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Level_Montage2 : LevelBase
{
	/// <summary>
	/// Resolved from room0's athlete ward on first access and cached in _stadium, so the scoreboard
	/// methods and OnHit all share one component.
	/// </summary>
	private RDAthleteWard stadium
	{
		get
		{
			if (_stadium == null)
			{
				_stadium = room0.athleteWard.GetComponent<RDAthleteWard>();
			}
			return _stadium;
		}
	}

	/// <summary>
	/// Set by any mistake, or at bar 1 when play resumed from a scrubbed bar outside the editor;
	/// only AddMistakeIfMissed reads it.
	/// </summary>
	private bool missedOnce;
	private scrCareLessParticles careLessParticles;
	private ColeMidi coleMidi;
	private RDAthleteWard _stadium;
	private LyricsGame countingLyric;

	private string dialogueName = "diaMontage";

	public Level_Montage2(RDLevelEditor.RDLevelData data) : base(data)
	{
	}

	public override void Init()
	{
		// Checkpoint bars are listed highest first.
		checkpointBarsDesc = new int[] { 286, 213 };
		game.barToSkipToOnSlash = 210;
	}

	public override void preactions()
	{
		if (conductor.barNumber == 1)
		{
			scnGame.pauseBlocked = false;

			// OnMistake fails the boss once numMistakes exceeds this limit, so with a value of 3
			// the fourth mistake fails and the first three only update hearts.
			missesToCrackHeart = rankLowerBounds[1];
			// Starting from a scrubbed bar counts as having missed, so AddMistakeIfMissed can
			// still record a mistake after a restart from a later bar.
			if (game.barToScrubTo > 0 && !editorMode)
			{
				missedOnce = true;
			}
		}
	}

	public override void OnMistake(RowEntity ent = null)
	{
		missedOnce = true;
		if (numMistakes > missesToCrackHeart)
		{
			FailBoss();
		}
		else
		{
			UpdateAllHearts();
		}
	}

	public override IEnumerator LoadBigAssets()
	{
		levelType = LevelType.Boss;
		bossActNum = 7;

		// These flags sit alongside OnMistake, which calls FailBoss and UpdateAllHearts itself.
		noBossFail = true;
		manualHeartCrack = true;

		careLessParticles = LoadLevelAsset("RDHoodieBoyWard/CareLess/CareLessParticles").GetComponent<scrCareLessParticles>();
		RDUtils.LocalMoveXY(careLessParticles.spiralTrans, 3000f + RDClass.Vfx.RDWidth * 0.5f, RDClass.Vfx.RDHeight * 0.5f);
		// Make the ripples last for longer
		foreach (var spiralSystem in careLessParticles.spiralSystems)
		{
#pragma warning disable Rider
			// main is a module handle, so setting its properties below changes the particle system
			// itself.
			var main = spiralSystem.main;
#pragma warning restore Rider
			main.startLifetime = main.startLifetime.constant * 2f;
			main.prewarm = false;
			// StopEmittingAndClear removes particles that were already emitted, so the spirals
			// stay empty until ToggleMidi turns them on.
			spiralSystem.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
		}
		// Clear all particles systems and turn them off
		careLessParticles.ToggleAllSystemsActive(false);

		// Load midi keys
		coleMidi = LoadLevelAsset("ColeMidi/ColeMidi").GetComponent<ColeMidi>();
		RDUtils.LocalMoveXY(coleMidi.transform, 3000f + RDClass.Vfx.RDWidth * 0.5f, RDClass.Vfx.RDHeight * 0.5f - 149f - 198f);
		coleMidi.gameObject.SetActive(false);

		ink.Load(dialogueName);

		yield return null;
	}

	public void ToggleMidi(bool toggle)
	{
		foreach (var system in careLessParticles.spiralSystems)
		{
			system.gameObject.SetActive(toggle);
			if (toggle)
			{
				// Simulating 200 seconds before Play fills the spirals at once, instead of letting
				// them build up from empty.
				system.Simulate(200f);
				system.Play();
			}
			else
			{
				system.Stop();
			}
		}

		foreach (var pattern in coleMidi.patterns)
		{
			foreach (var note in pattern.notes)
			{
				// This runs for both toggle values, fading each note's alpha from 0 to 0.8 over 4
				// seconds.
				note.renderer.DOFade(0.8f, 4f).From(0f).SetEase(Ease.InSine).Done();
			}
		}

		coleMidi.gameObject.SetActive(toggle);
	}

	public void SetScoreboardLights(bool home, string text, int startIndex)
	{
		stadium.SetScoreboardLightsWithString(home, text, startIndex);
	}

	public void ClearAllScoreboardLights()
	{
		stadium.ClearAllLights();
	}

	public void SetTrackingScore(bool on)
	{
		stadium.trackingScore = on;
	}

	public void LinkRowsSoIDontHaveToVFXThis(int parentID, int childID)
	{
		// Parenting the child entity's transform to the parent's makes the child follow the
		// parent's movement; UnlinkRow puts it back under a room's row container.
		rows[childID].ent.transform.SetParent(rows[parentID].ent.transform);
	}

	public void UnlinkRow(int rowID, int room)
	{
		rows[rowID].ent.transform.SetParent(game.rooms[room].rowContainer);
	}

	public void InfectAll()
	{
		foreach (var row in rows)
		{
			if (row.ent != null)
			{
				row.ent.heart.QuickInfect();
			}
		}
	}

	public override void actions()
	{
		if (conductor.barNumber == 191)
		{
			// Each callback runs one tagged event set, chosen by the hit's timing: early, exact or
			// late.
			scrExecuteOnHit.Add(() => 
			{
				RunEventsWithTag("coleCatchEarly", -1f, false, false, TaggedEventType.All);
			}, HitType.EarlyOnly, true, false, -1);

			scrExecuteOnHit.Add(() => 
			{
				RunEventsWithTag("coleCatchPerfect", -1f, false, false, TaggedEventType.All);
			}, HitType.Hit, true, false, -1);

			scrExecuteOnHit.Add(() => 
			{
				RunEventsWithTag("coleCatchLate", -1f, false, false, TaggedEventType.All);
			}, HitType.LateOnly, true, false, -1);
		}

		if (conductor.barNumber == 192)
		{
			// Clearing at bar 192 removes any bar-191 callbacks still registered, so they only
			// answer hits inside bar 191.
			scrExecuteOnHit.Clear();
		}
	}

	public override void OnHit(HitType hitType, Beat beat)
	{
		if (stadium.trackingScore)
		{
			stadium.UpdateScoreboard(hitType, beat, beat.player == RDPlayer.P1);
		}

		// Hold unlocks and locks
		if (60 <= conductor.barNumber && conductor.barNumber < 76 && beat.hasHeldPulses && hitType != 0)
		{
			RunEventsWithTag("showHold", -1f, false, false, TaggedEventType.All);
		}
	}

	public void ToggleCatching(int room, bool rightHand, bool on)
	{
		// Rooms 1 to 4 each pick their own controller; room 0 and any other value fall back to
		// handController0.
		var handler = room switch
		{
			1 => game.handController1,
			2 => game.handController2,
			3 => game.handController3,
			4 => game.handControllerOnTop,
			_ => game.handController0
		};

		RDArm handSide;
		if (rightHand)
		{
			handSide = handler.rightArm;
		}
		else
		{
			handSide = handler.leftArm;
		}

		handSide.ToggleCatching(on);
	}

	public void EnableTextPeek()
	{
		game.rooms[2].peekWindowMode = true;
		game.rooms[2].windowPeekIndex = 0;
		game.rooms[2].customPeekScale = 0.5f;
	}

	public void DisableTextPeek()
	{
		game.rooms[2].peekWindowMode = false;
		game.rooms[2].customPeekScale = 1f;
	}

	public void EnableHandPeek()
	{
		// The peek is centred at the x of dancer 0's window centre and the y of dancer 2's window
		// centre.
		game.rooms[0].ManualCalibratePeek(new Vector2Int(game.windowChoreographer.dancers[0].window.GetCenter().x, game.windowChoreographer.dancers[2].window.GetCenter().y));
		game.rooms[0].peekWindowMode = true;
		game.rooms[0].windowPeekIndex = 0;
	}

	public void DisableHandPeek()
	{
		game.rooms[0].peekWindowMode = false;
	}

	public void FindLyric()
	{
		// ReplaceLyric writes only while countingLyric holds a lyric, so this lookup must run
		// first.
		scrVfxControl.instance.allLyrics.TryGetValueAs(27, out countingLyric);
	}

	public void ReplaceLyric(string text)
	{
		if (countingLyric)
		{
			countingLyric.textDisplay.text = text;
		}
	}

	public void AddMistakeIfMissed()
	{
		// Adds one mistake, and only while the count is still 0. A run that missed, or resumed
		// from a scrubbed bar, therefore ends with at least one recorded mistake.
		if (missedOnce && numMistakes < 1f)
		{
			game.mistakesManager.AddMistake(RDPlayer.P1);
		}
	}

	public void FailBoss()
	{
		// Does nothing once i9 reaches 3.
		if (i9 >= 3)
		{
			return;
		}

		game.FailLevelLite();
		game.AddLevelDeath();
		RunEventsWithTag("FailLevel", -1f, false, false, TaggedEventType.All);
	}

	public void FailSection()
	{
		// The tag is built from i9; for example, i9 = 2 runs the events tagged FailLevel_2.
		RunEventsWithTag($"FailLevel_{i9}", -1f, false, false, TaggedEventType.All);
	}

	public void HideAllCharacters()
	{
		foreach (var row in game.rows)
		{
			// Null-conditional calls skip empty row slots and rows without an entity.
			row?.ent?.Hide(false, false);
		}
	}

	public void RunGameOverDialogue()
	{
		var perfectRowBar = new GameOverBarInfo(-1, new[] { 1, 1, 1, 1, 1, 1 });
		var imperfectRowBars = new List<GameOverBarInfo>
		{
			new GameOverBarInfo(213, new[] { 1, 1, 1, 1 }),
			new GameOverBarInfo(289, new[] { 1, 1, 1 })
		};

		PlayGameOverDialogue(imperfectRowBars, perfectRowBar, "GameOver_Montage2");
	}

	public void CancelWindowDance()
	{
		// Does nothing when no window choreographer exists.
		game.windowChoreographer?.Cancel();
	}
}
