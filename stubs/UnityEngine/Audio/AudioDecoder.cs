// Stand-in for Unity's audio import: decodes WAV, AIFF/AIFC, OGG Vorbis (NVorbis) and MP3 (NLayer) into float samples.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	internal static class AudioDecoder
	{
		// Returns null when the bytes are no audio file this decoder knows, or are damaged.
		internal static AudioClip Decode(byte[] bytes, string name)
		{
			if (bytes == null || bytes.Length < 12) return null;
			string tag = Encoding.ASCII.GetString(bytes, 0, 4);
			try
			{
				if (tag == "RIFF") return Wav(bytes, name);
				if (tag == "FORM") return Aiff(bytes, name);
				if (tag == "OggS") return Stream(new NVorbis.VorbisReader(new MemoryStream(bytes), true), name);
				if (tag.StartsWith("ID3") || (bytes[0] == 0xFF && (bytes[1] & 0xE0) == 0xE0)) return Stream(new NLayer.MpegFile(new MemoryStream(bytes)), name);
			}
			catch (Exception) { }
			return null;
		}

		static AudioClip Stream(NVorbis.VorbisReader r, string name)
		{
			using (r) return Read(r.Channels, r.SampleRate, r.ReadSamples, name);
		}

		static AudioClip Stream(NLayer.MpegFile r, string name)
		{
			using (r) return Read(r.Channels, r.SampleRate, r.ReadSamples, name);
		}

		/// <summary>
		/// Decodes the whole stream into memory at once, so each clip made here holds all its
		/// samples; Unity can also keep compressed clips and decode them while they play.
		/// </summary>
		static AudioClip Read(int channels, int rate, Func<float[], int, int, int> read, string name)
		{
			var all = new List<float>();
			var buf = new float[4096 * channels];
			int n;
			while ((n = read(buf, 0, buf.Length)) > 0) all.AddRange(new ArraySegment<float>(buf, 0, n));
			if (all.Count == 0) throw new InvalidDataException("no audio frames");
			return AudioClip.FromSamples(name, all.ToArray(), channels, rate);
		}

		static AudioClip Wav(byte[] b, string name)
		{
			int channels = 0, rate = 0, bits = 0, format = 0;
			for (int p = 12; p + 8 <= b.Length;)
			{
				string id = Encoding.ASCII.GetString(b, p, 4);
				int size = (int)U32(b, p + 4, false), body = p + 8;
				if (id == "fmt ")
				{
					format = U16(b, body, false);
					channels = U16(b, body + 2, false);
					rate = (int)U32(b, body + 4, false);
					bits = U16(b, body + 14, false);
					if (format == 0xFFFE) format = U16(b, body + 24, false); // WAVE_FORMAT_EXTENSIBLE: the sub-format's tag
				}
				else if (id == "data")
				{
					if (format != 1 && format != 3) throw new InvalidDataException("unsupported WAV format " + format);
					size = Math.Min(size, b.Length - body);
					return AudioClip.FromSamples(name, Pcm(b, body, size, bits, false, format == 3), channels, rate);
				}
				p = body + size + (size & 1);
			}
			throw new InvalidDataException("WAV without data");
		}

		static AudioClip Aiff(byte[] b, string name)
		{
			bool aifc = Encoding.ASCII.GetString(b, 8, 4) == "AIFC", little = false, isFloat = false;
			int channels = 0, bits = 0, rate = 0;
			for (int p = 12; p + 8 <= b.Length;)
			{
				string id = Encoding.ASCII.GetString(b, p, 4);
				int size = (int)U32(b, p + 4, true), body = p + 8;
				if (id == "COMM")
				{
					channels = U16(b, body, true);
					bits = U16(b, body + 6, true);
					rate = (int)Extended(b, body + 8);
					if (aifc)
					{
						string kind = Encoding.ASCII.GetString(b, body + 18, 4);
						little = kind == "sowt";
						isFloat = kind == "fl32" || kind == "FL32" || kind == "fl64" || kind == "FL64";
						if (!little && !isFloat && kind != "NONE") throw new InvalidDataException("unsupported AIFC compression " + kind);
					}
				}
				else if (id == "SSND")
				{
					int start = body + 8 + (int)U32(b, body, true);
					return AudioClip.FromSamples(name, Pcm(b, start, Math.Min(size - 8, b.Length - start), bits, !little, isFloat), channels, rate);
				}
				p = body + size + (size & 1);
			}
			throw new InvalidDataException("AIFF without sound data");
		}

		static float[] Pcm(byte[] b, int start, int size, int bits, bool bigEndian, bool isFloat)
		{
			int bytes = (bits + 7) / 8, n = size / bytes;
			var s = new float[n];
			var tmp = new byte[8];
			for (int i = 0; i < n; i++)
			{
				int p = start + i * bytes;
				for (int k = 0; k < bytes; k++) tmp[k] = b[p + (bigEndian ? bytes - 1 - k : k)]; // now little-endian
				if (isFloat) s[i] = bytes == 8 ? (float)BitConverter.ToDouble(tmp, 0) : BitConverter.ToSingle(tmp, 0);
				else if (bytes == 1) s[i] = bigEndian ? (sbyte)tmp[0] / 128f : (tmp[0] - 128) / 128f; // WAV 8-bit is unsigned, AIFF signed
				else
				{
					int v = 0;
					for (int k = 0; k < bytes; k++) v |= tmp[k] << (8 * (4 - bytes + k));
					s[i] = v / 2147483648f;
				}
			}
			return s;
		}

		static int U16(byte[] b, int p, bool be) => be ? b[p] << 8 | b[p + 1] : b[p] | b[p + 1] << 8;

		static uint U32(byte[] b, int p, bool be) => be ? (uint)(b[p] << 24 | b[p + 1] << 16 | b[p + 2] << 8 | b[p + 3]) : (uint)(b[p] | b[p + 1] << 8 | b[p + 2] << 16 | b[p + 3] << 24);

		// The 80-bit IEEE extended float AIFF uses for its sample rate.
		static double Extended(byte[] b, int p)
		{
			int exp = (b[p] & 0x7F) << 8 | b[p + 1];
			ulong mant = (ulong)U32(b, p + 2, true) << 32 | U32(b, p + 6, true);
			double v = mant * Math.Pow(2, exp - 16383 - 63);
			return (b[p] & 0x80) != 0 ? -v : v;
		}
	}
}
