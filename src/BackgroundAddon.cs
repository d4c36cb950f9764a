/*
 * Scrolls a tiled sprite every frame at a velocity measured in tile sizes. Before each move it
 * wraps the local position into one tile, so the offset stays bounded while the pattern appears to
 * move forever.
 */
using UnityEngine;

public class BackgroundAddon : MonoBehaviour
{
	private void Update()
	{
        var sprite = GetComponent<tk2dTiledSprite>();

        // The second entry of the current sprite definition's untrimmed bounds data sets both the
        // per-axis velocity scale and the wrap period.
        Vector3 untrimmedBoundsData = sprite.GetCurrentSpriteDef().untrimmedBoundsData[1];
		Vector3 b = new Vector3(this.velocity.x * Time.deltaTime * untrimmedBoundsData.x, this.velocity.y * Time.deltaTime * untrimmedBoundsData.y, 0f);
		Vector3 localPosition = base.transform.localPosition;
		base.transform.localPosition = new Vector3(this.FlooredDivision(localPosition.x, untrimmedBoundsData.x), this.FlooredDivision(localPosition.y, untrimmedBoundsData.y), 0f);
		base.transform.Translate(b);
	}

	private float FlooredDivision(float a, float n)
	{
		// Floored modulo: the result takes the sign of n. For a = -3 and n = 10 it gives -3 - 10 *
		// floor(-0.3) = 7, while % would give -3.
		return a - n * Mathf.Floor(a / n);
	}

	public Vector2 velocity;
}
