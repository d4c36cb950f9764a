/*
 * Scrolls a background container left at scrollSpeed units per second, wrapping its X every 1000
 * units, and swaps between day and night scenery.
 */
using UnityEngine;

public class RDRollerDisco : RDBase
{
	private const float length = 1000f;

	private const float hardcodedOffset = 489f;

	public float scrollSpeed;

	public float xOffset;

	public Transform bgContainer;

	[Header("Day Night")]
	public GameObject dayContainer;

	public GameObject nightContainer;

	private float realX;

	private void Update()
	{
		UpdatePosition();
	}

	public void UpdatePosition()
	{
		realX -= scrollSpeed * Time.deltaTime;
		// C# % keeps the sign, so once the sum is negative x lies in (-1000, 0]. For example,
		// -1111 gives -111.
		float x = (realX + 489f - xOffset) % 1000f;
		bgContainer.LocalMoveX(x);
	}

	public void SetNightMode(bool night)
	{
		dayContainer.SetActive(!night);
		nightContainer.SetActive(night);
	}
}
