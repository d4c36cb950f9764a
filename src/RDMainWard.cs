/*
 * Runs the main ward backdrop. It switches scenery variants (dog ward, halloween, fireplace,
 * vending machine, TVs, doors), tints sprites for night and foreground, and sends background
 * characters across on a random schedule. It also scrolls the room sideways. Update only scrolls
 * while the speed or the offset is nonzero. On the first scrolling frame it records the start
 * position and turns off the lamps. Once the position crosses a threshold, ToggleSeamless hides
 * the end pieces, and the position then wraps every 510 units so the repeating section loops
 * endlessly. StopScrolling clears the started flag, so the next scroll records its start again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class RDMainWard : RDEnvironment
{
	/// <summary>
	/// Wrap period of the repeating section, in the same units as the local x position.
	/// </summary>
	public const float seamlessWidth = 510f;

	/// <summary>
	/// The seamless loop only switches on while the scroll position is between seamlessRightCutoff
	/// and this value.
	/// </summary>
	private const float seamlessLeftCutoff = 1505f;

	private const float seamlessRightCutoff = 1347f;

	/// <summary>
	/// Added to each room's 3000-unit offset to get the scroll origin.
	/// </summary>
	private const float seamlessRightEdge = 995f;

	public GameObject leftEnd;

	public GameObject rightEnd;

	public GameObject seamless;

	public GameObject seamlessExtra;

	public GameObject seamlessForeground;

	public GameObject seamlessExtraForeground;

	public GameObject[] halloweenObjects;

	public GameObject[] fireplaceObjects;

	public tk2dSpriteAnimator basementDoor;

	public tk2dSpriteAnimator officeDoor;

	public tk2dSpriteAnimator elevator;

	public tk2dSpriteAnimator halloweenShadow;

	public GameObject dogWardLeft;

	public GameObject dogWardRight;

	public GameObject dogWardSeamless;

	public GameObject dogWardSeamlessExtra;

	public GameObject rightWallFloor;

	public GameObject seamlessWallFloor;

	public GameObject seamlessExtraWallFloor;

	public GameObject svtBlockage;

	public GameObject rooftopBlockade;

	public GameObject sleepingPaige;

	public tk2dSprite[] tk2dSprites;

	public WallClock[] clocks;

	public tk2dSprite[] lights;

	public tk2dSprite[] tvs;

	public RDAmbienceAudioSource[] tvAmbience;

	public Color baseLightColor;

	public Color halloweenLightColor;

	public tk2dSprite blueLights;

	public tk2dSprite vendingMachineLights;

	public AnimationCurve nightTimeCurve;

	public AnimationCurve blueLightsCurve;

	public AnimationCurve vendingMachineLightsCurve;

	public float blueLightsDuration;

	public float vendingMachineLightsDuration;

	private float scrollCurrentX;

	public float scrollOffsetX;

	public float scrollSpeed;

	private float seamlessOffsetX;

	[NonSerialized]
	public int scrollRoom;

	public bool legacyScroll;

	private float legacyScrollStartX;

	private float legacyScrollDistanceTraveled;

	public tk2dSprite[] vendingMachineSprites;

	public Transform objectsContainer;

	private bool nightMode;

	private bool _halloweenMode;

	private Color _foregroundTintColor;

	private List<tk2dSprite> foregroundList;

	public GameObject walkingBgContainer;

	private RDBGWalkingChar[] walkingChars;

	public RDBGWalkingChar walkingSamurai;

	private List<RDBGWalkingChar> possibleWalkingChars = new List<RDBGWalkingChar>();

	private List<RDBGWalkingChar> currentlyMovingChars = new List<RDBGWalkingChar>();

	private RDBGWalkingChar lastCharSelected;

	private bool startedScrolling;

	private bool isSeamless;

	/// <summary>
	/// Write-only. Turning dog mode on also turns the fireplace off, but turning it off does not
	/// bring the fireplace back.
	/// </summary>
	public bool dogMode
	{
		set
		{
			dogWardLeft.SetActive(value);
			dogWardRight.SetActive(value);
			dogWardSeamless.SetActive(value);
			dogWardSeamlessExtra.SetActive(value);
			seamlessWallFloor.SetActive(!value);
			seamlessExtraWallFloor.SetActive(!value);
			rightWallFloor.SetActive(!value);
			if (value)
			{
				ToggleFireplace(enabled: false);
			}
		}
	}

	public bool halloweenMode
	{
		get
		{
			return _halloweenMode;
		}
		// Halloween props appear only when a level-select instance exists. Lamps take the
		// halloween colour only when night mode is also on.
		set
		{
			bool flag = scnLevelSelect.instance != null;
			GameObject[] array = halloweenObjects;
			foreach (GameObject gameObject in array)
			{
				gameObject.SetActive(value && flag);
			}
			Color color = ((nightMode && value) ? halloweenLightColor : baseLightColor);
			tk2dSprite[] array2 = lights;
			foreach (tk2dSprite tk2dSprite2 in array2)
			{
				tk2dSprite2.color = color;
			}
			_halloweenMode = value;
		}
	}

	/// <summary>
	/// Only direct children of the four root sections whose names contain "Foreground" are
	/// collected for foregroundTintColor. Inactive walking characters are included too. Setting
	/// dogMode to false here shows the regular wall floors.
	/// </summary>
	private void Awake()
	{
		List<tk2dSprite> list = new List<tk2dSprite>();
		GameObject[] array = new GameObject[4] { leftEnd, rightEnd, seamless, seamlessExtra };
		foreach (GameObject gameObject in array)
		{
			foreach (Transform item in gameObject.transform)
			{
				if (item.gameObject.name.Contains("Foreground"))
				{
					list.Add(item.GetComponent<tk2dSprite>());
				}
			}
		}
		foregroundList = list;
		walkingChars = walkingBgContainer.GetComponentsInChildren<RDBGWalkingChar>(includeInactive: true);
		dogMode = false;
	}

	protected override void Start()
	{
		base.Start();
		AnimateSpriteAlpha(blueLights, blueLightsDuration, blueLightsCurve);
		AnimateSpriteAlpha(vendingMachineLights, vendingMachineLightsDuration, vendingMachineLightsCurve);
	}

	/// <summary>
	/// Fades the sprite toward transparent white along the curve, restarting forever because the
	/// loop count is -1.
	/// </summary>
	public void AnimateSpriteAlpha(tk2dSprite sprite, float duration, AnimationCurve curve)
	{
		Color endValue = new Color(1f, 1f, 1f, 0f);
		ShortcutExtensionsTk2d.DOColor(sprite, endValue, duration).SetEase(curve).SetLoops(-1, LoopType.Restart);
	}

	/// <summary>
	/// With lightFxToo, whole lamp objects are hidden. Otherwise only each lamp's first child is
	/// toggled, and the lamp itself stays visible.
	/// </summary>
	public void ToggleLamps(bool on, bool lightFxToo = true)
	{
		if (lightFxToo)
		{
			tk2dSprite[] array = lights;
			foreach (tk2dSprite tk2dSprite2 in array)
			{
				tk2dSprite2.gameObject.SetActive(on);
			}
			return;
		}
		tk2dSprite[] array2 = lights;
		foreach (tk2dSprite tk2dSprite3 in array2)
		{
			tk2dSprite3.transform.GetChild(0).gameObject.SetActive(on);
		}
	}

	/// <summary>
	/// After a 5-second delay it keeps trying, one frame per attempt. There is a 5% chance to pick
	/// the samurai. Otherwise it picks a random eligible character, rejecting the samurai's index,
	/// and, when there are more than two candidates, the previous pick. A pick is accepted only if
	/// it is not in currentlyMovingChars. The next launch waits between walkingDuration and
	/// walkingDuration plus 5 seconds.
	/// </summary>
	private IEnumerator WalkingCharactersCo()
	{
		yield return new WaitForSeconds(5f);
		while (true)
		{
			RDBGWalkingChar charToMove = walkingChars[0];
			bool foundACharToMove = false;
			while (!foundACharToMove)
			{
				yield return null;
				if (Random.Range(0f, 100f) < 5f)
				{
					charToMove = walkingSamurai;
				}
				else
				{
					int num = Random.Range(0, possibleWalkingChars.Count);
					if (possibleWalkingChars.IndexOf(walkingSamurai) == num || (possibleWalkingChars.Count > 2 && possibleWalkingChars[num] == lastCharSelected))
					{
						continue;
					}
					charToMove = possibleWalkingChars[num];
					lastCharSelected = charToMove;
				}
				foundACharToMove = !currentlyMovingChars.Contains(charToMove);
			}
			charToMove.gameObject.SetActive(value: true);
			charToMove.StartRunning(delegate
			{
				charToMove.gameObject.SetActive(value: false);
				currentlyMovingChars.Remove(charToMove);
			});
			float num2 = charToMove.walkingDuration;
			yield return new WaitForSeconds(UnityEngine.Random.Range(num2, num2 + 5f));
		}
	}

	/// <summary>
	/// nightMode is stored after the tint is applied. The halloweenMode setter reads it later.
	/// </summary>
	public void SetNightMode(bool night)
	{
		SetNightMode(night ? 1 : 0);
		nightMode = night;
	}

	/// <summary>
	/// Blends from white toward a blue-grey. At 0.5 the tint is about (0.696, 0.696, 0.755). Lamps
	/// blend toward the halloween colour only while halloweenMode is set.
	/// </summary>
	public void SetNightMode(float nightPercent)
	{
		Color white = Color.white;
		Color color = new Color(0.392f, 0.392f, 0.51f, 1f);
		Color color2 = Color.Lerp(white, color, nightPercent);
		Color b = Color.Lerp(baseLightColor, halloweenMode ? halloweenLightColor : baseLightColor, nightPercent);
		tk2dSprite[] array = tk2dSprites;
		foreach (tk2dSprite tk2dSprite2 in array)
		{
			if (tk2dSprite2 != null)
			{
				tk2dSprite2.color = color2;
			}
		}
		WallClock[] array2 = clocks;
		foreach (WallClock wallClock in array2)
		{
			wallClock.Tint(color2);
		}
		tk2dSprite[] array3 = lights;
		foreach (tk2dSprite tk2dSprite3 in array3)
		{
			tk2dSprite3.color = b;
		}
	}

	public Color foregroundTintColor
	{
		get
		{
			return _foregroundTintColor;
		}
		set
		{
			DoThis(value);
		}
	}

	private void DoThis(Color value)
	{
		for (int i = 0; i < foregroundList.Count; i++)
		{
			foregroundList[i].color = value;
		}
		_foregroundTintColor = value;
	}

	/// <summary>
	/// Each call clears the glow to transparent black, appends eligible characters again and starts
	/// another walking coroutine.
	/// </summary>
	public void EnableBackgroundCharacters()
	{
		walkingBgContainer.SetActive(value: true);
		for (int i = 0; i < walkingChars.Length; i++)
		{
			RDBGWalkingChar rDBGWalkingChar = walkingChars[i];
			rDBGWalkingChar.GetComponent<MeshRenderer>().material.SetColor("_GlowColor", Color.black.WithAlpha(0f));
			if (rDBGWalkingChar.eligibleToWalk)
			{
				possibleWalkingChars.Add(rDBGWalkingChar);
			}
		}
		StartCoroutine(WalkingCharactersCo());
	}

	public void ShowVendingMachine(bool show)
	{
		tk2dSprite[] array = vendingMachineSprites;
		foreach (tk2dSprite tk2dSprite2 in array)
		{
			tk2dSprite2.gameObject.SetActive(show);
		}
	}

	private void Update()
	{
		if (scrollSpeed == 0f && scrollOffsetX == 0f)
		{
			return;
		}
		if (legacyScroll)
		{
			UpdateLegacyScroll();
		}
		else
		{
			UpdateScroll();
		}
	}

	/// <summary>
	/// Scroll coordinates are relative to the room origin. With scrollRoom 1 the origin is 3995.
	/// When seamless, the x position wraps into the range 0 to 510. For example, a position of 1400
	/// gives Repeat(1910, 510) = 380. objectsContainer follows the unwrapped position, so its
	/// objects keep travelling while the room loops.
	/// </summary>
	private void UpdateScroll()
	{
		if (!startedScrolling)
		{
			seamlessOffsetX = (float)scrollRoom * 3000f + 995f;
			scrollCurrentX = base.transform.localPosition.x - seamlessOffsetX;
			ToggleLamps(on: false);
			startedScrolling = true;
		}
		float num = Time.deltaTime * scrollSpeed;
		scrollCurrentX += num;
		float num2 = scrollCurrentX + scrollOffsetX;
		float value = num2;
		if (!isSeamless && num2 > 1347f && num2 < 1505f)
		{
			ToggleSeamless(on: true);
		}
		if (isSeamless)
		{
			value = Mathf.Repeat(num2 + 510f, 510f);
		}
		RDUtils.LocalMoveX(base.transform, value + seamlessOffsetX);
		objectsContainer.position = objectsContainer.position.WithX(seamlessOffsetX + num2 - 995f);
	}

	/// <summary>
	/// Distance is reduced modulo 510 every frame, so 530 becomes 20. Seamless turns on in the same
	/// frame the distance first reaches 510.
	/// </summary>
	private void UpdateLegacyScroll()
	{
		if (!startedScrolling)
		{
			legacyScrollStartX = base.transform.localPosition.x;
			ToggleLamps(on: false);
			startedScrolling = true;
		}
		legacyScrollDistanceTraveled += Time.deltaTime * scrollSpeed;
		if (!isSeamless && legacyScrollDistanceTraveled >= 510f)
		{
			ToggleSeamless(on: true);
		}
		legacyScrollDistanceTraveled %= 510f;
		RDUtils.LocalMoveX(base.transform, legacyScrollStartX + legacyScrollDistanceTraveled);
	}

	/// <summary>
	/// The left end stays visible in the Lesmis level. The blockage is hidden when the loop turns
	/// on and is not restored when it turns off. Lamps go off either way.
	/// </summary>
	public void ToggleSeamless(bool on)
	{
		if (!(scnGame.instance.currentLevel is Level_Lesmis))
		{
			leftEnd.SetActive(!on);
		}
		rightEnd.SetActive(!on);
		seamlessExtra.SetActive(on);
		ShowVendingMachine(!on);
		ToggleLamps(on: false);
		if (on)
		{
			svtBlockage.SetActive(value: false);
		}
		isSeamless = on;
	}

	/// <summary>
	/// isSeamless is left unchanged, so the room stays in looping mode.
	/// </summary>
	public void StopScrolling()
	{
		scrollSpeed = 0f;
		startedScrolling = false;
	}

	public void SetOfficeDoorOpened(bool open, float speed = 1f)
	{
		// The clip name is the door prefix plus Open or Close. The same pattern is used for the
		// basement door and the elevator.
		officeDoor.Play("MainWard_OfficeDoor_" + (open ? "Open" : "Close"), speed);
	}

	public void SetBasementDoorOpened(bool open, float speed = 1f)
	{
		basementDoor.Play("MainWard_BasementDoor_" + (open ? "Open" : "Close"), speed);
	}

	public void SetElevatorOpened(bool open, float speed = 1f)
	{
		elevator.Play("MainWard_Elevator_" + (open ? "Open" : "Close"), speed);
	}

	/// <summary>
	/// The TV's own renderer shows when enabled. Its first child's renderer shows instead when
	/// disabled, unless hideEntirely is set. Ambience sound plays only while the TVs are enabled.
	/// </summary>
	public void ToggleTVs(bool enabled, bool hideEntirely = false)
	{
		tk2dSprite[] array = tvs;
		foreach (tk2dSprite tk2dSprite2 in array)
		{
			tk2dSprite2.gameObject.GetComponent<MeshRenderer>().enabled = enabled;
			tk2dSprite2.transform.GetChild(0).GetComponent<MeshRenderer>().enabled = !enabled && !hideEntirely;
		}
		RDAmbienceAudioSource[] array2 = tvAmbience;
		foreach (RDAmbienceAudioSource rDAmbienceAudioSource in array2)
		{
			rDAmbienceAudioSource.gameObject.SetActive(enabled);
		}
	}

	public void ToggleFireplace(bool enabled)
	{
		GameObject[] array = fireplaceObjects;
		foreach (GameObject gameObject in array)
		{
			gameObject.SetActive(enabled);
		}
	}
}
