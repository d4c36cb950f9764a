/*
 * Keeps all save data in PrefsFile objects, each an in-memory string dictionary that is loaded
 * from its JSON file when constructed and rewritten whole on Save. The static field initializers
 * create these objects, so every file is read on first use of Persistence, before the static
 * constructor sets up calibration. The current slot index is itself a setting. Through it, the
 * private slot property points each story call at one of the slot files. Arm skins are built
 * lazily for each slot and player, and slot copy or delete rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

// All save data, kept as JSON files under DataPath and read back at start:
//   settings.json      options of the pause menu and the editor, calibration, window state, achievements
//   slot0..2.json      story progress of each save slot (ranks, cutscenes seen, scores, Rhythm Weightlifter)
//   customLevels.json  ranks of custom levels by content hash and speed
public static partial class Persistence
{
	/// <summary>
	/// Sets the size of slotPrefs and of the skins array, and the 0 to 2 range that
	/// currentSlotIndex is clamped to.
	/// </summary>
	public const int SlotCount = 3;

	// A JSON object of string values; numbers and enums are stored with invariant formatting / by name.
	public sealed class PrefsFile
	{
		private readonly string fileName;
		/// <summary>
		/// Every value is held as a string. The typed getters parse on each read and fall back to
		/// their default.
		/// </summary>
		private readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public PrefsFile(string fileName)
		{
			this.fileName = fileName;
			// Loading in the constructor means the data is ready as soon as the object exists.
			Load();
		}

		public string path => Path.Combine(DataPath, fileName);

		public void Load()
		{
			// Clearing first makes a reload drop keys that are absent from the file. A missing
			// file leaves the object empty, so every getter returns its default.
			values.Clear();
			if (!File.Exists(path)) return;
			try
			{
				var read = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
				// A file holding JSON null deserializes to null and leaves the object empty. On a
				// parse or IO error the entries also stay empty, and other exception types
				// propagate.
				if (read != null) foreach (var kv in read) values[kv.Key] = kv.Value;
			}
			catch (Exception e) when (e is JsonException || e is IOException)
			{
				Debug.LogWarning($"Persistence: could not read {path} ({e.Message}); starting from defaults.");
			}
		}

		public void Save()
		{
			// CreateDirectory does nothing when the folder exists. The write replaces the whole
			// file with the current entries.
			Directory.CreateDirectory(DataPath);
			File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
		}

		public void Clear() => values.Clear();
		public void CopyFrom(PrefsFile other)
		{
			values.Clear();
			foreach (var kv in other.values) values[kv.Key] = kv.Value;
		}
		/// <summary>
		/// Returns a copy, so callers can Remove while they iterate.
		/// </summary>
		public IEnumerable<string> Keys => values.Keys.ToList();
		public void Remove(string key) => values.Remove(key);

		public string GetString(string key, string def = "") => values.TryGetValue(key, out string v) ? v : def;
		/// <summary>
		/// A missing key or a non-number such as "abc" returns def.
		/// </summary>
		public int GetInt(string key, int def) => values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int r) ? r : def;
		public float GetFloat(string key, float def) => values.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float r) ? r : def;
		public bool GetBool(string key, bool def) => values.TryGetValue(key, out string v) && bool.TryParse(v, out bool r) ? r : def;
		public T GetEnum<T>(string key, T def) where T : struct, Enum => values.TryGetValue(key, out string v) && Enum.TryParse(v, out T r) ? r : def;

		/// <summary>
		/// A null value is stored as an empty string.
		/// </summary>
		public void Set(string key, string value) => values[key] = value ?? "";
		public void Set(string key, int value) => values[key] = value.ToString(CultureInfo.InvariantCulture);
		/// <summary>
		/// The "R" format round-trips, so GetFloat returns the exact value saved.
		/// </summary>
		public void Set(string key, float value) => values[key] = value.ToString("R", CultureInfo.InvariantCulture);
		public void Set(string key, bool value) => values[key] = value ? "true" : "false";
		public void Set<T>(string key, T value) where T : struct, Enum => values[key] = value.ToString();
	}

	public static string DataPath => Application.persistentDataPath;

	public static readonly PrefsFile generalPrefs = new PrefsFile("settings.json");
	private static readonly PrefsFile customLevelPrefs = new PrefsFile("customLevels.json");
	private static readonly PrefsFile[] slotPrefs = Enumerable.Range(0, SlotCount).Select(i => new PrefsFile($"slot{i}.json")).ToArray();
	private static ArmSkin[,] _skins;

	// Start: the files above are read; calibration gets its platform presets the first time.
	static Persistence()
	{
		// Exceptions here are logged, not rethrown. A throw from a static constructor would leave
		// the whole type unusable.
		try { RDCalibration.Setup(); }
		catch (Exception e) { Debug.LogException(e); }
	}

	public static int currentSlotIndex
	{
		// The stored value is clamped on each read, so 7 reads as 2, -1 reads as 0 and a missing
		// key reads as 0.
		get => Mathf.Clamp(generalPrefs.GetInt("currentSlot", 0), 0, SlotCount - 1);
		set => SetSetting("currentSlot", Mathf.Clamp(value, 0, SlotCount - 1));
	}

	private static PrefsFile slot => slotPrefs[currentSlotIndex];
	/// <summary>
	/// A negative index means the current slot. An index of SlotCount or above throws.
	/// </summary>
	private static PrefsFile Slot(int index) => index < 0 ? slot : slotPrefs[index];

	// Settings are written through to disk at once; slot progress is written by SaveCurrentSlot / SaveAll.
	private static void SetSetting(string key, bool value) { generalPrefs.Set(key, value); generalPrefs.Save(); }
	private static void SetSetting(string key, int value) { generalPrefs.Set(key, value); generalPrefs.Save(); }
	private static void SetSetting(string key, float value) { generalPrefs.Set(key, value); generalPrefs.Save(); }
	private static void SetSetting(string key, string value) { generalPrefs.Set(key, value); generalPrefs.Save(); }
	private static void SetSetting<T>(string key, T value) where T : struct, Enum { generalPrefs.Set(key, value); generalPrefs.Save(); }
	private static bool Bool(string key, bool def) => generalPrefs.GetBool(key, def);
	private static int Int(string key, int def) => generalPrefs.GetInt(key, def);

	public static void SaveCurrentSlot() => slot.Save();

	/// <summary>
	/// Writes the settings file, the custom-levels file and all three slot files.
	/// </summary>
	public static void SaveAll()
	{
		generalPrefs.Save();
		customLevelPrefs.Save();
		foreach (PrefsFile s in slotPrefs) s.Save();
	}

	public static void Copy(int from, int to, bool copyDrawings)
	{
		// This guard matters because CopyFrom clears the target before reading the source, so
		// copying a slot onto itself would empty it.
		if (from == to) return;
		slotPrefs[to].CopyFrom(slotPrefs[from]);
		slotPrefs[to].Save();
		if (copyDrawings)
		{
			foreach (RDPlayer player in new[] { RDPlayer.P1, RDPlayer.P2 })
			{
				string source = ArmSkin.GetDrawingPath(player, from), target = ArmSkin.GetDrawingPath(player, to);
				// The target's drawing ends up matching the source: it is overwritten when the
				// source has one and deleted when it does not.
				if (File.Exists(source)) File.Copy(source, target, true);
				else if (File.Exists(target)) File.Delete(target);
			}
			ReloadSkins(to);
		}
	}

	public static void DeleteSlotData(int index)
	{
		// The cleared slot is saved as an empty object, not deleted. Its drawings are then removed
		// and its skins rebuilt.
		slotPrefs[index].Clear();
		slotPrefs[index].Save();
		foreach (RDPlayer player in new[] { RDPlayer.P1, RDPlayer.P2 })
		{
			string drawing = ArmSkin.GetDrawingPath(player, index);
			if (File.Exists(drawing)) File.Delete(drawing);
		}
		ReloadSkins(index);
	}

	// Starts the current slot afresh (the booth's "start afresh").
	public static void DeleteSavedData()
	{
		// Only the current slot's entries are cleared. Drawings and loaded skins stay, unlike
		// DeleteSlotData.
		slot.Clear();
		slot.Save();
	}

	public static ArmSkin[,] skins
	{
		get
		{
			// The array must exist before ReloadSkins runs, because ReloadSkins does nothing while
			// _skins is null.
			if (_skins == null)
			{
				_skins = new ArmSkin[SlotCount, 2];
				for (int i = 0; i < SlotCount; i++) ReloadSkins(i);
			}
			return _skins;
		}
	}

	private static void ReloadSkins(int index)
	{
		// Before the first skins access there is nothing to refresh; the lazy build loads every
		// slot then.
		if (_skins == null) return;
		_skins[index, 0] = new ArmSkin(index, RDPlayer.P1);
		_skins[index, 1] = new ArmSkin(index, RDPlayer.P2);
		_skins[index, 0].Load();
		_skins[index, 1].Load();
	}

	/// <summary>
	/// Follows currentSlotIndex, so changing slots changes which skin is returned.
	/// </summary>
	public static ArmSkin p1Skin => skins[currentSlotIndex, 0];
	public static ArmSkin p2Skin => skins[currentSlotIndex, 1];
}
