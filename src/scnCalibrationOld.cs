/*
 * Measures audio and visual calibration offsets from one space-bar press timed against a beep.
 * StartCalibration resets state and runs a dialogue whose callback lets Update wait for a first
 * space press. That press stores the DSP start time, and after 4.5 seconds a delayed call reads
 * the microphone source's clip and computes both offsets. OnGUI records when a later space press
 * happens relative to that start. ProcessSpectrum and FindPeak turn sample positions into seconds,
 * and the results are shown as text with restart and leave buttons.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;
using RDTools;
using System;
using RDLevelEditor;


public class scnCalibrationOld : scnBase
{
    private AudioSource microphoneSource;
    
    /// <summary>
    /// Both hold AudioSettings.dspTime readings in seconds.
    /// </summary>
    private double startTickFeedback;
    private double spaceTickFeedback;

    /// <summary>
    /// Seconds from the starting press to the answering press; ProcessSpectrum compares it with the
    /// timing found in the samples.
    /// </summary>
    private float spacePressedAt;
    private float finalInputCalibration;
    private float finalVisualCalibration;
    private float spaceAudioFeedback;
    private float beepAudioFeedback;

    private bool isCalibrationFlawed;
    private bool firstTimePressingSpace;
    private bool isTimeForText;
    private bool isStartRecordingTime;

    private const int MS = 1000;
    /// <summary>
    /// Sample counts of the beep window and the press window, which add up to SECONDS * MS, or
    /// 4000.
    /// </summary>
    private const int BEEPMS = 1500;
    private const int SPACEMS = 2500;
    private const int SECONDS = 4;
    
    /// <summary>
    /// Seconds taken off the raw result before clamping it at zero.
    /// </summary>
    private const float NATURALOFFSET = 1.02f;
    private const float VISUALOFFSET = 0.03f;

    public AudioSource beepSource;
    public Button btnRestart;
    public Button btnLeave;
    public Text txtInputCal;
    public Text txtVisualCal;
    public Text txtDialogue;
    
    void Start()
    {
        base.Start();
        RDBase.Vfx.FadeIn(0.5f);

        StartCalibration();
    }

    void Update()
    {
        base.Update();

        // Both checks run every frame, so the prompt text is set again on each frame its condition
        // holds.
        if (isTimeForText && !beepSource.isPlaying)
        {
            txtDialogue.text = "<color=red>SLAM</color> they keyboard now!";
            firstTimePressingSpace = true;
        }

        if (isStartRecordingTime)
        {
            txtDialogue.enabled = true;
            txtDialogue.text = "Press the space bar to start the calibration and wait for the beep.";
            if (Input.GetKeyDown("space"))
            {
                txtDialogue.text = "Wait...";
                isStartRecordingTime = false;
                startTickFeedback = AudioSettings.dspTime;
                StartRecording();
                // The extra half second past the four-second window lets the whole window pass
                // before the samples are read.
                DG.Tweening.DOVirtual.DelayedCall((float)(SECONDS + 0.5), () =>
                {
                    CalculateInputCalibration();

                    btnRestart.gameObject.SetActive(true);
                    btnLeave.gameObject.SetActive(true);
                });
            }
        }
    }

    void OnGUI()
    {
        base.OnGUI();
        // Only the first space key event after arming is timed; clearing the flag stops repeated
        // events from overwriting the time.
        if (!firstTimePressingSpace)
        {
            return;
        }
        if (Event.current.isKey && Event.current.keyCode == KeyCode.Space)
        {
            firstTimePressingSpace = false;
            spaceTickFeedback = AudioSettings.dspTime;
            spacePressedAt = (float)(spaceTickFeedback - startTickFeedback);
        }
    }
    
    private void StartRecording()
    {
    }

    private void CalculateInputCalibration()
    {
        // The buffer holds every channel's samples, so the peak search below works on interleaved
        // data when there are several channels.
        float[] array = new float[microphoneSource.clip.samples * microphoneSource.clip.channels];
        microphoneSource.clip.GetData(array, 0);
        
        // Example: raw 1.30 minus 1.02 gives 0.28 input and 0.25 visual; a raw value under 1.02
        // clamps to 0 and shows as failed.
        finalInputCalibration = Math.Max(ProcessSpectrum(array) - NATURALOFFSET, 0f);
        finalVisualCalibration = Math.Max(finalInputCalibration - VISUALOFFSET, 0f);
    

        if (!isCalibrationFlawed)
        {
            if (finalInputCalibration <= VISUALOFFSET)
            {
                txtInputCal.text = "Calibration Failed!";
                txtVisualCal.text = "Calibration Failed!";
            }
            else
            {
                txtInputCal.text = "Input Calibration: " + finalInputCalibration.ToString("F2");
                txtVisualCal.text = "Visual Calibration: " + finalVisualCalibration.ToString("F2");
            }
            Debug.Log("MISSING TO SET THE VALUES TO THE scrConductor.calibration_v and crConductor.calibration_i");
        }
        else
        {
            txtInputCal.text = "Calibration Failed!";
            txtVisualCal.text = "Calibration Failed!";
        }
    }

    /// <summary>
    /// Takes absolute values in place, then splits the data into the first 1500 samples and the
    /// rest, which must number at most 2500. Example: beep peak 1.4 s, press peak at index 1000
    /// gives 2.5 s, press time 2.4 s, so 1.4 - 0.1 = 1.3.
    /// </summary>
    private float ProcessSpectrum(float[] samples)
    {
        for (int i = 0; i < samples.Length; i++)
        {
            if (samples[i] < 0f)
            {
                samples[i] = samples[i] * -1f;
            }
        }
        float[] array = new float[BEEPMS];
        float[] array2 = new float[SPACEMS];
        for (int j = 0; j < BEEPMS; j++)
        {
            array[j] = samples[j];
        }
        for (int k = BEEPMS; k < samples.Length; k++)
        {
            array2[k - BEEPMS] = samples[k];
        }
        // The 1.5 s shift puts the second window's peak back on the full clip's timeline.
        spaceAudioFeedback = FindPeak(array2) + 1.5f;
        beepAudioFeedback = FindPeak(array);
        if (beepAudioFeedback > 1.5f)
        {
            isCalibrationFlawed = true;
        }
        return beepAudioFeedback - Math.Abs(spaceAudioFeedback - spacePressedAt);
    }

    /// <summary>
    /// Returns the index of the first largest value divided by 1000, treating one sample as a
    /// millisecond; all-zero input returns 0.
    /// </summary>
    private float FindPeak(float[] samples)
    {
        float num = 0f;
        int num2 = 0;
        for (int i = 0; i < samples.Length; i++)
        {
            if (samples[i] > num)
            {
                num = samples[i];
                num2 = i;
            }
        }
        return num2 / (float)MS;
    }

    /// <summary>
    /// Writes each sample as a value followed by a comma and a line break.
    /// </summary>
    private void PrintOutput(float[] samps)
    {
        string text = "";
        string filepath = "data.csv";
        foreach (float num in samps)
        {
            text = text + num.ToString() + ",\n";
        }
        RDFile.WriteAllText(filepath, text, null);
    }

    private void ResetVariables()
    {
        btnRestart.gameObject.SetActive(false);
        btnLeave.gameObject.SetActive(false);
        txtInputCal.text = "Input Calibration: 0.00";
        txtVisualCal.text = "Input Visual: 0.00";
        txtDialogue.enabled = false;
        microphoneSource = null;
        // Takes the AudioSource on this same GameObject, which CalculateInputCalibration later
        // reads.
        microphoneSource = base.GetComponent<AudioSource>();
        isCalibrationFlawed = false;
        firstTimePressingSpace = false;
        isTimeForText = false;
        isStartRecordingTime = false;
        startTickFeedback = 0;
        spaceTickFeedback = 0;
        spacePressedAt = 0;
        finalInputCalibration = 0;
        finalVisualCalibration = 0;
        spaceAudioFeedback = 0;
        beepAudioFeedback = 0;
    }

    public void StartCalibration()
    {
        ResetVariables();

        txtDialogue.enabled = false;

        // The completion callback arms Update to wait for the starting press.
        ink.Run("diaCalibration", "Start", () =>
        {
            isStartRecordingTime = true;
        }, null, false);
    }

    public void LeaveScene()
    {
        scnBase.GoToMainMenu();
    }
}
