/*
 * Shows one of three rooftop variants, each with its own parent, sky, skyscrapers and roof. The
 * mode picks which parent is active and which transforms the tween methods move. Each layer keeps
 * its own tween, and a new move kills that layer's old one.
 */
using DG.Tweening;
using UnityEngine;

public class RDRooftop : RDEnvironment
{
	public enum RooftopMode
	{
		Regular,
		Summer,
		Autumn
	}

	public GameObject regularParent;

	public GameObject summerParent;

	public GameObject autumnParent;

	public Transform regularSky;

	public Transform summerSky;

	public Transform autumnSky;

	public Transform regularSkyscrapers;

	public Transform summerSkyscrapers;

	public Transform autumnSkyscrapers;

	public Transform regularRoof;

	public Transform summerRoof;

	public Transform autumnRoof;

	private RooftopMode mode;

	private Tween skyTween;

	private Tween skyscraperTween;

	private Tween roofTween;

	/// <summary>
	/// Any mode other than Regular or Summer falls through to the autumn transform; the two
	/// properties below do the same.
	/// </summary>
	private Transform currentSky
	{
		get
		{
			return mode switch
			{
				RooftopMode.Regular => regularSky, 
				RooftopMode.Summer => summerSky, 
				_ => autumnSky, 
			};
		}
	}

	private Transform currentSkyscraper
	{
		get
		{
			return mode switch
			{
				RooftopMode.Regular => regularSkyscrapers, 
				RooftopMode.Summer => summerSkyscrapers, 
				_ => autumnSkyscrapers, 
			};
		}
	}

	private Transform currentRoof
	{
		get
		{
			return mode switch
			{
				RooftopMode.Regular => regularRoof, 
				RooftopMode.Summer => summerRoof, 
				_ => autumnRoof, 
			};
		}
	}

	/// <summary>
	/// Switches the active variant before Reset, so Reset zeroes the new variant's skyscrapers and
	/// roof.
	/// </summary>
	public void SetMode(RooftopMode newMode)
	{
		mode = newMode;
		regularParent.SetActive(mode == RooftopMode.Regular);
		summerParent.SetActive(mode == RooftopMode.Summer);
		autumnParent.SetActive(mode == RooftopMode.Autumn);
		Reset();
	}

	public void TweenSky(float y, float dur, Ease ease)
	{
		skyTween?.Kill();
		// A zero duration sets Y at once. The tween was already killed, so it cannot overwrite the
		// new value.
		if (dur != 0f)
		{
			skyTween = currentSky.DOLocalMoveY(y, dur).SetEase(ease);
		}
		else
		{
			currentSky.LocalMoveY(y);
		}
	}

	public void TweenSkyscraper(float y, float dur, Ease ease)
	{
		skyscraperTween?.Kill();
		if (dur != 0f)
		{
			skyscraperTween = currentSkyscraper.DOLocalMoveY(y, dur).SetEase(ease);
		}
		else
		{
			currentSkyscraper.LocalMoveY(y);
		}
	}

	public void TweenRoof(float y, float dur, Ease ease)
	{
		roofTween?.Kill();
		if (dur != 0f)
		{
			roofTween = currentRoof.DOLocalMoveY(y, dur).SetEase(ease);
		}
		else
		{
			currentRoof.LocalMoveY(y);
		}
	}

	/// <summary>
	/// Kills the skyscraper and roof tweens and puts both layers back at Y 0; the sky is not
	/// touched.
	/// </summary>
	public void Reset()
	{
		KillTweens();
		currentSkyscraper.LocalMoveY(0f);
		currentRoof.LocalMoveY(0f);
	}

	private void KillTweens()
	{
		skyscraperTween?.Kill();
		roofTween?.Kill();
	}

	public static RooftopMode ModeFromTheme(RDTheme theme)
	{
		// Themes outside the three rooftop ones fall back to Regular.
		return theme switch
		{
			RDTheme.Rooftop => RooftopMode.Regular, 
			RDTheme.RooftopSummer => RooftopMode.Summer, 
			RDTheme.RooftopAutumn => RooftopMode.Autumn, 
			_ => RooftopMode.Regular, 
		};
	}
}
