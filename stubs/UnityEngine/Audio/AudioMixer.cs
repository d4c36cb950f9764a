// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup: the group tree (read from a .mixer file beside the program) and the parameter values; nothing is mixed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		internal string path;
	}

	public class AudioMixer : Object
	{
		internal readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
		readonly Dictionary<string, float> values = new Dictionary<string, float>();

		public AudioMixerGroup[] FindMatchingGroups(string subPath)
			=> groups.Where(g => g.path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();

		public bool SetFloat(string name, float value) { values[name] = value; return true; }

		public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);

		// Reads a mixer's groups: one group path per line (Master/Music/MenuMusic); '#' starts a comment.
		internal static AudioMixer Parse(string text, string name)
		{
			var mixer = new AudioMixer { name = name };
			foreach (string line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#'))
				mixer.groups.Add(new AudioMixerGroup { name = line.Substring(line.LastIndexOf('/') + 1), path = line });
			return mixer;
		}
	}
}
