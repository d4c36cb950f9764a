using System;
using System.Collections.Generic;
using UnityEngine;

// Per-sound data of the built-in audio: where its beat falls in the file, its loudness, its Resources folder.
public class RDSongOffsets : ScriptableObject
{
	[Serializable]
	public class SongOffset
	{
		public string name = "";
		public float offset;
		public float volume = 1f;
		public string folder = "";
	}

	static RDSongOffsets _instance;
	static readonly SongOffset none = new SongOffset();
	public List<SongOffset> songs = new List<SongOffset>();

	public static RDSongOffsets instance => _instance != null ? _instance : _instance = Resources.Load<RDSongOffsets>("RDSongOffsets") ?? CreateInstance<RDSongOffsets>();

	// The entry of a sound by file name (a path or an "snd" prefix is ignored); a sound not listed has none of either.
	public SongOffset Get(string sound)
	{
		string name = System.IO.Path.GetFileName(sound ?? "");
		foreach (SongOffset s in songs)
			if (s.name == name || "snd" + s.name == name || s.name == "snd" + name) return s;
		return none;
	}
}
