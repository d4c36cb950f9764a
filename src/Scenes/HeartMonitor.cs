/*
 * Show stores the chosen character, difficulty and play mode, fills the name, BPM and guest
 * widgets, and slides the panel up. While it is visible, Update turns presses into speed and
 * player-count changes. Go writes the choices into the global speed and two-player settings and
 * asks the current scene to start the level. Hide slides the panel down and deactivates it, then
 * runs its callback.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// The pager that opens on a patient in the level select: the level's name, BPM and guests, the players and speed to play at;
// the select button starts the level through the scene that opened it.
public class HeartMonitor : RDBase
{
	public enum LevelSpeed { Ice, Normal, Chili }
	/// <summary>
	/// Indexed by the LevelSpeed value, so the enum and this array must keep the same order and
	/// length.
	/// </summary>
	static readonly float[] speedValues = { 0.75f, 1f, 1.5f };

	public RectTransform panel;
	public Text levelName;
	public Text bpmText;
	public Text optionsText;
	public HeartMonitorGuest[] guests = new HeartMonitorGuest[0];
	public float shownY;
	public float hiddenY = -300f;

	public bool visible { get; private set; }
	public bool goingToLevel { get; private set; }

	SelectableCharacter character;
	Difficulty difficulty;
	LevelPlayMode playMode;
	LevelSpeed speed;
	bool twoPlayers;
	/// <summary>
	/// Set in Show and compared in Update.
	/// </summary>
	int shownFrame;

	/// <summary>
	/// Cabinet and play-only levels keep the speed they were opened with.
	/// </summary>
	bool canChangeSpeed => playMode != LevelPlayMode.Cabinet && playMode != LevelPlayMode.PlayOnly;

	public void Show(SelectableCharacter character, LevelSpeed speed, Difficulty difficulty, LevelPlayMode playMode)
	{
		this.character = character;
		this.speed = speed;
		this.difficulty = difficulty;
		this.playMode = playMode;
		// Only two-player-only levels start in two-player mode. BothModes starts with one player
		// and switches with up or down.
		twoPlayers = playMode == LevelPlayMode.TwoPlayerOnly;
		visible = true;
		goingToLevel = false;
		shownFrame = Time.frameCount;
		gameObject.SetActive(true);
		Level level = character.levels[difficulty];
		levelName.text = RDString.Get("levelSelect." + level);
		bpmText.text = (difficulty == Difficulty.Hard ? character.bpmHard : character.bpmNormal) + " BPM";
		GC.levelMetadata.TryGetValue(level, out LevelMetadata meta);
		// Up to four guests. Widgets with no matching named guest are hidden.
		GuestData[] guestData = meta == null ? new GuestData[0] : new[] { meta.guest1, meta.guest2, meta.guest3, meta.guest4 };
		for (int i = 0; i < guests.Length; i++)
		{
			bool has = i < guestData.Length && guestData[i] != null && !string.IsNullOrEmpty(guestData[i].name);
			guests[i].gameObject.SetActive(has);
			if (has) guests[i].Setup(guestData[i]);
		}
		UpdateOptions();
		// Killing the running tween also stops a pending Hide from deactivating the object after
		// it has been shown again.
		panel.DOKill();
		// Unscaled time, so the panel still moves when the game is paused or slowed.
		panel.DOAnchorPosY(shownY, 0.3f).SetEase(Ease.OutCubic).SetUpdate(true);
	}

	public void Hide(Action onComplete = null)
	{
		visible = false;
		panel.DOKill();
		panel.DOAnchorPosY(hiddenY, 0.3f).SetEase(Ease.InCubic).SetUpdate(true).OnComplete(() =>
		{
			gameObject.SetActive(false);
			onComplete?.Invoke();
		});
	}

	void Update()
	{
		// The press that opened the pager is not a choice in it.
		if (!visible || goingToLevel || Time.frameCount == shownFrame) return;
		int step = RDInput.rightPress ? 1 : RDInput.leftPress ? -1 : 0;
		if (step != 0 && canChangeSpeed)
		{
			// Clamps instead of wrapping, so pressing right on Chili stays on Chili.
			speed = (LevelSpeed)Mathf.Clamp((int)speed + step, 0, speedValues.Length - 1);
			UpdateOptions();
		}
		if ((RDInput.upPress || RDInput.downPress) && playMode == LevelPlayMode.BothModes)
		{
			twoPlayers = !twoPlayers;
			UpdateOptions();
		}
		// Checked after the speed and mode changes, so a change made in the same frame is the one
		// that is kept.
		if (RDInput.anyPlayerPress) Go();
	}

	void UpdateOptions()
	{
		optionsText.text = RDString.Get(twoPlayers ? "levelSelect.twoPlayers" : "levelSelect.onePlayer")
			+ "\n" + RDString.Get("enum.LevelSpeed." + speed);
	}

	void Go()
	{
		// Set first so that Update ignores any later presses.
		goingToLevel = true;
		scnGame.levelSpeed = speedValues[(int)speed];
		GC.twoPlayerMode = twoPlayers;
		string level = character.levels[difficulty].ToString();
		// Other scenes take no action, but the pager stays locked.
		if (scnBase.instance is scnLevelSelect levelSelect) levelSelect.GoToLevelSequence(level);
		else if (scnBase.instance is scnDemoLevels demo) demo.GoToLevelTrigger(level);
	}
}
