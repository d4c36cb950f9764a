// Stand-in for MP3SharpUnity: loads a whole MP3 file into an AudioClip.
using System.IO;
using MP3Sharp;
using UnityEngine;

public static class MP3SharpUnity
{
	public static AudioClip CreateAudioClipUsingMP3File(string path)
	{
		using var stream = new MP3Stream(path);
		float[] samples = stream.ReadAll();
		AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), stream.SampleCount, stream.ChannelCount, stream.Frequency, false);
		clip.SetData(samples, 0);
		return clip;
	}
}
