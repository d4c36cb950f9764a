// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup: the group tree (read from a Unity .mixer asset) and the parameter values; nothing is mixed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; internal set; }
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

		public bool ClearFloat(string name) => values.Remove(name);

		// Reads the groups of a .mixer asset (Unity's YAML): each AudioMixerGroupController's name and children, from the master group down.
		internal static AudioMixer Parse(string yaml, string name)
		{
			var names = new Dictionary<string, string>();
			var children = new Dictionary<string, List<string>>();
			string master = null;
			foreach (string doc in Regex.Split(yaml, @"^--- !u!\d+ &", RegexOptions.Multiline).Skip(1))
			{
				string id = doc.Substring(0, doc.IndexOfAny(new[] { ' ', '\r', '\n' }));
				if (doc.Contains("\nAudioMixerController:")) master = Regex.Match(doc, @"m_MasterGroup: \{fileID: (-?\d+)").Groups[1].Value;
				if (!doc.Contains("\nAudioMixerGroupController:")) continue;
				names[id] = Regex.Match(doc, @"m_Name: (.*)").Groups[1].Value.Trim();
				var list = Regex.Match(doc, @"m_Children:\s*\n((?:\s*- \{fileID: -?\d+\}.*\n?)*)").Groups[1].Value;
				children[id] = Regex.Matches(list, @"fileID: (-?\d+)").Select(m => m.Groups[1].Value).ToList();
			}
			var mixer = new AudioMixer { name = name };
			void Add(string id, string parent)
			{
				if (!names.TryGetValue(id, out string n)) return;
				string path = parent == null ? n : parent + "/" + n;
				mixer.groups.Add(new AudioMixerGroup { name = n, path = path, audioMixer = mixer });
				foreach (string c in children[id]) Add(c, path);
			}
			if (master != null) Add(master, null);
			else foreach (string id in names.Keys.Where(k => !children.Values.Any(l => l.Contains(k))).ToList()) Add(id, null);
			return mixer;
		}
	}
}
