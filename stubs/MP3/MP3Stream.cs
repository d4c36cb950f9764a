// Stand-in for MP3Sharp's MP3Stream: an MP3 file decoded through NLayer into interleaved float samples.
using System;
using System.Collections.Generic;

namespace MP3Sharp
{
	public class MP3Stream : IDisposable
	{
		readonly NLayer.MpegFile file;
		// What a streamed read has decoded so far: NLayer's own seeking lands off the sample asked for, so reads go through this.
		readonly List<float> decoded = new List<float>();
		int readPosition;

		public MP3Stream(string fileName) { file = new NLayer.MpegFile(fileName); }

		internal int Frequency => file.SampleRate;
		internal int ChannelCount => file.Channels;
		internal int SampleCount => (int)(file.Length / sizeof(float) / file.Channels);

		internal float[] ReadAll()
		{
			var all = new float[SampleCount * ChannelCount];
			for (int total = 0, n; total < all.Length && (n = file.ReadSamples(all, total, all.Length - total)) > 0;)
				total += n;
			return all;
		}

		// Fills the buffer from the read position on, decoding as far as needed; past the end the rest is silence.
		internal void Read(float[] buffer)
		{
			var chunk = new float[1152 * 2 * 4];
			for (int n; decoded.Count < readPosition + buffer.Length && (n = file.ReadSamples(chunk, 0, chunk.Length)) > 0;)
				decoded.AddRange(new ArraySegment<float>(chunk, 0, n));
			int count = Math.Clamp(decoded.Count - readPosition, 0, buffer.Length);
			decoded.CopyTo(readPosition, buffer, 0, count);
			Array.Clear(buffer, count, buffer.Length - count);
			readPosition += buffer.Length;
		}

		internal void Seek(int sample) => readPosition = sample * file.Channels;

		public void Dispose() => file.Dispose();
	}
}
