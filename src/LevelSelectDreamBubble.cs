/*
 * Renders a bubble's contents through two cameras into private render textures and shows them on a
 * quad, one texture as the main image and the other as a mask. The textures are made once in
 * Awake. Update reasserts the quad's render queue and sorting every frame.
 */
using System;
using UnityEngine;

public class LevelSelectDreamBubble : MonoBehaviour
{
	public Renderer dreamQuad;

	public Camera dreamCam;

	public Camera maskCam;

	public int orderInLayer;

	private RenderTexture InstantiateRenderTexture(Vector2Int res, Camera cam)
	{
		RenderTexture renderTexture = new RenderTexture(res.x, res.y, 16, RenderTextureFormat.ARGB32);
		renderTexture.antiAliasing = 1;
		renderTexture.filterMode = FilterMode.Point;
		renderTexture.name = cam.gameObject.name + "RT";
		cam.targetTexture = renderTexture;
		// Using half the height as the orthographic size maps one world unit to one texel. A quad
		// scaled (64, 48) gets a 64×48 texture and an orthographic size of 24.
		cam.orthographicSize = res.y / 2f;
		return renderTexture;
	}

	private void Awake()
	{
		Vector2Int res = Vector2Int.RoundToInt(this.dreamQuad.transform.localScale);
		RenderTexture renderTexture = this.InstantiateRenderTexture(res, this.dreamCam);
		RenderTexture renderTexture2 = this.InstantiateRenderTexture(res, this.maskCam);
		this.dreamQuad.material = UnityEngine.Object.Instantiate<Material>(this.dreamQuad.material);
		Material material = this.dreamQuad.material;
		material.mainTexture = renderTexture;
		material.SetTexture("_MaskTex", renderTexture2);
		material.SetInt("_UsingMask", 1);
	}

	private void Update()
	{
		this.dreamQuad.material.renderQueue = 2001;
		this.dreamQuad.sortingLayerName = "Default";
		this.dreamQuad.sortingOrder = this.orderInLayer;
	}
}
