/*
 * Measures a song's tempo from the user tapping along while the editor plays. The button first
 * runs Initialize, which mutes hand-pop sounds, turns the metronome off, rewires the button to
 * StopBPMCalculation and sets isCalculatingBPM. Update then sends each player press to
 * UpdateBPMValues. The first tap only records a time, and each later tap adds one BPM value to
 * bpmList. After nineteen intervals the mean becomes the BPM and an offset, which the callbacks
 * report; then the button, mixer volume and playback are restored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class BPMCalculator : RDEditorBase
	{
		public SoundData data;

		public Button calculateBPMButton;

		public Text percentageText;

		public float audioBPM;

		[NonSerialized]
		public InspectorPanel currentInspectorPanel;

		public BPMCalculatorCallback onBeatsPerMinuteUpdated;

		public BPMCalculatorCallback onOffsetUpdated;

		private List<float> bpmList;

		private float currentBeatsPerMinute;

		private const int tapsToComplete = 19;

		private double lastInputTime;

		private double firstInputTime;

		private bool isFirstInput;

		private bool hasStartedPlaying;

		private Text bpmButtonText;

		private double audioOffset;

		private bool isCalculatingBPM;

		private LevelEventControl_Base currentControl;

		private void Start()
		{
			InitializeValues();
			SetDefaultText();
			calculateBPMButton.onClick.AddListener(Initialize);
			bpmButtonText = calculateBPMButton.GetComponentInChildren<Text>();
			InspectorPanel componentInParent = GetComponentInParent<InspectorPanel>();
			if (currentInspectorPanel == null && componentInParent != null)
			{
				currentInspectorPanel = componentInParent;
			}
		}

		private void SetDefaultText()
		{
			percentageText.text = RDString.Get("editor.BPMCalculator.instructions");
		}

		/// <summary>
		/// Stopping here restores the hand-pop volume and the button wiring if the object is hidden
		/// mid-measurement.
		/// </summary>
		private void OnDisable()
		{
			if (isCalculatingBPM)
			{
				StopBPMCalculation();
			}
		}

		private void Update()
		{
			if (isCalculatingBPM)
			{
				// Stopping waits until playback has been seen at least once, so pressing the
				// button while paused keeps waiting; after that, pausing or selecting another
				// control ends the measurement.
				if (!editor.isPlaying || currentControl != editor.selectedControl)
				{
					if (hasStartedPlaying)
					{
						StopBPMCalculation();
					}
				}
				else
				{
					hasStartedPlaying = true;
				}
				if (RDInput.anyPlayerPress)
				{
					UpdateBPMValues();
				}
			}
		}

		public void Initialize()
		{
			currentControl = editor.selectedControl;
			if (!currentInspectorPanel.editor.isPlaying)
			{
				currentInspectorPanel.editor.ScrubToBar(currentInspectorPanel.currentLevelEvent.bar);
			}
			RDUtils.SetMixerVolume("HandPopSoundsVolume", 0f);
			if (editor.metronomeActive)
			{
				editor.MetronomeButtonClick();
			}
			bpmButtonText.text = RDString.Get("editor.BPMCalculator.stop");
			SetStatusPercent(0);
			calculateBPMButton.onClick.RemoveAllListeners();
			calculateBPMButton.onClick.AddListener(StopBPMCalculation);
			isCalculatingBPM = true;
			hasStartedPlaying = false;
		}

		public void InitializeValues()
		{
			isFirstInput = true;
			bpmList = new List<float>();
			currentBeatsPerMinute = 0f;
		}

		private void ResetCalculateBPMButtonValues()
		{
			calculateBPMButton.onClick.RemoveAllListeners();
			calculateBPMButton.onClick.AddListener(Initialize);
			RDUtils.SetMixerVolume("HandPopSoundsVolume", 1f);
			bpmButtonText.text = RDString.Get("editor.BPMCalculator.calculateBPM");
			bpmButtonText.color = Color.white;
		}

		public void UpdateBPMValues()
		{
			if (!hasStartedPlaying)
			{
				return;
			}
			if (!isFirstInput)
			{
				// Each interval gives 60 / seconds, e.g. taps 0.5 s apart yield 120 BPM.
				currentBeatsPerMinute = 60f / (float)(conductor.audioPos - lastInputTime);
				lastInputTime = conductor.audioPos;
				bpmList.Add(currentBeatsPerMinute);
				if (bpmList.Count < 19)
				{
					// Integer progress in steps of five: one interval gives (1+1)*100/20 = 10 and
					// eighteen give 95, while the first tap alone shows 5.
					int percent = Mathf.RoundToInt((bpmList.Count + 1) * 100 / 20);
					SetStatusPercent(percent);
					return;
				}
				ResetCalculateBPMButtonValues();
				isCalculatingBPM = false;
				currentInspectorPanel.editor.PlayPauseButtonClick();
				float num = 0f;
				for (int i = 0; i < bpmList.Count; i++)
				{
					num += bpmList[i];
				}
				// The mean is rounded to one decimal, e.g. 120.04 becomes 1200.4, then 1200, then
				// 120.0; audioBPM keeps only the whole number.
				float num2 = (float)Mathf.RoundToInt(num / (float)bpmList.Count * 10f) / 10f;
				audioBPM = Mathf.RoundToInt(num2);
				percentageText.text = RDString.Get("editor.BPMCalculator.result").Replace("[bpm]", num2.ToString());
				float num3 = (float)(lastInputTime - firstInputTime) / (float)bpmList.Count;
				// Steps back from the first tap by the mean interval while the result stays above
				// zero, e.g. a first tap at 2.3 s with a 0.5 s interval gives 1.8, 1.3, 0.8 and
				// stops at 0.3.
				for (audioOffset = firstInputTime; audioOffset - (double)num3 > 0.0; audioOffset -= num3)
				{
				}
				onOffsetUpdated?.Invoke(audioOffset);
				onBeatsPerMinuteUpdated?.Invoke(audioBPM);
				InitializeValues();
			}
			else
			{
				isFirstInput = false;
				SetStatusPercent(Mathf.RoundToInt(5f));
				lastInputTime = conductor.audioPos;
				firstInputTime = conductor.audioPos;
			}
		}

		private void SetStatusPercent(int percent)
		{
			percentageText.text = RDString.Get("editor.BPMCalculator.progress").Replace("[percent]", percent.ToString());
		}

		public void StopBPMCalculation()
		{
			InitializeValues();
			SetDefaultText();
			isCalculatingBPM = false;
			ResetCalculateBPMButtonValues();
			if (currentInspectorPanel.editor.isPlaying)
			{
				currentInspectorPanel.editor.PlayPauseButtonClick();
			}
		}

		public delegate void BPMCalculatorCallback(double s);
	}
}
