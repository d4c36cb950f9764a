/*
 * Each frame this advances a shine value at a rate of shineSpeed divided by the beat length, then
 * pushes it, plus 0.4, to every beatbox. SetVisible shows or hides the boxes together with their
 * beat-skip markers.
 */
using System;
using UnityEngine;

public class ClassicRowController : RDBase 
{
    public scrBeatbox[] beatboxes;
    public float shineSpeed;

    [NonSerialized]
    public float shine;

    private void LateUpdate()
    {
        float shineAmount = 1f / conductor.crotchet * shineSpeed;
        shine += RDTime.deltaTimeIndependentPauseAffected * shineAmount;
        foreach (scrBeatbox box in beatboxes)
        {
            box.shine = shine + 0.4f;
        }
    }

    public void SetVisible(bool show)
    {
        foreach (scrBeatbox beatbox in beatboxes)
        {
            beatbox.visible = show;
            // A marker shows only when the row is shown and its box's X state is Gap or On.
            beatbox.beatSkip.visible = show && beatbox.CheckXState() is (scrBeatbox.XState.Gap or scrBeatbox.XState.On);
        }
    }
}
