/*
 * Sets each listed room's background to a solid colour or to image textures. Prepare loads one
 * texture per image when the type is Image. Run schedules, per room, either a colour multiplied by
 * its alpha, a texture layer with the tiling, scroll and pulse settings, or hiding the layer when
 * nothing was loaded. Encode and Decode exchange the speed value for scrollX and scrollY keys in
 * Tiled mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using RDTools;
using UnityEngine;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, randomizable = true, collapsable = true, copyable = true, canBePrepared = false, order = -10)]
	public class LevelEvent_SetBackgroundColor : LevelEvent_Base, IDurationHaver
	{
		[JsonProperty("background")]
		[ToggleGroup(spacing = 14)]
		public BackgroundType backgroundType { get; set; }

		/// <summary>
		/// Decode also accepts a single string here and wraps it into a one-element list.
		/// </summary>
		[JsonProperty("image")]
		[Image(isReadonly = true)]
		[EnableIf("EnableIfImage")]
		public string[] images { get; set; } = Array.Empty<string>();

		[JsonProperty("color")]
		public ColorOrPalette color { get; set; } = Color.white;

		[JsonProperty("filter")]
		[DontShow]
		public TextureFilter filter { get; set; }

		/// <summary>
		/// Enabled only when more than one image is set, since fps times frames for several images.
		/// </summary>
		[JsonProperty("fps")]
		[EnableIf("EnableFpsIf")]
		[FloatInfo(0, float.PositiveInfinity)]
		public float fps { get; set; } = 30;

		[JsonProperty("contentMode")]
		[EnableIf("EnableIfImage")]
		[Dropdown(typeof(ContentMode))]
		public ContentMode contentMode { get; set; } = ContentMode.ScaleToFill;
		
		[JsonProperty("tilingType")]
		[EnableIf("EnableIfTiled")]
		[ToggleGroup(spacing = 14)]
		public TilingType tilingType { get; set; }

		[JsonProperty("speed")]
		[EnableIf("EnableIfTiled")]
		[PositionPicker(false, true, "px")]
		public Float2 speed { get; set; } = new Float2(0, 0);
		
		/// <summary>
		/// Beats between pulses, at least 0.01; it is enabled only for the Pulse tiling type.
		/// </summary>
		[JsonProperty("interval")]
		[EnableIf("EnableIntervalIf")]
		[InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14)]
		[FloatInfo(0.01f, float.PositiveInfinity)]
		public float interval { get; set; } = 1;

		[JsonProperty("duration")]
		[EnableIf("EnableIfTiled")]
		[InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14)]
		[FloatInfo(0, float.PositiveInfinity)]
		public float duration { get; set; }

		[JsonProperty("ease")]
		[EnableIf("EnableIfTiled")]
		public Ease ease { get; set; } = Ease.Linear;
		
		public bool EnableIfImage()
		{
			// Disabled whenever the rooms include 4, even with the Image type.
			return backgroundType == BackgroundType.Image && !rooms.Contains(4);
		}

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

		/// <summary>
		/// Null until Prepare runs with the Image type and at least one image; Run hides the layer
		/// while it is null or empty.
		/// </summary>
		private Texture2D[] textures;

		public override string Encode()
		{
			string json = base.Encode();
			//annoying edge case - tiling properties are outside of Tiled mode but we don't want to write them into the level .rdlevel,
			//so that other Unity versions of RDEE don't read them. So we just fix that right after serialization
			if(EnableIfTiled())
			{
				json = json.Replace($", \"speed\": [{speed.x}, {speed.y}]", $", \"scrollX\": {speed.x}, \"scrollY\": {speed.y}");
			}
			return json;
		}

		public override void Decode(Dictionary<string, object> dict)
		{
			// Wraps a single string image before base.Decode so that the base sees a list.
			if(dict.ContainsKey("image") && dict["image"] is string)
			{
				dict["image"] = new List<object>() { dict["image"] };
			}
			base.Decode(dict);
			//if it wasn't decoded yet, decode the scroll (earlier RDEE)
			if(dict.ContainsKey("scrollX") && dict.ContainsKey("scrollY") && EnableIfTiled())
			{
				speed = new Float2(float.Parse(dict["scrollX"].ToString()), float.Parse(dict["scrollY"].ToString()));
			}
		}

		public override IEnumerator Prepare()
		{
			if(backgroundType == BackgroundType.Image && images.Length > 0)
			{
				textures = new Texture2D[images.Length];
				int i = 0;
				foreach(var image in images)
				{
					textures[i] = RDEditorUtils.LoadLevelTexture(scnGame.levelToLoadSource, image);
					// Fetches each room's background layer during loading; the result is not kept,
					// and Run fetches it again.
					foreach(var room in rooms)
					{
						game.rooms[room].GetTextureLayer(RDSortingLayer.Background);
					}
					i++;
				}
			}
			prepared = true;
			yield return null;
		}

		public override void Run()
		{
			foreach(var room in rooms)
			{
				RunOnBeat(() =>
				{
					if(backgroundType == BackgroundType.Color)
					{
						Color tmpc = color.ToColor();
						// Multiplies the colour by its alpha; for example, (1, 0.5, 0, 0.5)
						// becomes (0.5, 0.25, 0, 0.5).
						tmpc.r *= tmpc.a;
						tmpc.g *= tmpc.a;
						tmpc.b *= tmpc.a;
						vfx.BgColor(tmpc, room);
					}
					else
					{
						if(textures != null && textures.Length > 0)
						{
							RDTiledBackground textureLayer = game.rooms[room].GetTextureLayer(RDSortingLayer.Background);
							// Point filtering stays Point and every other filter becomes Bilinear.
							FilterMode fm = ( filter == TextureFilter.Point ? FilterMode.Point: FilterMode.Bilinear );
							Color actualColor = color.ToColor();
							// when dimming is enabled, dim the texture logically
							// - this avoids mutating the shared Texture2D assets
							// - dimming is reversible, whereas modifying shared textures was not
							if(RDUtils.IsInAccessibilityScope())
							{
								float dimming = Persistence.GetBackgroundDimming();
								// Dimming is a percent, so 30 gives brightness 0.7.
								float brightness = 1.0f - (dimming * 0.01f);
								actualColor = RDUtils.WithBrightness(actualColor, brightness);
							}
							// animType is true only for Scroll; the duration is converted from
							// beats starting at beat - 1, and offsetBeat uses that same start.
							textureLayer.Show(
								textures,
								contentMode,
								fm,
								actualColor,
								RDSortingLayer.Background,
								speed: speed.ToVector2(),
								fps: fps,
								duration: conductor.DurationBeatsToTime(beat - 1, duration),
								easeType: ease,
								animType: tilingType == TilingType.Scroll,
								interval: interval,
								offsetBeat: beat - 1
							);
						}
						else
						{
							game.rooms[room].HideTextureLayer(RDSortingLayer.Background);
						}
					}
				});
			}
		}

		public override string GetTooltipText()
		{
			if(images == null || images.Length == 0)
			{
				return null;
			}
			// Shows at most five names; for example, eight images show five names, then "+3...".
			if(images.Length > 5)
			{
				return $"{string.Join(",\n", images.Take(5))},\n+{images.Length - 5}...";
			}
			return string.Join(",\n", images);
		}
	}
}
