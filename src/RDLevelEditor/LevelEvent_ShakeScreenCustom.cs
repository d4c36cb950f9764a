/*
 * Level event that shakes each selected room's camera with a set duration, amplitude and
 * frequency, in Normal, Smooth, Rotate or BassDrop style. Duration is taken as seconds, or as
 * beats converted to seconds when useBeats is set. Smooth and Rotate start DOTween shake tweens on
 * the camera transform, first clearing any earlier shake of that kind. BassDrop and Normal hand
 * off to effect helpers. The EnableIf methods decide whether frequency and fadeOut apply, and the
 * tooltip lists only the ones that do.
 */
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using RDTools;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, true, true, true, false, -10, false)]
	public class LevelEvent_ShakeScreenCustom : LevelEvent_Base
	{
		[JsonProperty("", "", null, "", false, true, null, null)]
		[InputField("beats", InputField.LineType.SingleLine, 40, 14, false, false)]
		[FloatInfo(0f, float.PositiveInfinity)]
		public float duration { get; set; } = 0.5f;

		[JsonProperty("", "", null, "", false, true, null, null)]
		[FloatInfo(0f, 50f)]
		public float amplitude { get; set; } = 1f;

		[JsonProperty("", "", null, "", false, true, "EnableFrequencyIf", null)]
		[FloatInfo(0f, 50f)]
		public float frequency { get; set; } = 10f;

		[JsonProperty("", "", null, "", false, true, "EnableFadeOutIf", null)]
		[Checkbox]
		public bool fadeOut { get; set; }

		[JsonProperty("", "", null, "", false, true, null, null)]
		[Checkbox]
		public bool useBeats { get; set; }

		[JsonProperty("", "", null, "", false, true, null, null)]
		[Dropdown(new string[]
		{
			"Normal",
			"Smooth",
			"Rotate",
			"BassDrop"
		}, false)]
		public EditorShakeType shakeType { get; set; }

		public bool EnableFrequencyIf() => shakeType != EditorShakeType.Normal;

		public bool EnableFadeOutIf() => shakeType == EditorShakeType.Smooth || shakeType == EditorShakeType.Rotate;

		public override void Run()
		{
			// A zero or negative duration schedules nothing.
			if (duration <= 0f)
			{
				return;
			}
			float secs = useBeats ? conductor.DurationBeatsToTime(beat - 1f, duration, false) : duration;
			// For Smooth and Rotate, DOTween's integer vibrato is the frequency times ten,
			// rounded. For example, 10 becomes 100 and 2.34 becomes 23.
			int freq = Mathf.RoundToInt(frequency * 10f);
			int[] array = rooms;
			for (int index = 0; index < array.Length; index++)
			{
				int room = array[index];
				RDCamera cam = vfx.GetCamera(room);
				switch (shakeType)
				{
					case EditorShakeType.Smooth:
						{
							RunOnBeat(delegate
							{
								cam.ClearSmoothShake();
								// The shake runs on X and Y only, with randomness 90 and no
								// snapping; fadeOut decides whether it decays.
								cam.smoothShake = cam.transform.DOShakePosition(secs, new Vector3(amplitude, amplitude, 0f), freq, 90f, false, fadeOut);
							}, false, null, -1f, false, false, false);

							// continue skips the Normal call at the end of the loop body.
							continue;
						}
					case EditorShakeType.Rotate:
						{
							RunOnBeat(delegate
							{
								cam.ClearRotateShake();
								cam.rotateShake = cam.transform.DOShakeRotation(secs, amplitude, freq, 90f, fadeOut);
							}, false, null, -1f, false, false, false);

							continue;
						}
					case EditorShakeType.BassDrop:
						{
							RunOnBeat(delegate
							{
								// BassDrop receives the frequency rounded without scaling, plus a
								// second time of 1.5 times secs; for example, 0.4 seconds gives
								// 0.6.
								vfx.BassDropNew(room, amplitude, secs, secs * 1.5f, Mathf.RoundToInt(frequency));
							}, false, null, -1f, false, false, false);

							continue;
						}
				}
				// Normal, and any type not matched above, ends up here. The amplitude is rounded
				// to an integer, so 1.4 passes 1.
				RunOnBeat(delegate
				{
					RDUtils.ShakeWithDuration(cam, secs, Mathf.RoundToInt(amplitude));
				}, false, null, -1f, false, false, false);
			}
		}

		public override string GetTooltipText()
		{
			List<string> list = new List<string>
			{
				RDString.GetEnumValue<EditorShakeType>(shakeType),
				$"{RDString.Get("editor.ShakeScreenCustom.amplitude")} {amplitude}"
			};
			if (EnableFrequencyIf())
			{
				list.Add($"{RDString.Get("editor.ShakeScreenCustom.frequency")} {frequency}");
			}
			if (EnableFadeOutIf() && fadeOut)
			{
				list.Add(RDString.Get("editor.ShakeScreenCustom.fadeOut"));
			}
			return string.Join('\n', list);
		}
	}
}
