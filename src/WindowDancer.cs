/*
 * Moves and resizes one window every frame according to a dance preset. ChangePreset records where
 * the window is now, stores the new preset info and starts DOTween tweens for position, angle,
 * amplitude and a 0-to-1 transition value. LateUpdate calls UpdatePreset, which computes the
 * preset's target center from elapsed time, blends from the recorded spot while the transition
 * runs and applies the pivot offset. SetWindow then writes the frame to the window. Scale, pivot,
 * time shift and shader camera values are tweened by their own setters, and the pause and
 * visibility handlers decide when the window is shown or reset.
 */
using System;
using UnityEngine;
using RDTools;
using DG.Tweening;

public class WindowDancer : RDClass
{
	/// <summary>
	/// The read-only properties below all read through this object, so the assignment in
	/// ChangePreset swaps every dance parameter at once.
	/// </summary>
	public WindowDancePresetInfo currentPresetInfo = WindowDancePresetInfo.Default();
	public WindowDancePreset preset { get { return currentPresetInfo.preset; } }
	public SamePresetBehavior samePresetBehavior { get { return currentPresetInfo.samePresetBehavior; } }
	public float speed { get { return currentPresetInfo.speed; } }
	public float frequency { get { return currentPresetInfo.frequency; } }
	public float period { get { return currentPresetInfo.period; } }
	public EasingType easeType { get { return currentPresetInfo.easeType; } }
	public Ease subEase { get { return currentPresetInfo.subEase; } }
	public float easeDur { get { return currentPresetInfo.easeDur; } }
	public Ease ease { get { return currentPresetInfo.ease; } }

	public int roomIndex = -1;

	private Vector2 pivot = new Vector2(0.5f, 0.5f);
	/// <summary>
	/// Per-axis weight from 0 to 1 that blends the fixed pivot toward the window's own normalized
	/// screen position in UpdatePreset; zero on both axes means the pivot is a plain fraction of
	/// the window.
	/// </summary>
	private Vector2 pivotEdgeV = Vector2.zero;
	public bool pivotIsInCenterMode { get { return this.pivotEdgeV == Vector2.zero; } }
	/// <summary>
	/// While true, UpdatePreset takes pos, amplitude and angle straight from currentPresetInfo and
	/// blends from cachedWindowCenterPos by transitionV; when false it uses the tweened fields
	/// instead.
	/// </summary>
	private bool presetChanged = true;
	/// <summary>
	/// Time carried over from earlier ChangePreset calls that kept the same preset, so the waveform
	/// phase continues instead of restarting at zero.
	/// </summary>
	private float timeSpentOnCurrentPreset = 0;
	public bool enabled = true;
	private float transitionV = 0;
	public Vector2 position;
	private Tween xPosTween, yPosTween;
	private Tween angleTween;
	private float angle;
	private Tween ampXTween, ampYTween;
	private Vector2 amplitude;
	private Tween xPivotTween, yPivotTween;
	private float edgeAnchorStartScale = 1f, edgeAnchorStartPivot = 0.5f;
	/// <summary>
	/// Effective pivot from the last UpdatePreset; ChangePreset and SetPivot read it so they
	/// continue from where the pivot visibly was.
	/// </summary>
	private Vector2 cachedPivot;
	private Tween xScaleTween, yScaleTween;
	private Tween xCamTween, yCamTween, zoomCamTween, angleCamTween;

	/// <summary>
	/// Shake state: time of the last target pick, the previous target and the next one, all
	/// unit-circle offsets scaled later by amplitude and resolution.
	/// </summary>
	private float lastShakeTime = 0;
	private Vector2 lastShakeOffset;
	private Vector2 currentShakeTarget;

	/// <summary>
	/// Reset by ChangePreset, so this is the time elapsed since the last preset change.
	/// </summary>
	private float timeSinceLastReset { get { return Time.timeSinceLevelLoad - this.timeOfLastReset; } }

	private Tween timeShiftTween;
	private float timeShift = 0f;

    /// <summary>
    /// Passed to RepeatVector in the Wrap preset for the matching axis.
    /// </summary>
    public bool forceNoXWrap;
    public bool forceNoYWrap;

	private Vector2 screenResolution;
	public Vector2Int viewSize;
	private Vector2Int currentWindowCenterPos;
	private Vector2Int cachedWindowCenterPos;
	/// <summary>
	/// position is normalized to the dance resolution, e.g. (0.5, 0.5) * (1920, 1080) gives (960,
	/// 540).
	/// </summary>
	private Vector2 xyScreenCoords
	{
		get { return this.position * this.screenResolution; }
	}
	private float timeOfLastReset = 0;
	public const float MaxWindowScale = 2f;
	public Vector2 windowScale
	{
		get
		{
			// UpdatePreset reads _windowScale directly, so this paused override only affects
			// callers of the property.
			return game.paused && !editorMode && !(this.choreographer is VirtualWindowChoreographer) ? Vector2.one : _windowScale;
		}
		set
		{
			_windowScale = value;
		}
	}
	private Vector2 _windowScale = Vector2.one;

	public Window window;
	public bool paused;
	public bool visible;
	private WindowChoreographer choreographer;

	public WindowDancer(Window window, WindowChoreographer choreographer)
	{
		this.window = window;
		this.choreographer = choreographer;
	}

	public void LateUpdate()
	{
		// Cancel clears enabled, which stops all per-frame window updates here.
		if (!this.paused && this.enabled)
		{
			(Vector2Int pos, Vector2Int size) = UpdatePreset();
			SetWindow(pos, size);
		}
	}

	// When the game starts, it switches to a different UI system, so this has to work on both the in game renderer and the main menu UI renderer.
	public void ShowGlitch(bool show)
	{
		if (game.startTheGameCalled)
		{
			Vfx.fxGlitch.visible = show;
		}
		else
		{
			Vfx.uiFxGlitch.SetActive(show);
		}
	}

	public void CheckDefaultValues(bool setup = false)
	{
		// Reinitializes only when the resolution or view size is still unknown, unless setup
		// forces it; with setup the window is reset first so its default center and view size are
		// read from the reset state.
		if ((this.screenResolution.x == 0 || this.screenResolution.y == 0 || this.viewSize == Vector2Int.zero) || setup)
		{
			if (setup)
				window.Reset(choreographer);
			this.screenResolution = (Vector2)choreographer.WindowDanceResolution;
			this.currentWindowCenterPos = window.GetDefaultCenter(choreographer);
			this.viewSize = window.GetViewSize();
			this.cachedWindowCenterPos = currentWindowCenterPos;
			// Normalized start position, e.g. center (960, 540) over resolution (1920, 1080) gives
			// (0.5, 0.5).
			this.position = (Vector2)this.currentWindowCenterPos / this.screenResolution;
			this._windowScale = Vector2.one;
			this.pivot = new Vector2(0.5f, 0.5f);
			this.pivotEdgeV = Vector2.zero;
		}
	}

	public void Cancel()
	{
		this.enabled = false;
		window.Reset(choreographer);
	}

	public void ChangePreset(WindowDancePresetInfo presetInfo, bool usingX = true, bool usingY = true, bool usingAngle = true, bool usingAmpX = true, bool usingAmpY = true)
	{
		// Runs the old preset once so cachedPivot and the shake state are current before the
		// snapshot; its returned frame is discarded.
		UpdatePreset();

		WindowDancePresetInfo cachedParams = new WindowDancePresetInfo();
		// The old values are kept because currentPresetInfo is replaced below and its speed,
		// frequency and angle may be carried over.
		cachedParams.CopyFrom(this.currentPresetInfo);

		// Capture current position before the transition starts.
		currentWindowCenterPos = window.GetCenter();
		cachedWindowCenterPos = currentWindowCenterPos;
		// UpdatePreset adds (0.5 - pivot) * size to the pre-pivot position, so this undoes it;
		// e.g. cachedPivot (1, 0.5) and viewSize (352, 198) add (176, 0), giving the position in
		// the same space the transition blends in.
		Vector2 offsetInPixels = (cachedPivot - new Vector2(0.5f, 0.5f)) * (Vector2)viewSize;
		cachedWindowCenterPos += Vector2Int.RoundToInt(offsetInPixels);
		Vector2 centerPosNormalized = (Vector2)cachedWindowCenterPos / screenResolution;

		// Set up for next UpdatePreset steps.
		this.screenResolution = (Vector2)choreographer.WindowDanceResolution;
		this.viewSize = window.GetViewSize();
		this.currentPresetInfo = presetInfo;
		// Choosing the same preset with Reset behavior still counts as a change and restarts the
		// transition.
		this.presetChanged = this.preset != cachedParams.preset || this.samePresetBehavior == SamePresetBehavior.Reset;

		if (!presetChanged) // If previous and current presets are the same, keep the offsets of all waveforms (and the angle for wrap).
		{
			// The elapsed time is banked before timeOfLastReset is reset below, and the old speed
			// and frequency are kept because the phase is time multiplied by them, so new values
			// with the banked time would make the wave jump.
			this.timeSpentOnCurrentPreset += this.timeSinceLastReset;
			this.currentPresetInfo.speed = cachedParams.speed;
			this.currentPresetInfo.frequency = cachedParams.frequency;
			if (this.preset == WindowDancePreset.Wrap)
				this.currentPresetInfo.angle = cachedParams.angle;
		}
		else
		{
			this.timeSpentOnCurrentPreset = 0;
			// Axes that are not tweened keep the window's current normalized center as the dance
			// origin.
			if (!usingX)
			{
				this.currentPresetInfo.pos.x = centerPosNormalized.x; // Ease() isn't called here in this function, so ease won't be overridden.
			}
			if (!usingY)
			{
				this.currentPresetInfo.pos.y = centerPosNormalized.y;
			}
			cachedParams.amplitude = Vector2.zero;
			if (this.preset == WindowDancePreset.ShakePer)
			{
				this.lastShakeTime = 0;
				this.lastShakeOffset = Vector2.zero;
				// Picks the first target so the shake restarts from offset zero.
				this.currentShakeTarget = UnityEngine.Random.insideUnitCircle;
			}
			else if (this.preset == WindowDancePreset.Move)
			{
				// Starting the position tweens from the current center makes the Move preset glide
				// from where the window is.
				this.position = centerPosNormalized;
			}
		}

		this.timeOfLastReset = Time.timeSinceLevelLoad;

		// Do the pos/angle/amp transition.
		if (presetChanged)
		{
			// All channel tweens are stopped so none of them keeps writing after a change,
			// including channels not restarted below.
			this.xPosTween?.Kill();
			this.yPosTween?.Kill();
			this.angleTween?.Kill();
			this.ampXTween?.Kill();
			this.ampYTween?.Kill();

			transitionV = 0;
			// transitionV drives the blend in UpdatePreset from cachedWindowCenterPos to the new
			// preset's target.
			DOTween.To(() => transitionV, x => transitionV = x, 1f, easeDur)
			.SetEase(ease).Done(); // Seems like if an ease is applied without doing this, the animation would invert itself when the duration is billions of beats and it's not precise enough.
		}
		// The channel tweens matter when presetChanged is false, letting a repeated preset ease
		// its position, angle and amplitude, and for Move, which always reads position.
		if (usingX)
		{
			this.xPosTween?.Kill();
			xPosTween = DOTween.To(() => position.x, x => position.x = x, presetInfo.pos.x, easeDur)
			.SetEase(ease).Done();
		}
		if (usingY)
		{
			this.yPosTween?.Kill();
			yPosTween = DOTween.To(() => position.y, y => position.y = y, presetInfo.pos.y, easeDur)
			.SetEase(ease).Done();
		}
		if (usingAngle)
		{
			this.angleTween?.Kill();
			angleTween = DOTween.To(() => angle, a => angle = a, presetInfo.angle, easeDur)
			.SetEase(ease).Done();
		}
		if (usingAmpX)
		{
			this.ampXTween?.Kill();
			ampXTween = DOTween.To(() => amplitude.x, a => amplitude.x = a, presetInfo.amplitude.x, easeDur)
			.SetEase(ease).Done();
		}
		if (usingAmpY)
		{
			this.ampYTween?.Kill();
			ampYTween = DOTween.To(() => amplitude.y, a => amplitude.y = a, presetInfo.amplitude.y, easeDur)
			.SetEase(ease).Done();
		}
	}

	public void SetScale(Float2 scale, float easeDur, Ease ease, PivotAnchorType anchorType = PivotAnchorType.None)
	{
		if (scale.xUsed)
		{
			this.xScaleTween?.Kill();
			xScaleTween = DOTween.To(() => _windowScale.x, x => _windowScale.x = x, scale.x, easeDur).SetEase(ease);
			// With an edge anchor the pivot is recomputed on every scale update so the chosen edge
			// keeps its pixel position.
			if (anchorType == PivotAnchorType.LeftEdge || anchorType == PivotAnchorType.RightEdge)
			{
				// The pivot tween is stopped and the edge weight zeroed so neither overwrites the
				// pivot this tween controls.
				xPivotTween?.Kill();
				this.pivotEdgeV.x = 0f;
				edgeAnchorStartScale = _windowScale.x;
				edgeAnchorStartPivot = pivot.x;
				xScaleTween.OnUpdate(() =>
				{
					float anchorOffset = anchorType == PivotAnchorType.RightEdge ? (1f - edgeAnchorStartPivot) : -edgeAnchorStartPivot;
					// E.g. RightEdge from pivot 0.5 and scale 1 to scale 2: offset 0.5, change (2
					// - 1) * 0.5 = 0.5, pivot 0.5 + 0.5 / 2 = 0.75, and the right edge stays at
					// base + (1 - 0.75) * 2W = base + 0.5W.
					float widthChange = (_windowScale.x - edgeAnchorStartScale) * anchorOffset;
					pivot.x = edgeAnchorStartPivot + widthChange / _windowScale.x;
				});
			}
			xScaleTween.Done();
		}
		if (scale.yUsed)
		{
			this.yScaleTween?.Kill();
			yScaleTween = DOTween.To(() => _windowScale.y, y => _windowScale.y = y, scale.y, easeDur).SetEase(ease);
			if (anchorType == PivotAnchorType.BottomEdge || anchorType == PivotAnchorType.TopEdge)
			{
				yPivotTween?.Kill();
				this.pivotEdgeV.y = 0f;
				edgeAnchorStartScale = _windowScale.y;
				edgeAnchorStartPivot = pivot.y;
				yScaleTween.OnUpdate(() =>
				{
					float anchorOffset = anchorType == PivotAnchorType.TopEdge ? (1f - edgeAnchorStartPivot) : -edgeAnchorStartPivot;
					float widthChange = (_windowScale.y - edgeAnchorStartScale) * anchorOffset;
					pivot.y = edgeAnchorStartPivot + widthChange / _windowScale.y;
				});
			}
			yScaleTween.Done();
		}
	}

	public void SetPivot(Float2 piv, ReferenceType refX, ReferenceType refY, float easeDur, Ease ease)
	{
		if (piv.xUsed)
		{
			this.xPivotTween?.Kill();
			// Edge reference tweens the blend weight to 1, so the pivot follows the window's
			// normalized position rather than taking piv.x.
			if (refX == ReferenceType.Edge)
				xPivotTween = DOTween.To(() => pivotEdgeV.x, x => pivotEdgeV.x = x, 1f, easeDur).SetEase(ease).Done();
			else
			{
				pivotEdgeV.x = 0f;
				// Starting from the last effective pivot avoids a jump when leaving edge mode.
				pivot.x = cachedPivot.x;
				xPivotTween = DOTween.To(() => pivot.x, x => pivot.x = x, piv.x, easeDur).SetEase(ease).Done();
			}
		}
		if (piv.yUsed)
		{
			this.yPivotTween?.Kill();
			if (refY == ReferenceType.Edge)
				yPivotTween = DOTween.To(() => pivotEdgeV.y, y => pivotEdgeV.y = y, 1f, easeDur).SetEase(ease).Done();
			else
			{
				pivotEdgeV.y = 0f;
				pivot.y = cachedPivot.y;
				yPivotTween = DOTween.To(() => pivot.y, y => pivot.y = y, piv.y, easeDur).SetEase(ease).Done();
			}
		}
	}

	public void SetCamPosition(Float2 position, float easeDur, Ease ease)
	{
		if (position.xUsed)
		{
			this.xCamTween?.Kill();
			// Percent to shader units: 50 gives 0 and 100 gives 0.5.
			float x = position.x / 100f - 0.5f;
			xCamTween = window.material.DOFloat(x, "_PosX", easeDur).SetEase(ease).Done();
		}
		if (position.yUsed)
		{
			this.yCamTween?.Kill();
			float y = position.y / 100f - 0.5f;
			yCamTween = window.material.DOFloat(y, "_PosY", easeDur).SetEase(ease).Done();
		}
	}

	public void SetCamAngle(float angle, float easeDur, Ease ease)
	{
		this.angleCamTween?.Kill();
		// Degrees to radians, e.g. 90 gives PI / 2.
		float angRad = angle * Mathf.PI / 180f;
		angleCamTween = window.material.DOFloat(angRad, "_Angle", easeDur).SetEase(ease).Done();
	}

	public void SetCamZoom(float zoom, float easeDur, Ease ease)
	{
		this.zoomCamTween?.Kill();
		// Percent to a factor: 100 gives 1.
		float scale = zoom / 100f;
		zoomCamTween = window.material.DOFloat(scale, "_Scale", easeDur).SetEase(ease).Done();
	}

	public void SetTimeShift(float shift, float easeDur, Ease ease)
	{
		timeShiftTween?.Kill();
		timeShiftTween = DOTween.To(() => timeShift, t => timeShift = t, shift, easeDur).SetEase(ease).Done();
	}

	private Vector2 GetBaseViewSize()
	{
		int windowScaleForDancing = choreographer.GetWindowScaleForDancing();
		// Using GetViewSize() would return inconsistent values.
		return new Vector2(Mathf.RoundToInt(352 * windowScaleForDancing), Mathf.RoundToInt(198 * windowScaleForDancing));
	}

	public (Vector2Int pos, Vector2Int size) UpdatePreset()
	{
		Vector2 baseWinSize = GetBaseViewSize();
		CheckDefaultValues();
		Vector2 scaledWinSize = baseWinSize * _windowScale;
		// Dance time is time since the last change plus banked time plus the tweened shift.
		float time = this.timeSinceLastReset + this.timeSpentOnCurrentPreset + this.timeShift;
		Vector2 cpos = Vector2.zero;
		// During a change the target values are used as-is because the blend from the old spot
		// happens after the switch.
		Vector2 screenCoords = presetChanged ? currentPresetInfo.pos * screenResolution : xyScreenCoords;
		Vector2 amp = presetChanged ? currentPresetInfo.amplitude : amplitude;
		float ampX = amp.x;
		float ang = presetChanged ? currentPresetInfo.angle : angle;

		switch (this.preset)
		{
			case WindowDancePreset.Move:
				cpos = xyScreenCoords; // So the transition from one preset to this preset can look smooth.
				break;
			case WindowDancePreset.Sway:
				float sway = time * frequency; // Where in the wave we currently are.
				float swayFrac = Mathf.Repeat(sway, 1f); // Fraction of the way through the current wave "set" (Set composed of rightwards-leftwards or leftwards-rightwards for in and out easings, and up-down waves for in-out easings).
				// Odd wave sets run in the other direction; e.g. frequency 0.5 at time 3 gives
				// sway 1.5, fraction 0.5 and an odd set.
				bool everyOtherSway = Mathf.FloorToInt(sway) % 2 != 0;
				// ampX is a fraction of the screen's edge-to-edge length along the sway angle.
				float amplitude = ampX * Diagonal(ang, screenResolution);
				Vector2 swayDir = amplitude * RDUtils.AngleToVec(ang);
				if (easeType == EasingType.Mirror)
				{
					if (everyOtherSway)
					{
						swayFrac = 1 - swayFrac;
					}
					swayDir *= DOVirtual.EasedValue(0f, 1f, swayFrac, subEase);
				}
				else
				{
					// Non-mirror eases from 0 to 1 on even sets and from 1 to 0 on odd sets.
					float swayFracAlways = everyOtherSway ? 1f : 0f;
					swayDir *= DOVirtual.EasedValue(swayFracAlways, 1 - swayFracAlways, swayFrac, subEase);
				}
				cpos = screenCoords + swayDir;
				break;
			case WindowDancePreset.Wrap:
				// Adding the window size to the screen lets the window leave the screen completely
				// before it wraps.
				Vector2 boundarySize = screenResolution + scaledWinSize;
				float distance = Diagonal(ang, boundarySize);
				float windowOffset = Diagonal(ang + Mathf.PI / 2f, boundarySize);
				Vector2 movingMargins = Mathf.Sin(time * 2f * Mathf.PI * frequency) * (ampX / 2f) * windowOffset * RDUtils.AngleToVec(ang + (Mathf.PI / 2f));
				// The half-window shift is added before RepeatVector and removed after it, so the
				// wrap happens on the window's center.
				Vector2 centerOffset = screenCoords + (scaledWinSize / 2f);
				float timeWithSpeed = time * speed;
				// Speed 1 covers one boundary length along the angle per second.
				Vector2 ret = distance * RDUtils.AngleToVec(ang) * timeWithSpeed;
				Vector2 moviment = centerOffset + ret + movingMargins;
				cpos = RDUtils.RepeatVector(moviment, boundarySize, forceNoXWrap, forceNoYWrap) - (scaledWinSize / 2f);
				break;
			case WindowDancePreset.Ellipse:
				// The angle falls by 2 PI per second at speed 1, one turn per second; amp scales
				// each radius as a fraction of the resolution.
				float ellipse = ang - (2 * Mathf.PI) * speed * time;
				cpos = screenCoords + amp * screenResolution * RDUtils.AngleToVec(ellipse);
				break;
			case WindowDancePreset.ShakePer:
				// A new target is picked once a full frequency interval has passed, e.g. frequency
				// 4 picks every 0.25 seconds.
				if ((time - lastShakeTime) * frequency >= 1)
				{
					// Periodically regenerate a new random target.
					lastShakeOffset = currentShakeTarget;
					Vector2 rand = UnityEngine.Random.insideUnitCircle;
					currentShakeTarget = new Vector2(rand.x, rand.y);
					lastShakeTime = time;
				}
				// period sets how quickly the window reaches each target; the floor keeps the
				// division finite at zero.
				float safePeriod = Mathf.Max(this.period, 0.001f);
				float periodFrac = Mathf.Clamp((time - lastShakeTime) / safePeriod, 0, 1);
				float periodFracEased = DOVirtual.EasedValue(0, 1, periodFrac, subEase);
				Vector2 moved = RDUtils.LerpUnclampedVector(lastShakeOffset, currentShakeTarget, periodFracEased);
				moved *= amp * screenResolution;
				cpos = screenCoords + moved;
				break;
		}

		// Do the position transition for all presets except for Move.
		if (presetChanged && this.preset != WindowDancePreset.Move)
		{
			// All presets except Move blend from the snapshot; Move already eases through its
			// position tweens.
			cpos = RDUtils.LerpUnclampedVector((Vector2)cachedWindowCenterPos, cpos, transitionV);
		}

		// Convert final position into normalized.
		Vector2 finalPosition = cpos / screenResolution;

		// Apply pivot with edge anchoring.
		cachedPivot = new Vector2(Mathf.LerpUnclamped(pivot.x, finalPosition.x, pivotEdgeV.x), Mathf.LerpUnclamped(pivot.y, finalPosition.y, pivotEdgeV.y));

		Vector2 offsetPivot = new Vector2(0.5f, 0.5f) - cachedPivot;
		// E.g. pivot (1, 0.5) and size (352, 198) give (-176, 0).
		Vector2 pivotOffset =  offsetPivot * scaledWinSize;
		cpos += pivotOffset;

		return (RDUtils.RoundToInt(cpos), RDUtils.RoundToInt(scaledWinSize));
	}

	private void SetWindow(Vector2Int centerPosition, Vector2Int viewSize)
	{
		this.currentWindowCenterPos = centerPosition;
		// Converts the center to the frame's corner, halving border plus size with integer
		// division.
		Vector2Int framePos = currentWindowCenterPos - (window.GetBorderSize() + viewSize) / 2;

		window.SetFrame(framePos, viewSize);
		this.viewSize = viewSize;
	}

	/// <summary>
	/// Returns the length of the line through the center of a bounds-sized rectangle at the given
	/// angle, edge to edge; e.g. bounds (1920, 1080) gives 1920 at angle 0 and 1080 at PI / 2.
	/// </summary>
	public float Diagonal(float ang, Vector2 bounds)
	{
		float angle = Mathf.Repeat(ang, Mathf.PI);
		float phi = Mathf.Atan2(bounds.y, bounds.x);
		// Angles closer to vertical than the rectangle's diagonal hit the top and bottom edges, so
		// the height is divided by the sine.
		bool isDivBoundsY = Mathf.Abs((Mathf.PI / 2) - angle) < (Mathf.PI / 2) - phi;
		float choosenAngle = isDivBoundsY ? ang : ((Mathf.PI / 2) - ang);
		return Mathf.Abs((isDivBoundsY ? bounds.y : bounds.x) / Mathf.Sin(choosenAngle));
	}

	public void SetVisible(bool visible)
	{
		// The stored flag is what OnPauseChanged restores when the game resumes.
		this.visible = visible;
		window.Show(visible);
	}

	/// <summary>
	/// Virtual choreographers only record the pause; custom windows hide while paused, and others
	/// are shown and reset to their default place.
	/// </summary>
	public void OnPauseChanged(bool paused)
	{
		this.paused = paused;
		if (choreographer is VirtualWindowChoreographer) // Don't show in pause/story mode anyway.
			return;

		if (window is CustomWindow)
		{
			var winVisible = !paused && visible;
			window.Show(winVisible);
		}
		else
		{
			var winVisible = paused || visible; // When paused, dance is disabled but the window stays in the center.
			window.Show(winVisible);
			if (paused)
			{
				window.Reset(choreographer);
			}
		}
	}

	public void OnDestroy()
	{
		// Passes destruction on to the window.
		this.window.OnDestroy();
	}
}
