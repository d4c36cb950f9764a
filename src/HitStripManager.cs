/*
 * Decides which of a player's rows show a hit strip on a press or hold, merges neighbouring rows
 * so one strip can cover several, and hands each group to a reusable RDHitStrip. ShowHitstrip
 * collects the player's visible rows with a nearby beat, sorts and groups them, then calls
 * FlashGroup, which reuses or creates strips in the hitstrips array. When no row qualifies it
 * falls back to Pop, which flashes the rows last recorded by PingRow. Release and SetHoldProgress
 * later act on strips whose main row belongs to the same player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class HitStripManager : RDBase
{
	/// <summary>
	/// Filled from index 0 upward, so the first null slot ends the used part; FlashGroup, Release
	/// and SetHoldProgress all stop there.
	/// </summary>
	[NonSerialized]
	public RDHitStrip[] hitstrips = new RDHitStrip[16];

	/// <summary>
	/// One slot per room index 0 to 3, written by PingRow and read by Pop.
	/// </summary>
	public Dictionary<RDPlayer, Row[]> lastActiveRowInRoomForPlayer = new();

	/// <summary>
	/// Rows merge only when their strip centers lie within 40 units along the row's axis and their
	/// nearest-beat distances differ by at most 0.025.
	/// </summary>
	const float maxDistanceToMerge = 40f;
	const float maxTimeToMerge = 0.025f;

	public void ShowHitstrip(RDPlayer player, Beat heldBeat = null)
	{
		if (game.currentLevel.noHitStrips) return;

		List<Row> rowsToFlash = new List<Row>();
		List<Row> rowsToFlashWhenHit = new List<Row>();
		foreach (Row row in game.rows)
		{
			if (row.GetCurrentPlayer() != player) { continue; }
			if (row.ent == null) { continue; }
			RowVisibilityMode mode = row.ent.appearance;
			if (mode == RowVisibilityMode.Hidden || mode == RowVisibilityMode.OnlyCharacter) {  continue; }

			if (heldBeat)
			{
				if (row.HasBeatsAutohitByHeldbeat(heldBeat))
					rowsToFlash.Add(row);
			}
			else
			{
				foreach (Beat beat in game.beats)
				{
					// A row qualifies through the first beat on it that passes HitCheckBeat with
					// 0.4; that same beat is then checked against the player's own hit margin to
					// put the row in the stricter list too.
					if (beat != null && beat.row == row && row.playerBox.HitCheckBeat(0.4f, beat, 999d))
					{
						rowsToFlash.Add(row);
						if (row.playerBox.HitCheckBeat(scnGame.GetHitMargin(player), beat, 999d))
						{
							rowsToFlashWhenHit.Add(row);
						}
						break;
					}
				}
			}
		}

		if (rowsToFlash.Count == 0)
		{
			Pop(player);
			return;
		}
		// If any row is within the real hit margin, only those rows flash; otherwise every row
		// near a beat does.
		if(rowsToFlashWhenHit.Count > 0)
		{
			rowsToFlash = rowsToFlashWhenHit;
		}

		List<List<Row>> rowGroups = new();
		Dictionary<Row, double> closestBeatOnRow = new();
		foreach (var row in rowsToFlash)
		{
			// Stays double.MaxValue for a row with no beats, which sorts that row last among rows
			// of the same room and angle.
			double minTime = double.MaxValue;
			foreach (Beat beat in game.beats)
			{
				if (beat == null || beat.row != row) { continue; }
				var diff = Mathf.Abs((float)(beat.inputTime - conductor.audioPos));
				if (diff < minTime)
				{
					minTime = diff;
				}
			}
			closestBeatOnRow.Add(row, minTime);
		}

		// Sorting by room, then angle, then beat closeness places mergeable rows next to each
		// other, so the loop below only compares neighbours.
		var rowsToFlashSorted = rowsToFlash
			.OrderBy(r => r.room)
			.ThenBy(r => r.ent.playerBox.transform.eulerAngles.z)
			.ThenBy(r => closestBeatOnRow[r])
			.ToList();

		var currentGroup = new List<Row>{ rowsToFlashSorted[0] };
		if (rowsToFlashSorted.Count > 1)
		{
			for (int i = 1; i < rowsToFlashSorted.Count; i++)
			{
				var row = rowsToFlashSorted[i];
				var rowTransform = row.ent.hitstripCenter;
				var z = row.ent.rowContainer.eulerAngles.z;
				var previousRow = rowsToFlashSorted[i - 1];
				var previousRowTransform = previousRow.ent.hitstripCenter;
				var previousZ = previousRow.ent.rowContainer.eulerAngles.z;

				// A new group starts when the room or angle changes, the beat-time gap exceeds
				// 0.025, or the strips are over 40 units apart along the row's direction; at angle
				// 0, centers at x=0 and x=30 merge, x=0 and x=50 do not.
				if (!(row.room == previousRow.room
					&& Mathf.Approximately(z, previousZ)
					&& closestBeatOnRow[row] - closestBeatOnRow[previousRow] <= maxTimeToMerge
					&& GetDistanceAlongAxis(rowTransform.transform.position, previousRowTransform.transform.position, Mathf.Deg2Rad * z) <= maxDistanceToMerge))
				{
					rowGroups.Add(currentGroup);
					currentGroup = new List<Row>();
				}
				currentGroup.Add(row);
			}
		}
		rowGroups.Add(currentGroup);

		foreach (var group in rowGroups)
		{
			FlashGroup(group, player, heldBeat);
		}
	}

	/// <summary>
	/// Projects the offset onto the unit vector at the given angle and returns its absolute length,
	/// ignoring sideways offset; posA (0,0), posB (3,4) at angle 0 gives 3.
	/// </summary>
	static float GetDistanceAlongAxis(Vector2 posA, Vector2 posB, float rotationRadians)
	{
		var vector = posB - posA;
		var axis = new Vector2(Mathf.Cos(rotationRadians), Mathf.Sin(rotationRadians));
		return Mathf.Abs(Vector2.Dot(vector, axis));
	}

	/// <summary>
	/// A strip already showing any row of the group wins; otherwise the first non-flashing strip
	/// met is used, or a new one is made in the first empty slot.
	/// </summary>
	void FlashGroup(List<Row> group, RDPlayer player, bool isHeldBeat)
	{
		//try to fetch a hitstrip
		RDHitStrip flashable = null;
		RDHitStrip previousHitstrip = null;
		foreach (Row rowToFlash in group)
		{
			for (int i = 0; i < hitstrips.Length; i++)
			{
				RDHitStrip hitstrip = hitstrips[i];
				if (hitstrip == null)
				{
					// Reaching an empty slot means no used strip held this row, and a new strip is
					// made only if no idle one was met first.
					if (previousHitstrip != null)
					{
						break; //if we're out of existing hitstrips, use the previous one
					}
					//make a new one
					previousHitstrip = hitstrips[i] = RDUtils.Instantiate(Vfx.hitStripPrefab, transform, "Hitstrip" + i).GetComponent<RDHitStrip>();
					break;
				}
				if (!hitstrip.flashing && previousHitstrip is null)
				{ //keep first non-flashing one in memory to reuse
					previousHitstrip = hitstrip;
				}
				if (hitstrip.rows.Contains(rowToFlash))
				{ //this row already has a hitstrip, flash all rows in group
					flashable = hitstrip;
					break;
				}
			}
			if (flashable != null)
			{
				break;
			}
		}
		if(flashable is null)
		{
			flashable = previousHitstrip;
		}
		// Replacing the rows means rows this strip showed before, but not in the group, drop off
		// it.
		flashable.rows = group;
		flashable.SetPlayer(player);
		flashable.Flash(isHeldBeat);
	}

	public void Release(RDPlayer player)
	{
		if (game.currentLevel.noHitStrips) return;
		foreach (RDHitStrip hs in hitstrips)
		{
			if (hs == null) { break; }
			// A strip with no main row gives null here, which differs from any non-null player, so
			// it is skipped.
			if (hs.mainRow?.GetCurrentPlayer() != player) { continue; }
			hs.StopHolding();
		}
	}

	public void SetHoldProgress(RDPlayer player, float progress)
	{
		if (game.currentLevel.noHitStrips) return;
		foreach (RDHitStrip hs in hitstrips)
		{
			if (hs == null) { break; }
			if (hs.mainRow?.GetCurrentPlayer() != player) { continue; }
			if (!hs.flashing || !hs.holding) { continue; }

			hs.SetHoldProgress(progress);
			// Particle speed grows linearly from 1 at progress 0 to 5 at progress 1.
			hs.holdParticlesSpeed = 1f + progress * 4f;
		}
	}

	void Pop(RDPlayer player)
	{
		// Does nothing when the level turns popping off or shows strips only on active beats, or
		// for a player PingRow has never recorded.
		if (game.currentLevel.noPopHitstrips || game.currentLevel.showHitstripOnlyOnActiveBeats) return;
		if (!lastActiveRowInRoomForPlayer.TryGetValue(player, out Row[] rowByRoom)) { return; }
		foreach (var row in rowByRoom)
		{
			if (row == null) { continue; }
			RowVisibilityMode mode = row.ent.appearance;
			if (mode == RowVisibilityMode.Hidden || mode == RowVisibilityMode.OnlyCharacter) { continue; }
			// Each remembered row gets its own one-row flash, not marked as held.
			FlashGroup(new List<Row> { row }, player, false);
		}

	}

	public void PingRow(Row row)
	{
		var currentPlayer = row.GetCurrentPlayer();
		// TryAdd keeps an existing array, so only this room's slot is overwritten with the latest
		// row.
		lastActiveRowInRoomForPlayer.TryAdd(currentPlayer, new Row[4]);
		lastActiveRowInRoomForPlayer[currentPlayer][row.room] = row;
	}
}

/// <summary>
/// Bobs the object between its start height and one unit up, or down when invertDirection is set,
/// switching every half second of level time; Pulse jumps it three units and eases it back over
/// 0.25 s, and bobbing resumes only once the pulse has ended and the cycle is in its lower half.
/// </summary>
public class MovingArrow : MonoBehaviour
{
	public bool invertDirection = false;

	private float mInitialPosition;

	private bool mIsUp;
	private bool mIsPulsing;

	private bool movedBackAfterPulse = true;
	private DG.Tweening.Tween pulseTween;

	void Start()
	{
		mInitialPosition = transform.localPosition.y;
	}

	void Update()
	{
		// True in the first half of each second, so up at 3.2 s and down at 3.7 s.
		mIsUp = (Time.timeSinceLevelLoad % 1f) < 0.5f;

		if (!mIsUp && !mIsPulsing)
		{
			movedBackAfterPulse = true;
		}

		if (movedBackAfterPulse)
		{
			float heightDirection = this.invertDirection ? -1 : 1;
			this.SetHeight(mIsUp ? (1 * heightDirection) : 0 * heightDirection);
		}
	}

	void SetHeight(float height)
	{
		Vector2 position = transform.localPosition;
		position.y = mInitialPosition + height;
		transform.localPosition = position;
	}

	public void Pulse()
	{
		// Stops a pulse still in flight so two tweens do not drive the same Y at once.
		if (pulseTween != null)
			pulseTween.Kill();

		this.mIsPulsing = true;
		this.movedBackAfterPulse = false;
		float heightDirection = this.invertDirection ? -1 : 1;
		this.SetHeight(heightDirection * 3);
		pulseTween = transform.DOLocalMoveY(this.mInitialPosition, 0.25f).SetEase(Ease.OutCubic).OnComplete(() =>
		{
			this.mIsPulsing = false;
		});
	}
}
