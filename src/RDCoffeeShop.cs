/*
 * Controls the coffee shop scene: door and bell, the coffee man sliding in and out, lighting
 * frames and colors, a day/night switch and fading customers. The night flag, set by
 * TransitionToNight or SetNight, decides which light animator SetLights and SetLightColor act on.
 * Customer fades route through SetCustomerAlpha, which activates or deactivates sprites around the
 * fade.
 */
using DG.Tweening;
using UnityEngine;

public class RDCoffeeShop : RDBase
{
	public tk2dSpriteAnimator door;

	public tk2dSpriteAnimator doorbell;

	public tk2dSpriteAnimator lights;

	public tk2dSpriteAnimator lights_night;

	public tk2dSpriteAnimator coffeeMan;

	public tk2dSprite[] fgSprites;

	public Transform backgroundContainer;

	public Transform foregroundContainer;

	public tk2dSprite[] cups_4;

	public tk2dSprite[] cups_8;

	public tk2dSprite[] cups_12;

	public tk2dSprite[] cups_20;

	public tk2dSprite[] customers;

	private const float customerAlpha = 0.8f;

	public tk2dSprite[] spritesToTint;

	public tk2dSprite[] daySprites;

	public tk2dSprite[] nightSprites;

	public GameObject countertop;

	public GameObject countertopSpecial;

	public GameObject countertopBackground;

	private bool night;

	private Tween colTween;

	private Tween alphaTween;

	private const float nightTint = 0.35f;

	public void OpenDoor(bool open = true, bool slow = false)
	{
		if (open)
		{
			doorbell.Play();
			door.Play(slow ? "CoffeeShop_Door_openSlow" : "CoffeeShop_Door_open", true);
		}
		else
		{
			doorbell.StopAndResetFrame();
			door.Play(slow ? "CoffeeShop_Door_closeSlow" : "CoffeeShop_Door_close", true);
		}
	}

	public void SlideCoffeeMan(bool inside = true)
	{
		// Going in eases out to x -2; going out eases in to x -50.
		Tween tween = coffeeMan.transform.DOLocalMoveX(inside ? (-2f) : (-50f), 0.5f).SetEase(inside ? Ease.OutCubic : Ease.InCubic);
		if (inside)
		{
			OpenDoor();
			coffeeMan.Play("Coffeeman_enter", true);
		}
		else
		{
			// The door closes only after the slide-out finishes.
			tween.OnComplete(delegate
			{
				OpenDoor(open: false);
			});
		}
	}

	/// <summary>
	/// Gradual counterpart of SetNight: tints to 0.65 grey and fades the day sprites out and night
	/// sprites in. It does not deactivate the day sprites or switch lights_night on.
	/// </summary>
	public void TransitionToNight()
	{
		night = true;
		tk2dSprite[] array = spritesToTint;
		foreach (tk2dSprite tintSprite in array)
		{
			float tint = 0.65f;
			tintSprite.DOColor(new Color(tint, tint, tint, 1f), 4.5f).SetEase(Ease.Linear);
		}
		array = daySprites;
		foreach (tk2dSprite daySprite in array)
		{
			daySprite.DOFade(0f, 5.5f).SetEase(Ease.Linear);
		}
		array = nightSprites;
		foreach (tk2dSprite nightSprite in array)
		{
			nightSprite.gameObject.SetActive(value: true);
			// Night sprites start fully transparent so the fade-in begins from nothing.
			nightSprite.color = Color.white.WithAlpha(0f);
			nightSprite.DOFade(1f, 4.5f).SetEase(Ease.Linear);
		}
	}

	public void SetNight(bool night)
	{
		this.night = night;
		float tint = 0.65f;
		Color color = (night ? new Color(tint, tint, tint, 1f) : Color.white);
		tk2dSprite[] array = spritesToTint;
		foreach (tk2dSprite tintSprite in array)
		{
			tintSprite.color = color;
		}
		array = daySprites;
		foreach (tk2dSprite daySprite in array)
		{
			daySprite.gameObject.SetActive(!night);
		}
		array = nightSprites;
		foreach (tk2dSprite nightSprite in array)
		{
			nightSprite.gameObject.SetActive(night);
		}
		lights_night.gameObject.SetActive(night);
	}

	public void SetLights(int lights)
	{
		if (night)
		{
			// Night frames use integer half the count: 5 gives frame 2, 0 gives 0.
			int frame = ((lights != 0) ? (lights / 2) : 0);
			lights_night.gameObject.SetActive(value: true);
			lights_night.SetFrame(frame);
		}
		else
		{
			// Day frames are lights minus one, with 0 wrapping to frame 7; the animator is
			// disabled so the set frame stays put.
			int frame = ((lights == 0) ? 7 : (lights - 1));
			this.lights.enabled = false;
			this.lights.SetFrame(frame);
		}
	}

	public void SetLightColor(Color color, float alpha, float dur = 0f)
	{
		tk2dBaseSprite lightSprite = (night ? lights_night : lights).Sprite;
		// Kills any running color tween so two fades never fight over the same sprite.
		colTween?.Kill();
		colTween = lightSprite.DOColor(color.WithAlpha(alpha), dur).Done();
	}

	public void OnlyBackground()
	{
		foregroundContainer.gameObject.SetActive(value: false);
	}

	public void OnlyForeground()
	{
		backgroundContainer.gameObject.SetActive(value: false);
	}

	public void ShowOrHideCustomers(int from, int to, bool hide, float dur = 2f)
	{
		float alpha = (hide ? 0f : 0.8f);
		// from and to are 1-based and inclusive; from 2, to 4 touches customers[1] through
		// customers[3].
		for (int i = from - 1; i <= to - 1; i++)
		{
			SetCustomerAlpha(i, alpha, dur);
		}
	}

	public void RandomizeCustomers(int from, int to, float dur = 2f)
	{
		for (int i = from - 1; i <= to - 1; i++)
		{
			// Range(0, 2) on integers yields 0 or 1, so each customer ends fully hidden or at 0.8
			// alpha.
			float alpha = 0.8f * (float)UnityEngine.Random.Range(0, 2);
			SetCustomerAlpha(i, alpha, dur);
		}
	}

	private void SetCustomerAlpha(int index, float alpha, float dur)
	{
		bool disable = alpha == 0f;
		tk2dSprite customer = customers[index];
		// Completing earlier tweens first also runs any pending deactivate callback before the new
		// fade decides anything.
		customer.DOComplete();
		// A hidden customer being shown is activated at alpha 0 so it fades in rather than
		// popping.
		if (!customer.gameObject.activeSelf && !disable)
		{
			customer.gameObject.SetActive(value: true);
			customer.color = customer.color.WithAlpha(0f);
		}
		Tween tween = customer.DOFade(alpha, dur).SetEase(Ease.Linear);
		if (disable)
		{
			// Fading to zero deactivates the customer once the fade ends.
			tween.OnComplete(delegate
			{
				customer.gameObject.SetActive(value: false);
			});
		}
		tween.Done();
	}
}
