/*
 * Provides base MonoBehaviour classes with logging wrappers and static access to the running
 * singletons. It also has platform and calendar checks using the local clock, and shortcuts that
 * change one coordinate of the transform.
 */
using System;
using RDLevelEditor;
using RhythmDoctor;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

// Logging helpers of the game's behaviours (the editor's classes derive from this too).
public class RDBaseDllDummy : MonoBehaviour
{
	public static void printem(object message) => Debug.Log(message);
	public static void printes(string message) => Debug.Log(message);
	public static void printesw(string message) => Debug.LogWarning(message);
	/// <summary>
	/// Prefixes the runtime type name, so a subclass named Foo logs "[Foo] message".
	/// </summary>
	public void printe(string message) => Debug.Log($"[{GetType().Name}] {message}");
	public void printw(string message) => Debug.LogWarning($"[{GetType().Name}] {message}");
}

public static class RDBaseDll
{
	public static void printes(string message) => Debug.Log(message);
}

// The base behaviour of the game's scenes and objects: shortcuts to the running singletons and shared helpers.
public class RDBase : RDBaseDllDummy
{
	private static scrVfxControl _vfx;

	public static scrVfxControl Vfx
	{
		// A value assigned here takes priority. While it is null, the singleton instance is
		// returned.
		get => _vfx != null ? _vfx : scrVfxControl.instance;
		set => _vfx = value;
	}

	public static DebugSettings debugSettings => DebugSettings.instance;
	public static bool isDev => Debug.isDebugBuild;
	/// <summary>
	/// Debug builds always count as advanced. Otherwise the saved setting decides.
	/// </summary>
	public static bool isAdvanced => isDev || Persistence.GetAdvancedEditorFeatures();

	public static string platform
	{
		get
		{
			// Player and editor on the same desktop OS map to one name. Platforms not listed here
			// return Other.
			switch (Application.platform)
			{
				case RuntimePlatform.WindowsPlayer: case RuntimePlatform.WindowsEditor: return Platform.Windows;
				case RuntimePlatform.OSXPlayer: case RuntimePlatform.OSXEditor: return Platform.Mac;
				case RuntimePlatform.LinuxPlayer: case RuntimePlatform.LinuxEditor: return Platform.Linux;
				case RuntimePlatform.Android: return Platform.Android;
				case RuntimePlatform.IPhonePlayer: return Platform.iOS;
				case RuntimePlatform.Switch: return Platform.Switch;
				case RuntimePlatform.WebGLPlayer: return Platform.Web;
				default: return Platform.Other;
			}
		}
	}

	// From 24 October to 1 November.
	public static bool IsHalloweenWeek()
	{
		// Uses the local clock, so the result follows the machine's time zone.
		DateTime now = DateTime.Now;
		// October 24 through 31 and November 1 return true. October 23 and November 2 return
		// false.
		return (now.Month == 10 && now.Day >= 24) || (now.Month == 11 && now.Day == 1);
	}

	public static bool IsAprilFoolsDay()
	{
		DateTime now = DateTime.Now;
		return now.Month == 4 && now.Day == 1;
	}

	public static void PlaySound(string name, float volume, AudioMixerGroup group, float pitch = 1f, float pan = 0f) =>
		scrConductor.PlayImmediately(name, volume, group, pitch, pan);

	public scrConductor conductor => scrConductor.instance;
	public scrVfxControl vfx => Vfx;
	public scnGame game => scnGame.instance;
	public scnEditor editor => scnEditor.instance;
	public bool editorMode => scnEditor.instance != null;
	public scnCLS cls => scnCLS.instance;
	public scnBase scnCurrent => scnBase.instance;
	public scrGameManager gm => scrGameManager.instance;
	/// <summary>
	/// Returns null when no game manager is running, so it does not throw.
	/// </summary>
	public RDInk ink => scrGameManager.instance != null ? scrGameManager.instance.inkDialogue : null;
	public RDConstants gc => RDConstants.data;
	public PlatformHelper platformHelper => PlatformHelper.instance;
	public Camera mainCamera => Camera.main;
	public string currentSceneName => SceneManager.GetActiveScene().name;

	public float y
	{
		get => transform.localPosition.y;
		// localPosition returns a copy of the Vector3, so the component is changed on a local copy
		// and the whole vector is assigned back.
		set { Vector3 p = transform.localPosition; p.y = value; transform.localPosition = p; }
	}

	public float xGlobal
	{
		get => transform.position.x;
		set { Vector3 p = transform.position; p.x = value; transform.position = p; }
	}

	public float yGlobal
	{
		get => transform.position.y;
		set { Vector3 p = transform.position; p.y = value; transform.position = p; }
	}

	// Keeps one persistent object of that name: made from the prefab when the scene does not hold it yet.
	public void CreateIfNotFound(string objectName, GameObject prefab)
	{
		// GameObject.Find only sees active objects, so an inactive object of that name does not
		// stop a new one from being made. A null prefab does nothing.
		if (GameObject.Find(objectName) != null || prefab == null) return;
		GameObject made = Instantiate(prefab);
		made.name = objectName;
		// The object survives scene loads, so later scenes find it by name and do not make a
		// second one.
		DontDestroyOnLoad(made);
	}

	public void ShowGUIText(string text)
	{
		// GUI.Label only works during OnGUI, so this must be called from there.
		GUI.Label(new Rect(10f, 10f, Screen.width - 20f, Screen.height - 20f), text);
	}
}
