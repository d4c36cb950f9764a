/*
 * Animates a sprite-based eye with a pupil that follows a target, a blink made of frames, and
 * colour fades. Awake caches the components and the reciprocal of radius, so later edits to radius
 * are not picked up by the scaling in LookAt. Every LateUpdate, LookAt moves the pupil toward
 * either a followed transform, converted into the parent's local space, or the fixed targetVector.
 * Blinks tween an integer frame index, and the border sprite and mask sprite change together at
 * each step. Each colour channel keeps its own tween handle, so a new fade kills the one still
 * running.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class EdegaEye : MonoBehaviour
{
	public Sprite[] sprites;

	public Sprite[] masks;

	public Transform border;

	public Transform pupil;

	public SpriteRenderer backgroundColor;

	public Vector3 radius;

	public Vector3 targetVector;

	public Transform targetTransform;

	[NonSerialized]
	public Vector3 position;

	private int blinkFrame;

	private Tween blinkTween;

	private Tween borderTween;

	private Tween pupilTween;

	private Tween backgroundTween;

	private SpriteMask mask;

	[NonSerialized]
	public new Transform transform;

	private Transform parent;

	private SpriteRenderer borderSpriteRenderer;

	private SpriteRenderer pupilSpriteRenderer;

	private Vector3 radiusReciprocal;

	public bool closed { get; private set; }

	private void Awake()
	{
		transform = base.transform;
		parent = transform.parent;
		mask = GetComponent<SpriteMask>();
		borderSpriteRenderer = border.GetComponent<SpriteRenderer>();
		pupilSpriteRenderer = pupil.GetComponent<SpriteRenderer>();
		radiusReciprocal = new Vector3(1f / radius.x, 1f / radius.y, 1f / radius.z);
	}

	private void LateUpdate()
	{
		if ((bool)targetTransform)
		{
			LookAt(parent.InverseTransformPoint(targetTransform.position));
		}
		else
		{
			LookAt(targetVector);
		}
	}

	/// <summary>
	/// The offset is divided by radius per axis, clamped to length 1, then scaled back up, which
	/// keeps the pupil inside the radius ellipse. With radius (10,5,1), an offset of (20,0,0)
	/// becomes (2,0,0), is clamped to length 1, and gives (10,0,0). An offset of (5,0,0) gives
	/// (5,0,0). The result is rounded to whole units.
	/// </summary>
	private void LookAt(Vector3 target)
	{
		Vector3 vector = Vector3.Scale(target - transform.localPosition, radiusReciprocal);
		float t = Mathf.Clamp01(vector.magnitude);
		Vector3 v = Vector3.Scale(vector.normalized * t, radius);
		pupil.transform.localPosition = Vector3Int.RoundToInt(v);
	}

	public void ToggleBlink()
	{
		DoBlink(!closed);
	}

	/// <summary>
	/// The same index picks from sprites and masks, so masks needs at least as many entries as
	/// sprites.
	/// </summary>
	public void SetFrame(int frame)
	{
		blinkFrame = frame;
		borderSpriteRenderer.sprite = sprites[frame];
		mask.sprite = masks[frame];
	}

	/// <summary>
	/// closed changes at once, before the animation ends. The tween starts from the current
	/// blinkFrame, so reversing mid-blink continues from the frame already shown. It runs linearly
	/// to the last sprite or to 0 over 0.25 seconds, or instantly.
	/// </summary>
	public Tween DoBlink(bool isClosing, bool instant = false)
	{
		float num = (instant ? 0f : 0.25f);
		this.closed = isClosing;
		blinkTween?.Kill();
		return blinkTween = DOTween.To(delegate
		{
			return blinkFrame;
		}, delegate(int x)
		{
			SetFrame(x);
		}, closed ? (sprites.Length - 1) : 0, num).SetEase(Ease.Linear).Done();
	}

	/// <summary>
	/// The pupil and the border each keep their own tween, so fading one does not interrupt the
	/// other.
	/// </summary>
	public Tween TweenColor(bool isPupil, Color color, float duration, Ease ease)
	{
		if (isPupil)
		{
			pupilTween?.Kill();
			return pupilTween = pupilSpriteRenderer.DOColor(color, duration).SetEase(ease).Done();
		}
		borderTween?.Kill();
		return borderTween = borderSpriteRenderer.DOColor(color, duration).SetEase(ease).Done();
	}

	public Tween TweenBackgroundColor(Color color, float duration, Ease ease)
	{
		backgroundTween?.Kill();
		return backgroundTween = backgroundColor.DOColor(color, duration).SetEase(ease).Done();
	}
}
