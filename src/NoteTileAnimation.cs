/*
 * Scrolls its own copy of a material's main texture by speed per second, in scaled or unscaled
 * time. Each offset wraps with % 1.
 */
using UnityEngine;

public class NoteTileAnimation : RDBase
{
	private void Awake()
	{
		this.material = new Material(this.material);
	}

	private void Update()
	{
		float num = this.unscaledDeltaTime ? Time.unscaledDeltaTime : Time.deltaTime;
		this.mOffset = new Vector2((this.mOffset.x + num * this.speed.x) % 1f, (this.mOffset.y + num * this.speed.y) % 1f);
		this.material.SetTextureOffset(MainTexHandle, this.mOffset);
	}

	private const string MainTexHandle = "_MainTex";
	public Material material;
	public Vector2 speed;
	public bool unscaledDeltaTime;
	private Vector2 mOffset;
}
