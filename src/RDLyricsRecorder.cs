/*
 * A Unity scene for timing lyrics to music. It loads a lyrics text asset and splits it into
 * growing text snapshots and a list of times. As the music plays, it shows the latest snapshot
 * whose time plus the offset has passed. When RDInput.anyPlayerPress is true, the current music
 * time is appended to a recorded-times text. Choosing a file in the dropdown puts its text into
 * the editable field, and editing that field parses it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Text = UnityEngine.UI.Text;
using TMPro;
using DG.Tweening;
using RDTools;

public class RDLyricsRecorder : scnBase {
    /// <summary>
    /// Separates the lyric lines, which come before it, from the times, which come after it one per
    /// line.
    /// </summary>
    const string TimesStartTag = "-Times-";

    public bool multiLineMode = true;

    public InputField times;

    public Dropdown filesList;
    public InputField allLyrics;
    public InputField offset;
    public TextAsset lyrics;

    public Text textDisplay;
    public Text timesDisplay;
    public AudioSource music;

    public Text pauseButtonText;
    public Text seconds;
    public Slider timeSlider;
    public Slider scrubbingSlider;

    /// <summary>
    /// Starts with the tag and gains "\n" plus a time on each press, so it has the same layout as
    /// the times section that LoadLyrics reads.
    /// </summary>
    public string tempRecordTimes = TimesStartTag;

    /// <summary>
    /// Paired by index with timeSnapshots: the i-th time shows the i-th text snapshot.
    /// </summary>
    private List<string> textSnapshots = new List<string>();
    private List<double> timeSnapshots = new List<double>();
    string[] currentFiles = new string[] {
        "Chinese/lesmis_lyrics_interlude_doctor",
        "Chinese/lesmis_lyrics_interlude_patient1",
        "Chinese/lesmis_lyrics_verse_doctor",
        "Chinese/lesmis_lyrics_verse_patient1",
        "Chinese/lesmis_lyrics_verse_patient2",
        "Chinese/lesmis_lyrics_verse_politician",
        "Chinese/lesmis_lyrics_outro_doctor1",
        "Chinese/lesmis_lyrics_outro_doctor2",
        "lesmis_lyrics_interlude_doctor",
        "lesmis_lyrics_interlude_patient1",
        "lesmis_lyrics_verse_doctor",
        "lesmis_lyrics_verse_patient1",
        "lesmis_lyrics_verse_patient2",
        "lesmis_lyrics_verse_politician",
        "lesmis_lyrics_outro_doctor1",
        "lesmis_lyrics_outro_doctor2",
        "lesmis_dog_lyrics_interlude_doctor",
        "lesmis_dog_lyrics_interlude_patient1",
        "lesmis_dog_lyrics_verse2_politician",
        "lesmis_dog_lyrics_verse_doctor",
        "lesmis_dog_lyrics_verse_patient1",
        "lesmis_dog_lyrics_verse_patient2",
        "lesmis_dog_lyrics_verse_politician",
    };

    /// <summary>
    /// Starts at -1 so the first Update always sees a change.
    /// </summary>
    private int caretPosition = -1;

    private const string ln = "\n";
    private const string lnWindows = "\r\n";

    void Start () {
        base.Start();
        filesList.ClearOptions();
        filesList.AddOptions(new List<string>(currentFiles));

        timeSlider.onValueChanged.AddListener(delegate { SliderValueChanged(); });
        timeSlider.minValue = 0f;
        timeSlider.maxValue = music.clip.length;
        timeSlider.value = 0f;

        // The allLyrics listener is added only after this, so setting the field in UpdateLyrics
        // does not parse it; LoadLyricsFile parses the first file directly instead.
        LoadLyricsFile(currentFiles[0]);
        UpdateLyrics(currentFiles[0]);

        filesList.onValueChanged.AddListener(delegate {
            UpdateLyrics(currentFiles[filesList.value]);
        });
        
        allLyrics.onValueChanged.AddListener(delegate (string newText) {
            printe("onValueChanged: " + newText);
            LoadLyrics(allLyrics.text);
        });
        
    }

    void Update () {
        base.Update();

        if (RDInput.anyPlayerPress) {
            tempRecordTimes += ln + music.time;
        }

        // Every time whose value plus the offset is before music.time overwrites the display, so
        // the last one that passes wins; with times 1.0, 2.5, 4.0, offset 0 and music at 3,
        // snapshot 1 shows with "(2.5)".
        int i = 0;
        foreach (double d in timeSnapshots) {
            if (d + float.Parse(offset.text) < music.time) {
                textDisplay.text = textSnapshots[i] + "  <color=yellow>(" + d.ToString("0.####") + ")</color>";
            }
            i++;
        }

        // While the mouse is held, the slider is left to the drag instead of following playback.
        if (!Input.GetMouseButton(0)) {
            timeSlider.value = music.time;
        }

        // Truncates to four decimals: 12.345678 becomes 123456.78, then 123456, then 12.3456.
        seconds.text = ((Mathf.Floor(music.time * 10000))/10000).ToString("0.####");
        times.text = tempRecordTimes;

        if (caretPosition != allLyrics.caretPosition) {
            printe("update caret pos");
            caretPosition = allLyrics.caretPosition;
        }
    }

    private void UpdateLyrics(string filename) {
        allLyrics.text = LoadLyricsAsset(filename);
    }
        
    private void LoadLyricsFile(string filename) {
        string lyricsToProcess = LoadLyricsAsset(filename);
        LoadLyrics(lyricsToProcess);
    }

    private string LoadLyricsAsset(string filename) {
        return Resources.Load<TextAsset>("Lyrics/"+filename).text;
    }

    private void LoadLyrics(string lyricsText) {
        Debug.Log("lyricsText: " + lyricsText);


        textSnapshots = new List<string>();
        timeSnapshots = new List<double>();

        lyricsText = lyricsText.Replace(lnWindows, ln);
        // A single pass replaces each pair, so three newlines become two, not one.
        lyricsText = lyricsText.Replace(ln+ln, ln);
        string[] parts = lyricsText.Split(new string[] { TimesStartTag + ln }, StringSplitOptions.None);
        
        // With fewer than two parts it returns and leaves both lists empty; with more than two it
        // still uses the first two.
        if (parts.Length != 2) {
            Debug.LogError("Error parsing lyrics file");
            if (parts.Length < 2) {
                return;
            }
        }

        string[] textLines = parts[0].Split(new string[] { ln }, StringSplitOptions.None);
        
        foreach (string line in textLines) {   
            // "/" marks pieces within a line, and each prefix becomes a snapshot: "Do you/ hear"
            // gives "Do you" and then "Do you hear".
            string[] subsnapshots = line.Split('/');
            string lastSnapshot = "";
            foreach (string snapshot2 in subsnapshots) {
                lastSnapshot += snapshot2;
                textSnapshots.Add(lastSnapshot);
            }
        }

        string[] times = parts[1].Split(new string[] { ln }, StringSplitOptions.None);
        foreach (string snapshot in times) {   
            // Blank or whitespace-only time lines are skipped.
            if (!string.IsNullOrEmpty(snapshot.Trim())) {
                timeSnapshots.Add(double.Parse(snapshot));
            }
        }
    }

    public void SliderValueChanged() {
        // Update sets the slider value, which also fires this handler, so seeking happens only
        // during a mouse drag.
        if (Input.GetMouseButton(0)) {
            music.time = timeSlider.value;
        }
    }

    public void PlayPause() {
        if (music.isPlaying) {
            music.Pause();
            pauseButtonText.text = "Play";
        } else {
            music.UnPause();
            pauseButtonText.text = "Pause";
        }
    }
}
