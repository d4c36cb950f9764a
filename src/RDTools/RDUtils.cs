/*
 * Shared static helpers for text, numbers, enums, hashing, collections and files. Each helper is
 * standalone and keeps no state between calls. File helpers touch the disk directly, and the
 * deletion helper is async and retries. Some helpers pass invalid input on to the framework call
 * and let it throw. Others turn null or missing input into a neutral result: null, an empty array,
 * zero or the default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;

namespace RDTools
{
	// Strings, numbers, enums, hashing, collections and files.
	public static partial class RDUtils
	{
		public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

		public static bool NegateIf(this bool value, bool negate) => negate ? !value : value;

		/// <summary>
		/// Works for negative values as well, for example -1 wrapped to 4 gives ((-1 % 4) + 4) % 4
		/// = 3, where a plain % would give -1.
		/// </summary>
		public static int Wrap(this int value, int length) => ((value % length) + length) % length;

		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;

		public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

		public static bool WithinSmallMargin(double a, double b) => Math.Abs(a - b) < 0.0001;

		/// <summary>
		/// For example, 7 with multiple 5 gives ceil(1.4) * 5 = 10, and an exact multiple such as
		/// 10 stays 10.
		/// </summary>
		public static double CeilToNearestMultiple(double value, float multiple) => Math.Ceiling(value / multiple) * multiple;

		/// <summary>
		/// Gives a playback rate: +12 semitones gives 2 (an octave up), -12 gives 0.5, and 0 gives
		/// 1.
		/// </summary>
		public static float PitchSemitonesToPercent(float semitones) => Mathf.Pow(2f, semitones / 12f);

		public static double StandardDeviation(List<float> values)
		{
			// Returns 0 for an empty list rather than dividing by zero.
			if (values.Count == 0) return 0.0;
			double mean = values.Average();
			// Population deviation: the squared distances are divided by Count, not Count - 1. For
			// example, {1, 3} has mean 2 and gives sqrt((1 + 1) / 2) = 1.
			return Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / values.Count);
		}

		/// <summary>
		/// Invariant culture, so 0.25 always reads "250ms" whatever the system locale.
		/// </summary>
		public static string ToMilliseconds(float seconds) => Mathf.RoundToInt(seconds * 1000f).ToString(CultureInfo.InvariantCulture) + "ms";

		/// <summary>
		/// \s+ also matches tabs and line breaks, so every kind of whitespace is removed, not only
		/// spaces.
		/// </summary>
		public static string TrimAllSpaces(this string s) => s == null ? null : Regex.Replace(s, @"\s+", "");

		/// <summary>
		/// Carriage returns are dropped before newlines become spaces, so a Windows "\r\n" becomes
		/// a single space, not two.
		/// </summary>
		public static string RemoveNewLines(string s) => s?.Replace("\r", "").Replace("\n", " ");

		public static string RemoveRichTextColorTags(string s) => s == null ? null : Regex.Replace(s, @"</?color(=[^>]*)?>", "", RegexOptions.IgnoreCase);

		// Cuts to at most maxBytes bytes of UTF-8 without splitting a character.
		public static string TruncateAnyEncoding(string s, int maxBytes)
		{
			if (s == null || Encoding.UTF8.GetByteCount(s) <= maxBytes) return s;
			var sb = new StringBuilder();
			int bytes = 0;
			// Walks text elements rather than chars, so a surrogate pair or a base letter with its
			// combining marks is kept or cut as a whole.
			var e = StringInfo.GetTextElementEnumerator(s);
			while (e.MoveNext())
			{
				string element = e.GetTextElement();
				bytes += Encoding.UTF8.GetByteCount(element);
				// Stops at the first element that would pass the limit, so the result can fall a
				// few bytes short of maxBytes.
				if (bytes > maxBytes) break;
				sb.Append(element);
			}
			return sb.ToString();
		}

		public static void AppendMany(StringBuilder sb, params string[] parts)
		{
			foreach (string part in parts) sb.Append(part);
		}

		public static string SanitizeFileName(string name)
		{
			if (name == null) return null;
			// The extra characters are also removed on platforms whose own invalid list is
			// shorter, so names come out the same everywhere.
			foreach (char c in Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }))
				name = name.Replace(c.ToString(), "");
			// Trailing dots are dropped after trimming spaces.
			return name.Trim().TrimEnd('.');
		}

		// By name (any case) or number; the default when the text names no value of T.
		public static T ParseEnum<T>(string s, T defaultValue = default) => ParseEnum(s, out bool ok, defaultValue);

		public static T ParseEnum<T>(string s, out bool success) => ParseEnum(s, out success, default(T));

		static T ParseEnum<T>(string s, out bool success, T defaultValue)
		{
			object value = null;
			// Name matching ignores case and surrounding spaces; null or empty text fails without
			// calling Enum.TryParse.
			success = !string.IsNullOrEmpty(s) && Enum.TryParse(typeof(T), s.Trim(), true, out value);
			return success ? (T)value : defaultValue;
		}

		public static T DecodeEnum<T>(this string s) => ParseEnum<T>(s);

		/// <summary>
		/// Invariant culture, so "1.5" always parses with a dot as the decimal separator; null or
		/// malformed text throws rather than returning a default.
		/// </summary>
		public static float DecodeFloat(this string s) => float.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

		public static int DecodeInt(this string s) => int.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);

		public static T[] GetValues<T>() => (T[])Enum.GetValues(typeof(T));

		/// <summary>
		/// Unity's integer Range excludes its maximum, so every index from 0 to Length - 1 can come
		/// out; an empty array throws.
		/// </summary>
		public static T GetRandomItem<T>(params T[] items) => items[UnityEngine.Random.Range(0, items.Length)];

		// The same strings give the same hash on every run and machine.
		public static string GetHash(params string[] byteStrings)
		{
			// Joining with a unit separator keeps ("ab", "c") and ("a", "bc") apart; null entries
			// hash as empty strings.
			string joined = string.Join("\u001f", byteStrings.Select(s => s ?? ""));
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(joined));
				// Lowercase hex of the 16-byte MD5 digest, so always 32 characters.
				return string.Concat(hash.Select(b => b.ToString("x2")));
			}
		}

		public static Dictionary<TKey, TValue> Filter<TKey, TValue>(Dictionary<TKey, TValue> dict, Func<KeyValuePair<TKey, TValue>, bool> predicate)
			=> dict.Where(predicate).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

		public static T GetLastObject<T>(this List<T> list) => list.Count == 0 ? default : list[list.Count - 1];

		public static T Pop<T>(this List<T> list)
		{
			// Throws on an empty list, unlike GetLastObject, which returns default.
			T item = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			return item;
		}

		// Adds what was actually made (a sound that failed to play is not kept) and hands it back.
		public static T RDAdd<T>(this List<T> list, T item)
		{
			if (item != null) list.Add(item);
			return item;
		}

		public static void RDAdd<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value)
		{
			// A null key is skipped instead of throwing, and an existing key is overwritten.
			if (key != null) dict[key] = value;
		}

		public static bool TryGetValueAs<TKey, TValue, T>(this Dictionary<TKey, TValue> dict, TKey key, out T value, T defaultValue = default)
		{
			// Returns false both when the key is missing and when the stored value is not a T; in
			// either case value is set to defaultValue.
			if (dict.TryGetValue(key, out TValue raw) && raw is T typed)
			{
				value = typed;
				return true;
			}
			value = defaultValue;
			return false;
		}

		/// <summary>
		/// The arguments run in the opposite order to Path.GetRelativePath: the path first, then
		/// the base folder.
		/// </summary>
		public static string GetRelativePath(string path, string relativeTo) => Path.GetRelativePath(relativeTo, path);

		// "dir/name" + ".ext" -> the first of "dir/name.ext", "dir/name (1).ext", ... that does not exist.
		public static string GetAvailableFilename(string path, string extension)
		{
			// Strips an extension already on the path, so "dir/name.ext" does not become
			// "dir/name.ext.ext".
			if (!string.IsNullOrEmpty(extension) && path.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
				path = path.Substring(0, path.Length - extension.Length);
			string candidate = path + extension;
			// For example, with "a.png" and "a (1).png" taken, the result is "a (2).png".
			for (int i = 1; File.Exists(candidate); i++) candidate = $"{path} ({i}){extension}";
			return candidate;
		}

		public static string GetAvailableDirectoryName(string path)
		{
			string candidate = path;
			for (int i = 1; Directory.Exists(candidate); i++) candidate = $"{path} ({i})";
			return candidate;
		}

		public static string[] GetFilesWithExtension(string directory, string extension)
			=> Directory.Exists(directory) ? Directory.GetFiles(directory, "*." + extension.TrimStart('.')) : new string[0];

		static bool HasExtension(string path, string[] extensions)
		{
			string ext = Path.GetExtension(path ?? "").TrimStart('.');
			// Patterns such as "*.ogg" and ".ogg" both match "file.OGG"; a path with no extension
			// never matches.
			return ext.Length > 0 && extensions.Any(e => string.Equals(e.TrimStart('*', '.'), ext, StringComparison.OrdinalIgnoreCase));
		}

		public static bool HasAudioFileExtension(string path) => HasExtension(path, GC.SupportedAudioFiles);

		public static bool HasImageFileExtension(string path) => HasExtension(path, GC.SupportedImageFiles);

		public static AudioType GetAudioType(string extension)
		{
			// Case-insensitive and the leading dot is optional, so ".WAV" gives WAV.
			switch ((extension ?? "").TrimStart('.').ToLowerInvariant())
			{
				case "ogg": return AudioType.OGGVORBIS;
				case "wav": return AudioType.WAV;
				case "mp3": return AudioType.MPEG;
				case "aif":
				case "aiff": return AudioType.AIFF;
				default: return AudioType.UNKNOWN;
			}
		}

		// Width and height from a PNG or JPEG header, without decoding the image.
		public static Vector2Int GetImageDimensions(string path)
		{
			// Reads the whole file into memory; a missing file throws.
			byte[] data = File.ReadAllBytes(path);
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
				return new Vector2Int(BigEndian(data, 16, 4), BigEndian(data, 20, 4));
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				// Walks JPEG segments by their length fields while each one starts with 0xFF.
				while (i + 9 < data.Length && data[i] == 0xFF)
				{
					byte marker = data[i + 1];
					int length = BigEndian(data, i + 2, 2);
					// Start-of-frame markers run from C0 to CF, leaving out C4, C8 and CC. In a
					// frame segment the height sits at offset 5 and the width at offset 7.
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
						return new Vector2Int(BigEndian(data, i + 7, 2), BigEndian(data, i + 5, 2));
					i += 2 + length;
				}
			}
			// Unrecognised formats, and JPEGs where no frame header is found, give 0 x 0.
			return Vector2Int.zero;
		}

		static int BigEndian(byte[] data, int offset, int count)
		{
			int value = 0;
			// For example, bytes 01 F4 give (1 << 8) | 0xF4 = 500.
			for (int i = 0; i < count; i++) value = (value << 8) | data[offset + i];
			return value;
		}

		// Clears read-only and other attributes so the folder can be deleted.
		public static void SetDirectoryAttributes(string path)
		{
			var dir = new DirectoryInfo(path);
			// Covers every file and subfolder at any depth, then the folder itself.
			foreach (FileSystemInfo info in dir.EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
				info.Attributes = info is DirectoryInfo ? FileAttributes.Directory : FileAttributes.Normal;
			dir.Attributes = FileAttributes.Directory;
		}

		// Returns null when the folder is gone, else the last error.
		public static async Task<string> TryDeleteDirectory(string path, int attempts, int delayMilliseconds)
		{
			string error = null;
			for (int i = 0; i < attempts; i++)
			{
				try
				{
					// A folder that is already missing counts as success.
					if (Directory.Exists(path)) Directory.Delete(path, true);
					return null;
				}
				catch (Exception e)
				{
					error = e.Message;
				}
				// Waits after every failed attempt, including the last one. With zero attempts it
				// returns null without trying.
				await Task.Delay(delayMilliseconds);
			}
			return error;
		}

		// Opens the OS file manager on the folder (or the folder holding the file).
		public static void RevealInExplorer(string path)
		{
			if (string.IsNullOrEmpty(path)) return;
			// For a file, the file manager opens on the folder that holds it.
			string target = File.Exists(path) ? Path.GetDirectoryName(path) : path;
			try
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true });
			}
			catch (Exception e)
			{
				// Failures are logged, not thrown.
				Debug.LogWarning("RevealInExplorer: cannot open " + target + ": " + e.Message);
			}
		}

		public static (int, int, int) GetDateOfChineseNewYear()
		{
			var calendar = new ChineseLunisolarCalendar();
			// Day 1 of month 1 of the lunisolar year numbered like the current local year,
			// converted to a Gregorian (year, month, day).
			DateTime date = calendar.ToDateTime(DateTime.Now.Year, 1, 1, 0, 0, 0, 0);
			return (date.Year, date.Month, date.Day);
		}
	}
}
