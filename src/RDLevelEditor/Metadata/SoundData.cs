using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RDLevelEditor;
using UnityEngine;

// An x/y pair where either value may be unset ("null" in the level file).
public struct Float2
{
	public float x, y;
	public bool xUsed, yUsed;

	public Float2(float x, float y) { this.x = x; this.y = y; xUsed = yUsed = true; }
	public Float2(Vector2 vector) : this(vector.x, vector.y) { }

	public static Float2 empty => default;
	public static Float2 one => new Float2(1f, 1f);
	public static Float2 zero => new Float2(0f, 0f);

	public Vector2 ToVector2() => new Vector2(x, y);
	public static implicit operator bool(Float2 f) => f.xUsed || f.yUsed;
	public static Float2 operator *(Float2 f, float k) => new Float2(f.x * k, f.y * k) { xUsed = f.xUsed, yUsed = f.yUsed };
	public static Float2 operator /(Float2 f, float k) => new Float2(f.x / k, f.y / k) { xUsed = f.xUsed, yUsed = f.yUsed };
	public override string ToString() => $"({(xUsed ? x.ToString() : "null")}, {(yUsed ? y.ToString() : "null")})";
}

// An audio clip the editor opened (its song).
public class RDAudioClip { }

// A custom texture loaded from a level folder, with the file time it was read at.
public class CachedTexture
{
	public Texture2D texture;
	public DateTime fileLastAccessed;
	public bool isAlpha8;
}

// A sound chosen in a level event, as saved in the file: { "filename", "volume", "pitch", "pan", "offset" } (percentages, offset in ms).
public readonly struct SoundDataStruct
{
	public readonly string filename;
	public readonly int volume, pitch, pan, offset;
	public readonly bool used;

	public SoundDataStruct(string name, int volumePercentage = 100, int pitchPercentage = 100, int pan = 0, float offset = 0, bool used = true)
	{
		filename = name;
		volume = volumePercentage;
		pitch = pitchPercentage;
		this.pan = pan;
		this.offset = (int)offset;
		this.used = used;
	}

	public float offsetInSeconds => offset / 1000f;
	public bool IsExternalClip() => RDUtils.HasAudioFileExtension(filename);
	public string LocalizedName() => IsExternalClip() ? filename : RDString.GetWithCheck("enum.SoundEffect." + filename, out bool exists) is var text && exists ? text : filename;
	public string GetTooltip() => string.Join(", ", new[] { volume != 100 ? $"volume {volume}%" : null, pitch != 100 ? $"pitch {pitch}%" : null,
		pan != 0 ? $"pan {pan}" : null, offset != 0 ? $"offset {offset} ms" : null }.Where(s => s != null));

	public SoundDataStruct WithNewFilename(string name) => new SoundDataStruct(name, volume, pitch, pan, offset, used);
	public SoundDataStruct WithNewVolume(int newVolume) => new SoundDataStruct(filename, newVolume, pitch, pan, offset, used);
	public SoundDataStruct WithNewOffset(int newOffset) => new SoundDataStruct(filename, volume, pitch, pan, newOffset, used);
	public SoundDataStruct WithNewUsed(bool newUsed) => new SoundDataStruct(filename, volume, pitch, pan, offset, newUsed);
	public SoundDataStruct Validated() => new SoundDataStruct(filename, Math.Max(0, volume), Math.Max(1, pitch), Mathf.Clamp(pan, -100, 100), offset, used);

	public SoundData ToSoundData() => new SoundData(filename, "filename", "volume", "pitch", "pan", "offset", "groupSubtype", "used")
		{ volume = volume, pitch = pitch, minPitch = pitch, maxPitch = pitch, pan = pan, offset = offset, used = used };
	public static SoundDataStruct FromSoundData(SoundData data) => new SoundDataStruct(data.filename, data.volume, data.pitch, data.pan, data.offset, data.used);

	public string ToJson()
	{
		string text = $"{{\"filename\": \"{RDEditorUtils.EscapeTextForJSON(filename)}\", \"volume\": {volume}, \"pitch\": {pitch}, \"pan\": {pan}, \"offset\": {offset}";
		return text + (used ? "}" : ", \"used\": false}");
	}

	// From a sound object of the file (a bare file name is a sound at full volume).
	public static SoundDataStruct Decode(object value)
	{
		if (value is not Dictionary<string, object> dict) return new SoundDataStruct(value as string ?? "");
		int Get(string key, int fallback) => dict.TryGetValue(key, out object v) && v != null ? Convert.ToInt32(v) : fallback;
		return new SoundDataStruct(dict.TryGetValue("filename", out object name) ? name as string ?? "" : "",
			Get("volume", 100), Get("pitch", 100), Get("pan", 0), Get("offset", 0), !dict.TryGetValue("used", out object used) || Convert.ToBoolean(used));
	}

	// Older files keep a sound as a file name under key, with its settings in sibling keys ("volume", or prefix + "Volume" ...):
	// gathers them into the sound object.
	public static void MigrateLegacySound(Dictionary<string, object> dict, string key, string prefix = null)
	{
		if (!dict.TryGetValue(key, out object value) || value is not string filename) return;
		string Key(string setting) => prefix == null ? setting.ToLowerInvariant() : prefix + setting;
		var sound = new Dictionary<string, object> { ["filename"] = filename };
		foreach (string setting in new[] { "Volume", "Pitch", "Pan", "Offset" })
			if (dict.TryGetValue(Key(setting), out object settingValue)) sound[setting.ToLowerInvariant()] = settingValue;
		dict[key] = sound;
	}
}

namespace RDLevelEditor
{
	// A sound as a level event keeps it: values stored flat in the event under the key names given to the constructor.
	public class SoundData
	{
		readonly string filenameKey, volumeKey, pitchKey, panKey, offsetKey, groupSubtypeKey, usedKey;
		public string filename;
		public int volume = 100, pitch = 100, pan, offset, minPitch = 100, maxPitch = 100;
		public bool used = true;
		public GameSoundType groupSubtype;

		public SoundData(string filename, string filenameKey, string volumeKey, string pitchKey, string panKey, string offsetKey, string groupSubtypeKey, string usedKey)
		{
			this.filename = filename;
			(this.filenameKey, this.volumeKey, this.pitchKey, this.panKey, this.offsetKey, this.groupSubtypeKey, this.usedKey) =
				(filenameKey, volumeKey, pitchKey, panKey, offsetKey, groupSubtypeKey, usedKey);
		}

		public bool externalClip => IsExternalClip();
		public bool IsExternalClip() => RDUtils.HasAudioFileExtension(filename);
		// The name the conductor plays it by: external files are loaded into the audio library as "<file>*external".
		public string conductorFilename => externalClip ? Path.GetFileName(filename) + "*external" : filename;
		public float volumePercentage => volume / 100f;
		public float pitchPercentage => pitch / 100f;
		public float panPercentage => pan / 100f;
		public float minPitchPercentage => minPitch / 100f;
		public float maxPitchPercentage => maxPitch / 100f;

		public void Validate()
		{
			volume = Math.Max(0, volume);
			pitch = Math.Max(1, pitch);
			pan = Mathf.Clamp(pan, -100, 100);
		}

		public void CopyFrom(SoundData other)
		{
			(filename, volume, pitch, pan, offset, minPitch, maxPitch, used, groupSubtype) =
				(other.filename, other.volume, other.pitch, other.pan, other.offset, other.minPitch, other.maxPitch, other.used, other.groupSubtype);
		}

		public void Decode(Dictionary<string, object> dict)
		{
			int Get(string key, int fallback) => dict.TryGetValue(key, out object v) && v != null ? Convert.ToInt32(v) : fallback;
			if (dict.TryGetValue(filenameKey, out object name) && name is string text) filename = text;
			volume = Get(volumeKey, volume);
			pitch = minPitch = maxPitch = Get(pitchKey, pitch);
			pan = Get(panKey, pan);
			offset = Get(offsetKey, offset);
			if (dict.TryGetValue(groupSubtypeKey, out object subtype) && subtype is string subtypeName) groupSubtype = Enum.Parse<GameSoundType>(subtypeName);
			if (dict.TryGetValue(usedKey, out object isUsed)) used = Convert.ToBoolean(isUsed);
		}

		// The keys for the event's dictionary, without a trailing comma.
		public string Encode()
		{
			string text = RDEditorUtils.EncodeUnicodeString(filenameKey, filename) + RDEditorUtils.EncodeInt(volumeKey, volume)
				+ RDEditorUtils.EncodeInt(pitchKey, pitch) + RDEditorUtils.EncodeInt(panKey, pan) + RDEditorUtils.EncodeInt(offsetKey, offset, used && groupSubtype == 0);
			if (groupSubtype != 0) text += RDEditorUtils.EncodeString(groupSubtypeKey, groupSubtype.ToString(), used);
			return used ? text : text + RDEditorUtils.EncodeBool(usedKey, false, true);
		}

		// Loads an external file into the audio library (and the level's prepared clips) before the level plays it.
		public IEnumerator Prepare()
		{
			if (!externalClip) yield break;
			IEnumerator load = RDEditorUtils.AudioClipFromFilename(filename);
			while (load.MoveNext())
			{
				if (load.Current is RDAudioLoadResult result)
				{
					if (result.clip != null && scnGame.instance?.currentLevel != null)
						scnGame.instance.currentLevel.preparedAudioClips[conductorFilename] = result.clip;
				}
				else yield return load.Current;
			}
		}

		public void PlayImmediately(string mixerPath) =>
			scrConductor.PlayImmediately(conductorFilename, volumePercentage, RDUtils.GetMixerGroup(mixerPath), pitchPercentage, panPercentage);
	}
}
