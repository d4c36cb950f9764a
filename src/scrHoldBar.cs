/*
 * Shows a hold-note bar whose width follows a 0 to 1 value and whose border follows visibleHold.
 * At a value of exactly 1 it blinks between two purple shades every 0.1 s. An early release locks
 * the value, shakes the bar, turns it red and blinks the border for one second, after which
 * updates resume.
 */
using System.Collections;
using UnityEngine;

public class scrHoldBar : Entity
{
	public tk2dSprite border;

	public Color defaultColor;

	public float maxWidth;

	private const float InitialWidth = 1f;

	private Color barFullColor = new Color(0.7372549f, 0f, 1f, 1f);

	private Color barBlinkColor = new Color(0.8627451f, 0f, 1f, 1f);

	private Color barReleasedEarlyColor = new Color(0.9019608f, 0.15686275f, 0.15686275f, 1f);

	private bool mBarValueLocked;

	private bool mVisibleHold;

	private float mValue;

	private Renderer borderRenderer;

	public bool visibleHold
	{
		get
		{
			return mVisibleHold;
		}
		set
		{
			mVisibleHold = value;
			visible = value;
		}
	}

	private void Start()
	{
		visibleHold = false;
		borderRenderer = border.GetComponent<Renderer>();
		UpdateVisibility();
		// maxWidth is the extra scale above the base width of 1, so an authored x scale of 5 gives
		// 4.
		maxWidth = sprite.scale.x - 1f;
		defaultColor = sprite.color;
	}

	private void Update()
	{
		if (!mBarValueLocked)
		{
			UpdateVisibility();
		}
		if (mValue == 1f)
		{
			bool num = Time.timeSinceLevelLoad % 0.2f < 0.1f;
			sprite.color = (num ? barFullColor : barBlinkColor);
		}
	}

	private void UpdateVisibility()
	{
		borderRenderer.enabled = mVisibleHold;
	}

	public void SetBarPercentage(float value)
	{
		if (!mBarValueLocked)
		{
			InternalSetBarPercentage(value);
		}
	}

	private void InternalSetBarPercentage(float value)
	{
		mValue = value;
		// With maxWidth 4, a value of 0.5 gives scale 3, and 0 gives the base scale of 1.
		sprite.scale = sprite.scale.WithX(value * maxWidth + 1f);
		bool num = mValue == 1f;
		sprite.color = (num ? barFullColor : defaultColor);
	}

	public void PlayerReleasedEarly()
	{
		visibleHold = false;
		mBarValueLocked = true;
		Shake(20, 3);
		sprite.color = barReleasedEarlyColor;
		StartCoroutine(Blink());
	}

	private IEnumerator Blink()
	{
		float elapsed = 0f;
		while (elapsed < 1f)
		{
			// The border alternates between gray and white every 0.08 s until one second has
			// passed.
			bool showRed = elapsed % 0.16f < 0.08f;
			border.color = (showRed ? Color.gray : Color.white);
			yield return null;
			elapsed += Time.deltaTime;
		}
		border.color = Color.white;
		mBarValueLocked = false;
	}
}
