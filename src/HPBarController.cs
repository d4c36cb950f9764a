/*
 * Runs the strip of health bars for the boss and the players. It totals each player's misses from
 * the game's rows, sends those totals to the player bars and reads their health aloud. Setup gives
 * each bar its colour and narration key. RefreshBars reads CrackCounterP1 and CrackCounterP2 and
 * then calls NarrateHealth. NarrateHealth speaks only while the visible flag that Show sets is
 * true.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RDLevelEditor;

public class HPBarController : RDBase
{
	public void Setup()
	{
		bossHP.color = gc.bossHPBarColor.WithAlpha(1f);
		bossHP.narrationKey = "bossHealth";
		player1HP.color = gc.player1HPBarColor.WithAlpha(1f);
		player1HP.narrationKey = GC.twoPlayerMode ? "patient1Health" : "patientHealth";
		player2HP.color = gc.player2HPBarColor.WithAlpha(1f);
		player2HP.narrationKey = "patient2Health";
		showingVirus = true;
	}

	public void ShowVirus(bool show)
	{
		bossHP.canvasGroup.alpha = show ? 1f : 0f;
		showingVirus = show;
	}

	/// <summary>
	/// Adds up rowMisses over every row that has an entity and is assigned to player 1. The
	/// multiplayer or singleplayer assignment is read depending on twoPlayerMode, and rows with no
	/// entity count nothing.
	/// </summary>
	public float CrackCounterP1
	{
		get
		{
			float num = 0f;
			foreach (Row row in game.rows)
			{
				if (row.ent)
				{
					if ((GC.twoPlayerMode ? row.multiplayer : row.singleplayer) == RDPlayer.P1)
					{
						num += (float)row.ent.rowMisses;
					}
				}
			}
			return num;
		}
	}

	public float CrackCounterP2
	{
		get
		{
			float num = 0f;
			foreach (Row row in game.rows)
			{
				if (row.ent)
				{
					if ((GC.twoPlayerMode ? row.multiplayer : row.singleplayer) == RDPlayer.P2)
					{
						num += (float)row.ent.rowMisses;
					}
				}
			}
			return num;
		}
	}

	public void RefreshBars(bool playRecoverySound = true)
	{
		if (!game.currentLevel.shouldMakeHealthBar)
		{
			return;
		}
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		float missesToCrackHeart = game.currentLevel.missesToCrackHeart;
		float crackCounterP = this.CrackCounterP1;
		float crackCounterP2 = this.CrackCounterP2;
		// Player 2 is refreshed only in two-player mode with the P2 bar not suppressed. Otherwise
		// player 1 rows are picked by their singleplayer assignment.
		bool flag = GC.twoPlayerMode && !noP2BossBar;
		foreach (Row row in game.rows)
		{
			RDPlayer rdplayer = flag ? row.multiplayer : row.singleplayer;
			if (row.ent && rdplayer == RDPlayer.P1)
			{
				// The first player 1 row with an entity decides the update and ends the loop. An
				// unchanged total skips the redraw and narration unless the bar uses mistakes.
				if (!player1HP.useMistakes && player1HP.damageDealt == crackCounterP)
				{
					break;
				}
				player1HP.maxHP = missesToCrackHeart;
				player1HP.damageDealt = crackCounterP;
				player1HP.UpdateBar(false);
				NarrateHealth(player1HP);
				break;
			}
		}
		if (!flag)
		{
			return;
		}
		foreach (Row row2 in game.rows)
		{
			RDPlayer rdplayer2 = GC.twoPlayerMode ? row2.multiplayer : row2.singleplayer;
			if (row2.ent && rdplayer2 == RDPlayer.P2)
			{
				if (!player2HP.useMistakes && player2HP.damageDealt == crackCounterP2)
				{
					break;
				}
				player2HP.maxHP = missesToCrackHeart;
				player2HP.damageDealt = crackCounterP2;
				player2HP.UpdateBar(false);
				NarrateHealth(player2HP);
				break;
			}
		}
	}

	public void Show(bool show, float beats = 1f)
	{
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		visible = show;
		// Example: with a crotchet of 0.5 s and 1 beat, showing fades in over about 0.167 s.
		// Hiding waits about 0.333 s and then fades out over 0.167 s, so the fade ends with the
		// 0.5 s slide.
		float num = conductor.crotchet * beats;
		// The resting Y is 0 while the boss bar shows and 11 while it is hidden. Hiding slides the
		// strip down by its own height.
		float num2 = this.showingVirus ? 0f : 11f;
		float y = show ? num2 : rectTransform.sizeDelta.y;
		DOTween.Kill(rectTransform, false);
		rectTransform.DOAnchorPosY(y, conductor.crotchet * beats, true);
		DOTween.Kill(canvasGroup, false);
		if (show)
		{
			canvasGroup.DOFade(1f, num / 3f).SetEase(Ease.OutExpo).Play<Tweener>();
		}
		else
		{
			canvasGroup.DOFade(0f, num / 3f).SetEase(Ease.OutExpo).SetDelay(num * 2f / 3f).Play<Tweener>();
		}
		player2HP.gameObject.SetActive(GC.twoPlayerMode && !noP2BossBar);
	}

	public void NarrateHealth(HPBar hpBar)
	{
		if (!game.startTheGameCalled)
		{
			return;
		}
		if (!hpBar.startCalled)
		{
			return;
		}
		if (hpBar == bossHP)
		{
			return;
		}
		if (hpBar.lastNarratedHealth == 0)
		{
			return;
		}
		if (!game.currentLevel.narrateHP)
		{
			return;
		}
		if (!visible)
		{
			return;
		}
		// The health fraction becomes a whole percentage clamped at 0, so 0.456 is spoken as 46.
		int num = Math.Max(Convert.ToInt32(hpBar.Health * 100f), 0);
		// The full localized sentence is spoken when the narrated bar changes. Repeat updates of
		// the same bar speak only the number.
		if (lastNarratedHPBar != hpBar)
		{
			Narration.Say(RDString.Get("narration.gameplay." + hpBar.narrationKey).Replace("[percentage]", num.ToString()), NarrationCategory.Notification, false, new NarrationActionName[0]);
		}
		else
		{
			Narration.Say(num.ToString(), NarrationCategory.Notification, false, new NarrationActionName[0]);
		}
		hpBar.lastNarratedHealth = num;
		lastNarratedHPBar = hpBar;
	}

	public RectTransform rectTransform;
	public CanvasGroup canvasGroup;
	public HPBar player1HP;
	public HPBar player2HP;
	public HPBar bossHP;
	public bool settingVisibilityManually;
	public bool showingVirus;
	public bool noP2BossBar;
	[NonSerialized]
	public bool visible;
	[NonSerialized]
	public HPBar lastNarratedHPBar;
}
