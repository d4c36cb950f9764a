// Stand-in for the Unity player itself: the one entry point a host program uses to load the first scene and step frames.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class PlayerLoopHost
	{
		static bool started;

		// True once Application.Quit was accepted; the host stops stepping then.
		public static bool quitRequested => Application.quitRequested;

		// Loads the first scene, running the [RuntimeInitializeOnLoadMethod(BeforeSceneLoad)] hooks (the only kind the game has)
		// as Unity does: once the scene is active but before its objects wake.
		public static void LoadFirstScene(string sceneName)
		{
			if (started) { SceneManager.LoadScene(sceneName); return; }
			started = true;
			SceneManager.LoadAssembliesBesideProgram();
			var hooks = new List<MethodInfo>();
			string engine = typeof(Object).Assembly.GetName().Name;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				// Only assemblies using the engine hold scripts; others (a test runner's) may carry attributes that do not load.
				if (a != typeof(Object).Assembly && Array.TrueForAll(a.GetReferencedAssemblies(), r => r.Name != engine)) continue;
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
				foreach (Type t in types)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.BeforeSceneLoad && m.GetParameters().Length == 0 && !t.ContainsGenericParameters)
							hooks.Add(m);
			}
			SceneManager.LoadFirst(sceneName, () =>
			{
				foreach (MethodInfo method in hooks)
					try { method.Invoke(null, null); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			});
		}

		// Runs one frame of deltaSeconds: Start, Update, Invoke, coroutines, LateUpdate, end of frame, Destroy, pending scene loads.
		public static void Step(float deltaSeconds)
		{
			Time.Advance(deltaSeconds);
			Input.BeginFrame();
			Loop.Frame();
			Input.EndFrame();
			if (Application.quitRequested && !quitSent)
			{
				quitSent = true;
				Loop.ApplicationQuit();
				PlayerPrefs.Save();
			}
		}

		static bool quitSent;
	}
}
