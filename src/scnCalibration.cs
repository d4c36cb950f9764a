/*
 * Runs a calibration screen that moves through an ink dialogue intro, a tap-or-slam preference
 * choice, a visual offset page and an input offset page, then leaves for a queued scene or the
 * Intro level. Page switches go through ChangeToPage. LateUpdate does the per-frame work for the
 * current page: it shows that page's objects and reads input. While beeps run, it derives beat
 * numbers from the audio DSP clock, schedules each beep two beats ahead, lights beat markers
 * shifted by the stored visual offset, and measures taps against a target beat. Dialogue steps go
 * through RunInkDialogue, which jumps straight to its callback once calibration has been recorded
 * as done.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class scnCalibration : scnBase
{
	public enum CalibrationPage
	{
		None,
		Intro,
		PreferenceSelection,
		Visual,
		Input
	}

	/// <summary>
	/// Beats per loop: beat numbers wrap modulo 8 to pick both the audio source and the lit marker.
	/// </summary>
	private const int crotchetsPerBar = 8;


	[HeaderAttribute("Debug")]
	public bool renderOnGUI;
	/// <summary>
	/// Beat numbers that RewindBeeps treats as already handled; the clock restarts at the smaller
	/// of the two, so the larger counter waits until the clock passes it.
	/// </summary>
	public int lastAudioBeepRewind;
	public int lastVisualBeepRewind;

	[HeaderAttribute("General")]
	public CalibrationPage firstPage;
	public RectTransform windowFrame;
	public GameObject[] allPages;
	public AudioSource[] audioSources;
	public AudioSource lowBeep;
	public AudioSource highBeep;
	public Text logOffText;
	public Button logOffButton;

	[HeaderAttribute("Preference Selection")]
	public GameObject intro;
	public Image bracketsSlam;
	public Image bracketsTap;
	public Sprite[] bracketFrames;
	public Image buttonTap;
	public Image buttonSlam;

	[HeaderAttribute("Visual Offset")]
	public GameObject visualCalibration;
	public Text visualDescription;
	public Image[] visualBeats;
	public Text currentVisualOffset;
	public Image pointer;
	public Image visualLeftButton;
	public Image visualRightButton;
	public Button visualNextButton;

	[HeaderAttribute("Visual Congrats")]
	public GameObject visualCongrats;
	public Text amount;

	[HeaderAttribute("InputOffset")]
	public GameObject inputCalibration;
	public Text inputDescription;
	public Image[] inputBeats;
	public Image border7th;
	public Text averageInputOffset;
	public Text[] beatNumbers;
	public Text beatNumber7;
	public Text hit;
	public Text lastInputOffset;
	public Image[] completionSquares;
	public Sprite squareBorderSprite;

	public GameObject inputTest;
	public GameObject inputResults;
	public Text inputResultsDescription;
	public SpriteAnimation inputOttoAnimation;
	public Sprite[] superOtto;
	public Sprite[] happyOtto;
	public Sprite[] sadOtto;

	public Button inputNextButton;

	/// <summary>
	/// Set by Next, read by SpacePressed and cleared at the end of LateUpdate, so a click counts
	/// for one frame.
	/// </summary>
	bool nextClicked;

	[NonSerialized]
	public CalibrationPage page;

	public static scnCalibration instance
	{
		get { return scnBase._instance as scnCalibration; }
	}

	/// <summary>
	/// VisualBeepOn and VisualBeepsOff act only on the current page's marker set.
	/// </summary>
	public Image[] beats { get { return page == CalibrationPage.Visual ? visualBeats : inputBeats; } }

	/// <summary>
	/// 120 bpm gives 0.5 s beats on the Visual page and 240 bpm gives 0.25 s elsewhere, so every
	/// time-to-beat conversion depends on the current page.
	/// </summary>
	public double bpm { get { return page == CalibrationPage.Visual ? 120.0 : 240; } }
	public double beatDuration { get { return 60.0 / bpm; } }
	/// <summary>
	/// Seconds a marker stays lit on the Visual page.
	/// </summary>
	public double beepDuration = 0.167666666666666666;

	double dspTime { get { return AudioSettings.dspTime; } }

	bool tapSelected;
	bool preferenceSelected;
	double time;
	double visualTime;
	double loopDuration;
	bool playingBeeps;

	public static string nextSceneName = string.Empty;

	/// <summary>
	/// Starting far below zero makes the first beats after start count as new.
	/// </summary>
	int lastVisualBeep = -100;
	int lastAudioBeep = -100;
	bool[] scheduledAudioSources;
	bool visualKnotHasFinished;

	double initialTime;

	double visualOffBeep;

	/// <summary>
	/// Tap offsets in seconds from the target beat; negative means early.
	/// </summary>
	List<float> hitOffset = new List<float>();

	int visualBeep, audioBeep;

	bool inkGreenBeeps, inkPinkBeeps;

	/// <summary>
	/// Taps collected before results; also the number of completion squares that fill up.
	/// </summary>
	const int InputTapsNeeded = 10;

	int closest7thBeatIndex;
	bool inputKnotHasFinished;
	float inputOffset, average;
	double lastInputTapTime;
	bool consistent;
	Rank rank;

	const int MaxTries = 2;
	int tries = 0;

	/// <summary>
	/// Publishes this scene as the shared instance and loads the ink story that supplies every
	/// dialogue knot used here.
	/// </summary>
	void Awake()
	{
		base.Awake();
		scnBase._instance = this;
		ink.Load("diaCalibration");

	}

	void Start()
	{
		base.Start();
		// DSP-clock origin for beat timing, until RewindBeeps rebases it.
		initialTime = dspTime;
		scheduledAudioSources = new bool[audioSources.Length];
		conductor.SetBPM(120f);
		desktopAmbience = conductor.PlaySong("sndDesktopAmbienceStartup", RDUtils.GetMixerGroup("AmbienceParent"), 1, 0);
		ChangeToPage(firstPage);
	}

	/// <summary>
	/// Example: rewind values 5 and 3 at 0.5 s beats put initialTime 1.5 s in the past, so time
	/// starts at beat 3. Audio beats up to 5 are skipped, and the first beep is scheduled when beat
	/// 6 arrives, for beat 8.
	/// </summary>
	void RewindBeeps()
	{
		StopBeeps();
		playingBeeps = true;
		lastAudioBeep = lastAudioBeepRewind;
		lastVisualBeep = lastVisualBeepRewind;
		initialTime = (dspTime - Math.Min(lastAudioBeepRewind, lastVisualBeepRewind) * beatDuration);
	}

	void StopBeeps()
	{
		playingBeeps = false;
		foreach (var source in audioSources)
		{
			source.Stop();
		}
	}

	/// <summary>
	/// The page is stored first because RewindBeeps, beats and beatDuration all read it.
	/// </summary>
	void ChangeToPage(CalibrationPage page)
	{
		this.page = page;
		if (page == CalibrationPage.Intro)
		{
			// When dialogue is skipped, the callback runs at once and the page is already
			// PreferenceSelection before the next line runs. LateUpdate re-derives the frame's
			// visibility from the page every frame.
			RunInkDialogue("Intro", () => ChangeToPage(CalibrationPage.PreferenceSelection));
			windowFrame.gameObject.SetActive(false);
		}
		else if (page == CalibrationPage.PreferenceSelection)
		{
			playingBeeps = false;
			preferenceSelected = false;
			bracketsTap.enabled = false;
			bracketsSlam.enabled = false;
			buttonTap.gameObject.SetActive(true);
			buttonSlam.gameObject.SetActive(true);
			buttonTap.color = buttonSlam.color = gc.desktop_green;
			// Space is ignored for 0.25 s after entering, so a press carried over cannot pick an
			// option immediately.
			BlockSpace(0.25f);
			shouldNarrate = true;
			Narration.Set(
				$"{RDString.Get("narration.calibrationAssistant")}{RDString.Get("narration.longPause")}{RDString.Get("calibration.preference.description")}{RDString.Get("narration.longPause")}{RDString.Get("calibration.preference.confirm")}"
			);
			Narration.SetInstructions(RDString.Get("calibration.preference.description"), new [] {NarrationActionName.ToConfirm, NarrationActionName.ToExit});
		}
		else if (page == CalibrationPage.Visual)
		{
			RewindBeeps();
			visualDescription.enabled = false;
			// Confirming on the Visual page needs this flag, which stays false until the Visual
			// knot finishes.
			visualKnotHasFinished = false;
			DOVirtual.DelayedCall(0.5f, () =>
			{
				RunInkDialogue("Visual", () =>
				{
					BlockSpace(1.0f);
					visualDescription.enabled = true;
					visualKnotHasFinished = true;
					shouldNarrate = true;
					Narration.Set(
						RDString.Get("narration.visualOffset")
							.Replace("[visualTitle]", RDString.Get("calibration.visual.title"))
							.Replace("[visualDescription]", RDString.Get("calibration.visual.description"))
					);
				});
			});
		}
		else if (page == CalibrationPage.Input)
		{
			// Clears the beat-number colours left over from an earlier attempt.
			foreach (var i in beatNumbers)
			{
				i.color = gc.desktop_green;
			}
			RewindBeeps();
			// Runs after page is set, so it clears the input markers.
			VisualBeepsOff();
			hitOffset.Clear();
			consistent = false;
			inputTest.SetActive(true);
			inputResults.SetActive(false);
			lastInputOffset.text = "";
			inputDescription.enabled = true;


			// Only the first attempt plays the Input knot; retries start tapping at once.
			if (tries == 0)
			{
				inputKnotHasFinished = false;
				DOVirtual.DelayedCall(.5f, () =>
				{
					RunInkDialogue("Input", () =>
					{
						BlockSpace(0.5f);
						inputDescription.enabled = true;
						inputKnotHasFinished = true;
						Narration.Say(
							RDString.Get("narration.inputOffset")
								.Replace("[inputTitle]", RDString.Get("calibration.input.title"))
								.Replace("[inputDescription]", RDString.Get("calibration.input.description")),
							NarrationCategory.Notification);
						Narration.SetInstructions(RDString.Get("calibration.input.description"), new [] {NarrationActionName.ToExit});
					});
				});
			}
			else
			{
				inputKnotHasFinished = true;
			}
			// Counts entries to the Input page: 1 on the first attempt and 2 on the retry. The
			// results text and the Inconsistent knot choice read it.
			tries++;
		}
	}

	/// <summary>
	/// Activates the given page and deactivates all others; SetActive(true) is skipped when the
	/// page is already active.
	/// </summary>
	void ShowPage(GameObject page)
	{
		foreach (var p in allPages)
		{
			if (p == page)
			{
				if (!p.activeSelf) p.SetActive(true);
			}
			else
			{
				p.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Raised by input events and consumed once by the current page's narration block.
	/// </summary>
	bool shouldNarrate;

	void LateUpdate()
	{
		CheckShowPersistentDataPath();
		if (RDInput.cancelPress) ExitScreen();
		if (Input.GetKeyDown(KeyCode.R)) RewindBeeps();
		
		// Counts down with unscaled time, so the Space block ends even when the time scale
		// changes.
		if (timeSpaceBlocked > 0) timeSpaceBlocked = Mathf.Max(0f, timeSpaceBlocked - Time.unscaledDeltaTime);

		if (page == CalibrationPage.PreferenceSelection) ShowPage(intro);
		else if (page == CalibrationPage.Visual) ShowPage(visualCalibration);
		else if (page == CalibrationPage.Input) ShowPage(inputCalibration);

		windowFrame.gameObject.SetActive(page != CalibrationPage.Intro);

		// The choice is ignored while dialogue plays and after a selection.
		if (page == CalibrationPage.PreferenceSelection && !ink.isPlaying && !preferenceSelected)
		{
			if (RDInput.downPress || RDInput.upPress)
			{
				// With only two options, up and down both just toggle.
				tapSelected = !tapSelected;
				shouldNarrate = true;
				RDBase.PlaySound("sndDesktopBeepD4_6", 1f, RDUtils.GetMixerGroup("IanDesktop"), 1f, 0f);
			}
			if (bracketsTap.enabled != tapSelected) bracketsTap.enabled = tapSelected;
			if (bracketsSlam.enabled != !tapSelected) bracketsSlam.enabled = !tapSelected;
			if (SpacePressed())
			{
				preferenceSelected = true;
				RDBase.PlaySound("sndDesktopBeepD5_6", 1f, RDUtils.GetMixerGroup("IanDesktop"), 1f, 0f);
				string knotToPlay = tapSelected ? "TapSelected" : "SlamSelected";
				Image selected = tapSelected ? buttonTap : buttonSlam;
				Image bracketsSelected = tapSelected ? bracketsTap : bracketsSlam;
				selected.color = gc.desktop_yellow;
				// The brackets blink: off now, on at 4/60 s, off at 8/60 s; the follow-up dialogue
				// starts at 12/60 = 0.2 s.
				float beatDur = 1f / 60f;
				bracketsSelected.enabled = false;
				DOVirtual.DelayedCall(beatDur * 4, () =>
				{
					bracketsSelected.enabled = true;
				});
				DOVirtual.DelayedCall(beatDur * 8, () =>
				{
					bracketsSelected.enabled = false;
				});
				DOVirtual.DelayedCall(beatDur * 12, () =>
				{
					// Both choices pass through TapSelectedEnd before the Visual page.
					RunInkDialogue(knotToPlay, () =>
					{
						RunInkDialogue("TapSelectedEnd", () =>
						{
							ChangeToPage(CalibrationPage.Visual);
						});
					});
				});
			}

			if (shouldNarrate)
			{
				shouldNarrate = false;
				Narration.Say(RDString.Get("calibration.preference." + (tapSelected ? "tap" : "slam")), NarrationCategory.Navigation);
			}
		}

		//Conductor and surroundings
		if (playingBeeps)
		{
			// Subtracting calibration_v delays markers for a positive offset. Example: with 0.05
			// at 0.5 s beats, beat 4 lights at 2.05 s instead of 2.0 s.
			time = (dspTime - initialTime);
			visualTime = (time - RDCalibration.calibration_v);
			// Read only by the debug overlay.
			loopDuration = crotchetsPerBar * beatDuration;
			
			//audio/visual in sync
			visualBeep = (int) (visualTime / beatDuration);
			// Each beat is handled once, when the truncated counter first passes it.
			if (lastVisualBeep < visualBeep)
			{
				lastVisualBeep = visualBeep;
				int visualIndex = visualBeep % crotchetsPerBar;
				VisualBeepOn(visualIndex);
				// The marker's switch-off time, measured on the same shifted timeline.
				visualOffBeep = visualTime + beepDuration;
			}

			// Only the Visual page switches markers off on a timer. On Input, a marker stays lit
			// until the next VisualBeepOn clears them all. MaxValue makes the switch-off run once
			// per beat.
			if (page == CalibrationPage.Visual && visualTime > visualOffBeep)
			{
				VisualBeepsOff();
				visualOffBeep = Single.MaxValue;
			}
			
			//audio offset
			audioBeep = (int) Math.Floor(time / beatDuration);

			// Maps audio beats 3–10 to target 6, 11–18 to 14, and so on, so each target is picked
			// from 3 beats before it until 4 beats after. Example: beat 10 gives floor(15/8)·8−2 =
			// 6.
			closest7thBeatIndex = ((int)Math.Floor((audioBeep + 5.0) / crotchetsPerBar)) * crotchetsPerBar - 2;
			double closest7thBeatTime = beatDuration * closest7thBeatIndex;
			// Seconds from the target beat, negative when early. Example at 0.25 s beats: time
			// 1.45 gives −0.05.
			inputOffset = (float) (time - closest7thBeatTime);

			if (lastAudioBeep < audioBeep)
			{
				lastAudioBeep = audioBeep;
				// Absolute beat number, two ahead of the current one. Example: at beat 4 with 0.25
				// s beats, beat 6 is scheduled at initialTime + 1.5 s on audioSources[6], the same
				// beat measured as the tap target.
				int beatInMeasure = audioBeep + 2;
				double beepTime = beatDuration * beatInMeasure;
				int beepIndex = beatInMeasure % crotchetsPerBar;
				
				// Beats whose index has no source stay silent.
				if (beepIndex < audioSources.Length)
				{
					AudioSource s = audioSources[beepIndex];
					if (page == CalibrationPage.Visual)
					{
						// On the Visual page, volume rises across the bar. With 8 markers, index 0
						// plays at 0.2 and index 7 at 0.6, with most of the rise near the end.
						float t = beepIndex * 1f / (beats.Length - 1);
						s.volume = DOVirtual.EasedValue(0.2f, 0.6f, t, Ease.InExpo);
					}
					else
					{
						s.volume = 0.6f;
					}

					// Scheduling on the DSP clock puts the beep on the beat whatever the frame
					// timing.
					s.PlayScheduled(initialTime + beepTime);
				}
			}
		}

		if (page == CalibrationPage.Visual)
		{
			if (!ink.isPlaying)
			{
				if (RDInput.leftPress)
				{
					shouldNarrate = true;
					// Each press moves the visual offset by 10 ms.
					RDCalibration.calibration_v -= 0.01f;
				}
				else if (RDInput.rightPress)
				{
					shouldNarrate = true;
					RDCalibration.calibration_v += 0.01f;
				}

				if (RDInput.leftIsPressed)
				{
					visualLeftButton.color = gc.desktop_yellow;
				}

				if (RDInput.leftRelease)
				{
					visualLeftButton.color = gc.desktop_green;
				}

				if (RDInput.rightIsPressed)
				{
					visualRightButton.color = gc.desktop_yellow;
				}

				if (RDInput.rightRelease)
				{
					visualRightButton.color = gc.desktop_green;
				}
			}

			// These flags gate the dialogue colour swaps and are updated only while on the Visual
			// page.
			inkGreenBeeps = ink.currentKnot == "Visual";
			inkPinkBeeps = ink.currentKnot == "Input";
			
			// One pointer unit is 3.33333 ms, so the ±90 clamp spans about ±300 ms. Example: 50 ms
			// places the pointer at 15.
			int pointerX = Mathf.Clamp(Mathf.RoundToInt(RDCalibration.calibration_v * 1000f / 3.33333f), -90, 90);
			RDUtils.AnchorPosX(pointer.rectTransform, pointerX);

			int ms = Mathf.RoundToInt(RDCalibration.calibration_v * 1000f);

			currentVisualOffset.text = RDString.Get("calibration.visual.current").Replace("[offset]", ms.ToString());

			// Saves the visual offset before moving on to the Input page through VisualEnd.
			if (SpacePressed() && !ink.isPlaying && visualKnotHasFinished)
			{
				RDCalibration.Save();
				RunInkDialogue("VisualEnd", () =>
				{
					//Ink ended
					ChangeToPage(CalibrationPage.Input);
				});
			}

			if (shouldNarrate)
			{
				shouldNarrate = false;
				Narration.Say(RDString.Get("narration.offsetMilliseconds").Replace("[offset]", ms.ToString()), NarrationCategory.Navigation, false, new[]
				{
					NarrationActionName.ToMakeBlinksEarlier,
					NarrationActionName.ToMakeBlinksLater,
					NarrationActionName.ToConfirm,
					NarrationActionName.ToExit
				});
			}

		}

		else if (page == CalibrationPage.Input)
		{
			// An active test panel means taps are still being collected; otherwise the results are
			// showing.
			if (inputTest.activeSelf)
			{
				if (SpacePressed() && !ink.isPlaying && inputKnotHasFinished)
				{
					shouldNarrate = true;

					border7th.color = gc.desktop_violet;
					lastInputTapTime = Time.timeSinceLevelLoad;
					lastInputOffset.text = RDUtils.ToMilliseconds(inputOffset);
					hitOffset.Add(inputOffset);

					// The mean is recomputed after every tap.
					average = hitOffset.Average();

					if (hitOffset.Count >= InputTapsNeeded)
					{
						BlockSpace(0.5f);

						StopBeeps();
						inputResults.SetActive(true);
						inputTest.SetActive(false);

						//determine consistency
						double standardDeviation = RDUtils.StandardDeviation(hitOffset);


						// Drops taps more than 0.2 s from the mean. The result is consistent only
						// if more than 6 taps remain and their deviation is under 0.1 s. The rank
						// uses the deviation of all taps.
						var cleaned = hitOffset.Where(offset => Mathf.Abs(offset - average) < .2).ToList();
						if (cleaned.Count > InputTapsNeeded - 4)
						{
							double cleanedStandardDeviation = RDUtils.StandardDeviation(cleaned);
							consistent =  cleanedStandardDeviation < .1;
						}
						else
						{
							consistent = false;
						}

						
						if (consistent)
						{
							StopBeeps();
							// Example: a deviation of 0.012 s falls under 0.015 and ranks A.
							rank = Rank.D;
							if (standardDeviation < 0.010) rank = Rank.S;
							else if (standardDeviation < 0.015) rank = Rank.A;
							else if (standardDeviation < 0.020) rank = Rank.B;
							else if (standardDeviation < 0.025) rank = Rank.C;
							else rank = Rank.D;

							inputResultsDescription.text = RDString.Get("calibration.input.results");
							inputResultsDescription.text += " " + RDString.Get("calibration.input.rank").Replace("[rank]", rank.ToString());
							inputResultsDescription.text += "\n" + RDString.Get("calibration.input.current").Replace("[offset]", Mathf.RoundToInt(average * 1000).ToString()); ;
							inputResultsDescription.text += "\n" + RDString.Get("calibration.input.continue");

							if (rank == Rank.S)
							{
								scrConductor.PlayImmediately("sndDesktopJingleJackpot", 1f, RDUtils.GetMixerGroup("IanDesktop"), 1f, 0f, false, false, false);
								DOVirtual.DelayedCall(0.25f, () =>
								{
									scrConductor.PlayImmediately("sndDesktopJinglePositive", 1f, RDUtils.GetMixerGroup("IanDesktop"), 1f, 0f, false, false, false);
								});
							}
							else if (rank == Rank.A)
							{
								scrConductor.PlayImmediately("sndDesktopJinglePositive", 1f, RDUtils.GetMixerGroup("IanDesktop"), 1f, 0f, false, false, false);
							}
							else
							{
								scrConductor.PlayImmediately("sndDesktopJingleNeutral", 1f, RDUtils.GetMixerGroup("IanDesktop"), 1f, 0f, false, false, false);
							}

							// Only consistent results overwrite the stored input offsets.
							RDCalibration.calibration_i = average;
							RDCalibration.calibration_i_P2_internal = average;
							RDCalibration.Save();
							inputOttoAnimation.currentAnimationData.sprites = rank == Rank.S ? superOtto : happyOtto;
						}
						else
						{
							inputResultsDescription.text = RDString.Get("calibration.input.inconsistent");

							// The first attempt offers a retry; the second reports defaults.
							if (tries < MaxTries)
							{
								inputResultsDescription.text += "\n" + RDString.Get("calibration.input.hint");
								inputResultsDescription.text += "\n" + RDString.Get("calibration.input.tryAgain");
							}
							else
							{
								inputResultsDescription.text += "\n" + RDString.Get("calibration.input.defaults");
								inputResultsDescription.text += "\n" + RDString.Get("calibration.input.continue");
							}
							
							inputOttoAnimation.currentAnimationData.sprites = sadOtto;
							scrConductor.PlayImmediately("sndDesktopJingleNegative", 1f, RDUtils.GetMixerGroup("IanDesktop"), 1f, 0f, false, false, false);
						}
					}
				}

				// Squares at or past the tap count keep the border sprite and earlier ones get
				// none. Example: after 3 taps, squares 0–2 are cleared.
				int i = 0;
				foreach (var sq in completionSquares)
				{
					sq.sprite = i >= hitOffset.Count ? squareBorderSprite : null;
					i++;
				}
				// The border flashed violet by a tap turns back green 0.1 s later.
				if ((Time.timeSinceLevelLoad - lastInputTapTime) > .1f) border7th.color = gc.desktop_green;
				averageInputOffset.enabled = false;

				if (shouldNarrate)
				{
					shouldNarrate = false;
					// The tap that ends the test narrates the results text instead of its own
					// offset.
					if (hitOffset.Count >= InputTapsNeeded)
					{
						Narration.Say(inputResultsDescription.text, NarrationCategory.Notification);
					}
					else
					{
						Narration.Say(RDString.Get("narration.offsetMilliseconds").Replace("[offset]", Mathf.RoundToInt(inputOffset * 1000).ToString()), NarrationCategory.Notification);
					}
				}
			}
			else
			{
				if (SpacePressed() && !ink.isPlaying)
				{
					if (consistent)
					{
						if (rank == Rank.S)
						{
							RunInkDialogue("ConsistentS", () =>
							{
								ExitScreen();
							});
						}
						else
						{
							RunInkDialogue("Consistent", () =>
							{
								ExitScreen();
							});
						}
					}
					else
					{


						// A first attempt picks Inconsistent1; two or more attempts pick
						// Inconsistent3.
						int j = tries > 1 ? MaxTries + 1 : tries;

						RunInkDialogue("Inconsistent" + j,
							() =>
							{
								// After the second attempt the screen exits; otherwise re-entering
								// Input raises tries to 2.
								if (tries == MaxTries)
								{
									ExitScreen();
								}
								else
								{
									BlockSpace(0.5f);
									ChangeToPage(CalibrationPage.Input);
								}
							});
					}
				}
			}
		}

		nextClicked = false;
	}

	public void LogOffButton()
	{
		ExitScreen();
	}

	bool exitScreenCalled = false;
	AudioSource desktopAmbience;
	/// <summary>
	/// Runs only once. It records calibration as done and consumes nextSceneName, so a later visit
	/// defaults to the Intro level.
	/// </summary>
	void ExitScreen()
	{
		if (exitScreenCalled) return;
		exitScreenCalled = true;
		desktopAmbience.DOFade(0, 0.5f);
		if (!Persistence.GetDidCalibration())
		{
			Persistence.SetDidCalibration(true);
		}
		string scene = nextSceneName;
		nextSceneName = string.Empty;
		if (RDUtils.IsNullOrEmpty(scene)) GoToLevel("Intro");
		else GoToScene(scene);
	}

	/// <summary>
	/// Space is refused while blocked, and then accepts any player press or a Next click from this
	/// frame.
	/// </summary>
	bool SpacePressed()
	{
		return timeSpaceBlocked <= 0 && (RDInput.anyPlayerPress || nextClicked);
	}

	float timeSpaceBlocked;
	/// <summary>
	/// Replaces any remaining block rather than adding to it.
	/// </summary>
	void BlockSpace(float seconds)
	{
		timeSpaceBlocked = seconds;
	}

	/// <summary>
	/// Debug overlay: clock values plus each playing audio source by name and index.
	/// </summary>
	void OnGUI()
	{
		if (!renderOnGUI) return;
		base.OnGUI();
		string s = "";
		int j = 0;
		s += $"time\t{time}\nvTime\t{visualTime}\nloopDuration {loopDuration}\naudioBeep {audioBeep}\n7thBeat {closest7thBeatIndex}\ninputOffset {inputOffset}\nInkPlaying {ink.isPlaying}\nplayingBeeps {playingBeeps}\n";
		foreach (AudioSource a in audioSources)
		{
			if (a.isPlaying)
			{
				s += a.name + j.ToString() + " / ";
			}
			j++;
		}
		GUI.Label(new Rect(0, 0, 600, 200), s);
	}

	/// <summary>
	/// Clears only the current page's markers, then turns off both dialogue colour swaps.
	/// </summary>
	void VisualBeepsOff()
	{
		foreach (var beat in beats)
		{
			beat.enabled = false;
		}
		InkGreenBeep(false);
		InkPinkBeep(false);
	}

	/// <summary>
	/// Needs beatNumbers to be at least as long as beats. A negative index, seen before visual time
	/// reaches zero, lights nothing. On Input, the previous number turns green, with index 0
	/// wrapping to the last.
	/// </summary>
	void VisualBeepOn(int index)
	{
		VisualBeepsOff();
		if (index >= 0 && index < beats.Length)
		{
			beats[index].enabled = true;
			beatNumbers[index].color = gc.desktop_purple;
		}

		if (page == CalibrationPage.Input)
		{
			if (index > 0)
			{
				beatNumbers[index-1].color = gc.desktop_green;
			}
			else
			{
				beatNumbers[beats.Length - 1].color = gc.desktop_green;
			}
		}

		if (index != 7)
		{
			InkPinkBeep(true);
		}
	}

	void Show(bool show)
	{
		windowFrame.gameObject.SetActive(show);
	}

	/// <summary>
	/// Toggles a rich-text colour tag in the dialogue between bright and background. It turns on
	/// only if the background tag is present and turns off only if it is absent. Green uses the
	/// same background tag.
	/// </summary>
	void InkPinkBeep(bool on)
	{
		if (!inkPinkBeeps) return;
		const string pink = "color=#C786FA";
		const string pinkBg = "color=#928DF7";
		if (ink.dialogueText.Contains(pinkBg))
		{
			if (on) ink.dialogueText = ink.dialogueText.Replace(pinkBg, pink);
		}
		else if (!on)
		{
			ink.dialogueText = ink.dialogueText.Replace(pink, pinkBg);
		}
	}

	void InkGreenBeep(bool on)
	{
		if (!inkGreenBeeps) return;
		const string green = "color=#A8F9BF";
		const string greenBg = "color=#928DF7";
		if (ink.dialogueText.Contains(greenBg))
		{
			if (on) ink.dialogueText = ink.dialogueText.Replace(greenBg, green);
		}
		else if (!on)
		{
			ink.dialogueText = ink.dialogueText.Replace(green, greenBg);
		}
	}

	public void Next()
	{
		nextClicked = true;
	}

	/// <summary>
	/// Once calibration is recorded as done, the dialogue is skipped and onComplete runs right away
	/// within the caller's frame, so chained page changes happen immediately.
	/// </summary>
	public void RunInkDialogue(string knotName, RDInk.RDInkCallback onComplete)
	{
		if (Persistence.GetDidCalibration())
		{
			onComplete();
		}
		else
		{
			ink.Run(knotName, onComplete);
		}
	}
}
