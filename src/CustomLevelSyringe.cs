/*
 * Drives one syringe in the custom level list: UpdateInfo fills it from a CustomLevelData with
 * texts, label colours, icon and rank box, and keeps the level's bpm and offset on it. The
 * syringes sit on an arc; currentPositionIndex picks one of eleven precomputed arc points, and
 * Move travels along the arc in a coroutine that StopMove can cancel. The other methods animate
 * the USB, liquid and plunger, the dimming overlay and the box unwrapping, mostly with DOTween
 * tweens on unscaled time that are killed before a new one starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CustomLevelSyringe : RDBase
{
	/// <summary>
	/// Shared by every syringe and built on the first GetPosition call; index 0 is the top of the
	/// arc.
	/// </summary>
	private static Vector2[] CirclePositions;

	[Header("Info to change")]
	public GameObject syringeIconContainer;

	public Text songText;

	public Text artistText;

	public RectTransform songRect;

	public RectTransform artistRect;

	public RawImage syringeIcon;

	public RectTransform syringeIconRect;

	public Image syringeBodyImage;

	public Sprite syringeBodyDefault;

	public Sprite syringeBodyBox;

	[NonSerialized]
	public string path;

	[NonSerialized]
	public float offset;

	[Header("Movement")]
	public AnimationCurve movementCurve;

	public IEnumerator moveCoroutine;

	public int currentPositionIndex;

	public int currentDataIndex;

	private const float CircleRadius = 254f;

	[Header("Overlay Fade")]
	public Image overlayImage;

	public Image overlayBoxImage;

	[Header("Hue")]
	public Image songBackgroundImage;

	[Header("BPM Based")]
	public RectTransform plungerRect;

	public BpmMovementAnimation plungerAnimation;

	public BpmSpriteAnimation liquidAnimation;

	[NonSerialized]
	public float bpm;

	[Header("USB Toggle")]
	public RectTransform syringeUsb;

	[Header("Level Selection Liquid Pressing")]
	public RectTransform liquidRect;

	[Header("Level Box")]
	public SpriteAnimation bodyAnimation;

	public SpriteAnimation boxBrokenAnimation;

	public RectTransform box;

	public RectTransform boxBroken;

	public Image boxDetailsImage;

	public Image boxSongBackground;

	public Text boxSongText;

	public Text boxArtistText;

	public RectTransform boxSongRect;

	public RectTransform boxArtistRect;

	[NonSerialized]
	public Rank CurrentRank;

	private const float PlungerReleaseXPos = -140f;

	private const float PlungerPressXPos = 7f;

	private const float LiquidStartXPos = 6.5f;

	private const float LiquidWidth = 156f;

	private const Ease PlungerPressEase = Ease.OutQuint;

	public const float MaxOverlayAlpha = 0.4f;

	public const float MinOverlayAlpha = 0f;

	public const float TimeToFadeOverlay = 0.4f;

	public RectTransform rect { get; set; }

	private void Awake()
	{
		this.rect = (base.GetComponent<RectTransform>() as RectTransform);
		// A placeholder enumerator, so StopMove has something to stop before the first Move.
		this.moveCoroutine = this.MoveInternal(-1, -1f);
		// A linear 0-to-1 curve clamped at both ends, so evaluating past time 1 stays at 1.
		this.movementCurve = new AnimationCurve(new Keyframe[]
		{
			new Keyframe(0f, 0f),
			new Keyframe(1f, 1f)
		});
		this.movementCurve.preWrapMode = WrapMode.Clamp;
		this.movementCurve.postWrapMode = WrapMode.Clamp;
	}

	public void SetTextAnchoredPosition(Text text, RectTransform textRect)
	{
		// Shifts the text left by its width, capped at 109: a width of 80 gives x -80, and a width
		// of 150 gives -109.
		float num = text.preferredWidth;
		num = ((num <= 109f) ? num : 109f);
		textRect.DOKill(false);
		textRect.anchoredPosition = textRect.anchoredPosition.WithX(num * -1f);
	}

	public void UpdateInfo(CustomLevelData data)
	{
		this.path = data.path;
		this.CurrentRank = (Rank)Persistence.GetCustomLevelRank(data.Hash, 1f);
		if (data.isLegacyLevel)
		{
			this.box.gameObject.SetActive(false);
			this.boxBroken.gameObject.SetActive(false);
			this.syringeBodyImage.sprite = this.syringeBodyDefault;
		}
		else
		{
			// A level seen for the first time is stored as Incomplete, which shows the box over
			// the syringe.
			if (this.CurrentRank == Rank.Blank)
			{
				this.CurrentRank = Rank.Incomplete;
				Persistence.SetCustomLevelRank(data.Hash, this.CurrentRank, 1f);
			}
			// Incomplete shows the box with its own song and artist labels; other ranks show the
			// bare syringe body.
			bool flag = this.CurrentRank == Rank.Incomplete;
			this.box.gameObject.SetActive(flag);
			this.boxBroken.gameObject.SetActive(flag);
			Sprite sprite = (!flag) ? this.syringeBodyDefault : this.syringeBodyBox;
			this.syringeBodyImage.sprite = sprite;
			if (flag)
			{
				this.boxSongText.text = data.settings.song;
				this.boxSongText.font = RDString.GetAppropiateFontForString(this.boxSongText.text);
				this.SetTextAnchoredPosition(this.boxSongText, this.boxSongRect);
				this.boxArtistText.text = data.settings.artist;
				this.boxArtistText.font = RDString.GetAppropiateFontForString(this.boxArtistText.text);
				this.SetTextAnchoredPosition(this.boxArtistText, this.boxArtistRect);
			}
		}
		this.artistText.text = RDUtils.RemoveNewLines(data.settings.artist);
		this.artistText.font = RDString.GetAppropiateFontForString(this.artistText.text);
		this.SetTextAnchoredPosition(this.artistText, this.artistRect);
		this.songText.text = RDUtils.RemoveNewLines(data.settings.song);
		this.songText.font = RDString.GetAppropiateFontForString(this.songText.text);
		this.SetTextAnchoredPosition(this.songText, this.songRect);
		this.bpm = data.settings.bpm;
		this.offset = data.settings.firstSongoffset;
		this.LoadSyringeIcon(data);
		// Only the syringe at cls.CurrentLevelIndex is left undimmed, and the fade is skipped
		// while scrolling fast or searching.
		if (!this.cls.scrollingFaster && !this.cls.Searching)
		{
			this.FadeOverlay(this.currentDataIndex == this.cls.CurrentLevelIndex, false);
		}
		if (data.isLegacyLevel)
		{
			this.songBackgroundImage.color = CustomLevelSyringe.GetLabelColor(-1f, 95f, false);
		}
		else
		{
			float songLabelHue = data.settings.songLabelHue;
			bool songLabelGrayscale = data.settings.songLabelGrayscale;
			Color labelColor = CustomLevelSyringe.GetLabelColor(songLabelHue, 95f, songLabelGrayscale);
			this.songBackgroundImage.color = labelColor;
			this.boxDetailsImage.color = labelColor;
			this.boxSongBackground.color = labelColor;
			// Grayscale labels at value 0.5 or darker get white song text, others black.
			this.songText.color = ((songLabelGrayscale && songLabelHue <= 0.5) ? Color.white : Color.black);
			this.boxArtistText.color = CustomLevelSyringe.GetLabelColor(songLabelHue, 75f, songLabelGrayscale);
		}
	}

	private void LoadSyringeIcon(CustomLevelData levelData)
	{
		// If a texture is already on the level data, it is shown at a size from LevelValidation;
		// otherwise the icon is hidden and loaded.
		if (levelData.syringeIcon != null)
		{
			Texture syringeIconTexture = levelData.syringeIcon;
			this.syringeIcon.texture = syringeIconTexture;
			this.syringeIconRect.sizeDelta = LevelValidation.GetImageFixedSize(syringeIconTexture, LevelValidation.SyringeIconRecommendedDimensions);
			this.syringeIconContainer.SetActive(true);
			return;
		}
		this.syringeIconContainer.SetActive(false);
		List<LevelErrorName> item = new List<LevelErrorName>
		{
			LevelErrorName.SyringeIconNull,
			LevelErrorName.SyringeIconFileNotFound,
			LevelErrorName.SyringeIconFileSize,
			LevelErrorName.SyringeIconWrongExtension
		};
		List<LevelErrorName> item2 = new List<LevelErrorName>
		{
			LevelValidation.GetSignatureImageError(levelData.path, levelData.settings)
		};
		// Nothing is loaded when the check with these icon errors returns false.
		if (!LevelValidation.CheckLevelForErrors(item, item2))
		{
			return;
		}
		// Once loaded, the texture is stored on the matching cls.levelsData entry with point
		// filtering, and the method calls itself to take the display branch above.
		DesktopLevelLoader.LoadImageAsyncFromPath(DesktopLevelLoader.GetValidImageInPath(levelData.path, levelData.settings.syringeIconName), levelData, delegate(Texture syringeIconTexture)
		{
			int index = this.cls.levelsData.IndexOf(levelData);
			this.cls.levelsData[index].syringeIcon = syringeIconTexture;
			this.cls.levelsData[index].syringeIcon.filterMode = FilterMode.Point;
			this.LoadSyringeIcon(levelData);
		});
	}

	/// <summary>
	/// A negative hue is the legacy case; grayscale uses hue as the value with no saturation;
	/// otherwise saturation is 0.6 and brightness is a percentage, so hue 0.5 at 95 gives HSV (0.5,
	/// 0.6, 0.95).
	/// </summary>
	private static Color GetLabelColor(float hue = -1f, float brightness = 95f, bool isGrayscale = false)
	{
		float num = 60f;
		Color result;
		if (hue < 0f)
		{
			result = Color.HSVToRGB(0f, 0f, 75f);
		}
		else if (isGrayscale)
		{
			result = Color.HSVToRGB(0f, 0f, hue);
		}
		else
		{
			result = Color.HSVToRGB(hue, num / 100f, brightness / 100f);
		}
		return result;
	}

	public void Move(int direction, float timeToMove = -1f)
	{
		// Stopping first keeps two movement coroutines from driving the rect at once.
		this.StopMove();
		this.moveCoroutine = this.MoveInternal(direction, timeToMove);
		base.StartCoroutine(this.moveCoroutine);
	}

	public void StopMove()
	{
		this.rect.DOKill(false);
		base.StopCoroutine(this.moveCoroutine);
	}

	private IEnumerator MoveInternal(int direction, float timeToMove = -1f)
	{
		Vector2 endPos = this.GetPosition();
		// A zero or negative duration snaps straight to the target.
		if (timeToMove <= 0f)
		{
			this.rect.anchoredPosition = endPos;
		}
		else
		{
			float beginYPos = this.rect.anchoredPosition.y;
			// The sign is -1 when both ends are on the same side of y 0, and 1 otherwise, so the
			// next line takes the gap between them: 58 to 29 gives 29, and 29 to -29 gives 58.
			float signOnMovementStart = (beginYPos >= 0f || endPos.y >= 0f) ? ((beginYPos <= 0f || endPos.y <= 0f) ? 1f : (-1f)) : (-1f);
			float currentDistanceBetweenPoints = Mathf.Abs(Mathf.Abs(beginYPos) + Mathf.Abs(endPos.y) * signOnMovementStart);
			float lastYPos = 0f;
			float lastXPos = 0f;
			float currentTime = 0f;
			do
			{
				currentTime += RDTime.unscaledDeltaTime;
				// A direction of 1 moves down and -1 moves up, covering the whole gap once the
				// curve reaches 1; x follows the circle for the current y.
				lastYPos = beginYPos + currentDistanceBetweenPoints * (float)(direction * -1) * this.movementCurve.Evaluate(currentTime / timeToMove);
				lastXPos = CustomLevelSyringe.GetCircleXPos(254f, lastYPos);
				this.rect.anchoredPosition = new Vector2(lastXPos, lastYPos);
				yield return null;
			}
			while (currentTime < timeToMove);
			this.rect.anchoredPosition = this.GetPosition();
		}
		yield break;
	}

	public Vector2 GetPosition()
	{
		if (CustomLevelSyringe.CirclePositions == null)
		{
			CustomLevelSyringe.CirclePositions = new Vector2[11];
			// Starts at 5, so y runs from 145 down to -145 in steps of 29 across the 11 slots; the
			// largest |y|, 145, is inside the 254 radius, so each slot gets a point.
			int num = Mathf.FloorToInt((float)CustomLevelSyringe.CirclePositions.Length / 2f);
			int num2 = 0;
			while (num2 < CustomLevelSyringe.CirclePositions.Length)
			{
				float num3 = Mathf.Round(29f * (float)num);
				if (Mathf.Abs(num3) > 254f)
				{
					RDBaseDllDummy.printesw(string.Concat(new string[]
					{
						"DistanceBetweenPoints = ",
						29f.ToString(),
						" is too high for radius = ",
						254f.ToString(),
						". Minimum radius accepted for ",
						29f.ToString(),
						" is ",
						(29f * (float)(scnCLS.instance.MaxHalfLength - 1)).ToString()
					}));
				}
				else
				{
					float circleXPos = CustomLevelSyringe.GetCircleXPos(254f, num3);
					CustomLevelSyringe.CirclePositions[num2] = new Vector2(circleXPos, num3);
					num--;
				}
				num2++;
			}
		}
		// Out-of-range indices are clamped to the first or last slot.
		return CustomLevelSyringe.CirclePositions[Mathf.Clamp(this.currentPositionIndex, 0, CustomLevelSyringe.CirclePositions.Length - 1)];
	}

	private static float GetCircleXPos(float radius, float y)
	{
		// Offsets x so that y 0 gives 0 and points further out bend left: y 145 gives
		// round(208.5...) = 209, and 209 − 254 = −45.
		return Mathf.Round(Mathf.Sqrt(radius * radius - y * y)) - radius;
	}

	public void ToggleSyringeUsb(bool showing, bool moveInstantly = false)
	{
		// Shown sits at x 179 and hidden at 170, reached either instantly or over 0.2 s regardless
		// of time scale.
		float num = (!showing) ? 170f : 179f;
		if (moveInstantly)
		{
			this.syringeUsb.anchoredPosition = new Vector2(num, this.syringeUsb.anchoredPosition.y);
		}
		else
		{
			this.syringeUsb.DOKill(false);
			this.syringeUsb.DOAnchorPosX(num, 0.2f, false).SetEase(Ease.OutFlash).SetUpdate(true);
		}
	}

	public void ToggleLiquidPressing(bool pressing, bool deletedLevel = false)
	{
		// The liquid's end of 162.5 is its start of 6.5 plus its width of 156; the plunger goes to
		// 7 when pressing and -140 when released.
		float endValue = (!pressing) ? 6.5f : 162.5f;
		float endValue2 = (!pressing) ? -140f : 7f;
		this.liquidRect.DOKill(false);
		this.liquidRect.DOAnchorPosX(endValue, 0.4f, false).SetUpdate(true).SetEase(Ease.OutQuint);
		this.plungerRect.DOKill(false);
		// Pressing stops the idle loop first so it doesn't run during the press.
		if (pressing)
		{
			this.PlayPlungerIdle(false);
		}
		this.plungerRect.DOKill(false);
		this.plungerRect.DOAnchorPosX(endValue2, 0.4f, false).SetUpdate(true).SetEase(Ease.OutQuint).OnComplete(delegate
		{
			// Idle only resumes after a release, not for a deleted level or while searching.
			if (!pressing && !deletedLevel && !base.cls.Searching)
			{
				this.PlayPlungerIdle(true);
			}
		});
	}

	public void PlayPlungerIdle(bool play)
	{
		if (play)
		{
			// Incomplete syringes never start the idle loop, but any rank can stop it.
			if (this.CurrentRank != Rank.Incomplete)
			{
				this.plungerAnimation.Play();
				this.liquidAnimation.Play();
				return;
			}
		}
		else
		{
			this.plungerAnimation.Stop();
			this.liquidAnimation.Stop();
		}
	}

	public void FadeOverlay(bool fadeOut, bool animate = true)
	{
		this.overlayImage.DOKill(false);
		this.overlayBoxImage.DOKill(false);
		Image image;
		Image image2;
		// The box overlay covers Incomplete syringes; the unused overlay is cleared so only one
		// dims.
		if (this.CurrentRank == Rank.Incomplete)
		{
			image = this.overlayBoxImage;
			image2 = this.overlayImage;
		}
		else
		{
			image = this.overlayImage;
			image2 = this.overlayBoxImage;
		}
		image2.color = Color.black.WithAlpha(0f);
		float endValue = (!fadeOut) ? 0.4f : 0f;
		if (animate)
		{
			image.DOKill(false);
			image.DOFade(endValue, 0.4f).SetEase(Ease.OutExpo).SetUpdate(true);
		}
		else
		{
			image.color = Color.black.WithAlpha(endValue);
		}
	}

	public void PlayUnwrapAnimation()
	{
		this.boxBrokenAnimation.Play();
		scrConductor.PlayImmediately("sndLibrarySyringeUnwrap", 1f, RDUtils.GetMixerGroup("CustomLevelSelect"), 1f, 0f, false, false, false);
		// The box waits four frames of the broken-box animation before moving, for example 0.2 s
		// at 0.05 s per frame.
		float num2 = 4f * this.boxBrokenAnimation.singleSpriteDuration;
		Vector2 boxBrokenStartPos = this.boxBroken.anchoredPosition;
		this.boxBroken.DOAnchorPosY(-130f, 0.5f, false).SetEase(Ease.InFlash).SetUpdate(true).SetDelay(num2).OnComplete(delegate
		{
			// Positions are restored before hiding so the pieces are back in place if shown again.
			this.boxBroken.anchoredPosition = boxBrokenStartPos;
			this.boxBrokenAnimation.Stop();
			this.boxBroken.gameObject.SetActive(false);
		});
		float x = this.box.anchoredPosition.x - 200f;
		// The body animation starts once the box's x falls to its width minus 200.
		float positionToPlaySyringeBody = this.box.sizeDelta.x - 200f;
		Vector2 boxStartPos = this.box.anchoredPosition;
		this.box.DOAnchorPosX(x, 0.5f, false).SetEase(Ease.InQuart).SetUpdate(true).SetDelay(num2).OnUpdate(delegate
		{
			if (this.box.anchoredPosition.x <= positionToPlaySyringeBody)
			{
				this.bodyAnimation.Play();
			}
		}).OnComplete(delegate
		{
			// After the slide, details are sent, the idle loop starts, and input is accepted
			// again.
			base.StartCoroutine(this.cls.SendLevelDataToLevelDetail(false, -1f));
			this.PlayPlungerIdle(true);
			this.box.anchoredPosition = boxStartPos;
			this.box.gameObject.SetActive(false);
			this.cls.CanReceiveInput = true;
		});
	}
}
