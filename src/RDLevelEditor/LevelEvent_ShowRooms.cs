/*
 * Level event that, on its bar, animates which of the four rooms are visible and how much space
 * each one takes. Prepare builds a parameter string that marks hidden rooms, the list of shown
 * room indexes and a copy of the heights. Run converts the duration from beats, passes these
 * values to the effects system, then repositions rows and strips. ProcessHeights turns the heights
 * into fractions of the shown rooms that total about 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRooms, true, true, true, false, -10, false)]
	public class LevelEvent_ShowRooms : LevelEvent_Base, IDurationHaver
	{
		private string parameters;

		private int[] indexesArray;

		private List<float> newHeights;

		public override System.Collections.IEnumerator Prepare()
		{
			parameters = "";
			newHeights = new List<float>();
			List<int> list = new List<int>();
			for (int i = 0; i < 4; i++)
			{
				// Each hidden room gets a d after its index; for example, rooms {0, 2} gives
				// "0,1d,2,3d".
				bool isHidden = Array.IndexOf(rooms, i) == -1;
				parameters += i.ToString();
				parameters += (isHidden ? "d" : "");
				parameters += ((i + 1 == 4) ? "" : ",");
				if (!isHidden)
				{
					list.Add(i);
				}
				newHeights.Add(heights[i]);
			}
			// An empty selection only logs a warning here; Run then skips the animation because
			// indexesArray is empty.
			if (rooms.Length == 0)
			{
				Debug.LogWarning("Show Rooms event has no rooms to be shown.");
			}
			indexesArray = list.ToArray();
			prepared = true;
			yield return null;
		}

		[JsonProperty("", "", null, "", false, true, null, null)]
		[ShowRooms]
		public int[] heights { get; set; } = new int[4];

		[JsonProperty("transitionTime", "", null, "", false, true, null, null)]
		[InputField("beats", InputField.LineType.SingleLine, 40, 14, false, false)]
		public float duration { get; set; } = 1f;

		[JsonProperty("", "", null, "", false, true, null, null)]
		public Ease ease { get; set; } = Ease.InOutSine;

		public override void Run()
		{
			RunOnBeat(delegate
			{
				if (this.indexesArray.Length == 0)
				{
					return;
				}
				this.vfx.roomsAnimationDuration = this.conductor.DurationBeatsToTime(this.beat - 1f, this.duration, false);
				this.vfx.ShowRooms(this.parameters, ProcessHeights(this.indexesArray, this.newHeights), this.ease);
				this.game.RepositionRowsAndStrips(false);
			}, false, null, -1f, false, false, false);
		}

		public float[] ProcessHeights(int[] rooms, List<float> values)
		{
			for (int index = 0; index < values.Count; index++)
			{
				// Hidden rooms are zeroed first, so they neither add to the total nor receive
				// space.
				if (Array.IndexOf(rooms, index) == -1)
				{
					values[index] = 0f;
				}
			}
			float[] result = new float[values.Count];
			float total = 0f;
			int emptyCount = 0;
			foreach (int room in rooms)
			{
				total += values[room];
				if (values[room] == 0f)
				{
					emptyCount++;
				}
			}
			// Heights of zero share whatever is left under 100. For example, 30, 0, 0 gives 35 to
			// each empty room. Otherwise the non-zero heights are scaled to total 100; for
			// example, 60 and 80 become about 42.9 and 57.1.
			if (emptyCount != 0 && total <= 100f)
			{
				foreach (int room in rooms)
				{
					if (values[room] == 0f)
					{
						values[room] = (100f - total) / emptyCount;
					}
				}
			}
			else
			{
				foreach (int room in rooms)
				{
					if (values[room] != 0f)
					{
						values[room] = 100f / total * values[room];
					}
				}
			}
			float sum = 0f;
			foreach (float value in values)
			{
				sum += value;
			}
			// Any shortfall below 100 goes to the first shown room, so at least one room must be
			// shown, which Run ensures.
			if (sum < 100f)
			{
				values[rooms[0]] += 100f - sum;
			}
			for (int index = 0; index < values.Count; index++)
			{
				// Percentages become fractions; for example, 35 becomes 0.35.
				result[index] = values[index] * 0.01f;
			}
			return result;
		}

		public override string CustomControlName()
		{
			return "ShowRooms";
		}
	}
}
