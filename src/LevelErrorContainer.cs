/*
 * Defines serializable tables of level setting requirements and turns each requirement into a
 * localized message. A LevelErrorContainer asset groups the conditions per setting, and
 * GetErrorsToCheck collects error names from the required groups only.
 * SettingCondition.GetLocalized picks a template by its error type. It then fills the bracketed
 * placeholders with limits chosen by error name, or with a caller-supplied value for missing or
 * corrupt files.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class LevelErrorContainer : ScriptableObject
{
    public SettingErrorLocalization[] showableErrors;

    /// <summary>
    /// Groups not marked required contribute nothing. Names are appended in table order and can
    /// repeat if several groups list them.
    /// </summary>
    public List<LevelErrorName> GetErrorsToCheck()
    {
        var errorsToCheck = new List<LevelErrorName>();
        foreach (var errorLocalization in showableErrors) {
            if (!errorLocalization.required)
                continue;
            foreach (var error in errorLocalization.errors) {
                errorsToCheck.Add(error.name);
            }
        }
        return errorsToCheck;
    }
}

[System.Serializable]
public class SettingErrorLocalization
{
    /// <summary>
    /// Creates a group for a setting token with an empty condition list; the other fields keep
    /// their default values.
    /// </summary>
    public SettingErrorLocalization(string settingNameToken)
    {
        this.settingNameToken = settingNameToken;
        errors = new List<SettingCondition>();
    }
    public string settingNameToken;
    public LevelSettingName settingName;
    public bool required;
    public List<SettingCondition> errors;
}

[System.Serializable]
public class SettingCondition
{
    public LevelErrorName name;
    /// <summary>
    /// Chooses the template key, which is settingRequirement. followed by the type name, and the
    /// placeholders that GetLocalized fills.
    /// </summary>
    public LevelErrorType type;
    public bool recommended;
    
    /// <summary>
    /// These are the placeholder texts that GetLocalized replaces; Replace leaves a template
    /// unchanged if it does not contain one of them.
    /// </summary>
    const string EventNameToken = "[eventName]";
    const string MinNumberToken = "[minNumber]";
    const string MaxNumberToken = "[maxNumber]";
    const string MaxSizeToken = "[maxSize]";
    const string MaxLengthToken = "[maxLength]";
    const string ExtensionsToken = "[extensions]";
    const string DimensionsToken = "[dimensions]";
    const string FileNameToken = "[fileName]";
    /// <summary>
    /// These two are localization keys rather than placeholders: one is the text for the
    /// finish-level event, the other the prefix for per-error names.
    /// </summary>
    const string FinishLevelEventToken = "editor.FinishLevel";
    const string CLSErrorNameToken = "customLevelSelect.levelErrorName.";
    /// <summary>
    /// Starts from the template for this condition's type and replaces the placeholders that type
    /// uses. Limits are written as literals per error name; a name a case does not know logs an
    /// error and falls back to an empty or zero value. The value argument is used only for
    /// FileNotFound and FileCorruption, and types without a case return the template unchanged.
    /// </summary>
    public string GetLocalized(string value = null)
    {
        string localized = RDString.Get("settingRequirement." + type.ToString());
        switch (type) {
            // Only the finish-level event is known here, and it requires at least 3 events.
            case LevelErrorType.EventNumberNotEnough: {
                string eventToken = string.Empty;
                if (name == LevelErrorName.FinishLevelEventNumberNotEnough) {
                    localized = localized.Replace(MinNumberToken, 3.ToString());
                    eventToken = RDString.Get(FinishLevelEventToken);
                }
                else {
                    Debug.LogError("A new EventNumberNotEnough error has not been added here");
                }
                localized = localized.Replace(EventNameToken, eventToken);
                break;
            }
            // Example: PreviewImageFileSize turns [maxSize] into "2 MB." and SyringeIconFileSize
            // into "20 KB."; the period is part of the inserted text.
            case LevelErrorType.FileSize: {
                string sizeToken = string.Empty;
                if (name == LevelErrorName.PreviewImageFileSize) {
                    sizeToken = 2 + " MB.";
                }
                else if (name == LevelErrorName.SyringeIconFileSize) {
                    sizeToken = 20 + " KB.";
                }
                else {
                    Debug.LogError("A new FileSize error needs to be added here");
                }
                localized = localized.Replace(MaxSizeToken, sizeToken);
                break;
            }
            // Artist, song and author allow 256 characters, the description 1000 and tags 254; an
            // unknown name gives 0.
            case LevelErrorType.Length: {
                float maxLength = 0;
                if (name == LevelErrorName.ArtistLength) {
                    maxLength = 256f;
                }
                else if (name == LevelErrorName.SongLength) {
                    maxLength = 256f;
                }
                else if (name == LevelErrorName.AuthorLength) {
                    maxLength = 256f;
                }
                else if (name == LevelErrorName.DescriptionLength) {
                    maxLength = 1000f;
                }
                else if (name == LevelErrorName.TagsLength) {
                    maxLength = 254f;
                }
                else {
                    Debug.LogError("A new Length error needs to be added here");
                }
                localized = localized.Replace(MaxLengthToken, maxLength.ToString());
                break;
            }
            // The preview song duration range is 1 to 20 and the song label hue range is 0 to 100;
            // an unknown name leaves both at 0.
            case LevelErrorType.NumberOutRange: {
                float min = 0;
                float max = 0;
                if (name == LevelErrorName.PreviewSongDurationOutRange) {
                    min = 1f;
                    max = 20f;
                }
                else if (name == LevelErrorName.SongLabelHueOutRange) {
                    min = 0f;
                    max = 100f;
                }
                else {
                    Debug.LogError("A new NumberOutRange error needs to be added here");
                }
                localized = localized.Replace(MinNumberToken, min.ToString());
                localized = localized.Replace(MaxNumberToken, max.ToString());
                break;
            }
            // Audio extensions are listed only for the preview song error, and image extensions
            // for every other name. Each gets a leading dot and a single space separates them, so
            // entries png and jpg give ".png .jpg".
            case LevelErrorType.WrongExtension: {
                string extensionsToken = string.Empty;
                string[] extensions = name == LevelErrorName.PreviewSongWrongExtension ? GC.SupportedAudioFiles : GC.SupportedImageFiles;
                foreach (var extension in extensions) {
                    extensionsToken += "." + extension;
                    if (extension != extensions[extensions.Length - 1])
                        extensionsToken += " ";
                }
                localized = localized.Replace(ExtensionsToken, extensionsToken);
                break;
            }
            // Only the syringe icon is known. Its recommended size comes from LevelValidation and
            // prints as x followed by y, so a vector of (40, 30) gives 40x30.
            case LevelErrorType.Dimensions: {
                string dimensionToken = string.Empty;
                Vector2 dimensions = Vector2.zero;
                if (name == LevelErrorName.SyringeIconDimensions) {
                    dimensions = LevelValidation.SyringeIconRecommendedDimensions;
                }
                else {
                    Debug.LogError("A new Dimension error needs to be added here");
                }
                dimensionToken = dimensions.x + "x" + dimensions.y;
                localized = localized.Replace(DimensionsToken, dimensionToken);
                break;
            }
            // A file name is needed here; without one the placeholder stays in the text and an
            // error is logged.
            case LevelErrorType.FileNotFound: {
                if (!string.IsNullOrEmpty(value)) {
                    localized = localized.Replace(FileNameToken, value);
                }
                else {
                    Debug.LogError("LevelErrorType.FileNotFound: dynamic value is null");
                }
                break;
            }
            // A null value removes the placeholder, because string.Replace treats a null
            // replacement as empty. For the four null-data errors, a localized name, looked up as
            // customLevelSelect.levelErrorName. followed by the enum name, is appended in round
            // brackets; any other name only logs an error.
            case LevelErrorType.FileCorruption: {
                localized = localized.Replace(FileNameToken, value);
                if (name == LevelErrorName.LevelDataNull || name == LevelErrorName.LevelSettingsNull || name == LevelErrorName.LevelRowsNull || name == LevelErrorName.LevelEventsNull) {
                    localized += " (" + RDString.Get(CLSErrorNameToken + name.ToString()) + ")";
                }
                else {
                    Debug.LogError("A new FileCorruption error needs to be added here");
                }
                break;
            }
        }
        return localized;
    }
}
