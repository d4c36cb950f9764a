// Stand-in for AudioclipToOggEncoder (OGG Vorbis encoding through OggVorbisEncoder): no encoder is served here; EncodeToOgg reports the failure, writes no file and never calls back, so the caller's own fallback runs.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class AudioclipToOggEncoder : MonoBehaviour
{
	public IEnumerator EncodeToOgg(AudioClip clip, float start, float length, string outputPath, Action<float, MemoryStream> onProgress)
	{
		Debug.LogError($"AudioclipToOggEncoder: no OGG encoder here; {clip.name} was not encoded.");
		yield break;
	}
}

namespace OggVorbisEncoder.Setup
{
	static class StandIn { }
}
