using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

// The state and objects of a room that RDRoom.cs (themes) and the levels use: the room prefab wires the objects;
// the room keeps its own camera picture (renderTexture) shown on renderQuad.
public partial class RDRoom
{
	// Rooms sit this far apart in the world; the hospital ward backdrop scrolls by one room width per index.
	public int RoomsXOffset = 2000;
	public int hospitalRoomOffset = 352;

	public int index;
	public Camera camera;
	public RoomCamera rdCamera;
	public Transform cameraContainer, rowContainer, spriteContainer, backgroundContainerCamera, backgroundContainerWorldspace, renderQuadPivot;
	public GameObject renderQuad, renderTextureQuadPrefab;
	public Material quadMaterial;
	public Renderer quadRenderer;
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
	public List<Background> tblSky = new List<Background>(), tblSkyline = new List<Background>(), tblSkylineBlue = new List<Background>(),
		tblInsomniac = new List<Background>(), tblInsomniacN = new List<Background>(), tblIntimateSimple = new List<Background>(),
		tblMatrix = new List<Background>(), tblNeonMuseum = new List<Background>(), tblPoliticiansRally = new List<Background>(),
		tblBackAlley = new List<Background>(), tblVaporwave = new List<Background>();
	public scrVolumeTracker volTrackerMatrix;

	public RDTheme currentTheme;
	public readonly Dictionary<RDTheme, float> defaultPositions = new Dictionary<RDTheme, float>();
	public float scrolledPosition;
	public Tween scrollTween;
	public List<RDThemeFX> preloadedVFX = new List<RDThemeFX>();
	private readonly HashSet<RDThemeFX> activeFX = new HashSet<RDThemeFX>();

	public bool showTextAboveBeatboxes, beatboxVerticalStrip, enableSyncText, wavyRows, followedByWindow;
	public float wavyRowsAmplitude = 1f, wavyRowsFrequency = 1f, rotatingVoxelSpeed = 1f, yOffset;
	public ContentMode contentMode;

	// Room transform set by level events (move, rotate, perspective, fade)
	public bool customTransform, roomMovedByLevelEvent;
	public bool moveRoomPositionXUsed, moveRoomPositionYUsed, moveRoomScaleXUsed, moveRoomScaleYUsed, moveRoomAngleUsed, moveRoomPivotUsed;
	public Vector2 moveRoomPosition, moveRoomScale = Vector2.one;
	public Vector3 moveRoomPivot;
	public float moveRoomAngle;
	public Tween positionTweenX, positionTweenY, scaleTweenX, scaleTweenY, pivotTweenX, pivotTweenY, opacityTween, rotationTween;
	// Corners of the room quad (bottom left, top left, top right, bottom right) in quad units, -0.5..0.5.
	public Vector2[] currentVertexPositions = DefaultCorners();
	public Vector2[] perspectiveRoomCorners = DefaultCorners();
	public bool[] perspectiveRoomCornersUsed = new bool[4];
	public Tween[] vertexTweensX = new Tween[4], vertexTweensY = new Tween[4];

	// Masks
	public Texture2D[] roomMask;
	public bool usingMask, usingChromakey, maskAlphaInverted;
	public int maskSourceRoom = -1;
	public float maskFps;
	public Color chromakeyColor;
	public float chromakeyCutoff, chromakeyFeathering;
	private readonly Dictionary<RDSortingLayer, RDTiledBackground> textureLayers = new Dictionary<RDSortingLayer, RDTiledBackground>();

	// Window dance: the room shows what lies under an OS window ("peek").
	public bool peekWindowMode;
	public int windowPeekIndex;
	public float customPeekScale = 1f;
	private Vector2Int peekCalibration;

	// Vertical extent (world y) of the rows each player plays in this room; the hit strips span it.
	public struct PlayerBounds { public float min, max; }
	public PlayerBounds[] playerBounds = new PlayerBounds[3];

	private bool _kaleidoscopeMode, _kaleidoscopeModeCross, _kaleidoscopeModeEmbers, _rotatingVoxelMode, _spaceMode;
	public bool kaleidoscopeMode { get => _kaleidoscopeMode; set { _kaleidoscopeMode = value; SetActive(kaleidoscope, value); } }
	public bool kaleidoscopeModeCross { get => _kaleidoscopeModeCross; set { _kaleidoscopeModeCross = value; SetActive(mKaleidoscopeCross, value); } }
	public bool kaleidoscopeModeEmbers { get => _kaleidoscopeModeEmbers; set { _kaleidoscopeModeEmbers = value; SetActive(embers, value); } }
	public bool rotatingVoxelMode { get => _rotatingVoxelMode; set { _rotatingVoxelMode = value; SetActive(voxelObj, value); } }
	public bool spaceMode { get => _spaceMode; set { _spaceMode = value; SetActive(spaceBackground, value); } }

	private static Vector2[] DefaultCorners() => new[] { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) };
	private static void SetActive(Component c, bool on) { if (c != null) c.gameObject.SetActive(on); }
	private static void SetActive(GameObject g, bool on) { if (g != null) g.SetActive(on); }

	public RowEntity firstRow => RoomRows().Select(r => r.ent).FirstOrDefault();

	private IEnumerable<Row> RoomRows() =>
		game != null && game.rows != null ? game.rows.Where(r => r != null && r.room == index && r.ent != null) : Enumerable.Empty<Row>();

	public void Setup(int index, bool multiroom)
	{
		this.index = index;
		name = "Room" + index;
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
		DisableThemeGeneralEffects(false);
		HideAllThemeBackgrounds();
	}

	public void AddThemeFX(RDThemeFX fx)
	{
		switch (fx)
		{
			case RDThemeFX.Vignette: case RDThemeFX.VignetteFlicker: SetVignette(true); break;
			case RDThemeFX.WavyRows: wavyRows = true; break;
			case RDThemeFX.NumbersAbovePulses: showTextAboveBeatboxes = true; break;
			case RDThemeFX.RowGlowWhite: SetGlowColor(SpriteMode.Glow, Color.white, 1f); break;
			case RDThemeFX.RowOutline: SetGlowColor(SpriteMode.Outline, Color.black, 1f); break;
			case RDThemeFX.RowSilhouetteGlow: SetGlowColor(SpriteMode.Silhouette, Color.white, 1f); break;
			case RDThemeFX.RowPlain: SetGlowColor(SpriteMode.None, Color.clear, 0f); break;
		}
		activeFX.Add(fx);
	}

	// Load the effects' art ahead of use; that art is not in the project.
	public void PreloadFX() { }
	public void LoadLightStrip() { }

	public void DisableThemeGeneralEffects(bool paintRows)
	{
		activeFX.Clear();
		if (camBloom != null) camBloom.enabled = false;
		if (emberBloom != null) emberBloom.enabled = false;
		SetVignette(false);
		kaleidoscopeMode = kaleidoscopeModeCross = kaleidoscopeModeEmbers = rotatingVoxelMode = spaceMode = false;
		wavyRows = false;
		showTextAboveBeatboxes = false;
		if (paintRows) SetGlowColor(SpriteMode.None, Color.clear, 0f);
	}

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
		scrollTween?.Kill();
		if (activeBackground != null) activeBackground.transform.localPosition = activeBackground.transform.localPosition.WithX(position);
	}

	public void SetGlowColor(SpriteMode mode, Color color, float power)
	{
		if (RDBase.Vfx != null) RDBase.Vfx.SetSpriteMode(mode, color, index, power);
	}

	public void SetVignette(bool on) => SetActive(vignette, on);

	public void SetVignetteAlpha(float alpha)
	{
		if (vignette != null) vignette.color = vignette.color.WithAlpha(alpha);
	}

	public void SetCustomBackgroundDepth(int depth)
	{
		if (backgroundContainerWorldspace != null) backgroundContainerWorldspace.localPosition = backgroundContainerWorldspace.localPosition.WithZ(depth);
	}

	public void SetRowContainerX(float x)
	{
		if (rowContainer != null) rowContainer.LocalMoveX(x);
	}

	// viewHeight: callers pass the room's own height (198, or -1 for it), which moves nothing.
	public void SetRowContainerY(float y, float viewHeight = 198f)
	{
		if (rowContainer != null) rowContainer.localPosition = rowContainer.localPosition.WithY(y);
	}

	// Stacks the room's rows (those not placed by hand) from the top and measures each player's span for the hit strips.
	public void RepositionRowsAndStrips(bool instant = false)
	{
		List<Row> rows = RoomRows().ToList();
		List<Row> stacked = rows.Where(r => !r.ent.customPosition).ToList();
		float spacing = stacked.Count > 0 ? Mathf.Min(30f, 150f / stacked.Count) : 0f;
		float top = 198f / 2f + spacing * (stacked.Count - 1) / 2f;
		for (int i = 0; i < stacked.Count; i++)
			stacked[i].ent.Reposition(Mathf.RoundToInt(top - spacing * i), instant);
		for (int p = 0; p < playerBounds.Length; p++)
		{
			var ys = rows.Where(r => (int)r.GetCurrentPlayer() == p).Select(r => r.ent.transform.position.y).ToList();
			playerBounds[p] = ys.Count == 0 ? default : new PlayerBounds { min = ys.Min(), max = ys.Max() };
		}
	}

	public void Rotate(float angle, float duration, Ease ease)
	{
		if (renderQuadPivot == null) return;
		rotationTween?.Kill();
		rotationTween = renderQuadPivot.DOLocalRotate(new Vector3(0f, 0f, angle), duration).SetEase(ease);
	}

	// Writes the tweened corners into the room quad's mesh.
	public void UpdateVertices()
	{
		MeshFilter filter = renderQuad != null ? renderQuad.GetComponent<MeshFilter>() : null;
		if (filter == null || filter.mesh == null) return;
		filter.mesh.vertices = currentVertexPositions.Select(v => new Vector3(v.x, v.y, 0f)).ToArray();
	}

	public RDTiledBackground GetTextureLayer(RDSortingLayer layer)
	{
		if (textureLayers.TryGetValue(layer, out RDTiledBackground tiled) && tiled != null) return tiled;
		var go = new GameObject(name + " " + layer);
		go.transform.SetParent(layer == RDSortingLayer.Foreground ? cameraContainer ?? transform : backgroundContainerCamera ?? transform, false);
		return textureLayers[layer] = go.AddComponent<RDTiledBackground>();
	}

	public void HideTextureLayer(RDSortingLayer layer)
	{
		if (textureLayers.TryGetValue(layer, out RDTiledBackground tiled) && tiled != null) tiled.gameObject.SetActive(false);
	}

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
		if (quadMaterial != null && rooms != null && sourceRoom >= 0 && sourceRoom < rooms.Length)
			quadMaterial.SetTexture("_MaskTex", rooms[sourceRoom].renderTexture);
	}

	public void SetColorMask(Color color, float cutoff, float feathering)
	{
		chromakeyColor = color;
		chromakeyCutoff = cutoff;
		chromakeyFeathering = feathering;
	}

	public void SetUsingMask(bool on) => usingMask = on;
	public void SetUsingChromakey(bool on) => usingChromakey = on;
	public void SetMaskAlphaMode(bool inverted) => maskAlphaInverted = inverted;

	// Pulse effect above a beatbox; the number shows only where the level asks for text above beatboxes.
	public void BeatboxPulsed(Vector3 position, int number = 0, string text = "", float scale = 1f)
	{
		if (RDBase.Vfx != null) RDBase.Vfx.BeatboxPulsed(position, showTextAboveBeatboxes ? number : 0, text, scale, index);
	}

	// A heart exploded: with the colourful shockwaves effect on, the room shows a pulse there.
	public void MakeShockwave(Vector3 position, RowEntity ent)
	{
		if (activeFX.Contains(RDThemeFX.ColourfulShockwaves) && RDBase.Vfx != null) RDBase.Vfx.BeatboxPulsed(position, 0, "", 2f, index);
	}

	// The window's centre at which the room's picture lines up with the desktop behind it.
	public void ManualCalibratePeek(Vector2Int windowCenter) => peekCalibration = windowCenter;

	public void PeekWindowModeUpdate()
	{
		if (!peekWindowMode || renderQuadPivot == null || game == null || game.windowChoreographer == null) return;
		WindowDancer[] dancers = game.windowChoreographer.dancers;
		if (windowPeekIndex < 0 || windowPeekIndex >= dancers.Length || dancers[windowPeekIndex]?.window == null) return;
		Vector2Int offset = dancers[windowPeekIndex].window.GetCenter() - peekCalibration;
		renderQuadPivot.localPosition = new Vector3(-offset.x * customPeekScale, offset.y * customPeekScale, renderQuadPivot.localPosition.z);
	}
}
