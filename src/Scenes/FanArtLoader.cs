using System;
using System.Collections.Generic;
using UnityEngine;

// The fan art shown on the art-room canvas: Resources/FanArt/fanArt lists the pictures as JSON
// ([{"image": name in Resources/FanArt, "artist": ..., "tags": [emotion keys]}]); one is picked per day.
public static class FanArtLoader
{
	static bool loaded;
	static Texture _art;
	static string _artist = "";
	static string[] _tags = new string[0];

	public static Texture art { get { Load(); return _art; } }
	public static string artist { get { Load(); return _artist; } }
	public static string[] tags { get { Load(); return _tags; } }

	static void Load()
	{
		if (loaded) return;
		loaded = true;
		var list = Json.Deserialize(Resources.Load<TextAsset>("FanArt/fanArt")?.text ?? "[]") as List<object>;
		if (list == null || list.Count == 0) return;
		var entry = list[DateTime.Today.DayOfYear % list.Count] as Dictionary<string, object>;
		_art = Resources.Load<Texture2D>("FanArt/" + entry["image"]);
		_artist = entry.TryGetValue("artist", out object a) ? a as string : "";
		_tags = entry.TryGetValue("tags", out object t) ? (t as List<object>).ConvertAll(x => x as string).ToArray() : new string[0];
	}
}
