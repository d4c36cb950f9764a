/*
 * A single scene-wide controller for screen effects. Most helper objects (the HUD overlay,
 * letterbox, texts, spotlight veil, and glitch and noise backdrops) are built as children the
 * first time they are read, and rebuilt if they have been destroyed. Camera effects go through
 * Cameras(room), where a room index picks one camera and -1 picks every room's. ShowRooms and
 * LayoutRooms share roomOrder and roomHeights. Each running tween is kept in a field so that a new
 * call can kill the old one. LoadGameEffects resets everything, shows room 0 alone, and drops the
 * cached overlays.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

// The screen effects levels and events drive: flashes and fades (overlay quads per room and over everything), camera shakes,
// flips and zoom, image effects on the cameras, backdrops, sprite shader modes, room layout, texts, spotlight and particles,
// and the window/resolution settings.
public class scrVfxControl : RDBase
{
	/// <summary>
	/// The base picture size in pixels; every resolution here is a whole multiple of it, e.g. scale
	/// 3 gives 1056×594.
	/// </summary>
	internal const float Width = 352f, Height = 198f;

	static scrVfxControl _instance;
	/// <summary>
	/// Stays null until the first CheckForWindowDanceChanges call, so that first call can report no
	/// change.
	/// </summary>
	static bool? lastWindowDance;

	/// <summary>
	/// Static, so it outlives any instance; only FlushCustomLevelData empties it.
	/// </summary>
	public static readonly Dictionary<string, CachedTexture> textureCache = new Dictionary<string, CachedTexture>();

	public static scrVfxControl instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<scrVfxControl>();
				// AddComponent runs Awake at once on the new active object, and Awake sets
				// _instance, so the getter returns the new controller.
				if (_instance == null) new GameObject("VfxController").AddComponent<scrVfxControl>();
			}
			return _instance;
		}
	}

	[Header("Prefabs and assets")]
	public GameObject lyricsPrefab, scrollyTextPrefab, hitStripPrefab;
	/// <summary>
	/// Searched by GameObject name in ShowParticlePreset; null entries are skipped.
	/// </summary>
	public GameObject[] particlePresets = new GameObject[0];
	public tk2dSpriteCollectionData scBackground;
	public RDGarveRixArmy garveRixArmy;
	public OneshotSpotlights oneshotSpotlights;

	[Header("State")]
	public RDShaderProperties globalShaderData = new RDShaderProperties();
	/// <summary>
	/// Keyed by the event id given to MakeLyrics; a later text with the same id replaces the entry.
	/// </summary>
	public readonly Dictionary<int, LyricsGame> allLyrics = new Dictionary<int, LyricsGame>();
	/// <summary>
	/// Every backdrop made through AddBackground, the hidden glitch and noise ones included;
	/// ResetEffects destroys them all and empties the list.
	/// </summary>
	public readonly List<Background> backgrounds = new List<Background>();
	public SpriteMode spriteMode;
	public bool infiniteZoom, hiResVideoBloom, matrixMode, ScaleBackgroundsAndRows = true;
	public Color matrixModeColor = Color.green;
	public float scrollXMultiplier = 1f, scrollYMultiplier = 1f, roomsAnimationDuration = 0.5f;
	/// <summary>
	/// Fractions set in Awake from stored percentages: flashIntensity scales flash alpha, and
	/// backgroundDimming lowers the brightness passed for BgColor.
	/// </summary>
	public float flashIntensity = 1f, backgroundDimming;
	public string debugText = "";
	/// <summary>
	/// -1 when no room has the green backdrop; GreenScreenOn sets it and BgColor on that same room
	/// clears it.
	/// </summary>
	public int greenScreenRoom = -1;
	/// <summary>
	/// One flag per room index 0–3, kept even for rooms the game has not built.
	/// </summary>
	public readonly bool[] flipX = new bool[4], flipY = new bool[4];
	/// <summary>
	/// Each room's share of the screen height, by room index; at first room 0 fills the screen.
	/// </summary>
	public readonly float[] roomHeights = { 1f, 0f, 0f, 0f };
	/// <summary>
	/// Top-to-bottom order used by LayoutRooms; ShowRooms rebuilds it with the listed rooms first,
	/// then each unlisted one.
	/// </summary>
	public int[] roomOrder = { 0, 1, 2, 3 };
	/// <summary>
	/// Hole position in the veil parent's local space, veil alpha, and opening from 0 (closed on
	/// the point) to 1 (open, veil hidden).
	/// </summary>
	public float spotlightX = Width / 2f, spotlightY, spotlightAlpha, spotlightOpening = 1f;
	public Transform spotlightParent;
	/// <summary>
	/// Texts showing now, in the order they appeared.
	/// </summary>
	public readonly List<string> flashTexts = new List<string>();
	bool _invertScreen;

	Camera _hudCamera;
	scrQuad _hudCameraOverlay;
	Transform _topObjects;
	GameObject _uiFxGlitch;
	Background _fxGlitch, _fxNoise;
	/// <summary>
	/// Quads cached per room index; a missing or destroyed entry is rebuilt on the next lookup.
	/// </summary>
	readonly Dictionary<int, scrQuad> roomOverlays = new Dictionary<int, scrQuad>(), roomBackgroundOverlays = new Dictionary<int, scrQuad>();
	readonly Dictionary<int, RDTiledBackground> foregroundLayers = new Dictionary<int, RDTiledBackground>();
	/// <summary>
	/// Holds both the pending show calls and the pending hide calls, so a kill cancels texts that
	/// have not appeared yet as well as removals still to come.
	/// </summary>
	readonly List<Tween> flashTextTweens = new List<Tween>();
	Tween roomsTween, spotlightTween, maskedTextTween;
	GameObject _letterbox;
	scrQuad _spotlight;
	TextMesh _flashText, _maskedText;
	/// <summary>
	/// Starts at 0 and is advanced before use, so the first CycleOverlayColor picks yellow.
	/// </summary>
	int overlayColorIndex;
	static readonly Color[] overlayColors = { Color.red, Color.yellow, Color.green, Color.cyan, Color.blue, Color.magenta };

	public float RDWidth => Width;
	public float RDHeight => Height;
	public int RDWidthInt => (int)Width;
	public int RDHeightInt => (int)Height;

	/// <summary>
	/// Never null: an empty array when there is no game or no rooms, so loops over it simply do
	/// nothing.
	/// </summary>
	public RDRoom[] rooms => scnGame.instance != null && scnGame.instance.rooms != null ? scnGame.instance.rooms : new RDRoom[0];

	public Camera hudCamera
	{
		get
		{
			// The game manager's HUD camera wins; without one, a camera is built once on a child
			// object.
			if (scrGameManager.instance != null && scrGameManager.instance.hudCamera != null) return scrGameManager.instance.hudCamera;
			if (_hudCamera == null) _hudCamera = Child("HUD Camera").AddComponent<Camera>();
			return _hudCamera;
		}
	}

	/// <summary>
	/// These lazy properties test with Unity's ==, so a destroyed object reads as null and is built
	/// again.
	/// </summary>
	public scrQuad hudCameraOverlay => _hudCameraOverlay != null ? _hudCameraOverlay : _hudCameraOverlay = scrQuad.Create("HUD Overlay", hudCamera.transform, Color.clear);
	public Transform topObjects => _topObjects != null ? _topObjects : _topObjects = Child("Top Objects").transform;
	public GameObject uiFxGlitch => _uiFxGlitch != null ? _uiFxGlitch : _uiFxGlitch = Child("UI Glitch");
	/// <summary>
	/// Built through AddBgSingle, so it joins backgrounds; once ResetEffects has destroyed it, the
	/// next read builds a new hidden one.
	/// </summary>
	public Background fxGlitch => _fxGlitch != null ? _fxGlitch : _fxGlitch = Hidden(AddBgSingle("Glitch"));
	public Background fxNoise => _fxNoise != null ? _fxNoise : _fxNoise = Hidden(AddBgSingle("Noise"));
	TextMesh flashText => _flashText != null ? _flashText : _flashText = Child("Flash Text").AddComponent<TextMesh>();
	TextMesh maskedText => _maskedText != null ? _maskedText : _maskedText = Child("Masked Text").AddComponent<TextMesh>();

	// Black bars over the top and bottom of the screen.
	GameObject letterbox
	{
		get
		{
			// Built once under the HUD camera; after that only activated or deactivated.
			if (_letterbox != null) return _letterbox;
			_letterbox = new GameObject("Letterbox");
			_letterbox.transform.SetParent(hudCamera.transform, false);
			foreach (float side in new[] { 1f, -1f })
			{
				Transform bar = scrQuad.Create("Letterbox Bar", _letterbox.transform, Color.black).transform;
				// side 1 places the top bar and -1 the bottom one, each centred (198 − 20) / 2 =
				// 89 pixels from the middle.
				bar.localPosition = new Vector3(0f, side * (Height - LetterboxHeight) / 2f, 0f);
				// The y scale is the bar's share of the height: 20 / 198.
				bar.localScale = new Vector3(1f, LetterboxHeight / Height, 1f);
			}
			return _letterbox;
		}
	}

	/// <summary>
	/// Bar height in pixels of the 198-pixel picture.
	/// </summary>
	const float LetterboxHeight = 20f;

	// The dark veil of the spotlight, its hole at (spotlightX, spotlightY), as wide as spotlightOpening lets it.
	scrQuad spotlight => _spotlight != null ? _spotlight : _spotlight = scrQuad.Create("Spotlight", transform, Color.black);

	public Color spriteGlowColor { get => globalShaderData.borderColor; set => globalShaderData.borderColor = value; }
	public float spriteGlowPower { get => globalShaderData.glowPower; set => globalShaderData.glowPower = value; }

	/// <summary>
	/// Returns its argument so that it can wrap a creation call.
	/// </summary>
	static Background Hidden(Background bg)
	{
		bg.visible = false;
		return bg;
	}

	GameObject Child(string name)
	{
		var go = new GameObject(name);
		// worldPositionStays false keeps the child's default local position and scale under this
		// object.
		go.transform.SetParent(transform, false);
		return go;
	}

	public void Awake()
	{
		// A second controller removes its own GameObject, which keeps the first one as the
		// instance.
		if (_instance != null && _instance != this) { Destroy(gameObject); return; }
		_instance = this;
		// Stored values are percentages, e.g. 40 becomes 0.4.
		flashIntensity = Persistence.GetFlashIntensity() * 0.01f;
		backgroundDimming = Persistence.GetBackgroundDimming() * 0.01f;
	}

	// ---- Resolution and windows ----

	public static Vector2Int GetResolutionForScale(int scale) => new Vector2Int((int)Width * scale, (int)Height * scale);

	// The largest whole multiple of the game's pixel size that fits the display.
	public static Vector2Int fullResolutionRenderTextureSize
	{
		get
		{
			Resolution display = Screen.currentResolution;
			// Display 1920×1080: 1920/352 = 5 and 1080/198 = 5, so scale 5 gives 1760×990. Min
			// keeps both sides within the display; Max keeps scale 1 on displays smaller than the
			// base.
			int scale = Mathf.Max(1, Mathf.Min(display.width / (int)Width, display.height / (int)Height));
			return GetResolutionForScale(scale);
		}
	}

	/// <summary>
	/// True when the given scale equals the largest one the display fits.
	/// </summary>
	public static bool ScaleIsFullResolution(int scale) => GetResolutionForScale(scale) == fullResolutionRenderTextureSize;

	public static void SetResolutionWithScale(int scale, FullScreenMode mode)
	{
		// Only windowed mode uses the scale; the fullscreen modes take the display's own
		// resolution.
		Vector2Int size = mode == FullScreenMode.Windowed ? GetResolutionForScale(scale) : new Vector2Int(Screen.currentResolution.width, Screen.currentResolution.height);
		Screen.SetResolution(size.x, size.y, mode);
	}

	public static void SetFullscreen(bool fullscreen) =>
		SetResolutionWithScale(Mathf.Max(1, Screen.width / (int)Width), fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

	// Alt+Enter toggles fullscreen.
	public static void CheckKeyComboForResolutionChange()
	{
		// GetKeyDown fires once per press, so holding the keys toggles only once.
		if ((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) && Input.GetKeyDown(KeyCode.Return)) SetFullscreen(!Screen.fullScreen);
	}

	// True when the window-dance setting changed since it was last seen.
	public static bool CheckForWindowDanceChanges()
	{
		bool now = RDC.windowDance;
		// False on the first call, because there is no earlier value to compare against.
		bool changed = lastWindowDance.HasValue && lastWindowDance.Value != now;
		lastWindowDance = now;
		return changed;
	}

	public static void FlushCustomLevelData() => textureCache.Clear();

	public RenderTexture CreateRenderTexture(int scale, string name, int depth = 24) => CreateRenderTexture(GetResolutionForScale(scale), name, depth);

	/// <summary>
	/// The depth-buffer bits default to 24.
	/// </summary>
	public RenderTexture CreateRenderTexture(Vector2Int size, string name, int depth = 24) =>
		new RenderTexture(size.x, size.y, depth, RenderTextureFormat.Default) { name = name };

	public void MatchCanvasToCamera(Canvas canvas, Camera camera)
	{
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.worldCamera = camera;
	}

	/// <summary>
	/// Centres on the 352×198 picture, keeping the transform's z.
	/// </summary>
	public void CenterThis(Transform t) => t.localPosition = new Vector3(Width / 2f, Height / 2f, t.localPosition.z);

	// ---- Whole-game state ----

	// At the start of a level: rooms come from the game; every effect goes back to rest.
	public void LoadGameEffects()
	{
		// Resetting first clears the colours of the overlay quads that are still cached.
		ResetEffects();
		// With "0" and no heights, room 0 gets a share of 1 and the unlisted rooms 0; duration 0
		// applies this at once.
		ShowRooms("0", 0f);
		// Dropping the cached quads and layers makes the next lookup build new ones under the
		// current cameras.
		roomOverlays.Clear();
		roomBackgroundOverlays.Clear();
		foregroundLayers.Clear();
	}

	public void ResetEffects()
	{
		// A new object rather than cleared fields, so every shader setting goes back to its
		// default.
		globalShaderData = new RDShaderProperties();
		spriteMode = SpriteMode.None;
		// A chained assignment; writing invertScreen runs InvertScreenColors(false) for every
		// room.
		infiniteZoom = invertScreen = matrixMode = false;
		ShowLetterbox(false);
		scrollXMultiplier = scrollYMultiplier = 1f;
		greenScreenRoom = -1;
		// Only the recorded flip flags are reset here.
		for (int i = 0; i < 4; i++) flipX[i] = flipY[i] = false;
		KillFlashTextUIAnimations();
		// Entries already destroyed elsewhere read as null and are skipped.
		foreach (Background bg in backgrounds) if (bg != null) Destroy(bg.gameObject);
		backgrounds.Clear();
		allLyrics.Clear();
		if (_hudCameraOverlay != null) _hudCameraOverlay.SetColor(Color.clear);
		foreach (scrQuad q in roomOverlays.Values) if (q != null) q.SetColor(Color.clear);
	}

	// ---- Cameras ----

	public RDCamera GetCamera(int room)
	{
		RDRoom[] r = rooms;
		// A negative or out-of-range room gives the HUD camera; the RDCamera component is added
		// the first time a camera is used.
		Camera cam = room >= 0 && room < r.Length ? r[room].GetComponentInChildren<Camera>(true) : hudCamera;
		return cam.gameObject.GetOrAddComponent<RDCamera>();
	}

	IEnumerable<RDCamera> Cameras(int room)
	{
		// A non-negative room yields exactly one camera, the HUD camera when that room does not
		// exist.
		if (room >= 0) { yield return GetCamera(room); yield break; }
		RDRoom[] r = rooms;
		for (int i = 0; i < r.Length; i++) yield return GetCamera(i);
		// With no rooms, -1 still reaches the HUD camera.
		if (r.Length == 0) yield return GetCamera(-1);
	}

	// Jitters the room's camera (every room's with -1) `count` times by `amount` pixels.
	public void ShakeCam(int count, int amount, int room = -1)
	{
		foreach (RDCamera cam in Cameras(room)) RDUtils.Shake(cam.camera, count, amount);
	}

	public void ShakeCamSmooth(float duration, float strength, int room = -1)
	{
		// Strength is rounded to whole pixels, e.g. 3.6 becomes 4.
		foreach (RDCamera cam in Cameras(room)) RDUtils.ShakeWithDuration(cam, duration, Mathf.RoundToInt(strength));
	}

	public void ShakeCamRotate(float duration, float strength, int room = -1)
	{
		foreach (RDCamera cam in Cameras(room))
		{
			// Each camera keeps one rotate shake; the earlier one is cleared before the new tween
			// is stored.
			cam.ClearRotateShake();
			cam.rotateShake = cam.transform.DOShakeRotation(duration, strength);
		}
	}

	public void StopShakeCam()
	{
		// Stops the shake on every room's camera.
		foreach (RDCamera cam in Cameras(-1)) RDUtils.StopShake(cam.camera);
	}

	/// <summary>
	/// Six jitters of 3 pixels on every room.
	/// </summary>
	public void ShoutEffect() => ShakeCam(6, 3);

	public void SetFlipScreenX(bool newFlipScreenX, int room = -1) => Flip(flipX, newFlipScreenX, room, 0);

	public void SetFlipScreenY(bool newFlipScreenY, int room = -1) => Flip(flipY, newFlipScreenY, room, 1);

	void Flip(bool[] state, bool value, int room, int axis)
	{
		for (int i = 0; i < 4; i++)
		{
			// Any room other than -1 and 0–3 matches no index, so nothing changes.
			if (room != -1 && room != i) continue;
			state[i] = value;
			// The flag is still recorded for a room that does not exist yet; only its camera is
			// skipped.
			if (i >= rooms.Length) continue;
			Transform t = GetCamera(i).transform;
			Vector3 s = t.localScale;
			// The sign is set from the absolute value, so repeating the same call changes nothing.
			// axis 0 is x and 1 is y.
			s[axis] = Mathf.Abs(s[axis]) * (value ? -1f : 1f);
			t.localScale = s;
		}
	}

	/// <summary>
	/// The getter reports only the last all-rooms call.
	/// </summary>
	public bool invertScreen { get => _invertScreen; set => InvertScreenColors(value); }

	// The colours of a room's picture (every room's with -1, the picture on top with 4) turned to their opposites.
	public void InvertScreenColors(bool invert, int room = -1)
	{
		// Per-room calls leave the all-rooms flag alone.
		if (room == -1) _invertScreen = invert;
		// Room 4 lies past the rooms, so GetCamera gives the HUD camera, the picture on top.
		foreach (RDCamera cam in Cameras(room)) cam.gameObject.GetOrAddComponent<CameraFilterPack_Color_Invert>().enabled = invert;
	}

	public void SetBloomParams(float threshold, float intensity, float kernelSize, uint tintRGBA, VideoBloom.BlendingMode mode, int room = -1)
	{
		foreach (RDCamera cam in Cameras(room))
		{
			VideoBloom bloom = cam.gameObject.GetOrAddComponent<VideoBloom>();
			bloom.Threshold = threshold;
			bloom.MasterAmount = intensity;
			bloom.KernelSize = kernelSize;
			bloom.Tint = RDUtils.RGBAToColor(tintRGBA);
			// The bloom is enabled only while intensity is above 0, so intensity 0 turns it off.
			bloom.enabled = intensity > 0f;
		}
		// The blend mode is kept on this controller, not on each camera's component.
		bloomBlendingMode = mode;
	}

	public VideoBloom.BlendingMode bloomBlendingMode;

	public void SetVignetteAlpha(float alpha, int room = -1)
	{
		RDRoom[] r = rooms;
		// Room indexes past the existing rooms match nothing, so the call does nothing for them.
		for (int i = 0; i < r.Length; i++) if (room == -1 || room == i) r[i].SetVignetteAlpha(alpha);
	}

	// ---- Overlays: flashes and fades ----

	// The quad over a room (over everything with -1).
	public scrQuad GetRoomOverlay(int room = -1)
	{
		// A negative room gives the single overlay under the HUD camera.
		if (room < 0) return hudCameraOverlay;
		if (!roomOverlays.TryGetValue(room, out scrQuad quad) || quad == null)
			roomOverlays[room] = quad = scrQuad.Create("Room Overlay " + room, GetCamera(room).transform, Color.clear);
		return quad;
	}

	public scrQuad GetRoomBackgroundOverlay(int room)
	{
		if (!roomBackgroundOverlays.TryGetValue(room, out scrQuad quad) || quad == null)
			roomBackgroundOverlays[room] = quad = scrQuad.Create("Room Background Overlay " + room, GetCamera(room).transform, Color.clear);
		return quad;
	}

	public void Flash(int room = -1, float duration = 0.5f, float alpha = 1f)
	{
		scrQuad quad = GetRoomOverlay(room);
		// Set to white first, so a flash is white whatever colour the quad last had.
		quad.SetColor(Color.white);
		// The event alpha is scaled by the player's setting, e.g. alpha 1 at 40 % gives 0.4.
		quad.Flash(duration, alpha * flashIntensity);
	}

	// White rising over `duration`, then gone at once.
	public void ReverseFlash(float duration = 0.5f, int room = -1)
	{
		scrQuad quad = GetRoomOverlay(room);
		// Alpha eases in from 0 to flashIntensity; OnComplete clears it, so the screen drops back
		// at once.
		quad.TweenColorFromTo(Color.white.WithAlpha(0f), Color.white.WithAlpha(flashIntensity), duration, Ease.InQuad).OnComplete(() => quad.alpha = 0f);
	}

	public void FadeIn(float duration = 0.5f, int room = -1, float delay = 0f) => Fade(Color.black, Color.black.WithAlpha(0f), duration, room, delay);

	public void FadeOut(float duration = 0.5f, int room = -1, float delay = 0f) => Fade(Color.black.WithAlpha(0f), Color.black, duration, room, delay);

	void Fade(Color from, Color to, float duration, int room, float delay)
	{
		scrQuad quad = GetRoomOverlay(room);
		// The quad is looked up when the call is made, not when the delay ends; the delayed call
		// runs on scaled time.
		if (delay <= 0f) quad.TweenColorFromTo(from, to, duration, Ease.Linear);
		else DOVirtual.DelayedCall(delay, () => quad.TweenColorFromTo(from, to, duration, Ease.Linear), false);
	}

	/// <summary>
	/// Opaque at once, until a fade or another colour changes it.
	/// </summary>
	public void BlackScreenOn(int room = -1) => GetRoomOverlay(room).SetColor(Color.black);

	public void SetOverlayToAlpha(float alpha) => hudCameraOverlay.alpha = alpha;

	public void BgColor(Color color, int room = -1)
	{
		// Recolouring the green-screen room ends its green screen.
		if (greenScreenRoom == room) greenScreenRoom = -1;
		// 1 − dimming is passed as the brightness, e.g. a dimming of 0.3 gives 0.7.
		Color dimmed = color.WithBrightness(1f - backgroundDimming);
		foreach (RDCamera cam in Cameras(room)) cam.camera.backgroundColor = dimmed;
	}

	public void BgColor(uint argb, int room = -1) => BgColor(argb.ARGBToColor(), room);

	public void GreenScreenOn(int room)
	{
		// The mark is set after BgColor, which would otherwise clear it for this same room.
		BgColor(Color.green, room);
		greenScreenRoom = room;
	}

	// The strip behind each row that shows whose row it is.
	public void SetHorizontalStripsVisible(bool visible)
	{
		// Rows without an entity are skipped.
		foreach (Row row in game.rows) if (row?.ent != null) row.ent.playerIndicator.enabled = visible;
	}

	public void ShowLetterbox(bool show) => letterbox.SetActive(show);

	// ---- Sprites' shader ----

	// The rows of a room (of every room with -1) and, with includeCharacters, the characters: the rows' own and, with -1, those a
	// level placed, which share the global data.
	public void SetSpriteMode(SpriteMode mode, Color color, int room = -1, float power = 1f, bool includeCharacters = true)
	{
		// Only an all-rooms call is recorded as the current mode.
		if (room == -1) spriteMode = mode;
		if (room == -1 && includeCharacters) SetSpriteMode(globalShaderData, mode, color, power);
		// The global data has already been set when this early return is taken.
		if (game == null || game.rows == null) return;
		foreach (Row row in game.rows)
		{
			// A room call touches only rows whose room matches.
			if (row?.ent == null || (room != -1 && row.room != room)) continue;
			SetSpriteMode(row.ent.shaderData, mode, color, power);
			if (includeCharacters) SetSpriteMode(row.ent.character.shaderData, mode, color, power);
		}
	}

	static void SetSpriteMode(RDShaderProperties data, SpriteMode mode, Color color, float power)
	{
		// Each mode writes all four properties, so switching modes clears the others; e.g. Glow
		// with power 2 gives outline 0, glow 2, border colour set, overlay clear.
		data.outline = mode == SpriteMode.Outline ? 1 : 0;
		data.glowPower = mode == SpriteMode.Glow ? power : 0f;
		data.borderColor = mode == SpriteMode.None ? Color.clear : color;
		data.overlayColor = mode == SpriteMode.Silhouette ? color : Color.clear;
	}

	/// <summary>
	/// Random hue at saturation 0.7 and full value.
	/// </summary>
	public Color GetRandomColor() => Color.HSVToRGB(UnityEngine.Random.value, 0.7f, 1f);

	public void CycleOverlayColor()
	{
		// Wraps after the six colours.
		overlayColorIndex = (overlayColorIndex + 1) % overlayColors.Length;
		globalShaderData.overlayColor = overlayColors[overlayColorIndex];
	}

	// ---- Backdrops ----

	Transform BackgroundParent(int room)
	{
		RDRoom[] r = rooms;
		// A negative or out-of-range room parents the object to this controller.
		return room >= 0 && room < r.Length ? r[room].transform : transform;
	}

	Background AddBackground(string[] names, int[] frames, float fps, float scrollX, float scrollY, bool fixedPosition, int room)
	{
		// names needs at least one entry, since the first name builds the backdrop.
		Background bg = Background.Create(names[0], BackgroundParent(room), room);
		bg.frameNames = names;
		// Null frames become an empty array.
		bg.frames = frames ?? new int[0];
		bg.fps = fps;
		bg.velocity = new Vector2(scrollX, scrollY);
		bg.fixedPosition = fixedPosition;
		backgrounds.Add(bg);
		return bg;
	}

	public Background AddBg(string name, float scrollX = 0f, float scrollY = 0f, bool fixedPosition = false, int room = 0) =>
		AddBackground(new[] { name }, null, 0f, scrollX, scrollY, fixedPosition, room);

	public Background AddBg(string name, int[] frames, float fps, float scrollX, float scrollY, bool fixedPosition, int room = 0) =>
		AddBackground(new[] { name }, frames, fps, scrollX, scrollY, fixedPosition, room);

	public Background AddBg(string[] names, float fps, float scrollX, float scrollY, bool fixedPosition, int room = 0)
	{
		var frames = new int[names.Length];
		// Frames 0..n−1 show the names in their given order.
		for (int i = 0; i < frames.Length; i++) frames[i] = i;
		return AddBackground(names, frames, fps, scrollX, scrollY, fixedPosition, room);
	}

	// A still (or animated) backdrop that does not scroll.
	public Background AddBgSingle(string name, int[] frames = null, float fps = 0f) => AddBackground(new[] { name }, frames, fps, 0f, 0f, true, 0);

	public Background AddBgSingle(string name, int room) => AddBackground(new[] { name }, null, 0f, 0f, 0f, true, room);

	// Three layers of falling code in a room, the nearer ones faster.
	public void AddMatrixBackgrounds(int room, float speed, float alpha)
	{
		// Layer i scrolls at speed × (i + 1) and is scaled 0.75 × (i + 1): 0.75, 1.5 and 2.25.
		for (int i = 0; i < 3; i++) AddBg("Matrix/" + i, 0f, speed * (i + 1), false, room).SetScale(0.75f * (i + 1)).SetAlpha(alpha);
	}

	// Something drawn in front of the rows (a cut-out), at a position.
	public Background AddObstruction(string name, float x, float y)
	{
		// Made in room 0, then moved and put in front.
		Background bg = AddBgSingle(name);
		bg.transform.localPosition = new Vector3(x, y, 0f);
		bg.SetForeground(true);
		return bg;
	}

	public void DarkenBackgrounds(int room, float duration = 1f) => TweenBackgroundShade(room, 0.5f, duration);

	public void LightenBackgrounds(int room, float duration = 1f) => TweenBackgroundShade(room, 1f, duration);

	void TweenBackgroundShade(int room, float shade, float duration)
	{
		foreach (Background bg in backgrounds)
			if (bg != null && bg.room == room && bg.tiledSprite != null) bg.tiledSprite.DOColor(Color.white.WithBrightness(shade).WithAlpha(bg.alpha), duration);
	}

	public RDTiledBackground GetForegroundTextureLayer(int room)
	{
		// One layer per room, rebuilt if missing or destroyed.
		if (!foregroundLayers.TryGetValue(room, out RDTiledBackground layer) || layer == null)
		{
			var go = new GameObject("Foreground Layer " + room);
			go.transform.SetParent(BackgroundParent(room), false);
			foregroundLayers[room] = layer = go.AddComponent<RDTiledBackground>();
		}
		return layer;
	}

	// ---- Rooms layout ----

	// Rooms listed top to bottom ("2,1,0d,3": d hides one); heights are shares of the screen, equal when not given.
	public void ShowRooms(string order, float duration, float[] heights = null, Ease ease = Ease.InOutSine)
	{
		string[] parts = order.Split(',');
		var newOrder = new List<int>();
		var visible = new bool[4];
		foreach (string part in parts)
		{
			string p = part.Trim();
			// A trailing "d" keeps the room in the order but hidden.
			bool hidden = p.EndsWith("d");
			// int.Parse throws on non-numeric text; % 4 folds 5 to room 1.
			int index = int.Parse(hidden ? p.Substring(0, p.Length - 1) : p) % 4;
			newOrder.Add(index);
			visible[index] = !hidden;
		}
		// Unlisted rooms are appended and stay hidden, since visible defaults to false.
		for (int i = 0; i < 4; i++) if (!newOrder.Contains(i)) newOrder.Add(i);
		roomOrder = newOrder.ToArray();
		int shown = 0;
		// "2,1,0d,3" gives the order 2,1,0,3, with three rooms shown.
		foreach (bool v in visible) if (v) shown++;
		var target = new float[4];
		for (int i = 0; i < 4; i++)
		{
			// Four heights are read by room index; otherwise they are read by listed position, and
			// rooms past the list get 0. A negative or absent height means an equal share.
			float given = heights == null ? -1f : heights.Length == 4 ? heights[i] : newOrder.IndexOf(i) < heights.Length ? heights[newOrder.IndexOf(i)] : 0f;
			// Values above 1 are percentages: 70 becomes 0.7. In the example above, room 0 gets 0
			// and the other three get 1/3 each.
			target[i] = !visible[i] ? 0f : given >= 0f ? (given > 1f ? given / 100f : given) : 1f / Mathf.Max(1, shown);
		}
		// Killing the old tween and cloning the current heights lets a new layout start from
		// wherever the last one stopped.
		roomsTween?.Kill();
		float[] start = (float[])roomHeights.Clone();
		// A zero duration snaps the heights and lays the rooms out once.
		if (duration <= 0f) { Array.Copy(target, roomHeights, 4); LayoutRooms(); }
		else roomsTween = DOVirtual.Float(0f, 1f, duration, t =>
		{
			for (int i = 0; i < 4; i++) roomHeights[i] = Mathf.Lerp(start[i], target[i], t);
			LayoutRooms();
		}).SetEase(ease);
	}

	// Each room's picture on screen: the rooms with a height stacked from the top in roomOrder, the others hidden.
	void LayoutRooms()
	{
		// Starts at the top edge, 99 pixels above the centre, and steps down by each room's
		// height.
		float top = Height / 2f;
		foreach (int i in roomOrder)
		{
			// Indexes in roomOrder past the built rooms are skipped.
			if (i >= rooms.Length) continue;
			RDRoom room = rooms[i];
			float height = roomHeights[i] * Height;
			// A room with no height is deactivated.
			room.renderQuad.SetActive(height > 0f);
			Transform quad = room.renderQuad.transform;
			// Heights 0.5 and 0.5 put the first quad's centre at 49.5 and the second at −49.5,
			// each 99 pixels tall.
			quad.localPosition = quad.localPosition.WithY(top - height / 2f);
			quad.localScale = quad.localScale.WithY(height);
			room.FitContent();
			top -= height;
		}
	}

	/// <summary>
	/// Uses the stored duration, 0.5 s unless it has been changed.
	/// </summary>
	public void ShowRooms(string order, float[] heights = null, Ease ease = Ease.InOutSine) => ShowRooms(order, roomsAnimationDuration, heights, ease);

	// ---- Texts and particles ----

	// Texts on screen, one after the other, each from a beat (in crotchets from now) for `duration` seconds (0: until cleared).
	public void FlashTextUI(string text, float beat, float duration, int fontSize = 32, bool overwrite = false)
	{
		// Overwrite clears shown and pending texts first.
		if (overwrite) KillFlashTextUIAnimations();
		// The delay is beat × conductor.crotchet seconds, on scaled time.
		Tween show = DOVirtual.DelayedCall(beat * conductor.crotchet, () =>
		{
			flashTexts.Add(text);
			ShowFlashTexts(fontSize);
			// The hide is tracked too, and List.Remove takes out the first equal text.
			if (duration > 0f) flashTextTweens.Add(DOVirtual.DelayedCall(duration, () => { flashTexts.Remove(text); ShowFlashTexts(fontSize); }, false));
		}, false);
		flashTextTweens.Add(show);
	}

	public void FlashTextUIInstant(string text, int fontSize = 32)
	{
		// Cancels everything pending; the text stays until it is cleared.
		KillFlashTextUIAnimations();
		flashTexts.Add(text);
		ShowFlashTexts(fontSize);
	}

	public void KillFlashTextUIAnimations()
	{
		foreach (Tween t in flashTextTweens) t.Kill();
		flashTextTweens.Clear();
		flashTexts.Clear();
		if (_flashText != null) _flashText.text = "";
	}

	void ShowFlashTexts(int fontSize)
	{
		// string.Concat joins the texts with nothing between them.
		flashText.text = string.Concat(flashTexts);
		flashText.fontSize = fontSize;
	}

	// Big text shown through a mask over the screen ("[blank]" clears it), for `duration` seconds when given, fading out over them with fadeOut.
	public void ShowMaskedText(string text, int size = 40, float duration = 0f, bool fadeOut = false)
	{
		TextMesh display = maskedText;
		// Killing first stops an earlier fade or clear from acting on the new text.
		maskedTextTween?.Kill();
		display.text = text == "[blank]" ? "" : text;
		display.fontSize = size;
		// Alpha goes back to 1 in case an earlier fade left it lower.
		display.color = display.color.WithAlpha(1f);
		// With no duration the text stays until it is replaced.
		if (duration <= 0f) return;
		// A fade keeps the text but takes its alpha to 0; otherwise the text is emptied when the
		// duration ends.
		maskedTextTween = fadeOut
			? DOTween.To(() => display.color.a, a => display.color = display.color.WithAlpha(a), 0f, duration)
			: DOVirtual.DelayedCall(duration, () => display.text = "", false);
	}

	// Words crossing the screen in `scrollySpeed` beats, from a beat of the bar being prepared; hue in degrees (random colours when negative).
	public void AddScrollyText(float beat, string text, float hue = -1f, float scrollySpeed = 4f)
	{
		// The hue wraps, so 450 becomes 0.25, the same as 90; null colour turns on random colours.
		Color? color = hue < 0f ? (Color?)null : Color.HSVToRGB(Mathf.Repeat(hue / 360f, 1f), 0.7f, 1f);
		// Queued on the conductor at the next bar's start plus the beat's time; the height is
		// random within 20 pixels of the edges.
		conductor.executes.Add((conductor.startOfNextBar + conductor.BeatToTime(beat), () =>
			RDScrollyText.Create().Setup(text, UnityEngine.Random.Range(20f, Height - 20f), scrollySpeed, Ease.Linear, 0f, 0f, color == null, color).Run()));
	}

	// Song lyrics from Resources/Lyrics, timed to the song.
	public LyricsGame MakeLyrics(string filename, bool multilineMode, int roomIndex = -1, GameObject parent = null, float offset = 0f)
	{
		// Placed under the given parent, or under topObjects when none is given.
		LyricsGame lyrics = Instantiate(lyricsPrefab, parent != null ? parent.transform : topObjects).GetComponent<LyricsGame>();
		lyrics.Setup(filename, multilineMode, offset);
		if (roomIndex >= 0) lyrics.SetupFollowCam(roomIndex);
		return lyrics;
	}

	// A floating text of a level event, kept by its id; a font other than the default is the vector Latin one (Arial Bold) or the Chinese one.
	public LyricsGame MakeLyrics(string text, TextFont font, Vector2 position, int size, float angle, Color color, int roomIndex, int id, float fadeOutDuration,
		bool hideAbruptly, Color outlineColor, TextAnchor anchor, bool visible, bool tagged)
	{
		LyricsGame lyrics = Instantiate(lyricsPrefab, topObjects).GetComponent<LyricsGame>();
		if (roomIndex >= 0) lyrics.SetupFollowCam(roomIndex);
		lyrics.transform.localPosition = new Vector3(position.x, position.y, lyrics.transform.localPosition.z);
		// The angle is negated, so a positive angle turns clockwise on screen.
		lyrics.transform.localEulerAngles = new Vector3(0f, 0f, -angle);
		lyrics.manualAdvance = true;
		// Tagged texts are kept after they complete.
		lyrics.dontDestroyOnComplete = tagged;
		lyrics.fadeTime = fadeOutDuration;
		lyrics.suddenDisappearance = hideAbruptly;
		lyrics.baseColor = color;
		lyrics.outlineColor = outlineColor;
		lyrics.textDisplay.fontSize = size;
		// Only a non-default font replaces the prefab's own.
		if (font != TextFont.Default) lyrics.textDisplay.font = font == TextFont.Chinese ? RDConstants.data.chineseSimpFontPack.font : RDConstants.data.latinFontPack.vectorFont.font;
		lyrics.textDisplay.alignment = anchor;
		lyrics.textDisplay.color = color;
		lyrics.gameObject.SetActive(visible);
		lyrics.LoadLinesAndTimes(text, null, true);
		allLyrics[id] = lyrics;
		return lyrics;
	}

	public ParticleSystem ShowParticlePreset(string name, float duration = 0f)
	{
		// The first preset with that name is used; with no match, an empty child gets a new
		// ParticleSystem.
		GameObject preset = Array.Find(particlePresets, p => p != null && p.name == name);
		GameObject go = preset != null ? Instantiate(preset, topObjects) : Child(name);
		ParticleSystem ps = go.GetOrAddComponent<ParticleSystem>();
		ps.Play();
		// The null check covers a particle object destroyed before the delay ends.
		if (duration > 0f) DOVirtual.DelayedCall(duration, () => { if (ps != null) ps.Stop(); }, false);
		return ps;
	}

	public RDParticleSystem SpawnParticles(string name, int room = 0, Range? scale = null, Range? angularSpeed = null, float baseSpeed = 50f)
	{
		var go = new GameObject("Particles " + name);
		go.transform.SetParent(BackgroundParent(room), false);
		RDParticleSystem ps = go.AddComponent<RDParticleSystem>();
		ps.particleName = name;
		// The prefab's scale and angular speed stay unless values are given.
		if (scale != null) ps.scale = scale.Value;
		if (angularSpeed != null) ps.angularSpeed = angularSpeed.Value;
		ps.baseSpeed = baseSpeed;
		return ps;
	}

	// A ring and a number (or text) bursting from a beatbox (a pulse, a heal), growing to `scale` and gone in half a second;
	// with verticalStrip a strip of light runs up and down the screen there.
	public void BeatboxPulsed(Vector3 position, int number = 0, string text = "", float scale = 1f, int room = 0, bool verticalStrip = false)
	{
		var pulse = new GameObject("Beatbox Pulse");
		pulse.transform.SetParent(BackgroundParent(room), false);
		// The world position is set after parenting.
		pulse.transform.position = position;
		pulse.transform.localScale = Vector3.zero;
		// Grows from nothing to `scale` in 0.3 s.
		pulse.transform.DOScale(scale, 0.3f).SetEase(Ease.OutExpo);
		// A number of 0 shows the text instead.
		pulse.AddComponent<TextMesh>().text = number != 0 ? number.ToString() : text;
		if (verticalStrip) scrQuad.Create("Vertical Strip", pulse.transform, Color.white.WithAlpha(0.5f)).transform.localScale = new Vector3(0.05f, 1f, 1f);
		Destroy(pulse, 0.5f);
	}

	// The bass-drop burst of a room: a strong shake and flash, the drum's base effect, a red ring and particles that run for
	// particleRuntimeDurationSeconds.
	public void BassDropNew(int reactorId = -1, float strength = 1f, float redOutterLineWidthMultiplier = 0.35f, float drumBaseEffectScaleMultiplier = 0.5f, int particleRuntimeDurationSeconds = 14)
	{
		// Strength 1 gives 20 jitters of 4 pixels and 0.5 gives 10 of 2; the amount never goes
		// below 1.
		ShakeCam(Mathf.RoundToInt(20 * strength), Mathf.Max(1, Mathf.RoundToInt(4 * strength)), reactorId);
		// This alpha is scaled again by flashIntensity inside Flash.
		Flash(reactorId, 0.5f, 0.5f * strength);
		var burst = new GameObject("Bass Drop");
		burst.transform.SetParent(BackgroundParent(reactorId), false);
		// Centred at (176, 99) in the room's parent.
		CenterThis(burst.transform);
		var drum = new GameObject("Drum");
		drum.transform.SetParent(burst.transform, false);
		drum.transform.localScale = Vector3.one * (drumBaseEffectScaleMultiplier * strength);
		var ring = new GameObject("Red Ring").AddComponent<MeshRenderer>();
		ring.transform.SetParent(burst.transform, false);
		ring.material = new Material(Shader.Find("RD/Ring"));
		ring.material.color = Color.red;
		ring.material.SetFloat("_LineWidth", redOutterLineWidthMultiplier * strength);
		burst.AddComponent<ParticleSystem>().Play();
		// The whole burst, ring and particles included, is destroyed after the given seconds.
		Destroy(burst, particleRuntimeDurationSeconds);
	}

	public void PlayBassDropEffect() => BassDropNew();

	// ---- Spotlight ----

	public void SetSpotlightParent(Transform parent)
	{
		spotlightParent = parent;
		// Reparenting takes effect at once.
		PlaceSpotlight();
	}

	public void SetSpotlightY(float y)
	{
		spotlightY = y;
		PlaceSpotlight();
	}

	// The spotlight closing from the whole screen onto x, with its sound in the group.
	public void SpotlightFocusFromCenter(float x, float alpha = 0.5f, bool tweenEnter = true, AudioMixerGroup group = null, float speed = 1f)
	{
		spotlightX = x;
		spotlightAlpha = alpha;
		PlaySound(SpotlightInSound, 1f, group);
		// With tweenEnter the veil closes from open over 0.5 / speed seconds (speed 2 gives 0.25
		// s); without it, it is closed at once.
		TweenSpotlight(tweenEnter ? 1f : 0f, 0f, 0.5f / Mathf.Max(0.01f, speed));
	}

	// Followed every frame by a menu: the sound plays only as the spotlight starts closing from all the way open.
	public void SpotlightFocusIn(float x, bool instant = false, bool bright = false, bool keepOpening = false, float speed = 1f, float alpha = 0.5f, AudioMixerGroup group = null)
	{
		spotlightX = x;
		spotlightAlpha = bright ? 0f : alpha;
		// The sound plays only when the veil starts fully open; keepOpening just moves the hole to
		// x.
		if (!keepOpening && spotlightOpening >= 1f) PlaySound(SpotlightInSound, 1f, group);
		if (!keepOpening) TweenSpotlight(spotlightOpening, 0f, instant ? 0f : 0.5f / Mathf.Max(0.01f, speed));
		else PlaceSpotlight();
	}

	public void SpotlightOpenAllTheWay(float duration, bool playSound = true, AudioMixerGroup group = null)
	{
		if (playSound) PlaySound(SpotlightOutSound, 1f, group);
		// Opens from wherever the opening is now.
		TweenSpotlight(spotlightOpening, 1f, duration);
	}

	public void SpotlightInstantOff(bool hide = true, bool keepPosition = false, bool keepAlpha = false)
	{
		spotlightTween?.Kill();
		// Hiding sets the opening to 1, which deactivates the veil.
		spotlightOpening = hide ? 1f : spotlightOpening;
		if (!keepPosition) spotlightX = Width / 2f;
		if (!keepAlpha) spotlightAlpha = 0f;
		PlaceSpotlight();
	}

	const string SpotlightInSound = "sndLightsExit", SpotlightOutSound = "sndLightsEnter";

	void TweenSpotlight(float from, float to, float duration)
	{
		spotlightTween?.Kill();
		// The start value is applied at once so that the veil shows before the tween's first
		// update; duration 0 jumps straight to the target.
		spotlightOpening = duration <= 0f ? to : from;
		PlaceSpotlight();
		// Each step writes the opening and places the veil again.
		if (duration > 0f) spotlightTween = DOVirtual.Float(from, to, duration, v => { spotlightOpening = v; PlaceSpotlight(); });
	}

	// The veil is there while the spotlight is not all the way open; its hole shrinks from twice the screen's width to 40 pixels.
	void PlaceSpotlight()
	{
		Transform veil = spotlight.transform;
		// Parented on every call, so a parent set with SetSpotlightParent takes effect.
		veil.SetParent(spotlightParent != null ? spotlightParent : transform, false);
		veil.gameObject.SetActive(spotlightOpening < 1f);
		veil.localPosition = new Vector3(spotlightX, spotlightY, veil.localPosition.z);
		// The hole is Lerp(40, 704, opening) pixels, e.g. 372 at an opening of 0.5.
		veil.localScale = Vector3.one * Mathf.Lerp(40f, Width * 2f, spotlightOpening);
		spotlight.alpha = spotlightAlpha;
	}
}
