/*
 * Runs a second bar-by-bar tutorial: `preactions` sets up each bar's row, beats and hit callbacks,
 * and those callbacks run nodes from the `diaTutorialIntimate` dialogue loaded in `Init`. Bar 2
 * builds the classic row for P1 with a hat sound, no ink variables are passed, and `actions` adds
 * narration and a delayed nurse line. After the final hit, bar 7 removes the row, fades on beat 3
 * and moves to `levelToSkipTo` on beat 5.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Level_Tutorial_2 : LevelBase
{
	/// <summary>
	/// Makes the miss help play once; while true, `callTextMiss` does nothing.
	/// </summary>
	private bool helpgiven;

	/// <summary>
	/// Set by the bar 1 update delegate; `spaceprompt` plays only while it is false.
	/// </summary>
	private bool spacePressed;

	private string dialogueName = "diaTutorialIntimate";

	public override void Init()
	{
		levelType = LevelType.Tutorial;
		helpgiven = false;
		levelToSkipTo = Level.Intimate;

		songsUsed = new string[1] { "sndTutorial" };

		ink.Load(dialogueName);
		multiroom = true;
	}

	/// <summary>
	/// Queues the next-bar play style change, logs the node name and runs it with no end callback
	/// or variables.
	/// </summary>
	public RDInk DiaTutorialHit(string node)
	{
		conductor.SetPlayStyle(PlayStyleChange.OnNextBar, false);
		printe("running node: " + node);
		return ink.Run(node, null, null, false);
	}

	public override System.Collections.IEnumerator LoadBigAssets()
	{
		RDUtils.ShowTutorialTheme(RXUtils.HexToColor("422C87"), RXUtils.HexToColor("210F72"));
		yield return null;
	}

	private void callText2()
	{
		// The hand slides in only once `Tutorial1` ends.
		ink.Run("Tutorial1", delegate
		{
			game.handController0.SlideIn();
		}).Freeze(PlayStyleChange.Prolong);
	}

	private void callTextMiss()
	{
		if (!helpgiven)
		{
			helpgiven = true;
			game.StopBeats();
			// Beat 1 and the text above beatboxes return in the end callback; the node then waits
			// for the next bar.
			ink.Run("Tutorial1Miss", delegate
			{
				game.OnBeat(1);
				room0.showTextAboveBeatboxes = true;
			}).Prolong().WaitForNextBarOnEnd();
			// Beat 1 is turned off right after the help starts and comes back only via the
			// callback above.
			game.OffBeat(1);
		}
	}

	private void callTextMissCompletely()
	{
		ink.Run("Tutorial1NoInput");
	}

	private void callTextHit()
	{
		DiaTutorialHit("Tutorial1Perfect");
	}

	private void callTextHit2()
	{
		DiaTutorialHit("Tutorial2");
	}

	private void callTextHit3()
	{
		DiaTutorialHit("Tutorial3");
	}

	private void callTextHit4()
	{
		DiaTutorialHit("Tutorial4");
	}

	private void callTextHit5()
	{
		// Final hit: plays the closing node and turns beat 1 off while it runs.
		ink.Run("Tutorial5", null, null, false).Prolong().JumpOnEnd();
		game.OffBeat(1);
	}

	private void spaceprompt()
	{
		if (!spacePressed)
		{
			ink.Run("Tutorial0NoInput", null, null, false).Prolong().JumpOnEnd();
		}
	}

	public override void preactions()
	{
		switch (conductor.barNumber)
		{
		case 1:
			room0.showTextAboveBeatboxes = true;
			// Registered in bar 1 and kept running; it only flags that someone pressed.
			scrExecuteOnUpdate.Add(delegate
			{
				if (RDInput.anyPlayerPress)
				{
					spacePressed = true;
				}
			});
			game.nurseCount = true;
			game.handController0.HideInstant();
			ink.Run("Tutorial0").Prolong().JumpOnEnd();
			conductor.PlayNoSong();
			conductor.SetBPM(88f);
			break;
		case 2:
			conductor.Freeze(PlayStyleChange.Loop);
			PlayMusic(songsUsed[0]);
			// Row 1 is created here; the `rows[1]` uses below and in `actions` and `ShowRowX`
			// depend on it.
			game.MakeRow(RowType.Classic, 1, 1f, Character.Farmer, RDPlayer.P1, RDPlayer.P1, -1, false, 0, true, null, null, true);
			RDClass.Vfx.SetSpriteMode(SpriteMode.Glow, Color.black.WithAlpha(0.2f));
			// Row 1 clicks with a tight hat at 1.5 times volume.
			rows[1].rowSound = "sndHatTight";
			rows[1].rowSoundVolMultiplier = 1.5f;
			// With narration on, a connect cue marks the new row; `actions` narrates its info in
			// the same bar.
			if (Narration.IsEnabled)
			{
				conductor.PlayBeat("sndPatientConnect", 0f, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1f, 1f, 0f, 0f, true, false);
			}
			// Intro dialogue starts 3 seconds into bar 2.
			Timer.Add(new TweenCallback(callText2), 3f, true);
			game.nurseCount = true;
			break;
		case 3:
			// The status hint is shown only in single-player mode.
			if (!GC.twoPlayerMode)
			{
				game.statusText.SetStatusText(RDString.Get("status.hitOnSeventhBeat"), null, 4f, true);
			}
			LEDSign.showMarginError = true;
			game.OnBeatClassic(1, 1);
			// Bar 3 routes a hit to `callTextHit`, both miss kinds to `callTextMiss`, and no press
			// to `callTextMissCompletely`.
			scrExecuteOnHit.Add(callTextHit, HitType.Hit, false, true);
			scrExecuteOnHit.Add(callTextMiss, HitType.JustMiss, true);
			scrExecuteOnHit.Add(callTextMiss, HitType.BigMiss, true);
			scrExecuteOnHit.Add(callTextMissCompletely, HitType.MissCompletely, true);
			break;
		case 4:
			game.OnBeat(1);
			conductor.Freeze(PlayStyleChange.BeatLoopOnly);
			scrExecuteOnHit.Add(callTextHit2, HitType.Hit);
			break;
		case 5:
			game.OnBeat(1);
			conductor.Freeze(PlayStyleChange.BeatLoopOnly);
			scrExecuteOnHit.Add(callTextHit4, HitType.Hit);
			break;
		case 6:
			game.OnBeat(1);
			game.nurseCount = false;
			conductor.Freeze(PlayStyleChange.BeatLoopOnly);
			// Drops the earlier bars' hooks so only `callTextHit5` answers this hit.
			scrExecuteOnHit.Clear();
			scrExecuteOnHit.Add(callTextHit5, HitType.Hit);
			break;
		case 7:
			game.OffBeat(1);
			game.DeleteRow(1);
			game.handController0.Show(false, false, false, false, false);
			// Fade starts on beat 3 of bar 7; the level change follows two beats later.
			scrExecuteOnCertainBeat.Add(delegate
			{
				RDClass.Vfx.FadeOut(0.5f);
				FadeOutMusic(0.5f);
			}, 3f);
			scrExecuteOnCertainBeat.Add(delegate
			{
				scnBase.GoToLevelWithEnum(levelToSkipTo);
			}, 5f);
			break;
		}
	}

	public override void actions()
	{
		switch (conductor.barNumber)
		{
		case 1:
			NarrateDescription("Intimate.tutorial.desc1");
			break;
		case 2:
			Narration.NarrateRowInfo(rows[1], NarrateInfoType.Connect);
			break;
		case 3:
			// The nurse line waits until beat 2 of bar 3 instead of playing at the bar's start.
			scrExecuteOnCertainBeat.Add(delegate
			{
				ink.Run("Tutorial1Nurse");
			}, 2f);
			break;
		}
	}

	/// <summary>
	/// Sets row 1's beat-skip pattern from a legacy string and, with narration on, plays the update
	/// cue and narrates the change; it needs the row that bar 2 creates.
	/// </summary>
	public void ShowRowX()
	{
		rows[1].SetBeatSkipsLegacy("----xx");
		if (Narration.IsEnabled)
		{
			scrConductor.PlayImmediately("sndPatientUpdate", 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1f, 0f, false, false, false);
			Narration.NarrateRowInfo(rows[1], NarrateInfoType.Update, false, true);
		}
	}
}
