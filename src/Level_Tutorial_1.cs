/*
 * Runs a bar-by-bar tutorial in which `preactions` switches on `conductor.barNumber` to set up
 * each bar and registers hit, update and timed callbacks that run ink dialogue nodes while beats
 * are stopped, looped or frozen. `Init` picks the dialogue file and skip target from the booth,
 * custom-button, two-player and mobile flags, loads it, and fills `inkParams`, which every node
 * run in this class receives. `pressCount` is shared by the bar 1 update delegate, the hit
 * callbacks and both bar hooks, each of which resets it, so it only counts presses since the last
 * reset. Bar 8 deletes the row, fades out and moves to `levelToSkipTo`.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Level_Tutorial_1 : LevelBase
{
	/// <summary>
	/// Set once the miss help has played, so later misses still reset `pressCount` but don't stop
	/// beats or replay the help node.
	/// </summary>
	private bool helpGiven;

	private Background notes;

	/// <summary>
	/// Set by the bar 1 update delegate on any player press; `spaceprompt` only plays its nudge
	/// while this is still false.
	/// </summary>
	private bool spacePressed;

	private string dialogueFile;

	/// <summary>
	/// Variables passed to every ink node here: control names in custom-button setups, and both
	/// strip colours as hex.
	/// </summary>
	private Dictionary<string, object> inkParams = new Dictionary<string, object>();

	/// <summary>
	/// Character placed on the row that `callText2` creates: the tentacle in divekick mode,
	/// otherwise the farmer.
	/// </summary>
	private Character characterToShow
	{
		get
		{
			if (!scnBase.isDivekick)
			{
				return Character.Farmer;
			}
			return Character.Tentacle;
		}
	}

	public override void Init()
	{
		levelType = LevelType.Tutorial;
		helpGiven = false;
		bool isBooth = scnBase.isBooth;
		bool isCustomButton = scnBase.isCustomButton;

		songsUsed = new string[1] { "sndTutorial" };

		// Booth builds skip to `OrientalInsomniac`; in two-player mode both button variants use
		// the shared two-player dialogue.
		if (isBooth)
		{
			levelToSkipTo = Level.OrientalInsomniac;
			if (isCustomButton)
			{
				dialogueFile = "diaTutorialExpo";
				if (GC.twoPlayerMode)
				{
					dialogueFile = "diaExpoTwoPlayer";
				}
			}
			else
			{
				dialogueFile = "diaTutorialExpoButton";
				if (GC.twoPlayerMode)
				{
					dialogueFile = "diaExpoTwoPlayer";
				}
			}
		}
		else
		{
			// Outside the booth, mobile gets its own file and every other platform uses the
			// two-player dialogue, whatever the two-player flag says.
			dialogueFile = (scnBase.isMobile ? "diaTutorial.mobile" : "diaExpoTwoPlayer");
			levelToSkipTo = Level.OrientalTechno;
		}

		ink.Load(dialogueFile);
		// Only custom-button setups add control-name keys; otherwise `inkParams` carries just the
		// two colours.
		if (isCustomButton)
		{
			inkParams["P1ControlName"] = RDString.Get("dialogue.P1ControlName.customButton");
			inkParams["P2ControlName"] = RDString.Get("dialogue.P2ControlName.customButton");
			inkParams["AnyControlName"] = RDString.Get("dialogue.AnyControlName.customButton");
		}
		Color colorWithCeilingSaturation = ColorWithCeilingSaturation(gc.player1StripColor);
		Color colorWithCeilingSaturation2 = ColorWithCeilingSaturation(gc.player2StripColor);
		inkParams["TopStripColor"] = colorWithCeilingSaturation.ToHex();
		inkParams["BottomStripColor"] = colorWithCeilingSaturation2.ToHex();
	}

	/// <summary>
	/// Round-trips through HSV, clamping saturation to at most 0.7 and keeping hue and value; pure
	/// red (S 1) comes back as roughly (1, 0.3, 0.3), while a colour at S 0.4 is unchanged.
	/// </summary>
	private Color ColorWithCeilingSaturation(Color color)
	{
		float H, S, V;
		Color.RGBToHSV(color, out H, out S, out V);
		S = Mathf.Min(S, 0.7f);
		return Color.HSVToRGB(H, S, V);
	}

    public override System.Collections.IEnumerator LoadBigAssets()
    {
        RDUtils.ShowTutorialTheme(RXUtils.HexToColor("e2a21c"), RXUtils.HexToColor("e2ba1c").WithAlpha(1f));
        yield return null;
    }

	/// <summary>
	/// Queues a play style change for the next bar, then runs the node with `inkParams` and returns
	/// the resulting `RDInk`.
	/// </summary>
	public RDInk DiaTutorialHit(string node)
	{
		conductor.SetPlayStyle(PlayStyleChange.OnNextBar, false);
		return ink.Run(node, null, inkParams);
	}

	private void callText2()
	{
		string node = (scnBase.isDivekick ? "expoTwoPlayer1_divekick" : "expoTwoPlayer1");
		// The row and hand only appear when this node ends, so bar 3's beat has a row to land on.
		ink.Run(node, delegate
		{
			game.MakeRow(RowType.Classic, 1, 1f, characterToShow);
			game.handController0.SlideIn();
		}, inkParams).Freeze(PlayStyleChange.Prolong);
	}

	private void callTextMiss()
	{
		// Restarts the press count after any miss, so the bar 3 every-beat check starts from zero.
		pressCount = 0;
		if (!helpGiven)
		{
			helpGiven = true;
			game.StopBeats();
			ink.Run("expoTwoPlayer1Miss", delegate
			{
				game.OnBeat(1);
			}, inkParams).Prolong().BeatLoopOnlyOnEnd();
			// Beat 1 is switched off right after the help starts; the node's end callback is what
			// turns it back on.
			game.OffBeat(1);
		}
	}

	private void callTextMisscom()
	{
		pressCount = 0;
		ink.Run("expoTwoPlayer1NoInput", null, inkParams);
	}

	private void callTextHit()
	{
		pressCount = 0;
		// `missedAny` picks the reply: a clean first hit gets the perfect node, a hit after a miss
		// gets `expoTwoPlayer3`.
		if (!missedAny)
		{
			DiaTutorialHit("expoTwoPlayer1Perfect");
		}
		else
		{
			DiaTutorialHit("expoTwoPlayer3");
		}
		conductor.SetPlayStyle(PlayStyleChange.OnNextBar, false);
	}

	private void callTextHit2()
	{
		DiaTutorialHit("expoTwoPlayer2");
		conductor.SetPlayStyle(PlayStyleChange.OnNextBar, false);
	}

	private void callTextHit3()
	{
		DiaTutorialHit("expoTwoPlayer3");
		conductor.SetPlayStyle(PlayStyleChange.OnNextBar, false);
	}

	private void callTextHit4()
	{
		DiaTutorialHit("expoTwoPlayer4");
		conductor.SetPlayStyle(PlayStyleChange.OnNextBar, false);
	}

	private void callTextHit5()
	{
		// Final hit: plays the closing node and turns beat 1 off while it runs.
		ink.Run("expoTwoPlayer5", null, inkParams).Prolong().JumpOnEnd();
		game.OffBeat(1);
	}

	private void spaceprompt()
	{
		if (!spacePressed)
		{
			ink.Run("expoTwoPlayer0NoInput", null, inkParams).Prolong().JumpOnEnd();
		}
	}

	/// <summary>
	/// Counts presses made while beats exist; reset by both bar hooks and every dialogue response.
	/// </summary>
	private int pressCount;

	/// <summary>
	/// Times the every-beat shout has fired; from the second shout on it selects
	/// `expoTwoPlayerEveryBeat2`, and any shout suppresses the bar 3 nurse line in actions.
	/// </summary>
	private int shoutCount;

	public override void preactions()
	{
		pressCount = 0;
		switch (conductor.barNumber)
		{
		case 1:
			room0.showTextAboveBeatboxes = true;
			// Registered in bar 1 and checked every frame afterwards; e.g. an eighth counted press
			// while bar 3 is current raises `shoutCount` to 1, stops beats and runs
			// `expoTwoPlayerEveryBeat`.
			scrExecuteOnUpdate.Add(delegate
			{
				if (RDInput.anyPlayerPress)
				{
					spacePressed = true;
					if (game.beats.Count > 0)
					{
						pressCount++;
					}
				}
				if (pressCount > 7 && conductor.barNumber == 3)
				{
					shoutCount++;
					string node = ((shoutCount > 1) ? "expoTwoPlayerEveryBeat2" : "expoTwoPlayerEveryBeat");
					pressCount = 0;
					game.StopBeats();
					RDClass.Vfx.ShoutEffect();
					ink.Run(node, delegate
					{
						game.OnBeat(1);
					}, inkParams).Prolong().BeatLoopOnlyOnEnd();
				}
			});
			game.nurseCount = true;
			game.handController0.HideInstant();
            LEDSign.status = RDString.Get("status.skipTutorial");
			// Fires `spaceprompt` after 8 seconds to nudge a player who hasn't pressed.
			Timer.Add(new TweenCallback(spaceprompt), 8f, true);
			ink.Run("expoTwoPlayer0", null, inkParams).Prolong().JumpOnEnd();
			conductor.SetBPM(88f, true);
			RDClass.Vfx.SetSpriteMode(SpriteMode.Glow, Color.black.WithAlpha(0.2f));
			break;
		case 2:
			conductor.Freeze(PlayStyleChange.Loop);
			PlayMusic(songsUsed[0]);
			// Dialogue starts 3 seconds into bar 2, while the conductor loops.
			Timer.Add(new TweenCallback(callText2), 3f, true);
			game.nurseCount = true;
			break;
		case 3:
			LEDSign.status = RDString.Get("status.hitOnSeventhBeatP1");
			LEDSign.showMarginError = true;
			// Bar 3 starts the first classic beat and routes hits to `callTextHit`, both miss
			// kinds to `callTextMiss`, and no press to `callTextMisscom`.
			game.OnBeatClassic(1, 1);
			scrExecuteOnHit.Add(callTextHit, HitType.Hit);
			scrExecuteOnHit.Add(callTextMiss, HitType.JustMiss, true);
			scrExecuteOnHit.Add(callTextMiss, HitType.BigMiss, true);
			scrExecuteOnHit.Add(callTextMisscom, HitType.MissCompletely, true);
			break;
		case 4:
			game.OnBeat(1);
			conductor.Freeze(PlayStyleChange.BeatLoopOnly);
			scrExecuteOnHit.Add(callTextHit2, HitType.Hit);
			break;
		case 5:
			// From bar 5 on, the row's beats belong to P2.
			game.ChangeRowPlayers(false, new RDPlayer[] { RDPlayer.P2 }, false, 1, false);
			game.OnBeat(1);
			conductor.Freeze(PlayStyleChange.BeatLoopOnly);
			scrExecuteOnHit.Add(callTextHit3, HitType.Hit);
			break;
		case 6:
			game.OnBeat(1);
			conductor.Freeze(PlayStyleChange.BeatLoopOnly);
			scrExecuteOnHit.Add(callTextHit4, HitType.Hit);
			break;
		case 7:
			game.OnBeat(1);
			game.nurseCount = false;
			conductor.Freeze(PlayStyleChange.BeatLoopOnly);
			// Drops the earlier bars' hooks so only `callTextHit5` answers this hit.
			scrExecuteOnHit.Clear();
			scrExecuteOnHit.Add(callTextHit5, HitType.Hit);
			break;
		case 8:
			game.OffBeat(1);
			game.DeleteRow(1);
			// Fade starts on beat 0 of bar 8 and lasts half a second; the level change follows on
			// beat 1.
			scrExecuteOnCertainBeat.Add(delegate
			{
				RDClass.Vfx.FadeOut(0.5f);
				FadeOutMusic(0.5f);
			}, 0f);
			scrExecuteOnCertainBeat.Add(delegate
			{
				scnBase.GoToLevelWithEnum(levelToSkipTo);
			}, 1f);
			break;
		}
	}

	public override void actions()
	{
		pressCount = 0;
		// The nurse line plays in bar 3 only if no every-beat shout has fired yet.
		if (conductor.barNumber == 3 && shoutCount == 0)
		{
			ink.Run("expoTwoPlayer01Nurse", null, inkParams);
		}
	}
}
