/*
 * Drives the boss-stage title, two text lines that slide in from opposite sides, flash, and slide
 * out. Glitch mode swaps this for a two-part sequence. Part one stalls the texts partway, pauses
 * the conductor and sets glitchPhase to 1. Update then starts part two after a key press, or at
 * once in booth mode. Part two shows a fake error and loading screen, then resumes play.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RDBossStageText : RDBase
{
	public TextMesh upperText;

	public TextMesh lowerText;

	public bool glitchMode;

	public bool noFlash;

	/// <summary>
	/// 0 before the glitch sequence, 1 while waiting for part two, 2 once part two has begun.
	/// </summary>
	private int glitchPhase;

	private const float distance = 200f;

	private float centerPositionBossText;

	private float centerPositionStageText;

	public Image indicator;

	private void Start()
	{
		// Rest positions are saved before the offset so both animations can return to them.
		centerPositionBossText = upperText.transform.localPosition.x;
		centerPositionStageText = lowerText.transform.localPosition.x;
		upperText.transform.Translate(Vector3.left * 200f);
		lowerText.transform.Translate(Vector3.right * 200f);
	}

	public IEnumerator PlayAnimation(float enterSpeed = 1f, float waitSpeed = 1f, float exitSpeed = 1f)
	{
		// Durations scale inversely with speed; enterSpeed 2 gives 1.3 / 2 = 0.65 seconds.
		float movementTimeBoss = 1.3f / enterSpeed;
		float waitingDuration = 1f / waitSpeed;
		float exitDuration = 1.3f / exitSpeed;
		upperText.transform.DOLocalMoveX(centerPositionBossText, movementTimeBoss);
		lowerText.transform.DOLocalMoveX(centerPositionStageText, movementTimeBoss);
		yield return new WaitForSeconds(movementTimeBoss);
		if (!noFlash && !game.reducedFlash)
		{
			scrVfxControl.instance.Flash(-1, 0.5f, 1f);
		}
		yield return new WaitForSeconds(waitingDuration);
		// Exits travel opposite to entry: the upper text entered from the left and leaves right,
		// the lower one the reverse.
		upperText.transform.DOLocalMoveX(800f, exitDuration);
		lowerText.transform.DOLocalMoveX(-800f, exitDuration);
		yield return new WaitForSeconds(exitDuration);
		base.gameObject.SetActive(value: false);
		yield return null;
	}

	public IEnumerator PlayGlitchAnimationPart1()
	{
		float translationDuration = 2f * conductor.unscaledCrotchet;
		float translationDurationBeforePause = 5f * conductor.unscaledCrotchet;
		yield return new WaitForSeconds(3f * conductor.unscaledCrotchet);
		Narration.Say(RDString.Get("status.bossStage"));
		// A lerp weight of 0 returns the center value itself, so both texts head to center over
		// two beats.
		upperText.transform.DOLocalMoveX(Mathf.Lerp(centerPositionBossText, upperText.transform.localPosition.x, 0f), translationDuration).SetEase(Ease.InQuad);
		lowerText.transform.DOLocalMoveX(Mathf.Lerp(centerPositionStageText, lowerText.transform.localPosition.x, 0f), translationDuration).SetEase(Ease.InQuad);
		// Read in the same frame the tweens start, so these are still the offset positions; the
		// end point lies 60% of the way from center back toward them.
		float BossEndX = Mathf.Lerp(centerPositionBossText, upperText.transform.localPosition.x, 0.6f);
		float StageEndX = Mathf.Lerp(centerPositionBossText, lowerText.transform.localPosition.x, 0.6f);
		yield return new WaitForSeconds(translationDurationBeforePause - 0.5f);
		// Zero-duration tweens snap the texts there, cutting the inward slide short.
		upperText.transform.DOLocalMoveX(BossEndX, 0f);
		lowerText.transform.DOLocalMoveX(StageEndX, 0f);
		yield return new WaitForSeconds(0.6f);
		scrConductor.instance.Pause(true);
		scnGame.pauseBlocked = true;
		glitchPhase = 1;
		yield return null;
	}

	public IEnumerator PlayGlitchAnimationPart2()
	{
		RDBaseDllDummy.printem("boo!");
		// Set before the first yield so Update's phase-1 checks stop matching and part two starts
		// only once.
		glitchPhase = 2;
		scrConductor.PlayImmediately("sndInsomniacError", 1f, RDUtils.GetMixerGroup("LevelCutscene"), 1f, 0f, false, true, false);
		Image overlay = scnGame.instance.frontOfAllOverlay;
		overlay.gameObject.SetActive(value: true);
		overlay.color = new Color(1f, 1f, 1f, 0f);
		overlay.DOFade(0.5f, 1.5f);
		yield return new WaitForSeconds(0.5f);
		Narration.Say(RDString.Get("status.loading"));
		yield return new WaitForSeconds(1f);
		game.activityIndicator.gameObject.SetActive(value: true);
		if (!scnBase.isBooth)
		{
			// The booth setup waits 1 second here instead of 3.
			yield return new WaitForSeconds(3f);
		}
		else
		{
			yield return new WaitForSeconds(1f);
		}
		game.activityIndicatorPivot.GetComponent<Animation>().Play();
		Narration.Say(RDString.Get("InsomniacHard.desc1"), NarrationCategory.Description);
		yield return new WaitForSeconds(0.5f);
		// Undoes the pause made at the end of part one.
		conductor.Pause(false);
		yield return null;
	}

	public void Play(float enterSpeed = 1f, float waitSpeed = 1f, float exitSpeed = 1f)
	{
		if (glitchMode)
		{
			// Glitch mode skips the narration here because part one speaks it after its three-beat
			// delay.
			StartCoroutine(PlayGlitchAnimationPart1());
			return;
		}
		Narration.Say(RDString.Get("status.bossStage"));
		StartCoroutine(PlayAnimation(enterSpeed, waitSpeed, exitSpeed));
	}

	public void Update()
	{
		if (glitchMode && RDInput.anyKeyDown && glitchPhase == 1 && !scnBase.isBooth)
		{
			StartCoroutine(PlayGlitchAnimationPart2());
		}
		// In booth mode part two starts without waiting for input.
		if (glitchMode && glitchPhase == 1 && scnBase.isBooth)
		{
			StartCoroutine(PlayGlitchAnimationPart2());
		}
	}

	public void SetColor(Color col)
	{
		upperText.color = col;
		lowerText.color = col;
	}
}
