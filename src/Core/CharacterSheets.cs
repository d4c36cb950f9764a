#pragma warning disable CA2255 // the game assembly fills these tables as it loads
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

// The built-in characters' animation sheets (scrChar.baseCharacterAnimations), read by the row and sprite headers, the
// character picker and scrChar, and the row markers of CPU rows and players (RowEntity.markersDict: frames "<name><n>",
// read by the rows and the editor's CPU pickers). Their art is not in the project: each character gets a blank one-frame
// sheet with the clips every character has, and each character and player a blank one-frame marker.
static class CharacterSheets
{
	const string Json = "{\"name\": \"{0}\", \"size\": [32, 32], \"clips\": [{1}]}";

	[ModuleInitializer]
	internal static void Fill()
	{
		string clips = string.Join(", ", new[] { "neutral", "happy", "missed", "barely" }.Select(c => $"{{\"name\": \"{c}\", \"frames\": [0], \"loop\": \"yes\", \"fps\": 12}}"));
		scrChar.baseCharacterAnimations = ((Character[])Enum.GetValues(typeof(Character))).Distinct().ToDictionary(c => c, c =>
		{
			var data = new CustomAnimationData();
			data.Setup(Json.Replace("{0}", c.ToString()).Replace("{1}", clips), new Texture2D(32, 32), null, null, null);
			return data;
		});
		Sprite blank = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
		RowEntity.markersDict = Enum.GetNames(typeof(Character)).Concat(new[] { "P1", "P2" }).ToDictionary(name => name + "1", name => blank);
	}
}
