/*
 * Builds four hidden quads, each showing its own render texture, and then cycles through them.
 * Each PasteCurrentFrame call points the room's render-texture paster at the current texture,
 * shows that quad at full opacity and fades it to zero over one second. It then advances to the
 * next quad. LoadBigAssets must run first, because it fills both lists that PasteCurrentFrame
 * indexes by the shared currentTextureIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Level_AfterimageTest : LevelBase
{
	// Local handles
	private List<Renderer> afterimageRenderers;
	private List<RenderTexture> afterimageTextures;
	private scrPasteToRenderTex renderTexPaster;

	private int currentTextureIndex;

	public override IEnumerator LoadBigAssets() {
		afterimageRenderers = new List<Renderer>();
		afterimageTextures = new List<RenderTexture>();
		for (int i = 0; i < 4; i++) {
			int scale = game.roomScale;
			RenderTexture newTexture = RDClass.Vfx.CreateRenderTexture(scale, "Debug", 16);
			afterimageTextures.Add(newTexture);
			Vector2 quadSize = RDUtils.RDFullNativeResolution(RDClass.Vfx.hudCamera);
			GameObject quad = UnityEngine.Object.Instantiate(room0.renderTextureQuadPrefab, gm.parentContainer);
			// Offsetting by half the native size puts the quad's centre half a screen in from x =
			// 3000 and y = 0.
			quad.transform.MoveX(3000f + quadSize.x / 2f);
			quad.transform.MoveY(quadSize.y / 2f);
			
			quad.transform.localScale = new Vector3(quadSize.x, quadSize.y, 1);
			quad.name = "Afterimage Quad " + i;
			Renderer quadRenderer = quad.GetComponent<Renderer>();
			quadRenderer.material.mainTexture = newTexture;
			quadRenderer.enabled = false;
			afterimageRenderers.Add(quadRenderer);
		}
		renderTexPaster = room0.renderTexPaster;
		renderTexPaster.enabled = true;
		yield return null;
	}
	
	public void PasteCurrentFrame() {
		Renderer quad = afterimageRenderers[currentTextureIndex];
		quad.enabled = true;
		renderTexPaster.SetPasteTarget(afterimageTextures[currentTextureIndex]);
		Material mat = quad.material;
		mat.SetFloat("_Opacity", 1f);
		DOTween.To(() => mat.GetFloat("_Opacity"),
			o => mat.SetFloat("_Opacity", o),
			0f, 1f);
		currentTextureIndex++;
		// Wraps the index so successive calls use quads 0, 1, 2, 3, 0 and so on.
		if (currentTextureIndex >= afterimageRenderers.Count) {
			currentTextureIndex = 0;
		}
	}
}
