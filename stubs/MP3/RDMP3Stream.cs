// Stand-in for the game's RDMP3Stream: an AudioClip streamed from an MP3 file, decoded on demand as the clip is read.
using System.IO;
using MP3Sharp;
using UnityEngine;

public class RDMP3Stream
{
	readonly string path;
	MP3Stream stream;

	public RDMP3Stream(string path) { this.path = path; }

	public AudioClip CreateMP3Stream()
	{
		stream = new MP3Stream(path);
		return AudioClip.Create(Path.GetFileNameWithoutExtension(path), stream.SampleCount, stream.ChannelCount, stream.Frequency, true,
			data => stream.Read(data), position => stream.Seek(position));
	}
}
