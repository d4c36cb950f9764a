/*
 * Level event that masks rooms on a beat with an image sequence, another room, a key color, or
 * nothing. Decode turns the old single-string "image" into a list and switches to many-room use
 * when the rooms key is present. Prepare loads each image path into the textures array. Run
 * chooses the target rooms and schedules each room's mask setup according to maskType, turning an
 * image mask with no first texture into None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;

namespace RDLevelEditor
{
	[LevelEventInfo(name = "Mask Room", keywords = new string[]
	{
		"room",
		"cover",
		"hide",
		"empty"
	}, category = LevelEventCategory.Room, section = "Camera",
		defaultEnableState = LevelEventDefaultEnableState.EnabledOnRareEditors, usesOffbeats = true,
		executionTime = LevelEventExecutionTime.OnBar, order = -10)]
	public class LevelEvent_MaskRoom : LevelEvent_Base
	{
		// Same order as images; failed loads leave null entries.
		private Texture2D[] textures;

		[JsonProperty("", "")]
		[ToggleGroup]
		public MaskType maskType { get; set; }

		// Room whose image becomes the mask; editable only in Room mode.
		[JsonProperty("", "",
			enableIf = "EnableIfRoom")]
		[Dropdown]
		public int sourceRoom { get; set; }

		//closer to 0% = more precision, closer to 100% = more tolerance
		[JsonProperty("", "",
			enableIf = "EnableIfColor")]
		[InputField(suffix = "%", inputType = InputField.InputType.RPInt, width = 40, labelWidth = 14)]
		public int colorCutoff { get; set; } = 0;

		//closer to 0% = softer transition
		[JsonProperty("", "",
			enableIf = "EnableIfColor")]
		[InputField(suffix = "%", inputType = InputField.InputType.RPInt, width = 40, labelWidth = 14)]
		public int colorFeathering { get; set; } = 0;

		// Serialized under "image".
		[JsonProperty("image", "", enableIf = "EnableIfImage"),Image(true)]
		public string[] images { get; set; } = System.Array.Empty<string>();

		[JsonProperty("", "", enableIf = "EnableFpsIf")]
		public float fps { get; set; } = 30;

		[JsonProperty("", "", enableIf = "EnableAlphaModeIf")]
		[ToggleGroup]
		public AlphaMode alphaMode { get; set; } = AlphaMode.Regular;

		[JsonProperty("", "", enableIf = "EnableIfColor")]
		public ColorOrPalette keyColor { get; set; } = Color.white;

		public bool EnableIfImage()
		{
			return maskType == MaskType.Image;
		}
		
		// fps applies only to a sequence of more than one image.
		public bool EnableFpsIf()
		{
			return EnableIfImage() && images.Length > 1;
		}
		
		public bool EnableIfRoom()
		{
			return maskType == MaskType.Room;
		}
		
		public bool EnableIfColor()
		{
			return maskType == MaskType.Color;
		}
		
		public bool EnableAlphaModeIf()
		{
			return maskType != MaskType.None;
		}
		
		
		// "" becomes an empty list and "a.png" becomes ["a.png"], so base.Decode always sees a
		// list.
		public override void Decode(Dictionary<string, object> dict)
		{
			if (dict.ContainsKey("image"))
			{
				if (dict["image"] is string)
				{
					string filepath = (string) dict["image"];

					// messy but it will do
					dict["image"] = filepath == string.Empty ? new List<object>() : new List<object>() {filepath};
				}
			}
			
			base.Decode(dict);

			if (dict.ContainsKey(roomsKey))
			{
				roomsUsage = RoomsUsage.ManyRooms;
			}
		}

		public override IEnumerator Prepare()
		{
			// With no images the textures array stays null.
			if (images.Length > 0)
			{
				textures = new Texture2D[images.Length];

				int j = 0;
				foreach (string path in images)
				{
					textures[j] = RDEditorUtils.LoadLevelTexture(scnGame.levelToLoadSource, path);
					
					j++;
				}
			}
			prepared = true;
			yield return null;
		}

		public override void Run()
		{
			int[] theRooms;
			
			if (roomsUsage == RoomsUsage.ManyRooms)
			{
				theRooms = rooms;
			}
			else
			{
				// In single-room use the y value is taken as the room index.
				theRooms = new int[] {y};
			}

			if (maskType == MaskType.Image)
			{
				// This writes the event's own maskType, so the None setting stays for later runs.
				if (textures == null || textures.Length == 0 || textures[0] == null)
				{
					maskType = MaskType.None;
				}
			}

			foreach (int room in theRooms)
			{
				// Each room's setup is deferred by RunOnBeat; each iteration's room value is
				// captured separately.
				RunOnBeat(delegate
				{
					RDRoom theRoom = game.rooms[room];

					if (maskType == MaskType.Image)
					{
						// Clears any room-sourced mask before the image masks are shown.
						theRoom.roomMask = null;
						bool useTexture = textures != null && textures.Length != 0;
						if (useTexture)
						{
							theRoom.ShowMasks(textures, FilterMode.Point, fps);
						}
						theRoom.SetUsingMask(useTexture);
						theRoom.SetUsingChromakey(false);
					}
					else if (maskType == MaskType.Room)
					{
						theRoom.SetRoomMask(sourceRoom);
						theRoom.SetUsingMask(true);
						theRoom.SetUsingChromakey(false);
					}
					else if (maskType == MaskType.Color)
					{
						// Percentages become fractions, so 25 turns into 0.25.
						theRoom.SetColorMask(keyColor.ToColor(),colorCutoff * 0.01f,colorFeathering * 0.01f);
						theRoom.SetUsingMask(false);
						theRoom.SetUsingChromakey(true);
					}
					else
					{
						theRoom.SetUsingMask(false);
						theRoom.SetUsingChromakey(false);
					}

					// Inverted alpha is used only when some mask is active.
					theRoom.SetMaskAlphaMode(maskType != MaskType.None && alphaMode == AlphaMode.Inverted); // set alpha to inverted if the mask type is not none
				});
			}
		}

		public override string CustomControlName()
		{
			return "Room";
		}

		public override string GetTooltipText()
		{
			if (images == null || images.Length == 0)
			{
				return null;
			}
			
			// With six images the tooltip lists the first four, then "+2...".
			if (images.Length > 4)
			{
				return $"{string.Join(",\n",images.Take(4))},\n+{images.Length - 4}...";
			}
			
			return string.Join(",\n",images);
		}
	}
}
