/*
 * Builds a readable list of a level's errors inside a scrolling text view. The list goes through
 * errorContainer's required categories in order and writes a localized category header only when
 * one of that category's errors appears in levelErrors. It adds each matching error's localized
 * message, giving it a file path where the error concerns a specific file. It then picks a font
 * for the finished text, sizes the scroll content to the text's preferred height, and scrolls to
 * the top after the frame.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using RDLevelEditor;
using static LevelCorruptSave;
public class LevelErrorPresentation : RDBase
{
	public LevelErrorContainer errorContainer;
	public Text errorsText;
	public RectTransform contentRect;
	public ScrollRect scrollRect;
	public bool showingInEditor;
	public void ShowErrors(List<LevelErrorName> levelErrors, RDLevelSettings levelSettings, string mainRDLevelPath = null)
	{
		printem($"level with name: {levelSettings.levelName} has {levelErrors.Count} errors");
		errorsText.text = string.Empty;

		foreach (var error in errorContainer.showableErrors)
		{
			if (error.required)
			{
				bool errorContainerAdded = false;
				foreach (var subError in error.errors)
				{
					if (levelErrors.Contains(subError.name))
					{
						//We add this only if we need it, so we don't have a "Files" that doesn't have any Error
						if (!errorContainerAdded)
						{
							errorContainerAdded = true;
							var localizedSettingName = RDString.Get(error.settingNameToken);
							errorsText.text += $"{localizedSettingName}: \n";
						}
						// The path stays empty for errors that name no file.
						string path = string.Empty;
						if(subError.type == LevelErrorType.FileNotFound)
						{
							if(subError.name == LevelErrorName.PreviewImageFileNotFound)
							{
								path = levelSettings.previewImageName;
							}
							else if(subError.name == LevelErrorName.SyringeIconFileNotFound)
							{
								path = levelSettings.syringeIconName;
							}
							else if (subError.name == LevelErrorName.PreviewSongFileNotFound)
							{
								path = levelSettings.previewSongName;
							}
							else if (subError.name == LevelErrorName.Separate2PLevelNotFound)
							{
								path = levelSettings.separate2PLevelFilename;
							}
						}
						else if(subError.type == LevelErrorType.FileCorruption)
						{
							if (subError.name == LevelErrorName.MainRDLevelFilecorruption 
								|| subError.name == LevelErrorName.LevelSettingsNull
								|| subError.name == LevelErrorName.LevelRowsNull
								|| subError.name == LevelErrorName.LevelEventsNull)
							{
								// These errors concern the main level file, so they use
								// mainRDLevelPath, which is null when the caller leaves it out.
								path = mainRDLevelPath;
							}
						}
						errorsText.text += $"{subError.GetLocalized(path)}\n";
					}
				}
				if (errorContainerAdded)
				{
					errorsText.text += "\n";
				}
			}
		}

		// The font is chosen after the whole text is built, so the choice covers every message.
		errorsText.font = RDString.GetAppropiateFontForString(errorsText.text);

		//Adjust content rect size
		var newHeight = LayoutUtility.GetPreferredHeight(errorsText.GetComponent<RectTransform>());
		// Sets the content height to match the text so the ScrollRect can scroll the full list.
		contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, newHeight);
		StartCoroutine(ScrollToTop());
	}
	private IEnumerator ScrollToTop()
	{
		// Waiting until the end of the frame lets layout take in the new content size before the
		// position is set. A value of 1 means the top.
		yield return new WaitForEndOfFrame();
		scrollRect.verticalNormalizedPosition = 1; // Scroll to top
	}
}
