/*
 * Level event that shows one image or an image sequence as the foreground of each of its rooms.
 * Prepare loads every listed image into a texture. Run schedules a call per room that hides the
 * foreground layer when no texture exists, and otherwise shows the textures with the chosen mode,
 * colour, speed, fps, duration, ease and interval. Tiling settings apply only in Tiled mode, where
 * Encode and Decode store speed as scrollX and scrollY.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;
using Newtonsoft.Json;
using RDLevelEditor;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, true, true, true, false, -10, false, null, null, null, null)]
	public class LevelEvent_SetForeground : LevelEvent_Base, IDurationHaver
	{
		[JsonProperty(null, null, null, null, false, true, "EnableIfTiled", null)]
		[ToggleGroup(false, null, null, null, false, 14)]
		public TilingType tilingType { get; set; }

		[JsonProperty(null, null, null, null, false, true, "EnableIfTiled", null)]
		[InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, false)]
		[FloatInfo(0f, float.PositiveInfinity, 0f, 0f, null)]
		public float duration { get; set; }

		/// <summary>
		/// The fps field is enabled only for two or more images.
		/// </summary>
		public bool EnableFpsIf()
		{
			return images.Length > 1;
		}

		public bool EnableIfTiled()
		{
			return contentMode == ContentMode.Tiled;
		}

		public bool EnableIntervalIf()
		{
			return tilingType == TilingType.Pulse;
		}

		public override IEnumerator Prepare()
		{
			if (images.Length != 0)
			{
				textures = new Texture2D[images.Length];
				int num = 0;
				foreach (string path in images)
				{
					textures[num] = RDEditorUtils.LoadLevelTexture(scnGame.levelToLoadSource, path);
					foreach (int num2 in rooms)
					{
						if (num2 != -1)
						{
							_ = game.rooms[num2].GetTextureLayer(RDSortingLayer.Foreground);
						}
					}
					num++;
				}
			}
			prepared = true;
			yield return null;
			yield break;
		}

		public override string Encode()
		{
			string json = base.Encode();
			if (EnableIfTiled())
			{
				// Replacement happens only if the base output matches exactly. For example, speed
				// (2, 3) must appear as , "speed": [2, 3].
				json = json.Replace(string.Format(", \"speed\": [{0}, {1}]", speed.x, speed.y), string.Format(", \"scrollX\": {0}, \"scrollY\": {1}", speed.x, speed.y));
			}
			return json;
		}

		public override void Decode(System.Collections.Generic.Dictionary<string, object> dict)
		{
			// A single image string becomes a one-item list, and an empty string an empty list, so
			// the base decoder can read it into images.
			if (dict.ContainsKey("image") && dict["image"] is string value)
				dict["image"] = value == string.Empty ? new System.Collections.Generic.List<object>() : new System.Collections.Generic.List<object> { value };

			base.Decode(dict);
			// Runs after base.Decode so that contentMode is already decoded when EnableIfTiled is
			// checked; the scroll values then override speed.
			if (dict.ContainsKey("scrollX") && dict.ContainsKey("scrollY") && EnableIfTiled())
			{
				speed = new Float2(float.Parse(dict["scrollX"].ToString()), float.Parse(dict["scrollY"].ToString()));
			}
		}

		public override void Run()
		{
			foreach (int room in rooms)
			{
				// The room is captured per iteration, so each scheduled call targets its own
				// room's layer.
				RunOnBeat(delegate ()
				{
					if (textures == null || textures.Length == 0)
					{
						vfx.GetForegroundTextureLayer(room).gameObject.SetActive(false);
						return;
					}
					// Beat minus one serves both as the start beat and as the origin for
					// converting duration into time; scrolling is on only for the Scroll tiling
					// type.
					vfx.GetForegroundTextureLayer(room).Show(textures, contentMode, FilterMode.Point, color.ToColor(), RDSortingLayer.Foreground, 0, speed.ToVector2(), fps, conductor.DurationBeatsToTime(beat - 1f, duration), ease, tilingType == TilingType.Scroll, false, interval, beat - 1f);
				});
			}
		}

		public override string GetTooltipText()
		{
			if (images == null || images.Length == 0)
			{
				return null;
			}
			// More than four images list the first four and a count. For example, six images end
			// with +2...
			if (images.Length > 4)
			{
				return string.Format("{0},\n+{1}...", string.Join(",\n", images.Take(4)), images.Length - 4);
			}
			return string.Join(",\n", images);
		}

		[JsonProperty("image", "", null, null, false, true, null, null)]
		[Image(true)]
		public string[] images { get; set; } = Array.Empty<string>();

		[JsonProperty(null, null, null, null, false, true, null, null)]
		public ColorOrPalette color { get; set; } = Color.white;

		[JsonProperty(null, null, null, null, false, true, "EnableFpsIf", null)]
		[FloatInfo(0f, float.PositiveInfinity, 0f, 0f, null)]
		public float fps { get; set; } = 30;

		[JsonProperty(null, null, null, null, false, true, null, null)]
		[Dropdown(new string[] { "ScaleToFill", "AspectFit", "AspectFill", "Center", "Tiled" }, false)]
		public ContentMode contentMode { get; set; } = ContentMode.ScaleToFill;

		[JsonProperty(null, null, null, null, false, true, "EnableIfTiled", null)]
		[PositionPicker(false, true, "px", false)]
		public Float2 speed { get; set; } = new(0, 0);

		[JsonProperty(null, null, null, null, false, true, "EnableIntervalIf", null)]
		[InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, false)]
		[FloatInfo(0.01f, float.PositiveInfinity, 0f, 0f, null)]
		public float interval { get; set; } = 1f;

		[JsonProperty(null, null, null, null, false, true, "EnableIfTiled", null)]
		public DG.Tweening.Ease ease { get; set; } = DG.Tweening.Ease.Linear;

		private Texture2D[]? textures = null;
	}
}
