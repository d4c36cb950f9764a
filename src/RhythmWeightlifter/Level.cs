/*
 * Describes one weightlifting stage (both weights, both characters, bpm) together with its best
 * consistency, speed and score, which are read from and written to Persistence under the level's
 * index. The static last fields hold the most recent run's results and are shared by every level.
 */
using System;
using UnityEngine;

namespace RhythmWeightlifter {
	[Serializable]
	public class LevelCharacter {
		public Sprite sprite;
		public LevelCharacterName name;
	}

	[Serializable]
	public class Level {
		public static int lastConsistencyP1;
		public static int lastConsistencyP2;
		public static int lastConsistency => lastConsistencyP1 + lastConsistencyP2;
		public static int lastSpeed;
		public static int lastScore => lastConsistency + lastSpeed;

		public int index;

		public int player1Weight;
		public int player2Weight;

		public GameObject container;

		public LevelCharacterName leftCharacter;
		public LevelCharacterName rightCharacter;

		public float bpm = 220;

		/// <summary>
		/// The NonSerialized fields are runtime state that Unity serialization does not keep.
		/// </summary>
		[NonSerialized] public bool unlocked;

		[NonSerialized] public int consistency;
		[NonSerialized] public int speed;
		[NonSerialized] public int score;

		public Level(int player1Weight, int player2Weight, LevelCharacterName leftCharacter, LevelCharacterName rightCharacter, float bpm = 220f) {
			this.player1Weight = player1Weight;
			this.player2Weight = player2Weight;

			this.leftCharacter = leftCharacter;
			this.rightCharacter = rightCharacter;

			this.bpm = bpm;
		}

		public void Load() {
			consistency = Persistence.GetRhythmWeightlifterConsistency(index);
			speed = Persistence.GetRhythmWeightlifterSpeed(index);
			score = Persistence.GetRhythmWeightlifterScore(index);
		}

		public void Save() {
			// Each stat keeps its own maximum, so the saved best score may come from a different
			// run than the saved best speed.
			consistency = Mathf.Max(lastConsistency, consistency);
			Persistence.SetRhythmWeightlifterConsistency(index, consistency);

			speed = Mathf.Max(lastSpeed, speed);
			Persistence.SetRhythmWeightlifterSpeed(index, speed);

			score = Mathf.Max(lastScore, score);
			Persistence.SetRhythmWeightlifterScore(index, score);
		}

		public static string GetRank(int score) {
			// Integer division halves the score. Example: 1 gives 0 and "-", 39 gives 19 and F,
			// 200 gives 100 and S.
			return (score / 2) switch {
				0 => "-",
				<20 => "F",
				<40 => "D",
				<60 => "C",
				<80 => "B",
				<100 => "A",
				_ => "S",
			};
		}
	}
}
