// Stand-in for UnityEngine.SceneManagement: scenes are not written, so loading a scene makes one root GameObject named after it,
// carrying the game's MonoBehaviour of that name when there is one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene : IEquatable<Scene>
	{
		readonly int id;
		internal Scene(int handle) { id = handle; }
		SceneManager.Data D => SceneManager.Find(id);
		public int handle => id;
		public string name => D?.name;
		public bool isLoaded => D?.loaded ?? false;
		public bool IsValid() => D != null;
		public GameObject[] GetRootGameObjects() => D?.roots.ConvertAll(t => t.gameObject).ToArray() ?? Array.Empty<GameObject>();
		public bool Equals(Scene o) => id == o.id;
		public override bool Equals(object o) => o is Scene s && s.id == id;
		public override int GetHashCode() => id;
	}

	// No build settings exist here: every scene is loaded by name.
	public static class SceneUtility
	{
		public static string GetScenePathByBuildIndex(int buildIndex) => "";
	}

	public static class SceneManager
	{
		internal sealed class Data
		{
			public int handle;
			public string name;
			public bool loaded = true, placeholder;
			public readonly List<Transform> roots = new List<Transform>();
		}

		sealed class Pending
		{
			public string name;
			public LoadSceneMode mode;
			public AsyncOperation op;
			public Scene unload;
		}

		static int lastHandle;
		static readonly List<Data> scenes = new List<Data>();
		static readonly Data dontDestroy = new Data { handle = --lastHandle, name = "DontDestroyOnLoad" };
		static readonly List<Pending> pending = new List<Pending>();
		internal static int activeHandle;
		static bool assembliesLoaded, loading;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		static SceneManager()
		{
			// Objects made before the first load live in an untitled scene that the first loaded scene takes over.
			var first = new Data { handle = ++lastHandle, name = "", placeholder = true };
			scenes.Add(first);
			activeHandle = first.handle;
		}

		internal static Data Find(int handle) => handle == dontDestroy.handle ? dontDestroy : scenes.Find(s => s.handle == handle);

		public static int sceneCount => scenes.Count;
		public static int sceneCountInBuildSettings => 0;
		public static Scene GetActiveScene() => new Scene(activeHandle);
		public static Scene GetSceneByName(string name) => new Scene(scenes.Find(s => s.name == name)?.handle ?? 0);
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded || scene.handle == dontDestroy.handle) return false;
			activeHandle = scene.handle;
			return true;
		}

		// Inside a frame (or a load) the load happens at the end of the frame, as Unity loads "in the next frame"; outside one it happens now.
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (Loop.inFrame || loading) pending.Add(new Pending { name = sceneName, mode = mode });
			else Load(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation { progress = 0.9f };
			pending.Add(new Pending { name = sceneName, mode = mode, op = op });
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			if (!scene.IsValid() || scenes.Count < 2) return null;
			var op = new AsyncOperation();
			pending.Add(new Pending { unload = scene, op = op });
			return op;
		}

		internal static void ProcessPending()
		{
			foreach (Pending p in pending.ToArray())
			{
				if (p.op != null && !p.op.allowSceneActivation) continue;
				pending.Remove(p);
				if (p.name != null) Load(p.name, p.mode); else Unload(Find(p.unload.handle));
				p.op?.Complete();
			}
		}

		// The first scene: the hooks run once it is the active scene, before its objects wake (Unity's BeforeSceneLoad).
		internal static void LoadFirst(string name, Action beforeAwake) => Load(name, LoadSceneMode.Single, beforeAwake);

		static void Load(string name, LoadSceneMode mode, Action beforeAwake = null)
		{
			var data = new Data { handle = ++lastHandle, name = name };
			if (mode == LoadSceneMode.Single)
			{
				foreach (Data old in scenes.ToArray())
				{
					if (old.placeholder) { foreach (Transform t in old.roots) { t.gameObject.sceneHandle = data.handle; data.roots.Add(t); } scenes.Remove(old); }
					else Unload(old);
				}
			}
			scenes.Add(data);
			if (mode == LoadSceneMode.Single)
			{
				Time.levelLoadTime = Time.time;
				SetActiveScene(new Scene(data.handle));
			}
			beforeAwake?.Invoke();
			var go = new GameObject(name, false);
			AddRoot(go, data.handle);
			Type script = FindScript(name);
			loading = true;
			try
			{
				if (script != null) go.AddComponent(script);
				sceneLoaded?.Invoke(new Scene(data.handle), mode);
			}
			finally { loading = false; }
		}

		static void Unload(Data d)
		{
			if (d == null || !scenes.Contains(d)) return;
			foreach (Transform t in d.roots.ToArray()) Loop.DestroyNow(t.gameObject);
			d.loaded = false;
			scenes.Remove(d);
			if (activeHandle == d.handle && scenes.Count > 0) activeHandle = scenes[0].handle;
		}

		// The game's MonoBehaviour named like the scene, in any assembly loaded or lying beside the program.
		static Type FindScript(string name)
		{
			LoadAssembliesBesideProgram();
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
				foreach (Type t in types)
					if (t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition) return t;
			}
			return null;
		}

		// Loads the assemblies beside the program that use this engine, so scene scripts and load hooks are found even if the host never touched them.
		internal static void LoadAssembliesBesideProgram()
		{
			if (assembliesLoaded) return;
			assembliesLoaded = true;
			string me = typeof(Object).Assembly.GetName().Name;
			var loaded = new HashSet<string>();
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) loaded.Add(a.GetName().Name);
			foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
			{
				try
				{
					using var pe = new PEReader(File.OpenRead(file));
					if (!pe.HasMetadata) continue;
					MetadataReader md = pe.GetMetadataReader();
					if (!md.IsAssembly || loaded.Contains(md.GetString(md.GetAssemblyDefinition().Name))) continue;
					bool usesEngine = false;
					foreach (AssemblyReferenceHandle h in md.AssemblyReferences) usesEngine |= md.GetString(md.GetAssemblyReference(h).Name) == me;
					if (usesEngine) Assembly.LoadFrom(file);
				}
				catch (Exception e) when (e is BadImageFormatException || e is IOException) { }
			}
		}

		internal static void AddRoot(GameObject go, int handle)
		{
			Data d = Find(handle) ?? Find(activeHandle);
			go.sceneHandle = d.handle;
			d.roots.Add(go.transform);
		}

		internal static void RemoveRoot(GameObject go) => Find(go.sceneHandle)?.roots.Remove(go.transform);

		internal static List<Transform> RootList(GameObject go) => Find(go.sceneHandle)?.roots ?? new List<Transform>();

		internal static void MoveToDontDestroyOnLoad(GameObject go)
		{
			RemoveRoot(go);
			AddRoot(go, dontDestroy.handle);
		}

		internal static IEnumerable<Transform> AllRoots()
		{
			foreach (Data d in scenes.ToArray()) foreach (Transform t in d.roots.ToArray()) yield return t;
			foreach (Transform t in dontDestroy.roots.ToArray()) yield return t;
		}
	}
}
