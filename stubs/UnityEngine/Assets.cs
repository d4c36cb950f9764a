// Stand-in for UnityEngine.ScriptableObject, TextAsset and Resources: data assets; Resources.Load reads a Resources/ folder beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject() { }

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			AssetSerializer.FillDefaults(so);
			Created(so);
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		// Registers the asset and sends Awake and OnEnable, as Unity does on creation.
		internal static void Created(ScriptableObject so)
		{
			Loop.scriptableObjects.Add(so);
			foreach (string message in new[] { "Awake", "OnEnable" })
			{
				var m = so.GetType().GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				try { m?.Invoke(so, null); }
				catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text => Encoding.UTF8.GetString(data.AsSpan(data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0));
		public byte[] bytes => data;
		public override string ToString() => text;
	}

	public static class Resources
	{
		// Loaders for asset types other than TextAsset (filled by the media stand-ins): asset type -> (path without extension -> asset or null).
		internal static readonly Dictionary<Type, Func<string, Object>> loaders = new Dictionary<Type, Func<string, Object>>();
		static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
		static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt", ".md", ".ink" };

		static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (cache.TryGetValue((path, systemTypeInstance), out Object hit) && hit != null) return hit;
			string full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
			Object found = null;
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				foreach (string ext in textExtensions)
					if (File.Exists(full + ext)) { found = new TextAsset(File.ReadAllBytes(full + ext)); break; }
			}
			if (found == null && typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) && File.Exists(full + ".asset")) found = AssetSerializer.LoadAsset(full + ".asset", systemTypeInstance);
			if (found == null && systemTypeInstance.IsAssignableFrom(typeof(GameObject)) && File.Exists(full + ".prefab")) found = AssetSerializer.LoadPrefab(full + ".prefab");
			if (found == null && loaders.TryGetValue(systemTypeInstance, out Func<string, Object> exact)) found = exact(full);
			if (found == null)
				foreach (KeyValuePair<Type, Func<string, Object>> l in loaders)
					if (l.Key != systemTypeInstance && systemTypeInstance.IsAssignableFrom(l.Key) && (found = l.Value(full)) != null) break;
			if (found != null)
			{
				found.name = Path.GetFileName(path);
				cache[(path, systemTypeInstance)] = found;
			}
			return found;
		}

		// Loads at once; the request is already done when returned.
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var r = new ResourceRequest { loaded = Load(path, type) };
			r.Complete();
			return r;
		}
	}
}
