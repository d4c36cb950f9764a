/*
 * Drives a level-select character that paces left and right forever and can turn to face the
 * selection arrows. Start caches the scene instance, which Update reads. It builds the pacing loop
 * only when duration is positive.
 */
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;

public class LevelSelectRobot : MonoBehaviour
{
	private scrChar entity;

	private scnLevelSelect levelSelect;

	[Header("Animation")]
	public bool faceTowardCamera;

	public float deltaX;

	public float delay;

	public float duration;

	public string animationLeft;

	public string animationRight;

	private Sequence sequence;

	private void Awake()
	{
		this.entity = base.GetComponent<scrChar>();
	}

	private void Update()
	{
		if (!this.faceTowardCamera)
		{
			return;
		}
		// The robot faces right when the arrows are level with it or to its right, and is mirrored
		// otherwise.
		bool flag = (this.levelSelect.arrows.position.x - base.transform.position.x >= 0f);
		Transform transform = base.transform;
		RDUtils.ScaleX(transform, flag ? 1 : -1);
	}

	private void Start()
	{
		this.levelSelect = scnLevelSelect.instance;
		if (this.duration > 0f)
		{
			this.SpawnTween();
		}
	}

	private void SpawnTween()
	{
		EaseFunction ease = LevelEvent_MoveRow.VelocityBasedEase(0.5f, 0.5f);
		// Each cycle moves by deltaX relative to the current spot and plays the right expression,
		// or the left one if right is null. It then waits for delay, moves back, plays the left
		// expression and waits again. SetLoops(-1) repeats the cycle endlessly.
		this.sequence = DOTween.Sequence().Append(base.transform.DOMoveX(this.deltaX, this.duration, false).SetRelative(true).SetEase(ease))
			.JoinCallback(delegate()
			{
				this.entity.PlayExpression(this.animationRight ?? this.animationLeft, false, false, 1f, false, 0f);
			})
			.AppendInterval(this.delay).Append(base.transform.DOMoveX(-this.deltaX, this.duration, false).SetRelative(true).SetEase(ease))
			.JoinCallback(delegate()
			{
				this.entity.PlayExpression(this.animationLeft ?? this.animationRight, false, false, 1f, false, 0f);
			})
			.AppendInterval(this.delay).SetLoops(-1);
	}
}
