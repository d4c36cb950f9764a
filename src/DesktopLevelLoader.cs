/*
 * Builds the custom level select list from level folders on disk. It keeps a hidden JSON cache of
 * each level's settings so that unchanged levels skip parsing their rdlevel file.
 * InitializeCacheLevelsDict must run first, because LoadLevelPreview reads cacheLevelsDict and
 * AddOrUpdateLevelCache writes both it and usedLevelsKeyList. After a scan,
 * RemoveUnusedLevelsCacheFromDict drops entries for folders that were not seen, and
 * SaveCacheLevelsDict writes the rest back. LoadPendingLevelFiles and the load methods fetch
 * preview images and songs through UnityWebRequest with file URIs, and pass the results to scnCLS
 * through the shared tempTexture field or completion callbacks.
 */
using RDLevelEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static class DesktopLevelLoader {
    /// <summary>
    /// These are the prefixes for cache keys: a level is stored as prefix + "/" + folder name, so a
    /// local folder and a Steam folder with the same name get separate entries.
    /// </summary>
    public const string LocalLevelIdentifier = "Local";
    public const string SteamLevelIdentifier = "Steam";
    static string _cacheLevelsFilePath;
    /// <summary>
    /// The path is resolved once. On every read, the getter creates the file empty if it is absent
    /// and marks it hidden, so callers can read it without checking first; an empty file gives
    /// InitializeCacheLevelsDict an empty cache.
    /// </summary>
    static string CacheLevelsFilePath {
        get {
            if (string.IsNullOrEmpty(_cacheLevelsFilePath)) {
                _cacheLevelsFilePath = Path.Combine(Persistence.DataPath, "LevelsCache.rd");
            }
            if (!RDFile.Exists(_cacheLevelsFilePath)){
                File.Create(_cacheLevelsFilePath).Dispose();
            }
            File.SetAttributes(_cacheLevelsFilePath, FileAttributes.Hidden);
            return _cacheLevelsFilePath;
        }
    }
    /// <summary>
    /// Resets both the cache and the list of keys seen in this scan, then fills the cache from the
    /// file. Entries without a firstSongOffset key are skipped, so those levels are reparsed from
    /// their rdlevel later. A read or parse failure is only logged, and any entries added before it
    /// are kept.
    /// </summary>
    public static void InitializeCacheLevelsDict() {
        usedLevelsKeyList = new List<string>();
        cacheLevelsDict = new Dictionary<string, RDLevelSettings>();
        try {
            string text = RDFile.ReadAllText(CacheLevelsFilePath);
            if (!string.IsNullOrEmpty(text)) {
                Dictionary<string, object> dictionary = Json.Deserialize(text) as Dictionary<string, object>;
                foreach (var item in dictionary) {
                    Dictionary<string, object> value = dictionary[item.Key] as Dictionary<string, object>;
                    if (value.ContainsKey("firstSongOffset")) {
                        var rDSettings = default(RDLevelSettings);
                        rDSettings.Decode(value);
                        cacheLevelsDict.Add(item.Key, rDSettings);
                    }
                }
            }
        } catch (Exception ex) {
            Debug.Log("3 - Error loading cache levels " + CacheLevelsFilePath + ": " + ex.Message);
        }
    }
    static Texture2D tempTexture;
    /// <summary>
    /// Each immediate subfolder is loaded as one level, and folders nested deeper are not scanned;
    /// a missing root folder returns without doing anything.
    /// </summary>
    public static void LoadLevelsPreviewFromPath(string levelsDirectoryPath) {
        if (!Directory.Exists(levelsDirectoryPath)) {
            return;
        }
        string[] directories = Directory.GetDirectories(levelsDirectoryPath);
        for (int i = 0; i < directories.Length; i++) {
            LoadLevelPreview(directories[i], false);
        }
    }

    static Dictionary<string, RDLevelSettings> cacheLevelsDict;
    static List<string> usedLevelsKeyList;


    /// <summary>
    /// Adds one level folder to scnCLS.instance.levelsData. Its settings come from the cache when
    /// the rdlevel file's UTC write time still matches the stored one; otherwise the file is
    /// parsed. The folder is skipped when no rdlevel can be found, when the JSON cannot be used, or
    /// when a non-legacy level fails the data and settings check. Every level that does get listed
    /// has its key recorded as used and its settings cached.
    /// </summary>
    public static void LoadLevelPreview(string levelDirectory, bool fromSteam = false) {
        // Create levelData with the preview data
        CustomLevelData levelData = new CustomLevelData(fromSteam);
        levelData.path = levelDirectory;

        // Load level settings from cache instead from rdlevel (if present and rdlevel not modified since last time)
        string levelIdentifier = fromSteam ? SteamLevelIdentifier : LocalLevelIdentifier;
        string levelId = new DirectoryInfo(levelDirectory).Name;
        string fullLevelIdentifier = levelIdentifier + "/" + levelId;
        // Example: a local folder named MyLevel yields the key Local/MyLevel. If that key is
        // cached, the write time check below decides whether the file is reparsed.
        bool shouldLoadLevelFromRDLevel = !cacheLevelsDict.ContainsKey(fullLevelIdentifier);
        string lastModifiedTime = string.Empty;
        var mainRDLevelPath = string.Empty;
        if (!shouldLoadLevelFromRDLevel) {
            levelData.settings = cacheLevelsDict[fullLevelIdentifier];
            mainRDLevelPath = Path.Combine(levelDirectory, levelData.settings.mainRDLevelRelativePath);
            // The timestamp is compared as its ToString text, so the cached string must be
            // produced the same way, which the parse branch below does.
            lastModifiedTime = new FileInfo(mainRDLevelPath).LastWriteTimeUtc.ToString();
            shouldLoadLevelFromRDLevel = lastModifiedTime != levelData.settings.lastModifiedTime;
        }

        if (shouldLoadLevelFromRDLevel) {
            // The path is empty here only when the level was not cached. A cached but stale level
            // reuses its stored relative path instead of searching the folder again.
            if (string.IsNullOrEmpty(mainRDLevelPath)) {
                mainRDLevelPath = RDPackageInstaller.FindRDLevel(levelDirectory);
                if (string.IsNullOrEmpty(mainRDLevelPath) || !RDFile.Exists(mainRDLevelPath)) {
                    Debug.Log("No rdlevel was found inside: " + levelDirectory);
                    return;
                }
            }

            // Create a temporary variable in order to get preview information
            Dictionary<string, object> rootDict = new Dictionary<string, object>();
            var rdlevelFileText = string.Empty;
            // A read or parse failure is only logged. rootDict then stays the empty dictionary
            // created above, or becomes null if the JSON is not an object, and the check below
            // skips the level.
            try {
                rdlevelFileText = RDFile.ReadAllText(mainRDLevelPath);
                rootDict = Json.Deserialize(rdlevelFileText) as Dictionary<string, object>;
			}
			catch (Exception ex) {
				Debug.Log($"4 - Error loading {mainRDLevelPath} - Error desearializing: '{rdlevelFileText}'. See exception below.");
				Debug.LogException(ex);
			}
            // A null root, or a root with one key or fewer, is treated as unusable.
            if (rootDict == null || rootDict.Count <= 1) {
                Debug.Log($"{mainRDLevelPath} - rootDict is null {rootDict == null} or count <= 1: {rootDict?.Count <= 1}, text: \n{rdlevelFileText}");
                return;
            }
            // Parses the whole root once and copies out the settings plus derived values: the
            // first song's offset and file name, and the BPM of the preview song. The cache then
            // keeps these, so later loads need not parse the file again.
            var levelDataTemp = new RDLevelData(rootDict, true, true);
            levelData.settings = levelDataTemp.settings;
            levelData.settings.firstSongoffset = levelDataTemp.GetFirstSongOffset();
            levelData.settings.firstSongFileName = levelDataTemp.GetFirstSongFileName();
            string song = levelData.settings.previewSongName;
            levelData.settings.bpm = levelDataTemp.GetSongBPM(song);
            // On the stale-cache path the time was already read above, so it is reused rather than
            // read a second time.
            if (string.IsNullOrEmpty(lastModifiedTime)) {
                lastModifiedTime = new FileInfo(mainRDLevelPath).LastWriteTimeUtc.ToString();
            }
            levelData.settings.lastModifiedTime = lastModifiedTime;
        }
        levelData.mainRDLevelFilePath = mainRDLevelPath;

        //setting the level settings to the preview level
        levelData.name = levelData.settings.song;
        var levelFileName = Path.GetFileNameWithoutExtension(mainRDLevelPath);
        // Only a file whose name without extension is main counts as a current level; any other
        // rdlevel name, for example Song.rdlevel, marks the level as legacy.
        var mainRDLevelName = Path.GetFileNameWithoutExtension("main.rdlevel");
        levelData.isLegacyLevel = levelFileName != mainRDLevelName;
        // The path is stored relative to the folder, so a cached entry is resolved against
        // whatever folder path the next scan passes in.
        levelData.settings.mainRDLevelRelativePath = RDUtils.GetRelativePath(mainRDLevelPath, levelDirectory);
        // Legacy levels skip validation and fill blanks from the paths: the song from the folder
        // name and the artist from the parent folder's name. They are then named after the rdlevel
        // file and made playable in both modes.
        if (levelData.isLegacyLevel) {
            if (string.IsNullOrEmpty(levelData.settings.song)) {
                levelData.settings.song = Path.GetFileNameWithoutExtension(levelData.path);
            }
            if (string.IsNullOrEmpty(levelData.settings.artist)) {
                levelData.settings.artist = new DirectoryInfo(Path.GetDirectoryName(levelData.path)).Name;
            }
            levelData.name = Path.GetFileNameWithoutExtension(mainRDLevelPath);
            levelData.settings.canBePlayedOn = LevelPlayMode.BothModes;
            scnCLS.instance.levelsData.Add(levelData);
        }
        else {
            List<LevelErrorName> validationErrors = null;
            // Validation runs only on freshly parsed settings; cached settings are listed without
            // rechecking.
            if (shouldLoadLevelFromRDLevel) {
                // The settings are passed by ref, so validation can rewrite them before they are
                // listed and cached.
                validationErrors = LevelValidation.ForceSettingsValidation(levelDirectory, ref levelData.settings);
                // Only LevelDataNull and LevelSettingsNull are given as the errors to look for. A
                // false result skips the level without caching it, so it is parsed again on the
                // next scan.
                if (!LevelValidation.CheckLevelForErrors(new List<LevelErrorName> { LevelErrorName.LevelDataNull, LevelErrorName.LevelSettingsNull }, validationErrors)) {
                    // If there is missing information don't show the level on CLS
                    RDBaseDllDummy.printem("- PUBLISHED LEVEL HAS ERRORS: " + levelDirectory);
                    return;
                }
            }
            scnCLS.instance.levelsData.Add(levelData);
        }
        // Records the key as used in this scan, so RemoveUnusedLevelsCacheFromDict keeps it.
        AddOrUpdateLevelCache(fullLevelIdentifier, levelData.settings);
    }

    /// <summary>
    /// Holds the most recent audio request. Its completion handler clears the field only if no
    /// newer request has replaced it.
    /// </summary>
    public static UnityWebRequest uwrAudio;
    /// <summary>
    /// Loads an image without blocking, and the callback runs only on success. Exceptions while
    /// creating or sending the request are logged here. Request errors are logged in the completion
    /// handler, which then skips the callback. An invalid path makes new Uri throw to the caller,
    /// because that call sits outside the try.
    /// </summary>
    public static void LoadImageAsyncFromPath(string path, CustomLevelData level, Action<Texture> onLoadedSuccessfully) {
        string converted = new Uri(path).AbsoluteUri;
        // On iOS, there's an issue with + signs (otherwise to be read as a space character)
        converted = converted.Replace("+", "%2B");
        try {
            UnityWebRequest uwrImage = UnityWebRequestTexture.GetTexture(converted);
            uwrImage.SendWebRequest().completed += delegate {
                if (RDPluginsUtils.AnyErrors(uwrImage)) {
                    Debug.Log("Error loading image async at: '" + path + "'. Error = '" + uwrImage.error + "'.");
                    return;
                }
                Texture texture = DownloadHandlerTexture.GetContent(uwrImage);
                onLoadedSuccessfully.Invoke(texture);
            };
        } catch (Exception ex) {
            Debug.Log("1 - Error loading image " + path + ". See following exception.");
            Debug.LogException(ex);
        }
    }
    
    /// <summary>
    /// Every call appends the key, even if it is already present; RemoveUnusedLevelsCacheFromDict
    /// removes the duplicates later.
    /// </summary>
    public static void AddOrUpdateLevelCache(string levelKey, RDLevelSettings levelSettings) {
        usedLevelsKeyList.Add(levelKey);
        if (cacheLevelsDict.ContainsKey(levelKey)) {
            cacheLevelsDict[levelKey] = levelSettings;
        }
        else {
            cacheLevelsDict.Add(levelKey, levelSettings);
        }
    }

    /// <summary>
    /// Keeps only the cache entries whose keys were recorded since the last reset, then clears the
    /// list for the next scan. Call it only after every level folder has been loaded, or entries
    /// for folders not yet scanned are lost.
    /// </summary>
    public static void RemoveUnusedLevelsCacheFromDict() {
        // Removing duplicates shortens the linear Contains search below.
        usedLevelsKeyList = usedLevelsKeyList.Distinct().ToList();
        // Keys are collected first because removing from a dictionary while enumerating it throws.
        var keysToDelete = new List<string>();
        foreach (var item in cacheLevelsDict) {
            if (!usedLevelsKeyList.Contains(item.Key)) {
                keysToDelete.Add(item.Key);
            }
        }
        foreach (var key in keysToDelete) {
            RDBaseDllDummy.printem($"Removing {key}");
            cacheLevelsDict.Remove(key);
        }
        usedLevelsKeyList = new List<string>();
    }

    /// <summary>
    /// Writes the cache as one JSON object keyed by level identifier, with each value being the
    /// settings encoded by Encode(true). It relies on the shared RDEditorUtils indentation level,
    /// which is set before each part and left at 0 afterwards. An empty cache writes only the
    /// opening and closing of the root.
    /// </summary>
    public static void SaveCacheLevelsDict() {
        RDEditorUtils.IndentationLevel = 0;
        StringBuilder stringBuilder = new StringBuilder(100000);
        stringBuilder.Append(RDEditorUtils.OpenDictionary());
        RDEditorUtils.IndentationLevel = 1;
        var cacheLevelsList = cacheLevelsDict.ToList();
        foreach (var level in cacheLevelsList) {
            //Open level dictionary
            stringBuilder.Append(RDEditorUtils.OpenDictionary(level.Key, false));
            stringBuilder.Append(level.Value.Encode(true));
            //Close level dictionary
            bool isLastLevel = level.Key == cacheLevelsList.Last().Key;
            stringBuilder.Append(RDEditorUtils.CloseDictionary(isLastLevel));
        }
        RDEditorUtils.IndentationLevel = 0;
        //Close root dictionary
        stringBuilder.Append(RDEditorUtils.CloseDictionary(true));
        RDFile.WriteAllText(CacheLevelsFilePath, stringBuilder.ToString());
    }

    /// <summary>
    /// Coroutine that loads a level's preview image, unless only the song is wanted, and then
    /// starts loading its preview song. The image load is awaited, and its result arrives through
    /// the static tempTexture, which is cleared first so that a failed load leaves it null. The
    /// song load only starts here and finishes in a callback.
    /// </summary>
    public static IEnumerator LoadPendingLevelFiles(CustomLevelData level, bool onlyPreviewSong) {
        string levelPath = level.path;
        RDLevelSettings levelSettings = level.settings;

        // Search for a valid image file and load it
        if (!onlyPreviewSong) {
            tempTexture = null;
            string validImagePath = string.Empty;
            // Returns empty when the preview image name has no supported extension, in which case
            // no image is loaded.
            validImagePath = GetValidImageInPath(levelPath, levelSettings.previewImageName);
            if (!string.IsNullOrEmpty(validImagePath)) {
                yield return LoadImageFromPath(validImagePath);
                if (tempTexture != null) {
                    tempTexture.filterMode = FilterMode.Trilinear;
                    scnCLS.instance.AddLevelFileDataToCache(tempTexture, levelPath);
                }
                else {
                    RDBaseDllDummy.printem("Couldn't load the texture of " + levelSettings.levelName + ": " + validImagePath);
                }
            }
        }

        // Search for a valid song file and load it
        string previewSongPath = Path.Combine(levelPath, levelSettings.previewSongName);
        // Example: if previewSongName is missing on disk, the path becomes levelPath, a separator
        // and firstSongFileName. If that file is missing too, no audio request is made.
        if (!RDFile.Exists(previewSongPath)) {
            RDBaseDllDummy.printem(levelSettings.levelName + ": Couldn't load the preview song, trying to load the first playsong instead");
            previewSongPath = levelPath + Path.DirectorySeparatorChar + levelSettings.firstSongFileName;
            if (!RDFile.Exists(previewSongPath)) {
                RDBaseDllDummy.printem(levelSettings.levelName + ": couldn't load the first playsong");
                previewSongPath = null;
            }
        }
        if (!string.IsNullOrEmpty(previewSongPath)) {
            LoadAudioClipToLevel(previewSongPath, levelPath);
        }
    }

    /// <summary>
    /// Checks only the extension, case-insensitively, against GC.SupportedImageFiles entries
    /// written without a dot; for example, Cover.PNG matches an entry png and returns the combined
    /// path. Whether the file exists is not checked.
    /// </summary>
    public static string GetValidImageInPath(string imagePath, string imageName) {
        string imageToLoadPath = string.Empty;
        string lower = Path.GetExtension(imageName).ToLowerInvariant();
        if (!string.IsNullOrEmpty(Array.Find(GC.SupportedImageFiles, (string extension) => "." + extension == lower))) {
            imageToLoadPath = Path.Combine(imagePath, imageName);
        }
        return imageToLoadPath;
    }

    /// <summary>
    /// Coroutine that waits for the request and, on success, stores the texture in tempTexture for
    /// the caller; on error, tempTexture is left unchanged. The using block disposes the request
    /// once the coroutine runs to its end.
    /// </summary>
    public static IEnumerator LoadImageFromPath(string path) {
        string converted = new Uri(path).AbsoluteUri;
        // On iOS, there's an issue with + signs (otherwise to be read as a space character)
        converted = converted.Replace("+", "%2B");
        using (UnityWebRequest uwrImage = UnityWebRequestTexture.GetTexture(converted)) {
            yield return uwrImage.SendWebRequest();
            try {
                if (RDPluginsUtils.AnyErrors(uwrImage)) {
                    Debug.Log("error loading image: " + path + ", " + uwrImage.error);
                }
                else {
                    tempTexture = DownloadHandlerTexture.GetContent(uwrImage);
                    if (tempTexture.width == 120 && tempTexture.height == 85) {
                        //It's the legacy preview image, cached in all rdlevels
                        tempTexture.filterMode = FilterMode.Point;
                    }
                }
            }
            catch (Exception ex) {
                Debug.Log("2 - Error loading image " + path + ": " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Starts a streamed audio load and, when it completes, attaches the clip to the pending data
    /// that scnCLS keeps for levelPath. An unsupported extension stops the preview player instead.
    /// If the pending entry is gone by the time the load completes, the clip is not stored.
    /// </summary>
    public static void LoadAudioClipToLevel(string fullPath, string levelPath) {
        AudioType audioType = RDUtils.GetAudioType(Path.GetExtension(fullPath));
        if (audioType == AudioType.UNKNOWN) {
            Debug.Log("Extension from preview song file is not supported: " + fullPath);
            scnCLS.instance.previewSongPlayer.Stop(0f);
            return;
        }
        string converted = new Uri(fullPath).AbsoluteUri;
        // On iOS, there's an issue with + signs (otherwise to be read as a space character)
        converted = converted.Replace("+", "%2B");
        UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(converted, audioType);
        uwrAudio = request;
        request.SendWebRequest().completed += delegate (AsyncOperation asyncOperation) {
            if (RDPluginsUtils.AnyErrors(request)) {
                Debug.Log("error loading audio file at: " + fullPath + ", " + request.error);
            }
            else {
                (request.downloadHandler as DownloadHandlerAudioClip).streamAudio = true;
                if (scnCLS.instance.lastLevelsPendingData.Contains(levelPath)) {
                    scnCLS.LevelPendingData levelPendingData = (scnCLS.LevelPendingData)scnCLS.instance.lastLevelsPendingData[levelPath];
                    levelPendingData.clip = DownloadHandlerAudioClip.GetContent(request);
                    // The clip is named after its file URI.
                    levelPendingData.clip.name = converted;
                }
                else {
                    RDBaseDllDummy.printem("Didn't find pending data for level path: \"" + levelPath + "\"");
                }
            }
            // The request is disposed once its completion has been handled, whether it failed or
            // not.
            request.Dispose();
            if (uwrAudio == request) {
                uwrAudio = null;
            }
        };
    }
}
