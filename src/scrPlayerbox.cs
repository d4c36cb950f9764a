/*
 * Handles the player's hit box on one row. It takes a key press from a human or the CPU, matches
 * the press to pending beats, grades the timing, and drives sound, damage, scoring, tagged level
 * events and the box's place on the hit line. SpaceBarEvent chooses the beats and calls Pulse for
 * each one it matches. Pulse grades the press, and a perfect held clap starts a hold by storing it
 * in currentHoldBeat. Update then advances the hold each frame, and SpaceBarReleased grades the
 * release through releaseOffsetType and clears currentHoldBeat. Setup hooks onAnimEnd, which hides
 * or flattens the box after certain clips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using RDTools;
using UnityEngine;
using Path = DG.Tweening.Plugins.Core.PathCore.Path;
using RDLevelEditor;


public class scrPlayerbox : Entity
{
	/// <summary>
	/// Proxies the shader's border color; UpdateHold blends it toward pulseGlowOnFilledHoldBar as a
	/// hold fills, and a release puts lastGlowColor back.
	/// </summary>
	private Color glowColor
	{
		get
		{
			return this.shaderData.borderColor;
		}
		set
		{
			this.shaderData.borderColor = value;
		}
	}

	/// <summary>
	/// Re-read from the row on every access, so grading follows a player change on the row
	/// mid-level.
	/// </summary>
	private RDPlayer player { get => ent.row.GetCurrentPlayer(); }

	private Color pulseGlowOnFilledHoldBar = new Color(1f, 0f, 59f / 63f, 1f);

	public int rowID;

	public RowEntity ent;

	public bool doingEntranceAnimation;

	/// <summary>
	/// Non-null only while a perfectly hit held clap is being held; it is tested as a boolean
	/// throughout, and while set, new presses neither pulse nor create 8th beats.
	/// </summary>
	public Beat currentHoldBeat;

	/// <summary>
	/// ReleaseEffect sets this and a new hold clears it; it stops the hold growth tween and keeps
	/// UpdateHold's end-of-hold branch from firing again.
	/// </summary>
	private bool beatReleased;

	[NonSerialized]
	public Color lastGlowColor = Color.clear;

	[NonSerialized]
	public float defaultPosX = 0f;

	/// <summary>
	/// When set, human releases are ignored and UpdateHold releases the hold itself at releaseTime
	/// as a CPU release.
	/// </summary>
	public bool holdAssist;

	/// <summary>
	/// Makes releaseOffsetType grade the real release time even under CPU control, Auto or defib
	/// mode 0.
	/// </summary>
	public bool forceTrueOffset;

	public float hitLineLength = 6f;

	/// <summary>
	/// Zero makes CPU presses count as perfect, replay the character marker and create 8th beats;
	/// non-zero grades CPU presses on their real offset like human ones.
	/// </summary>
	public float clumsyCPUTiming = 0f;

	/// <summary>
	/// Runs the base setup, then routes clip completion to onAnimEnd and runs animations on tk2d's
	/// timewarped delta time.
	/// </summary>
	public void Setup(int _rowID)
	{
		Setup();
		gameObject.tag = "Playerbox";
		this.animPrefixName = "Beatbox";
		this.rowID = _rowID;
		animator.AnimationCompleted = new Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip>(onAnimEnd);
		animator.deltaTimeStyle = tk2dSpriteAnimator.DeltaTimeStyle.Timewarped;
		UpdateSpriteColor();
	}

	/// <summary>
	/// Picks the color in priority order: the CPU color, then the single-player color, then P1 or
	/// P2. The sprite's current alpha is kept so a fade in progress is not undone.
	/// </summary>
	void UpdateSpriteColor()
	{
		if (ent == null || ent.row == null)
		{
			return;
		}

		var currentPlayer = ent.row.GetCurrentPlayer();
		Color newColor;
		if (currentPlayer == RDPlayer.CPU) {
			newColor = gc.playerboxCPUColor;
		}
		else if (!GC.twoPlayerMode) {
			newColor = gc.playerboxColor;
		}
		else {
			if (currentPlayer == RDPlayer.P1) {
				newColor = gc.playerboxP1Color;
			}
			else {
				newColor = gc.playerboxP2Color;
			}
		}

		newColor = newColor.WithAlpha(sprite.color.a);

		ent.lineHitLeft.sprite.color = newColor;
		ent.lineHitRight.sprite.color = newColor;
		sprite.color = newColor;
	}

	public void SpaceBarEvent(bool CPUTriggered)
	{
		// A dead row ignores all presses, including CPU ones.
		if (ent.row.dead)
		{
			return;
		}

		// The press time is captured once so every check below grades against the same moment.
		double startPos = conductor.audioPos;
		if (CPUTriggered)
		{
			int room = ent.row.room;
			RDVfxRoom rDVfxRoom = RDBase.Vfx.rooms[room];
			game.hitStripManager.ShowHitstrip(RDPlayer.CPU, null);

			if(clumsyCPUTiming == 0) {
				SpriteAnimation _sprite = ent.characterMarkerAnimation;
				if (_sprite != null)
				{
					_sprite.Stop();
					_sprite.PlayFromFrame(1);
				}
			}
		}

		// First pass: the earliest inputTime among hittable beats of this player on any row,
		// whether or not it is within the margin yet.
		Beat bestBeat = null;
		double bestBeatTime = double.MaxValue;
		List<Beat> beats = game.beats;
		for (int i = beats.Count - 1; i >= 0; i--)
		{
			Beat beat = beats[i];
			if (beat.unhittable || beat.player != player)
			{
				continue;
			}

			if (beat.inputTime < bestBeatTime)
			{
				bestBeatTime = beat.inputTime;
				bestBeat = beat;
			}
		}

		// Example of smart judgment: beats at 10.0 and 10.3, press at 10.28, margin 0.1. The 10.0
		// beat misses, the 10.3 beat is within margin, so 10.3 becomes bestBeatTime. If the first
		// check passes, or no such later beat exists, this stays at MaxValue.
		double bestTimingForDoublesHit = double.MaxValue;
		// Smart Judgment: If you pressed in the hit margin of a beat, but that beat was the second best beat,
		// find the first beat you actually hit and hit that instead.
		bool usedDoublesSmartJudgment = false;
		if(!HitCheckBeat(scnGame.GetHitMargin(player), bestBeat, startPos) && !game.currentLevel.noSmartJudgment)
		{
			foreach (Beat beat in game.beats)
			{
				// Do a hit check per beat
				if(!beat.unhittable && beat.player == player && beat.inputTime < bestTimingForDoublesHit && beat.inputTime > bestBeatTime && hitCheckTimeWithinMargin(scnGame.GetHitMargin(player), beat.inputTime, 999))
				{
					bestTimingForDoublesHit = beat.inputTime;
				}
			}
		}

		if(bestTimingForDoublesHit != double.MaxValue)
		{
			usedDoublesSmartJudgment = true;
			bestBeatTime = bestTimingForDoublesHit;
		}

		// Second pass, over this row only: every beat that passes its hit check and lies within
		// 0.01 of bestBeatTime is pulsed, so beats at the same time on this row are all handled by
		// one press.
		for (int j = beats.Count - 1; j >= 0; j--)
		{
			// Skips indices past the end if beats got shorter through calls made in an earlier
			// iteration.
			if (j >= beats.Count)
			{
				continue;
			}

			Beat beat2 = beats[j];
			if (beat2.rowID != rowID)
			{
				continue;
			}

			// The default window (0.4, or 0.08 for bombs) is wider than the player margin, so a
			// clearly early or late press still reaches the beat and Pulse grades it as a miss. In
			// drum mode, beats still ahead use the player margin, so an early press outside it
			// does not consume them.
			float defaultMargin = (beat2.bomb ? 0.08f : 0.4f);
			if (player != RDPlayer.CPU && RDInput.emuStates[(int)player].GetKey(RDInput.PlayerEmuKey.Down))
			{
				game.spacebarOnNothing = false;
			}

			float beatMarginToUse = scnGame.GetHitMargin(player);
			float marginToHit = (scnGame.drumMode && beat2.inputTime > startPos) ? beatMarginToUse : defaultMargin;
			bool beatHit = HitCheckBeat(marginToHit, beat2, startPos);

			if (!(beatHit && Math.Abs(beat2.inputTime - bestBeatTime) < 0.01f))
			{
				continue;
			}

			game.spacebarOnNothing = false;
			double num = startPos;
			// Signed offset in seconds: negative means early, positive means late.
			float num2 = (float)(num - beat2.inputTime);
			// Some beats hand their hit to another row's playerbox, which does the grading.
			if (beat2.specialRowToTransferHitTo != -1)
			{
				game.rows[beat2.specialRowToTransferHitTo].ent.playerBox.Pulse(num2, beat2, CPUTriggered, false);
			}
			else
			{
				if (bestBeat != null)
				{
					if (!beat2.bomb)
					{
						// Only non-bomb presses inside the player's margin are logged in the
						// per-player hit-time lists.
						float num3 = Math.Abs(num2);
						if (player == RDPlayer.P2 && num3 < beatMarginToUse)
						{
							scnGame.p2HitTimes.Add(num3);
						}
						else if (player == RDPlayer.P1 && num3 < beatMarginToUse)
						{
							scnGame.p1HitTimes.Add(num3);
						}
					}
				}

				if (!currentHoldBeat)
				{
					if (beat2.playerDrives7thBeat)
					{
						beat2.playerDriven7thBeatHitTime = num;
					}
					Pulse(num2, beat2, CPUTriggered, beat2.bomb);
				}
			}
			// Humans get an 8th beat only if within margin at the press time (0.4 under Auto); CPU
			// presses get one only when clumsyCPUTiming is zero.
			if (((!CPUTriggered) ? HitCheckBeat(RDBase.debugSettings.Auto ? 0.4f : beatMarginToUse, beat2, num) : (clumsyCPUTiming == 0)) && !currentHoldBeat)
			{
				beat2.Create8thBeat();
			}
		}

		// If a Pulse above started a hold, it is recorded per human player; CPU holds are not
		// recorded.
		if (!currentHoldBeat)
		{
			return;
		}

		if (player == RDPlayer.P1 || player == RDPlayer.P2)
		{
			game.playerCaughtHoldBeat[(int)player] = currentHoldBeat;
		}

	}

	/// <summary>
	/// A positiontouse of 999 means "use the current audio position". Checks run in order: null
	/// beats fail, bombs use 0.08, strict beats use margin, lenient beats use 0.4, and lenient
	/// player-driven 7th beats pass any time after inputTime. Example: margin 0.1, inputTime 5.0,
	/// press 5.12 fails strictly but passes leniently.
	/// </summary>
	public bool HitCheckBeat(float margin, Beat beat, double positiontouse = 999)
	{
		if (positiontouse == 999)
		{
			positiontouse = conductor.audioPos;
		}
		if (beat == null)
		{
			return false;
		}

		if (beat.bomb)
		{
			return Math.Abs(positiontouse - beat.inputTime) < 0.08f;
		}
		if (beat.isLenientMargins == false)
		{
			return Math.Abs(positiontouse - beat.inputTime) < margin;
		}
		if (!beat.playerDrives7thBeat)
		{
			return Math.Abs(positiontouse - beat.inputTime) < 0.4f;
		}
		return positiontouse > beat.inputTime;
	}

	/// <summary>
	/// Same 999 sentinel as HitCheckBeat, but it checks a raw time and reads the conductor
	/// statically.
	/// </summary>
	public static bool hitCheckTimeWithinMargin(float margin, double beattime, double positiontouse = 999)
	{
		if (positiontouse == 999)
		{
			positiontouse = scrConductor.instance.audioPos;
		}
		return Math.Abs(positiontouse - beattime) < margin;
	}


	public HitType Pulse(float timeOffset, Beat beat, bool CPUTriggered = false, bool bomb = false)
	{
		// A hit reveals always-visible and only-row rows unless their entrance sequence is still
		// running.
		if(ent.appearance == RowVisibilityMode.AlwaysVisible || ent.appearance == RowVisibilityMode.OnlyRow)
		{
			if (!ent.entranceSequence.IsActive())
			{
				visible = true;
			}
		}
		bool hasHeldPulses = beat.hasHeldPulses;

		// The thresholds cascade, with each later test overriding. With margin 0.05: an offset of
		// -0.3 stays VeryEarly (-2), -0.1 gives SlightlyEarly (-1), 0.03 gives Perfect (0), 0.12
		// gives SlightlyLate (1), and 0.25 gives VeryLate (2). Auto, exact CPU, lenient beats and
		// bombs skip grading as Perfect.
		OffsetType offsetType = OffsetType.VeryEarly;
		int judgment = -2;
		if (beat.isLenientMargins == false && !bomb)
		{
			if ((!RDBase.debugSettings.Auto && !CPUTriggered) || (CPUTriggered && clumsyCPUTiming != 0))
			{
				if (timeOffset > -0.2f)
				{
					offsetType = OffsetType.SlightlyEarly;
					judgment = -1;
				}
				if (timeOffset > -scnGame.GetHitMargin(player))
				{
					offsetType = OffsetType.Perfect;
					judgment = 0;
				}
				if (timeOffset > scnGame.GetHitMargin(player))
				{
					offsetType = OffsetType.SlightlyLate;
					judgment = 1;
				}
				if (timeOffset > 0.2f)
				{
					offsetType = OffsetType.VeryLate;
					judgment = 2;
				}
			}
			else
			{
				judgment = 0;
				offsetType = OffsetType.Perfect;
			}
		}
		else
		{
			judgment = 0;
			offsetType = OffsetType.Perfect;
		}

		string animClip = "";
		string groupOverrideForPlayerNum = GetMistakeGroupPathFor2P();
		if (Mathf.Abs(judgment) == 0 && !bomb)
		{
			animClip = "happy";
			RDBase.Vfx.BeatboxPulsed(ent.hitstripCenter.position);

			if (!CPUTriggered && !beat.isHeldClap)
			{
				game.FlashBorderFeedback(true, ent.row);
			}
		}

		else if (Mathf.Abs(judgment) == 1)
		{
			animClip = "barely";
			bool vocalCoachActive = false;
			if (ent.row.isShadow && ent.row.shadowOrHostID != -1) {
				vocalCoachActive = true;
			}
			float num2 = 1f;
			float num3 = 1f;
			// Late barely-misses play their mistake sound quieter (0.8) and higher (1.25) than
			// early ones.
			if (judgment == 1)
			{
				num2 = 0.8f;
				num3 = 1.25f;
			}
			if((!vocalCoachActive || ent.row.isShadow == true || (game.rows[ent.row.shadowOrHostID]).GetCurrentPlayer() != this.player) && beat.dontPlayMistakeSound == false) { 
				scrConductor.PlayFeedback(GameSoundType.SmallMistake, num3, RDUtils.GetMixerGroup(groupOverrideForPlayerNum), num2, player);
			}
		}
		else if (Mathf.Abs(judgment) == 2)
		{
			animClip = "missed";
			bool vocalCoachActive = false;
			if (ent.row.isShadow && ent.row.shadowOrHostID != -1) {
				vocalCoachActive = true;
			}
			float num2b = 1f;
			float num3b = 1f;
			if (judgment == 2)
			{
				num2b = 0.8f;
				num3b = 1.25f;
			}
			if((!vocalCoachActive || ent.row.isShadow == true || (game.rows[ent.row.shadowOrHostID]).GetCurrentPlayer() != this.player)) {
				if(beat.dontPlayMistakeSound == false) {
					scrConductor.PlayFeedback(GameSoundType.BigMistake, num3b, RDUtils.GetMixerGroup(groupOverrideForPlayerNum), num2b, player);
				}
			}
		}
		if (LEDSign.showMarginError == true)
		{
			LEDSign.statusColor = Color.white;
			string textID = "status.tooEarlyFeedback";
			if (judgment == 0)
			{textID = "status.perfectFeedback";}
			if (judgment > 0)
			{textID = "status.tooLateFeedback";}
			game?.statusText.SetStatusText(RDString.Get(textID), null, 4);
		}

		// A bomb replaces the offset type and clip with a miss, while judgment keeps the 0 set
		// during grading.
		if (bomb)
		{
			offsetType = OffsetType.Missed;
			animClip = "missed";
			scrConductor.PlayFeedback(GameSoundType.BigMistake, 1f, RDUtils.GetMixerGroup(groupOverrideForPlayerNum), 1f, player);
		}

		// A perfect press on a beat with held pulses is only counted if the level counts held
		// presses; misses are always counted.
		if (!beat.hasHeldPulses || offsetType != OffsetType.Perfect || game.currentLevel.countHeldPresses)
		{
			game.AddHitOffset(rowID, offsetType);
		}

		// Damage, cracks and the miss border flash apply once per row per frame, so several beats
		// missed together cost one mistake. Each missed beat is still flagged deadByMistake.
		if (judgment != 0 || bomb)
		{
			if (Time.frameCount > ent.row.lastMissedFrame)
			{
				ent.row.lastMissedFrame = Time.frameCount;
				game.OnMistakeOrHeal(timeOffset, beat.weight, ent.row);
				ent.CrackAdvance(beat.weight);
				if (!CPUTriggered)
				{
					game.FlashBorderFeedback(false, ent.row);
				}

				if (bomb)
				{
					Beat.RunEventsTaggedOnMiss(rowID);
				}

				if (beat is BeatOneshot b)
				{
					b.KillSubdivBuddyWeights();
				}
			}

			beat.deadByMistake = true;
			if (beat.hasHeldPulses)
			{
				beat.dead = true;
			}
		}

		// A perfect held clap starts the hold: the hold bar and strip are shown, the beat is
		// stored, and the box is drawn just behind the hit line.
		if (beat.isHeldClap && judgment == 0)
		{
			ent.holdBar.visibleHold = (true);
			int room = ent.row.room;
			RDVfxRoom rDVfxRoom = RDBase.Vfx.rooms[room];
			RDPlayer rDPlayer3 = ent.row.GetCurrentPlayer();
			game.hitStripManager.ShowHitstrip(rDPlayer3, beat);
			currentHoldBeat = beat;
			sprite.SortingOrder = ent.lineHitLeft.sprite.SortingOrder - 1;
		}

		// Early and late share one HitType here; only the magnitude of judgment matters.
		HitType returnVal = HitType.Hit;
		if (Mathf.Abs(judgment) == 0)
		{
			returnVal = HitType.Hit;
		}
		if (Mathf.Abs(judgment) == 1)
		{
			returnVal = HitType.JustMiss;
		}
		if (Mathf.Abs(judgment) == 2)
		{
			returnVal = HitType.BigMiss;
		}

		// Unhittable beats skip expressions, on-hit handlers, tagged events and the level's hit
		// callbacks.
		if (!beat.unhittable)
		{
			if (hasHeldPulses)
			{
				// A held press shows no happy face on press; that waits for the release.
				if (animClip != "happy")
				{
					ent.ExpressionPlusFX(animClip, false);
				}
			}
			else
			{
				ent.ExpressionPlusFX(animClip, false);
			}

			foreach (scrExecuteOnHit executeOnHit in RDExecuteOn.FindAll<scrExecuteOnHit>())
			{
				// A rowID of -1 makes the handler apply to every row.
				if (executeOnHit.rowID != -1 && executeOnHit.rowID != rowID)
				{
					continue;
				}
				if (!executeOnHit.isActive)
				{
					continue;
				}

				bool shouldExecute = false;
				bool conditionsMetForOnHit = (judgment == 0 && executeOnHit.hitType == HitType.Hit);
				bool conditionsMetForEarly = (judgment < 0 && executeOnHit.hitType == HitType.EarlyOnly);
				bool conditionsMetForLate = (judgment > 0 && executeOnHit.hitType == HitType.LateOnly);
				bool conditionsMetForOnMiss1 = (Mathf.Abs(judgment) == 1 && (executeOnHit.hitType == HitType.JustMiss || executeOnHit.hitType == HitType.AnyMiss || executeOnHit.hitType == HitType.AnyMissWithinCounted));
				bool conditionsMetForOnMiss2 = (Mathf.Abs(judgment) == 2 && (executeOnHit.hitType == HitType.BigMiss || executeOnHit.hitType == HitType.AnyMiss || executeOnHit.hitType == HitType.AnyMissWithinCounted));
				if (conditionsMetForOnHit || conditionsMetForOnMiss1 || conditionsMetForOnMiss2 || conditionsMetForEarly || conditionsMetForLate)
				{
					executeOnHit.Execute(beat);
					shouldExecute = true;
				}
				// Non-persistent handlers are removed once they fire, and autodelete handlers are
				// removed on any hit, fired or not.
				if ((!executeOnHit.persistent && shouldExecute) || executeOnHit.autodelete)
				{
					executeOnHit.Remove();
				}
			}




			bool countTap = !hasHeldPulses || game.currentLevel.countHeldPresses == true;
			bool countHold = hasHeldPulses;
			LevelBase instance = game.currentLevel;
			if(instance.data != null) {
				if(Math.Abs(judgment) == 0) {
					// Tags without a "[row" marker run first as global events, then the tags
					// carrying this row's marker run.
					var relevantEvents = RDUtils.Filter(instance.taggedEvents, kvp => !kvp.Key.Contains("[row"));
					if(countTap == true) {
						instance.RunTagContainingGeneric(relevantEvents, true, "[onHit]");
					}
					if(countHold == true) {
						instance.RunTagContainingGeneric(relevantEvents, true, "[onHeldPressHit]");
					}
					if(countTap == true) {
						instance.RunTagContaining(true, "[onHit]" , "[row" + rowID.ToString() + "]");
					}
					if(countHold == true) {
						instance.RunTagContaining(true, "[onHeldPressHit]" , "[row" + rowID.ToString() + "]");
					}
				}
				else {
					var relevantEvents = RDUtils.Filter(instance.taggedEvents, kvp => !kvp.Key.Contains("[row"));
					if(countTap == true) {
						instance.RunTagContainingGeneric(relevantEvents, true, "[onMiss]");
					}
					if(countHold == true) {
						instance.RunTagContainingGeneric(relevantEvents, true, "[onHeldPressMiss]");
					}
					if(countTap == true) {
						instance.RunTagContaining(true, "[onMiss]" , "[row" + rowID.ToString() + "]");
					}
					if(countHold == true) {
						instance.RunTagContaining(true, "[onHeldPressMiss]" , "[row" + rowID.ToString() + "]");
					}
				}
			}

			if(countTap == true) {
				game.currentLevel.OnHit(returnVal, beat);
			}
			if(countHold == true) {
				game.currentLevel.OnHeldPress(returnVal, beat);
			}
		}

		// Moves the box along the hit line in proportion to the judgment, so early and late
		// presses sit on opposite sides.
		SetHorizontalPosition(judgment);
		if (hasHeldPulses && judgment == 0)
		{
			Shake((float)(currentHoldBeat.releaseTime - conductor.audioPos));
		}

		if (beat.isLastBeat && game.mistakesManager.mistakes == 0)
		{
			if (Mathf.Abs(judgment) == 0)
			{
				scrConductor.PlayImmediately("sndApplause", 1f, RDUtils.GetMixerGroup("Applause"));
			}
			else
			{
				scrConductor.PlayImmediately("sndAww", 1f, RDUtils.GetMixerGroup("Applause"));
			}
		}
		// Taps and missed holds play a die clip; onAnimEnd hides the box after pulseAndDie or
		// X_on_off. A perfect hold instead pops to full height in 0.3s, then grows to 1.2 over the
		// rest of the hold. Example: input 10.0 and release 11.0 grow over 0.7s.
		if (!hasHeldPulses || (hasHeldPulses && judgment != 0))
		{
			if (judgment != 0)
			{
				PlayAnim("pulseAndDieLong");
			}
			else
			{
				string anim = bomb ? "X_on_off" : "pulseAndDie";
				PlayAnim(anim);
			}
		}
		else
		{

			beatReleased = false;
			PlayAnim("hold");
			float PopDuration = 0.3f;
			sprite.DOScaleY(1f, PopDuration).SetEase(Ease.OutElastic).OnComplete(delegate {
				if (!beatReleased)
				{
					float num = (float)(currentHoldBeat.releaseTime - currentHoldBeat.inputTime);
					sprite.DOScaleY(1.2f, num - PopDuration).SetEase(Ease.OutQuad);
				}
			});

			game.currentLevel.lastHeldPress = offsetType;
		}
		beat.hasPulsed7thBeat = true;
		// Classic beats flatten whichever beatbox they pulsed and jump to box 7, and die now
		// unless they carry held pulses.
		if (beat is BeatClassic)
		{
			foreach (scrBeatbox beatbox in ent.classicRowController.beatboxes)
			{
				if (beatbox.theBeatThatPulsedMe == beat)
				{
					beatbox.Flatten();
				}
			}
			(beat as BeatClassic).currentBeatbox = 7;
			(beat as BeatClassic).shouldCallRefresh = true;
			if (!beat.hasHeldPulses)
			{
				beat.dead = true;
			}
		}
		else if (beat is BeatOneshot)
		{
			RDWaveManager fx = ent.oneshotRowController.waveManager;
			if (game.currentLevel.wobblyLines == true) {
				fx.PlayWobble();
			}
			else if ((beat as BeatOneshot).assignedToWave != null)
			{
				(beat as BeatOneshot).assignedToWave.Flatten();
			}
			else
			{
				Debug.LogWarning("This beat doesn't have a wave assigned to it???");
				fx.firstWave.Flatten();
			}

			if (!beat.isHeldClap)
			{
				beat.dead = true;
			}
		}

		// Human presses add one absolute mistake per player per frame, in 60ths of a second.
		// Example: 0.02s rounds to 1 and counts as 0, while 0.05s rounds to 3.
		if (!CPUTriggered && Time.frameCount != Row.lastHitFrame[(int)player])
		{
			Row.lastHitFrame[(int)player] = Time.frameCount;
			int num4 = (int)Mathf.RoundToInt(timeOffset * 60);
			if (RDBase.debugSettings.Auto || Mathf.Abs(num4) <= 1)
			{
				num4 = 0;
			}
			game.mistakesManager.AddAbsoluteMistake(player, num4);
		}
		game.mistakesManager.UpdateConsecutiveMistakes(player, offsetType);

		if(game.showMarginsNumerically && !CPUTriggered) {
			// Example: an offset of 0.0234 shows as "+23"; negative values keep their own minus
			// sign.
			int timingValue = (int)(timeOffset * 1000);
			string printed = timingValue.ToString();
			if(timingValue > 0) {
				printed = "+" + printed;
			}
			game?.statusText.SetStatusText("[ " + printed + " " + RDString.Get("editor.unit.ms") + " ]", null, 4, false, true);
			Narration.Say(printed ?? "", NarrationCategory.Notification);
		}

		return returnVal;
	}

	/// <summary>
	/// Normal hits use the full 24-unit box; UpdateSize re-applies the last offset with width 0.
	/// </summary>
	public void SetHorizontalPosition(int hitOffset) {
		SetHorizontalPositionInternal(hitOffset, 24.0f);
	}

	public void UpdateSize() {
		SetHorizontalPositionInternal(lastHitOffset, 0.0f);
	}

	int lastHitOffset;

	/// <summary>
	/// Lays out the box and the two hit-line halves; the sprites are 24 units wide at scale 1.
	/// Example with hitLineLength 6 and hitOffset 1: half width 53, full width 106, offset 18, and
	/// x = 71. The left half is 59 long, the box spans 59 to 83, and the right half is 23, so the
	/// pieces sum to 106.
	/// </summary>
	void SetHorizontalPositionInternal(int hitOffset, float playerboxWidth)
	{
		if (doingEntranceAnimation)
		{
			return;
		}
		lastHitOffset = hitOffset;

		float hitOffsetScaled = hitOffset * PlayerboxDistance;

		// On wider hit lines a displaced box moves at least 18 units. For hitLineLength 2 an
		// offset of 1 would give only 6 and is raised to 18.
		if (hitOffset != 0 && HitlineWidth > 24.0f)
		{
			float sign = Mathf.Sign(hitOffset);
			hitOffsetScaled = Mathf.Max(18f, Mathf.Abs(hitOffsetScaled)) * sign;
		}

		this.x = HalfHitlineWidth + hitOffsetScaled;

		this.transform.localScale = Vector3.one.WithX(playerboxWidth / 24.0f);

		var leftLength = HalfHitlineWidth - (playerboxWidth / 2f) + hitOffsetScaled;
		var leftCenter = (leftLength / 2f);

		var rightLength = HalfHitlineWidth - (playerboxWidth / 2f) - hitOffsetScaled;
		var rightCenter = HitlineWidth - (rightLength / 2f);

		ent.lineHitLeft.transform.localPosition = Vector3.right * leftCenter;
		ent.lineHitLeft.transform.localScale = Vector3.one.WithX(leftLength / 24.0f);

		ent.lineHitRight.transform.localPosition = Vector3.right * rightCenter;
		ent.lineHitRight.transform.localScale = Vector3.one.WithX(rightLength / 24.0f);

		// The box sorts behind the line, and one step further back when displaced.
		sprite.SortingOrder = ent.lineHitLeft.sprite.SortingOrder - 1;
		if (hitOffset != 0)
		{
			sprite.SortingOrder--;
		}
	}

	/// <summary>
	/// Geometry from hitLineLength: at 0 the whole line is only the 24-unit box, so no minimum
	/// displacement applies.
	/// </summary>
	public float HitlinePadding => Mathf.Max(0, hitLineLength - 1);

	public float PlayerboxDistance => hitLineLength * 3.0f;

	public float HalfHitlineWidth => HitlinePadding + (PlayerboxDistance * 2.0f) + 12.0f;

	public float HitlineWidth => HalfHitlineWidth * 2.0f;

	/// <summary>
	/// Collapses the box to zero width at the center, leaving it untouched while the entrance
	/// sequence runs.
	/// </summary>
	private void Hide()
	{
		if (ent.entranceSequence.IsActive())
		{
			return;
		}
		visible = false;
		SetHorizontalPositionInternal(0, 0f);
	}

	/// <summary>
	/// pulseAndDieLong is not among the hiding clips, so a missed box stays visible at its offset.
	/// Pulse clips flatten the box unless a hold is in progress.
	/// </summary>
	public void onAnimEnd(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
	{
		if (IsCurrentEntityClip("die") || IsCurrentEntityClip("pulseAndDie") || IsCurrentEntityClip("X_on_off"))
		{
			Hide();
		}
		else if (IsCurrentEntityClip("pulseInstant") || IsCurrentEntityClip("pulse"))
		{
			if (!currentHoldBeat)
			{
				Flatten();
			}
		}
	}

	public void Flatten()
	{
		PlayAnim("die");
		sprite.DOColor(gc.playerboxColor, 0.5f);
	}

	private scrHoldBar holdBar => ent.holdBar;

	/// <summary>
	/// Releases from other players are ignored. A CPU release also frees the hit strip and lifts
	/// the emulated key for human players.
	/// </summary>
	public void SpaceBarReleased(RDPlayer player, bool cpuTriggered = false)
	{
		if (player != this.player)
		{
			return;
		}

		if (cpuTriggered)
		{
			game.hitStripManager.Release(player);
			if (player != RDPlayer.CPU)
			{
				RDInput.emuStates[(int)player].SetKey(RDInput.PlayerEmuKey.Up);
			}
		}

		if (!currentHoldBeat)
		{
			return;
		}

		// With holdAssist on, only the automatic release from UpdateHold gets past this point.
		if (!holdAssist || (holdAssist && cpuTriggered))
		{

			OffsetType offsetType = releaseOffsetType;
			// In drum mode an early release is ignored and the hold continues.
			if(scnGame.drumMode && offsetType == OffsetType.SlightlyEarly) {
				return;
			}

			StopShake();
			game.currentLevel.lastHeldRelease = offsetType;

			float sfxVolume = 1f;
			float sfxPitch = 1f;
			string groupOverride2P = GetMistakeGroupPathFor2P();
			switch (offsetType)
			{
				case OffsetType.SlightlyEarly:

					SetHorizontalPosition(-2);
					game.FlashBorderFeedback(false, ent.row);
					scrConductor.PlayFeedback(GameSoundType.BigMistake, sfxPitch, RDUtils.GetMixerGroup(groupOverride2P), sfxVolume, player);

					game.OnMistakeOrHeal((float)(conductor.audioPos - currentHoldBeat.releaseTime), currentHoldBeat.weight, ent.row);
					ent.CrackAdvance(1f);

					PlayAnim("pulseAndDie");
					holdBar.PlayerReleasedEarly();
					ent.heart.RevertAnimationsToNormal();

					break;

				case OffsetType.SlightlyLate:

					SetHorizontalPosition(2);
					game.FlashBorderFeedback(false, ent.row);
					sfxVolume = 0.8f;
					sfxPitch = 1.15f;
					scrConductor.PlayFeedback(GameSoundType.BigMistake, sfxPitch, RDUtils.GetMixerGroup(groupOverride2P), sfxVolume, player);

					game.OnMistakeOrHeal((float)(conductor.audioPos - currentHoldBeat.releaseTime), currentHoldBeat.weight, ent.row);
					ent.CrackAdvance(1f);
					ent.heart.RevertAnimationsToNormal();

					Flatten();

					break;

				case OffsetType.Perfect:

					game.FlashBorderFeedback(true, ent.row);
					ent.ExpressionPlusFX("happy");
					currentHoldBeat.Create8thBeat();
					ReleaseEffect();
					Flatten();

					if (player == RDPlayer.P1 || player == RDPlayer.P2)
					{
						// Other beats of this player that fall inside the hold's span are pulsed
						// as CPU hits, but only when the release comes within 0.41s of
						// releaseTime.
						IEnumerable<Beat> beatsToBeReleased = game.beats.Where(beat =>
							beat.player == player &&
							beat != currentHoldBeat &&
							beat.inputTime >= currentHoldBeat.inputTime - 0.01 &&
							conductor.audioPos >= (currentHoldBeat.releaseTime - 0.41f) &&
							beat.inputTime <= (currentHoldBeat.releaseTime + 0.01)
							);
						foreach (Beat beat in beatsToBeReleased)
						{
							beat.row.playerBox.Pulse((float)(conductor.audioPos - beat.inputTime), beat, true);
							beat.Create8thBeat();
						}
					}

					break;
			}
			game.AddHitOffset(rowID, offsetType);

			var instance = game.currentLevel;
			if (instance.data != null)
			{
				if (offsetType == OffsetType.Perfect)
				{
					var relevantEvents = RDUtils.Filter(instance.taggedEvents, kvp => !kvp.Key.Contains("[row"));
					instance.RunTagContainingGeneric(relevantEvents, onlyForCurRow: true, "[onHit]");
					instance.RunTagContainingGeneric(relevantEvents, onlyForCurRow: true, "[onHeldReleaseHit]");
					instance.RunTagContaining(onlyForCurRow: true, "[onHit]", "[row" + rowID.ToString() + "]");
					instance.RunTagContaining(onlyForCurRow: true, "[onHeldReleaseHit]", "[row" + rowID.ToString() + "]");
				}
				else
				{
					var relevantEvents = RDUtils.Filter(instance.taggedEvents, kvp => !kvp.Key.Contains("[row"));
					instance.RunTagContainingGeneric(relevantEvents, onlyForCurRow: true, "[onMiss]");
					instance.RunTagContainingGeneric(relevantEvents, onlyForCurRow: true, "[onHeldReleaseMiss]");
					instance.RunTagContaining(onlyForCurRow: true, "[onMiss]", "[row" + rowID.ToString() + "]");
					instance.RunTagContaining(onlyForCurRow: true, "[onHeldReleaseMiss]", "[row" + rowID.ToString() + "]");
				}
				instance.OnHit(offsetType, currentHoldBeat);
			}

			// Cleanup reads currentHoldBeat, so it must run before the field is cleared; the glow,
			// scale and hold bar all return to their idle state.
			glowColor = lastGlowColor;
			sprite.DOKill();
			sprite.scale = Vector3.one;
			holdBar.visibleHold = false;
			game.playerCaughtHoldBeat[(int)player] = null;
			currentHoldBeat.dead = true;
			game.autoHeldBeatCounter--;

			if(game.showMarginsNumerically && !cpuTriggered) {
				int timingValue = (int)((conductor.audioPos - currentHoldBeat.releaseTime) * 1000);
				string printed = timingValue.ToString();
				if(timingValue > 0) {
					printed = "+" + printed;
				}
				LEDSign.status = "[ <color=#AAA>" + printed + " " + RDString.Get("editor.unit.ms") + "</color> ]";
				Narration.Say(printed ?? "", NarrationCategory.Notification);
			}

			// Perfect releases destroy the beat with effects; early or late releases call
			// DestroyBeat with the first and third flags set.
			bool doFX = releaseOffsetType == OffsetType.Perfect;
			currentHoldBeat.DestroyBeat(!doFX, true, !doFX);

			currentHoldBeat = null;
		}
	}

	/// <summary>
	/// Returns the mixer group name for mistake sounds: per-player groups for P1 and P2, a shared
	/// parent for everything else.
	/// </summary>
	public string GetMistakeGroupPathFor2P()
	{
		string text = "MistakesParent";
		switch (player)
		{
			case RDPlayer.P1:
				text = "PlayerOneMistakes";
				break;
			case RDPlayer.P2:
				text = "PlayerTwoMistakes";
				break;
		}
		return text;
	}

	void Update()
	{
		UpdateHold();
	}

	/// <summary>
	/// The hold's progress t runs 0 to 1 from input to release and is cubed for the visuals.
	/// Example: t 0.5 gives a bar at 12.5%. The hit strip gets the raw, unclamped t.
	/// </summary>
	void UpdateHold()
	{
		if (!currentHoldBeat)
		{
			return;
		}

		float t = RXMath.InverseLerp(currentHoldBeat.inputTime, currentHoldBeat.releaseTime, conductor.audioPos);
		var tPow3 = Mathf.Pow(Mathf.Clamp01(t), 3);
		glowColor = Color.Lerp(lastGlowColor, pulseGlowOnFilledHoldBar, tPow3);
		holdBar.SetBarPercentage(tPow3);

		ent.heart.sprite.flash = Mathf.Lerp(0, 1, tPow3);

		game.hitStripManager.SetHoldProgress(player, t);

		// After releaseTime, CPU, Auto and holdAssist holds release automatically. A human still
		// within the release margin only gets the pop and effect, and their own release does the
		// grading.
		if (!beatReleased && conductor.audioPos > currentHoldBeat.releaseTime)
		{
			if (ent.row.cpuControlled || RDBase.debugSettings.Auto || holdAssist)
			{
				SpaceBarReleased(player, true);
				game.handController0.cpuHandRelease(Character.Otto);
			}
			else
			{
				if (releaseOffsetType == OffsetType.Perfect)
				{
					ReleasePop();
					ReleaseEffect();
				}
			}
		}
	}

	void LateUpdate()
	{
		base.LateUpdate();
		// Recolors every frame, so row player changes and CPU takeovers show at once.
		UpdateSpriteColor();
	}

	/// <summary>
	/// Collects the playerboxes of all rows that have one, in row order.
	/// </summary>
	public static List<scrPlayerbox> ListAll()
	{
		List<scrPlayerbox> list = new List<scrPlayerbox>();
		foreach (Row row in scnGame.instance.rows)
		{
			if (row.ent != null && row.ent.playerBox != null)
			{
				list.Add(row.ent.playerBox);
			}
		}
		return list;
	}

	public void ReleasePop()
	{
		PlayAnim("pulseInstant");
	}

	public void ReleaseEffect()
	{
		if (game.currentLevel.noHitStrips == false)
		{
			game.hitStripManager.Release(player);
		}
		// Sorting order 501 lifts the released box in front of the hit line.
		sprite.SortingOrder = 501;
		beatReleased = true;
	}

	/// <summary>
	/// CPU, Auto and defib mode 0 always release perfectly unless forceTrueOffset is set. Any
	/// non-P1 player reads P2's defib mode. Example: margin 0.1, releaseTime 12.0: a release at
	/// 11.85 is early, 12.05 is perfect, 12.2 is late.
	/// </summary>
	public OffsetType releaseOffsetType
	{
		get
		{
			double audioPos = conductor.audioPos;

			float releaseMargin = scnGame.GetReleaseMargin(player);

			if (ent.row.cpuControlled || RDBase.debugSettings.Auto)
			{
				if (!forceTrueOffset)
				{
					return OffsetType.Perfect;
				}
			}

			if ((player == RDPlayer.P1 ? scnGame.p1DefibMode : scnGame.p2DefibMode) == 0)
			{
				if (!forceTrueOffset)
				{
					return OffsetType.Perfect;
				}
			}

			if (audioPos < currentHoldBeat.releaseTime - releaseMargin)
			{
				return OffsetType.SlightlyEarly;
			}

			if (audioPos > currentHoldBeat.releaseTime + releaseMargin)
			{
				return OffsetType.SlightlyLate;
			}

			return OffsetType.Perfect;
		}
	}
}
