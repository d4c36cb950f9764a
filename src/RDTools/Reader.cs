using System;
using System.Globalization;
using System.IO;
using UnityEngine;

// Where dialogue fetched from outside the build is kept, and which of two fetches is newer.
public static class Reader
{
	public static string externalDialoguesDataPath => Path.Combine(Application.persistentDataPath, "Dialogues");

	// Timestamps as written in the fetch files; compared as dates when both read as dates, else as text.
	public static bool IsTimestampMoreRecent(string timestamp, string than)
	{
		timestamp = (timestamp ?? "").Trim();
		than = (than ?? "").Trim();
		if (DateTime.TryParse(timestamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime a)
			&& DateTime.TryParse(than, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime b))
			return a > b;
		return string.CompareOrdinal(timestamp, than) > 0;
	}
}
