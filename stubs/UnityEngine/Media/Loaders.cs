// Stand-in for Unity's import of media assets: Resources.Load finds audio clips (.ogg .wav .aif .aiff .mp3), textures and sprites (.png .jpg .jpeg) and audio mixers (.mixer) by file.
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.Audio;

namespace UnityEngine
{
	static class MediaLoaders
	{
		static string Find(string path, params string[] extensions) => extensions.Select(e => path + e).FirstOrDefault(File.Exists);

		static Texture2D LoadTexture(string path)
		{
			string file = Find(path, ".png", ".jpg", ".jpeg");
			var tex = new Texture2D(2, 2);
			return file != null && tex.LoadImage(File.ReadAllBytes(file)) ? tex : null;
		}

#pragma warning disable CA2255 // the stand-in assembly registers its loaders when it loads
		[ModuleInitializer]
		internal static void Register()
		{
			Resources.loaders[typeof(AudioClip)] = path => Find(path, ".ogg", ".wav", ".aif", ".aiff", ".mp3") is string f ? AudioDecoder.Decode(File.ReadAllBytes(f), Path.GetFileName(path)) : null;
			Resources.loaders[typeof(Texture2D)] = LoadTexture;
			// A texture imported as a sprite: the whole image, pivot at the centre, 100 pixels per unit (Unity's import defaults).
			Resources.loaders[typeof(Sprite)] = path => LoadTexture(path) is Texture2D t ? Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f), 100f) : null;
			Resources.loaders[typeof(AudioMixer)] = path => Find(path, ".mixer") is string f ? AudioMixer.Parse(File.ReadAllText(f), Path.GetFileName(path)) : null;
		}
	}
}
