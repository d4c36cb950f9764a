/*
 * Runs a boss level in stages. During bars 28 to 38, a coffee-stacking minigame throws a cup onto
 * a stack for each hit, and a miss collapses the stack. Bars 65 to 71 put rooms 0 and 1 in
 * window-peek mode. Mistakes are counted against a heart threshold taken from the rank bounds, and
 * crossing it fails the boss by a real or a scripted fake path. The missedOnce flag follows any
 * slip or checkpoint skip and decides whether the pass is saved as perfect. Level events drive the
 * stage through the public methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;

public class Level_Montage : LevelBase
{
	public Level_Montage(RDLevelData data) : base(data)
	{
	}

	/// <summary>
	/// Positions are stored in cup order, so index i restores cups[i] after a throw or a collapse.
	/// </summary>
	private static Vector2[] GetCupPositions(tk2dSprite[] cups)
	{
		Vector2[] array = new Vector2[cups.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = cups[i].transform.localPosition;
		}
		return array;
	}

	/// <summary>
	/// Setting this reapplies the character animations at once, using the current stacking state.
	/// </summary>
	public int tiredness
	{
		get
		{
			return this._tiredness;
		}
		set
		{
			this._tiredness = value;
			this.SetExpressions(this.startedStack);
		}
	}

	public override void Init()
	{
		// Checkpoints are at bars 168 and 71, and a slash skip jumps to bar 168.
		base.checkpointBarsDesc = new int[]
		{
			168,
			71
		};
		this.game.barToSkipToOnSlash = 168;
		scnGame.pauseBlocked = false;
	}

	public override void OnMistake(RowEntity ent = null)
	{
		// While b9 is false, any mistake marks the run as not flawless.
		if (!this.b9)
		{
			this.missedOnce = true;
		}
		// Failure comes only once numMistakes goes above the threshold. For example, with a
		// threshold of 3, the count of 4 fails the boss.
		if (this.numMistakes > this.missesToCrackHeart)
		{
			this.FailBoss(false);
		}
		else
		{
			this.UpdateAllHearts();
		}
	}

	public override void Update()
	{
		// The flag is reset only inside the same bar window that OnHit checks, which limits throws
		// to one per frame.
		if (this.conductor.barNumber < 28 || this.conductor.barNumber > 38)
		{
			return;
		}
		this.playedHitActionThisFrame = false;
	}

	public override IEnumerator LoadBigAssets()
	{
		this.levelType = LevelType.Boss;
		this.noBossFail = true;
		this.manualHeartCrack = true;
		// This reads the saved pass state before the run, so the perfect message in
		// SetLevelAsPassed needs an earlier pass.
		this.levelWasAlreadyPassed = Persistence.GetLevelRank(Level.Montage, false, -1).passed;
		this.samuraiWard = this.LoadLevelAsset<RDSamuraiWard>();
		this.samuraiWard.transform.localPosition = new Vector3(176f, 99f, 0f);
		this.bossText = this.LoadLevelAsset<RDBossStageText>();
		this.bossText.transform.localPosition = new Vector3(RDClass.Vfx.RDWidth * 0.5f, RDClass.Vfx.RDHeight * 0.5f, 20f);
		yield return null;
		yield break;
	}

	public override void actions()
	{
		if (this.conductor.barNumber == 28)
		{
			// The coffee shop, row 7 and cup positions are cached at bar 28, and StartStack,
			// ThrowCoffee and SetExpressions all depend on them.
			this.coffeeShop = this.game.rooms[2].coffeeShop.GetComponent<RDCoffeeShop>();
			this.coffeeShopOneshotRow = this.game.rows[7].ent;
			this.cupPos_4 = Level_Montage.GetCupPositions(this.coffeeShop.cups_4);
			this.cupPos_20 = Level_Montage.GetCupPositions(this.coffeeShop.cups_20);
			return;
		}
		if (this.conductor.barNumber == 65)
		{
			// Each room peeks through a different window index until bar 71 turns peek mode off.
			this.game.rooms[0].peekWindowMode = true;
			this.game.rooms[0].windowPeekIndex = 0;
			this.game.rooms[1].peekWindowMode = true;
			this.game.rooms[1].windowPeekIndex = 1;
			return;
		}
		if (this.conductor.barNumber == 71)
		{
			this.game.rooms[0].peekWindowMode = false;
			this.game.rooms[1].peekWindowMode = false;
		}
	}

	public override void preactions()
	{
		if (this.conductor.barNumber == 1)
		{
			scnGame.pauseBlocked = false;
			// The threshold is taken from the second rank bound, and AlmostBreakHeart works
			// relative to it.
			this.missesToCrackHeart = (float)base.rankLowerBounds[1];
			// Starting at bar 168 or later outside the editor counts as a miss, so a checkpoint
			// skip cannot earn the perfect result.
			if (this.game.barToScrubTo >= 168 && !this.editorMode)
			{
				this.missedOnce = true;
			}
		}
	}

	public override void OnHit(HitType hitType, Beat beat)
	{
		if (this.conductor.barNumber < 28 || this.conductor.barNumber > 38)
		{
			return;
		}
		if (this.playedHitActionThisFrame)
		{
			return;
		}
		this.playedHitActionThisFrame = true;
		// Any hit type other than None is treated as a miss, which means a lower arc and a
		// collapse.
		bool miss = hitType != HitType.None;
		this.ThrowCoffee(miss);
	}

	public void OpenSamuraiDoors()
	{
		this.game.StartCoroutine(this.samuraiWard.OpenDoors(true, false, true));
	}

	public void ShowSamuraiLanterns()
	{
		this.samuraiWard.ShowLanterns();
	}

	public void ShowSamuraiWard(bool active)
	{
		this.samuraiWard.gameObject.SetActive(active);
	}

	/// <summary>
	/// The previous stack's tweens are finished and its cups hidden first. Only 4 or 20 choose a
	/// new cup set; any other value keeps the current one. currentCup is reset only by EndStack, so
	/// EndStack must run between stacks.
	/// </summary>
	public void StartStack(int newStack = -1)
	{
		this.missedStack = false;
		this.FastBeatTrigger(true);
		if (this.currentStack != null)
		{
			foreach (tk2dSprite tk2dSprite in this.currentStack)
			{
				tk2dSprite.DOComplete(true);
				tk2dSprite.gameObject.SetActive(false);
			}
		}
		if (newStack != -1)
		{
			if (newStack != 4)
			{
				if (newStack == 20)
				{
					this.currentStack = this.coffeeShop.cups_20;
					this.currentStackPos = this.cupPos_20;
				}
			}
			else
			{
				this.currentStack = this.coffeeShop.cups_4;
				this.currentStackPos = this.cupPos_4;
			}
		}
		this.coffeeShop.SlideCoffeeMan(true);
		this.startedStack = true;
		this.SetExpressions(true);
	}

	public void EndStack()
	{
		// The barista slides out after 0.15 s, while the stacking state ends at once.
		DOVirtual.DelayedCall(0.15f, delegate()
		{
			this.coffeeShop.SlideCoffeeMan(false);
		}, true);
		this.startedStack = false;
		this.currentCup = 0;
		this.FastBeatTrigger(false);
		this.SetExpressions(false);
	}

	private void CollapseStack()
	{
		this.missedStack = true;
		// Each cup drops to a random y from -60 to -31, spins 90 to 419 degrees, and fades over
		// 0.1 to 0.5 s. Its position, alpha and rotation are then restored and it is hidden, ready
		// for the next throw.
		for (int i = 0; i < this.currentStack.Length; i++)
		{
			tk2dSprite cup = this.currentStack[i];
			cup.DOComplete(true);
			Vector2 origPosition = this.currentStackPos[i];
			float duration = UnityEngine.Random.Range(0.1f, 0.5f);
			int endValue = UnityEngine.Random.Range(-60, -30);
			int endValue2 = UnityEngine.Random.Range(90, 420);
			cup.transform.DOLocalJump(origPosition.WithY((float)endValue), 10f, 1, duration, false).SetEase(Ease.Linear);
			cup.transform.DORotate(new Vector3(0f, 0f, (float)endValue2), duration, RotateMode.Fast).SetEase(Ease.Linear);
			ShortcutExtensionsTk2d.DOFade(cup, 0f, duration).SetEase(Ease.Linear).OnComplete(delegate()
			{
				RDUtils.LocalMoveY(cup.transform, origPosition.y);
				cup.color = cup.color.WithAlpha(1f);
				cup.Rotate2D(0f, false);
				cup.gameObject.SetActive(false);
			});
			this.coffeeShop.coffeeMan.Play("Coffeeman_miss", true);
		}
	}

	private void ThrowCoffee(bool miss)
	{
		if (!this.startedStack)
		{
			return;
		}
		if (this.currentStack == null)
		{
			// If StartStack chose no set, the 4-cup stack is the default.
			this.currentStack = this.coffeeShop.cups_4;
			this.currentStackPos = this.cupPos_4;
		}
		// Once every cup has been thrown, further hits do nothing.
		if (this.currentCup >= this.currentStack.Length)
		{
			return;
		}
		tk2dSprite cup = this.currentStack[this.currentCup];
		Vector2 origPosition = this.currentStackPos[this.currentCup];
		Vector2 baristaPosition = new Vector2(15f, 16f);
		float height = miss ? 30f : 60f;
		// Tagged ThrowCoffee events run only until the stack has collapsed.
		if (!this.missedStack)
		{
			base.RunEventsWithTag("ThrowCoffee", -1f, false, false, TaggedEventType.All, false);
		}
		// After 1/6 s, the cup appears at the barista at (15, 16) and arcs to its slot over 0.5 s
		// while turning 720 degrees. A miss flies at height 30 instead of 60, and the collapse
		// starts 0.5 s later, when the cup lands.
		DOVirtual.DelayedCall(0.16666667f, delegate
		{
			cup.gameObject.SetActive(true);
			cup.transform.localPosition = baristaPosition;
			cup.transform.DOLocalJump(origPosition, height, 1, 0.5f, false).SetEase(Ease.Linear).OnComplete(delegate
			{
				cup.transform.DOShakePosition(0.2f, 1f, 10, 90f, true, true);
			});
			cup.Rotate2D(0f, false);
			cup.transform.DORotate(new Vector3(0f, 0f, 720f), 0.5f, RotateMode.FastBeyond360).SetEase(Ease.InOutCubic);
			if (miss)
			{
				this.startedStack = false;
				DOVirtual.DelayedCall(0.5f, delegate()
				{
					this.CollapseStack();
				}, true);
				this.SetExpressions(false);
			}
		}, true);
		// The counter advances at once rather than in the delayed call, so fast hits each claim
		// the next cup.
		this.currentCup++;
	}

	private void SetExpressions(bool stacking)
	{
		// A tiredness of 0 adds no suffix, 1 gives "Tired" and any other value gives "VeryTired".
		// For example, 2 while stacking gives "throwVeryTired" and "neutralVeryTired".
		string text = (this.tiredness != 0) ? ((this.tiredness != 1) ? "VeryTired" : "Tired") : "";
		string neutralAnimName = "neutral" + text;
		string happyAnimName = stacking ? ("throw" + text) : neutralAnimName;
		// Happy animations are turned off outside a stack, and miss animations are turned off
		// whenever tiredness is not 0.
		this.coffeeShopOneshotRow.character.noHappy = !stacking;
		this.coffeeShopOneshotRow.character.noMiss = (this.tiredness != 0);
		this.coffeeShopOneshotRow.character.neutralAnimName = neutralAnimName;
		this.coffeeShopOneshotRow.character.happyAnimName = happyAnimName;
	}

	public void SetWaveSize(float width, float height)
	{
		this.coffeeShopOneshotRow.oneshotRowController.waveHeightMultiplier = height;
		this.coffeeShopOneshotRow.oneshotRowController.waveWidthMultiplier = width;
	}

	public void FastBeatTrigger(bool isFast)
	{
		// Fast mode shrinks row 7's wave to 0.75 and sets its oneshot type to "Spring"; the normal
		// mode restores 1 and "BoomAndRush".
		if (isFast)
		{
			this.SetWaveSize(0.75f, 0.75f);
			this.SetOneshotType(7, "Spring");
		}
		else
		{
			this.SetWaveSize(1f, 1f);
			this.SetOneshotType(7, "BoomAndRush");
		}
	}

	public void ShowBossText()
	{
		// While scrubbing, the boss text is hidden rather than played.
		if (!this.conductor.isScrubbing)
		{
			this.bossText.gameObject.SetActive(true);
			this.bossText.SetColor(Color.white);
			this.bossText.Play(1f, 1f, 1f);
		}
		else
		{
			this.bossText.gameObject.SetActive(false);
		}
	}

	public void CalibratePeek(int roomID, int windowID)
	{
		this.game.rooms[roomID].ManualCalibratePeek(this.game.windowChoreographer.dancers[windowID].window.GetCenter());
	}

	public void SetLevelAsPassed()
	{
		this.game.rankscreen.SaveCurrentBossLevelAsPassed(!this.missedOnce);
		// The perfect status appears only with an earlier pass, no misses, and
		// GetPassedLevelWithoutCheckpoints returning false.
		if (this.levelWasAlreadyPassed && !this.missedOnce && !this.game.GetPassedLevelWithoutCheckpoints())
		{
			this.game.statusText.SetStatusText(RDString.Get("rankscreen.bossPerfectCaps"), null, 4f, true, false);
		}
	}

	public void PrepNextLevel()
	{
		Persistence.SetLastPlayedLevel(Level.Montage2);
	}

	public void AlmostBreakHeart(int row)
	{
		// The row is set to one mistake below the heart threshold.
		this.SetHeartMistakes(row, this.missesToCrackHeart - 1f);
	}

	public void FailBoss(bool survivedSomehow)
	{
		this.game.FailLevelLite();
		// With b9 set, the survivedSomehow value is kept in b2 and tagged FakeFailLevel events
		// run. Outside the editor, pausing is also blocked if the level was never passed.
		// Otherwise a death is recorded and FailLevel runs.
		if (this.b9)
		{
			this.b2 = survivedSomehow;
			base.RunEventsWithTag("FakeFailLevel", -1f, false, false, TaggedEventType.All, false);
			if (!this.game.editorMode && !this.levelWasAlreadyPassed)
			{
				scnGame.pauseBlocked = true;
				return;
			}
		}
		else
		{
			this.game.AddLevelDeath();
			base.RunEventsWithTag("FailLevel", -1f, false, false, TaggedEventType.All, false);
		}
	}

	public void RunGameOverDialogue()
	{
		// The summary bar has id -1 and five entries of 1, and the bar list passed with it is
		// empty.
		GameOverBarInfo summaryExceptionBar = new GameOverBarInfo(-1, new int[]
		{
			1,
			1,
			1,
			1,
			1
		});
		List<GameOverBarInfo> list = new List<GameOverBarInfo>();
		this.PlayGameOverDialogue(list, summaryExceptionBar, "GameOver_Montage");
	}

	private RDSamuraiWard samuraiWard;

	/// <summary>
	/// Any mistake while b9 is false sets this, as does starting from bar 168 or later outside the
	/// editor; it blocks a perfect save.
	/// </summary>
	private bool missedOnce;

	private bool levelWasAlreadyPassed;

	private RDCoffeeShop coffeeShop;

	private RowEntity coffeeShopOneshotRow;

	private tk2dSprite[] currentStack;

	private Vector2[] currentStackPos;

	private bool startedStack;

	private bool missedStack;

	/// <summary>
	/// Index of the next cup to throw in currentStack.
	/// </summary>
	private int currentCup;

	private Vector2[] cupPos_4;

	private Vector2[] cupPos_20;

	private int _tiredness;

	/// <summary>
	/// This flag keeps simultaneous hits within one frame to a single coffee throw.
	/// </summary>
	private bool playedHitActionThisFrame;

	private RDBossStageText bossText;
}
