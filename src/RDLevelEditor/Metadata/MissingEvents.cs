/*
 * Four level events that the editor stores and the game runs on their beat: a theme, a visual
 * effect preset, sprite visibility and game speed. Each Run hands its action to RunOnBeat; the
 * room events loop over their rooms and call the matching RDRoom method. SetVFXPreset's
 * Enable...If methods choose which fields the inspector shows for the chosen preset, and its
 * Decode records legacy presets so the inspector can offer them.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace RDLevelEditor
{
	// Shows a theme's backgrounds in the event's rooms.
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRooms, true, true, true, false, -10, false)]
	public class LevelEvent_SetTheme : LevelEvent_Base
	{
		[JsonProperty, Dropdown] public RDTheme preset { get; set; } = RDTheme.None;
		/// <summary>
		/// Null falls back to variant 0 when the event runs.
		/// </summary>
		[JsonProperty, IntInfo(0, 9), Off] public int? variant { get; set; } = 0;

		public override void Run()
		{
			foreach (int room in rooms)
				RunOnBeat(() => game.rooms[room].ShowThemeBackgrounds(preset, variant: variant ?? 0));
		}

		public override string GetTooltipText() => RDString.GetEnumValue(preset);
	}

	// Turns a visual effect preset on or off in the event's rooms.
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRooms, true, true, true, false, -10, false)]
	public class LevelEvent_SetVFXPreset : LevelEvent_Base, IDurationHaver
	{
		[JsonProperty, Dropdown] public RDThemeFX preset { get; set; } = RDThemeFX.None;
		[JsonProperty("", "", null, "", false, true, nameof(EnableEnableIf))] public bool enable { get; set; } = true;
		[JsonProperty("", "", null, "", false, true, nameof(EnableThresholdIf))] public float threshold { get; set; } = 0.3f;
		[JsonProperty("", "", null, "", false, true, nameof(EnableIntensityIf))] public float intensity { get; set; } = 100f;
		[JsonProperty("", "", null, "", false, true, nameof(EnableColorIf))] public ColorOrPalette color { get; set; } = Color.white;
		[JsonProperty("", "", null, "", false, true, nameof(EnableXYIf))] public float floatX { get; set; }
		[JsonProperty("", "", null, "", false, true, nameof(EnableXYIf))] public float floatY { get; set; }
		[JsonProperty("", "", null, "", false, true, nameof(EnableEaseIf))] public Ease ease { get; set; } = Ease.Linear;
		[JsonProperty("", "", null, "", false, true, nameof(EnableEaseIf)), InputField("beats")] public float duration { get; set; }

		/// <summary>
		/// Looked up again on every access, so it follows the current preset.
		/// </summary>
		RDEditorConstants.VFXInfo vfxInfo => RDEditorConstants.VFXInfos.TryGetValue(preset, out var vfx) ? vfx : default;
		/// <summary>
		/// DisableAll hides the toggle, since that preset always disables.
		/// </summary>
		public bool EnableEnableIf() => preset != RDThemeFX.DisableAll;
		public bool EnableThresholdIf() => enable && vfxInfo.hasThreshold;
		public bool EnableIntensityIf() => enable && vfxInfo.hasIntensity;
		public bool EnableColorIf() => enable && vfxInfo.hasColor;
		public bool EnableXYIf() => enable && (vfxInfo.hasXY || vfxInfo.hasXYSpeed);
		public bool EnableEaseIf() => enable && vfxInfo.hasEase;

		public override void Decode(Dictionary<string, object> dict)
		{
			base.Decode(dict);
			// Each legacy preset is listed once. The list is static and outlives the level that
			// filled it.
			if (vfxInfo.legacy && !InspectorPanel_SetVFXPreset.legacyPresetsInLevel.Contains(preset))
				InspectorPanel_SetVFXPreset.legacyPresetsInLevel.Add(preset);
		}

		public override void Run()
		{
			foreach (int room in rooms)
				RunOnBeat(() =>
				{
					// An enabled preset is added, DisableAll clears every effect whatever the
					// toggle says, and a disabled preset is removed alone. The duration in beats
					// becomes seconds counted from the event's beat.
					if (enable && preset != RDThemeFX.DisableAll)
						game.rooms[room].AddThemeFX(preset, intensity, color.ToColor(), threshold, floatX, floatY, conductor.DurationBeatsToTime(beat - 1f, duration), ease);
					else if (preset == RDThemeFX.DisableAll) game.rooms[room].DisableThemeGeneralEffects(false);
					else game.rooms[room].RemoveThemeFX(preset);
				});
		}

		public override string GetTooltipText() => RDString.GetEnumValue(preset) + (enable ? "" : " (off)");
	}

	public class InspectorPanel_SetVFXPreset : InspectorPanel
	{
		// Legacy presets the opened level uses: the preset list offers them only then.
		public static readonly List<RDThemeFX> legacyPresetsInLevel = new List<RDThemeFX>();
	}

	// Shows or hides a sprite.
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, true, -10, false)]
	public class LevelEvent_SetVisible : LevelEvent_Base
	{
		[JsonProperty, ToggleGroup] public bool visible { get; set; } = true;

		public override void Run()
		{
			RunOnBeat(() =>
			{
				// A target with no matching sprite does nothing.
				if (level.sprites.TryGetValue(target, out CustomSprite sprite))
					sprite.renderer.enabled = visible;
			});
		}

		public override string GetTooltipText() => RDString.Get(visible ? "editor.SetVisible.show" : "editor.SetVisible.hide");
	}

	// Changes the speed of the game (1 = normal), over a duration in beats.
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
	public class LevelEvent_SetSpeed : LevelEvent_Base, IDurationHaver
	{
		[JsonProperty, FloatInfo(0.01f, 10f)] public float speed { get; set; } = 1f;
		[JsonProperty, InputField("beats"), FloatInfo(0f, float.PositiveInfinity)] public float duration { get; set; }
		[JsonProperty] public Ease ease { get; set; } = Ease.Linear;

		public override void Run()
		{
			RunOnBeat(() =>
			{
				// Speed is relative to the level's speed: 0.5 with a levelSpeed of 2 gives 1.
				float target = speed * scnGame.levelSpeed;
				float seconds = conductor.DurationBeatsToTime(beat - 1f, duration);
				// A duration of zero seconds sets the speed at once instead of tweening.
				if (seconds <= 0f) RDTime.speed = target;
				else DOTween.To(() => RDTime.speed, value => RDTime.speed = value, target, seconds).SetEase(ease);
			});
		}

		public override string GetTooltipText() => $"x{speed}";
	}
}
