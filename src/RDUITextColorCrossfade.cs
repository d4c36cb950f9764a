/*
 * Swings a Text colour between colorA and colorB by mapping a sine of unscaled time times speed
 * from -1..1 into 0..1.
 */
using UnityEngine;
using UnityEngine.UI;

public class RDUITextColorCrossfade : MonoBehaviour
{
	private void Update()
	{
		float num = (Mathf.Sin(Time.unscaledTime * this.speed) + 1f) * 0.5f;
		Color color = Color.Lerp(this.colorA, this.colorB, num);
		base.GetComponent<Text>().color = color;
	}

	public Color colorA;
	public Color colorB;
	public float speed;
}
