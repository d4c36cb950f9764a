/*
 * Builds a wrapping 20-by-20 field of eyes and animates it as a whole. Setup, or Start if nothing
 * called Setup first, places the eyes in a staggered grid and sorts them into open and closed
 * lists. Update moves the scroll offset and the shared look target and can shift alternating eyes.
 * LateUpdate then writes each eye's stored position plus the offset, wrapped, into its transform.
 * The blink methods draw eyes from a seeded generator and keep the two lists in step with what
 * each eye was told to do.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class RDManyEyes : RDBase
{
	public GameObject eyePrefab;

	public GameObject eyeSmallPrefab;

	public Transform eyesContainer;

	[NonSerialized]
	public Transform eyesTarget;

	[NonSerialized]
	public Vector2 offset = new Vector2(0f, 0f);

	public float scrollSpeed;

	public float scrollAngle;

	private const int maxEyes = 400;

	private bool isSmall;

	private float spacingX;

	private float spacingY;

	private float wrapX;

	private float wrapY;

	/// <summary>
	/// Per-second vertical shift. One checkerboard set of eyes moves along it and the other set
	/// moves against it.
	/// </summary>
	private Vector3 verticalShiftDirection = new Vector3(30f, 36f);

	private float verticalShiftSpeed = 0f;

	private Tween eyesTargetTween;

	private Tween stareTween;

	private float stareLerp = 0f;

	private Vector2 stareFrom;

	private Vector3 stareOffset;

	private Transform stareTarget;

	/// <summary>
	/// Row being stared at. Update uses it to pick the room that converts the target's position;
	/// when it is null, room 0 is used.
	/// </summary>
	private Row stareRow;

	private Tween angleTween;

	private Tween scrollTween;

	[NonSerialized]
	public EdegaEye[] eyes;

	[NonSerialized]
	private List<EdegaEye> eyesClosed = new List<EdegaEye>();

	[NonSerialized]
	private List<EdegaEye> eyesOpen = new List<EdegaEye>();

	/// <summary>
	/// The fixed seed makes each run draw the same sequence of random indices.
	/// </summary>
	private System.Random RNG = new System.Random(0);

	/// <summary>
	/// Large eyes use 60 by 36 spacing and small eyes 30 by 18, which gives wrap areas of 1200 by
	/// 720 and 600 by 360.
	/// </summary>
	public void Setup(bool smallEyes)
	{
		isSmall = smallEyes;
		eyesTarget = eyePrefab.GetComponent<EdegaEye>().targetTransform;
		eyes = new EdegaEye[400];
		if (!smallEyes)
		{
			spacingX = 60f;
			spacingY = 36f;
		}
		else
		{
			spacingY = 18f;
			spacingX = 30f;
		}
		int num = 20;
		wrapX = (float)num * spacingX;
		wrapY = (float)num * spacingY;
		for (int i = 0; i < 400; i++)
		{
			EdegaEye component = UnityEngine.Object.Instantiate(smallEyes ? eyeSmallPrefab : eyePrefab, eyesContainer, false).GetComponent<EdegaEye>();
			component.gameObject.SetActive(true);
			eyes[i] = component;
			int num2 = i % num;
			int num3 = i / num;
			float num4 = (float)num2 * spacingX;
			float num5 = (float)num3 * spacingY;
			// Even rows are shifted half a column. For large eyes, eye 0 sits at (30, 0) and eye
			// 20 (row 1) sits at (0, 36).
			if (num3 % 2 == 0)
			{
				num4 += spacingX / 2f;
			}
			// position keeps the unwrapped grid spot, and LateUpdate rebuilds localPosition from
			// it every frame.
			component.transform.localPosition = (component.position = new Vector2(num4, num5));
			if (component.closed)
			{
				eyesClosed.Add(component);
			}
			else
			{
				eyesOpen.Add(component);
			}
		}
	}

	private void Start()
	{
		if (eyes == null)
		{
			Setup(false);
		}
	}

	private void Update()
	{
		// Converts degrees to radians. For example, angle 90 with speed 10 adds (0, 10) per
		// second.
		float f = 0.0174532924f * scrollAngle;
		Vector2 vector = new Vector2(Mathf.Cos(f), Mathf.Sin(f)) * (scrollSpeed * Time.deltaTime);
		offset += vector;
		if (eyesTarget != null && stareTarget != null)
		{
			// Takes the target into the room's local space, subtracts half the RD width and height
			// so values are measured from the centre, then adds stareOffset.
			Vector3 vector2 = game.rooms[stareRow?.room ?? 0].transform.InverseTransformPoint(stareTarget.position) - new Vector3(RDBase.Vfx.RDWidth / 2f, RDBase.Vfx.RDHeight / 2f) + stareOffset;
			// Blends from where the target was when the stare began toward the live point as the
			// tween raises stareLerp from 0 to 1.
			Vector3 vector3 = Vector3.Lerp(stareFrom, vector2, stareLerp);
			eyesTarget.localPosition = vector3.WithZ(eyesTarget.localPosition.z);
		}
		if (verticalShiftSpeed != 0f)
		{
			float num = (isSmall ? 0.5f : 1f);
			Vector3 vector4 = verticalShiftDirection * Time.deltaTime * verticalShiftSpeed * num;
			Vector3 vector5 = -verticalShiftDirection * Time.deltaTime * verticalShiftSpeed * num;
			EdegaEye[] array = eyes;
			for (int i = 0; i < array.Length; i++)
			{
				int num2 = i % 20;
				int num3 = i / 20;
				// For column c and row r, 2c + r%2 + r is a multiple of 4 for even columns in rows
				// 0 and 3 and for odd columns in rows 1 and 2. The pattern repeats every four
				// rows.
				Vector3 vector6 = (((num2 * 2 + num3 % 2 + num3) % 4 == 0) ? vector4 : vector5);
				// Moves the stored position, so the shift builds up over time and is wrapped with
				// everything else.
				array[i].position += vector6;
			}
		}
	}

	private void LateUpdate()
	{
		EdegaEye[] array = eyes;
		foreach (EdegaEye edegaEye in array)
		{
			// Mathf.Repeat keeps the sum in [0, wrap) even when it is negative, and subtracting
			// half the wrap centres it. With wrapX 1200, x 30 and offset 1250: 1280 becomes 80,
			// then -520.
			edegaEye.transform.localPosition = new Vector2(Mathf.Repeat(edegaEye.position.x + offset.x, wrapX) - wrapX / 2f, Mathf.Repeat(edegaEye.position.y + offset.y, wrapY) - wrapY / 2f);
		}
	}

	public void SetScrollAngle(float angle, float duration, Ease ease)
	{
		// Killing the old tween first leaves only one tween writing scrollAngle.
		angleTween?.Kill();
		angleTween = DOTween.To(() => scrollAngle, delegate(float x)
		{
			scrollAngle = x;
		}, angle, duration).SetEase(ease).Done();
	}

	public void SetScrollSpeed(float amount, float duration, Ease ease)
	{
		scrollTween?.Kill();
		scrollTween = DOTween.To(() => scrollSpeed, delegate(float x)
		{
			scrollSpeed = x;
		}, amount, duration).SetEase(ease).Done();
	}

	public void SetEyeDirection(Vector2 dir, float duration, Ease ease)
	{
		SetScrollSpeed(dir.magnitude, duration, ease);
		// Splits the vector into speed and angle, so (0, 5) gives speed 5 at 90 degrees.
		SetScrollAngle(Mathf.Atan2(dir.y, dir.x) * 57.29578f, duration, ease);
	}

	public void SetEyeColor(Color color, float duration, Ease ease)
	{
		SetEyePartColor(isPupil: true, color, duration, ease);
		SetEyePartColor(isPupil: false, color, duration, ease);
	}

	public void SetEyePartColor(bool isPupil, Color color, float duration, Ease ease)
	{
		EdegaEye[] array = eyes;
		foreach (EdegaEye edegaEye in array)
		{
			edegaEye.TweenColor(isPupil, color, duration, ease);
		}
	}

	public void SetEyeBackgroundColor(Color color, float duration, Ease ease)
	{
		EdegaEye[] array = eyes;
		foreach (EdegaEye edegaEye in array)
		{
			edegaEye.TweenBackgroundColor(color, duration, ease);
		}
	}

	/// <summary>
	/// percent is the share of all eyes to leave closed. Random open eyes close until the closed
	/// count reaches percent * 400, then random closed eyes reopen until the rest are open. Only
	/// eyes that change get a blink.
	/// </summary>
	public void EyesClose(float percent, bool instant = false)
	{
		float num = percent * (float)eyes.Length;
		float num2 = (float)eyes.Length - num;
		while ((float)eyesClosed.Count < num)
		{
			int index = RNG.Next(eyesOpen.Count);
			EdegaEye edegaEye = eyesOpen[index];
			eyesOpen.RemoveAt(index);
			eyesClosed.Add(edegaEye);
			edegaEye.DoBlink(isClosing: true, instant);
		}
		while ((float)eyesOpen.Count < num2)
		{
			int index2 = RNG.Next(eyesClosed.Count);
			EdegaEye edegaEye2 = eyesClosed[index2];
			eyesClosed.RemoveAt(index2);
			eyesOpen.Add(edegaEye2);
			edegaEye2.DoBlink(isClosing: false, instant);
		}
	}

	/// <summary>
	/// Toggles ceil(percent * count) distinct eyes, drawn from a copy of both lists. The closed
	/// flag after ToggleBlink shows which list each eye left; the new members are added after the
	/// loop.
	/// </summary>
	public void EyesToggle(float percent)
	{
		float num = percent * (float)eyes.Length;
		List<EdegaEye> list = new List<EdegaEye>(eyesOpen);
		list.AddRange(eyesClosed);
		List<EdegaEye> list2 = new List<EdegaEye>();
		List<EdegaEye> list3 = new List<EdegaEye>();
		for (int i = 0; i < num; i++)
		{
			int index = RNG.Next(list.Count);
			EdegaEye edegaEye = list[index];
			list.RemoveAt(index);
			edegaEye.ToggleBlink();
			if (edegaEye.closed)
			{
				eyesOpen.Remove(edegaEye);
				list3.Add(edegaEye);
			}
			else
			{
				eyesClosed.Remove(edegaEye);
				list2.Add(edegaEye);
			}
		}
		eyesOpen.AddRange(list2);
		eyesClosed.AddRange(list3);
	}

	public void EyesToggleEqually(float percent)
	{
		// Each step closes one open eye and opens one closed eye, so both list sizes stay the
		// same. The number of pairs is capped by both sizes: 400 eyes at 0.5 gives 100, or 60 if
		// only 60 eyes are closed.
		float b = percent * (float)eyes.Length / 2f;
		b = Mathf.Min(eyesOpen.Count, Mathf.Min(eyesClosed.Count), Mathf.Min(b));
		List<EdegaEye> list = new List<EdegaEye>();
		List<EdegaEye> list2 = new List<EdegaEye>();
		for (int i = 0; i < b; i++)
		{
			int index = RNG.Next(eyesOpen.Count);
			EdegaEye edegaEye = eyesOpen[index];
			eyesOpen.RemoveAt(index);
			list2.Add(edegaEye);
			edegaEye.DoBlink(isClosing: true, instant: false);
			index = RNG.Next(eyesClosed.Count);
			edegaEye = eyesClosed[index];
			eyesClosed.RemoveAt(index);
			list.Add(edegaEye);
			edegaEye.DoBlink(isClosing: false, instant: false);
		}
		eyesOpen.AddRange(list);
		eyesClosed.AddRange(list2);
	}

	public void EyesBlink(float percent)
	{
		// Each picked eye closes now and reopens 0.25 s later. Picked eyes stay out of eyesOpen
		// until the loop ends, so none is picked twice, and they never enter eyesClosed.
		float num = percent * (float)eyesOpen.Count;
		List<EdegaEye> list = new List<EdegaEye>();
		for (int i = 0; (float)i < num; i++)
		{
			int index = RNG.Next(eyesOpen.Count);
			EdegaEye edegaEye = eyesOpen[index];
			edegaEye.DoBlink(isClosing: true, instant: false);
			eyesOpen.RemoveAt(index);
			list.Add(edegaEye);
			EdegaEye eyeRef = edegaEye;
			DOVirtual.DelayedCall(0.25f, delegate
			{
				eyeRef.DoBlink(isClosing: false, instant: false);
			});
		}
		eyesOpen.AddRange(list);
	}

	public void StareAtTransform(Transform target, Vector3 offset = default(Vector3))
	{
		// Cleared here because StareAtRow sets it only after this call returns.
		stareRow = null;
		stareFrom = eyesTarget.localPosition;
		stareTarget = target;
		stareOffset = offset;
		stareTween?.Kill();
		stareTween = DOTween.To(() => stareLerp, delegate(float x)
		{
			stareLerp = x;
		}, 1f, 0.25f).From(0f, true).SetEase(Ease.InOutSine)
			.Done();
	}

	public void SetEyesTarget(float x, float y, float duration, Ease ease)
	{
		// Clearing stareTarget stops Update from overriding eyesTarget, so the move tween has sole
		// control.
		stareTarget = null;
		eyesTargetTween?.Kill();
		eyesTargetTween = eyesTarget.DOLocalMove(new Vector3(x, y, eyesTarget.localPosition.z), duration, snapping: false).SetEase(ease).Done();
	}

	public void StareAtRow(int rowID)
	{
		// Rows without an entity are ignored.
		if (!(game.rows[rowID].ent == null))
		{
			StareAtTransform(game.rows[rowID].ent.transform);
			stareRow = game.rows[rowID];
		}
	}

	public void ResetStare(bool resetPosition = true)
	{
		// Restarts the stare tween, then clears stareTarget so Update leaves the target alone.
		StareAtTransform(eyesTarget);
		stareTarget = null;
		if (resetPosition)
		{
			eyesTarget.localPosition = new Vector3(0f, 0f, eyesTarget.localPosition.z);
		}
	}

	public void SetVerticalShiftSpeed(float speed)
	{
		verticalShiftSpeed = speed;
	}
}
