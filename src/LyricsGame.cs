/*
 * Shows song lyrics that build up piece by piece in time with the music, and can read whole lines
 * aloud. Setup loads a localized lyric string and a resource file of times. LoadLinesAndTimes cuts
 * the lyric into growing text snapshots, matched by index to the times, and records where each
 * narration line starts. Update advances one snapshot whenever the song clock passes the next
 * time. AdvanceText shows that snapshot, fades it, may narrate it, and ends in CompleteFade.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.UI;

public class LyricsGame : RDBase
{
	private bool manualLyricAlpha
	{
		get
		{
			bool? manualLyricAlpha;
			if (scnGame.instance == null)
			{
				manualLyricAlpha = null;
			}
			else
			{
				LevelBase currentLevel = scnGame.instance.currentLevel;
				manualLyricAlpha = ((currentLevel != null) ? new bool?(currentLevel.manualLyricAlpha) : null);
			}
			bool? flag = manualLyricAlpha;
			return flag.GetValueOrDefault();
		}
	}

	private void Awake()
	{
		base.GetComponent<CanvasScaler>().dynamicPixelsPerUnit = (float)GC.RoomRenderTextureScale;
		this.outline.useGraphicAlpha = false;
		this.textDisplay.text = "";
		if (this.textDisplay.material != null)
		{
			// The material is copied, so fading this text leaves other texts that share the
			// material unchanged.
			this.textDisplay.material = new Material(this.textDisplay.material);
		}
	}

	public void Setup(string lyricsFileName, bool multilineMode, float offset = 0f)
	{
		this.offset = offset;
		// The file name must have at least two parts separated by underscores. A second part of
		// "dog" picks the other key prefix, and the last part names both the string key and the
		// object.
		string[] array = lyricsFileName.Split('_', StringSplitOptions.None);
		string s = RDString.Get(((array[1] == "dog") ? "level.RhythmDogtor." : "level.Lesmis.") + array[array.Length - 1]);
		string text = (Resources.Load("Lyrics/" + lyricsFileName) as TextAsset).text;
		text = text.Replace("\r\n", "\n");
		text = text.Replace("\n\n", "\n");
		base.gameObject.name = "Lyrics " + array[array.Length - 1];
		this.LoadLinesAndTimes(s, text, multilineMode);
		if (scnGame.instance.currentLevel is Level_Lesmis)
		{
			this.textDisplay.font = RDString.currentLanguageFont;
		}
	}

	/// <summary>
	/// Splits a line at '/' and the full-width '／', and also at newlines when useLinebreak is set.
	/// Escaped separators and "&lt;/color&gt;" become placeholder tokens before the split and are
	/// restored after it, and literal "\n" sequences become real newlines. Example: "Hel/lo\/x"
	/// gives "Hel" and "lo/x".
	/// </summary>
	public static string[] SplitLyricsLines(string line, bool useLinebreak = false)
	{
		char[] separator = new char[]
		{
			'/',
			'／'
		};
		char[] separator2 = new char[]
		{
			'/',
			'／',
			'\n'
		};
		string text = "</color>";
		string text2 = "X_A_X_A_X_A_X_A";
		string text3 = "\\/";
		string text4 = "0+1+0+1+0+1+0+1";
		string text5 = "\\／";
		string text6 = "Q=V=Q=V=Q=V=Q=V";
		line = line.Replace(text, text2);
		line = line.Replace(text3, text4);
		line = line.Replace(text5, text6);
		char[] separator3 = (!useLinebreak) ? separator : separator2;
		string[] array = line.Split(separator3, StringSplitOptions.None);
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = array[i].Replace(text2, text).Replace(text4, '/'.ToString()).Replace(text6, '／'.ToString()).Replace("\\n", "\n");
		}
		return array;
	}

	public void LoadLinesAndTimes(string linesString, string timesString, bool multilineMode)
	{
		string[] array = null;
		if (multilineMode)
		{
			// In multiline mode the whole text is one entry. Each newline gets a '/' after it, so
			// every line also starts a new piece, while "[linebreak]" becomes a plain newline that
			// does not split.
			linesString = linesString.Replace("\n", "\n/");
			linesString = linesString.Replace("[linebreak]\n/", "\n");
			linesString = linesString.Replace("[linebreak]", "\n");
			array = new string[]
			{
				linesString
			};
		}
		else
		{
			array = linesString.Split(new string[]
			{
				"\n"
			}, StringSplitOptions.None);
		}
		if (array.Length == 0)
		{
			return;
		}
		int num = 0;
		foreach (string text in array)
		{
			string text2 = "";
			string text3 = "";
			this.narrationTimeIndex.Add(num);
			// Each piece is appended to the running text, and every running total is stored as a
			// snapshot, so "A/B" gives "A" and then "AB". The variable num counts pieces, so it
			// gives the snapshot index where each narration line starts.
			foreach (string text4 in LyricsGame.SplitLyricsLines(text, false))
			{
				text2 += text4;
				text3 += text4;
				this.textSnapshots.Add(text2);
				num++;
				if (multilineMode && text4.EndsWith("\n"))
				{
					this.narrationTimeIndex.Add(num);
					this.narrationText.Add(text3);
					text3 = "";
				}
			}
			if (!multilineMode)
			{
				this.narrationText.Add(text2);
			}
			else if (text3.Length > 0)
			{
				this.narrationText.Add(text3);
			}
		}
		// Times are parsed with the invariant culture, so "." reads as the decimal point in any
		// locale. Empty lines are skipped.
		if (timesString != null)
		{
			string[] array3 = timesString.Split(new string[]
			{
				"\n"
			}, StringSplitOptions.None);
			for (int j = 0; j < array3.Length; j++)
			{
				if (array3[j].Length > 0)
				{
					this.timeSnapshots.Add(double.Parse(array3[j], CultureInfo.InvariantCulture));
				}
			}
		}
	}

	public void SetupFollowCam(int roomIndex)
	{
		base.transform.SetParent(RDBase.Vfx.GetCamera(roomIndex).transform);
		base.transform.localPosition = Vector3.zero.WithZ(1f).WithX(0.5f);
	}

	private void Update()
	{
		if (this.manualAdvance)
		{
			return;
		}
		// The loop catches up over several snapshots when the clock jumps. Example: with times
		// 1.0, 2.0 and 3.0, a clock of 2.5 and the index at -1, it advances twice and stops at
		// index 1.
		while (this.snapshotIndex < this.timeSnapshots.Count - 1 && this.timeSnapshots[this.snapshotIndex + 1] < (double)(this.conductor.songFileTimeVisual * RDTime.speed + this.offset))
		{
			this.AdvanceText(null);
		}
	}

	public void SetBlank()
	{
		Color color = this.textDisplay.color;
		color.a = 0f;
		this.textDisplay.color = color;
	}

	public void AdvanceText(float? customFadeTime = null)
	{
		float num = customFadeTime ?? this.fadeTime;
		this.snapshotIndex++;
		if (this.snapshotIndex < this.textSnapshots.Count)
		{
			Material material = this.textDisplay.material;
			this.textDisplay.text = this.textSnapshots[this.snapshotIndex];
			if (RDString.samuraiMode && !string.IsNullOrWhiteSpace(this.textDisplay.text))
			{
				this.textDisplay.text = "Samurai.";
			}
			// On an evaluation exception the message is logged and the unevaluated text stays.
			if (((scnGame.instance != null) ? scnGame.instance.currentLevel : null) != null)
			{
				try
				{
					string text = scnGame.instance.currentLevel.EvaluateCurlyBracketsInString(this.textDisplay.text);
					this.textDisplay.text = text;
				}
				catch (Exception ex)
				{
					RDBaseDllDummy.printem("Using curly brackets but is not a variable: " + ex.Message);
				}
			}
			// With manual alpha, the fill and outline become transparent and the method returns
			// before any fade or narration.
			if (this.manualLyricAlpha)
			{
				material.color = Color.white.WithAlpha(0f);
				this.outline.effectColor = this.outlineColor.WithAlpha(0f);
				return;
			}
			else
			{
				material.color = Color.white;
				// The outline alpha eases in quadratically from the product of the base and
				// outline alphas, so a product of 0.5 gives 0.25.
				this.outline.effectColor = this.outlineColor.WithAlpha(DOVirtual.EasedValue(0f, 1f, this.baseColor.a * this.outlineColor.a, Ease.InQuad));
				this.textDisplay.color = this.baseColor;
				// The text stays fully shown for the fade time, after which CompleteFade hides it
				// at once. The previous delayed call is killed so it cannot hide newer text.
				if (this.suddenDisappearance)
				{
					this.delayedInstantFade.Kill(false);
					this.delayedInstantFade = DOVirtual.DelayedCall(num, null, false).OnStart(delegate
					{
						float alpha = 1f;
						this.canvasGroup.alpha = alpha;
					}).OnComplete(new TweenCallback(this.CompleteFade));
				}
				else
				{
					this.Fade(0f, num);
				}
			}
			if (this.autoNarration && this.lastLineIndexNarrated + 1 < this.narrationTimeIndex.Count && this.snapshotIndex == this.narrationTimeIndex[this.lastLineIndexNarrated + 1])
			{
				this.lastLineIndexNarrated++;
				bool flag = false;
				// The line is skipped when another synced lyric narrated the same text less than
				// 0.5 s earlier.
				foreach (LyricsGame lyricsGame in this.syncedLyrics)
				{
					if (lyricsGame != this && lyricsGame.lastLineIndexNarrated != -1)
					{
						flag = (flag || (this.timeSnapshots[this.snapshotIndex] - lyricsGame.timeSnapshots[lyricsGame.snapshotIndex] < 0.5 && this.narrationText[this.lastLineIndexNarrated] == lyricsGame.narrationText[lyricsGame.lastLineIndexNarrated]));
					}
				}
				bool flag2 = false;
				// The line is also skipped when the clock is already more than 0.5 s past this
				// snapshot, as after a catch-up. A time of exactly 0 is never treated as late.
				if (this.timeSnapshots[this.snapshotIndex] != 0.0)
				{
					flag2 = (this.timeSnapshots[this.snapshotIndex] + 0.5 < (double)(this.conductor.songFileTimeVisual * RDTime.speed + this.offset));
				}
				if (!flag && !flag2)
				{
					Narration.Say(this.narrationText[this.lastLineIndexNarrated], NarrationCategory.Subtitles, false, new NarrationActionName[0]);
				}
			}
		}
	}

	/// <summary>
	/// Kills the earlier tweens so only one fade runs at a time. The canvas group turns opaque when
	/// the outline tween starts, and CompleteFade runs when it ends.
	/// </summary>
	public void Fade(float alpha, float duration)
	{
		this.fillTween.Kill(false);
		this.fillTween = this.textDisplay.material.DOFade(alpha, duration).SetEase(Ease.InSine);
		this.outlineTween.Kill(false);
		this.outlineTween = DOTween.To(() => this.outline.effectColor, delegate(Color x)
		{
			this.outline.effectColor = x;
		}, this.outlineColor.WithAlpha(alpha), duration).SetEase(Ease.OutQuad).OnStart(delegate
		{
			float alpha2 = 1f;
			this.canvasGroup.alpha = alpha2;
		}).OnComplete(new TweenCallback(this.CompleteFade)).Play<Tweener>();
	}

	private void CompleteFade()
	{
		if (this.manualLyricAlpha)
		{
			return;
		}
		// After the last snapshot the object destroys itself unless dontDestroyOnComplete is set.
		// Otherwise the canvas group is hidden until the next fade starts.
		if (this.snapshotIndex == this.textSnapshots.Count - 1 && !this.dontDestroyOnComplete)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		float alpha = 0f;
		this.canvasGroup.alpha = alpha;
	}

	public void Reset()
	{
		this.delayedInstantFade.Kill(false);
		this.fillTween.Kill(false);
		this.textDisplay.color = Color.clear;
		this.outlineTween.Kill(false);
		this.outline.effectColor = Color.clear;
		Material material = this.textDisplay.material;
		material.color = material.color.WithAlpha(0f);
		// Setting the index to -1 makes the next AdvanceText show the first snapshot again. The
		// snapshot lists are kept.
		this.snapshotIndex = -1;
	}

	public void ResetSnapshots()
	{
		this.textSnapshots = new List<string>();
		this.timeSnapshots = new List<double>();
	}

	[NonSerialized]
	public float offset;
	[NonSerialized]
	public bool manualAdvance;
	[NonSerialized]
	public string tempRecordTimes = "-Times-";
	[NonSerialized]
	public float fadeTime;
	[NonSerialized]
	public Color outlineColor = Color.black;
	[NonSerialized]
	public bool suddenDisappearance;
	[NonSerialized]
	public Color baseColor;
	[NonSerialized]
	public bool dontDestroyOnComplete;
	[NonSerialized]
	public bool autoNarration;
	[NonSerialized]
	public List<LyricsGame> syncedLyrics = new List<LyricsGame>();
	private int snapshotIndex = -1;
	private List<string> textSnapshots = new List<string>();
	private List<double> timeSnapshots = new List<double>();
	private List<string> narrationText = new List<string>();
	private List<int> narrationTimeIndex = new List<int>();
	private int lastLineIndexNarrated = -1;
	private const string TimesStartTag = "-Times-";
	private const string ln = "\n";
	private const char LyricsSeparator = '/';
	private const char LyricsSeparatorCJK = '／';
	private const char EscapeChar = '\\';
	private const string lnWindows = "\r\n";
	private const double syncLeniency = 0.5;
	private const double skipLeniency = 0.5;
	public Text textDisplay;
	public FourSidedOutline outline;
	public CanvasGroup canvasGroup;
	private Tween delayedInstantFade;
	private Tween outlineTween;
	private Tween fillTween;
}
