/*
 * Editor panel that edits the global calibration values in whole milliseconds, while RDCalibration
 * holds them in seconds. UpdateUI multiplies each stored value by 1000 and rounds it for display.
 * Save parses every field as an int, scales it back by 1/1000 and calls RDCalibration.Save. The
 * step, preset and swap buttons change values through RDCalibration or Persistence and then call
 * UpdateUI. The hand colours follow the persisted P1/P2 swap setting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class InspectorPanel_Calibration : InspectorPanel
	{
		/// <summary>
		/// Converts typed milliseconds to stored seconds, e.g. 25 becomes 0.025.
		/// </summary>
		const float MsConversionFactor = 1f / 1000f;

		public InputField latency;

		public InputField p1InputOffset;

		public InputField p2InputOffset;

		public InputField visualOffset;

		public Image leftHandImg;
		public Image leftHandBg;

		public Image rightHandImg;
		public Image rightHandBg;

		public Color p1HandColor;
		public Color p1BgColor;
		public Color p2HandColor;
		public Color p2BgColor;

		void Start()
		{
			// Ending an edit in any one field saves all four, so each field must hold integer text
			// at that moment.
			latency.onEndEdit.AddListener((string a) => Save());
			p1InputOffset.onEndEdit.AddListener((string a) => Save());
			p2InputOffset.onEndEdit.AddListener((string a) => Save());
			visualOffset.onEndEdit.AddListener((string a) => Save());
		}

		public void UpdateUI()
		{
			// Rounding to whole milliseconds drops finer precision, e.g. 0.0254 s shows as 25, and
			// the next Save stores 0.025.
			latency.text = Mathf.RoundToInt(RDCalibration.latency * 1000f).ToString();
			p1InputOffset.text = Mathf.RoundToInt(RDCalibration.calibration_i * 1000f).ToString();
			p2InputOffset.text = Mathf.RoundToInt(RDCalibration.calibration_i_P2_internal * 1000f).ToString();
			visualOffset.text = Mathf.RoundToInt(RDCalibration.calibration_v * 1000f).ToString();

            var swapP1AndP2Controls = Persistence.GetSwapP1AndP2Controls();

			// When the swap flag is set, the right hand takes the P2 colours and the left hand the
			// P1 colours; otherwise the reverse.
			rightHandImg.color = swapP1AndP2Controls ? p2HandColor : p1HandColor;
			rightHandBg.color = swapP1AndP2Controls ? p2BgColor : p1BgColor;

			leftHandImg.color = swapP1AndP2Controls ? p1HandColor : p2HandColor;
			leftHandBg.color = swapP1AndP2Controls ? p1BgColor : p2BgColor;
		}

		void Save()
		{
			// int.Parse throws on empty or non-integer text, and in that case RDCalibration.Save
			// is not reached.
			RDCalibration.latency = int.Parse(latency.text) * MsConversionFactor;
			RDCalibration.calibration_i = int.Parse(p1InputOffset.text) * MsConversionFactor;
			RDCalibration.calibration_i_P2_internal = int.Parse(p2InputOffset.text) * MsConversionFactor;
			RDCalibration.calibration_v = int.Parse(visualOffset.text) * MsConversionFactor;
			
			RDCalibration.Save();
		}

		public void IncreaseCalibration()
		{
			// The step goes straight through RDCalibration; UpdateUI then shows the new value, and
			// these buttons do not call this panel's Save.
			RDCalibration.IncreaseCalibration();
			UpdateUI();
		}

		public void DecreaseCalibration()
		{
			RDCalibration.DecreaseCalibration();
			UpdateUI();
		}

		public void IncreaseCalibrationP2()
		{
			RDCalibration.IncreaseCalibrationP2();
			UpdateUI();
		}

		public void DecreaseCalibrationP2()
		{
			RDCalibration.DecreaseCalibrationP2();
			UpdateUI();
		}

		public void IncreaseLatency()
		{
			RDCalibration.IncreaseLatency();
			UpdateUI();
		}

		public void DecreaseLatency()
		{
			RDCalibration.DecreaseLatency();
			UpdateUI();
		}

		public void IncreaseCalibrationV()
		{
			RDCalibration.IncreaseCalibrationV();
			UpdateUI();
		}

		public void DecreaseCalibrationV()
		{
			RDCalibration.DecreaseCalibrationV();
			UpdateUI();
		}

		public void SetSlamDefaults()
		{
			// The slam preset passes true; SetTapDefaults passes false to the same method.
			RDCalibration.SetToPresets(true);
			UpdateUI();
		}

		public void SetTapDefaults()
		{
			RDCalibration.SetToPresets(false);
			UpdateUI();
		}

		public void SwapHands()
		{
			// Toggles the persisted flag, then refreshes so the hand colours swap at once.
			Persistence.SetSwapP1AndP2Controls(!Persistence.GetSwapP1AndP2Controls());
			LevelEditorPlaySound("sndPagerCursorMove", "LevelEditorInspectorPanel");
			UpdateUI();
		}
	}
}
