/*
 * Runs the hard variant of the same level, using blue-tinted sky and city layers and the girl ward
 * scene. Init picks the song from two-player mode. preactions and actions switch on
 * conductor.barNumber to set vignettes, row 1's tick and particle colour, dialogue and the bar-14
 * skyline reveal. After rows are removed at bar 27, the rank screen advances at bars 28, 29 and 30
 * whatever the score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RDTools;
using UnityEngine;

public class Level_IntimateH : LevelBase
{
	private Background[] skyBackgrounds;
	private Background sky;
	private Background cityFront;
	private Background cityBack;
	private CameraFilterPack_Atmosphere_Rain_Pro rainPro;
	private RDGirlWard girlWard;

	private string dialogueName = "diaIntimate";

	public Level_IntimateH(RDLevelEditor.RDLevelData data) : base(data)
	{
	}

	public override void Init()
	{
		heartExplodeType = HeartExplodeType.GatherAndCeil;
		// The track is fixed at Init, so the two-player flag must already be set.
		songsUsed = new[] {GC.twoPlayerMode ? "sndIntimate2P" : "sndIntimate"};
		hideHandsAfterStart = true;
	}

	public override System.Collections.IEnumerator LoadBigAssets()
	{
		girlWard = LoadLevelAsset<RDGirlWard>();

		// Only these three layers exist here; they stay hidden until the transition.
		sky = RDClass.Vfx.AddBg("Intimate_SkySS_Blue/0", gc.intimate_skyScrollX, 0);
		cityBack = RDClass.Vfx.AddBg("Intimate_CityBackSS_Blue/0", gc.intimate_cityBackScrollX, 0);
		cityBack.SetTileType(TileType.Horizontal);
		cityFront = RDClass.Vfx.AddBg("Intimate_CityFrontSS_Blue/0", gc.intimate_cityFrontScrollX, 0);
		cityFront.SetTileType(TileType.Horizontal);

		skyBackgrounds = new[] {sky, cityBack, cityFront};
		foreach (var background in skyBackgrounds)
		{
			background.visible = false;
		}

		ink.Load(dialogueName);
		yield return null;
	}

	public override void preactions()
	{
		switch (conductor.barNumber)
		{
			case 1:
				conductor.SetBPM(90, true);
				PlayMusic(songsUsed[0]);
				RDClass.Vfx.BgColor(RDPresetColors.Black);
				room0.SetVignette(true);
				room1.SetVignette(true);
				rainPro = tkCam.GetOrAddComponent<CameraFilterPack_Atmosphere_Rain_Pro>();
				// Created disabled; TransitionToSkylineBackground turns it on, so it depends on
				// bar 1 having run.
				rainPro.enabled = false;

				Row rowsOneData = rows[1];
				// Row 1 gets a 0.5 tick and its particle start colour comes from the hex value.
				rowsOneData.tick = 0.5f;
				ParticleSystem.MainModule mainParticle = rowsOneData.ent.playerParticle.main;
				mainParticle.startColor = RXUtils.HexToColor("E382FFE3");
				
				RDUtils.LocalMoveXY(room0.rowContainer, 25f, -37f);
				RDUtils.LocalMoveXY(room1.rowContainer, 25f, -37f);
				
				if(GC.twoPlayerMode)
				{
					rowsOneData.ent.SetRowMarkerCorner(false);
					// Rows 1 and 3 leave the marker corner, but the transition only restores row
					// 1.
					game.rows[3].ent.SetRowMarkerCorner(false);
				}

				RDClass.Vfx.SetSpriteMode(SpriteMode.Glow, Color.black.WithAlpha(0.2f));

				break;
			case 3:
				game.rows[1].ent.character.PlayExpression("neutral");
				game.gameState = GameState.Handmode;
				game.handControllerOnTop.SetHandsInFront(false);
				break;
			case 27:
				RDClass.Vfx.BgColor(Color.black);
				game.DeleteRow(1);
				game.DeleteRow(2);
				conductor.crotchetsPerBar = 4;
				break;
			case 28:
				rankscreen.AdvanceGameover();
				break;
			case 29:
				rankscreen.AdvanceGameover();
				break;
			case 30:
				rankscreen.AdvanceGameover();
				break;
		}
	}

	public override void actions()
	{
		switch (conductor.barNumber)
		{
			case 1:
				game.gameState = GameState.Cutscene;
				game.rows[1].ent.character.PlayExpression("barely");
				scrExecuteOnCertainBeat.Add(() => ink.Run("IntroHard", () => game.gameState = GameState.Handmode), 1f);
				break;
			case 14:
				girlWard.BoyRun();
				scrExecuteOnCertainBeat.Add(() =>
				{
					// The interruption dialogue has no completion callback; Handmode returns only
					// through bar 16's actions.
					game.gameState = GameState.Cutscene;

					RDClass.Vfx.ShoutEffect();
					ink.Run("InterruptionHard1");
				}, 6f);
				// Scheduled in the same bar, so the skyline flash lands on beat 6, when the
				// interruption starts.
				TransitionToSkylineBackground();
				break;
			case 16:
				game.gameState = GameState.Handmode;
				break;
			case 26:
			{
				// Same rule as the easy level: both rows get beat skips only with at least two
				// mistakes to spare below rankLowerBounds[3].
				if (game.mistakesManager.mistakes <= rankLowerBounds[3] - 2)
				{
					rows[1].SetBeatSkipsLegacy("------", 5);
					rows[2].SetBeatSkipsLegacy("------", 5);
				}

				break;
			}
		}
	}
	
	public void TransitionToSkylineBackground()
	{
		scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ReverseFlash(conductor.crotchet * 2, -1), 4);

		scrExecuteOnCertainBeat.Add(() =>
		{
			RDClass.Vfx.Flash(-1);
			rainPro.enabled = true;
			// Only room0's container returns to 0,0; room1 keeps its bar-1 offset.
			RDUtils.LocalMoveXY(room0.rowContainer, 0f, 0f);
			girlWard.gameObject.SetActive(false);

			foreach (var background in skyBackgrounds)
			{
				background.visible = true;
			}

			if (GC.twoPlayerMode)
			{
				game.rows[1].ent.SetRowMarkerCorner(true);
			}
		}, 6f);
	}
}
