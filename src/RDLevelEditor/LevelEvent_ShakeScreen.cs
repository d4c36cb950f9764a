/*
 * Level event that shakes the camera of each selected room on its bar, in Normal, Smooth or Rotate
 * style. The strength level sets the amount for Normal shakes, and the duration and strength for
 * Smooth and Rotate ones. The level-wide smoothShake and rotateShake settings can turn a Normal
 * shake into one of the other styles.
 */
using System;
using DG.Tweening;
using Newtonsoft.Json;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, true, true, true, false, -10, false)]
	public class LevelEvent_ShakeScreen : LevelEvent_Base
	{
		[JsonProperty("", "", null, "", false, true, null, null)]
		[Slider(null, "ShakeScreen", 0f, true, false)]
		public StrengthLevel shakeLevel { get; set; } = StrengthLevel.Medium;

		[JsonProperty("", "", null, "", false, true, null, null)]
		[Dropdown(new string[]
		{
			"Normal",
			"Smooth",
			"Rotate"
		}, false)]
		public EditorShakeType shakeType { get; set; }

		public override void Run()
		{
			float smoothDuration;
			float smoothStrength;
			int amount;
			switch (shakeLevel)
			{
				case StrengthLevel.High:
					amount = 20;
					smoothDuration = 1f;
					smoothStrength = 4f;
					break;
				case StrengthLevel.Medium:
					amount = 10;
					smoothDuration = 0.6f;
					smoothStrength = 3f;
					break;
				case StrengthLevel.Low:
					amount = 5;
					smoothDuration = 0.3f;
					smoothStrength = 2f;
					break;
				default:
					// A strength other than High, Medium or Low throws before anything is
					// scheduled.
					throw new ArgumentOutOfRangeException();
			}
			int[] array = rooms;
			for (int index = 0; index < array.Length; index++)
			{
				int room = array[index];
				if (shakeType == EditorShakeType.Normal)
				{
					if (level.smoothShake)
					{
						// The substitution is written back to shakeType, so later rooms in this
						// loop, and the event itself, keep the new type.
						shakeType = EditorShakeType.Smooth;
					}
					else if (level.rotateShake)
					{
						shakeType = EditorShakeType.Rotate;
					}
				}
				if (shakeType == EditorShakeType.Smooth)
				{
					RunOnBeat(delegate
					{
						vfx.ShakeCamSmooth(smoothDuration, smoothStrength, room);
					}, false, null, -1f, false, false, false);
				}
				else if (shakeType == EditorShakeType.Rotate)
				{
					RunOnBeat(delegate
					{
						vfx.ShakeCamRotate(smoothDuration, smoothStrength, room);
					}, false, null, -1f, false, false, false);
				}
				else
				{
					RunOnBeat(delegate
					{
						// Normal shakes pass a fixed 15 along with the amount; for example, Medium
						// gives ShakeCam(15, 10, room).
						vfx.ShakeCam(15, amount, room);
					}, false, null, -1f, false, false, false);
				}
			}
		}
	}
}
