/*
 * Holds the player's calibration offsets and latency as static floats and keeps them in step with
 * Persistence. Setup must run first: it loads stored values, applies slam presets when
 * calibration_v holds the NotSet sentinel, then replaces latency with the platform value and saves
 * it. Every adjuster changes one field and then calls Save, which writes all four values together.
 */
using System;
using UnityEngine;

public static class RDCalibration {
    public static void Setup() {
        Persistence.GetCalibrationValues(out calibration_v, out calibration_i, out calibration_i_P2_internal, out latency);
        if (calibration_v == NotSet) SetToPresets(true);

        // Runs after any preset, so the stored latency is always replaced by the platform value: 1
        // on Android and iPhone, 0.6 elsewhere.
        SetLatencyToPlatform();

        Persistence.SetLatencyValue(latency);
    }

    public static float calibration_v;
    public static float calibration_i;
    public static float calibration_i_P2_internal;
    /// <summary>
    /// Returns the separate P2 value only when GC.d_separateP2Calibration is true. Otherwise player
    /// 2 shares calibration_i.
    /// </summary>
    public static float calibration_i_P2 => GC.d_separateP2Calibration ? calibration_i_P2_internal : calibration_i;

    public static float latency;

    public static void SetLatencyToPlatform() {
        var platformLatency = 0.6f;
        if (Application.platform == RuntimePlatform.Android
            || Application.platform == RuntimePlatform.IPhonePlayer
        ) {
            platformLatency = 1;
        }
        latency = platformLatency;
    }

    /// <summary>
    /// Sets calibration_v and latency per platform. On desktop, calibration_i is derived from
    /// calibration_v: on Windows with slam it is 0.09 + 0.03 = 0.12, and without slam it is 0.09.
    /// The NotSet branch is a fallback for when no platform branch set calibration_i.
    /// saveOnlyVisualOffset puts back the value calibration_i had on entry, and P2 then copies
    /// calibration_i.
    /// </summary>
    public static void SetToPresets(bool slam, bool saveOnlyVisualOffset = false) {
        var initialCalibrationValue = calibration_i;

        if (Application.platform == RuntimePlatform.OSXPlayer
            || Application.platform == RuntimePlatform.OSXEditor
        ) {
            calibration_v = 0.02f;
            latency = 0.6f;
        } else if (Application.platform == RuntimePlatform.WindowsPlayer
                   || Application.platform == RuntimePlatform.WindowsEditor
        ) {
            calibration_v = 0.09f;
            latency = 0.6f;
        } else if (Application.platform == RuntimePlatform.Android) {
            calibration_v = 0.23f;
            calibration_i = 0.23f;
            latency = 1;
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            calibration_v = 0.05f;
            calibration_i = 0.07f;
            latency = 1;
        } else if (Application.platform == RuntimePlatform.Switch) {
            Debug.Log("Calibration set to Nintendo Switch (non-docked) defaults.");
            calibration_v = 0.04f;
            calibration_i = 0.06f;
            latency = 1;
        } else if (Application.platform == RuntimePlatform.WebGLPlayer) {
            if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX) {
                calibration_v = 0.02f;
                latency = 0.6f;
            } else {
                calibration_v = 0.09f;
                latency = 0.6f;
            }
        } else {
            calibration_v = 0.09f;
            latency = 0.6f;
        }

        if (!scnBase.isMobile && Application.platform != RuntimePlatform.Switch) calibration_i = calibration_v + (slam ? 0.03f : 0);

        if (calibration_i == NotSet) {
            Debug.Log("CHECK YOUR isMOBILE FLAG ISNT RETURN TRUE CUZ THIS SHOULD NOT BE HAPPENING ON DESKTOPS");
            calibration_i = calibration_v + (slam ? 0.03f : 0);
        }
        
        if (saveOnlyVisualOffset) calibration_i = initialCalibrationValue;
        
        calibration_i_P2_internal = calibration_i;
        Save();
    }

    public static void IncreaseCalibration(bool finer = false) {
        // The step is 0.01, or 0.001 when finer. For example, 0.12 becomes 0.13, or 0.121 with
        // finer.
        calibration_i += finer ? 0.001f : 0.01f;
        Save();
    }

    public static void DecreaseCalibration(bool finer = false) {
        calibration_i -= finer ? 0.001f : 0.01f;
        Save();
    }

    public static void IncreaseCalibrationP2() {
        calibration_i_P2_internal += 0.01f;
        Save();
    }

    public static void DecreaseCalibrationP2() {
        calibration_i_P2_internal -= 0.01f;
        Save();
    }

    public static void IncreaseLatency() {
        latency += 0.1f;
        Save();
    }

    public static void DecreaseLatency() {
        latency -= 0.1f;
        Save();
    }

    public static void IncreaseCalibrationV() {
        calibration_v += 0.01f;
        Save();
    }

    public static void DecreaseCalibrationV() {
        calibration_v -= 0.01f;
        Save();
    }

    public static void Save() {
        Persistence.SetCalibrationValues(calibration_v, calibration_i, calibration_i_P2_internal, latency);
    }
    
    /// <summary>
    /// 1 applies slam presets and 2 applies plain presets. Any other value, including the default
    /// 0, changes nothing.
    /// </summary>
    public static void SetToDefaultCalibrationValues(int defaultValue = 0) {
        if (defaultValue == 1) SetToPresets(true);
        if (defaultValue == 2) SetToPresets(false);
    }

    /// <summary>
    /// Sentinel compared against the loaded float values to detect calibration that was never
    /// stored.
    /// </summary>
    public static int NotSet = 999;
}
