/*
 * Repeatedly sweeps a scanline down to bottomY in unscaled time and snaps it back to topY when it
 * finishes. A random pause follows each sweep.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScanlineAnimation : MonoBehaviour
{
	private void Awake()
	{
		this.time = Time.unscaledTime;
	}

	private void Update()
	{
		if (Time.unscaledTime <= this.time)
		{
			return;
		}
		this.rectTransform.DOAnchorPosY(this.bottomY, this.duration, true).SetOptions(true).SetEase(Ease.Linear).OnComplete(delegate
		{
			this.rectTransform.AnchorPosY(this.topY);
		}).SetUpdate(true);
		// The field time holds the earliest start of the next sweep. With a duration of 2 and
		// delays of 1 to 3, the next sweep starts 3 to 5 s later.
		this.time = Time.unscaledTime + this.duration + UnityEngine.Random.Range(this.minDelay, this.maxDelay);
	}

	[Header("Scanlines")]
	public RectTransform rectTransform;
	public float topY;
	public float bottomY;
	public float duration;
	public float minDelay;
	public float maxDelay;
	private float time;
}
