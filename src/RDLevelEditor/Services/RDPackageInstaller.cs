using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Installs level packages (.rdzip / .zip): checks, downloads, unzips, finds the level file and moves its folder.
// Each call clears the error state first; a failure sets errorMessage (localized) and anyErrors.
public static class RDPackageInstaller
{
	public const string MainLevelFileName = "main.rdlevel";

	public static string errorMessage;
	public static bool anyErrors => errorMessage != null;
	public static bool cancelDownload;

	static void Fail(string key, string detail = null)
	{
		errorMessage = RDString.Get("customLevelSelect.import." + key) + (detail == null ? "" : " " + detail);
		Debug.LogWarning("RDPackageInstaller: " + errorMessage);
	}

	public static void CheckFileIsZip(string path)
	{
		errorMessage = null;
		byte[] header = new byte[4];
		try
		{
			using FileStream stream = File.OpenRead(path);
			if (stream.Read(header, 0, 4) < 4) header = new byte[4];
		}
		catch (Exception e) { Fail("levelPackageNotFound", e.Message); return; }
		// Local file header, or the end record of an empty archive.
		if (header[0] != 'P' || header[1] != 'K' || !(header[2] == 3 && header[3] == 4 || header[2] == 5 && header[3] == 6))
			Fail("notZipFileError");
	}

	// The level file of an unpacked package: main.rdlevel if there is one, else another .rdlevel (not a backup),
	// taken from the shallowest folder that holds one.
	public static string FindRDLevel(string folder)
	{
		errorMessage = null;
		if (Directory.Exists(folder))
		{
			var pending = new[] { folder }.ToList();
			while (pending.Count > 0)
			{
				string[] levels = pending.SelectMany(d => Directory.GetFiles(d, "*.rdlevel"))
					.Where(f => !Path.GetFileName(f).Equals("backup.rdlevel", StringComparison.OrdinalIgnoreCase))
					.OrderBy(f => f, StringComparer.Ordinal).ToArray();
				if (levels.Length > 0)
					return levels.FirstOrDefault(f => Path.GetFileName(f).Equals(MainLevelFileName, StringComparison.OrdinalIgnoreCase)) ?? levels[0];
				pending = pending.SelectMany(Directory.GetDirectories).Where(d => Path.GetFileName(d) != "__MACOSX").ToList();
			}
		}
		Fail("rdlevelNotFoundError");
		return null;
	}

	// Moves a level folder into destinationFolder under a free name; returns where it now is (the source if it could not move).
	public static string MoveRDLevelFolder(string sourceFolder, string destinationFolder)
	{
		errorMessage = null;
		string target = RDUtils.GetAvailableDirectoryName(Path.Combine(destinationFolder, new DirectoryInfo(sourceFolder).Name));
		try
		{
			Directory.CreateDirectory(destinationFolder);
			try { Directory.Move(sourceFolder, target); }
			catch (IOException) when (Directory.Exists(sourceFolder) && !Directory.Exists(target))
			{
				// Another volume: copy, then remove the source.
				CopyFolder(sourceFolder, target);
				Directory.Delete(sourceFolder, true);
			}
			return target;
		}
		catch (Exception e)
		{
			Fail("movingToCLSPathError", e.Message);
			return sourceFolder;
		}
	}

	static void CopyFolder(string source, string target)
	{
		Directory.CreateDirectory(target);
		foreach (string file in Directory.GetFiles(source)) File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
		foreach (string dir in Directory.GetDirectories(source)) CopyFolder(dir, Path.Combine(target, Path.GetFileName(dir)));
	}

	// Unzips a package (into a new folder of TempLevels unless a folder is given) and returns its level file, or null.
	public static string UnzipAndFindLevel(string packagePath, string destinationFolder = null)
	{
		errorMessage = null;
		destinationFolder ??= RDUtils.GetAvailableDirectoryName(Path.Combine(LevelValidation.TempLevelsFolder, Path.GetFileNameWithoutExtension(packagePath)));
		try { ZipUtils.Unzip(packagePath, destinationFolder); }
		catch (Exception e) { Fail("unzippingError", e.Message); return null; }
		return FindRDLevel(destinationFolder);
	}

	// The file name a URL points at (from its path; asking the server would need the network). The second value is a
	// file already on disk for that URL: none here, so the package is always fetched with DownloadPackage.
	public static IEnumerator GetFileNameFromUrl(string url, Action<string, string> onResult)
	{
		errorMessage = null;
		string name = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? Uri.UnescapeDataString(Path.GetFileName(uri.LocalPath)) : null;
		onResult(name, null);
		yield break;
	}

	// Fetches url into filePath through UnityWebRequest, showing the progress; stops when cancelDownload is set.
	// This machine has no network: only file:// URLs arrive; others fail with the request's error.
	public static IEnumerator DownloadPackage(string url, string filePath, Text progress)
	{
		errorMessage = null;
		cancelDownload = false;
		using UnityWebRequest request = UnityWebRequest.Get(url);
		UnityWebRequestAsyncOperation operation = request.SendWebRequest();
		while (!operation.isDone)
		{
			if (cancelDownload) { request.Abort(); Fail("downloadCancelled"); yield break; }
			if (progress != null) progress.text = Mathf.RoundToInt(operation.progress * 100f) + "%";
			yield return null;
		}
		if (request.isNetworkError || request.isHttpError || request.downloadHandler.data == null)
		{
			Fail("downloadError", request.error);
			yield break;
		}
		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(filePath));
			File.WriteAllBytes(filePath, request.downloadHandler.data);
		}
		catch (Exception e) { Fail("downloadError", e.Message); yield break; }
		if (progress != null) progress.text = "100%";
	}
}

public static class ZipUtils
{
	// An archive of the given files, each stored at its top level under its own name.
	public static void Zip(string zipPath, string[] files)
	{
		if (File.Exists(zipPath)) File.Delete(zipPath);
		using ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create);
		foreach (string file in files) archive.CreateEntryFromFile(file, Path.GetFileName(file), System.IO.Compression.CompressionLevel.Optimal);
	}

	// Extracts every entry into folder (entries may not point outside it).
	public static void Unzip(string zipPath, string folder)
	{
		Directory.CreateDirectory(folder);
		ZipFile.ExtractToDirectory(zipPath, folder, true);
	}
}

// Where the editor stores a level it fetched from a URL before opening it.
public static class lelSaveSys
{
	public static string GetMostAppropiatedPath(string extension)
		=> RDUtils.GetAvailableFilename(Path.Combine(LevelValidation.TempLevelsFolder, "downloadedLevel"), extension);
}
