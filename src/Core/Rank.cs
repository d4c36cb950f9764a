using System;
using System.Collections.Generic;

// A level's rank as saved per slot (and per custom level hash). Negative values are unlock states
// (-3 new custom level, -2 locked, -1 unlocked and never played), 0..9 are statuses without a grade,
// 10..16 the graded ranks F..S+ (the story debug screen writes 3 for a pass, 14 for an A and 15 for a top
// rank; Rhythm Weightlifter's final ranks are 15 down to 11).
public readonly struct Rank : IEquatable<Rank>, IComparable<Rank>
{
	private readonly int value;

	private Rank(int value) => this.value = value;

	public static readonly Rank NeverSelected = new Rank(-3);
	public static readonly Rank NotAvailable = new Rank(-2);
	public static readonly Rank NeverPlayed = new Rank(-1);
	public static readonly Rank Blank = new Rank(0);
	public static readonly Rank Incomplete = new Rank(1);
	public static readonly Rank NotFinished = new Rank(2);
	public static readonly Rank Passed = new Rank(3);
	public static readonly Rank Perfect = new Rank(4);
	public static readonly Rank NF = new Rank(5);
	public static readonly Rank NoMedal = new Rank(6);
	public static readonly Rank SPlusNoMiss = new Rank(7);
	public static readonly Rank SPlusNoMissNoCheckpoints = new Rank(8);
	public static readonly Rank V = new Rank(9);
	public static readonly Rank F = new Rank(10);
	public static readonly Rank D = new Rank(11);
	public static readonly Rank C = new Rank(12);
	public static readonly Rank B = new Rank(13);
	public static readonly Rank A = new Rank(14);
	public static readonly Rank S = new Rank(15);
	public static readonly Rank SPlus = new Rank(16);
	public static readonly Rank SPlusINFAMOUS = new Rank(17);
	public static readonly Rank ASSMinus = new Rank(18);
	public static readonly Rank ASS = new Rank(19);
	public static readonly Rank ASSPlus = new Rank(20);
	public static readonly Rank None = NotAvailable;
	public static readonly Rank completed = Passed;

	private static readonly Dictionary<int, string> names = new Dictionary<int, string>
	{
		[-3] = "NeverSelected", [-2] = "NotAvailable", [-1] = "NeverPlayed", [0] = "Blank", [1] = "Incomplete",
		[2] = "NotFinished", [3] = "Passed", [4] = "Perfect", [5] = "NF", [6] = "NoMedal", [7] = "SPlusNoMiss",
		[8] = "SPlusNoMissNoCheckpoints", [9] = "V", [10] = "F", [11] = "D", [12] = "C", [13] = "B", [14] = "A",
		[15] = "S", [16] = "SPlus", [17] = "SPlusINFAMOUS", [18] = "ASSMinus", [19] = "ASS", [20] = "ASSPlus"
	};

	public bool passed => value == 3 || value == 4 || (value >= 7 && value <= 9) || value > 10;
	public bool perfected => value == 4 || value == 9 || (value >= 15 && value <= 17) || value >= 19;
	public bool noCheckpoints => value == 8 || value == 16;
	public bool isNormalRank => value >= 10 && value <= 16;
	// A or better on a day level opens its night shift.
	public bool unlocksNightShift => passed && ToNormal() >= 4;

	// Position on the F (0) .. S+ (6) scale that rank descriptions are indexed with; -1 when not graded.
	public int ToNormal()
	{
		if (value >= 10 && value <= 16) return value - 10;
		switch (value)
		{
			case 3: return 1;
			case 18: case 19: return 5;
			case 4: case 7: case 8: case 9: case 17: case 20: return 6;
		}
		return -1;
	}

	// Order for "rank at least" checks: not played < failed < F .. S+.
	public int ComparativeInt() => ToNormal() >= 0 ? ToNormal() + 1 : (value == 2 || value == 5 || value == 6 ? 0 : -1);

	public static Rank FromString(string s)
	{
		s = s?.Trim() ?? "";
		if (s.EndsWith("+")) s = s.Substring(0, s.Length - 1) + "Plus";
		foreach (var kv in names)
			if (string.Equals(kv.Value, s, StringComparison.OrdinalIgnoreCase)) return new Rank(kv.Key);
		return int.TryParse(s, out int n) ? new Rank(n) : NotAvailable;
	}

	public override string ToString() => names.TryGetValue(value, out string n) ? n : value.ToString();
	public static implicit operator Rank(int value) => new Rank(value);
	public static explicit operator int(Rank rank) => rank.value;
	public static bool operator ==(Rank a, Rank b) => a.value == b.value;
	public static bool operator !=(Rank a, Rank b) => a.value != b.value;
	public static bool operator >(Rank a, Rank b) => a.value > b.value;
	public static bool operator <(Rank a, Rank b) => a.value < b.value;
	public bool Equals(Rank other) => value == other.value;
	public override bool Equals(object obj) => obj is Rank r && r.value == value;
	public override int GetHashCode() => value;
	public int CompareTo(Rank other) => value.CompareTo(other.value);
}

public static class RankType
{
	// Lowest passing grade (D) on the ToNormal() scale.
	public const int LessMiss = 1;
}
