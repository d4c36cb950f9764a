/*
 * Creates tracker objects tagged VolumeTracker. On each Update while the tracker is active and
 * time is not stopped, it passes a setter callback a value between min and max, driven by the
 * conductor's main volume. Add builds and configures a tracker, Delete optionally pushes a final
 * value and destroys it, and ClearAll destroys every tagged object.
 */
using System;
using RDTools;
using UnityEngine;

public class scrVolumeTracker : InvisibleEntity {
	private const string TrackerTag = "VolumeTracker";

    public delegate void RDSetter<in T>(T pNewValue);

    public int  frequency = 20; // otherwise known as the frame cycle frequency
    public bool isActive = true;

    private RDSetter<float> setter; 
    private float minValue;
    private float maxValue;

    // Update is called once per frame
    private void Update() {
        if (!isActive || Time.timeScale == 0)
            return;

		int   sliderVolume      = Persistence.GetGlobalVolume();
        // A lower global volume raises the multiplier: slider 10 gives attenuation 0 and
        // multiplier 1, while slider 5 gives attenuation 10 and a multiplier of about 3.16.
        int   attenuation       = (10 - sliderVolume) * 2;
        float dynamicMultiplier = Mathf.Pow(10f, attenuation / 20f);
		// Mathf.Lerp clamps its t to 0..1, so the value stays between minValue and maxValue.
		float hpfMultiplier     = Mathf.Lerp(minValue, maxValue, conductor.mainVolume * gc.volTrackerMultiplier * dynamicMultiplier);

		setter.Invoke(hpfMultiplier);
    }

    private scrVolumeTracker Setup(RDSetter<float> setter, float min, float max) {
        gameObject.tag = TrackerTag;
		this.setter    = setter;
		minValue       = min;
		maxValue       = max;
        isActive       = true;
        return this;
    }

    public void Delete(float? finalValue = null) {
        if (finalValue.HasValue) setter.Invoke(finalValue.Value);
        enabled = false;
        Destroy(gameObject);
    }

    public static scrVolumeTracker Add(RDSetter<float> setter, float min, float max = 1f) => 
        RDUtils.Create<scrVolumeTracker>(TrackerTag).Setup(setter, min, max);

    public static void ClearAll() {
		foreach (GameObject tracker in GameObject.FindGameObjectsWithTag(TrackerTag)) {
            Destroy(tracker);
        }
    }

    public static scrVolumeTracker CreateAlphaTracker(Func<Color> get, Action<Color> set, float min, float max, float baseAlpha) {
        // A reversed range is swapped, and the setter then subtracts from baseAlpha instead. Alpha
        // is the value times 10, clamped to 0..baseAlpha, over a range scaled by 0.3.
        bool reversed = min > max;
        if (reversed) {
            (min, max) = (max, min);
        }
        
        RDSetter<float> setter = vol => {
            Color color = get.Invoke();
            float alpha = vol * 10;
            if (reversed) alpha = baseAlpha - alpha;
            color.a = Mathf.Clamp(alpha, 0, baseAlpha);
            set.Invoke(color);
        };
		return Add(setter,
            min * 0.3f,
            max * 0.3f);
    }

}
