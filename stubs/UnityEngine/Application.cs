// Stand-in for UnityEngine.Application, Screen, SystemInfo, QualitySettings, Cursor, GUI and GUIUtility: player settings and folders on this machine; display values are held, not shown.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
		WebGLPlayer = 17, Switch = 32,
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German,
		Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian,
		Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
		Hugarian = Hungarian,
	}

	public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }

	public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }


	public static class Application
	{
		// Root of persistentDataPath and dataPath; set RHYTHMDOCTOR_DATA to move it (read at each use, so a host can move it between starts).
		static string root => Environment.GetEnvironmentVariable("RHYTHMDOCTOR_DATA") is string s && s != ""
			? s : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RhythmDoctor");

		static string Folder(string name) { string p = Path.Combine(root, name); Directory.CreateDirectory(p); return p; }

		public static string persistentDataPath => Folder("persistent");
		public static string dataPath => Folder("Data");
		/// <summary>
		/// productName and version are fixed strings here, while Unity takes them from the build
		/// settings; isEditor is always false and isPlaying always true.
		/// </summary>
		public static string productName => "Rhythm Doctor";
		public static string version => "1.0";
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		public static RuntimePlatform platform =>
			RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
			RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

		public static event Func<bool> wantsToQuit;
		internal static bool quitRequested;

		// Asks to quit; the host sees PlayerLoopHost.quitRequested after the frame.
		public static void Quit()
		{
			if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
			quitRequested = true;
		}


		// No browser here and no network: the request is only logged.
		public static void OpenURL(string url) => Debug.Log("Application.OpenURL (not opened): " + url);
	}

	public struct RefreshRate
	{
		public uint numerator, denominator;
		public double value => denominator == 0 ? 0 : (double)numerator / denominator;
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public RefreshRate refreshRateRatio { get; set; }
		public override string ToString() => $"{width} x {height} @ {refreshRateRatio.value}Hz";
	}

	public static class Screen
	{
		/// <summary>
		/// Whatever the monitor, currentResolution and resolutions always give this 1920 x 1080 at
		/// 60 Hz mode, which SetResolution leaves unchanged; Unity reports the display's real
		/// modes.
		/// </summary>
		static Resolution current = new Resolution { width = 1920, height = 1080, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };

		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
		public static Resolution currentResolution => current;
		public static Resolution[] resolutions => new[] { current };
		public static Rect safeArea => new Rect(0, 0, width, height);
		public static void SetResolution(int width, int height, FullScreenMode mode)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreenMode = mode;
		}
	}

	public static class SystemInfo
	{
		/// <summary>
		/// A fixed 16384 here, while Unity reports the limit of the graphics device in use.
		/// </summary>
		public static int maxTextureSize => 16384;
		public static OperatingSystemFamily operatingSystemFamily =>
			RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OperatingSystemFamily.Windows :
			RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OperatingSystemFamily.MacOSX : OperatingSystemFamily.Linux;
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public static class GUIUtility
	{
		// The clipboard lives in this process only.
		public static string systemCopyBuffer { get; set; } = "";
	}

	// IMGUI is not drawn here.
	public static class GUI
	{
		public static void Label(Rect position, string text) { }
	}
}
