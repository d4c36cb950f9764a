// Stand-in for the native file dialogs (UnityFileDialog; SFB and Ookii.Dialogs are imported but unused): no dialog opens; each one answers with the path(s) in the environment variable RD_FILE_DIALOG_PATH (several separated by the OS path separator, for multi-select), or is cancelled (null) when it is unset.
using System;
using System.IO;

namespace UnityFileDialog
{
	public static class FileBrowser
	{
		public const string PathVariable = "RD_FILE_DIALOG_PATH";

		internal static string[] Answer()
		{
			string[] paths = Environment.GetEnvironmentVariable(PathVariable)?.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);
			return paths == null || paths.Length == 0 ? null : paths;
		}

		public static string PickFile(string directory, string filterName, string[] extensions, string title) => Answer()?[0];
		public static string[] PickFiles(string directory, string filterName, string[] extensions, string title) => Answer();
		public static string PickFolder(string directory, string filterName, string[] extensions, string title) => Answer()?[0];
		public static string SaveFile(string directory, string defaultName, string filterName, string[] extensions, string title) => Answer()?[0];
	}

	public class FileDialog : IDisposable
	{
		public void SetTitle(string title) { }
		public void SetDirectory(string directory) { }
		public void AddFilter(string name, string[] extensions) { }
		public string PickFile() => FileBrowser.Answer()?[0];
		public string[] PickFiles() => FileBrowser.Answer();
		public void Dispose() { }
	}
}

namespace SFB
{
	static class StandIn { }
}

namespace Ookii.Dialogs
{
	static class StandIn { }
}
