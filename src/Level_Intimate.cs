/*
 * Runs this level bar by bar. LoadBigAssets builds the scrolling sky, city, couple and shadow
 * layers, hides them, centres the ward scene and loads the dialogue. preactions and actions then
 * switch on conductor.barNumber to start the music, set up the rain filter, swap row players, run
 * dialogue and reveal the skyline at bar 15. From bar 27, GetRankFromMistakes chooses between two
 * endings: a passing run plays the rising final animation and steps the rank screen at bars 30–32.
 * A failing run steps it at bars 27, 38 and 39.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RDTools;
using UnityEngine;

public class Level_Intimate : LevelBase
{
	/// <summary>
	/// All five layers, hidden together at load and revealed together by
	/// TransitionToSkylineBackground.
	/// </summary>
	private Background[] skyBackgrounds;
	private Background sky;
	private Background cityFront;
	private Background cityBack;
	private Background couple;
	private Background shadow;
	private CameraFilterPack_Atmosphere_Rain_Pro rainPro;
	private RDBoyWard boyWard;

	private string dialogueName = "diaIntimate";

	public Level_Intimate(RDLevelEditor.RDLevelData data) : base(data)
	{
	}

	public override void Init()
	{
		heartExplodeType = HeartExplodeType.GatherAndCeil;
		songsUsed = new[] {"sndIntimateExtended"};
		heartExplodeMultiplier = 0.5f;
		hideHandsAfterStart = true;
	}

	public override System.Collections.IEnumerator LoadBigAssets()
	{
		sky = RDClass.Vfx.AddBg("Intimate_SkySS", gc.intimate_skyScrollX, 0);
		cityBack = RDClass.Vfx.AddBg("Intimate_CityBackSS", gc.intimate_cityBackScrollX, 0);
		cityBack.SetTileType(TileType.Horizontal);
		cityFront = RDClass.Vfx.AddBg("Intimate_CityFrontSS", gc.intimate_cityFrontScrollX, 0);
		cityFront.SetTileType(TileType.Horizontal);
		couple = RDClass.Vfx.AddBgSingle("Intimate_CoupleSS", new[] {0, 1}, 1.5f);
		shadow = RDClass.Vfx.AddBgSingle("Intimate_Lighting_ShadowSS", 0);
		// The shadow stays invisible until the delayed call in PlayFinalAnimation tweens its
		// colour to white.
		shadow.SetAlpha(0f);

		skyBackgrounds = new[] {sky, cityBack, cityFront, couple, shadow};
		foreach (var background in skyBackgrounds)
		{
			background.visible = false;
		}

		boyWard = LoadLevelAsset<RDBoyWard>();
		// Places the ward scene at half the screen width and half the screen height.
		RDUtils.LocalMoveXY(boyWard.transform, RDClass.Vfx.RDWidth / 2f, RDClass.Vfx.RDHeight / 2f);

		ink.Load(dialogueName);
		yield return null;
	}

	private System.Collections.IEnumerator PlayFinalAnimation()
	{
		// Stops horizontal scrolling so the layers only move vertically during the final slide.
		cityBack.velocity = Vector2.zero;
		cityFront.velocity = Vector2.zero;
		sky.velocity = Vector2.zero;
		
		yield return new WaitForSeconds(0.5f);

		game.handControllerOnTop.Show(false, false, false, false);
		// The slide lasts sixteen crotchets, so its length follows the tempo set at bar 1.
		float moveDuration = conductor.crotchet * 16f;
		// Couple target relative to screen centre; with a height of 200 this gives 132 - 100 = 32.
		float finalHeight = 132f - (RDClass.Vfx.RDHeight / 2f);
		cityBack.transform.DOLocalMoveY(28, moveDuration);
		cityFront.transform.DOLocalMoveY(35, moveDuration);
		const Ease couplease = Ease.OutQuart;
		couple.transform.DOLocalMoveY(finalHeight, moveDuration).SetEase(couplease);
		// Uses the same ease as the couple and sits 10 units lower, so the shadow tracks beneath
		// it.
		shadow.transform.DOLocalMoveY(finalHeight - 10, moveDuration).SetEase(couplease);
		// Partway through the slide, the shadow switches to its own shader data with
		// SrcAlpha/DstAlpha blending, then fades in over 2 seconds.
		DOVirtual.DelayedCall(moveDuration / gc.intimate_shadowDelayDenominator, () =>
		{
			shadow.shaderDataSource = shadow;
			shadow.shaderData.blendFirst = UnityEngine.Rendering.BlendMode.SrcAlpha;
			shadow.shaderData.blendSecond = UnityEngine.Rendering.BlendMode.DstAlpha;
			shadow.shaderData.opacity = 1.49f;
			shadow.tiledSprite.DOColor(Color.white, 2f);
		});
	}

	public override void preactions()
	{
		switch (conductor.barNumber)
		{
			case 1:
			{
				// In debug mode, pressing 1 replays the final animation; the hook is registered
				// once, at bar 1.
				if (debugSettings.Debug)
				{
					scrExecuteOnUpdate.Add(() =>
					{
						if (Input.GetKeyDown(KeyCode.Alpha1))
						{
							game.StartCoroutine(PlayFinalAnimation());
						}
					});
				}
				
				conductor.SetBPM(90, true);
				PlayMusic(songsUsed[0]);
				RDClass.Vfx.BgColor(RDPresetColors.Black);
				// The rain filter is attached here but stays off until the transition enables it,
				// which relies on this bar having run.
				rainPro = tkCam.GetOrAddComponent<CameraFilterPack_Atmosphere_Rain_Pro>();
				rainPro.enabled = false;
				rainPro.Fade = 0.74f;
				rainPro.Intensity = 0.37f;
				rainPro.DirectionX = -0.207f;
				rainPro.Size = 1.66f;
				rainPro.Speed = 0.323f;
				rainPro.Distortion = 0.105f;
				
				// The row offset lasts until the transition moves the container back to 0,0.
				RDUtils.LocalMoveXY(room0.rowContainer, 25f, -37f);
				if(GC.twoPlayerMode)
				{
					// In two-player mode, row 1's marker leaves the corner until the transition
					// puts it back.
					game.rows[1].ent.SetRowMarkerCorner(false);
				}

				RDClass.Vfx.SetSpriteMode(SpriteMode.Glow, Color.black.WithAlpha(0.3f));
				if (!GC.twoPlayerMode)
				{
					SetHandToPaige(4);
				}

				couple.visible = true;
				shadow.visible = true;
				
				// Couple and shadow are visible but pushed 300 units down; PlayFinalAnimation
				// lifts them to finalHeight.
				RDUtils.TranslateY(couple.transform, -300f);
				RDUtils.TranslateY(shadow.transform, -300f);
				
				break;
			}
			case 3:
				game.rows[1].ent.character.PlayExpression("neutral");
				game.gameState = GameState.Handmode;
				game.RepositionRowsAndStrips();
				break;
			case 15:
				// Bars 15 and 16 change the row players and double the bar length to 8 crotchets.
				game.ChangeRowPlayers(false, new RDPlayer[1], true);
				conductor.crotchetsPerBar = 8;
				break;
			case 16:
			{
				// Row 2's CPU character is set before the player change so the CPU slot plays as
				// Paige.
				rows[2].cpuCharacter = Character.Paige;
				game.ChangeRowPlayers(true, new[] {RDPlayer.P1, RDPlayer.CPU}, 7f);
				conductor.crotchetsPerBar = 8;
				break;
			}
			case 27:
				// Ends play: rows 1 and 2 are removed and the bar returns to 4 crotchets.
				RDClass.Vfx.BgColor(Color.black);
				game.DeleteRow(1);
				game.DeleteRow(2);
				conductor.crotchetsPerBar = 4;
				break;
		}

		
		int barNumber = conductor.barNumber;
		if(barNumber >= 27)
		{
			// Rechecked every bar from 27 on. Passing plays the final animation and advances the
			// rank screen three times from bar 30. Failing advances it once at once and twice more
			// at bars 38–39.
			if (GetRankFromMistakes().passed)
			{
				if (barNumber == 27)
				{
					game.StartCoroutine(PlayFinalAnimation());
				}
			
				if (barNumber == 30)
					rankscreen.AdvanceGameover();
				if (barNumber == 31)
					rankscreen.AdvanceGameover();
				if (barNumber == 32)
				{
					rankscreen.AdvanceGameover();
					return;
				}
			}
			else
			{
				if (barNumber == 27)
					rankscreen.AdvanceGameover();
				if (barNumber == 38)
					rankscreen.AdvanceGameover();
				if (barNumber == 39)
					rankscreen.AdvanceGameover();
			}
		}
	}

	public void TransitionToSkylineBackground()
	{
		// Reverse flash at beat 4; at beat 6 a flash covers the swap from the ward scene to the
		// rainy skyline.
		scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ReverseFlash(conductor.crotchet * 2, 0), 4);

		scrExecuteOnCertainBeat.Add(() =>
		{
			RDClass.Vfx.Flash(0);
			rainPro.enabled = true;
			RDUtils.LocalMoveXY(room0.rowContainer, 0f, 0f);
			boyWard.gameObject.SetActive(false);
			
			foreach (var background in skyBackgrounds)
			{
				background.visible = true;
			}
			
			if(GC.twoPlayerMode)
			{
				game.rows[1].ent.SetRowMarkerCorner(true);
			}
		}, 6f);
	}

	public override void actions()
	{
		switch (conductor.barNumber)
		{
			case 1:
				game.gameState = GameState.Cutscene;
				game.rows[1].ent.character.PlayExpression("barely");
				game.handControllerOnTop.SetHandsInFront(false);
				// The intro dialogue starts on beat 1; its callback returns control to Handmode.
				scrExecuteOnCertainBeat.Add(() => ink.Run("Intro", () => game.gameState = GameState.Handmode), 1f);
				break;
			case 14:
				boyWard.GirlRun();
				// At beat 6 the interruption dialogue runs, with a two-player variant. When it
				// ends, Handmode resumes and both hands are repositioned.
				scrExecuteOnCertainBeat.Add(() =>
				{
					game.gameState = GameState.HandmodePreCutscene;
					game.rows[1].ent.character.PlayExpression("surprised");
					RDClass.Vfx.ShoutEffect();

					string dialogue = GC.twoPlayerMode ? "Interruption1_TwoPlayer" : "Interruption1";
					ink.Run(dialogue, () =>
					{
						game.gameState = GameState.Handmode;
						game.handControllerOnTop.UpdateHandsPositions(HandUpdateType.BothHands);
					});
				}, 6f);
				break;
			case 15:
				TransitionToSkylineBackground();
				break;
			case 26:
			{
				// Only when mistakes are at least two below rankLowerBounds[3] (for example 8 or
				// fewer if that bound is 10) do both rows get these beat skips.
				if (game.mistakesManager.mistakes <= rankLowerBounds[3] - 2)
				{
					rows[1].SetBeatSkipsLegacy("------", 5);
					rows[2].SetBeatSkipsLegacy("------", 5);
				}

				break;
			}
		}
	}
}
