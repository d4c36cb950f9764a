// Stand-in for UnityEngine.AudioClip: interleaved float samples in memory, or a stream fed by a reader callback.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public delegate void PCMReaderCallback(float[] data);
		public delegate void PCMSetPositionCallback(int position);

		float[] data; // null for a streamed clip
		PCMReaderCallback reader;
		PCMSetPositionCallback setPosition;

		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length => frequency == 0 ? 0f : (float)samples / frequency;

		internal static AudioClip FromSamples(string name, float[] data, int channels, int frequency)
			=> new AudioClip { name = name, data = data, channels = channels, frequency = frequency, samples = data.Length / channels };

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback = null, PCMSetPositionCallback pcmsetpositioncallback = null)
		{
			var clip = new AudioClip { name = name, channels = channels, frequency = frequency, samples = lengthSamples, reader = pcmreadercallback, setPosition = pcmsetpositioncallback };
			if (stream && pcmreadercallback != null) return clip;
			clip.data = new float[lengthSamples * channels];
			if (pcmreadercallback == null) return clip;
			// A clip made from a callback is filled at once, in blocks, as Unity does.
			pcmsetpositioncallback?.Invoke(0);
			for (int pos = 0; pos < clip.data.Length;)
			{
				var block = new float[System.Math.Min(4096 * channels, clip.data.Length - pos)];
				pcmreadercallback(block);
				block.CopyTo(clip.data, pos);
				pos += block.Length;
			}
			return clip;
		}

		// Reads from offsetSamples on, wrapping round to the start past the end.
		public bool GetData(float[] data, int offsetSamples)
		{
			if (this.data == null)
			{
				setPosition?.Invoke(offsetSamples);
				reader(data);
				return true;
			}
			if (this.data.Length == 0) return false;
			for (int i = 0, n = this.data.Length, p = offsetSamples * channels % n; i < data.Length; i++, p = (p + 1) % n) data[i] = this.data[p];
			return true;
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			if (this.data == null || this.data.Length == 0) return false;
			for (int i = 0, n = this.data.Length, p = offsetSamples * channels % n; i < data.Length; i++, p = (p + 1) % n) this.data[p] = data[i];
			return true;
		}
	}
}
