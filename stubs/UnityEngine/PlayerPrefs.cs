// Stand-in for UnityEngine.PlayerPrefs: typed key/value settings kept in a JSON file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// Each value is stored as [kind, text] with kind "i", "f" or "s".
		static Dictionary<string, string[]> prefs;
		/// <summary>
		/// Unity keeps prefs in platform storage, such as the registry on Windows, but this stub
		/// keeps them in one JSON file under persistentDataPath, which is read once and written by
		/// Save or at process exit.
		/// </summary>
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Dictionary<string, string[]> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				try { prefs = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)) : null; }
				catch (Exception e) when (e is JsonException || e is IOException) { Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message); }
				prefs ??= new Dictionary<string, string[]>();
				AppDomain.CurrentDomain.ProcessExit += (_, _) => Save();
				return prefs;
			}
		}

		static string Get(string key, string kind) => Prefs.TryGetValue(key, out string[] v) && v.Length == 2 && v[0] == kind ? v[1] : null;

		public static void SetInt(string key, int value) => Prefs[key] = new[] { "i", value.ToString(CultureInfo.InvariantCulture) };
		public static void SetFloat(string key, float value) => Prefs[key] = new[] { "f", value.ToString("R", CultureInfo.InvariantCulture) };
		public static void SetString(string key, string value) => Prefs[key] = new[] { "s", value ?? "" };
		public static int GetInt(string key, int defaultValue = 0) => Get(key, "i") is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, "f") is string s ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Get(key, "s") ?? defaultValue;
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static void DeleteKey(string key) => Prefs.Remove(key);
		public static void DeleteAll() => Prefs.Clear();

		public static void Save()
		{
			if (prefs == null) return;
			File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
		}
	}
}
