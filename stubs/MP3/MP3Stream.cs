// Stand-in for MP3Sharp's MP3Stream: an MP3 file decoded through NLayer into interleaved float samples.
using System;

namespace MP3Sharp
{
	public class MP3Stream : IDisposable
	{
		readonly NLayer.MpegFile file;

		public MP3Stream(string fileName) { file = new NLayer.MpegFile(fileName); }

		internal int Frequency => file.SampleRate;
		internal int ChannelCount => file.Channels;
		internal int SampleCount => (int)(file.Length / sizeof(float) / file.Channels);

		// Fills the buffer from the current position; past the end the rest is silence.
		internal int Read(float[] buffer)
		{
			int total = 0, n;
			while (total < buffer.Length && (n = file.ReadSamples(buffer, total, buffer.Length - total)) > 0)
				total += n;
			Array.Clear(buffer, total, buffer.Length - total);
			return total;
		}

		// NLayer seeks to a frame start and decodes the first frames after a seek wrongly: start a few frames early and skip up to the sample.
		internal void Seek(int sample)
		{
			file.Position = Math.Max(0, sample - 4 * 1152) * file.Channels * sizeof(float);
			var skip = new float[(int)(sample * (long)file.Channels - file.Position / sizeof(float))];
			Read(skip);
		}

		public void Dispose() => file.Dispose();
	}
}
