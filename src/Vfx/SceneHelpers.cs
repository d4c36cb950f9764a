using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// A full-screen coloured quad over (or behind) a room: flashes and fades.
public class scrQuad : RDBase
{
	public tk2dSprite sprite;

	public float alpha
	{
		get => Sprite.color.a;
		set => Sprite.color = Sprite.color.WithAlpha(value);
	}

	tk2dSprite Sprite => sprite != null ? sprite : sprite = gameObject.GetOrAddComponent<tk2dSprite>();

	public static scrQuad Create(string name, Transform parent, Color color)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		scrQuad quad = go.AddComponent<scrQuad>();
		quad.SetColor(color);
		return quad;
	}

	public void SetColor(Color color)
	{
		Sprite.DOKill();
		Sprite.color = color;
	}

	// Shows the colour at `from` alpha and fades it out over `duration`.
	public void Flash(float duration, float from = 1f)
	{
		Sprite.DOKill();
		alpha = from;
		Sprite.DOFade(0f, duration);
	}

	public Tween TweenColorFromTo(Color from, Color to, float seconds, Ease ease)
	{
		Sprite.DOKill();
		Sprite.color = from;
		return Sprite.DOColor(to, seconds).SetEase(ease);
	}
}

// A stream of sprites (leaves, stars...) crossing the screen at their own speed, spin and size, nearer ones faster.
public class RDParticleSystem : RDBase
{
	public float baseSpeed = 50f, speedMultiplier = 1f, durationBetweenSpawns = 1f, parallaxPower = 1f;
	public Range angularSpeed = new Range(0f), scale = new Range(1f);
	public bool startFromRight, negativeSortingOrder;
	public string sortingLayer = "Default";
	public string particleName;
	public readonly List<Transform> particles = new List<Transform>();
	readonly Dictionary<Transform, float> spins = new Dictionary<Transform, float>();
	float streamLeft, untilSpawn;

	// Spawns for `duration` seconds (forever when negative), starting with `initialParticles` already spread over the screen.
	public void StartStream(float duration, int initialParticles = 0)
	{
		streamLeft = duration < 0f ? float.PositiveInfinity : duration;
		untilSpawn = 0f;
		for (int i = 0; i < initialParticles; i++) Spawn(UnityEngine.Random.Range(0f, scrVfxControl.Width));
	}

	public void StopStream() => streamLeft = 0f;

	public void KillAllParticles()
	{
		foreach (Transform t in particles) if (t != null) Destroy(t.gameObject);
		particles.Clear();
		spins.Clear();
	}

	void Spawn(float x)
	{
		var go = new GameObject(particleName ?? "Particle");
		go.transform.SetParent(transform, false);
		float size = scale.RandomValue();
		go.transform.localPosition = new Vector3(x, UnityEngine.Random.Range(0f, scrVfxControl.Height), 0f);
		go.transform.localScale = new Vector3(size, size, 1f);
		// the particle's picture is the sprite of its name (missing art loads as none)
		var renderer = go.AddComponent<SpriteRenderer>();
		renderer.sprite = Resources.Load<Sprite>("Particles/" + particleName);
		renderer.sortingLayerName = sortingLayer;
		renderer.sortingOrder = negativeSortingOrder ? -1 : 0;
		particles.Add(go.transform);
		spins[go.transform] = angularSpeed.RandomValue();
	}

	void Update()
	{
		float dt = Time.deltaTime;
		if (streamLeft > 0f)
		{
			streamLeft -= dt;
			untilSpawn -= dt;
			if (untilSpawn <= 0f)
			{
				untilSpawn = durationBetweenSpawns;
				Spawn(startFromRight ? scrVfxControl.Width : 0f);
			}
		}
		float direction = startFromRight ? -1f : 1f;
		for (int i = particles.Count - 1; i >= 0; i--)
		{
			Transform t = particles[i];
			if (t == null) { particles.RemoveAt(i); continue; }
			float depth = Mathf.Pow(t.localScale.x, parallaxPower);
			t.localPosition += Vector3.right * (direction * baseSpeed * speedMultiplier * depth * dt);
			t.localEulerAngles += Vector3.forward * (spins[t] * dt);
			if (t.localPosition.x < -scrVfxControl.Width * 0.5f || t.localPosition.x > scrVfxControl.Width * 1.5f)
			{
				Destroy(t.gameObject);
				spins.Remove(t);
				particles.RemoveAt(i);
			}
		}
	}
}

// Image effect: the picture drawn in blocks, coarser as `time` grows (0: off).
public class RDImageEffectPixelate : MonoBehaviour
{
	public Camera referenceCamera;
	public float time;
}

// Image effect: the picture's hue turned by `Hue` (0..1 of the colour wheel).
public class RDHueShift : MonoBehaviour
{
	public float Hue;
}

// A camera that copies its picture through a material (the level select's transitions).
public class SimpleBlit : MonoBehaviour
{
	Material _material;

	public Material material
	{
		get => _material != null ? _material : _material = new Material(Shader.Find("Hidden/SimpleBlit"));
		set => _material = value;
	}
}

// The effect side of a room (beatbox pulses, its camera) as the hit code names it: the room's own component, if it has one.
public class RDVfxRoom : RDBase
{
	public static implicit operator RDVfxRoom(RDRoom room) => room == null ? null : room.GetComponent<RDVfxRoom>();
}

// Puffs of smoke (a dying row, a cracked heart): short-lived objects at a position.
public static class Smoke
{
	const float Lifetime = 1f;

	public static void Add(float x, float y, Vector3 scale, int sortingOrder)
	{
		GameObject prefab = scrGameManager.instance != null ? scrGameManager.instance.smoke : null;
		GameObject puff = prefab != null ? UnityEngine.Object.Instantiate(prefab) : new GameObject("Smoke");
		puff.transform.position = new Vector3(x, y, 0f);
		puff.transform.localScale = scale;
		tk2dBaseSprite sprite = puff.GetComponent<tk2dBaseSprite>();
		if (sprite != null) sprite.SortingOrder = sortingOrder;
		UnityEngine.Object.Destroy(puff, Lifetime);
	}
}

// An upside-down copy of a row character's animation, mirrored about its parent's height (the floor line, re-read on updateOriginY).
public class SpriteReflection : RDBase
{
	public CustomAnimation source;
	public bool flip, updateOriginY = true;
	public int rowID;
	public float originY;

	void LateUpdate()
	{
		if (!updateOriginY || transform.parent == null) return;
		originY = transform.parent.position.y;
		updateOriginY = false;
	}

	public void SetSprite(CustomAnimation animation, bool flipX, Transform parent, int row)
	{
		source = animation;
		flip = flipX;
		rowID = row;
		transform.SetParent(parent, false);
		transform.localScale = new Vector3(flipX ? -1f : 1f, -1f, 1f);
	}
}

// Jitters its object by whole pixels, for a number of frames or seconds, then puts it back.
public class scrThingShake : MonoBehaviour
{
	Vector3 rest;
	int framesLeft, amountX, amountY;
	float secondsLeft;
	bool shaking;

	public void activateThingJitter(int count, int amount) => Begin(count, 0f, amount, amount);

	public void activateThingJitter(float duration, int amountX = 1, int amountY = 1) => Begin(0, duration, amountX, amountY);

	void Begin(int frames, float seconds, int x, int y)
	{
		if (!shaking) rest = transform.localPosition;
		shaking = true;
		framesLeft = frames;
		secondsLeft = seconds;
		amountX = x;
		amountY = y;
	}

	public void StopShake()
	{
		if (shaking) transform.localPosition = rest;
		shaking = false;
	}

	void LateUpdate()
	{
		if (!shaking) return;
		secondsLeft -= Time.deltaTime;
		if (framesLeft-- <= 0 && secondsLeft <= 0f) { StopShake(); return; }
		transform.localPosition = rest + new Vector3(UnityEngine.Random.Range(-amountX, amountX + 1), UnityEngine.Random.Range(-amountY, amountY + 1), 0f);
	}
}

// A motion trail: the last `length` positions of its object while enabled.
public class SpeedTrail : MonoBehaviour
{
	public int length = 5;
	public readonly List<Vector3> positions = new List<Vector3>();

	void OnEnable() => positions.Clear();

	void LateUpdate()
	{
		positions.Insert(0, transform.position);
		if (positions.Count > length) positions.RemoveRange(length, positions.Count - length);
	}
}

// Particle bubbles shown only inside (or, inverted, outside) a set of shapes.
public class BubbleMask : MonoBehaviour
{
	public List<Collider2D> shapes = new List<Collider2D>();
	public bool invert;
	bool _playing = true;

	public ParticleSystem[] bubbles => GetComponentsInChildren<ParticleSystem>(true);

	public bool playing
	{
		get => _playing;
		set
		{
			_playing = value;
			foreach (ParticleSystem bubble in bubbles) { if (value) bubble.Play(); else bubble.Pause(); }
		}
	}
}

// A clock on a ward wall: shows the time of day, or the time set by a cutscene.
public class WallClock : RDBase
{
	public Transform hourHand, minuteHand;
	public bool settingManually;
	public float seconds;

	void Update()
	{
		if (!settingManually) SetTime((float)DateTime.Now.TimeOfDay.TotalSeconds);
	}

	public void SetTime(float secondsOfDay)
	{
		seconds = Mathf.Repeat(secondsOfDay, 86400f);
		if (hourHand != null) hourHand.localEulerAngles = new Vector3(0f, 0f, -seconds / 43200f * 360f);
		if (minuteHand != null) minuteHand.localEulerAngles = new Vector3(0f, 0f, -seconds / 3600f * 360f);
	}

	public void Tint(Color color)
	{
		foreach (tk2dBaseSprite sprite in GetComponentsInChildren<tk2dBaseSprite>(true)) sprite.color = color;
	}
}

// A sprite with a position in a room's 3D space (x across, y up, z into the screen); the room projects it to the screen.
public class Perspective2DSprite : MonoBehaviour
{
	public Perspective2DRoom room;
	public bool renderShadow = true;
	Vector3 _position;

	public tk2dSprite sprite => GetComponent<tk2dSprite>();

	public Vector3 position
	{
		get => _position;
		set
		{
			_position = value;
			Perspective2DRoom r = room != null ? room : room = GetComponentInParent<Perspective2DRoom>();
			if (r != null) r.Place(this);
		}
	}

	public Tween DOMove(Vector3 target, float duration)
	{
		Vector3 start = position;
		return DOVirtual.Float(0f, 1f, duration, t => position = Vector3.LerpUnclamped(start, target, t));
	}

	// Hops to the target in `jumps` arcs of the given height.
	public Sequence DOJump(Vector3 target, float height, int jumps, float duration)
	{
		Vector3 start = position;
		int n = Mathf.Max(1, jumps);
		return DOTween.Sequence().Append(DOVirtual.Float(0f, 1f, duration, t =>
		{
			float arc = t * n % 1f;
			position = Vector3.LerpUnclamped(start, target, t) + Vector3.up * (height * 4f * arc * (1f - arc));
		}));
	}
}

// A room seen in perspective: depth shrinks things towards the vanishing point.
public class Perspective2DRoom : MonoBehaviour
{
	public Vector2 vanishingPoint = new Vector2(176f, 99f);
	public float focalLength = 352f;

	float ScaleAt(float z) => focalLength / Mathf.Max(1f, focalLength + z);

	public void Place(Perspective2DSprite sprite)
	{
		sprite.room = this;
		Vector3 p = sprite.position;
		float s = ScaleAt(p.z);
		sprite.transform.localPosition = (Vector3)(vanishingPoint + (new Vector2(p.x, p.y) - vanishingPoint) * s) + Vector3.forward * p.z;
		sprite.transform.localScale = new Vector3(s, s, 1f);
	}

	// The 3D position at which a sprite shows at this screen position with this scale.
	public Vector3 GetProjectedPosition(Perspective2DSprite sprite, Vector2 screenPosition, Vector3 scale)
	{
		if (sprite != null) sprite.room = this;
		float s = Mathf.Max(0.01f, scale.x);
		Vector2 xy = vanishingPoint + (screenPosition - vanishingPoint) / s;
		return new Vector3(xy.x, xy.y, focalLength / s - focalLength);
	}
}

// A room's full-screen texture layer (custom background or foreground): frames at an fps, a colour faded in,
// and a tiling offset that scrolls by its speed or jumps by it every `interval` beats.
public class RDTiledBackground : RDBase
{
	public Texture2D[] textures = new Texture2D[0];
	public ContentMode contentMode;
	public FilterMode filterMode;
	public Color color = Color.white;
	public RDSortingLayer sortingLayer;
	public int sortingOrder;
	public Vector2 speed, offset;
	public float fps, interval = 1f, offsetBeat;
	public bool scroll = true;
	public float animTime;
	Tween colorTween;

	public void Show(Texture2D[] textures, ContentMode contentMode, FilterMode filterMode, Color color, RDSortingLayer layer, int sortingOrder = 0,
		Vector2 speed = default, float fps = 0f, float duration = 0f, Ease easeType = Ease.Linear, bool animType = true, bool resetOffset = false, float interval = 1f, float offsetBeat = 0f)
	{
		gameObject.SetActive(true);
		this.textures = textures ?? new Texture2D[0];
		this.contentMode = contentMode;
		this.filterMode = filterMode;
		foreach (Texture2D t in this.textures) if (t != null) t.filterMode = filterMode;
		sortingLayer = layer;
		this.sortingOrder = sortingOrder;
		this.speed = speed;
		this.fps = fps;
		scroll = animType;
		this.interval = interval;
		this.offsetBeat = offsetBeat;
		if (resetOffset) offset = Vector2.zero;
		colorTween?.Kill();
		if (duration > 0f) colorTween = DOTween.To(() => this.color, c => this.color = c, color, duration).SetEase(easeType);
		else this.color = color;
	}

	void Update()
	{
		animTime += Time.deltaTime;
		if (scroll) offset += speed * Time.deltaTime;
		else if (conductor.onBeat && interval > 0f && Mathf.Repeat(conductor.currentBeat - offsetBeat, interval) < 1f) offset += speed;
	}
}

// A looping ambient sound of a scene, faded in when it restarts and out when it stops.
public class RDAmbienceAudioSource : MonoBehaviour
{
	public float fadeInDuration = 1f, volume = 1f;
	Tween fade;

	AudioSource source => gameObject.GetOrAddComponent<AudioSource>();

	public void Restart()
	{
		AudioSource s = source;
		fade?.Kill();
		s.loop = true;
		s.volume = 0f;
		s.Play();
		fade = s.DOFade(volume, fadeInDuration);
	}

	public void FadeOut(float duration)
	{
		fade?.Kill();
		fade = source.DOFadeStop(duration);
	}
}
