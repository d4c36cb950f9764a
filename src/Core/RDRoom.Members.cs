/*
 * Holds the per-room state of a multi-room scene. Each room sits at its own world offset and
 * renders its camera into its own render texture, which a quad on screen displays. The room also
 * keeps its theme backgrounds, active effects, row layout, masks and window-peek state. Setup must
 * run first: it sets the index and position, finds the camera, creates the texture, points the
 * camera and quad material at it, and clears effects and backgrounds. AddThemeFX records each
 * effect in activeFX, with its object, heartbeat or hit reaction and shader tween kept in side
 * tables. That lets RemoveThemeFX undo one effect and DisableThemeGeneralEffects undo all of them.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;

// The state and objects of a room that RDRoom.cs (themes) and the levels use: the room prefab wires the objects;
// the room keeps its own camera picture (renderTexture) shown on renderQuad.
public partial class RDRoom
{
	// Rooms sit this far apart in the world; the hospital ward backdrop scrolls by one room width per index.
	public int RoomsXOffset = 2000;
	/// <summary>
	/// Matches the 352-pixel base width of the room picture that Setup gives the render texture.
	/// </summary>
	public int hospitalRoomOffset = 352;

	/// <summary>
	/// Set by Setup; picks this room in the Vfx calls, in roomHeights and when filtering rows by
	/// r.room.
	/// </summary>
	public int index;
	/// <summary>
	/// When the prefab leaves this empty, Setup takes the first Camera among the children, inactive
	/// ones included.
	/// </summary>
	public Camera camera;
	public RoomCamera rdCamera;
	public Transform cameraContainer, rowContainer, spriteContainer, backgroundContainerCamera, backgroundContainerWorldspace, renderQuadPivot;
	public GameObject renderQuad, renderTextureQuadPrefab;
	public Material quadMaterial;
	public Renderer quadRenderer;
	/// <summary>
	/// Made by Setup only while null: 352 x 198 times GC.RoomRenderTextureScale, clamped to at
	/// least 1, so a scale of 2 gives 704 x 396. SetRoomMask can use another room's texture as this
	/// room's mask.
	/// </summary>
	public RenderTexture renderTexture;
	public scrPasteToRenderTex renderTexPaster;
	public scrStutter stutter;
	public scrQuad backgroundOverlay;
	public SpriteRenderer vignette;
	public VideoBloom camBloom, emberBloom;
	public RDKaleidoscope kaleidoscope, mKaleidoscopeCross, embers;
	public RDRotatingVoxel voxelObj;
	public RDSpaceBackground spaceBackground;

	// Environments of the themes
	public GameObject samuraiWard, hospitalWard, athleteWard, basement, train, rooftop, coffeeShop, coleWard, boyWard, girlWard,
		garden, proceduralTree, recordsRoom, rollerDisco, airport, abandonedWard, tutorialBg;
	public RDTrain trainComp;
	public RDGarden gardenComp;
	public RDEnvironment currentEnvironment;
	public GameObject activeBackground;
	/// <summary>
	/// HideAllThemeBackgrounds hides every entry of these lists; the Matrix effect also toggles
	/// tblMatrix.
	/// </summary>
	public List<Background> tblSky = new List<Background>(), tblSkyline = new List<Background>(), tblSkylineBlue = new List<Background>(),
		tblInsomniac = new List<Background>(), tblInsomniacN = new List<Background>(), tblIntimateSimple = new List<Background>(),
		tblMatrix = new List<Background>(), tblNeonMuseum = new List<Background>(), tblPoliticiansRally = new List<Background>(),
		tblBackAlley = new List<Background>(), tblVaporwave = new List<Background>();
	public scrVolumeTracker volTrackerMatrix;

	public RDTheme currentTheme;
	public readonly Dictionary<RDTheme, float> defaultPositions = new Dictionary<RDTheme, float>();
	public float scrolledPosition;
	public Tween scrollTween;
	/// <summary>
	/// Read by PreloadFX, which makes objects only for the entries that have one.
	/// </summary>
	public List<RDThemeFX> preloadedVFX = new List<RDThemeFX>();
	/// <summary>
	/// Effects currently on. AddThemeFX adds to it after its switch, so a repeated add can be told
	/// apart and one-time setup is not run twice.
	/// </summary>
	private readonly HashSet<RDThemeFX> activeFX = new HashSet<RDThemeFX>();
	// The objects of the effects that have them (light strip, particle streams), made on load or first use; the actions of those that react to hits.
	private readonly Dictionary<RDThemeFX, GameObject> fxObjects = new Dictionary<RDThemeFX, GameObject>();
	private readonly Dictionary<RDThemeFX, RDExecuteOn> fxReactions = new Dictionary<RDThemeFX, RDExecuteOn>();
	/// <summary>
	/// The looping alpha tween made on the first VignetteFlicker add; RemoveThemeFX and
	/// DisableThemeGeneralEffects kill it.
	/// </summary>
	private Tween vignetteFlicker;

	public bool showTextAboveBeatboxes, beatboxVerticalStrip, enableSyncText, wavyRows, followedByWindow;
	// Wavy rows: each beatbox of the room's classic rows bobs by up to wavyRowsAmplitude x 4 pixels, the wave crossing a row wavyRowsFrequency times.
	public float wavyRowsAmplitude = 1f, wavyRowsFrequency = 1f, rotatingVoxelSpeed = 1f;
	/// <summary>
	/// True if the rows were waved last frame. It lets LateUpdate make one more pass after wavyRows
	/// turns off, putting every beatbox back at y 0, and then stop.
	/// </summary>
	private bool rowsWaved;
	private float _yOffset;
	private ContentMode _contentMode;

	// The room's content moved up or down by a share of its height (the camera moves the other way).
	public float yOffset
	{
		get => _yOffset;
		set
		{
			// Only the change from the previous offset is applied, so repeated sets do not add up.
			// The factor 198 is the room's height in pixels: going from 0 to 0.5 moves the camera
			// down 99 units.
			camera.transform.localPosition += Vector3.down * ((value - _yOffset) * 198f);
			_yOffset = value;
		}
	}

	// How the room's picture fills its place on screen: squeezed into it (ScaleToFill), or at its own scale, cropped to it.
	public ContentMode contentMode
	{
		get => _contentMode;
		set
		{
			// The field is set before FitContent runs because FitContent reads contentMode.
			_contentMode = value;
			FitContent();
		}
	}

	// Room transform set by level events (move, rotate, perspective, fade)
	public bool customTransform, roomMovedByLevelEvent;
	public bool moveRoomPositionXUsed, moveRoomPositionYUsed, moveRoomScaleXUsed, moveRoomScaleYUsed, moveRoomAngleUsed, moveRoomPivotUsed;
	public Vector2 moveRoomPosition, moveRoomScale = Vector2.one;
	public Vector3 moveRoomPivot;
	public float moveRoomAngle;
	public Tween positionTweenX, positionTweenY, scaleTweenX, scaleTweenY, pivotTweenX, pivotTweenY, opacityTween, rotationTween;
	// Corners of the room quad (bottom left, top left, top right, bottom right) in quad units, -0.5..0.5.
	public Vector2[] currentVertexPositions = DefaultCorners();
	/// <summary>
	/// DefaultCorners builds a new array on every call, so the two corner arrays never share
	/// storage.
	/// </summary>
	public Vector2[] perspectiveRoomCorners = DefaultCorners();
	/// <summary>
	/// Runs parallel to perspectiveRoomCorners: one flag per corner, in the same order.
	/// </summary>
	public bool[] perspectiveRoomCornersUsed = new bool[4];
	public Tween[] vertexTweensX = new Tween[4], vertexTweensY = new Tween[4];

	// Masks
	public Texture2D[] roomMask;
	/// <summary>
	/// -1 means no room is the mask source. ShowMasks resets it to -1 and SetRoomMask sets it.
	/// </summary>
	public int maskSourceRoom = -1;
	public float maskFps;
	/// <summary>
	/// One tiled background per sorting layer, made on first request by GetTextureLayer.
	/// </summary>
	private readonly Dictionary<RDSortingLayer, RDTiledBackground> textureLayers = new Dictionary<RDSortingLayer, RDTiledBackground>();

	// Window dance: the room shows what lies under an OS window ("peek").
	public bool peekWindowMode;
	public int windowPeekIndex;
	public float customPeekScale = 1f;
	/// <summary>
	/// The window centre stored by ManualCalibratePeek; PeekWindowModeUpdate moves the picture by
	/// the window's distance from it.
	/// </summary>
	private Vector2Int peekCalibration;

	// Vertical extent (world y) of the rows each player plays in this room; the hit strips span it.
	public struct PlayerBounds { public float min, max; }
	/// <summary>
	/// Indexed by player number. RepositionRowsAndStrips fills it and leaves default (0, 0) bounds
	/// for a player without rows.
	/// </summary>
	public PlayerBounds[] playerBounds = new PlayerBounds[3];

	private bool _kaleidoscopeMode, _kaleidoscopeModeCross, _kaleidoscopeModeEmbers, _rotatingVoxelMode, _spaceMode;
	/// <summary>
	/// Each mode setter stores its flag, then shows or hides its object; SetActive skips a missing
	/// object.
	/// </summary>
	public bool kaleidoscopeMode { get => _kaleidoscopeMode; set { _kaleidoscopeMode = value; SetActive(kaleidoscope, value); } }
	public bool kaleidoscopeModeCross { get => _kaleidoscopeModeCross; set { _kaleidoscopeModeCross = value; SetActive(mKaleidoscopeCross, value); } }
	public bool kaleidoscopeModeEmbers { get => _kaleidoscopeModeEmbers; set { _kaleidoscopeModeEmbers = value; SetActive(embers, value); } }
	public bool rotatingVoxelMode { get => _rotatingVoxelMode; set { _rotatingVoxelMode = value; SetActive(voxelObj, value); } }
	public bool spaceMode { get => _spaceMode; set { _spaceMode = value; SetActive(spaceBackground, value); } }

	private static Vector2[] DefaultCorners() => new[] { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) };
	/// <summary>
	/// Both overloads do nothing on a null argument; the Component overload switches the
	/// component's GameObject.
	/// </summary>
	private static void SetActive(Component c, bool on) { if (c != null) c.gameObject.SetActive(on); }
	private static void SetActive(GameObject g, bool on) { if (g != null) g.SetActive(on); }

	/// <summary>
	/// The entity of this room's first row, in game.rows order, or null when the room has none.
	/// </summary>
	public RowEntity firstRow => RoomRows().Select(r => r.ent).FirstOrDefault();

	/// <summary>
	/// Rows of this room that have an entity, or nothing when the game or its row list is missing.
	/// The query is lazy, so it reflects the rows at the moment it is enumerated.
	/// </summary>
	private IEnumerable<Row> RoomRows() =>
		game != null && game.rows != null ? game.rows.Where(r => r != null && r.room == index && r.ent != null) : Enumerable.Empty<Row>();

	public void Setup(int index, bool multiroom)
	{
		this.index = index;
		name = "Room" + index;
		// For example, index 3 with the default spacing of 2000 puts the room at x 6000.
		transform.localPosition = new Vector3(RoomsXOffset * index, 0f, 0f);
		if (camera == null) camera = GetComponentInChildren<Camera>(true);
		if (camera != null && rdCamera == null) rdCamera = camera.GetComponent<RoomCamera>();
		if (renderTexture == null)
		{
			int scale = Mathf.Max(1, GC.RoomRenderTextureScale);
			renderTexture = new RenderTexture(352 * scale, 198 * scale, 24, RenderTextureFormat.ARGB32) { name = name + "Texture" };
		}
		if (camera != null) camera.targetTexture = renderTexture;
		if (quadMaterial != null) quadMaterial.mainTexture = renderTexture;
		SetActive(renderQuad, true);
		// Passing false leaves the rows' sprite mode as it is while every effect is cleared.
		DisableThemeGeneralEffects(false);
		HideAllThemeBackgrounds();
	}

	// Turns an effect on with a level event's parameters: intensity in percent, colour (the effect's own when not given), bloom
	// threshold, x/y, and the seconds and ease it takes to get there. Effects the room's picture shader draws are values of the
	// room's material named after them ("_Aberration", with "_AberrationColor" and "_AberrationXY" where they have them).
	public void AddThemeFX(RDThemeFX fx, float intensity = 100f, Color? color = null, float threshold = 0.3f, float x = 0f, float y = 0f,
		float duration = 0f, Ease ease = Ease.Linear)
	{
		// The colour chain picks the given colour, else the effect's default, else white. amount
		// turns percent into a fraction, so 150 gives 1.5, and effects without intensity always
		// get 1.
		RDEditorConstants.VFXInfos.TryGetValue(fx, out RDEditorConstants.VFXInfo info);
		Color tint = color ?? info.defaultColor ?? Color.white;
		float amount = info.hasIntensity ? intensity / 100f : 1f;
		// True only when the effect is not on yet. It guards the one-time work (flicker tween,
		// reactions, stream start) against a repeated add of the same effect.
		bool first = !activeFX.Contains(fx);
		switch (fx)
		{
			case RDThemeFX.Vignette: SetVignette(true); break;
			case RDThemeFX.VignetteFlicker:
				SetVignette(true);
				// Yoyos the vignette alpha between 1 and 0.5 every 0.1 seconds, without end.
				if (first) vignetteFlicker = DOVirtual.Float(1f, 0.5f, 0.1f, SetVignetteAlpha).SetLoops(-1, LoopType.Yoyo);
				break;
			case RDThemeFX.CutsceneMode: RDBase.Vfx.ShowLetterbox(true); break;
			case RDThemeFX.WavyRows:
				wavyRows = true;
				// Intensity 200 gives amplitude 2, so beatboxes bob by up to 8 pixels.
				TweenTo(() => wavyRowsAmplitude, v => wavyRowsAmplitude = v, amount, duration, ease);
				break;
			case RDThemeFX.NumbersAbovePulses: showTextAboveBeatboxes = true; break;
			case RDThemeFX.ColourfulShockwaves: break; // MakeShockwave asks for it
			// The returned handle is kept in fxReactions so that RemoveThemeFX or
			// DisableThemeGeneralEffects can unregister it; a repeated add registers nothing new.
			case RDThemeFX.ShakeOnHeartBeat: if (first) fxReactions.Add(fx, scrExecuteOnEveryHB.Add(() => RDBase.Vfx.ShakeCam(2, 2, index))); break;
			case RDThemeFX.ShakeOnHit: if (first) fxReactions.Add(fx, scrExecuteOnHit.Add(() => RDBase.Vfx.ShakeCam(2, 2, index), HitType.Hit, true)); break;
			case RDThemeFX.BassDropOnHit: if (first) fxReactions.Add(fx, scrExecuteOnHit.Add(() => RDBase.Vfx.BassDropNew(index), HitType.Hit, true)); break;
			case RDThemeFX.SilhouettesOnHBeat:
				if (first) fxReactions.Add(fx, scrExecuteOnEveryHB.Add(() =>
				{
					SetGlowColor(SpriteMode.Silhouette, Color.black, 1f);
					// The silhouette lasts 0.1 seconds on each heartbeat, then the row sprites go
					// back to plain.
					DOVirtual.DelayedCall(0.1f, () => SetGlowColor(SpriteMode.None, Color.clear, 0f), false);
				}));
				break;
			case RDThemeFX.RowGlowWhite: SetGlowColor(SpriteMode.Glow, Color.white, 1f); break;
			case RDThemeFX.RowOutline: SetGlowColor(SpriteMode.Outline, Color.black, 1f); break;
			case RDThemeFX.RowShadow: SetGlowColor(SpriteMode.Glow, Color.black.WithAlpha(0.6f), 1f); break;
			case RDThemeFX.RowAllWhite: case RDThemeFX.RowSilhouetteGlow: SetGlowColor(SpriteMode.Silhouette, Color.white, 1f); break;
			case RDThemeFX.RowPlain: SetGlowColor(SpriteMode.None, Color.clear, 0f); break;
			case RDThemeFX.LightStripVert: FXObject(fx).SetActive(true); break;
			// The pattern guard catches every effect listed in streamFX.
			case RDThemeFX _ when streamFX.Contains(fx):
				GameObject fxObject = FXObject(fx);
				fxObject.SetActive(true);
				RDParticleSystem stream = fxObject.GetComponent<RDParticleSystem>();
				stream.speedMultiplier = amount;
				// the instant ones start with the screen full, the burst is only that
				if (first) stream.StartStream(fx == RDThemeFX.ConfettiBurst ? 0f : -1f, fx == RDThemeFX.FallingPetalsInstant || fx == RDThemeFX.ConfettiBurst ? 20 : 0);
				break;
			case RDThemeFX.Rain:
				// The filter component is added to the camera on first use and reused after that;
				// its Fade goes to amount.
				var rain = CameraEffect<CameraFilterPack_Atmosphere_Rain_Pro>(true);
				TweenTo(() => rain.Fade, v => rain.Fade = v, amount, duration, ease);
				break;
			case RDThemeFX.Embers:
				kaleidoscopeModeEmbers = true;
				emberBloom.enabled = true;
				emberBloom.Tint = tint;
				TweenTo(() => emberBloom.MasterAmount, v => emberBloom.MasterAmount = v, amount, duration, ease);
				break;
			case RDThemeFX.Matrix: foreach (Background bg in tblMatrix) bg.visible = true; break;
			case RDThemeFX.VHS: CameraEffect<CameraFilterPack_TV_VHS>(true); break;
			case RDThemeFX.VHSRewind:
				var rewind = CameraEffect<CameraFilterPack_TV_VHS_Rewind>(true);
				TweenTo(() => rewind.Fade, v => rewind.Fade = v, amount, duration, ease);
				break;
			case RDThemeFX.HueShift:
				var hue = CameraEffect<RDHueShift>(true);
				TweenTo(() => hue.Hue, v => hue.Hue = v, amount, duration, ease);
				break;
			// Depth-only clearing keeps earlier colour in the render texture, so moving content
			// leaves copies behind.
			case RDThemeFX.HallOfMirrors: camera.clearFlags = CameraClearFlags.Depth; break;
			case RDThemeFX.GlitchObstruction: RDBase.Vfx.fxGlitch.visible = true; break;
			case RDThemeFX.Noise: RDBase.Vfx.fxNoise.visible = true; break;
			case RDThemeFX.Blackout: RDBase.Vfx.BlackScreenOn(index); break;
			// Uses the bloom's current kernel size and the event's tint, threshold and amount.
			case RDThemeFX.Bloom: Bloom(tint, threshold, camBloom.KernelSize, amount, duration, ease); break;
			// These presets fix tint, threshold, kernel size and amount; only the duration and
			// ease come from the event.
			case RDThemeFX.OrangeBloom: Bloom(RDUtils.RGBAToColor(0xff6215ffu), 0.4f, 59f, 2.18f, duration, ease); break;
			case RDThemeFX.BlueBloom: Bloom(RDUtils.RGBAToColor(0x2641fbffu), 0.14f, 74.9f, 3.36f, duration, ease); break;
			// Any other effect is a float on the quad material, named after the effect.
			default:
				string property = "_" + fx;
				shaderFX.Add(fx);
				// A running tween for the same effect is killed first, so two tweens never drive
				// the same float.
				if (shaderTweens.TryGetValue(fx, out Tween running)) running?.Kill();
				shaderTweens[fx] = TweenTo(() => quadMaterial.GetFloat(property), v => quadMaterial.SetFloat(property, v), amount, duration, ease);
				if (info.hasColor) quadMaterial.SetColor(property + "Color", tint);
				if (info.hasXY || info.hasXYSpeed) quadMaterial.SetVector(property + "XY", new Vector4(x, y, 0f, 0f));
				break;
		}
		// Added only after the switch, so first, above, saw the state from before this call.
		activeFX.Add(fx);
	}

	/// <summary>
	/// Effects whose material floats were set, so that they can be zeroed on removal.
	/// </summary>
	private readonly HashSet<RDThemeFX> shaderFX = new HashSet<RDThemeFX>();
	private readonly Dictionary<RDThemeFX, Tween> shaderTweens = new Dictionary<RDThemeFX, Tween>();

	// An image effect on the room's camera, turned on or off.
	private T CameraEffect<T>(bool on) where T : Behaviour
	{
		// Reuses the camera's component if present, so repeated calls never stack filters.
		T effect = camera.GetOrAddComponent<T>();
		effect.enabled = on;
		return effect;
	}

	private void Bloom(Color tint, float threshold, float kernelSize, float amount, float duration, Ease ease)
	{
		camBloom.enabled = true;
		camBloom.Tint = tint;
		camBloom.Threshold = threshold;
		camBloom.KernelSize = kernelSize;
		TweenTo(() => camBloom.MasterAmount, v => camBloom.MasterAmount = v, amount, duration, ease);
	}

	/// <summary>
	/// With a duration of 0 or less the value is set at once and null is returned, which is why
	/// stored tweens are killed with ?.
	/// </summary>
	private static Tween TweenTo(System.Func<float> get, System.Action<float> set, float to, float duration, Ease ease)
	{
		if (duration > 0f) return DOTween.To(() => get(), v => set(v), to, duration).SetEase(ease);
		set(to);
		return null;
	}

	// The effect's object in the room, made hidden: the light strip, or a particle stream.
	private GameObject FXObject(RDThemeFX fx)
	{
		// A cached object is reused unless it has been destroyed.
		if (fxObjects.TryGetValue(fx, out GameObject fxObject) && fxObject != null) return fxObject;
		// The light strip is a new empty object named after the room and effect; streams are
		// spawned by Vfx from the effect's name.
		fxObject = fx == RDThemeFX.LightStripVert ? new GameObject(name + " " + fx) : RDBase.Vfx.SpawnParticles(fx.ToString(), index).gameObject;
		// Parented to the room with local values kept, so the object moves with the room; the
		// caller activates it.
		fxObject.transform.SetParent(transform, false);
		fxObject.SetActive(false);
		return fxObjects[fx] = fxObject;
	}

	private static readonly RDThemeFX[] streamFX = { RDThemeFX.FallingPetals, RDThemeFX.FallingPetalsInstant, RDThemeFX.FallingPetalsSnow,
		RDThemeFX.FallingLeaves, RDThemeFX.Snow, RDThemeFX.Blizzard, RDThemeFX.Confetti, RDThemeFX.ConfettiBurst, RDThemeFX.Balloons };

	// Makes the objects of the effects listed in preloadedVFX (those that have one) ahead of use.
	public void PreloadFX()
	{
		foreach (RDThemeFX fx in preloadedVFX)
			if (fx == RDThemeFX.LightStripVert || streamFX.Contains(fx)) FXObject(fx);
	}

	public void LoadLightStrip() => FXObject(RDThemeFX.LightStripVert);

	/// <summary>
	/// Undoes every active effect. paintRows decides whether the rows' sprite mode is reset as
	/// well.
	/// </summary>
	public void DisableThemeGeneralEffects(bool paintRows)
	{
		// Only effects that need their own undo step appear here; shader floats, objects,
		// reactions, blooms and flags are cleared in bulk below.
		foreach (RDThemeFX fx in activeFX)
			switch (fx)
			{
				case RDThemeFX.CutsceneMode: RDBase.Vfx.ShowLetterbox(false); break;
				case RDThemeFX.Rain: CameraEffect<CameraFilterPack_Atmosphere_Rain_Pro>(false); break;
				case RDThemeFX.VHS: CameraEffect<CameraFilterPack_TV_VHS>(false); break;
				case RDThemeFX.VHSRewind: CameraEffect<CameraFilterPack_TV_VHS_Rewind>(false); break;
				case RDThemeFX.HueShift: CameraEffect<RDHueShift>(false); break;
				case RDThemeFX.HallOfMirrors: camera.clearFlags = CameraClearFlags.SolidColor; break;
				case RDThemeFX.Matrix: foreach (Background bg in tblMatrix) bg.visible = false; break;
				case RDThemeFX.GlitchObstruction: RDBase.Vfx.fxGlitch.visible = false; break;
				case RDThemeFX.Noise: RDBase.Vfx.fxNoise.visible = false; break;
				case RDThemeFX.Blackout: RDBase.Vfx.GetRoomOverlay(index).SetColor(Color.clear); break;
			}
		foreach (Tween t in shaderTweens.Values) t?.Kill();
		shaderTweens.Clear();
		foreach (RDThemeFX fx in shaderFX) quadMaterial.SetFloat("_" + fx, 0f);
		shaderFX.Clear();
		// Every object ever made, active or not, is stopped and hidden but stays in fxObjects for
		// reuse.
		foreach (GameObject fxObject in fxObjects.Values)
		{
			if (fxObject == null) continue;
			RDParticleSystem stream = fxObject.GetComponent<RDParticleSystem>();
			if (stream != null) { stream.StopStream(); stream.KillAllParticles(); }
			fxObject.SetActive(false);
		}
		foreach (RDExecuteOn reaction in fxReactions.Values) reaction.Remove();
		fxReactions.Clear();
		vignetteFlicker?.Kill();
		activeFX.Clear();
		if (camBloom != null) camBloom.enabled = false;
		if (emberBloom != null) emberBloom.enabled = false;
		SetVignette(false);
		// Also clears modes that AddThemeFX never turns on except for Embers.
		kaleidoscopeMode = kaleidoscopeModeCross = kaleidoscopeModeEmbers = rotatingVoxelMode = spaceMode = false;
		wavyRows = false;
		showTextAboveBeatboxes = false;
		if (paintRows) SetGlowColor(SpriteMode.None, Color.clear, 0f);
	}

	// Turns one effect off, leaving the room's other effects as they are.
	public void RemoveThemeFX(RDThemeFX fx)
	{
		// Does nothing for an effect that is not on, so one effect is never undone twice.
		if (!activeFX.Remove(fx)) return;
		if (fxReactions.Remove(fx, out RDExecuteOn reaction)) reaction.Remove();
		if (fxObjects.TryGetValue(fx, out GameObject fxObject) && fxObject != null)
		{
			RDParticleSystem stream = fxObject.GetComponent<RDParticleSystem>();
			if (stream != null) { stream.StopStream(); stream.KillAllParticles(); }
			fxObject.SetActive(false);
		}
		switch (fx)
		{
			// Falls through to the Vignette case: the vignette stays visible only while the other
			// vignette effect is still on. With both on, removing the flicker keeps the vignette.
			case RDThemeFX.VignetteFlicker: vignetteFlicker?.Kill(); goto case RDThemeFX.Vignette;
			case RDThemeFX.Vignette: SetVignette(activeFX.Contains(RDThemeFX.Vignette) || activeFX.Contains(RDThemeFX.VignetteFlicker)); break;
			case RDThemeFX.CutsceneMode: RDBase.Vfx.ShowLetterbox(false); break;
			case RDThemeFX.WavyRows: wavyRows = false; break;
			case RDThemeFX.NumbersAbovePulses: showTextAboveBeatboxes = false; break;
			case RDThemeFX.RowGlowWhite: case RDThemeFX.RowOutline: case RDThemeFX.RowShadow: case RDThemeFX.RowAllWhite: case RDThemeFX.RowSilhouetteGlow:
				SetGlowColor(SpriteMode.None, Color.clear, 0f);
				break;
			case RDThemeFX.Rain: CameraEffect<CameraFilterPack_Atmosphere_Rain_Pro>(false); break;
			case RDThemeFX.Embers: kaleidoscopeModeEmbers = false; emberBloom.enabled = false; break;
			case RDThemeFX.Matrix: foreach (Background bg in tblMatrix) bg.visible = false; break;
			case RDThemeFX.VHS: CameraEffect<CameraFilterPack_TV_VHS>(false); break;
			case RDThemeFX.VHSRewind: CameraEffect<CameraFilterPack_TV_VHS_Rewind>(false); break;
			case RDThemeFX.HueShift: CameraEffect<RDHueShift>(false); break;
			case RDThemeFX.HallOfMirrors: camera.clearFlags = CameraClearFlags.SolidColor; break;
			case RDThemeFX.GlitchObstruction: RDBase.Vfx.fxGlitch.visible = false; break;
			case RDThemeFX.Noise: RDBase.Vfx.fxNoise.visible = false; break;
			case RDThemeFX.Blackout: RDBase.Vfx.GetRoomOverlay(index).SetColor(Color.clear); break;
			case RDThemeFX.Bloom: case RDThemeFX.OrangeBloom: case RDThemeFX.BlueBloom: camBloom.enabled = false; break;
			// Effects whose undo is their object, such as streams or the light strip, were handled
			// above and find nothing in these tables.
			default:
				if (shaderTweens.Remove(fx, out Tween tween)) tween?.Kill();
				if (shaderFX.Remove(fx)) quadMaterial.SetFloat("_" + fx, 0f);
				break;
		}
	}

	/// <summary>
	/// Hides every environment object and every background list, skipping null entries, and forgets
	/// the active background and environment.
	/// </summary>
	public void HideAllThemeBackgrounds()
	{
		foreach (GameObject g in new[] { samuraiWard, hospitalWard, athleteWard, basement, train, rooftop, coffeeShop, coleWard, boyWard,
			girlWard, garden, proceduralTree, recordsRoom, rollerDisco, airport, abandonedWard, tutorialBg })
			SetActive(g, false);
		foreach (List<Background> list in new[] { tblSky, tblSkyline, tblSkylineBlue, tblInsomniac, tblInsomniacN, tblIntimateSimple,
			tblMatrix, tblNeonMuseum, tblPoliticiansRally, tblBackAlley, tblVaporwave })
			foreach (Background bg in list) if (bg != null) bg.visible = false;
		activeBackground = null;
		currentEnvironment = null;
	}

	// Moves the active backdrop back to where its theme placed it.
	public void ResetScroll(float position)
	{
		// The running scroll tween is killed first so that it cannot move the backdrop again after
		// the reset.
		scrollTween?.Kill();
		if (activeBackground != null) activeBackground.transform.localPosition = activeBackground.transform.localPosition.WithX(position);
	}

	public void SetGlowColor(SpriteMode mode, Color color, float power)
	{
		// Does nothing while no Vfx instance exists.
		if (RDBase.Vfx != null) RDBase.Vfx.SetSpriteMode(mode, color, index, power);
	}

	public void SetVignette(bool on) => SetActive(vignette, on);

	public void SetVignetteAlpha(float alpha)
	{
		if (vignette != null) vignette.color = vignette.color.WithAlpha(alpha);
	}

	public void SetCustomBackgroundDepth(int depth)
	{
		// The depth becomes the z of the world-space background container.
		if (backgroundContainerWorldspace != null) backgroundContainerWorldspace.localPosition = backgroundContainerWorldspace.localPosition.WithZ(depth);
	}

	public void SetRowContainerX(float x)
	{
		if (rowContainer != null) rowContainer.LocalMoveX(x);
	}

	// viewHeight: height of the picture the rows are laid out in (-1: the room's own 198 pixels); the rows keep their distance from its top.
	public void SetRowContainerY(float y, float viewHeight = 198f)
	{
		if (viewHeight < 0f) viewHeight = 198f;
		// For example, a viewHeight of 300 adds 51 to y.
		if (rowContainer != null) rowContainer.localPosition = rowContainer.localPosition.WithY(y + (viewHeight - 198f) / 2f);
	}

	// The room's camera sees the part of the room its place on screen has room for, unless the picture is squeezed into it.
	public void FitContent()
	{
		// ScaleToFill keeps a y scale of 1; otherwise the camera takes this room's height from
		// Vfx.roomHeights.
		if (rdCamera != null) rdCamera.customScale.y = contentMode == ContentMode.ScaleToFill ? 1f : RDBase.Vfx.roomHeights[index];
	}

	private void LateUpdate()
	{
		// Skips the work when rows are neither waving nor in need of a final reset.
		if (!wavyRows && !rowsWaved) return;
		rowsWaved = wavyRows;
		foreach (Row row in RoomRows())
		{
			if (row.rowType != RowType.Classic) continue;
			foreach (scrBeatbox box in row.ent.classicRowController.beatboxes)
			{
				// Phase comes from the box's x across the 352-pixel width and from time, one cycle
				// per second. With frequency 1, a box at x 176 runs half a cycle ahead of one at
				// 0.
				float phase = 2f * Mathf.PI * (wavyRowsFrequency * box.transform.localPosition.x / 352f - Time.time);
				box.transform.localPosition = box.transform.localPosition.WithY(wavyRows ? 4f * wavyRowsAmplitude * Mathf.Sin(phase) : 0f);
			}
		}
	}

	// Stacks the room's rows (those not placed by hand) from the top and measures each player's span for the hit strips.
	public void RepositionRowsAndStrips(bool instant = false)
	{
		List<Row> rows = RoomRows().ToList();
		List<Row> stacked = rows.Where(r => !r.ent.customPosition).ToList();
		// Spacing is 30 for up to 5 rows, then 150 divided by the count: 6 rows get 25.
		float spacing = stacked.Count > 0 ? Mathf.Min(30f, 150f / stacked.Count) : 0f;
		// The stack is centred on y 99. For example, 3 rows at spacing 30 give top 129 and rows at
		// 129, 99 and 69.
		float top = 198f / 2f + spacing * (stacked.Count - 1) / 2f;
		for (int i = 0; i < stacked.Count; i++)
			stacked[i].ent.Reposition(Mathf.RoundToInt(top - spacing * i), instant);
		for (int p = 0; p < playerBounds.Length; p++)
		{
			// Counts every row of the player, placed by hand or stacked, by its world y.
			var ys = rows.Where(r => (int)r.GetCurrentPlayer() == p).Select(r => r.ent.transform.position.y).ToList();
			playerBounds[p] = ys.Count == 0 ? default : new PlayerBounds { min = ys.Min(), max = ys.Max() };
		}
	}

	public void Rotate(float angle, float duration, Ease ease)
	{
		// Nothing happens without a pivot. The previous rotation tween is killed so that only the
		// latest one runs.
		if (renderQuadPivot == null) return;
		rotationTween?.Kill();
		rotationTween = renderQuadPivot.DOLocalRotate(new Vector3(0f, 0f, angle), duration).SetEase(ease);
	}

	// Writes the tweened corners into the room quad's mesh.
	public void UpdateVertices()
	{
		MeshFilter filter = renderQuad != null ? renderQuad.GetComponent<MeshFilter>() : null;
		// In Unity, filter.mesh gives this quad its own mesh instance, so a shared mesh asset is
		// left unchanged.
		if (filter == null || filter.mesh == null) return;
		// Vertex order follows currentVertexPositions, and the mesh must have as many vertices as
		// there are corners.
		filter.mesh.vertices = currentVertexPositions.Select(v => new Vector3(v.x, v.y, 0f)).ToArray();
	}

	/// <summary>
	/// Made on first request. The foreground layer goes under cameraContainer and the other layers
	/// under backgroundContainerCamera.
	/// </summary>
	public RDTiledBackground GetTextureLayer(RDSortingLayer layer)
	{
		if (textureLayers.TryGetValue(layer, out RDTiledBackground tiled) && tiled != null) return tiled;
		var go = new GameObject(name + " " + layer);
		go.transform.SetParent(layer == RDSortingLayer.Foreground ? cameraContainer ?? transform : backgroundContainerCamera ?? transform, false);
		return textureLayers[layer] = go.AddComponent<RDTiledBackground>();
	}

	public void HideTextureLayer(RDSortingLayer layer)
	{
		// Only hides the layer; GetTextureLayer later returns it as it is.
		if (textureLayers.TryGetValue(layer, out RDTiledBackground tiled) && tiled != null) tiled.gameObject.SetActive(false);
	}

	/// <summary>
	/// The frames of an image mask. Their filter mode is applied, the first frame goes on the
	/// material now, and the room source is cleared. An empty array leaves the material's mask
	/// texture unchanged.
	/// </summary>
	public void ShowMasks(Texture2D[] textures, FilterMode filterMode, float fps)
	{
		foreach (Texture2D t in textures) if (t != null) t.filterMode = filterMode;
		roomMask = textures;
		maskFps = fps;
		maskSourceRoom = -1;
		if (quadMaterial != null && textures.Length > 0) quadMaterial.SetTexture("_MaskTex", textures[0]);
	}

	public void SetRoomMask(int sourceRoom)
	{
		maskSourceRoom = sourceRoom;
		RDRoom[] rooms = game != null ? game.rooms : null;
		// An out-of-range source is still recorded, but the material keeps its current mask
		// texture.
		if (quadMaterial != null && rooms != null && sourceRoom >= 0 && sourceRoom < rooms.Length)
			quadMaterial.SetTexture("_MaskTex", rooms[sourceRoom].renderTexture);
	}

	public void SetColorMask(Color color, float cutoff, float feathering)
	{
		quadMaterial.SetColor("_ChromakeyColor", color);
		quadMaterial.SetFloat("_ChromakeyCutoff", cutoff);
		quadMaterial.SetFloat("_ChromakeyFeathering", feathering);
	}

	public void SetUsingMask(bool on) => quadMaterial.SetFloat("_UseMask", on ? 1f : 0f);
	public void SetUsingChromakey(bool on) => quadMaterial.SetFloat("_UseChromakey", on ? 1f : 0f);
	public void SetMaskAlphaMode(bool inverted) => quadMaterial.SetFloat("_MaskAlphaInverted", inverted ? 1f : 0f);

	// Pulse effect above a beatbox; the number shows only where the level asks for text above beatboxes, the strip where it asks for one.
	public void BeatboxPulsed(Vector3 position, int number = 0, string text = "", float scale = 1f)
	{
		// The number is sent as 0 unless text above beatboxes is on.
		if (RDBase.Vfx != null) RDBase.Vfx.BeatboxPulsed(position, showTextAboveBeatboxes ? number : 0, text, scale, index, beatboxVerticalStrip);
	}

	// A heart exploded: with the colourful shockwaves effect on, the room shows a pulse there.
	public void MakeShockwave(Vector3 position, RowEntity ent)
	{
		// Drawn at scale 2 and without text.
		if (activeFX.Contains(RDThemeFX.ColourfulShockwaves) && RDBase.Vfx != null) RDBase.Vfx.BeatboxPulsed(position, 0, "", 2f, index);
	}

	// The window's centre at which the room's picture lines up with the desktop behind it.
	public void ManualCalibratePeek(Vector2Int windowCenter) => peekCalibration = windowCenter;

	public void PeekWindowModeUpdate()
	{
		if (!peekWindowMode || renderQuadPivot == null || game == null || game.windowChoreographer == null) return;
		WindowDancer[] dancers = game.windowChoreographer.dancers;
		if (windowPeekIndex < 0 || windowPeekIndex >= dancers.Length || dancers[windowPeekIndex]?.window == null) return;
		// For example, a window centre 10 right and 5 off in y from the calibration gives, at
		// scale 1, a pivot at (-10, 5).
		Vector2Int offset = dancers[windowPeekIndex].window.GetCenter() - peekCalibration;
		renderQuadPivot.localPosition = new Vector3(-offset.x * customPeekScale, offset.y * customPeekScale, renderQuadPivot.localPosition.z);
	}
}
