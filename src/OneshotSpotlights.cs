/*
 * Drives four spotlight sprites: slots 0 and 1 sit on one side and slots 2 and 3 on the other, and
 * a fromTop flag shifts an index by two to reach the second pair. Awake hides every container.
 * Start sets each transform swinging without end, and LateUpdate keeps the lights just beyond the
 * top and bottom edges of the view. Show widens a light in from 80% width and leaves it on. Flash
 * does the same but hides the light again after 0.12 seconds. Hide turns a light off at once.
 */
using DG.Tweening;
using UnityEngine;

public class OneshotSpotlights : RDBase
{
	public GameObject[] containers;

	public Transform[] transforms;

	public tk2dSprite[] sprites;

	public bool isRoomSpotlight;

	private void Awake()
	{
		GameObject[] array = containers;
		foreach (GameObject gameObject in array)
		{
			gameObject.SetActive(false);
		}
		if (isRoomSpotlight)
		{
			SetupForRooms();
		}
	}

	private void Start()
	{
		// Each call starts an endless yoyo tween that turns the light from its current local
		// rotation to the given z angle over two seconds and back again.
		void RotateSpotlight(Transform t, float angle)
		{
			Vector3 endValue = new Vector3(0f, 0f, angle);
			t.DOLocalRotate(endValue, 2f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuart);
		}
		RotateSpotlight(transforms[0], -55f);
		RotateSpotlight(transforms[1], -122f);
		RotateSpotlight(transforms[2], 55f);
		RotateSpotlight(transforms[3], 122f);
	}

	public void SetupForRooms()
	{
		tk2dSprite[] array = sprites;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].gameObject.layer = 0;
		}
	}

	private void LateUpdate()
	{
		// While game.windowDancing is set, only room spotlights are laid out here.
		if (!game.windowDancing || isRoomSpotlight)
		{
			Layout();
		}
	}

	/// <summary>
	/// Puts lights 0 and 1 below and lights 2 and 3 above the local origin, at half the view height
	/// times a scale plus 15 units. With windowIndex -1 the scale is 1; otherwise it is the y scale
	/// of that dancer's window. For example, a height of 200 at scale 1 gives offsets of -115 and
	/// +115.
	/// </summary>
	public void Layout(int windowIndex = -1)
	{
		float num = ((windowIndex == -1) ? 1f : game.windowChoreographer.dancers[windowIndex].windowScale.y);
		float num2 = RDBase.Vfx.RDHeight / 2f * num + 15f;
		RDUtils.LocalMoveY(transforms[0], 0f - num2);
		RDUtils.LocalMoveY(transforms[1], 0f - num2);
		RDUtils.LocalMoveY(transforms[2], num2);
		RDUtils.LocalMoveY(transforms[3], num2);
	}

	public void Show(int index, bool fromTop = false)
	{
		// Index 0 or 1 becomes 2 or 3 so that it addresses the lights on the other side.
		if (fromTop)
		{
			index += 2;
		}
		AppearSpotlight(index);
	}

	public void Hide(int index, bool fromTop = false)
	{
		if (fromTop)
		{
			index += 2;
		}
		containers[index].SetActive(false);
	}

	public void Flash(int index, bool fromTop = false)
	{
		if (fromTop)
		{
			index += 2;
		}
		FlashSpotlight(index);
	}

	/// <summary>
	/// These index-less overloads act on both lights of one side at once.
	/// </summary>
	public void Show(bool fromTop = false)
	{
		Show(0, fromTop);
		Show(1, fromTop);
	}

	public void Hide(bool fromTop = false)
	{
		Hide(0, fromTop);
		Hide(1, fromTop);
	}

	public void Flash(bool fromTop = false)
	{
		Flash(0, fromTop);
		Flash(1, fromTop);
	}

	private void AppearSpotlight(int index)
	{
		containers[index].SetActive(true);
		// From sets the starting scale to 0.8 width, so the sprite widens to full width over 0.12
		// seconds.
		sprites[index].transform.DOScaleX(1f, 0.12f).SetEase(Ease.OutExpo).From(new Vector3(0.8f, 1f, 1f));
	}

	private void FlashSpotlight(int index)
	{
		containers[index].SetActive(true);
		Transform transform = sprites[index].transform;
		// The container is hidden 0.12 seconds later, just after the 0.1-second widen tween ends,
		// so the light shows only as a short burst.
		Timer.Add(delegate
		{
			containers[index].SetActive(false);
		}, 0.12f);
		transform.DOScaleX(1f, 0.1f).SetEase(Ease.OutExpo).From(new Vector3(0.8f, 1f, 1f));
	}
}
