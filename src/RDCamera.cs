/*
 * Drives an orthographic camera's size, rotation, zoom and shakes. UpdateCameraSize runs on Awake
 * and every LateUpdate, deriving orthographicSize from an aspect ratio and zoom plus pulseAmount,
 * so the tweens only need to write those fields. Rotation runs as a coroutine, while zoom and
 * pulse use DOTween tweens that kill the previous one.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class RDCamera : RDBase
{
	[System.NonSerialized]
	public Camera camera;

	[System.NonSerialized]
	public Tween quad_MoveXTween;

	[System.NonSerialized]
	public Tween quad_MoveYTween;

	[System.NonSerialized]
	public Tween quad_ZoomTween;

	[System.NonSerialized]
	public Tween quad_AngleTween;

	public CameraSizeCalculation useDynamicRatio;

	public bool dontMove;

	[System.NonSerialized]
	public Tween smoothShake;

	[System.NonSerialized]
	public Tween rotateShake;

	[System.NonSerialized]
	public Vector2 customScale = Vector2.one;

	private float angle;

	private float pulseAmount;

	private Coroutine rotateCoroutine;

	public float zoom { get; private set; } = 1f;

	private Tween zoomTween;

	private Tween pulseTween;

	public virtual void Awake()
	{
		camera = GetComponent<Camera>();
		UpdateCameraSize();
		if (!dontMove)
		{
			camera.transform.LocalMoveY(camera.orthographicSize);
		}
	}

	private void LateUpdate()
	{
		UpdateCameraSize();
	}

	protected virtual void UpdateCameraSize(int windowIndex = -1)
	{
		RenderTexture renderTexture = camera.targetTexture;
		// Default mode fixes the ratio; otherwise it comes from the target texture or, with none,
		// the screen, and DefaultOrLess caps it at the default.
		float ratio = ((useDynamicRatio == CameraSizeCalculation.Default) ? 1.7777778f : ((renderTexture != null) ? ((float)renderTexture.width / (float)renderTexture.height) : ((float)Screen.width / (float)Screen.height)));
		if (useDynamicRatio == CameraSizeCalculation.DefaultOrLess)
		{
			ratio = Mathf.Min(1.7777778f, ratio);
		}
		// E.g. ratio 1.7777778, zoom 1, pulse 0: 352 / 1.7777778 = 198, so orthographicSize is 99.
		float viewWidth = 352f / ratio;
		viewWidth /= zoom + pulseAmount;
		camera.orthographicSize = viewWidth / 2f;
	}

	/// <summary>
	/// Stops any running rotation first; the tween starts from the stored angle, so an interrupted
	/// rotation continues from where it stopped.
	/// </summary>
	public void Rotate(float finalAngle, float duration, Ease ease)
	{
		if (rotateCoroutine != null)
		{
			StopCoroutine(rotateCoroutine);
		}
		if (duration == 0)
		{
			angle = finalAngle;
			base.transform.localEulerAngles = Vector3.forward * finalAngle;
		}
		else
		{
			rotateCoroutine = StartCoroutine(RotateCoroutine(finalAngle, duration, ease, Time.timeSinceLevelLoad, angle));
		}
	}

	private IEnumerator RotateCoroutine(float finalAngle, float duration, Ease ease, float t0, float initialAngle)
	{
		float t;
		do
		{
			// Sets the angle, then yields once per frame, ending on the frame t reaches 1, so the
			// final angle is exact.
			t = ((duration == 0f) ? 1f : Mathf.Clamp01((Time.timeSinceLevelLoad - t0) / duration));
			float angle = DOVirtual.EasedValue(initialAngle, finalAngle, t, ease);
			this.angle = angle;
			base.transform.localEulerAngles = Vector3.forward * angle;
			yield return null;
		}
		while (!(t >= 1f));
	}

	public Tween Zoom(float finalZoom, float duration, Ease ease)
	{
		// An instant zoom applies the size at once and returns null, so callers get no tween to
		// chain.
		zoomTween?.Kill();
		if (duration == 0)
		{
			zoom = finalZoom;
			UpdateCameraSize();
			return null;
		}
		return zoomTween = DOTween.To(() => zoom, (float x) => zoom = x, finalZoom, duration).SetEase(ease);
	}

	public void PulseCamera(float zoomValue, float pulseTime)
	{
		pulseTween?.Kill();
		// Each pulse restarts from 0 and eases to zoomValue with gc.pulseCam.
		pulseAmount = 0f;
		pulseTween = DOTween.To(() => pulseAmount, (float x) => pulseAmount = x, zoomValue, pulseTime).SetEase(gc.pulseCam);
	}

	public void ClearSmoothShake()
	{
		// Completing without callbacks snaps the shake to its end state.
		if (smoothShake != null && smoothShake.active)
		{
			smoothShake.Complete(withCallbacks: false);
		}
	}

	public void ClearRotateShake()
	{
		if (rotateShake != null && rotateShake.active)
		{
			rotateShake.Complete(withCallbacks: false);
		}
	}
}
