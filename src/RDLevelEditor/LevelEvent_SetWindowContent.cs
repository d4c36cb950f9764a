/*
 * Level event that, on its bar, points a window at a room or at the on-top layer, then tweens that
 * window's camera position, angle and zoom. Each nullable field is opt-in: null leaves that part
 * untouched. The EnableIf methods named in the attributes use the same null checks to report when
 * the room and duration inputs apply. The target window is the event's y value. Run does nothing
 * if the game has no window choreographer; otherwise it schedules the work with RunOnBeat.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using RDTools;
using UnityEngine.UI;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
	public class LevelEvent_SetWindowContent : LevelEvent_Base
	{
		[JsonProperty("", "", null, "", false, true, null, null)]
		public WindowContentMode? contentMode { get; set; } = WindowContentMode.OnTop;

		[JsonProperty("", "", null, "", false, true, "EnableIfRoom", null)]
		[Dropdown(null, false)]
		public int roomIndex { get; set; }

		[JsonProperty("", "", "editor.MoveCamera.cameraPosition", "", false, true, null, null)]
		[PositionPicker(true, true, null, false), Float2Info(-1000f, -1000f, 1000f, 1000f), Off]
		public Float2? position { get; set; } = new Float2(50f, 50f);

		[JsonProperty("", "", "editor.MoveCamera.zoom", "", false, true, null, null)]
		[InputField("%", InputField.LineType.SingleLine, 40, 14, false, false), IntInfo(1, 9999), Off]
		public int? zoom { get; set; } = 100;

		[JsonProperty("", "", "editor.MoveCamera.angle", "", false, true, null, null)]
		[InputField("°", InputField.LineType.SingleLine, 40, 14, false, false), FloatInfo(-9999f, 9999f), Off]
		public float? angle { get; set; } = 0;

		[JsonProperty("", "", null, "", false, true, "EnableDurationIf", null)]
		[InputField("beats", InputField.LineType.SingleLine, 40, 14, false, false)]
		public float duration { get; set; } = 1f;

		[JsonProperty("", "", null, "", false, true, "EnableDurationIf", null)]
		public DG.Tweening.Ease ease { get; set; }

		public int window => y;

		public bool EnableIfRoom() => contentMode != null && contentMode == WindowContentMode.Room;

		public bool EnableDurationIf() => position != null || zoom != null || angle != null;

		public override void Run()
		{
			if (game.windowChoreographer == null)
			{
				return;
			}
			RunOnBeat(delegate
			{
				if (contentMode != null)
				{
					// OnTop maps to room index -1, and any other non-null mode passes roomIndex.
					int roomIdx = (contentMode == WindowContentMode.OnTop) ? -1 : roomIndex;
					game.windowChoreographer.SetWindowContentToRoom(window, roomIdx);
				}
				// dancers is indexed directly by window, so y must be a valid dancer index.
				WindowDancer windowDancer = game.windowChoreographer.dancers[window];
				UnityEngine.Material material = windowDancer.window.material;
				// The beat duration is converted to seconds starting from beat - 1. All three
				// camera tweens share the result and the same ease.
				float eventBeatsDuration = conductor.DurationBeatsToTime(beat - 1f, duration, false);
				if (position != null)
				{
					Float2 pos = position.Value;
					windowDancer.SetCamPosition(pos, eventBeatsDuration, ease);
				}
				if (angle != null)
				{
					float rot = angle.Value;
					windowDancer.SetCamAngle(rot, eventBeatsDuration, ease);
				}
				if (zoom != null)
				{
					int zm = zoom.Value;
					windowDancer.SetCamZoom(zm, eventBeatsDuration, ease);
				}
			}, false, null, -1f, false, false, false);
		}

		public override string GetTooltipText()
		{
			List<string> list = new List<string>();
			if (contentMode != null)
			{
				// The room index is shown one-based, so roomIndex 0 displays as 1.
				if (contentMode.Value == WindowContentMode.Room)
				{
					list.Add(RDString.Get("editor.roomIndex").Replace("[index]", (roomIndex + 1).ToString()));
				}
				else if (contentMode.Value == WindowContentMode.OnTop)
				{
					list.Add(RDString.GetEnumValue<WindowContentMode>(contentMode.Value));
				}
			}
			if (position != null && (bool)position.GetValueOrDefault())
			{
				list.Add($"{RDString.Get("editor.MoveCamera.cameraPosition")} {position}");
			}
			if (zoom != null)
			{
				list.Add($"{RDString.Get("editor.MoveCamera.zoom")} {zoom}");
			}
			if (angle != null)
			{
				list.Add($"{RDString.Get("editor.MoveCamera.angle")} {angle}");
			}
			// Each part goes on its own line, and the result is an empty string when no field is
			// set.
			return string.Join('\n', list);
		}
	}
}
