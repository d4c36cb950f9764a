/*
 * Tracks timing mistakes for up to two players: weighted mistake counts with the hit offsets that
 * caused them, early and late frame-offset sums, and a clamped counter of consecutive misses.
 * AddMistake and RemoveMistake change the counts. They send RDPlayer.BOTH to player one alone
 * unless GC.twoPlayerMode is set, in which case the weight is split in half between the players.
 * GetAverage feeds SaveMistakesData, which stores the mean offset and the total count through
 * Persistence, and mistakeOffsetType later reads that stored offset back as a category.
 * ClearMistakes resets counts and offset lists per player.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

	#region Public Members

public class MistakesManager
{
	/// <summary>
	/// Raw offsets, one per AddMistake call, averaged by GetAverage; RemoveMistake lowers the
	/// counts but never removes entries here.
	/// </summary>
	public List<float> mistakeOffsetsListP1 = new List<float>();
	public List<float> mistakeOffsetsListP2 = new List<float>();

	public int earlyOffsetsSumP1;
	public int earlyOffsetsSumP2;

	public int lateOffsetsSumP1;
	public int lateOffsetsSumP2;

	/// <summary>
	/// Frame sums are filled only by AddAbsoluteMistake, which stores magnitudes, so in these
	/// totals early and late offsets add up instead of cancelling.
	/// </summary>
	public int totalOffsetsSumP1 => earlyOffsetsSumP1 + lateOffsetsSumP1;
	public int totalOffsetsSumP2 => earlyOffsetsSumP2 + lateOffsetsSumP2;

	public int earlyOffsetsSum => earlyOffsetsSumP1 + earlyOffsetsSumP2;
	public int lateOffsetsSum => lateOffsetsSumP1 + lateOffsetsSumP2;
	public int totalOffsetsSum => earlyOffsetsSum + lateOffsetsSum;

	public float mistakes
	{
		get
		{
			return mistakesCountP1 + mistakesCountP2;
		}

		// Obsolete with error set, so any assignment fails to compile; counts change only through
		// AddMistake, RemoveMistake and ClearMistakes.
		[Obsolete("Use scnGame.OnMistakeOrHeal() instead.", true)]
		set
		{

		}
	}
	public float mistakesP1
	{
		get
		{
			return mistakesCountP1;
		}

		[Obsolete("Use scnGame.OnMistakeOrHeal() instead.", true)]
		set
		{

		}
	}
	public float mistakesP2
	{
		get
		{
			return mistakesCountP2;
		}

		[Obsolete("Use scnGame.OnMistakeOrHeal() instead.", true)]
		set
		{

		}
	}

	/// <summary>
	/// mistakeOffsetType maps a stored offset equal to this value to OffsetType.Null.
	/// </summary>
	public const float InvalidOffsetType = -1;

	#endregion

	#region Public Fields
	#endregion

	#region Private Fields

	/// <summary>
	/// Float because weights can be fractional: a BOTH mistake in two-player mode adds weight / 2,
	/// e.g. 0.5 each for weight 1.
	/// </summary>
	private float mistakesCountP1;
	private float mistakesCountP2;

	public int consecutiveMistakesP1;
	public int consecutiveMistakesP2;

	#endregion

	#region Public Methods

	public void ClearMistakes(RDPlayer player = RDPlayer.BOTH)
	{
		switch (player)
		{
			case RDPlayer.BOTH:
			{
				mistakesCountP1 = 0;
				mistakeOffsetsListP1 = new List<float>();

				mistakesCountP2 = 0;
				mistakeOffsetsListP2 = new List<float>();

				break;
			}

			case RDPlayer.P1:
			{
				mistakesCountP1 = 0;
				mistakeOffsetsListP1 = new List<float>();

				break;
			}

			case RDPlayer.P2:
			{
				mistakesCountP2 = 0;
				mistakeOffsetsListP2 = new List<float>();

				break;
			}
		}

		// The consecutive counters of both players are reset whatever player is passed.
		consecutiveMistakesP1 = 0;
		consecutiveMistakesP2 = 0;
	}

	/// <param name="weight">Should be positive!</param>
	public void AddMistake(RDPlayer player, float offset = 0f, float weight = 1f)
	{
		// Heals are handled by scnGame.OnMistakeOrHeal()!
		if (weight < 0 || player == RDPlayer.CPU) return;

		// Negative weights and CPU were rejected above. A shared mistake in two-player mode adds
		// the offset to both lists and half the weight to each count, so the combined total still
		// grows by the full weight.
		if (player == RDPlayer.BOTH && GC.twoPlayerMode)
		{
			mistakeOffsetsListP1.Add(offset);
			mistakesCountP1 += weight / 2;

			mistakeOffsetsListP2.Add(offset);
			mistakesCountP2 += weight / 2;

			return;
		}

		if (player == RDPlayer.P1 || (player == RDPlayer.BOTH && !GC.twoPlayerMode))
		{
			mistakeOffsetsListP1.Add(offset);
			mistakesCountP1 += weight;
		}
		else if (player == RDPlayer.P2)
		{
			mistakeOffsetsListP2.Add(offset);
			mistakesCountP2 += weight;
		}
	}

	/// <param name="weight">Should be negative!</param>
	public void RemoveMistake(RDPlayer player, float weight)
	{
		// Only non-positive weights apply, and each result is floored at 0, e.g. a count of 0.5
		// with weight -1 becomes 0, not -0.5.
		if (weight > 0) return;

		if (player == RDPlayer.BOTH && GC.twoPlayerMode)
		{
			mistakesCountP1 = Mathf.Max(mistakesCountP1 + weight / 2, 0);
			mistakesCountP2 = Mathf.Max(mistakesCountP2 + weight / 2, 0);

			return;
		}

		if (player == RDPlayer.P1 || (player == RDPlayer.BOTH && !GC.twoPlayerMode))
		{
			mistakesCountP1 = Mathf.Max(mistakesCountP1 + weight, 0);
		}
		else if (player == RDPlayer.P2)
		{
			mistakesCountP2 = Mathf.Max(mistakesCountP2 + weight, 0);
		}
	}

	public float GetAverage(RDPlayer player = RDPlayer.BOTH)
	{
		// Returns 0 when no offsets exist, when the requested player's own list is empty, or for
		// any player other than P1, P2 or BOTH. BOTH averages the joined lists, so the player with
		// more entries weighs more: P1 {0.1, 0.3} and P2 {-0.2} give 0.0667.
		if (mistakeOffsetsListP1.Count > 0 || mistakeOffsetsListP2.Count > 0)
		{
			if (player == RDPlayer.P1)
			{
				return mistakeOffsetsListP1.Count > 0 ? mistakeOffsetsListP1.Average() : 0;
			}

			if (player == RDPlayer.P2)
			{
				return mistakeOffsetsListP2.Count > 0 ? mistakeOffsetsListP2.Average() : 0;
			}

			if (player == RDPlayer.BOTH)
			{
				return mistakeOffsetsListP1.Concat(mistakeOffsetsListP2).Average();
			}

			return 0;
		}

		return 0;
	}

	public void SaveMistakesData()
	{
		// The average is written only when the combined count is above zero; the count itself is
		// always written.
		if (mistakes > 0)
		{
			Persistence.SetMistakeOffset(GetAverage());
		}

		Persistence.SetMistakeCount(mistakes);
	}

	public static OffsetType mistakeOffsetType
	{
		get
		{
			// Classifies the saved average: 0.1 is SlightlyLate, -0.3 is VeryEarly, and exactly 0
			// falls to SlightlyEarly. Anything at or below -0.4, including the -1 sentinel, ends
			// as Null.
			float value = Persistence.GetMistakeOffset();

			if (value == InvalidOffsetType) return OffsetType.Null;
			else if (value > 0.2f) return OffsetType.VeryLate;
			else if (value > 0) return OffsetType.SlightlyLate;
			else if (value > -0.2f) return OffsetType.SlightlyEarly;
			else if (value > -0.4f) return OffsetType.VeryEarly;

			return OffsetType.Null;
		}
	}

	public static OffsetType GetOffsetTypeFromMistakeOffset(float mistakeOffset, RDPlayer player = RDPlayer.P1)
	{
		// The checks run from late to early, so their order decides the band: 0.45 is Missed, 0.3
		// is VeryLate, an offset within the player's hit margin is Perfect, and -0.4 or lower is
		// Null.
		float hitMargin = scnGame.GetHitMargin(player);

		if (mistakeOffset >= 0.4f) return OffsetType.Missed;
		else if (mistakeOffset > 0.2f) return OffsetType.VeryLate;
		else if (mistakeOffset > hitMargin) return OffsetType.SlightlyLate;
		else if (mistakeOffset > -hitMargin) return OffsetType.Perfect;
		else if (mistakeOffset > -0.2f) return OffsetType.SlightlyEarly;
		else if (mistakeOffset > -0.4f) return OffsetType.VeryEarly;

		return OffsetType.Null;
	}

	public void AddAbsoluteMistake(RDPlayer player, int frameOffset)
	{
		// Magnitudes are summed per side: -3 adds 3 to the early sum and +2 adds 2 to the late
		// sum. A zero offset goes to early but adds nothing, and players other than P1 and P2 are
		// ignored.
		int absolute = Math.Abs(frameOffset);

		if (player == RDPlayer.P1)
		{
			if (frameOffset > 0) lateOffsetsSumP1 += absolute;
			else earlyOffsetsSumP1 += absolute;
		}
		else if (player == RDPlayer.P2)
		{
			if (frameOffset > 0) lateOffsetsSumP2 += absolute;
			else earlyOffsetsSumP2 += absolute;
		}
	}

	public void UpdateConsecutiveMistakes(RDPlayer player, OffsetType ot)
	{
		if (player != RDPlayer.P1 && player != RDPlayer.P2) return;

		// Any result but Perfect counts as a mistake, while a Perfect subtracts two. The clamp to
		// 0..8 means that from 3, two Perfects give 1 then 0, and a long run of misses stays at 8.
		bool isMistake = ot != OffsetType.Perfect;

		if (player == RDPlayer.P1)
		{
			if (isMistake) consecutiveMistakesP1++;
			else consecutiveMistakesP1 -= 2;

			consecutiveMistakesP1 = Math.Clamp(consecutiveMistakesP1, 0, 8);
		}
		else
		{
			if (isMistake) consecutiveMistakesP2++;
			else consecutiveMistakesP2 -= 2;

			consecutiveMistakesP2 = Math.Clamp(consecutiveMistakesP2, 0, 8);
		}
	}

	#endregion
}
