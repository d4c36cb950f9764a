/*
 * Builds a scrolling list of file entries from lyric lines. Awake picks the Chinese or default
 * lyrics by RDString.language and adds every non-empty line twice, with the second pass continuing
 * the index. Unless disableOnAwake is set, it then sizes the content to fit the list. Icons and
 * extensions come from a fixed-seed RNG, so the same lyrics and icon set give the same list each
 * run. RemoveRandomFileFromLast uses the same RNG to hide a random entry among the newest ones
 * that is not yet hidden. The scroll methods set or tween the vertical normalized position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class scrCareLessWindow : MonoBehaviour
{
	public bool disableOnAwake;
	public GameObject careLessFilePrefab;
	public RectTransform contentTrans;
	public ScrollRect scrollRect;
	List<scrCareLessFile> files = new List<scrCareLessFile>();
	
	public TextAsset lyrics;
	public TextAsset chineseLyrics;
	public Sprite[] icons;
	
	private string[] songExtensions = { ".wav", ".mp3", ".ogg", ".midi" };
	private string frtExt = ".frt";
	private string bnnExt = ".bnn";
	
	/// <summary>
	/// One seeded generator serves both list building and removal, so the order of calls changes
	/// which values each draw gets.
	/// </summary>
	System.Random RNG = new System.Random(2);
	
	const float XStart = 3f;
	const float YStart = -4f;
	const float YSeparation = -12f;

	void Awake()
	{
		TextAsset activeText = (RDString.language == SystemLanguage.ChineseSimplified || RDString.language == SystemLanguage.ChineseTraditional) ? chineseLyrics : lyrics;
		int fileNumber = AddLines(activeText.text, 0);
		fileNumber = AddLines(activeText.text, fileNumber);

		if (disableOnAwake) return;
		
		// The height covers every entry row; for example, 10 files give |-4 + -120| = 124.
		contentTrans.sizeDelta = contentTrans.sizeDelta.WithY(Mathf.Abs(-4 + (YSeparation * fileNumber)));
	}
	
	private int AddLines(string baseText, int startingFileindex)
	{
		int fileIndex = startingFileindex;
		
		StringReader reader = new StringReader(baseText);
		
		string line;
		while ((line = reader.ReadLine()) != null)
		{
			if (!line.IsNullOrEmpty())
			{
				// A trailing comma is dropped, so "line," becomes "line".
				if (line.Last() == ',')
					line = line.Remove(line.Length - 1);
				
				scrCareLessFile file = Instantiate(careLessFilePrefab, contentTrans).GetComponent<scrCareLessFile>();
				files.Add(file);
				
				// Icon indices 0 and 1 double as special file types. Any other index draws a
				// second RNG value for a song extension, which shifts all later draws.
				int surpriseChance = RNG.Next(0, icons.Length);
				
				file.iconImage.sprite = icons[surpriseChance];
				if (surpriseChance == 0)
					file.fileText.text = line + bnnExt;
				else if (surpriseChance == 1)
					file.fileText.text = line + frtExt;
				else
					file.fileText.text = line + songExtensions[RNG.Next(0, songExtensions.Length)];
				file.fileText.font = RDString.GetAppropiateFontForString(file.fileText.text);
				// Rows step down 12 units from y = -4; for example, index 3 sits at -40.
				file.rectTransform.anchoredPosition = new Vector2(XStart, YStart + (YSeparation * fileIndex));

				// The material is loaded only when the window is not disabled on awake.
				if (!disableOnAwake)
				{
					file.iconImage.material = Resources.Load<Material>(materialPath);
					file.fileText.material = Resources.Load<Material>(materialPath);
				}
				
				fileIndex++;
			}
		}
		
		return fileIndex;
	}
	
	public void SetScrollPos(float pos)
	{
		// Forcing a canvas update first makes the ScrollRect use the current content size when the
		// normalized position is set.
		Canvas.ForceUpdateCanvases();
		scrollRect.normalizedPosition = new Vector2(0, pos);
	}

	public Tween TweenScrollPos(float targetPos, float duration, Ease ease)
	{
		return DOTween.To(() => scrollRect.normalizedPosition.y, p => SetScrollPos(p), targetPos, duration)
			.SetEase(ease)
			.OnComplete(() =>
			{
				// Completion snaps to the exact target, because the tween writes through
				// SetScrollPos.
				SetScrollPos(targetPos);
			});
	}
	
	List<int> removedFiles = new List<int>();
	
	public void RemoveRandomFileFromLast(int lastFiles)
	{
		List<int> candidateFiles = new List<int>();
		// Candidates are the last lastFiles indices, newest first, skipping any already hidden.
		for (int i = files.Count - 1; i >= files.Count - lastFiles; i--)
		{
			if (!removedFiles.Contains(i))
			{
				candidateFiles.Add(i);
			}
		}
		
		// Nothing happens once every candidate in the range is hidden.
		if (candidateFiles.Count == 0) return;
		
		int fileRemovalIndex = RNG.Next(0, candidateFiles.Count);
		files[candidateFiles[fileRemovalIndex]].gameObject.SetActive(false);
		// The hidden index is recorded, so later calls never choose it again.
		removedFiles.Add(candidateFiles[fileRemovalIndex]);
	}
	
	const string materialPath = "Levels/RDHoodieBoyWard/CareLess/UIDefaultGeometryPlusOne";
}
