/*
 * Drives the wall clocks and night lighting of two hospital wards from one simulated time of day.
 * On bar 1, actions() sets the start time, puts every clock in both wards under manual control and
 * turns off TVs and fireplaces, then sets wardInitialized. From then on, Update() advances the
 * time by frame time times timescale and wraps it at 24 hours. It pushes the time to every clock
 * and a night level to both wards. timescale starts at 0, so the clocks stand still until
 * DoTimescale tweens it up.
 */
using System;
using DG.Tweening;
using RDTools;
using UnityEngine;

// This is the main level script for the airport cutscene

public class Level_Cutscene_Airport : LevelBase
{
    RDMainWard _ward;

    RDMainWard ward {
        get {
            // The component is looked up once and cached in _ward; later reads reuse it.
            if (_ward == null) {
                _ward = room1.hospitalWard.GetComponent<RDMainWard>();
            }
            return _ward;
        }
    }

    RDMainWard _ward2;

    RDMainWard ward2 {
        get {
            if (_ward2 == null) {
                _ward2 = room2.hospitalWard.GetComponent<RDMainWard>();
            }
            return _ward2;
        }
    }

    bool wardInitialized = false;
    /// <summary>
    /// Hours of simulated time per real second; the default of 0 freezes the clocks.
    /// </summary>
    float timescale;
    float hoursPassed;

    public Level_Cutscene_Airport(RDLevelEditor.RDLevelData data) : base(data)
    { }

    // OPENDOOR
    public void OpenDoor(bool open)
    {
        ward.SetOfficeDoorOpened(open);
    }

    // INIT
    public override void actions()
    {
        if (conductor.barNumber == 1) {
            // 12.666 hours is about 12:40.
            hoursPassed = 12.666f;

            foreach (WallClock clock in ward.clocks) {
                clock.settingManually = true;
            }
            foreach (WallClock clock in ward2.clocks) {
                clock.settingManually = true;
            }

            ward.ToggleTVs(false, false);
            ward2.ToggleTVs(false, false);
            ward.ToggleFireplace(false);
            ward2.ToggleFireplace(false);

            wardInitialized = true;
        }
    }

    // CLOCK MOVEMENT
    public override void Update()
    {
        // Update can run before bar 1, when the clocks have not yet been put under manual control.
        if (!wardInitialized) return;

        hoursPassed += Time.deltaTime * timescale;
        // Wraps past midnight, e.g. 23.9 + 0.2 becomes 0.1.
        hoursPassed = Mathf.Repeat(hoursPassed, 24f);

        // Clocks take seconds, e.g. 12.666 h × 3600 = 45597.6 s.
        float timeSecs = hoursPassed * 3600f;

        foreach (WallClock clock in ward.clocks) {
            clock.SetTime(timeSecs);
        }
        foreach (WallClock clock in ward2.clocks) {
            clock.SetTime(timeSecs);
        }

        // Only the first ward's curve is sampled, and both wards get the same value.
        float nightness = ward.nightTimeCurve.Evaluate(hoursPassed);
        ward.SetNightMode(nightness);
        ward2.SetNightMode(nightness);
    }

    // TIMESCALE
    public void DoTimescale(float timescale, float duration, string easeString)
    {
        // Enum.Parse throws if easeString is not an exact Ease member name.
        Ease ease = Enum.Parse<Ease>(easeString);
        DOTween.To(() => this.timescale, x => this.timescale = x, timescale, duration).SetEase(ease).Done();
    }
}
