/*
 * Models a two-sided barbell whose weights rise independently. Setup binds both weights to this
 * barbell, Reset returns them to minY, and Update runs every frame: it advances both weights,
 * compares their height gap with a tolerance, and on the first overrun records the failure kind
 * and narrates which way the bar toppled. Lift plays an alternating sound for one side and then
 * raises that side's weight. Progress follows the height of the lower weight.
 */
using System;
using UnityEngine;

namespace RhythmWeightlifter {
	[Serializable]
	public class Barbell {
		static scnRhythmWeightlifter gameInstance => scnRhythmWeightlifter.gameInstance;

		const float unbalancedWarningThreshold = 0.5f;
		const float unbalancedFailThreshold = 1.25f;

		public Transform maxLimit;
		public Transform minLimit;
		public LineRenderer weightRod;
		public Weight p1Weight;
		public Weight p2Weight;

		public bool p1AltSound;
		public bool p2AltSound;

		public float[] collarOuterXPos;

		public float p1Y {
			get => p1Weight.y;
			set => p1Weight.y = value;
		}

		public float p2Y {
			get => p2Weight.y;
			set => p2Weight.y = value;
		}

		public int additiveWeight => p1Weight.CurrentWeight + p2Weight.CurrentWeight;

		/// <summary>
		/// Both weights must be at or above maxY, so one side alone finishing does not count.
		/// </summary>
		public bool completed => p1Y >= maxY && p2Y >= maxY;

		public float maxY => maxLimit.localPosition.y;
		public float minY => minLimit.localPosition.y;
		public float yDistance => maxY - minY;

		/// <summary>
		/// A 0 to 1 fraction of the lift, kept by Update; progressPrevious holds last frame's value
		/// so the halfway crossing can be detected.
		/// </summary>
		public float progress;
		public float progressPrevious;

		public void Setup() {
			p1Weight.Setup(this, true);
			p2Weight.Setup(this, false);
		}

		public void Reset() {
			p1Weight.Reset(minY);
			p2Weight.Reset(minY);
			p1AltSound = false;
			p2AltSound = false;
			progress = 0;
		}

		public void Update(bool levelWin) {
			p1Weight.Update(levelWin);
			p2Weight.Update(levelWin);

			// The base tolerance scales linearly with the height of the track between the two
			// limits.
			float totalBalanceThreashold = 0.19607843f * yDistance;

			float lowestWeight = Mathf.Min(p1Weight.CurrentWeight, p2Weight.CurrentWeight);
			// Heavier loads make balancing stricter, because the tolerance is divided by this.
			// Example: weights 6 and 9 give lowest 6 and divisor 3, so the allowed gap is a third
			// of the base; weights up to 2 keep the divisor at 1.
			float currentBalanceThreshold = Mathf.Max(1f, lowestWeight / 2f);

			if (p1Weight.Inconsistency || p2Weight.Inconsistency) {
				currentBalanceThreshold = 1f;
			}

			float unbalanced = Mathf.Abs(p1Weight.y - p2Weight.y);

			gameInstance.unbalancedWarning = unbalanced > (unbalancedWarningThreshold * totalBalanceThreashold / currentBalanceThreshold);

			// The failure check only fires while no failure is set yet, so the first topple
			// decides the failure kind and the narration plays once.
			if (gameInstance.failure == Failure.None && unbalanced > (unbalancedFailThreshold * totalBalanceThreashold / currentBalanceThreshold)) {
				gameInstance.failure = p1Weight.Inconsistency || p2Weight.Inconsistency ? Failure.Consistency : Failure.Speed;
				progress = 0f;
				string failNarration = RDString.Get("narration.rhythmWeightlifter.topple" + (p1Weight.y > p2Weight.y ? "Left" : "Right")) + Narration.ShortPause + RDString.Get($"rhythmWeightlifter.{(gameInstance.failure == Failure.Consistency ? "tooInconsistent" : "tooSlow")}");
				Narration.Stop();
				Narration.Say(failNarration, NarrationCategory.Notification);
			}

			// The lower weight sets progress. Example: minY 0, maxY 4, heights 3 and 1 give 0.25,
			// which resets progress to 0.
			float lerp = Mathf.InverseLerp(minY, maxY, Mathf.Min(p1Y, p2Y));
			if (lerp <= 0.25f) {
				progress = 0f;
			} else {
				// Max keeps progress from dropping while the lower weight dips, unless it falls to
				// a quarter or below.
				progress = Mathf.Max(progress, lerp);
			}

			// Fires on the frame progress crosses 0.5; after a reset to 0 it can fire again.
			if (progressPrevious < 0.5 && progress >= 0.5f) {
				Narration.Say(RDString.Get("narration.rhythmWeightlifter.halfway"), NarrationCategory.Notification);
			}

			progressPrevious = progress;
		}

		public void Lift(bool p1, float levelWeight) {
			// Each call flips that side's alt flag, so repeated lifts on one side alternate
			// between two sounds; DogMode swaps in the dog set.
			Weight side = p1 ? p1Weight : p2Weight;

			RWSound sound;
			if (p1) {
				sound = p1AltSound ? gameInstance.flexHighAlt : gameInstance.flexHigh;
				if (gameInstance.DogMode) {
					sound = p1AltSound ? gameInstance.dogHighAlt : gameInstance.dogHigh;
				}
				p1AltSound = !p1AltSound;
			} else {
				sound = p2AltSound ? gameInstance.flexLowAlt : gameInstance.flexLow;
				if (gameInstance.DogMode) {
					sound = p2AltSound ? gameInstance.dogLowAlt : gameInstance.dogLow;
				}
				p2AltSound = !p2AltSound;
			}

			sound.Play();

			side.Lift();
		}
	}
}
