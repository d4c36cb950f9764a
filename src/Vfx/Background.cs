/*
 * A room backdrop held as plain state that Update advances each frame while updates is on. Create
 * builds one on a new object with a tiled sprite sized to scrVfxControl's width and height. Each
 * frame the animation clock runs, a scroll offset grows by the velocity and is cleared on axes the
 * tile type leaves out, and a bob value jumps on the conductor's beat and then decays. Most
 * setters store a value and return the instance so calls chain. The alpha setters also write the
 * sprite colour and shader opacity, and a fade tween goes through that same path.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Flag values: Both is Horizontal plus Vertical, so Update tests each axis by masking with its
/// bit.
/// </summary>
public enum TileType { None = 0, Horizontal = 1, Vertical = 2, Both = 3 }

public enum SpriteMode { None, Glow, Outline, Silhouette }

// How a texture layer moves: scrolls at a steady speed, or jumps by its speed every interval of beats.
public readonly struct TilingType
{
	/// <summary>
	/// Holds 0 for Scroll and 1 for Pulse, so a default TilingType equals Scroll and ToString calls
	/// any value but 1 Scroll.
	/// </summary>
	readonly int value;

	TilingType(int value) => this.value = value;

	public static readonly TilingType Scroll = new TilingType(0);
	public static readonly TilingType Pulse = new TilingType(1);

	public override string ToString() => value == 1 ? "Pulse" : "Scroll";
	public static bool operator ==(TilingType a, TilingType b) => a.value == b.value;
	public static bool operator !=(TilingType a, TilingType b) => a.value != b.value;
}

// A backdrop in a room: a tiled sprite that scrolls by its velocity, plays its frames, and can stay fixed, follow the room camera or bob on the beat.
public class Background : RDBase
{
	public tk2dTiledSprite tiledSprite;
	public Vector2 velocity;
	public bool updates = true, loopAnimation = true;
	public int customBeatMultiplier = 1;
	public RDShaderProperties shaderData = new RDShaderProperties();
	public Background shaderDataSource;
	public string[] frameNames = new string[0];
	public int[] frames = new int[0];
	public int room, layer, renderQueue = -1;
	public float fps, alpha = 1f, scale = 1f;
	public bool fixedPosition, followCamera = true, foreground, greyscale, playing = true;
	public TileType tileType = TileType.Both;
	public FollowBeatType followBeat;
	public Vector2 scrollOffset;
	public float bobOffset;
	public float animTime;
	Tween fade;

	public bool visible
	{
		get => gameObject.activeSelf;
		set => gameObject.SetActive(value);
	}

	public static Background Create(string name, Transform parent, int room)
	{
		var go = new GameObject("Background " + name);
		// Passing false keeps the object's local placement under the parent instead of its world
		// position.
		go.transform.SetParent(parent, false);
		Background bg = go.AddComponent<Background>();
		bg.tiledSprite = go.AddComponent<tk2dTiledSprite>();
		bg.tiledSprite.dimensions = new Vector2(scrVfxControl.Width, scrVfxControl.Height);
		bg.frameNames = new[] { name };
		bg.room = room;
		return bg;
	}

	void Update()
	{
		if (!updates) return;
		float dt = Time.deltaTime;
		if (playing && fps > 0f) animTime += dt;
		scrollOffset += velocity * dt;
		// With Vertical (2), 2 & 1 is 0, so x is cleared every frame and only y accumulates.
		if ((tileType & TileType.Horizontal) == 0) scrollOffset.x = 0f;
		if ((tileType & TileType.Vertical) == 0) scrollOffset.y = 0f;
		// On a beat frame with followBeat set, the bob jumps to customBeatMultiplier. Otherwise it
		// falls toward 0 at 8 per second, so a multiplier of 1 is back at 0 after 0.125 s.
		bobOffset = followBeat != FollowBeatType.None && conductor.onBeat ? customBeatMultiplier : Mathf.MoveTowards(bobOffset, 0f, dt * 8f);
		if (shaderDataSource != null) shaderData.CopyFrom(shaderDataSource.shaderData);
	}

	public Background SetAlpha(float value)
	{
		// Killing the running fade first stops its tween from overwriting this value on later
		// frames.
		fade?.Kill();
		SetAlphaWithoutCoroutine(value);
		return this;
	}

	public void SetAlphaWithoutCoroutine(float value = 1f)
	{
		alpha = value;
		if (tiledSprite != null) tiledSprite.color = tiledSprite.color.WithAlpha(value);
		shaderData.opacity = value;
	}

	public void FadeIn(float duration) => FadeTo(1f, duration);

	public void FadeOut(float duration) => FadeTo(0f, duration);

	void FadeTo(float target, float duration)
	{
		fade?.Kill();
		// The tween reads alpha and writes through SetAlphaWithoutCoroutine, so the sprite and
		// shader opacity move together. A new fade replaces the one before it.
		fade = DOTween.To(() => alpha, SetAlphaWithoutCoroutine, target, duration);
	}

	public Background SetColor(Color color)
	{
		// Only the colour's RGB is taken; the current alpha is kept, so recolouring does not undo
		// a fade.
		if (tiledSprite != null) tiledSprite.color = color.WithAlpha(alpha);
		return this;
	}

	public Background SetBackgroundOrder(int order)
	{
		if (tiledSprite != null) tiledSprite.SortingOrder = order;
		return this;
	}

	public Background SetScale(float value)
	{
		scale = value;
		transform.localScale = new Vector3(value, value, 1f);
		return this;
	}

	public Background SetFPS(float value)
	{
		fps = value;
		return this;
	}

	public Background SetFixedPosition(bool value)
	{
		fixedPosition = value;
		return this;
	}

	public Background SetFollowCamera(bool value)
	{
		followCamera = value;
		return this;
	}

	public Background SetFollowBeat(FollowBeatType type)
	{
		followBeat = type;
		return this;
	}

	public Background SetLayer(int value)
	{
		layer = value;
		// The object moves to that Unity layer too, so the value has to be a layer index from 0 to
		// 31.
		gameObject.layer = value;
		return this;
	}

	public Background SetForeground(bool value)
	{
		foreground = value;
		return this;
	}

	public void SetTileType(TileType type) => tileType = type;

	public void SetGreyscale(bool value)
	{
		greyscale = value;
		shaderData.greyscale = value ? 1 : 0;
	}

	public void SetRenderQueue(int queue) => renderQueue = queue;

	public void SetAnimation(string name, int[] newFrames)
	{
		frameNames = new[] { name };
		frames = newFrames;
		// Resetting the clock makes the new frames start from the first.
		animTime = 0f;
	}

	public void PlayAnimation() => playing = true;

	public void RewindAnimation() => animTime = 0f;
}
