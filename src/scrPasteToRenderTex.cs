using UnityEngine;

// This doesn't actually modify the 'source' image. It copies the contents of the 'source' image atop the contents of 'targetTexture'.
// To actually have an effect, you have to render 'targetTexture' in a later step.
public class scrPasteToRenderTex : RDBase {
	public RenderTexture targetTexture;
	public Material      material; // Optional. Simply blits the 'source' image atop targetTexture if null.
	public bool          readyToPaste;

	void OnRenderImage(RenderTexture source, RenderTexture dest) {
		source.filterMode = FilterMode.Point;
		if (targetTexture != null) 
			targetTexture.filterMode = FilterMode.Point;

		// Pastes once per SetPasteTarget call; the flag clears after the blit, so later frames
		// leave targetTexture untouched.
		if (readyToPaste && targetTexture != null) {
			Graphics.Blit(source, targetTexture, material);
			readyToPaste = false;
		}

		// The camera image always passes through unchanged.
		Graphics.Blit(source, dest);
    }

	public void SetPasteTarget(RenderTexture target) {
		targetTexture = target;
		readyToPaste = true;
	}

	public void Reset() {
		readyToPaste = false;
	}
}
